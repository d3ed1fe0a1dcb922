namespace OBRIVIA.Models.Setup
{
	/// <summary>
	/// NONE is 0; the error codes start at 1000 and count up from there.
	/// </summary>
	public enum UpdaterErrorCode
	{
		NONE,

		UNKNOWN = 1000,
		VERSION_NOT_FOUND,
		UPDATE_FAILED,
		SWITCH_FAILED,
		ROLLBACK_FAILED,
		COMMIT_FAILED,
		HEALTH_CHECK_FAILED,
	}

}
