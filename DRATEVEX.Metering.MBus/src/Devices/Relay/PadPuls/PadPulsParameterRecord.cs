using System;
using System.IO;
using DRATEVEX.Common.Utils;

namespace DRATEVEX.Metering.MBus.Devices.Relay.PadPuls
{
    /// <summary>
    /// Version 1.37.0.3
    /// </summary>
    [Flags]
    public enum PadPulsStatus: byte
    {
        /// <summary>
        /// Device in write protected mode
        /// </summary>
        WriteProtected = 128, // 0x80

        EepromError = 1 << 3
    }

    /// <summary>
    /// https://github.com/rscada/libmbus/blob/master/mbus/mbus-protocol-aux.c
    ///
    /// Meter-Bus: 0xC0 0x67 0x2B 0x89 0x67 0xFD 0x66 0x03 0x04 0x00
    /// 0x20 0x2F 0x2F 0x0B 0x13 0x04 0x19 0x62 0x00 0x00 0x0B 0x21
    /// 0x01 0x01 0x15 0x01 0x00 0x00 0x0B 0x22 0x01 0x01 0x41 0x00
    /// 0x00 0x0B 0x23 0x01 0x00 0x82 0x00 0x00 0x0B 0x24 0x01 0x00
    /// 0x85 0x00 0x00 0x0B 0x7D 0x01 0x00 0x56 0x00 0x00 0x01 0x74
    /// 0x00
    ///
    /// LL      Len value
    /// 0B      Len value
    /// 13      Len value
    /// 04      Vib0: XTD, QEZ (power)
    /// 19 62 0000      Current Counter0
    /// 0B      QEZ (power)
    /// 21 0101         Flag0
    /// 15 01 00 00     Vender specific / current value0
    /// 0B      QEZ (power)
    /// 22 0101         Flag1
    /// 41 00 00        vender specific (tariff B?)
    /// 0B      QEZ (power)
    /// 23 0100         Flag2
    /// 82 00 00        vender specific (long sampling?)
    /// 0B      QEZ
    /// 24 0100         Flag3
    /// 85 00 00        Vib4: XTD, QEZ (power), FV (5mWh)
    /// 0B      QEZ
    /// 7D 0100         ???
    /// 56 00 00        vender specific / numerator
    /// 00 01           denominator (1/1)
    /// 7401            vender specific / pulse status (OK)
    /// 00         Checksum
    /// </summary>
    public static class PadPulsParameterRecord
    {
        /// <summary>
        /// Parses the RSP_UD record of 53 bytes holding the parameters of the device.
        /// </summary>
        public static PadPulsParameters Parse(byte[] frame)
        {
            // Every later index is a fixed offset into this 53-byte layout, so a frame of any
            // other length is rejected before any field is read.
            if(frame.Length!=53)
                throw new InvalidDataException("PadPuls: expected RSP_UD record with 53 bytes");
            
            // Address and CurrentCounter are read as BCD over four bytes starting at offsets 7 and
            // 21. The numerator at 48 is read as one BCD byte, while the denominator at 49 is a
            // plain binary byte. Byte 47 carries several things at once: the port in its low
            // nibble, TariffA in 0x10, TariffB in 0x20 and long sampling in 0x40.
            var parameters = new PadPulsParameters
            {
                Address = (int)BcdConversion.BcdToUInt(frame,7,4),
                Version = frame[13],
                Medium = (MBusMedium)frame[14],
                Vif = (PadPulsVif)frame[20],
                Port = frame[47] & 0x0F,
                LongSampling = (frame[47] & 0x40) != 0,
                TariffA = (frame[47] & 0x10) != 0,
                TariffB = (frame[47] & 0x20) != 0,
                CurrentCounter = BcdConversion.BcdToLong(frame, 21, 4),
                NumeratorOfPulseIncrement = (byte)BcdConversion.BcdToInt(frame[48]),
                DenominatorOfPulseIncrement = frame[49],
                PortStatus = (PadPulsPortStatus) frame[50],
                Status = (PadPulsStatus) frame[16]
            };
            return parameters;
        }
    }

    /// <summary>
    /// Holds one device's configuration as decoded by PadPulsParameterRecord.Parse, which never
    /// sets PrimaryAddress, so that property stays 0 after parsing.
    /// </summary>
    public class PadPulsParameters
    {
        /// <summary>
        /// 1 - 9.999.999
        ///
        /// The device address is a secondary (8-BCD) address. Note that the address of PADPULS
        /// pulse concentrators does not have to be the one assigned by the fact check and that this
        /// device has no primary address. It is always 0xFE.
        /// </summary>
        public int Address { get; set; }
        public byte PrimaryAddress { get; set; }
        public byte Version { get; set; }
        public MBusMedium Medium { get; set; }
        public PadPulsVif Vif { get; set; }
        public bool LongSampling { get; set; }
        public bool TariffA { get; set; }
        public bool TariffB { get; set; }

        /// <summary>
        /// 1 - 4 Port number
        /// </summary>
        public int Port { get; set; }
        public long CurrentCounter { get; set; }
        public byte NumeratorOfPulseIncrement { get; set; }
        public byte DenominatorOfPulseIncrement { get; set; }
        public PadPulsPortStatus PortStatus { get; set; }
        public PadPulsStatus Status { get; set; }

        /// <summary>
        /// The increment is printed as a numerator/denominator pair, so a reading of 5/1 means five
        /// counter units for each pulse.
        /// </summary>
        public override string ToString() => $"{Address}, {Medium}, {Vif}, Port {Port}, {NumeratorOfPulseIncrement}/{DenominatorOfPulseIncrement}, Value: {CurrentCounter}";
    }

    public static class PadPulsParameterTelegramFactory
    {
        /// <summary>
        /// Builds a data-send telegram that writes counter, address, port, medium, VIF,
        /// long-sampling flag and pulse increment in one go. The counter and address are
        /// BCD-encoded to 8 digits and written to the frame in reverse byte order, so the least
        /// significant pair comes first. A negative counterValue is cast to ulong before it is
        /// encoded.
        /// </summary>
        public static byte[] UpdateCounterAndAddress(long counterValue, PadPulsVif vif, byte numeratorOfPulseIncrement, byte denominatorOfPulseIncrement, bool longSampling, ulong address, byte primaryAddress, byte port, MBusMedium medium)
        {
            byte[] counterValue_bytes = BcdConversion.ToBcd((ulong)counterValue,8);
            byte[] address_bytes = BcdConversion.ToBcd(address,8);

            byte[] tel = new byte[]
            {
                0x68, 0x0B, 0x0B, 0x68,
                0x53, 0xFD, 0x51,    // CI 0x51: data send
                0x01, 0x7F, 0x00,    // port number
                0x01, 0x7A, 0x00,    // primary address
                0x07, 0x79, 0x00, 0x00, 0x00, 0x00,    // secondary address
                0xFF, 0xFF, 0xFF, 0x00,    // medium
                0x0C, 0x00, 0x00, 0x00, 0x00, 0x00,    // VIF and counter value
                0x0F, 0x00, 0x00, 0x00,    // long sampling, numerator and denominator of pulse increment
                0x00, // checksum
                0x16
            };

            // These fixed positions match the template above. The port byte sits at 9 and the
            // primary address at 12, each following its DIF/VIF pair (01 7F and 01 7A).
            tel[port_number_position] = port;
            tel[primary_address_pos] = primaryAddress;
            tel[address_pos + 0] = address_bytes[3];
            tel[address_pos + 1] = address_bytes[2];
            tel[address_pos + 2] = address_bytes[1];
            tel[address_pos + 3] = address_bytes[0];
            tel[medium_pos] = (byte) medium;
            tel[vif_pos] = (byte) vif;

            // The four counter bytes follow the VIF byte at 24. The BCD array is reversed here the
            // same way as the address.
            tel[counter_pos + 0] = counterValue_bytes[3];
            tel[counter_pos + 1] = counterValue_bytes[2];
            tel[counter_pos + 2] = counterValue_bytes[1];
            tel[counter_pos + 3] = counterValue_bytes[0];

            tel[longSampling_pos] = longSampling ? (byte)0x40 : (byte)0; // long Samplingflag true
            // The numerator is converted to BCD, matching how Parse reads it back, but the
            // denominator is written as plain binary.
            tel[NumeratorOfPulseIncrement_pos] = BcdConversion.ToBcdByte(numeratorOfPulseIncrement);
            tel[DenominatorOfPulseIncrement_pos] = denominatorOfPulseIncrement;

            // The two length bytes count everything except the 4-byte start block and the checksum
            // and stop bytes. For this 36-byte template that gives 30. The second length byte must
            // equal the first.
            tel[1] = (byte)(tel.Length - 6);
            tel[2] = tel[1];
            // The checksum covers the bytes from the C field up to the byte before the checksum.
            // It has to be computed last, after every field has been patched in.
            tel[tel.Length - 2] = MBusTelegram.CalcCheckSum(tel, 4, tel.Length - 3);
            return tel;
        }

        /// <summary>
        /// Byte offsets into the telegram template. Changing the template means updating every one
        /// of these.
        /// </summary>
        private const int port_number_position = 9;
        private const int primary_address_pos = 12;
        private const int address_pos = 15;        // address of meter
        private const int medium_pos = 22;
        private const int vif_pos = 24;
        private const int counter_pos = 25;        // counter value
        private const int longSampling_pos = 30;
        private const int NumeratorOfPulseIncrement_pos = 31;
        private const int DenominatorOfPulseIncrement_pos = 32;
    }
}
