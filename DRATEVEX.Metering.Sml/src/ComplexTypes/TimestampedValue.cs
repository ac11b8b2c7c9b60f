/*
 * Plain holder for a time, a status word and an untyped value, with no serialization.
 */
namespace DRATEVEX.Metering.Sml.ComplexTypes
{
    public class TimestampedValue
    {
        public Time Time { get; set; }
        public ulong Status { get; set; }
        public object Value { get; set; }
    }
}
