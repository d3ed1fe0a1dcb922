/*
 * License kinds with display text in Description attributes; no member equals zero, so a default
 * LicenseType matches no named member.
 */
using System.ComponentModel;

namespace OBRIVIA.Models.License
{
    public enum LicenseType
    {
        [Description("Unknown")]
        eLicTypeUnknown = -1,
        [Description("Configuration")]
        eLicTypeConfiguration = 1,
        [Description("Evaluation")]
        eLicTypeEvaluation = 2,
        [Description("Per users")]
        eLicTypeByUsers = 3,
        [Description("Per objects")]
        eLicTypeByObjects = 4,
        [Description("Per fee")]
        eLicTypeByFee = 5,
    }
}
