// Stands in for an LMN base meter (the meter the BaseMeter View edits): a serial device that speaks
// HDLC (SNRM/UA, I-frames, DISC/UA) with SML requests and answers in the I-frames, over a register
// map loaded from a text file such as lmn-meter.txt.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using DRATEVEX.Metering.Base;
using DRATEVEX.Metering.LMN.BaseMeter;
using DRATEVEX.Metering.LMN.HDLC;
using DRATEVEX.Metering.Obis;
using DRATEVEX.Metering.Sml;
using DRATEVEX.Metering.Sml.ComplexTypes;
using DRATEVEX.Metering.Sml.Messages;

namespace DRATEVEX.Stubs
{
    /// <summary>
    /// The register file holds one register a line: OBIS id, access (r, w, rw or - for neither) and
    /// value (true or false, a decimal number, 0x and hex bytes, or "text"); # starts a comment.
    /// Reads answer the stored value, writes replace it; a register without the access is refused
    /// with Attention AuthError, an unknown one with GetParamError or SetParamError.
    /// </summary>
    public class LmnMeter
    {
        private readonly Dictionary<ObisId, (string Access, object Value)> registers = new Dictionary<ObisId, (string, object)>();
        private int sendSequence;

        public LmnMeter(string registerFile)
        {
            foreach (var line in File.ReadLines(registerFile))
            {
                var parts = line.Split('#')[0].Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 3)
                {
                    registers[new ObisId(parts[0])] = (parts[1], RegisterValue.Parse(parts[2].Trim()));
                }
            }
        }

        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: lmn-meter <serial port> <register file>");
                return 1;
            }

            var meter = new LmnMeter(args[1]);
            using var stream = new SerialMeterCommStreamAsync(new SerialPort(args[0], 921600));
            Console.WriteLine($"LMN meter with {meter.registers.Count} registers on {args[0]}");
            meter.Serve(stream);
            return 0;
        }

        /// <summary>
        /// Answers the frames on the stream until it ends; a bad frame gets no answer.
        /// </summary>
        public void Serve(Stream stream)
        {
            var reader = new HdlcFrameReader(new BufferedStream(stream));
            var writer = new HdlcFrameWriter(stream);
            while (true)
            {
                HdlcFrame frame;
                try
                {
                    frame = reader.Read();
                }
                catch (InvalidDataException e)
                {
                    Console.Error.WriteLine(e.Message);
                    continue;
                }

                var answer = new HdlcFrame(frame.FrameType == HdlcFrameType.IFrame ? HdlcFrameType.IFrame : HdlcFrameType.UA);
                if (frame.FrameType == HdlcFrameType.SNrm)
                {
                    sendSequence = 0;
                }
                else if (frame.FrameType == HdlcFrameType.IFrame)
                {
                    answer.ControlByte.SendSequence = sendSequence;
                    answer.ControlByte.ReceiveSequence = (frame.ControlByte.SendSequence + 1) % 8;
                    sendSequence = (sendSequence + 1) % 8;
                    answer.Information = Answer(frame.Information);
                }

                Copy(frame.DestinationAddress, answer.SourceAddress);
                Copy(frame.SourceAddress, answer.DestinationAddress);
                answer.ControlByte.PollFinal = true;
                writer.Write(answer);
            }
        }

        private static void Copy(HdlcAddress from, HdlcAddress to)
        {
            if (from.Lower.HasValue)
                to.Set(from.Upper, from.Lower.Value);
            else
                to.Set(from.Upper);
        }

        /// <summary>
        /// One SML answer for each request message in the I-frame.
        /// </summary>
        private Stream Answer(Stream requests)
        {
            var answers = new MemoryStream();
            while (requests.Position < requests.Length)
            {
                var request = new Message();
                request.Read(requests);
                var answer = new Message { TransactionId = request.TransactionId, GroupNo = request.GroupNo };
                answer.Body = request.Body switch
                {
                    OpenRequest open => new OpenResponse { ReqFileId = open.ReqFileId },
                    CloseRequest => new CloseResponse(),
                    GetProcParameterRequest get => Get(get.ParameterTreePath.Last()),
                    SetProcParameterRequest set => Set(set.ParameterTreePath.Last(), set.ParameterTree.Value),
                    _ => AttentionOf(Attention.UnexpectedMessage)
                };
                answer.Write(answers);
            }

            answers.Position = 0;
            return answers;
        }

        private ISmlType Get(ObisId id)
        {
            if (!registers.TryGetValue(id, out var register))
                return AttentionOf(Attention.GetParamError);
            if (!register.Access.Contains('r'))
                return AttentionOf(Attention.AuthError);
            return new GetProcParameterResponse
            {
                ParameterTreePath = new List<ObisId> { id },
                ParameterTree = new Tree { NameAsBytes = id.ToArray(), Value = register.Value }
            };
        }

        private ISmlType Set(ObisId id, object value)
        {
            if (!registers.TryGetValue(id, out var register))
                return AttentionOf(Attention.SetParamError);
            if (!register.Access.Contains('w'))
                return AttentionOf(Attention.AuthError);
            registers[id] = (register.Access, value);
            return AttentionOf(Attention.Ok);
        }

        private static AttentionResponse AttentionOf(ObisId number)
        {
            return new AttentionResponse { AttentionNo = number };
        }
    }
}
