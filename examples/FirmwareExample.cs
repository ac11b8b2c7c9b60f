using DRATEVEX.FirmwareDownloader;
using System;
using System.IO;
using System.IO.Ports;

namespace DRATEVEX.Examples
{
    /// <summary>
    /// `firmware &lt;serial port&gt; &lt;image file&gt;`: sends the image to the device on the port over XModem-1K.
    /// </summary>
    public static class FirmwareExample
    {
        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: firmware <serial port> <image file>");
                return 1;
            }

            var image = File.ReadAllBytes(args[1]);
            bool success = FirmwareDownloader.FirmwareDownloader.Download(new SerialPort(args[0]), image).GetAwaiter().GetResult();
            Console.WriteLine("Download of {0} bytes: {1}", image.Length, success ? "done" : "failed");
            return success ? 0 : 2;
        }
    }
}
