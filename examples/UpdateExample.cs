using DRATEVEX.Updater;
using System;
using System.Reflection;

namespace DRATEVEX.Examples
{
    /// <summary>
    /// `update &lt;base url&gt;`: asks the server for an update of this program and, if there is one, downloads
    /// and starts it.
    /// </summary>
    public static class UpdateExample
    {
        public static int Run(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: update <base url>");
                return 1;
            }

            var updater = new Updater.Updater(args[0], Assembly.GetEntryAssembly());
            updater.CloseForUpdate += (s, e) => Console.WriteLine("The updater asks the program to close for the update.");
            updater.SearchUpdates().GetAwaiter().GetResult();
            Console.WriteLine("{0} {1}: {2} {3}", Assembly.GetEntryAssembly().GetName().Name,
                Assembly.GetEntryAssembly().GetName().Version, updater.State, updater.AvailableVersion);
            if (updater.IsUpdateAvailable)
            {
                Console.WriteLine("Download and install: {0}", updater.DownloadAndInstall().GetAwaiter().GetResult());
            }

            return 0;
        }
    }
}
