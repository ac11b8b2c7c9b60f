/*
 * Steps through address search masks one digit at a time. Each of the eight digits is 0–9 or the
 * wildcard 15. The caller probes Address, calls OnCollision when several slaves answer, and calls
 * MoveNext otherwise, until MoveNext returns false.
 */
namespace DRATEVEX.Metering.MBus
{
    /// <summary>
    /// Holds a state machine for iteration of all M-Bus address space.
    /// Helps using the M-Bus SND_NKE (with address) primary message for auto-discovery of slaves
    /// on the bus.
    /// </summary>
    public class SlaveSearchAddresses
    {
        /// <summary>
        /// One nibble per digit, with values[0] the most significant; 15 marks a wildcard, so the
        /// search starts at 0x0FFFFFFF.
        /// </summary>
        private readonly int[] values = new int[] { 0, 15, 15, 15, 15, 15, 15, 15};
        /// <summary>
        /// Index of the digit being enumerated; the digits after it stay wildcards.
        /// </summary>
        private int pos = 0;

        /// <summary>
        /// The current address
        /// </summary>
        public uint Address
        {
            get
            {
                return (uint)(values[0] << 28 | values[1] << 24 | values[2] << 20 |
                          values[3] << 16 | values[4] << 12 | values[5] << 8 |
                          values[6] << 4 | values[7]);
            }
        }

        /// <summary>
        /// Callback invoked when bus collision has been detected.
        /// </summary>
        /// <returns>False, when iteration is aborted.</returns>
        public bool OnCollision()
        {
            // A collision narrows the search: the next digit becomes 0 and the remaining ones
            // wildcards, e.g. 0FFFFFFF becomes 00FFFFFF. At the last digit nothing can narrow
            // further, so it advances instead.
            if (pos < 7)
            {
                pos++;
                values[pos] = 0;
                UpdateWildcards();
                return true;
            }
            else
            {
                return MoveNext();
            }
        }

        /// <summary>
        /// Advance the algorithm to the next address space.
        /// </summary>
        /// <returns>False if iteration is finished.</returns>
        public bool MoveNext()
        {
            // When a digit passes 9, the search backs up one digit, resets the later digits to
            // wildcards and increments the earlier digit, e.g. 09FFFFFF steps to 1FFFFFFF. The
            // first digit passing 9 ends the search.
            values[pos]++;
            if (values[pos] < 10)
            {
                return true; // exit here, leave other wildcard digits as they are
            }
            else
            {
                if (pos > 0)
                {
                    pos--;
                    UpdateWildcards();
                    return MoveNext();
                }
                else
                {
                    return false; // abort
                }
            }
        }

        private void UpdateWildcards()
        {
            for (int i = (pos + 1); i < values.Length; i++)
            {
                values[i] = 15;
            }
        }
    }
}
