
/*
 * Maps an updater context to a name and to its counterpart. FRONT and BACK give Frontend and
 * Backend and swap with each other.
 */
namespace OBRIVIA.Models.Setup;

public static class UpdaterRequestContextExtension
{
	public static string PathName(this UpdaterRequestContext target)
	{
		return target switch
		{
			UpdaterRequestContext.FRONT => "Frontend",
			UpdaterRequestContext.BACK => "Backend",
			_ => ""
		};
	}

	/// <summary>
	/// Any value other than FRONT or BACK maps to NONE, so NONE is its own opposite; PathName gives
	/// an empty string for the same values.
	/// </summary>
	public static UpdaterRequestContext Opposite(this UpdaterRequestContext target)
	{
		return target switch
		{
			UpdaterRequestContext.FRONT => UpdaterRequestContext.BACK,
			UpdaterRequestContext.BACK => UpdaterRequestContext.FRONT,
			_ => UpdaterRequestContext.NONE
		};
	}
}
