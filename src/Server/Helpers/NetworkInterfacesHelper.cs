using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace TALDANIX.Check.Server.Helpers
{
    public static class NetworkInterfacesHelper
    {
        /// <summary>
        /// The adapters the user can choose: those that are up and are not loopback, as the startup
        /// probe counts them.
        /// </summary>
        public static IEnumerable<NetworkInterface> GetAllNetworkConnectionsInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up)
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
        }
    }
}
