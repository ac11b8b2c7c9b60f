/*
 * Carries transfer progress from XModemTransfer to its subscribers. The status-only constructor
 * marks the wait for the receiver's hello and leaves both counts at zero. The block constructor
 * always sets SendingData, and its CurrentBlock is the zero-based block about to be sent.
 */
namespace DRATEVEX.FirmwareDownloader
{
    public class FirmwareTransferProgressEventArgs
    {
        public enum TransferStatus
        {
            WaitingForHello,
            SendingData
        }

        public FirmwareTransferProgressEventArgs(TransferStatus status)
        {
            this.Status = status;
        }

        public FirmwareTransferProgressEventArgs(int currentBlock, int totalBlocks)
        {
            this.CurrentBlock = currentBlock;
            this.TotalBlocks = totalBlocks;
            this.Status = TransferStatus.SendingData;
        }

        public int CurrentBlock { get; private set; }
        public int TotalBlocks { get; private set; }

        public TransferStatus Status { get; private set; }
    }
}
