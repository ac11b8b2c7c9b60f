/*
 * Holds the IPT server connection settings and resolves the server address to an endpoint on
 * demand.
 */
using System.Linq;
using System.Net;

namespace DRATEVEX.BaseMeter.View.Ipt
{
    public class IptParams
    {
        public string ServerAddress { get; set; }
        public int ServerPort { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string TargetAddress { get; set; }

        /// <summary>
        /// Resolves again on each read. A literal IP address is used directly; otherwise DNS is
        /// queried and its first address is taken. Blank input, a failed lookup or a lookup with no
        /// addresses gives null, which callers of Connect must expect.
        /// </summary>
        public IPEndPoint IpEndPoint
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ServerAddress)) return null;

                if (IPAddress.TryParse(ServerAddress, out var address))
                {
                    return new IPEndPoint(address, ServerPort);
                }

                try
                {
                    var hostInfo = Dns.GetHostEntry(ServerAddress);
                    address = hostInfo.AddressList.FirstOrDefault();
                    if (address != null)
                    {
                        return new IPEndPoint(address, ServerPort);
                    }
                }
                catch (System.Exception)
                {
                    return null;
                }

                return null;
            }
        }
    }
}
