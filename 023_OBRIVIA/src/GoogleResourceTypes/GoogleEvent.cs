using System;

namespace OBRIVIA.GoogleResourceTypes
{
    /// <summary>
    /// Calendar event in the calendar service's shape, as Google.SendEventsToGoogleApi sends it.
    /// IdElvavel is the identifier of the matching local record.
    /// </summary>
    [Serializable]
    public class GoogleEvent
    {
        public string id { get; set; }
        public string IdElvavel { get; set; }
        public StartEvent start { get; set; }
        public EndEvent end { get; set; }

        /// <summary>
        /// Shallow copy: start and end are shared with the original.
        /// </summary>
        public GoogleEvent Clone()
        {
            return (GoogleEvent)MemberwiseClone();
        }
    }
}
