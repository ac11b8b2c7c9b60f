// Stand-in for the Ethernet module (EthMod R4) that the BaseMeter View finds with its UDP search
// (Utils.UdpDeviceLookup): it answers each search datagram with its identification text.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DRATEVEX.Stubs
{
    /// <summary>
    /// Listens for the search datagram on a UDP port and answers the sender with the module's text.
    /// </summary>
    public static class EthModR4StandIn
    {
        /// <summary>The datagram the View broadcasts (UdpDeviceLookup.SearchRequest).</summary>
        public const string SearchRequest = "EthModR4 search";

        /// <summary>ethmod &lt;port&gt; &lt;identification text&gt;</summary>
        public static int Run(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: ethmod <port> <identification text>");
                return 1;
            }
            var answer = Encoding.ASCII.GetBytes(string.Join(" ", args, 1, args.Length - 1));
            using (var udp = new UdpClient(port))
            {
                Console.WriteLine($"Ethernet module stand-in on UDP port {port}");
                while (true)
                {
                    var remote = new IPEndPoint(IPAddress.Any, 0);
                    if (Encoding.ASCII.GetString(udp.Receive(ref remote)) == SearchRequest)
                    {
                        udp.Send(answer, answer.Length, remote);
                        Console.WriteLine($"answered {remote}");
                    }
                }
            }
        }
    }
}
