/*
 * Turns a stream of received IP-T bytes into a sequence of results, one per Decode call. SetData
 * appends bytes behind whatever the last Decode left unread. Decode walks a small state machine:
 * it collects the first message raw, then sorts bytes into transparent data or, after a single
 * ESC, into a command whose header gives its length. Results come out in the order the bytes
 * arrived, so callers loop on Decode until it returns NeedsMoreData or Finish before feeding more
 * data.
 */
using System;
using System.IO;

namespace DRATEVEX.Metering.Ipt.Common
{
    /// <summary>
    /// Splits the bytes received on an IP-T link into commands and transparent data. It descrambles each
    /// byte as it is taken (so a key set after a command applies to the bytes behind it), then unescapes.
    /// The first message of a link is a login message without ESC: responses on the client side, requests
    /// on the master side. State is kept across <see cref="SetData"/> calls.
    /// </summary>
    public class IptInputDecoder
    {
        public enum ResultType
        {
            Command,
            Data,
            NeedsMoreData,
            Finish
        }

        public class DecoderResult
        {
            public ResultType Type;
            public MemoryStream Data;
        }

        private enum State
        {
            Login,
            Data,
            Escape,
            Command
        }

        /// <summary>
        /// Upper bound for the length field of a header: 0x10000, that is 65536 bytes including the
        /// header.
        /// </summary>
        private const int MaxCommandLength = 0x10000;

        private readonly bool client;
        private byte[] input = new byte[0];
        private int inputPos;
        private readonly Scrambler scrambler = new Scrambler();
        private State state;
        private MemoryStream command;
        /// <summary>
        /// Total length of the command being collected, taken from its header; it only applies once
        /// the header is complete.
        /// </summary>
        private uint commandLength;
        private MemoryStream data = new MemoryStream();

        /// <param name="client">True on the client side: the link starts with a login response.</param>
        public IptInputDecoder(bool client)
        {
            this.client = client;
            Reset();
        }

        public byte[] ScrambleKey
        {
            set => scrambler.Key = value;
        }

        public void Reset()
        {
            scrambler.Key = null;
            input = new byte[0];
            inputPos = 0;
            state = State.Login;
            command = new MemoryStream();
            data = new MemoryStream();
        }

        public void SetData(byte[] buffer, int offset, int count)
        {
            // Unread bytes are kept in front of the new ones: with 3 bytes left and 10 new, input
            // becomes 13 bytes and reading starts again at 0.
            var rest = input.Length - inputPos;
            var next = new byte[rest + count];
            Array.Copy(input, inputPos, next, 0, rest);
            Array.Copy(buffer, offset, next, rest, count);
            input = next;
            inputPos = 0;
        }

        public DecoderResult Decode()
        {
            while (inputPos < input.Length)
            {
                // Each byte is descrambled as it is consumed, so a key set between Decode calls
                // applies from the next unread byte on.
                var b = scrambler.Next(input[inputPos++]);

                switch (state)
                {
                    case State.Data:
                        // In data, an ESC starts either a doubled ESC or a command; which one is
                        // known only from the next byte.
                        if (b == IptOutputEncoder.Esc)
                        {
                            state = State.Escape;
                        } else
                        {
                            data.WriteByte(b);
                        }
                        break;

                    case State.Escape:
                        // Two ESCs in a row stand for one ESC in the data: 0x41 1B 1B 42 decodes
                        // to 0x41 1B 42.
                        if (b == IptOutputEncoder.Esc)
                        {
                            data.WriteByte(b);
                            state = State.Data;
                            break;
                        }
                        state = State.Command;
                        command.WriteByte(b);
                        // Data seen before the command is returned first, so data and commands
                        // keep their order; the command byte already stored is continued on the
                        // next call.
                        if (data.Length > 0)
                        {
                            return TakeData();
                        }
                        break;

                    // Serves both the raw login message and commands after ESC; both are read the
                    // same way, by length.
                    default:
                        command.WriteByte(b);
                        if (command.Length == Header.Size)
                        {
                            CheckHeader();
                        }
                        // A command is complete when its byte count reaches the length from its
                        // header; the decoder then leaves Login for good and treats what follows
                        // as data.
                        if (command.Length >= Header.Size && command.Length == commandLength)
                        {
                            state = State.Data;
                            var result = new DecoderResult { Type = ResultType.Command, Data = command };
                            command = new MemoryStream();
                            // Rewound so the caller can read the command from its first header
                            // byte.
                            result.Data.Position = 0;
                            return result;
                        }
                        break;
                }
            }

            if (data.Length > 0)
            {
                return TakeData();
            }
            // With all input used, Finish means nothing is half-read; NeedsMoreData means a login
            // message, an ESC or a command is still incomplete.
            return new DecoderResult { Type = state == State.Data ? ResultType.Finish : ResultType.NeedsMoreData };
        }

        private void CheckHeader()
        {
            var buffer = command.GetBuffer();
            var tag = (CommandTag)BitConverter.ToUInt16(buffer, 0);
            // The length is read from the four bytes after the tag, the sequence number and the
            // zero byte, the layout IptOutputEncoder writes.
            commandLength = BitConverter.ToUInt32(buffer, 4);
            // A length shorter than a header or above 65536, or a nonzero byte 3, ends decoding
            // with an InvalidDataException.
            if (commandLength < Header.Size || commandLength > MaxCommandLength || buffer[3] != 0)
            {
                throw new InvalidDataException($"Invalid IP-T header: {Convert.ToHexString(buffer, 0, Header.Size)}");
            }
            // While still in Login, the first message must be a login from the expected side,
            // either public or scrambled.
            if (state == State.Login && (client
                    ? tag != CommandTag.PublicLoginResponse && tag != CommandTag.ScrambledLoginResponse
                    : tag != CommandTag.PublicLoginRequest && tag != CommandTag.ScrambledLoginRequest))
            {
                throw new InvalidDataException($"Expected an IP-T login message, got {tag}");
            }
        }

        private DecoderResult TakeData()
        {
            var result = new DecoderResult { Type = ResultType.Data, Data = data };
            data = new MemoryStream();
            return result;
        }
    }
}
