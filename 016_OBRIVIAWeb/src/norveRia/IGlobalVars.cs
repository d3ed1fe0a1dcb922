namespace OBRIVIA.norveRia
{
    /// <summary>
    /// The current user's configuration token, for code that cannot reference OBRIVIA.Web.GlobalVars.
    /// </summary>
    public interface IGlobalVars
    {
        dynamic ConfTokenInterface { get; set; }
    }
}
