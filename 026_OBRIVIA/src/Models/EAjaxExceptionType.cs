/*
 * Lists three message kinds: error, security and warning.
 */
namespace OBRIVIA.Models
{
    public enum EajaxExceptionType
    {
        ErrorMsg,
        SecurityMsg,
        WarningMsg
    }
}
