using System.IO;
using DRATEVEX.Metering.Ipt.Common.Messages;

namespace DRATEVEX.Metering.Ipt.Client
{
    /// <summary>
    /// Called with the data of one push transfer (from its first block to the one marked Final).
    /// </summary>
    public delegate void PushDataReceivedDelegate(string targetName, byte[] data);

    /// <summary>
    /// A push target registered on the master: collects the blocks pushed to its channel.
    /// </summary>
    public class PushTarget
    {
        private readonly PushDataReceivedDelegate pushDataReceived;
        private readonly MemoryStream received = new MemoryStream();

        public string Name { get; }

        public uint ChannelNumber { get; set; }

        public PushTarget(string name, PushDataReceivedDelegate pushDataReceived)
        {
            Name = name;
            this.pushDataReceived = pushDataReceived;
        }

        public void OnPushDataTransferRequest(PushDataTransferRequest msg)
        {
            if (msg.Status.HasFlag(PushDataTransferStatus.Syn))
            {
                received.SetLength(0);
            }
            received.Write(msg.Data, 0, msg.Data.Length);

            if (msg.Status.HasFlag(PushDataTransferStatus.Final))
            {
                var data = received.ToArray();
                received.SetLength(0);
                pushDataReceived(Name, data);
            }
        }
    }
}
