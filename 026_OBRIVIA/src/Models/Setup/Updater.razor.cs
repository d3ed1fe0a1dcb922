/*
 * Picks how the updater is presented; modal is first, so it is the default.
 */
namespace OBRIVIA.Models.Setup
{
    public enum UpdaterMode
    {
        modal, fullscreen
    }
}
