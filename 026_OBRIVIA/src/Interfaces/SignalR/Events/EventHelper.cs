namespace OBRIVIA.Interfaces.SignalR.Events
{
    /// <summary>
    /// One event sent to the connected clients: its class and type, the data it carries (sender)
    /// and the identities it refers to.
    /// </summary>
    public class EventHelper
    {
        public EventHelper(eEventClass eventClass, eEventType eventType)
        {
            this.eventClass = eventClass;
            this.eventType = eventType;
        }

        public eEventClass eventClass { get; set; }
        public eEventType eventType { get; set; }
        public object sender { get; set; }
        public string masterIdentity { get; set; }
        public string detailIdentity { get; set; }
    }
}
