using OBRIVIA.Models.Setup;

namespace OBRIVIA
{
	/// <summary>
	/// Read-only view of the running instance, plus version metadata for install and update.
	/// </summary>
	public interface IApplicationInfoProvider
	{
		/// <summary>
		/// Gets the current process ID of the running application.
		/// </summary>
		int ProcessId { get; }

		/// <summary>
		/// Gets the hosting environment of the application.
		/// </summary>
		HostingEnvironment Hosting { get; }

		/// <summary>
		/// Gets the physical path of the application.
		/// </summary>
		string PhysicalPath { get; }

		/// <summary>
		/// Gets the path to the web root directory of the application.
		/// </summary>
		string WebRootPath { get; }

		/// <summary>
		/// Gets the current version of the application.
		/// </summary>
		string CurrentVersion { get; }

		/// <summary>
		/// Gets the current version of the Obrivia framework.
		/// </summary>
		string CurrentObriviaVersion { get; }

		/// <summary>
		/// Gets the current product version of the application.
		/// </summary>
		string CurrentProductVersion { get; }

		/// <summary>
		/// Gets or sets a value indicating whether the version of the application should be refreshed.
		/// </summary>
		bool RefreshVersion { get; set; }

		/// <summary>
		/// Retrieves the instance data of the application.
		/// </summary>
		/// <returns>
		/// The <see cref="AppInstanceData"/> containing information about the current application instance.
		/// </returns>
		AppInstanceData GetInstanceData();

		/// <summary>
		/// Retrieves metadata information for a specified context, such as database or application version details.
		/// </summary>
		/// <param name="context">
		/// The scenario for which metadata is being retrieved. This parameter is used to differentiate between
		/// database metadata for installation or update, or application metadata for updates.
		/// </param>
		/// <returns>
		/// An instance of <see cref="UpdateMetadata"/> containing the relevant metadata for the specified context,
		/// or <c>null</c> if the context is not recognized.
		/// </returns>
		UpdateMetadata GetMetadata(MetadataRetrievalScenario context);
	}
}
