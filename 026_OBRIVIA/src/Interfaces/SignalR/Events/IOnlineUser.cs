namespace OBRIVIA.Interfaces.SignalR.Events
{
    /// <summary>
    /// A connected user: the connection, the user's identity and the profile read for it.
    /// </summary>
    public interface IOnlineUser
    {
        string Username { get; set; }
        string ConnectionId { get; set; }
        string UserId { get; set; }
        string RoleName { get; set; }
        string CultureId { get; set; }
        string Email { get; set; }
        string FullName { get; set; }
        bool IsAdministrator { get; set; }
        bool IsDesigner { get; set; }
        string Reference { get; set; }
        string Subreference { get; set; }
        string ProfileName { get; set; }
    }
}
