using System;

using OBRIVIA.Data;
using OBRIVIA.Utilities.General;
using OBRIVIA.Exceptions;

namespace OBRIVIA.Security
{
    /// <summary>
    /// This is a class that represents an email account
    /// </summary>
    [Serializable]
    public class EmailAccount
    {
        #region Constructor
        /// <summary>
        /// This constructor creates a new instance of the Email Account
        /// class
        /// </summary>
        public EmailAccount(String MailAccountId)
        {
            DataManager dataManager = null;

            try
            {
                System.Data.DataTable dataTable = new System.Data.DataTable();
                BaseCollection parameters = new BaseCollection();
                // "ConfConnectionString" is the name of the configuration connection string, not
                // the connection string itself.
                dataManager = new DataManager("ConfConnectionString", false, null, null, null);
                parameters.Add("MailAccountId", MailAccountId);

                // A false return means the call failed, and LastException carries the reason; an
                // empty result is handled separately as not found.
                if (dataManager.ExecuteStoredResult("pNet_LoadMailAccount", parameters, ref dataTable))
                {
                    // Only the first row is read; any further rows for the same id are ignored.
                    if (dataTable.Rows.Count > 0)
                    {
                        System.Data.DataRow row = dataTable.Rows[0];
                        
                        this.MailAccountId = row["MailAccountId"].ToString();							
                        Account = row["Account"].ToString();							
                        UserName = row["UserName"].ToString();							
						VisibleName= row["VisibleName"].ToString();							
                        PopImapHost = row["PopImapHost"].ToString();
                        SMTPHost = row["SMTPHost"].ToString();
                        MailPassword = row["MailPassword"].ToString();
                        // Convert.ToInt32 throws on a DBNull port, which turns into a constructor
                        // failure, while DBNull text columns just become empty strings.
                        SMTPPort = Convert.ToInt32(row["SMTPPort"]);
                        PopImapPort = Convert.ToInt32(row["PopImapPort"]);
                        UseSSL = Util.ConvertToBoolean(row["UseSSL"]);
                        UseTLS = Util.ConvertToBoolean(row["UseTLS"]);

                        // These three columns are optional in the procedure's result; when a
                        // column is absent the property keeps its default, null for the ids and
                        // false for UseSTARTTLS.
                        if(dataTable.Columns.Contains("MailAccountEndpointId"))
                        {
                            MailAccountEndpointId= row["MailAccountEndpointId"].ToString();
                        }
                        if (dataTable.Columns.Contains("AuthTypeId"))
                        {
                            AuthTypeId = row["AuthTypeId"].ToString();
                        }
                        if (dataTable.Columns.Contains("UseSTARTTLS"))
                        {
                            UseSTARTTLS = Util.ConvertToBoolean(row["UseSTARTTLS"]);
                        }
                    }
                    else
                    {
                        throw new LocalizedException("Error in EmailAccount constructor: Accound Id {0} not found.", MailAccountId);
                    }
                }
                else
                {
                    throw new LocalizedException("Error in EmailAccount constructor ({0}): {1}", MailAccountId, dataManager.LastException.Message);
                }
            }
            catch (Exception ex)
            {
                // Every failure, including the not-found and load-failed exceptions thrown above,
                // lands here and is rethrown wrapped with this generic message, so callers only
                // ever catch this outer exception.
                throw new LocalizedException(ex, "Error in EmailAccount constructor", LocalizedException.SeverityTypes.Error);
            }
            finally
            {
                // The DataManager constructor may throw before assignment, so the reference can
                // still be null here.
                if (dataManager != null)
                {
                    dataManager.Close();
                }
            }
        }
        #endregion

        #region Properties
		/// <summary>
		/// This property holds the email account id
		/// </summary>
		public String MailAccountId { get; set; }
		/// <summary>
		/// This property represents the account for 
		/// this email account
		/// </summary>
		public String Account { get; set; }
        /// <summary>
        /// This property represents the user name for 
        /// this email account
        /// </summary>
        public String UserName { get; set; }
        /// <summary>
        /// This property represents the name that will
        /// be displayed as the sender
        /// </summary>
        public String VisibleName { get; set; }
        /// <summary>
        /// This property represents the pop/imap server host name
        /// </summary>
        public String PopImapHost { get; set; }
        /// <summary>
        /// This property represetns the SMTP server host name
        /// </summary>
        public String SMTPHost { get; set; }
        /// <summary>
        /// This property represents the password for this email account
        /// </summary>
        public String MailPassword { get; set; }
        /// <summary>
        /// This property represents the port for the SMTP server
        /// </summary>
        public int SMTPPort { get; set; }
        /// <summary>
        /// This property represents the port for the pop/imap server
        /// </summary>
        public int PopImapPort { get; set; }
        /// <summary>
        /// This property indicates if to use SSL
        /// </summary>
        public bool UseSSL { get; set; }
        /// <summary>
        /// This property indicates if to use TLS
        /// </summary>
        public bool UseTLS { get; set; }
        /// <summary>
        /// This property indicates if to use STARTTLS
        /// </summary>
        public bool UseSTARTTLS { get; set; }
        /// <summary>
        /// This property represents the mail account endpoint id
        /// </summary>
        public String MailAccountEndpointId { get; set; }
        /// <summary>
        /// This property represents the auth type id
        /// </summary>
        public String AuthTypeId { get; set; }
        #endregion
    }
}
