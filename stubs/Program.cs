using System;
using System.Linq;

namespace DRATEVEX.Stubs
{
    /// <summary>
    /// Starts the stand-in named by the first argument with the remaining arguments.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var rest = args.Skip(1).ToArray();
            switch (args.FirstOrDefault())
            {
                case "xmodem-receiver": return XModemReceiver.Run(rest);
                case "ipt-master": return IptMaster.Run(rest);
                case "h40-meter": return H40MeterStandIn.Run(rest);
                case "lmn-meter": return LmnMeter.Run(rest);
                default:
                    Console.Error.WriteLine("usage: dotnet run --project stubs -- <stand-in> <args>");
                    return 1;
            }
        }
    }
}
