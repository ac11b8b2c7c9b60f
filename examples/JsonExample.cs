/*
 * Round-trips a Settings object through Newtonsoft.Json and prints the JSON and the values read
 * back. The JsonConverter attributes send Key through HexStringJsonConverter and every
 * ReadoutWindow through TimeWindowJsonConverter, so both converters are used for writing and for
 * reading.
 */
using DRATEVEX.Converters.JsonConverters;
using DRATEVEX.Pc_Utils;
using Newtonsoft.Json;
using System;

namespace DRATEVEX.Examples
{
    /// <summary>
    /// `json [hex bytes]`: writes a byte array and a TimeWindow subclass with the converters and reads them back.
    /// </summary>
    public static class JsonExample
    {
        [JsonConverter(typeof(TimeWindowJsonConverter))]
        public class ReadoutWindow : TimeWindow
        {
        }

        public class Settings
        {
            [JsonConverter(typeof(HexStringJsonConverter))]
            public byte[] Key { get; set; }

            public ReadoutWindow Window { get; set; }
        }

        public static int Run(string[] args)
        {
            // With no argument, a fixed 16-byte key is used. Convert.FromHexString throws on an
            // odd-length or non-hex argument, so such input ends the run with an exception instead
            // of exit code 1.
            var settings = new Settings
            {
                Key = Convert.FromHexString(args.Length > 0 ? args[0] : "00112233445566778899AABBCCDDEEFF"),
                Window = new ReadoutWindow { StartDelay = 10, WindowSize = 60 },
            };
            var json = JsonConvert.SerializeObject(settings);
            Console.WriteLine(json);
            var back = JsonConvert.DeserializeObject<Settings>(json);
            Console.WriteLine("Key {0}, Window {1}: StartDelay {2}, WindowSize {3}", Convert.ToHexString(back.Key),
                back.Window.GetType().Name, back.Window.StartDelay, back.Window.WindowSize);
            return 0;
        }
    }
}
