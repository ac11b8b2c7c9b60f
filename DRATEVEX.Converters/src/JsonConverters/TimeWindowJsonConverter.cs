/*
 * Serializes a TimeWindow as a JSON object holding StartDelay and WindowSize, and builds a
 * TimeWindow, or a class derived from it, back from such an object. ReadJson first loads the whole
 * token. It then fills a new instance property by property and falls back to StartDelay and
 * MaxDelay when the first pair cannot be read.
 */
namespace DRATEVEX.Converters.JsonConverters
{
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;

    public sealed class TimeWindowJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(DRATEVEX.Pc_Utils.TimeWindow).Equals(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is DRATEVEX.Pc_Utils.TimeWindow tw)
            {
                // Only StartDelay and WindowSize are written. MaxDelay is never written and is
                // only read as a fallback.
                writer.WriteStartObject();
                writer.WritePropertyName(nameof(tw.StartDelay));
                writer.WriteValue(tw.StartDelay);
                writer.WritePropertyName(nameof(tw.WindowSize));
                writer.WriteValue(tw.WindowSize);
                writer.WriteEndObject();
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Only TimeWindow or a class derived from it gets built here; any other requested type
            // reads as null.
            if (objectType.IsClass && typeof(DRATEVEX.Pc_Utils.TimeWindow).IsAssignableFrom(objectType))
            {
                // Activator.CreateInstance needs a public parameterless constructor on the
                // requested type.
                if (Activator.CreateInstance(objectType) is DRATEVEX.Pc_Utils.TimeWindow timeWindow)
                {
                    var jt = JToken.Load(reader);
                    // Reads StartDelay and WindowSize first; if either is missing, it falls back
                    // to StartDelay and MaxDelay.
                    try
                    {
                        timeWindow.StartDelay = jt[nameof(timeWindow.StartDelay)].Value<uint>();
                        timeWindow.WindowSize = jt[nameof(timeWindow.WindowSize)].Value<uint>();
                    }
                    catch
                    {
                        // This runs when StartDelay or WindowSize is missing or cannot be
                        // converted to uint, and StartDelay is read again. If this also fails, the
                        // instance keeps whatever values it already holds, including a StartDelay
                        // set by the first attempt.
                        try
                        {
                            timeWindow.StartDelay = jt[nameof(timeWindow.StartDelay)].Value<uint>();
                            timeWindow.MaxDelay = jt[nameof(timeWindow.MaxDelay)].Value<uint>();
                        }
                        catch
                        {
                            // Ignored
                        }
                    }

                    return timeWindow;
                }
            }

            return null;
        }
    }
}
