using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DRATEVEX.BaseMeter.View.Utils
{
    /// <summary>
    /// Finds Ethernet modules on the local network: FindDevices broadcasts a search datagram to the
    /// module port, and each module's answer raises DeviceFound.
    /// </summary>
    public class UdpDeviceLookup : IDisposable
    {
        // The search datagram; the stand-in module (stubs/EthModR4StandIn.cs) answers this text.
        public static readonly byte[] SearchRequest = Encoding.ASCII.GetBytes("EthModR4 search");

        private readonly int port;
        private readonly UdpClient client = new UdpClient(0) { EnableBroadcast = true };

        public event Action<EthModR4Identification> DeviceFound;

        public UdpDeviceLookup(int port)
        {
            this.port = port;
            Receive();
        }

        public void FindDevices()
        {
            client.Send(SearchRequest, SearchRequest.Length, new IPEndPoint(IPAddress.Broadcast, port));
        }

        private async void Receive()
        {
            try
            {
                while (true)
                {
                    var answer = await client.ReceiveAsync();
                    DeviceFound?.Invoke(new EthModR4Identification(answer.RemoteEndPoint.Address, Encoding.ASCII.GetString(answer.Buffer).Trim()));
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
