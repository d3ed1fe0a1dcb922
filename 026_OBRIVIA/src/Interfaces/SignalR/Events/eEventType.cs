using System.Text.Json.Serialization;

namespace OBRIVIA.Interfaces.SignalR.Events
{
    /// <summary>
    /// Type of an event; written to JSON as its name (eEventTypeConverter).
    /// </summary>
    [JsonConverter(typeof(eEventTypeConverter))]
    public class eEventType
    {
        private readonly string _value;

        public eEventType(string value)
        {
            _value = value;
        }

        /// <summary>
        /// Each read builds a new instance, and Equals is not overridden, so compare by ToString.
        /// The text is what the converter writes to JSON, so renaming a value changes what clients
        /// receive.
        /// </summary>
        public static eEventType Notify { get { return new eEventType("Notify"); } }
        public static eEventType Error { get { return new eEventType("Error"); } }
        public static eEventType Executed { get { return new eEventType("Executed"); } }
        public static eEventType Info { get { return new eEventType("Info"); } }
        public static eEventType Updated { get { return new eEventType("Updated"); } }
        public static eEventType Inserted { get { return new eEventType("Inserted"); } }

        public override string ToString()
        {
            return _value;
        }
    }
}
