/*
 * Builds M-Bus request frames as new byte arrays, except the deselection frame. That frame is one
 * shared static array returned on every call, so writing into it changes what later calls return.
 * Builders with parameters patch a fixed template, then recompute its checksum with
 * MBusTelegram.CalcCheckSum.
 */
namespace DRATEVEX.Metering.MBus
{
    public static  class MBusTelegramFactory
    {
        private static readonly byte[] slaveDeselection = { 0x10, 0x40, 0xFF, 0x3F, 0x16 };

        public static byte[] SlaveSelectionTelegram(uint secondaryAdress, bool masked = false)
        {
            var ba = new byte[] { 0x68, 0x0b, 0x0b, 0x68, 0x73, 0xfd, 0x52, 0, 0, 0, 0, 0xff, 0xff, 0xff, 0xff, 0x00, 0x16 };

            string id;
            if (masked)
                id = string.Format("{0:X8}", secondaryAdress);
            else
            id = string.Format("{0:D8}", secondaryAdress);

            // Each two-character pair of id is read as hex into bytes 10 down to 7, so 12345678
            // gives 78 56 34 12. Only the first eight characters are used.
            for (int i = 0; i < 4; ++i)
            {
                ba[10 - i] = byte.Parse(id.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
            }
            // Sums bytes 4 through 14, from the control field to the last data byte, into slot 15.
            ba[15] = MBusTelegram.CalcCheckSum(ba, 4,ba.Length - 3);
            return ba;
        }
        
        public static byte[] RequestClass2Data(byte primaryAddress = 0xFD, bool? fcb = null)
        {
            byte[] ba = new byte[] { 0x10, 0x7B, primaryAddress, 0x00, 0x16 };
            if (fcb != null)
            {
                // Null keeps 0x7B, the same byte as true; false gives 0x5B.
                if (fcb == true)
                    ba[1] = 0x7b;
                else
                    ba[1] = 0x5b;
            }

            // The checksum covers only bytes 1 and 2, the control and address bytes.
            ba[ba.Length - 2] = MBusTelegram.CalcCheckSum(ba, 1, ba.Length - 3);
            return ba;
        }

        /// <summary>
        /// Resets the single transfer connection, unselect previously selected device, enables communication with all meters
        /// </summary>
        /// <returns></returns>
        public static byte[] SlaveDeselectionTelegram()
        {
            return slaveDeselection;
        }

        public static byte[] ChangePrimaryAddressTelegram(byte currentAddress, byte newAddress)
        {
            byte[] ba = new byte[] { 0x68, 0x06, 0x06, 0x68, 0x53, currentAddress, 0x51, 0x01, 0x7A, newAddress, 0x00, 0x16 };
            // Sums bytes 4 through 9, from the control field to the new address.
            ba[ba.Length - 2] = MBusTelegram.CalcCheckSum(ba, 4, ba.Length - 3);
            return ba;
        }
    }
}
