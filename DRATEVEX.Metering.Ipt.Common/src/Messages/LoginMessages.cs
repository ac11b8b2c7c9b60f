/*
 * Login, logout and watchdog commands of IP-T. Each class builds a message either from values or
 * from a stream positioned at its body, and WriteBody emits fields in the same order the stream
 * constructor reads them. The scrambled variants extend the public ones: the request appends a key
 * after the inherited strings, and the response only changes the tag.
 */
using System.IO;

namespace DRATEVEX.Metering.Ipt.Common.Messages
{
    public class PublicLoginRequest : IptMessage
    {
        public string Account { get; }
        public string Password { get; }

        public PublicLoginRequest(string account, string password)
        {
            Account = account;
            Password = password;
        }

        public PublicLoginRequest(MemoryStream data)
        {
            var reader = new BinaryReader(data);
            Account = ReadString(reader);
            Password = ReadString(reader);
        }

        public override CommandTag Tag => CommandTag.PublicLoginRequest;

        public override void WriteBody(BinaryWriter writer)
        {
            WriteString(writer, Account);
            WriteString(writer, Password);
        }
    }

    /// <summary>
    /// Login request carrying the 32-byte key both sides scramble with afterwards.
    /// </summary>
    public class ScrambledLoginRequest : PublicLoginRequest
    {
        public byte[] ScrambleKey { get; }

        public ScrambledLoginRequest(string account, string password, byte[] scrambleKey) : base(account, password)
        {
            ScrambleKey = scrambleKey;
        }

        /// <summary>
        /// The base constructor reads account and password first, so this reader continues at the
        /// key; a shorter stream yields fewer than 32 bytes.
        /// </summary>
        public ScrambledLoginRequest(MemoryStream data) : base(data)
        {
            ScrambleKey = new BinaryReader(data).ReadBytes(32);
        }

        public override CommandTag Tag => CommandTag.ScrambledLoginRequest;

        public override void WriteBody(BinaryWriter writer)
        {
            // Body order: account, password, then the raw key bytes.
            base.WriteBody(writer);
            writer.Write(ScrambleKey);
        }
    }

    public class PublicLoginResponse : IptMessage
    {
        public LoginResponseTag Response { get; }

        /// <summary>Watchdog interval in minutes.</summary>
        public ushort ReactionTime { get; }

        public string RedirectAddress { get; }

        /// <summary>
        /// RedirectAddress stays null here, so WriteBody sends it as an empty string.
        /// </summary>
        public PublicLoginResponse(LoginResponseTag response, ushort reactionTime)
        {
            Response = response;
            ReactionTime = reactionTime;
        }

        public PublicLoginResponse(MemoryStream data)
        {
            // Body: one response byte, a little-endian 16-bit watchdog time, then a
            // zero-terminated redirect address.
            var reader = new BinaryReader(data);
            Response = (LoginResponseTag)reader.ReadByte();
            ReactionTime = reader.ReadUInt16();
            RedirectAddress = ReadString(reader);
        }

        public override CommandTag Tag => CommandTag.PublicLoginResponse;

        public override void WriteBody(BinaryWriter writer)
        {
            writer.Write((byte)Response);
            writer.Write(ReactionTime);
            WriteString(writer, RedirectAddress);
        }

        public override string ToString()
        {
            return $"{base.ToString()} {Response}, watchdog {ReactionTime} min";
        }
    }

    public class ScrambledLoginResponse : PublicLoginResponse
    {
        public ScrambledLoginResponse(LoginResponseTag response, ushort reactionTime) : base(response, reactionTime)
        {
        }

        /// <summary>
        /// Same body as the public response; only Tag differs.
        /// </summary>
        public ScrambledLoginResponse(MemoryStream data) : base(data)
        {
        }

        public override CommandTag Tag => CommandTag.ScrambledLoginResponse;
    }

    public class LogoutResponse : IptMessage
    {
        public override CommandTag Tag => CommandTag.LogoutResponse;

        public override void WriteBody(BinaryWriter writer)
        {
            // The logout response carries a one-byte body that is always zero.
            writer.Write((byte)0);
        }
    }

    public class WatchdogRequest : IptMessage
    {
        /// <summary>
        /// Sends no body: WriteBody keeps the base's empty version.
        /// </summary>
        public override CommandTag Tag => CommandTag.WtgRequest;
    }

    public class WatchdogResponse : IptMessage
    {
        public WatchdogResponse()
        {
        }

        /// <summary>
        /// Takes the sequence number to answer with; the parameterless constructor leaves it at 0.
        /// </summary>
        public WatchdogResponse(byte sequenceNumber)
        {
            SequenceNumber = sequenceNumber;
        }

        public override CommandTag Tag => CommandTag.WtgResponse;
    }
}
