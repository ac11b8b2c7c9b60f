/*
 * Builds and checks license keys held in a 512-byte buffer. CreateLicenseKey fills two check bytes
 * from a SHA-256 over the whole buffer, encrypts the first 16 bytes with AES keyed from a hash of
 * the product id, and formats the result as dashed hex. The three-argument constructor reverses
 * that encryption, and Verify recomputes the check bytes and compares them.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace DRATEVEX.BaseMeter.View
{
    class LicenseKey
    {
        private readonly string productId;
        private string licenseHolder;
        /// <summary>
        /// Layout: 0 major version, 1–2 Data4, 3–6 SystemId, 7 Data1, 8–11 Data2, 12–13 Data3,
        /// 14–15 check bytes, 16–63 ASCII product id, 128–511 ASCII holder. Bytes 64–127 are never
        /// written.
        /// </summary>
        private readonly byte[] licenseKeyData = new byte[512];

        public string LicenseHolder
        {
            // Write-only. It first clears bytes 128–511, so a shorter holder leaves no bytes
            // behind from an earlier one, then copies at most 384 ASCII bytes. A null holder makes
            // GetBytes throw.
            set
            {
                licenseHolder = value;
                var licenseHolderBytes = Encoding.ASCII.GetBytes(licenseHolder);
                for (int i = 128; i < licenseKeyData.Length; i++)
                    licenseKeyData[i] = 0;
                Array.Copy(licenseHolderBytes, 0, licenseKeyData, 128, Math.Min(licenseHolderBytes.Length, 384));
            }
        }

        public LicenseKey(string productId)
        {
            if (string.IsNullOrEmpty(productId))
                throw new ArgumentException("Invalid product id", nameof(productId));

            var productIdBytes = Encoding.ASCII.GetBytes(productId);
            // A product id longer than 48 bytes is cut short in the buffer, but the AES key is
            // still derived from the full string.
            Array.Copy(productIdBytes, 0, licenseKeyData, 16, Math.Min(productIdBytes.Length, 48));
            this.productId = productId;
        }

        public LicenseKey(string productId, string licenseString, string licenseHolder)
        {
            if (string.IsNullOrEmpty(productId))
                throw new ArgumentException("Invalid product id", nameof(productId));
            if (string.IsNullOrEmpty(licenseString))
                throw new ArgumentException("Invalid license string", nameof(licenseString));

            var productIdBytes = Encoding.ASCII.GetBytes(productId);
            Array.Copy(productIdBytes, 0, licenseKeyData, 16, Math.Min(productIdBytes.Length, 48));
            this.productId = productId;
            // The holder is written before decoding, so Verify hashes the same holder bytes that
            // CreateLicenseKey hashed.
            this.LicenseHolder = licenseHolder;

            // Dashes are stripped and letters uppercased. The regex only asks for 32 hex digits
            // somewhere in the string. The conversion below then parses the whole string two
            // characters at a time, so non-hex text makes Convert.ToByte throw.
            licenseString = licenseString.Replace("-", string.Empty).ToUpperInvariant();
            var m = Regex.Match(licenseString, "([0-9A-F]{32})");
            if (!m.Success)
                throw new ArgumentException("Invalid license string", nameof(licenseString));
            // Takes every even index and parses two hex characters, so "0A1B…" gives 0x0A, 0x1B,
            // …. Only the first 16 bytes are then copied into the buffer.
            var key = Enumerable.Range(0, licenseString.Length).Where(x => x%2 == 0).Select(x => Convert.ToByte(licenseString.Substring(x, 2), 16)).ToArray();
            Array.Copy(key, 0, licenseKeyData, 0, 16);

            // decode with aes
            var sha256 = new SHA256Managed();
            // The AES key is the first 16 bytes of SHA-256 over the product id and the IV is the
            // next 16. The same product id therefore always gives the same key and IV, matching
            // CreateLicenseKey.
            var hash = sha256.ComputeHash(Encoding.ASCII.GetBytes(this.productId));
            var aes = Aes.Create();
            aes.KeySize = 128;
            aes.BlockSize = 128;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.Zeros;
            aes.Key = hash.Take(16).ToArray();
            aes.IV = hash.Skip(16).Take(16).ToArray();
            var decryptor = aes.CreateDecryptor(aes.Key, aes.IV);
            // Only the first 16-byte block is decrypted. With zero padding and one full block, the
            // output is exactly 16 bytes.
            var decodedBytes = decryptor.TransformFinalBlock(licenseKeyData, 0, 16);
            Array.Copy(decodedBytes, 0, licenseKeyData, 0, 16);
        }

        /// <summary>
        /// Bytes 14–15 are replaced by the fixed characters before hashing, as in CreateLicenseKey.
        /// The key is valid when the stored bytes 14 and 15 equal hash bytes 5 and 8. The hash
        /// covers all 512 bytes, so the product id and holder must match as well.
        /// </summary>
        public bool Verify()
        {
            var temp = new byte[licenseKeyData.Length];
            Array.Copy(licenseKeyData, 0, temp, 0, licenseKeyData.Length);
            temp[14] = (byte) 'I';
            temp[15] = (byte) 'S';

            var sha256 = new SHA256Managed();
            var hash = sha256.ComputeHash(temp);
            if ((licenseKeyData[14] != hash[5]) || (licenseKeyData[15] != hash[8]))
                return false;
            return true;
        }

        public string CreateLicenseKey()
        {
            // encode with aes            
            var licenseData = new byte[licenseKeyData.Length];
            // Works on a copy, so the instance buffer keeps its bytes 14–15 and can be encoded
            // again.
            Array.Copy(licenseKeyData, 0, licenseData, 0, licenseKeyData.Length);
            licenseData[14] = (byte) 'I';
            licenseData[15] = (byte) 'S';
            var sha256 = new SHA256Managed();
            var hash = sha256.ComputeHash(licenseData);
            licenseData[14] = hash[5];
            licenseData[15] = hash[8];

            hash = sha256.ComputeHash(Encoding.ASCII.GetBytes(productId));

            var aes = Aes.Create();
            aes.KeySize = 128;
            aes.BlockSize = 128;
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.Zeros;
            aes.Key = hash.Take(16).ToArray();
            aes.IV = hash.Skip(16).Take(16).ToArray();
            var encryptor = aes.CreateEncryptor(aes.Key, aes.IV);
            // Only the first 16 bytes go through AES. The product id and holder are not part of
            // the key string and must be supplied again when checking.
            licenseData = encryptor.TransformFinalBlock(licenseData, 0, 16);

            var sb = new StringBuilder();
            for (int i = 0; i < licenseData.Length; i++)
            {
                sb.AppendFormat("{0:X2}", licenseData[i]);
                // A dash goes after every second byte except the last, giving eight groups of four
                // hex digits such as "A1B2-C3D4-…".
                if ((i > 0) && ((i+1)%2 == 0) && (i != licenseData.Length-1))
                    sb.Append("-");
            }
            return sb.ToString();
        }

        public byte MajorVersion
        {
            get { return licenseKeyData[0]; }
            set { licenseKeyData[0] = value; }
        }

        /// <summary>
        /// Big-endian over bytes 3–6: 0x12345678 is stored as 12 34 56 78 in bytes 3, 4, 5 and 6.
        /// </summary>
        public uint SystemId
        {
            get { return (uint)licenseKeyData[6] | (((uint)licenseKeyData[5]) << 8) | (((uint)licenseKeyData[4]) << 16) | (((uint)licenseKeyData[3]) << 24); }
            set
            {
                licenseKeyData[6] = (byte)((value & (uint)0x000000ff));
                licenseKeyData[5] = (byte)((value & (uint)0x0000ff00) >> 8);
                licenseKeyData[4] = (byte)((value & (uint)0x00ff0000) >> 16);
                licenseKeyData[3] = (byte)((value & (uint)0xff000000) >> 24);
            }
        }

        public byte Data1
        {
            get { return licenseKeyData[7]; }
            set { licenseKeyData[7] = value; }
        }

        /// <summary>
        /// Big-endian over bytes 8–11, with byte 8 most significant.
        /// </summary>
        public uint Data2
        {
            get { return (uint)licenseKeyData[11] | (((uint)licenseKeyData[10]) << 8) | (((uint)licenseKeyData[9]) << 16) | (((uint)licenseKeyData[8]) << 24); }
            set
            {
                licenseKeyData[11] = (byte)(value & (uint)0x000000ff);
                licenseKeyData[10] = (byte)((value & (uint)0x0000ff00) >> 8);
                licenseKeyData[9] = (byte)((value & (uint)0x00ff0000) >> 16);
                licenseKeyData[8] = (byte)((value & (uint)0xff000000) >> 24);
            }
        }

        /// <summary>
        /// Big-endian over bytes 12 (high) and 13 (low).
        /// </summary>
        public ushort Data3
        {
            get { return (ushort) (licenseKeyData[13] | (((uint) licenseKeyData[12]) << 8)); }
            set
            {
                licenseKeyData[13] = (byte) (value & 0xff);
                licenseKeyData[12] = (byte) ((value & (uint) 0xff00) >> 8);
            }
        }

        /// <summary>
        /// Big-endian over bytes 1 (high) and 2 (low).
        /// </summary>
        public ushort Data4
        {
            get { return (ushort)(licenseKeyData[2] | (((uint)licenseKeyData[1]) << 8)); }
            set
            {
                licenseKeyData[2] = (byte)(value & 0xff);
                licenseKeyData[1] = (byte)((value & (uint)0xff00) >> 8);
            }
        }
    }
}
