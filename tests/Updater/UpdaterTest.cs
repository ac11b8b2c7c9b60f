/*
 * Runs the updater end to end against a static folder served over HTTP by a python3 child process.
 * Class setup walks up from the test binaries to the folder holding DRATEVEX.slnx, starts the
 * server on a free loopback port and waits for it to accept connections. Class cleanup kills it.
 * Each test builds an Updater from the shared base URL and a dynamic assembly whose name and
 * version the updater compares with the server's, then checks the state after SearchUpdates.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;

namespace DRATEVEX.Updater.Test
{
    /// <summary>
    /// The updater against stubs/update-server served by python3's http.server on a free 127.0.0.1 port.
    /// </summary>
    [TestClass]
    public class UpdaterTest
    {
        private static Process server;
        private static string baseUrl, serverFolder;

        [ClassInitialize]
        public static void StartServer(TestContext context)
        {
            var root = AppContext.BaseDirectory;
            // AppContext.BaseDirectory ends with a separator, and GetDirectoryName of "/a/b/" is
            // "/a/b", so trimming first makes each step climb one level. If the file is never
            // found, root becomes null and Path.Combine throws.
            while (!File.Exists(Path.Combine(root, "DRATEVEX.slnx")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }

            serverFolder = Path.Combine(root, "stubs", "update-server");
            int port = FreePort();
            baseUrl = $"http://127.0.0.1:{port}";
            server = Process.Start(new ProcessStartInfo("python3", $"-m http.server --bind 127.0.0.1 {port} -d {serverFolder}")
            {
                RedirectStandardError = true,
                RedirectStandardOutput = true,
            });
            // Up to 100 tries, 50 ms apart, gives the server about five seconds. If it never
            // answers, setup still returns and the tests fail on their requests.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using var client = new TcpClient("127.0.0.1", port);
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(50);
                }
            }
        }

        [ClassCleanup]
        public static void StopServer()
        {
            // WaitForExit after Kill makes sure the child process is gone before the run ends.
            server.Kill();
            server.WaitForExit();
        }

        [TestMethod]
        [SupportedOSPlatform("linux")]
        public async Task FindsDownloadsAndStartsNewerVersion()
        {
            var updater = new Updater(baseUrl, Program("1.0.0.0"));
            bool searched = false, closed = false;
            updater.UpdatesSearched += (s, e) => searched = true;
            updater.CloseForUpdate += (s, e) => closed = true;

            await updater.SearchUpdates();

            Assert.IsTrue(searched);
            Assert.AreEqual(UpdaterState.UpdateIsAvailable, updater.State);
            Assert.AreEqual("1.1.0", updater.AvailableVersion);

            // On Linux a file that is not executable is started through xdg-open: a fake one records
            // what it was asked to open, and HOME points the Downloads folder at a temporary folder.
            var home = Directory.CreateTempSubdirectory("dratevex-updater").FullName;
            // The script writes its first argument, the path it was asked to open, to a file named
            // opened in the temporary folder.
            File.WriteAllText(Path.Combine(home, "xdg-open"), $"#!/bin/sh\necho \"$1\" > {home}/opened\n");
            File.SetUnixFileMode(Path.Combine(home, "xdg-open"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
            var oldHome = Environment.GetEnvironmentVariable("HOME");
            var oldPath = Environment.GetEnvironmentVariable("PATH");
            bool installed;
            try
            {
                Environment.SetEnvironmentVariable("HOME", home);
                // Putting the temporary folder first in PATH makes the fake xdg-open win over any
                // installed one.
                Environment.SetEnvironmentVariable("PATH", home + ":" + oldPath);
                installed = await updater.DownloadAndInstall();
            }
            finally
            {
                // Restoring in finally keeps the redirected HOME and PATH from leaking into other
                // tests, even if the download throws.
                Environment.SetEnvironmentVariable("HOME", oldHome);
                Environment.SetEnvironmentVariable("PATH", oldPath);
            }

            Assert.IsTrue(installed);
            Assert.IsTrue(closed);
            var target = Path.Combine(home, "Downloads", "DRATEVEX.Examples-1.1.0.txt");
            CollectionAssert.AreEqual(File.ReadAllBytes(Path.Combine(serverFolder, "DRATEVEX.Examples", "DRATEVEX.Examples-1.1.0.txt")), File.ReadAllBytes(target));
            // The file is opened by a separate process, so its record can appear late; this waits
            // up to about two seconds.
            for (int i = 0; i < 100 && !File.Exists(Path.Combine(home, "opened")); i++)
            {
                Thread.Sleep(20);
            }

            // Trim drops the newline that echo appends.
            Assert.AreEqual(target, File.ReadAllText(Path.Combine(home, "opened")).Trim());
            Directory.Delete(home, true);
        }

        [TestMethod]
        public async Task EqualVersionIsNoUpdate()
        {
            var updater = new Updater(baseUrl, Program("1.1.0.0"));

            await updater.SearchUpdates();

            Assert.AreEqual(UpdaterState.NoUpdateAvailable, updater.State);
            Assert.IsFalse(updater.IsUpdateAvailable);
        }

        [TestMethod]
        public async Task NoAssemblyOffersServerVersion()
        {
            // With no assembly and only a name given, any version on the server counts as
            // available.
            var updater = new Updater(baseUrl, null, "DRATEVEX.Examples");

            await updater.SearchUpdates();

            Assert.AreEqual(UpdaterState.UpdateIsAvailable, updater.State);
            Assert.AreEqual("1.1.0", updater.AvailableVersion);
        }

        [TestMethod]
        public async Task AbsentServerGivesNoInformation()
        {
            // A fresh free port has nothing listening, so the request fails. UpdatesSearched still
            // fires, and downloading then returns false.
            var updater = new Updater($"http://127.0.0.1:{FreePort()}", Program("1.0.0.0"));
            bool searched = false;
            updater.UpdatesSearched += (s, e) => searched = true;

            await updater.SearchUpdates();

            Assert.IsTrue(searched);
            Assert.AreEqual(UpdaterState.NoUpdateInformationAvailable, updater.State);
            Assert.IsFalse(await updater.DownloadAndInstall());
        }

        /// <summary>
        /// The program asking for updates: the example's assembly name, as on the server, at the given version.
        /// </summary>
        private static Assembly Program(string version)
        {
            // Only the assembly's name and version matter here; Run access keeps it in memory.
            return AssemblyBuilder.DefineDynamicAssembly(new AssemblyName($"DRATEVEX.Examples, Version={version}"), AssemblyBuilderAccess.Run);
        }

        private static int FreePort()
        {
            // Port 0 lets the OS pick an unused port, and stopping the listener releases it for
            // the server to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
