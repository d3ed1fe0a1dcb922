/*
 * Setup steps in order; implicit values 0 to 5 follow declaration.
 */
namespace OBRIVIA.Models.Setup
{
    public enum ConfigStep
    {
        EndpointConfiguration,
        ConfigurationDatabase,
        ProjectSetup,
        DataDatabase,
		EmailSettings,
        ConfigurationComplete
    }
}
