/*
 * Computes AES-CMAC. It derives two subkeys from the encryption of a zero block, chains all but
 * the last block CBC-style by XOR and ECB encryption, and finishes with a last block masked by one
 * of the subkeys.
 */
using System;
using System.Security.Cryptography;

namespace DRATEVEX.Pc_Utils
{
    public static class Aes128
    {
        /// <summary>
        /// AES-CMAC as in RFC 4493: the 16-byte MAC of message under a 16-byte key.
        /// </summary>
        public static byte[] Cmac(byte[] key, byte[] message)
        {
            using var aes = Aes.Create();
            aes.Key = key;
            byte[] k1 = Subkey(aes.EncryptEcb(new byte[16], PaddingMode.None));
            byte[] k2 = Subkey(k1);

            // An empty message still counts as one block, padded with 0x80 and masked with k2. A
            // 32-byte message is two complete blocks masked with k1, and a 20-byte message is two
            // blocks whose last holds 4 bytes, then 0x80, and is masked with k2.
            int blocks = Math.Max(1, (message.Length + 15) / 16);
            bool complete = message.Length > 0 && message.Length % 16 == 0;
            var last = new byte[16];
            int lastOffset = (blocks - 1) * 16;
            Array.Copy(message, lastOffset, last, 0, message.Length - lastOffset);
            if (!complete)
            {
                last[message.Length - lastOffset] = 0x80;
            }

            Xor(last, complete ? k1 : k2, 0);

            var x = new byte[16];
            for (int i = 0; i < blocks - 1; i++)
            {
                Xor(x, message, i * 16);
                x = aes.EncryptEcb(x, PaddingMode.None);
            }

            Xor(x, last, 0);
            return aes.EncryptEcb(x, PaddingMode.None);
        }

        private static byte[] Subkey(byte[] l)
        {
            var k = new byte[16];
            for (int i = 0; i < 16; i++)
            {
                // Shifts the 128-bit value left by one, carrying in each byte's top bit from the
                // next byte. If the top bit of l was set, the final constant is XORed into the
                // last byte.
                k[i] = (byte)(l[i] << 1 | (i < 15 ? l[i + 1] >> 7 : 0));
            }

            if ((l[0] & 0x80) != 0)
            {
                k[15] ^= 0x87;
            }

            return k;
        }

        private static void Xor(byte[] target, byte[] source, int offset)
        {
            for (int i = 0; i < 16; i++)
            {
                target[i] ^= source[offset + i];
            }
        }
    }
}
