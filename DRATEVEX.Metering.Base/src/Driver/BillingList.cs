using System.Collections.Generic;
using DRATEVEX.Common.Units;

namespace DRATEVEX.Metering.Base.Driver
{
    /// <summary>
    /// The billing (tariff) registers a driver read.
    /// </summary>
    public class BillingList
    {
        public List<BillingValue> Values { get; } = new List<BillingValue>();
    }

    public class BillingValue
    {
        public string RegisterId { get; set; }

        public decimal Value { get; set; }

        public Unit Unit { get; set; }
    }
}
