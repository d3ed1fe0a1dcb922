namespace OBRIVIA.Interfaces.Push
{
    /// <summary>
    /// Sends push messages to mobile devices; resolved from the service provider.
    /// </summary>
    public interface IPush
    {
        /// <summary>
        /// Sends one message to the given device tokens. Returns an error text, or blank when the
        /// message was sent.
        /// </summary>
        string sendMessage(string[] Tokens, string Platform, string Id, string Title, string Message, string JavaFunction, bool causesSync, string APIToken, int TimeToLive);
    }
}
