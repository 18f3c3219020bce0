using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace TALDANIX.Check.Server.Helpers
{
    /// <summary>
    /// Reads the addresses of one adapter, found by its interface id, each time they are asked for.
    /// </summary>
    public class NetworkConfigHelper
    {
        private readonly string interfaceId;

        public NetworkConfigHelper(string interfaceId)
        {
            this.interfaceId = interfaceId;
        }

        public IPAddress? GetIPAddress()
        {
            return GetUnicastAddress()?.Address;
        }

        public IPAddress? GetNetworkMask()
        {
            return GetUnicastAddress()?.IPv4Mask;
        }

        /// <summary>
        /// The IPv4 default gateway where there is one, else the first gateway, or null when none.
        /// </summary>
        public IPAddress? GetDefaultGateway()
        {
            var gateways = GetProperties()?.GatewayAddresses.Select(g => g.Address).Where(a => a is not null).ToList() ?? new List<IPAddress>();
            return gateways.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) ?? gateways.FirstOrDefault();
        }

        public IEnumerable<IPAddress> GetDnsServers()
        {
            return GetProperties()?.DnsAddresses.ToList() ?? new List<IPAddress>();
        }

        private UnicastIPAddressInformation? GetUnicastAddress()
        {
            var addresses = GetProperties()?.UnicastAddresses.ToList() ?? new List<UnicastIPAddressInformation>();
            return addresses.FirstOrDefault(a => a.Address.AddressFamily == AddressFamily.InterNetwork) ?? addresses.FirstOrDefault();
        }

        private IPInterfaceProperties? GetProperties()
        {
            return NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(n => n.Id == interfaceId)?.GetIPProperties();
        }
    }
}
