using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace DRATEVEX.Test
{
    /// <summary>
    /// A socat pseudo-terminal pair: a serial line between <see cref="A"/> and <see cref="B"/>. The process id in
    /// the link names keeps test runs of other checkouts on this machine off these links.
    /// </summary>
    public sealed class PtyPair : IDisposable
    {
        private readonly Process socat;

        public PtyPair(string name)
        {
            A = $"/tmp/dratevex-{name}-{Environment.ProcessId}-A";
            B = $"/tmp/dratevex-{name}-{Environment.ProcessId}-B";
            // Links left by an earlier run would pass for the new ones before socat makes them.
            File.Delete(A);
            File.Delete(B);
            socat = Process.Start("socat", $"pty,raw,echo=0,link={A} pty,raw,echo=0,link={B}");
            for (int i = 0; i < 250 && !(File.Exists(A) && File.Exists(B)); i++)
            {
                Thread.Sleep(20);
            }
        }

        public string A { get; }

        public string B { get; }

        public void Dispose()
        {
            socat.Kill();
            socat.WaitForExit();
            File.Delete(A);
            File.Delete(B);
        }
    }
}
