namespace OBRIVIA.Models.Setup
{
	/// <summary>
	/// Phase of an update transaction: start, then commit or rollback.
	/// </summary>
	public enum UpdaterOperation
	{
		None,
		Start,
		Commit,
		Rollback
	}

	public enum UpdaterAction
	{
		ValidateEnvironment,
		UpdateVersion,
		SwitchVersion,
		DeleteVersion
	}

	public enum UpdaterDirectoryType
	{
		Backup,
		Temporary,
		Normal,
	}

	/// <summary>
	/// NONE is -1, so the default 0 is FRONT, not NONE.
	/// </summary>
	public enum UpdaterRequestContext
	{
		NONE = -1,
		FRONT = 0,
		BACK = 1
	}

	/// <summary>
	/// Steps run during update, rollback and delete; the order of the values matches the order of
	/// the flow.
	/// </summary>
	public enum UpdaterStep
	{
		None,                        // No hay estado previo (inicio)
		ObtainResources,             // Resources getting done
		PrepareDatabases,            // Backup and new DB creation
		DeployDatabaseUpdates,       // Actualización de bases de datos
		DeployNewVersion,            // Despliegue de nueva versión de Obrivia
		MarkVersionAsDownloaded,     // Versión marcada como Descargada
		SwitchDatabaseNames,         // Cambio de nombres de bases de datos
		RelocateApplication,         // Cambio de nombres de carpetas de la aplicación
		/// <summary>
		/// The Rollback steps undo the work of the earlier Deploy, Switch and Relocate steps.
		/// </summary>
		RollbackDatabases,           // Reversión de cambios en bases de datos
		RollbackApplication,         // Reversión de cambios en carpetas de aplicación
		RollbackPackages,            // Reversión de paquetes desplegados
		RollbackAppSettings,         // Reversión de los appsettings de la versión
		MarkVersionAsAvailable,      // Versión marcada como Alta
		VerifyDatabases,             // Verificación de estados de bases de datos
		DeployVersionApplication,    // Despliegue de aplicación de versión obsoleta
		TransferVersionRecords,      // Traspaso de información de la versión
		DeleteVersionDatabases,      // Eliminación de bases de datos de la versión
		DeleteVersionApplication,    // Eliminación de carpetas de aplicación de la versión
		MarkVersionAsDeleted,        // Versión marcada como borrada

	}
}

namespace OBRIVIA.Models
{
	/// <summary>
	/// Reasons the updater cannot run in the current environment.
	/// </summary>
	public enum UpdaterValidationError
	{
		None,
		DockerNotSupported,
		HttpContextMissing,
		PlatformNotSupported,
	}
}
