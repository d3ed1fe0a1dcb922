using Newtonsoft.Json;

namespace OBRIVIA.Models.Setup
{
    /// <summary>
    /// Passed to GetMetadata to choose which metadata to return.
    /// </summary>
    public enum MetadataRetrievalScenario
    {
        InstallDatabase, // Installation - Database Creation
        UpdateDatabase,  // Existing Database Updating
        UpdateApplication   // Application Updating without instructions about databases.
    }

    /// <summary>
    /// How the app is hosted; Docker appears as an unsupported case in UpdaterValidationError.
    /// </summary>
    public enum HostingEnvironment
    {
        IIS,
        Kestrel,
        Docker
    }

    public enum SetupProcessType
    {
        Install,
        Update
    }
}
