namespace OBRIVIA.Identity
{
    /// <summary>
    /// Names and texts the account processes use: the columns of the sysUser object (the
    /// AspNetUsers columns plus its password fields), the stored procedure's user id parameter, the
    /// messages (translated in the Backend area) and the mail template of a new user.
    /// </summary>
    public class ComConstants
    {
        public const string COLUMN_ID = "Id";
        public const string COLUMN_USERNAME = "UserName";
        public const string COLUMN_EMAIL = "Email";
        public const string COLUMN_AVATAR = "Avatar";
        public const string COLUMN_NAME = "Name";
        public const string COLUMN_NICKNAME = "NickName";
        public const string COLUMN_PHONE = "PhoneNumber";
        public const string COLUMN_PROFILENAME = "ProfileName";
        public const string COLUMN_ROLEID = "RoleId";
        public const string COLUMN_REFERENCE = "Reference";
        public const string COLUMN_SUBREFERENCE = "SubReference";
        public const string COLUMN_SURNAME = "SurName";
        public const string COLUMN_CULTUREID = "CultureId";
        public const string COLUMN_TWOFACTORAUTH = "TwoFactorEnabled";
        public const string COLUMN_USERNAME_MUSTCHANGEPASSWORD = "MustChangePassword";
        public const string COLUMN_EXCLUSIVEWEBAPI = "ExclusiveWebAPI";
        public const string COLUMN_IPGROUP = "IPGroup";
        public const string COLUMN_MAILACCOUNTID = "MailAccountId";
        public const string COLUMN_PASSWORD = "Password";
        public const string COLUMN_PASSWORD_REPEAT = "RepeatPassword";
        public const string COLUMN_PASSWORD_AUTOGENERATE = "AutoGeneratePassword";

        public const string TABLE_LOGIN_USERID = "UserId";

        public const string LITERAL_PASSWORD_EMPTY_ERROR = "The current password, the new password and its repetition are required.";
        public const string LITERAL_PASSWORD_REPEAT_NOT_MATCH_ERROR = "The new password and its repetition do not match.";
        public const string LITERAL_PASSWORD_AND_LAST_PASSWORD_SAME_ERROR = "The new password must differ from the current one.";
        public const string LITERAL_CREATE_SCRIPTS_NOT_AVAIABLE = "Users can't be managed while the identity tables are created automatically (AutoCreateIdentityTables).";

        /// <summary>
        /// User names that contain this are internal accounts, which get no confirmation mail.
        /// </summary>
        public const string LITERAL_EMAIL_INTERNAL = "@internal";

        /// <summary>
        /// {0} is the user name, {1} the confirmation link.
        /// </summary>
        public const string LITERAL_USER_NEW_MAIL_TEXT = "Hello {0}, your account has been created. Please confirm it with this link: <a href=\"{1}\" target=\"_blank\">{1}</a>";
        public const string LITERAL_USER_NEW_MAIL_SUBJECTT = "Confirm your account";
        public const string MAIL_GENERIC_INFO_TEMPLATE = "genericInfoTemplate";
    }
}
