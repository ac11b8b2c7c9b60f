using DRATEVEX.Metering.Sml.Streams;

namespace DRATEVEX.Metering.Sml
{
    /// <summary>
    /// An SML structure that reads and writes itself in the spec's field order.
    /// </summary>
    public interface ISmlType
    {
        void Read(SmlTypeReader reader);
        void Write(SmlTypeWriter writer);
    }
}
