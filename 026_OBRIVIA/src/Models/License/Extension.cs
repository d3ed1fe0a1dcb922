/*
 * Names optional licensed features; each DescriptionAttribute gives a readable label that
 * reflection can retrieve.
 */
using System.ComponentModel;

namespace OBRIVIA.Models.License
{
    public enum Extension
    {
        [Description("DevExpress report designer")]
        ReportDesigner,

        [Description("Real-time mobile device tracking")]
        Tracking
    }
}
