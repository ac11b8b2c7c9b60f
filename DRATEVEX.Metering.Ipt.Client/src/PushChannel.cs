using System;
using System.IO;
using DRATEVEX.Metering.Ipt.Common.Messages;

namespace DRATEVEX.Metering.Ipt.Client
{
    /// <summary>
    /// Called once a push is over: true when every block was taken and the channel closed.
    /// </summary>
    public delegate void PushFinished(bool success);

    /// <summary>
    /// Pushes a stream to a push target: opens a channel, transfers it block by block, closes the channel.
    /// <see cref="NextMessage"/> gives the next request to send.
    /// </summary>
    public class PushChannel
    {
        private const ushort OpenTimeout = 30;

        private readonly string targetName;
        private readonly Stream data;
        private readonly PushFinished pushFinished;
        private uint channelNumber;
        private uint dataSourceId;
        private int packetSize;
        private byte blockNumber;
        private bool opened;
        private bool failed;
        private bool finished;

        public PushChannel(string targetName, Stream data, PushFinished pushFinished)
        {
            this.targetName = targetName;
            this.data = data;
            this.pushFinished = pushFinished;
        }

        public IptMessage NextMessage()
        {
            if (!opened)
            {
                return new PushChannelOpenRequest(targetName, OpenTimeout);
            }
            if (failed || data.Position >= data.Length)
            {
                return new PushChannelCloseRequest(channelNumber);
            }

            var status = data.Position == 0 ? PushDataTransferStatus.Syn : PushDataTransferStatus.None;
            var block = new byte[Math.Min(packetSize, data.Length - data.Position)];
            data.ReadExactly(block);
            if (data.Position >= data.Length)
            {
                status |= PushDataTransferStatus.Final;
            }
            return new PushDataTransferRequest(channelNumber, dataSourceId, status, blockNumber++, block);
        }

        /// <summary>Returns true when the next message is to be sent.</summary>
        public bool OnPushChannelOpenResponse(PushChannelOpenResponse msg)
        {
            if (msg.Response != PushDataTransferResponseTag.Success)
            {
                OnFailure();
                return false;
            }

            opened = true;
            channelNumber = msg.ChannelNumber;
            dataSourceId = msg.DataSourceId;
            packetSize = msg.PacketSize;
            return true;
        }

        /// <summary>Returns true when the next message is to be sent (the next block, or the close request).</summary>
        public bool OnPushDataTransferResponse(PushDataTransferResponse msg)
        {
            if (msg.ChannelNumber != channelNumber)
            {
                return false;
            }
            failed |= msg.Response != PushDataTransferResponseTag.Success;
            return true;
        }

        public void OnPushChannelCloseResponse(PushChannelCloseResponse msg)
        {
            Finish(!failed && msg.Response == PushDataTransferResponseTag.Success);
        }

        public void OnFailure()
        {
            Finish(false);
        }

        private void Finish(bool success)
        {
            if (!finished)
            {
                finished = true;
                pushFinished?.Invoke(success);
            }
        }
    }
}
