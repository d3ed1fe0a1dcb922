/*
 * Two database configuration actions, confirm and update, in lower case.
 */
namespace OBRIVIA.Models.Setup
{
    public enum ConfigureDatabaseAction
    {
        confirm,
        update,
    }
}
