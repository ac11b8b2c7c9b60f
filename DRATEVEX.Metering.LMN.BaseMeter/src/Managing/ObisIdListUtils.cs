using System.Collections.Generic;
using DRATEVEX.Metering.Obis;

namespace DRATEVEX.LMN.BaseMeter.Managing
{
    /// <summary>
    /// The value of an OBIS list register: the ids one after another, six bytes each.
    /// </summary>
    public class ObisIdListUtils
    {
        /// <summary>
        /// Null reads as an empty list; bytes short of a whole id at the end are left out.
        /// </summary>
        public static List<ObisId> Deserialize(byte[] data)
        {
            var ids = new List<ObisId>();
            for (int i = 0; data != null && i + 6 <= data.Length; i += 6)
            {
                ids.Add(new ObisId(data[i..(i + 6)]));
            }
            return ids;
        }

        public static byte[] Serialize(List<ObisId> ids)
        {
            var data = new List<byte>();
            foreach (var id in ids)
            {
                data.AddRange(id.ToArray());
            }
            return data.ToArray();
        }
    }

    /// <summary>
    /// The info interface list register (same layout).
    /// </summary>
    public class ObisIdInfoInterfaceListUtils : ObisIdListUtils
    {
    }

    /// <summary>
    /// The vendor specific info list register (same layout).
    /// </summary>
    public class ObisIdInfoListUtils : ObisIdListUtils
    {
    }
}
