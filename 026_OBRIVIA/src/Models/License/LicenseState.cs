/*
 * License states; Valid is zero, so a default LicenseState reads Valid.
 */
namespace OBRIVIA.Models.License
{
    public enum LicenseState
    {
        Unknown = -1,
        Valid = 0,
        Grace = 1,
        Expired = 2,
        Invalid = 3,
        Unlicensed = 4,
        NotActivated = 5,
    }
}
