/*
 * Holds the details kept for a connected user. OnlineUser implements IOnlineUser with identity,
 * role, culture, contact and connection fields, while AdditionalOnlineUser carries a smaller set
 * of the same fields. Non-nullable strings start as empty strings rather than null.
 */
namespace OBRIVIA.Interfaces.SignalR.Events
{
    public class OnlineUser : IOnlineUser
    {
        public string? FullName { get; set; }
        public bool IsAdministrator { get; set; }
        public bool IsDesigner { get; set; }
        public string? Reference { get; set; }
        public string? Subreference { get; set; }
        public string Username { get; set; } = string.Empty;
        public string ConnectionId { get; set; } = string.Empty;
        public string UserId { get; set; } = string.Empty;
        public string RoleName { get; set; } = string.Empty;
        public string CultureId { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string ProfileName { get; set; } = string.Empty;
    }

    /// <summary>
    /// Has no Username, ConnectionId, UserId, CultureId or IsAdministrator; it only repeats the
    /// descriptive fields of OnlineUser.
    /// </summary>
    public class AdditionalOnlineUser
    {
        public string? FullName { get; set; }
        public bool IsDesigner { get; set; }
        public string? Reference { get; set; }
        public string? Subreference { get; set; }
        public string RoleName { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        public string ProfileName { get; set; } = string.Empty;
    }
}
