/*
 * Implements the sending side of XModem-1K with CRC-16 over a stream: a hello byte, then 1024-byte
 * blocks, then an end marker, each answered by one byte from the receiver. Every wait goes through
 * ReceiveByte, which turns an elapsed timeout or the end of the stream into TimeoutException. The
 * class holds no state besides the stream, so the caller must call WaitForHello, then SendBlock
 * for each block, then SendEnd, and must handle retries itself.
 */
using DRATEVEX.Pc_Utils.CRC;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace DRATEVEX.FirmwareDownloader
{
    public class XModem
    {
        private const byte SOH = 0x01;
        private const byte STX = 0x02;
        private const byte EOT = 0x04;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;
        private const byte CAN = 0x18;
        private const byte CTRLZ = 0x1A;
        private const byte C = 67;

        private readonly Stream stream;

        public XModem(Stream stream)
        {
            this.stream = stream;
        }

        public async Task<(bool success, Exception exc)> WaitForHello(TimeSpan timeout, CancellationToken token)
        {            
            try
            {
                // The receiver asks for CRC mode by sending 'C' (67). Any other byte, including
                // NAK, counts as failure and is reported as InvalidDataException.
                bool success = await ReceiveByte(timeout, token) == C;
                if (!success)
                {
                    return (success, new InvalidDataException("Received wrong character!"));
                }

                return (success, null);
            }
            catch (TimeoutException toe)
            {
                return (false, toe);
            }
        }

        public async Task<bool> SendEnd(TimeSpan timeout, CancellationToken token)
        {
            this.stream.Write(new byte[] { EOT }, 0, 1);            
            return await ReceiveByte(timeout, token) == ACK;
        }

        public async Task<bool> SendBlock(byte[] source, int blockNumber, TimeSpan timeout, CancellationToken token)
        {
            byte[] sendBuffer = new byte[1024 + 6];
            // Prefilling with CTRLZ pads a short last block. With 2500 bytes, block 2 copies 452
            // bytes and the other 572 stay 0x1A.
            ClearBuffer(sendBuffer);

            sendBuffer[0] = STX;
            // XModem block numbers start at 1 and wrap through the byte cast. Index 0 is sent as 1
            // with complement 0xFE, and index 255 as 0 with complement 0xFF.
            sendBuffer[1] = (byte)(blockNumber + 1);
            sendBuffer[2] = (byte)(~sendBuffer[1]);

            int length = Math.Min(source.Length - blockNumber * 1024, 1024);
            Array.Copy(source, blockNumber * 1024, sendBuffer, 3, length);

            // The CRC covers all 1024 payload bytes, padding included, and is sent high byte
            // first.
            ushort crc = Crc16Ccitt.CheckCcitt(sendBuffer, 3, 1024);
            sendBuffer[1024 + 3] = (byte)((crc >> 8) & 0xFF);
            sendBuffer[1024 + 4] = (byte)(crc & 0xFF);

            this.stream.Write(sendBuffer, 0, 1024 + 5);
            return await ReceiveByte(timeout, token) == ACK;
        }

        private void ClearBuffer(byte[] buffer)
        {
            for (int a = 0; a < buffer.Length; a++)
            {
                buffer[a] = CTRLZ;
            }
        }

        private async Task<byte> ReceiveByte(TimeSpan timeout, CancellationToken token)
        {
            using var timeCts = new CancellationTokenSource(timeout);
            using var completeCts = CancellationTokenSource.CreateLinkedTokenSource(timeCts.Token, token);
            byte[] buffer = new Byte[1];
            try
            {
                var readCount = await this.stream.ReadAsync(buffer, 0, buffer.Length, completeCts.Token);
                if (readCount>0)
                {
                    return buffer[0];                    
                }

                // A zero-length read means the stream has ended, which is handled the same way as
                // a timeout.
                throw new TimeoutException();
            }
            catch (OperationCanceledException)
            {
                // Only the internal timeout becomes TimeoutException; a cancellation from the
                // caller's token is rethrown unchanged.
                if (timeCts.IsCancellationRequested)
                {
                    throw new TimeoutException();
                }

                throw;
            }
        }
    }
}
