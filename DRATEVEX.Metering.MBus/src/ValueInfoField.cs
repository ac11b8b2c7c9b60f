/*
 * Holds the raw VIF bytes of one data block. Parse copies the VIF and all its extension bytes from
 * the input, and GetAsUInt packs them into the number used for table lookups.
 */
using System.Collections.Generic;

namespace DRATEVEX.Metering.MBus
{
    /// <summary>
    /// Represents the M-Bus value info field.
    /// </summary>
    public class ValueInfoField
    {
        /// <summary>
        /// Ctor.
        /// </summary>
        public ValueInfoField()
        {}

        /// <summary>
        /// Null until Parse or the setter assigns it; GetAsUInt then throws a
        /// NullReferenceException when it reads its length.
        /// </summary>
        private byte [] vif;

        /// <summary>
        /// Get or set the Parse to unit value info field.
        /// </summary>
        public byte[] Vif
        {
            get { return vif; }
            set { vif = value; }
        }

        /// <summary>
        /// Get the value info field content as unsigned integer value.
        /// </summary>
        /// <returns>A 32-bit value info field.</returns>
        public uint GetAsUInt()
        {
            // Packs up to the first four bytes big-endian, e.g. FD 3A gives 0xFD3A; a fifth or
            // later extension byte is ignored.
            uint retVal = 0;
            for (int i = 0; i < 4 && i < vif.Length; i++)
            {
                retVal <<= 8;
                retVal |= vif[i];
            }
            return retVal;
        }

        /// <summary>
        /// Parse the value info field from the given input at the given position
        /// and returns the amount of bytes consumed.
        /// </summary>
        /// <param name="input">The input buffer.</param>
        /// <param name="start">The offset where to start parsing.</param>
        /// <returns>The amount of bytes consumed from the input buffer.</returns>
        public int Parse(IList<byte> input, int start)
        {
            // aaaa aaaa
            // 11aa aaaa bbbb bbbb
            // b9b8b7b6 b5b4b3b2 b1b0b9b8 b7b6b5b4 b3b2b1b0 .... bm
            int VifiLength = 1;
            // Bit 7 marks that another byte follows. The loop counts every following byte while
            // bit 7 stays set, plus the first byte without it. Example: FB 80 7D counts i = 2,
            // giving length 3. If no byte ends the chain, indexing runs past the input.
            if ((input[start] & 0x80) != 0)
            {
                // extension
                int i = 0; // to capture 3.6.8 correctly: VIFI will be the bigger value in this case
                do
                {
                    i++;
                } while ((input[start + i] & 0x80) != 0);

                VifiLength += i;
            }

            this.vif = new byte[VifiLength];

            for (int i = 0; i < this.vif.Length; i++) // so far..
            {
                this.vif[i] = input[start + i];
            }

            return VifiLength;
        }
    }
}
