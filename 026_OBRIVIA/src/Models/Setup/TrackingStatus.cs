namespace OBRIVIA.Models.Setup
{
    /// <summary>
    /// Explicit values, so stored statuses keep their meaning.
    /// </summary>
    public enum TrackingStatus
    {
        NotStarted = 0,
        InProgress = 1,
        Completed = 2,
        Failed = 3
    }
}
