/*
 * A command-line demo of an IP-T client that logs in to a master. Without a target it echoes
 * incoming data until the client becomes unconnected; with a target it opens a connection, sends
 * the text and prints what comes back. Exit code 0 means the login succeeded and, in send mode,
 * the connection opened too.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Threading;
using DRATEVEX.Metering.Ipt.Client;
using DRATEVEX.Metering.Ipt.Common.Messages;

namespace DRATEVEX.Examples
{
    /// <summary>
    /// ipt &lt;host:port&gt; &lt;account&gt; &lt;password&gt; [&lt;target&gt; &lt;text&gt;]: logs in on an IP-T master.
    /// Without a target it accepts connections, prints what arrives and sends it back; with one it connects
    /// to the target, sends the text and prints what comes back.
    /// </summary>
    public static class IptExample
    {
        public static int Run(string[] args)
        {
            if (args.Length != 3 && args.Length != 5)
            {
                Console.Error.WriteLine("usage: ipt <host:port> <account> <password> [<target> <text>]");
                return 1;
            }

            var client = new IptClient();
            // IPEndPoint.Parse needs a literal address with a port; it does not resolve a host
            // name.
            var login = client.Login(IPEndPoint.Parse(args[0]), args[1], args[2]);
            Console.WriteLine($"login: {login}");
            if (login != LoginResponseTag.Success)
            {
                return 1;
            }

            if (args.Length == 3)
            {
                client.OnStateChanged = (state, old) => Console.WriteLine($"state: {state}");
                client.OnDataReceived = c =>
                {
                    // Reads as many bytes as Length reports, then echoes exactly the count that
                    // Read returns, which can be smaller.
                    var data = new byte[c.Length];
                    var count = c.Read(data, 0, data.Length);
                    Console.WriteLine($"received: {Encoding.UTF8.GetString(data, 0, count)}");
                    c.Write(data, 0, count);
                    return true;
                };
                // Polls every 200 ms, so this mode ends only when the client drops to Unconnected.
                while (client.CurrentState != IptClient.ClientState.Unconnected)
                {
                    Thread.Sleep(200);
                }
                return 0;
            }

            var connect = client.Connect(args[3]);
            Console.WriteLine($"connect {args[3]}: {connect}");
            if (connect == ConnectionOpenResponseTag.ConnectedSuccessfully)
            {
                var text = Encoding.UTF8.GetBytes(args[4]);
                client.Write(text, 0, text.Length);
                var watch = Stopwatch.StartNew();
                // Waits until at least as many bytes as were sent have arrived, or until 5 seconds
                // pass. Either way, whatever has arrived is then read.
                while (client.Length < text.Length && watch.ElapsedMilliseconds < 5000)
                {
                    Thread.Sleep(50);
                }
                var answer = new byte[client.Length];
                var count = client.Read(answer, 0, answer.Length);
                Console.WriteLine($"received: {Encoding.UTF8.GetString(answer, 0, count)}");
                client.Disconnect();
            }
            // Logout runs whether or not the connection opened.
            client.Logout();
            return connect == ConnectionOpenResponseTag.ConnectedSuccessfully ? 0 : 1;
        }
    }
}
