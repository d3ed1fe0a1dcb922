/*
 * Lists application version states; Neutral comes first, so it is the default value.
 */
namespace OBRIVIA.Models.Setup
{
    public enum AppVersionStatus
    {
        Neutral,
        UpToDate,
        UpdateAvailable,
        Updated,
        Failed
    }
}
