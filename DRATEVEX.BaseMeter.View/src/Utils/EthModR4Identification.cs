using System.Net;

namespace DRATEVEX.BaseMeter.View.Utils
{
    /// <summary>
    /// An Ethernet module that answered the search: its address and the text it answered with. Two
    /// identifications are equal when their addresses are.
    /// </summary>
    public class EthModR4Identification
    {
        public EthModR4Identification(IPAddress address, string text)
        {
            Address = address;
            Text = text;
        }

        public IPAddress Address { get; }

        public string Text { get; }

        public override bool Equals(object obj) => obj is EthModR4Identification other && Equals(Address, other.Address);

        public override int GetHashCode() => Address?.GetHashCode() ?? 0;

        public override string ToString() => $"{Address}  {Text}";
    }
}
