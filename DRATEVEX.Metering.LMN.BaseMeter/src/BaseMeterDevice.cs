using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DRATEVEX.Metering.Base;
using DRATEVEX.Metering.LMN.HDLC;
using DRATEVEX.Metering.Obis;
using DRATEVEX.Metering.Sml;
using DRATEVEX.Metering.Sml.ComplexTypes;
using DRATEVEX.Metering.Sml.Messages;

namespace DRATEVEX.Metering.LMN.BaseMeter
{
    /// <summary>
    /// A base meter on the LMN bus. Each request is one HDLC I-frame holding the SML messages
    /// Open.Req, the request and Close.Req; the meter answers with one I-frame holding Open.Res, the
    /// answer (GetProcParameter.Res or Attention.Res) and Close.Res.
    /// </summary>
    public class BaseMeterDevice : IDisposable
    {
        public const int ClientAddress = 16;
        public const int MeterAddressUpper = 16;
        public const int MeterAddressLower = 17;

        private readonly IMeterCommStreamAsync stream;
        private readonly FrameStream frames;
        private readonly HdlcFrameWriter writer;
        private HdlcFrameReader reader;
        private readonly object exchangeLock = new object();
        private int sendSequence;
        private int receiveSequence;
        private uint transactionId;

        public BaseMeterDevice(IMeterCommStreamAsync stream)
        {
            this.stream = stream;
            frames = new FrameStream(this);
            writer = new HdlcFrameWriter(frames);
        }

        /// <summary>
        /// How long the meter may take to send each part of its answer.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Opens the HDLC link (SNRM, answered by UA).
        /// </summary>
        public void Open()
        {
            // Each port read takes a while, so the reader takes what has come in at once; a new
            // reader drops what came before.
            stream.DiscardInBuffer();
            reader = new HdlcFrameReader(new BufferedStream(frames));
            Exchange(new HdlcFrame(HdlcFrameType.SNrm), HdlcFrameType.UA);
            sendSequence = 0;
            receiveSequence = 0;
        }

        /// <summary>
        /// Closes the HDLC link (DISC, answered by UA).
        /// </summary>
        public void Close()
        {
            Exchange(new HdlcFrame(HdlcFrameType.Disc), HdlcFrameType.UA);
        }

        /// <summary>
        /// The register's value, or the ResultCode with which the meter refused the read.
        /// </summary>
        public object Read(ObisId id)
        {
            var answer = Request(new GetProcParameterRequest { ParameterTreePath = new List<ObisId> { id } });
            if (answer is GetProcParameterResponse response)
            {
                return response.ParameterTree?.Value;
            }

            return Result(answer);
        }

        /// <summary>
        /// Writes a bool, an integer or a byte[] to the register.
        /// </summary>
        public ResultCode Write(ObisId id, object value)
        {
            return Result(Request(new SetProcParameterRequest
            {
                ParameterTreePath = new List<ObisId> { id },
                ParameterTree = new Tree { NameAsBytes = id.ToArray(), Value = value }
            }));
        }

        /// <summary>
        /// Reads every register of <see cref="RegisterTable"/>.
        /// </summary>
        public BaseMeterInfo ReadInfo()
        {
            var registers = new List<RegisterValue>();
            foreach (var (id, category) in RegisterTable.All)
            {
                registers.Add(new RegisterValue(this, id, category) { Value = Read(id) });
            }

            return new BaseMeterInfo(this, registers);
        }

        public void Dispose()
        {
            stream.Dispose();
        }

        private static ResultCode Result(ISmlType answer)
        {
            if (answer is AttentionResponse attention)
            {
                return (ResultCode)((ulong)attention.AttentionNo & 0xFFFF);
            }

            throw new IOException("The meter answered with " + answer?.GetType().Name);
        }

        /// <summary>
        /// Sends the request in an I-frame and returns the body of the answer between Open.Res and
        /// Close.Res.
        /// </summary>
        private ISmlType Request(ISmlType body)
        {
            lock (exchangeLock)
            {
                var messages = new MemoryStream();
                foreach (var request in new[] { new OpenRequest(), body, new CloseRequest() })
                {
                    new Message { TransactionId = BitConverter.GetBytes(++transactionId), Body = request }.Write(messages);
                }

                var frame = new HdlcFrame(HdlcFrameType.IFrame) { Information = new MemoryStream(messages.ToArray()) };
                frame.ControlByte.SendSequence = sendSequence;
                frame.ControlByte.ReceiveSequence = receiveSequence;
                var answer = Exchange(frame, HdlcFrameType.IFrame);
                sendSequence = (sendSequence + 1) % 8;
                receiveSequence = (answer.ControlByte.SendSequence + 1) % 8;

                ISmlType result = null;
                while (answer.Information != null && answer.Information.Position < answer.Information.Length)
                {
                    var message = new Message();
                    message.Read(answer.Information);
                    if (!(message.Body is OpenResponse) && !(message.Body is CloseResponse))
                    {
                        result = message.Body;
                    }
                }

                return result;
            }
        }

        private HdlcFrame Exchange(HdlcFrame frame, HdlcFrameType answerType)
        {
            frame.SourceAddress.Set(ClientAddress);
            frame.DestinationAddress.Set(MeterAddressUpper, MeterAddressLower);
            frame.ControlByte.PollFinal = true;
            lock (exchangeLock)
            {
                writer.Write(frame);
                var answer = reader.Read();
                if (answer.FrameType != answerType)
                {
                    throw new IOException($"The meter answered {frame.FrameType} with {answer.FrameType}");
                }

                return answer;
            }
        }

        /// <summary>
        /// The meter stream as a Stream for the HDLC reader and writer; a read ends with a
        /// TimeoutException when no byte comes within Timeout.
        /// </summary>
        private class FrameStream : Stream
        {
            private readonly BaseMeterDevice device;

            public FrameStream(BaseMeterDevice device)
            {
                this.device = device;
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                using var cancel = new CancellationTokenSource(Timeout);
                try
                {
                    // Off the caller's thread, so a UI thread waiting here cannot block the read.
                    return Task.Run(() => device.stream.ReadAsync(buffer, offset, count, cancel.Token)).GetAwaiter().GetResult();
                }
                catch (OperationCanceledException)
                {
                    throw new TimeoutException("The meter did not answer");
                }
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                Task.Run(() => device.stream.WriteAsync(buffer, offset, count, CancellationToken.None)).GetAwaiter().GetResult();
            }

            public override void Flush()
            {
                device.stream.Flush();
            }

            public override bool CanRead => true;

            public override bool CanSeek => false;

            public override bool CanWrite => true;

            public override long Length => throw new NotSupportedException();

            public override long Position
            {
                get => throw new NotSupportedException();
                set => throw new NotSupportedException();
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }
        }
    }
}
