/*
 * Round-trips every SML message body through Message.Write and Message.Read. Write wraps a body in
 * a Message with a fixed transaction id, group and abort flag and returns the bytes; Read parses
 * them into a new Message. The main test writes each body, reads it back and writes the result
 * again, in both the optimized and the plain mode, and requires identical bytes. It then
 * spot-checks values that a byte match alone would not name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DRATEVEX.Common.Units;
using DRATEVEX.Metering.Obis;
using DRATEVEX.Metering.Sml;
using DRATEVEX.Metering.Sml.ComplexTypes;
using DRATEVEX.Metering.Sml.Messages;
using Microsoft.VisualStudio.TestTools.UnitTesting;

namespace DRATEVEX.Sml.Test
{
    [TestClass]
    public class SmlWriteTest
    {
        private static byte[] Write(ISmlType body, bool optimized)
        {
            var m = new Message { TransactionId = new byte[] { 0x01, 0x02 }, GroupNo = 1, AbortOnError = AbortOnError.AbortImmediately, Body = body };
            var stream = new MemoryStream();
            // Each mode is compared only with its own output, never with the other mode's.
            m.Write(stream, optimized);
            return stream.ToArray();
        }

        private static Message Read(byte[] bytes)
        {
            var m = new Message();
            m.Read(new MemoryStream(bytes));
            return m;
        }

        [TestMethod]
        public void EachBodyWrittenAndReadBack()
        {
            var path = new List<ObisId> { new ObisId("1-0:1.8.0*255") };
            // A negative SeasonTimeOffset checks that signed time fields keep their sign.
            var local = new Time { Type = TimeType.LocalTimestamp, Timestamp = 1700000000, LocalOffset = 60, SeasonTimeOffset = -60 };
            var boot = new Time { Type = TimeType.BootTimestamp, Timestamp = 300 };
            var tupel = new TupelEntry { ServerId = new byte[] { 9 }, SecIndex = boot, Status = 1 };
            // This value is negative and needs more than 32 bits.
            tupel.PA.Value = -123456789012L;
            tupel.R3.Scaler = -2;
            var listEntry = new ListEntry
            {
                Name = new ObisId("1-0:2.8.0*255"), Status = 0x100, Time = local, Unit = Unit.None, Scaler = -1,
                Value = new TimestampedValue { Time = boot, Status = 7, Value = new CosemScalerUnit(-3, Unit.None) }
            };
            // One tree carries children of several value kinds and is reused in three bodies. The
            // 300-byte child is longer than a one-byte SML type-length field can state, so it
            // needs a multi-byte length.
            var tree = new Tree
            {
                NameAsBytes = new byte[] { 1, 0, 1, 8, 0, 255 }, Value = 12345UL,
                Childs = new List<Tree>
                {
                    new Tree { NameAsBytes = new byte[] { 1 }, Value = tupel },
                    new Tree { NameAsBytes = new byte[] { 2 }, Value = listEntry },
                    new Tree { NameAsBytes = new byte[] { 3 }, Value = new PeriodEntry { Name = path[0], Scaler = 1, Value = true } },
                    new Tree { NameAsBytes = new byte[] { 4 }, Value = local },
                    new Tree { NameAsBytes = new byte[] { 5 }, Value = new byte[300] },
                }
            };
            // Indexes into this array are used after the loop: 6 is GetProfileListRequest, 9 is
            // GetProcParameterResponse and 10 is SetProcParameterRequest, so new bodies go at the
            // end.
            var bodies = new ISmlType[]
            {
                new OpenRequest { Codepage = "cp", ClientId = new byte[] { 1 }, ReqFileId = new byte[] { 2 }, ServerId = new byte[] { 3 }, Username = "u", Password = "p", Version = 1 },
                new OpenResponse { ClientId = new byte[] { 1 }, ReqFileId = new byte[] { 2 }, ServerId = new byte[] { 3 }, RefTime = local, Version = 1 },
                new CloseRequest { GlobalSignature = new byte[] { 4 } },
                new CloseResponse(),
                new GetProfilePackRequest { ServerId = new byte[] { 3 }, WithRawdata = true, BeginTime = boot, EndTime = local, ParameterTreePath = path, ObjectList = new List<byte[]> { new byte[] { 5 } }, DasDetails = tree },
                new GetProfilePackResponse
                {
                    ServerId = new byte[] { 3 }, ActTime = boot, RegPeriod = 900, ParameterTreePath = path,
                    HeaderList = new List<ProfObjHeaderEntry> { new ProfObjHeaderEntry { Name = path[0], Scaler = -1 } },
                    PeriodList = new List<ProfObjPeriodEntry> { new ProfObjPeriodEntry { ValTime = boot, Status = 2, ValueList = new List<ValueEntry> { new ValueEntry { Value = -5L } } } },
                    Rawdata = new byte[] { 6 }
                },
                new GetProfileListRequest { Username = "u", ParameterTreePath = path },
                new GetProfileListResponse { ServerId = new byte[] { 3 }, ActTime = boot, ParameterTreePath = path, ValTime = local, Status = ulong.MaxValue, PeriodList = new List<PeriodEntry> { new PeriodEntry { Name = path[0], Value = boot } } },
                new GetProcParameterRequest { ServerId = new byte[] { 3 }, Password = "p", ParameterTreePath = path, Attribute = new byte[] { 7 } },
                new GetProcParameterResponse { ServerId = new byte[] { 3 }, ParameterTreePath = path, ParameterTree = tree },
                new SetProcParameterRequest { ServerId = new byte[] { 3 }, ParameterTreePath = path, ParameterTree = new Tree { NameAsBytes = new byte[] { 1 }, Value = (byte)5 } },
                new GetListRequest { ClientId = new byte[] { 1 }, ListName = new byte[] { 8 } },
                new GetListResponse { ServerId = new byte[] { 3 }, ActSensorTime = boot, ValList = new List<ListEntry> { listEntry } },
                new AttentionResponse { ServerId = new byte[] { 3 }, AttentionNo = Attention.Ok, AttentionMsg = new byte[] { 9 }, AttentionDetails = tree },
            };

            foreach (var optimized in new[] { true, false })
            {
                foreach (var body in bodies)
                {
                    var bytes = Write(body, optimized);
                    var m = Read(bytes);
                    // Read must pick the body type from the bytes.
                    Assert.AreEqual(body.GetType(), m.Body.GetType());
                    // Comparing bytes rather than objects covers every field without needing
                    // Equals on the types, and the body type name labels a failure.
                    CollectionAssert.AreEqual(bytes, Write(m.Body, optimized), body.GetType().Name);
                }
            }

            // Message exposes each body through a typed property such as GetProcParameterResponse.
            var res = Read(Write(bodies[9], true)).GetProcParameterResponse;
            Assert.AreEqual(12345UL, res.ParameterTree.Value);
            // Children come back in the order they were written.
            Assert.AreEqual(-123456789012L, ((TupelEntry)res.ParameterTree.Childs[0].Value).PA.Value);
            var entry = (ListEntry)res.ParameterTree.Childs[1].Value;
            Assert.AreEqual((short)-60, entry.Time.SeasonTimeOffset);
            Assert.AreEqual((sbyte)-3, ((CosemScalerUnit)((TimestampedValue)entry.Value).Value).Scaler);
            // The 300-byte child keeps its full length across the multi-byte length field.
            Assert.AreEqual(300, ((byte[])res.ParameterTree.Childs[4].Value).Length);
            var set = Read(Write(bodies[10], false));
            Assert.AreEqual(5UL, set.SetProcParameterRequest.ParameterTree.Value);
            Assert.AreEqual(path[0], set.SetProcParameterRequest.ParameterTreePath[0]);
            // Here Username is read through Message itself.
            Assert.AreEqual("u", Read(Write(bodies[6], true)).Username);
        }

        [TestMethod]
        public void AttentionText()
        {
            var m = Read(Write(new AttentionResponse { ServerId = new byte[] { 3 }, AttentionNo = Attention.AuthError }, true));
            Assert.AreEqual(Attention.AuthError, m.AttentionResponse.AttentionNo);
            Assert.AreEqual("AuthError", Attention.ToText(m.AttentionResponse.AttentionNo));
            // ToString shows the attention code as spaced hex followed by its name.
            Assert.AreEqual("AttentionResponse: 81 81 C7 C7 FE 02 (AuthError)", m.AttentionResponse.ToString());
            // A code without a name comes back as its hex alone.
            Assert.AreEqual("81 81 C7 C7 FE 99", Attention.ToText((ObisId)0x8181C7C7FE99));
        }
    }
}
