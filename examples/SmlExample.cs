/*
 * Reads SML messages from a file one after another until the stream reports its end. For each
 * message it prints the header fields, then walks the body by reflection. PrintFields lists the
 * public properties and fields of an object. Print writes byte arrays as hex, and strings and
 * value types as they are. Lists are printed entry by entry, and any other object as its type name
 * followed by its own members, each level indented two more spaces.
 */
using System;
using System.Collections;
using System.IO;
using DRATEVEX.Metering.Sml.Messages;
using DRATEVEX.Metering.Sml.Streams;

namespace DRATEVEX.Examples
{
    /// <summary>
    /// sml &lt;file&gt;: reads the SML messages of a file (transport frames and escapes unwrapped) and
    /// prints each message with its fields.
    /// </summary>
    public static class SmlExample
    {
        public static int Run(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: sml <file>, e.g. sml examples/Sml/sample.sml");
                return 1;
            }

            using (var file = File.OpenRead(args[0]))
            {
                var input = new SmlFileInputStream(file, true);
                while (!input.EndOfFile)
                {
                    var message = new Message();
                    message.Read(input);
                    // A message without a transaction id prints empty hex here, because
                    // Convert.ToHexString throws on null.
                    Console.WriteLine($"{message.Type}: transaction {Convert.ToHexString(message.TransactionId ?? new byte[0])}, group {message.GroupNo}, {message.AbortOnError}, crc {message.Crc16:X4}");
                    PrintFields(message.Body, "  ");
                }
            }
            return 0;
        }

        private static void PrintFields(object value, string indent)
        {
            foreach (var property in value.GetType().GetProperties())
                Print(property.Name, property.GetValue(value), indent);
            foreach (var field in value.GetType().GetFields())
                Print(field.Name, field.GetValue(value), indent);
        }

        private static void Print(string name, object value, string indent)
        {
            // Null members are skipped, so an absent optional field prints no line at all.
            if (value == null)
                return;
            switch (value)
            {
                // This case must stay ahead of IList, which byte arrays also implement; otherwise
                // each byte would print as a separate entry.
                case byte[] bytes:
                    Console.WriteLine($"{indent}{name}: {Convert.ToHexString(bytes)}");
                    break;
                case string or ValueType:
                    Console.WriteLine($"{indent}{name}: {value}");
                    break;
                case IList list:
                    Console.WriteLine($"{indent}{name}: {list.Count} entries");
                    for (int i = 0; i < list.Count; i++)
                        Print($"[{i}]", list[i], indent + "  ");
                    break;
                default:
                    Console.WriteLine($"{indent}{name}: {value.GetType().Name}");
                    PrintFields(value, indent + "  ");
                    break;
            }
        }
    }
}
