/*
 * Application ids for licensing; the zero-valued first member means undefined.
 */
namespace OBRIVIA.Models.License
{
    public enum LicenseApplication
    {
        eLicAppUndefined,
        eLicAppObrivia
    }
}
