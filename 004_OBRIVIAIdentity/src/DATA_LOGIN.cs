namespace OBRIVIA.Identity
{
    /// <summary>
    /// The login store the account processes write to: its connection, the statement that clears
    /// MustChangePassword (update + user id + pass) and the stored procedure that unlocks a user.
    /// </summary>
    public class DATA_LOGIN
    {
        public const string connectionName = "ConfConnectionString";
        public const string update = "UPDATE AspNetUsers SET MustChangePassword=0 WHERE id='";
        public const string pass = "'";
        public const string spUnlockUser = "pNet_UnlockUser";
    }
}
