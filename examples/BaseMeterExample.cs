using System;
using System.IO.Ports;
using DRATEVEX.Metering.Base;
using DRATEVEX.Metering.LMN.BaseMeter;
using DRATEVEX.Metering.Obis;

namespace DRATEVEX.Examples
{
    /// <summary>
    /// Reads all registers of an LMN base meter and prints them; with an OBIS id and a value
    /// (true/false, a decimal number, 0x and hex bytes, or "text") it first writes that register.
    /// </summary>
    public static class BaseMeterExample
    {
        public static int Run(string[] args)
        {
            if (args.Length != 1 && args.Length != 3)
            {
                Console.Error.WriteLine("usage: basemeter <serial port> [<obis> <value>]");
                return 1;
            }

            using var device = new BaseMeterDevice(new SerialMeterCommStreamAsync(new SerialPort(args[0], 921600)));
            device.Open();
            if (args.Length == 3)
            {
                Console.WriteLine($"write {args[1]}: {device.Write(new ObisId(args[1]), RegisterValue.Parse(args[2]))}");
            }

            foreach (var register in device.ReadInfo().Registers)
            {
                var value = register.Value is byte[] bytes ? "0x" + Convert.ToHexString(bytes) : register.Value;
                Console.WriteLine($"{register.Id,-20} {register.Category,-10} {value}");
            }

            device.Close();
            return 0;
        }
    }
}
