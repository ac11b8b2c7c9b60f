namespace DRATEVEX.Metering.Ipt.Common
{
    /// <summary>
    /// One direction's scrambling: XORs each byte with key[i mod key length], i counting from the last time
    /// a key was set. Without a key bytes pass unchanged.
    /// </summary>
    internal class Scrambler
    {
        private byte[] key;
        private int keyIndex;

        public byte[] Key
        {
            set
            {
                key = value;
                keyIndex = 0;
            }
        }

        public byte Next(byte b)
        {
            if (key == null)
            {
                return b;
            }
            b ^= key[keyIndex];
            keyIndex = (keyIndex + 1) % key.Length;
            return b;
        }
    }
}
