/*
 * Parses its single argument with ObisId.TryParseString and prints the id several ways: as a
 * string, as hex and in EDIS form, as its value groups A to F with the medium of A, and as its
 * text and its label for the current culture. A wrong argument count, or text that does not parse,
 * returns 1.
 */
using System;
using System.Globalization;
using DRATEVEX.Metering.Obis;
using DRATEVEX.Metering.Obis.Labels;

namespace DRATEVEX.Examples
{
    /// <summary>
    /// obis &lt;text&gt;: parses an OBIS id (any notation ObisId reads, or 12 hex digits) and prints its
    /// formats, parts and text.
    /// </summary>
    public static class ObisExample
    {
        public static int Run(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: obis <id>, e.g. obis \"1-0:1.8.0*255\"");
                return 1;
            }

            if (!ObisId.TryParseString(args[0], out ObisId id))
            {
                Console.WriteLine($"\"{args[0]}\" is no OBIS id");
                return 1;
            }

            Console.WriteLine($"ToString:     {id}");
            Console.WriteLine($"ToHexString:  {id.ToHexString()}");
            Console.WriteLine($"ToEdisString: {id.ToEdisString()}");
            Console.WriteLine($"A={id.A} ({id.Medium}) B={id.B} C={id.C} D={id.D} E={id.E} F={id.F}");
            Console.WriteLine($"ToText:       {id.ToText()}");
            Console.WriteLine($"ToLabel:      {id.ToLabel(CultureInfo.CurrentCulture)}");
            return 0;
        }
    }
}
