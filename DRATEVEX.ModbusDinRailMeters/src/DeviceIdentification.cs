/*
 * Holds the vendor, product code and revision text that H40Meter fills from device identification
 * objects 0, 1 and 2.
 */
namespace DRATEVEX.ModbusDinRailMeters
{
    public class DeviceIdentification
    {
        public string VendorName { get; set; }

        public string ProductCode { get; set; }

        public string MajorMinorRevision { get; set; }

        public override string ToString()
        {
            return VendorName + " " + ProductCode + " (" + MajorMinorRevision + ")";
        }
    }
}
