/*
 * Carries the server, credentials and data model needed to configure either the configuration
 * connection string or the data connection string.
 */
using OBRIVIA.Models.Setup;

namespace OBRIVIA.Models.Setup
{
	public class RequestConfigureConnection
	{
		/// <summary>
		/// Sets the strings to empty instead of null; the flags stay false.
		/// </summary>
		public RequestConfigureConnection()
		{
			CnnStringName = string.Empty;
			Server = string.Empty;
			Username = string.Empty;
			Password = string.Empty;
			Datamodel = string.Empty;
		}

		/// <summary>
		/// isConfConn picks both the name and the create rule. For example, (false,
		/// createIfNotExists: false) gives DataConnectionString with CreateIfNotExists false.
		/// Update is not set here and stays false.
		/// </summary>
		public RequestConfigureConnection(string server, string username, string password, string datamodel, bool isConfConn, bool createIfNotExists)
		{
			Server = server;
			Username = username;
			Password = password;
			Datamodel = datamodel;
			IsConfConn = isConfConn;
			CreateIfNotExists = isConfConn ? true : createIfNotExists; // Siempre se debe crear la ConfConnectionString.
			CnnStringName = isConfConn ? "ConfConnectionString" : "DataConnectionString";
		}

		public string CnnStringName { get; set; }

		public string Server { get; set; }

		public string Username { get; set; }

		public string Password { get; set; }

		public string Datamodel { get; set; }

		public bool IsConfConn { get; set; }

		public bool CreateIfNotExists { get; set; }

		public bool Update { get; set; }
	}
}
