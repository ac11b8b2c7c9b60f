/*
 * Holds the interval register value and one list of values per load profile file that was read.
 */
using System.Collections.Generic;

namespace DRATEVEX.ModbusDinRailMeters
{
    public class LoadProfile
    {
        public int Intervall { get; set; }
        public List<List<ResultValue>> Values { get; set; } = new List<List<ResultValue>>();
    }
}
