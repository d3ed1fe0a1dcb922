/*
 * Converts eEventClass and eEventType to and from plain JSON strings for System.Text.Json. Read
 * passes the current string token to the type's string constructor, and Write emits the value's
 * ToString, so a round trip needs ToString to produce text the constructor accepts.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace OBRIVIA.Interfaces.SignalR.Events
{
    public class eEventClassConverter : JsonConverter<eEventClass>
    {
        public override eEventClass Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // GetString returns null for a JSON null token and throws for non-string tokens such
            // as numbers, so only string or null values reach the constructor.
            return new eEventClass(reader.GetString());
        }

        public override void Write(Utf8JsonWriter writer, eEventClass value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString());
        }
    }

    public class eEventTypeConverter : JsonConverter<eEventType>
    {
        public override eEventType Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            return new eEventType(reader.GetString());
        }

        public override void Write(Utf8JsonWriter writer, eEventType value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString());
        }
    }
}
