/*
 * Checks ObisId parsing from each text and byte notation, the rejection of malformed input,
 * building from numbers, formatting, member-wise comparison and label text. Each data row pairs an
 * input with the full A-B:C.D.E*F string that ToString always produces.
 */
using System.Globalization;
using DRATEVEX.Metering.Obis;
using DRATEVEX.Metering.Obis.Labels;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRATEVEX.Obis.Test
{
    [TestClass]
    public class ObisIdTest
    {
        [TestMethod]
        [DataRow("1-0:1.8.0*255", "1-0:1.8.0*255")]
        [DataRow("1-0:1.8.0.2", "1-0:1.8.0*2")]
        [DataRow("7-1:3.0.0", "7-1:3.0.0*255")]
        [DataRow("1.8.1*3", "1-1:1.8.1*3")]
        [DataRow("2:1.8.1", "1-2:1.8.1*255")]
        [DataRow("1.8.2", "1-1:1.8.2*255")]
        [DataRow("2:1.8", "1-2:1.8.0*255")]
        [DataRow("1.8*2", "1-1:1.8.0*2")]
        [DataRow("C.1", "1-1:96.1.0*255")]
        [DataRow("0-0:F.F.0*255", "0-0:97.97.0*255")]
        [DataRow("1 - 0:1.8.0", "1-0:1.8.0*255")]
        [DataRow("0100010800FF", "1-0:1.8.0*255")]
        [DataRow("01 00 01 08 00 ff", "1-0:1.8.0*255")]
        public void ParsesEachNotation(string text, string expected)
        {
            // Missing parts are filled in: A defaults to 1, B to 1 in short forms, E to 0 and F to
            // 255. Letters stand for codes, C for 96 and F for 97, as the rows show.
            Assert.IsTrue(ObisId.TryParseString(text, out ObisId id));
            Assert.AreEqual(expected, id.ToString());
            // The constructor is only tried on compact text forms; spaced input and twelve-digit
            // hex input go through TryParseString alone.
            if (!text.Contains(" ") && text.Length != 12)
            {
                Assert.AreEqual(id, new ObisId(text));
            }
        }

        [TestMethod]
        [DataRow("1-0:1.8.0*256")]
        [DataRow("1-0:1.8.0*255*1")]
        [DataRow("1-0:1..0*255")]
        [DataRow("1")]
        [DataRow("1:0-1.8.0")]
        [DataRow("C-0:1.8.0")]
        [DataRow("1C.8")]
        [DataRow("1000.8")]
        [DataRow("1,8")]
        [DataRow("0100010800FG")]
        [DataRow(null)]
        public void RefusesMalformedText(string text)
        {
            Assert.IsFalse(ObisId.TryParseString(text, out ObisId id));
            Assert.IsFalse(id.Valid);
            // Null and blank text are only tried with TryParseString.
            if (!string.IsNullOrWhiteSpace(text))
            {
                // A failed Set leaves the id invalid, also when parts before the faulty one were set.
                Assert.IsFalse(new ObisId(text).Valid);
                ObisId converted = text;
                Assert.IsFalse(converted.Valid);
                var reused = new ObisId("1-0:1.8.0*255");
                Assert.IsFalse(reused.Set(text));
                Assert.AreEqual(ObisId.Invalid, reused);
            }
        }

        [TestMethod]
        public void BuildsFromBytesAndNumbers()
        {
            var expected = new ObisId("1-0:1.8.0*255");
            Assert.AreEqual(expected, new ObisId(new byte[] { 1, 0, 1, 8, 0, 255 }));
            Assert.AreEqual(expected, ObisId.Parse(expected.ToArray()));
            Assert.AreEqual(expected, new ObisId(1, 0, 1, 8, 0, 255));
            // As a number, the six bytes run from A in the highest of 48 bits to F in the lowest:
            // 01 00 01 08 00 FF.
            Assert.AreEqual(expected, (ObisId)0x0100010800FFul);
            Assert.AreEqual(0x0100010800FFul, (ulong)expected);
            Assert.IsTrue(ObisId.TryParse(new byte[] { 1, 0, 1, 8, 0, 255 }, out ObisId parsed));
            Assert.AreEqual(expected, parsed);
            // Adapt replaces E and F, so 1.8.0*255 becomes 1.8.1*3.
            Assert.AreEqual(new ObisId("1-0:1.8.1*3"), expected.Adapt(1, 3));

            Assert.IsFalse(ObisId.TryParse(new byte[5], out parsed));
            Assert.IsFalse(parsed.Valid);
            // A wrong byte count makes TryParse return false, but makes the constructor throw
            // ArgumentException.
            Assert.ThrowsExactly<System.ArgumentException>(() => new ObisId(new byte[7]));
        }

        [TestMethod]
        public void FormatsEachWay()
        {
            var id = new ObisId(129, 129, 199, 130, 5, 255);
            Assert.AreEqual("129-129:199.130.5*255", id.ToString());
            // Hex output is upper case, with a space or the given separator between bytes;
            // ToEdisString keeps only C.D.E.
            Assert.AreEqual("81 81 C7 82 05 FF", id.ToHexString());
            Assert.AreEqual("81-81-C7-82-05-FF", id.ToHexString("-"));
            Assert.AreEqual("199.130.5", id.ToEdisString());
            // The spaced hex form parses back to the same id.
            Assert.IsTrue(ObisId.TryParseString(id.ToHexString(), out ObisId back));
            Assert.AreEqual(id, back);
        }

        [TestMethod]
        public void ComparesByMembers()
        {
            var a = new ObisId("1-0:1.8.0*255");
            var b = new ObisId("1-1:1.8.0*2");
            // These are equal because a missing F defaults to 255.
            Assert.IsTrue(a.Equals((object)new ObisId("1-0:1.8.0")));
            // These are not equal because the short form sets B to 1, not 0.
            Assert.IsFalse(a == new ObisId("1.8.0*255"));
            Assert.IsTrue(a != b);
            // a and b differ only in B and F. Masks without those members match, AllButPreValue
            // fails on B, and PreValue fails on F.
            Assert.IsTrue(a.CompareTo(b, ObisIdMembers.MeasurandModeTariff));
            Assert.IsTrue(a.CompareTo(b, ObisIdMembers.C | ObisIdMembers.D | ObisIdMembers.E));
            Assert.IsFalse(a.CompareTo(b, ObisIdMembers.AllButPreValue));
            Assert.IsFalse(a.CompareTo(b, ObisIdMembers.PreValue));
            // Only F differs here, so leaving out the pre-value gives a match.
            Assert.IsTrue(a.CompareTo(new ObisId("1-0:1.8.0*7"), ObisIdMembers.AllButPreValue));
        }

        [TestMethod]
        [DataRow("1-0:1.8.0*255", "Σ Wirkleistung+, Zeitintegral 1 (total)")]
        [DataRow("1-0:2.8.1*255", "Σ Wirkleistung-, Zeitintegral 1 (Tarif 1)")]
        [DataRow("1-0:16.7.0*255", "Aktuelle Wirkleistung")]
        [DataRow("1-0:32.7.255*255", "L1 Spannung, Momentanwert")]
        [DataRow("1-0:0.0.2*255", "Geräte-ID 2")]
        [DataRow("1-0:96.1.0*255", "Seriennummer")]
        [DataRow("1-0:0.9.11*0", "Zeit")]
        [DataRow("7-0:3.0.0*3", "Betriebsvolumen+ (Zählerstand), Vorwert 3")]
        [DataRow("6-0:10.0.0*255", "Temperatur")]
        [DataRow("1-0:200.8.0*255", "")]
        [DataRow("7-0:200.0.0*3", "")]
        public void GivesText(string text, string expected)
        {
            var id = new ObisId(text);
            Assert.AreEqual(expected, id.ToText());
            // ToText gives an empty string when no text is known, and ToLabel then falls back to
            // the id string.
            Assert.AreEqual(expected == "" ? text : expected, id.ToLabel(CultureInfo.InvariantCulture));
        }
    }
}
