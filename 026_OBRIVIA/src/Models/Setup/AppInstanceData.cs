/*
 * Describes one app instance. Protocol, physical path and context are required, while hosting
 * kind, IIS settings and Kestrel settings may be left unset.
 */
namespace OBRIVIA.Models.Setup;

public class AppInstanceData
{
	public required string Protocol { get; set; }

	public required string PhysicalPath { get; set; }

	public required UpdaterRequestContext Context { get; set; }

	public HostingEnvironment Hosting { get; set; }
	public IISConfig IIS { get; set; }
	public KestrelConfig Kestrel { get; set; }
}
