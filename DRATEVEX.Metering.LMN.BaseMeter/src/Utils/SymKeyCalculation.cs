using DRATEVEX.Pc_Utils;

namespace DRATEVEX.Metering.LMN.BaseMeter.Utils
{
    public static class SymKeyCalculation
    {
        /// <summary>
        /// The meter's new symmetric key: the AES-CMAC of Z1 under the current key. Null until both are
        /// 16 bytes, as the key window calls it while they are still being entered.
        /// </summary>
        public static byte[] Calc(byte[] currentKey, byte[] z1)
        {
            if (currentKey?.Length != 16 || z1?.Length != 16)
            {
                return null;
            }

            return Aes128.Cmac(currentKey, z1);
        }
    }
}
