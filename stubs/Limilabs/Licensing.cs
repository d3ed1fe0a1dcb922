// Stands in for Limilabs Mail.dll's licence check (namespace Limilabs.Mail.Licensing), which no
// registry serves here; only what 018_OBRIVIAMails/src/Reception.cs calls. This stand-in holds
// no licence, so the check never passes: it always answers Invalid.
namespace Limilabs.Mail.Licensing
{
    public enum LicenseStatus
    {
        Valid,
        Invalid
    }

    public static class LicenseHelper
    {
        public static LicenseStatus GetLicenseStatus()
        {
            return LicenseStatus.Invalid;
        }
    }
}
