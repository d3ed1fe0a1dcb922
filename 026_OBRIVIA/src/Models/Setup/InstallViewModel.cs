/*
 * Records which setup pieces already exist and derives from them the next configuration step to
 * show, plus whether a front path is available.
 */
using OBRIVIA.Models.Setup;

namespace OBRIVIA.Models.Setup;

public class InstallViewModel
{
	public bool HasBackendUrl { get; set; }
	public bool HasConfConnectionString { get; set; }
	public bool HasProjectConfigured { get; set; }
	public bool HasDataConnectionString { get; set; }
	public bool HasMailSettings { get; set; }

	/// <summary>
	/// True exactly when NoFrontPathReason is null or empty, so setting any reason turns it off.
	/// </summary>
	public bool HasFrontPath
	{
		get
		{
			if (!string.IsNullOrEmpty(NoFrontPathReason))
				return false;

			return true;
		}
	}

	public string ProjectName { get; set; } = string.Empty;

	public string NoFrontPathReason { get; set; } = string.Empty;

	/// <summary>
	/// Returns the first missing piece in a fixed order: backend URL, configuration connection,
	/// project, data connection, mail. For example, with the URL and configuration connection
	/// present but no project, it returns ProjectSetup even if mail is set.
	/// </summary>
	public ConfigStep Step
	{
		get
		{
			if (!HasBackendUrl)
				return ConfigStep.EndpointConfiguration;
			else if (HasBackendUrl && !HasConfConnectionString)
				return ConfigStep.ConfigurationDatabase;
			else if (HasBackendUrl && HasConfConnectionString && !HasProjectConfigured)
				return ConfigStep.ProjectSetup;
			else if (HasBackendUrl && HasConfConnectionString && HasProjectConfigured && !HasDataConnectionString)
				return ConfigStep.DataDatabase;
			else if (HasBackendUrl && HasConfConnectionString && HasProjectConfigured && HasDataConnectionString && !HasMailSettings)
				return ConfigStep.EmailSettings;

			return ConfigStep.ConfigurationComplete;
		}
	}
	public string? Script { get; set; }
	public string? ErrorScript { get; set; }

	public Dictionary<string, object> AdditionalData { get; set; } = [];

	/// <summary>
	/// A public field, not a property, that starts as true.
	/// </summary>
	public bool RequireInitialization = true;
}
