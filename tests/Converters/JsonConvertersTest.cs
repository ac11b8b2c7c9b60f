/*
 * Checks the hex byte-array converter and the time-window converter through Newtonsoft.Json: a
 * full round trip of a settings object, reading a plain TimeWindow with the converter passed in,
 * reading a key given as hex or as Base64, and a key left null.
 */
using DRATEVEX.Converters.JsonConverters;
using DRATEVEX.Pc_Utils;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Newtonsoft.Json;

namespace DRATEVEX.Converters.Test
{
    [TestClass]
    public class JsonConvertersTest
    {
        /// <summary>
        /// The converter sits on a subclass so the Window property picks it up from its type;
        /// ReadsTimeWindowItself covers the base class by passing the converter in explicitly.
        /// </summary>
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

        [TestMethod]
        public void RoundTripsBytesAndTimeWindow()
        {
            var json = JsonConvert.SerializeObject(new Settings
            {
                Key = new byte[] { 0x0A, 0x1B, 0xFF },
                Window = new ReadoutWindow { StartDelay = 10, WindowSize = 60 },
            });

            // Pins the written form: the three bytes become the upper-case string 0A1BFF, and the
            // window becomes an object holding its two numbers.
            Assert.AreEqual("{\"Key\":\"0A1BFF\",\"Window\":{\"StartDelay\":10,\"WindowSize\":60}}", json);
            var back = JsonConvert.DeserializeObject<Settings>(json);
            CollectionAssert.AreEqual(new byte[] { 0x0A, 0x1B, 0xFF }, back.Key);
            Assert.AreEqual(10u, back.Window.StartDelay);
            Assert.AreEqual(60u, back.Window.WindowSize);
        }

        [TestMethod]
        public void ReadsTimeWindowItself()
        {
            var window = JsonConvert.DeserializeObject<TimeWindow>("{\"StartDelay\":10,\"WindowSize\":60}", new TimeWindowJsonConverter());

            Assert.AreEqual(10u, window.StartDelay);
            Assert.AreEqual(60u, window.WindowSize);
        }

        [TestMethod]
        public void ReadsHexAndBase64()
        {
            // Lower-case hex is accepted when reading, although writing produces upper case.
            CollectionAssert.AreEqual(new byte[] { 1, 2, 3, 0xFF }, JsonConvert.DeserializeObject<Settings>("{\"Key\":\"010203ff\"}").Key);
            // A string that is not hex must be read as Base64 and give the same four bytes.
            CollectionAssert.AreEqual(new byte[] { 1, 2, 3, 0xFF }, JsonConvert.DeserializeObject<Settings>("{\"Key\":\"AQID/w==\"}").Key);
        }

        [TestMethod]
        public void NullBytesRoundTrip()
        {
            var json = JsonConvert.SerializeObject(new Settings());

            // Key stays unset, so the JSON carries null for it, and reading that back must give
            // null rather than an empty array.
            Assert.IsNull(JsonConvert.DeserializeObject<Settings>(json).Key);
        }
    }
}
