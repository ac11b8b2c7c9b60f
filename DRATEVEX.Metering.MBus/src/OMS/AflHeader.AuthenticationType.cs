using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace DRATEVEX.Metering.MBus.OMS
{
    /// <summary>
    /// When Fragmentiation is used, detecting missed preceding telegrams can only happen, if these telegrams
    /// are not received at all or if they reach the receiver in the wrong order. Because of the tamper protection
    /// considerations, detection of preceding telegrams missed by the receiver shall be possible in the next
    /// preceding telegram following them.
    /// </summary>
    public enum AuthenticationType : byte
    {
        /// <summary>
        /// No Authentication
        /// </summary>
        None = 0,

        /// <summary>
        /// MAC computed using CMAC-AES128, MAC length = 4 Byte
        /// </summary>
        CmacAes128Mac4 = 0b100,

        /// <summary>
        /// MAC computed using CMAC-AES128, MAC length = 8 Byte
        /// </summary>
        CmacAes128Mac8 = 0b101,

        /// <summary>
        /// MAC computed using CMAC-AES128, MAC length = 12 Byte
        /// </summary>
        CmacAes128Mac12 = 0b110,

        /// <summary>
        /// MAC computed using CMAC-AES128, MAC length = 16 Byte<br />
        /// MAC length is 2 Byte
        /// </summary>
        CmacAes128Mac16 = 0b111
    }

    /// <summary>
    /// Authentication Fragmentation Layer (AFL)
    ///
    /// The Authentication and Fragmentation Layer is used to carry security information, which is required for
    /// authentication of the message sender, and all other information belonging or related to authentication.
    /// </summary>
    public partial class AflHeader
    {
        public AflHeader()
        {
        }
    }
}
