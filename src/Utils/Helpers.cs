using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Dratara.Infrastructure.Utils.Helpers
{
    /// <summary>
    /// An "address:port" text split into its parts.
    /// </summary>
    public class IpAddressAndPort
    {
        private readonly string _ipAddress;

        public IpAddressAndPort(string addressAndPort)
        {
            var separator = addressAndPort.LastIndexOf(':');
            _ipAddress = separator < 0 ? addressAndPort : addressAndPort.Substring(0, separator);
        }

        public string IpAddress
        {
            get { return _ipAddress; }
        }
    }

    public static class WorkstationInfo
    {
        /// <summary>
        /// The IPv4 address of this machine's first working network interface; the loopback
        /// address only when no other interface is up.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up)
                .SelectMany(nic => nic.GetIPProperties().UnicastAddresses)
                .Select(unicast => unicast.Address)
                .Where(address => address.AddressFamily == AddressFamily.InterNetwork)
                .OrderBy(IPAddress.IsLoopback)
                .First()
                .ToString();
        }
    }
}
