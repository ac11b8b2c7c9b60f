/*
 * A command-line demo that drives the DVH4013 meter driver over a serial port. It opens the driver
 * on the port and prints the firmware version. It then runs every action the driver info declares,
 * prints the results and closes the driver. Open must come before any read, and Close comes last.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using DRATEVEX.Metering.Base;
using DRATEVEX.Metering.Base.Driver;
using DRATEVEX.ModbusDinRailMeters.Driver.Dvh4013;

namespace DRATEVEX.Examples
{
    /// <summary>
    /// Plays the driver host for the DVH4013 meter driver: dvh4013 &lt;serial port&gt; &lt;ident&gt;.
    /// </summary>
    public static class Dvh4013Example
    {
        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: dvh4013 <serial port> <ident>");
                return 1;
            }

            // Blocks on the async run. With CancellationToken.None nothing can cancel it, and an
            // exception escapes the method instead of producing a nonzero exit code.
            RunAsync(args[0], args[1], CancellationToken.None).GetAwaiter().GetResult();
            return 0;
        }

        private static async Task RunAsync(string portName, string ident, CancellationToken token)
        {
            IDeviceDriverInfo info = new DratevexDvh4013DriverInfo();
            Console.WriteLine("Driver {0} ({1}), root device: {2}", info.Type.Key, info.Type.DisplayName, info.IsRootDevice);
            IDeviceDriver driver = info.CreateInstance(null);

            // The serial stream is disposed when RunAsync returns, after Close.
            using var stream = new SerialMeterCommStreamAsync(new SerialPort(portName));
            // The master data carries the ident from the command line and the driver's own key.
            await driver.Open(stream, new DeviceMasterData { Ident = ident, DriverKey = info.Type.Key }, token);
            Console.WriteLine("Firmware: {0}", (await driver.ReadDeviceInfo(null, token)).FirmwareVersion);

            foreach (DeviceActionDefinition definition in info.Actions)
            {
                var action = new DeviceAction(definition);
                Console.WriteLine("{0} ({1}):", action.Name, action.ActionKey);
                // Action types without a case here are skipped silently.
                switch (action.Type)
                {
                    case DeviceActionType.ReadList:
                        foreach (BillingValue value in (await driver.ReadList(action, token)).Values)
                            Console.WriteLine("  {0,-16} {1,12} {2}", value.RegisterId, value.Value, value.Unit);
                        break;
                    case DeviceActionType.ReadDateTime:
                        ReadDateTimeResult time = await driver.ReadDateTime(action, token);
                        // Prints the device clock next to the system time so the two can be
                        // compared.
                        Console.WriteLine("  device {0:u}, system {1:u}", time.DeviceTime.Time, time.SystemTime);
                        break;
                    case DeviceActionType.WriteDateTime:
                        await driver.WriteDateTime(action, token);
                        Console.WriteLine("  written");
                        break;
                }
            }

            await driver.Close(token);
        }
    }
}
