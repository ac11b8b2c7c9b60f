/*
 * Picks an example by the first argument, calls its Run method with the remaining arguments and
 * returns that method's exit code. "mbus" and "oms" both go to MBusExample, through its wired and
 * wireless entry points.
 */
using System;
using System.Linq;

namespace DRATEVEX.Examples
{
    /// <summary>
    /// Starts the example named by the first argument with the remaining arguments.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // With no arguments, Skip(1) gives an empty array and FirstOrDefault gives null, so
            // the switch falls to the usage message and returns 1.
            var rest = args.Skip(1).ToArray();
            switch (args.FirstOrDefault())
            {
                case "obis": return ObisExample.Run(rest);
                case "firmware": return FirmwareExample.Run(rest);
                case "update": return UpdateExample.Run(rest);
                case "json": return JsonExample.Run(rest);
                case "ipt": return IptExample.Run(rest);
                case "dvh4013": return Dvh4013Example.Run(rest);
                case "mbus": return MBusExample.RunWired(rest);
                case "oms": return MBusExample.RunWireless(rest);
                case "sml": return SmlExample.Run(rest);
                case "basemeter": return BaseMeterExample.Run(rest);
                default:
                    Console.Error.WriteLine("usage: dotnet run --project examples -- <obis|sml|mbus|oms|ipt|dvh4013|firmware|update|json|basemeter> <args>");
                    return 1;
            }
        }
    }
}
