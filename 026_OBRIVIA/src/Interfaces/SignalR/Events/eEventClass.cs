using System.Text.Json.Serialization;

namespace OBRIVIA.Interfaces.SignalR.Events
{
    /// <summary>
    /// Class of an event; written to JSON as its name (eEventClassConverter).
    /// </summary>
    [JsonConverter(typeof(eEventClassConverter))]
    public class eEventClass
    {
        private readonly string _value;

        public eEventClass(string value)
        {
            _value = value;
        }

        public static eEventClass Process { get { return new eEventClass("Process"); } }
        public static eEventClass Push { get { return new eEventClass("Push"); } }

        public override string ToString()
        {
            return _value;
        }
    }
}
