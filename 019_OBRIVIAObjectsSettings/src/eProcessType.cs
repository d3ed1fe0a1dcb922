/*
 * Kinds of process; Standard is -1, StoredProcedure is 0, and each later member counts up by one.
 */
namespace OBRIVIA.Objects.Settings
{
    public enum eProcessType
    {
        Standard = -1,
        StoredProcedure = 0,
        Dllprocess,
        Redirect,
        JavaScript,
        WebService,
        VBEmbedded,
        CSharpEmbedded,
        ObjectLink,
        PageLink,
        ReportLink,
        HelpLink,
        Workflow
    }
}
