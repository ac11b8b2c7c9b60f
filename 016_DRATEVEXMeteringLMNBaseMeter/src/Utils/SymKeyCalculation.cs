using DRATEVEX.Pc_Utils;

namespace DRATEVEX.Metering.LMN.BaseMeter.Utils
{
    public static class SymKeyCalculation
    {
        /// <summary>
        /// The meter's new symmetric key: the AES-CMAC of Z1 under the current key (both 16 bytes).
        /// </summary>
        public static byte[] Calc(byte[] currentKey, byte[] z1)
        {
            return Aes128.Cmac(currentKey, z1);
        }
    }
}
