/*
 * Lists four chat error kinds; No comes first, so it is value zero, the enum's default.
 */
namespace BrisaVio
{

    public enum ChatErrors
    {
        No,
        MaxLoop,
        API,
        Unknown
    }
}
