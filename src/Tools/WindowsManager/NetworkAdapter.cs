using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace FirstFloor.ModernUI.App.Tools.WindowsManager
{
    /// <summary>
    /// Watches the network adapters and keeps this machine's current IPv4 address, which the
    /// HTTPS listener binds to and its certificate names.
    /// </summary>
    public static class NetworkAdapter
    {
        /// <summary>
        /// Raised with the new address, or an empty string when none is left, each time
        /// RealIPAddress changes. It runs on a thread-pool thread.
        /// </summary>
        public static event Action<string> NetworkAdapterChangedEvent;

        /// <summary>
        /// Empty until ListenNetworkAdapter runs, and while no adapter has an IPv4 address.
        /// </summary>
        public static string RealIPAddress { get; private set; } = string.Empty;

        public static void ListenNetworkAdapter()
        {
            RealIPAddress = GetRealIPAddress();
            NetworkChange.NetworkAddressChanged += (sender, e) =>
            {
                string ipAddress = GetRealIPAddress();
                if (ipAddress != RealIPAddress)
                {
                    RealIPAddress = ipAddress;
                    NetworkAdapterChangedEvent?.Invoke(ipAddress);
                }
            };
        }

        /// <summary>
        /// The first IPv4 address of an adapter that is up and not loopback. Adapters with a
        /// gateway come first, so a virtual host-only adapter is not picked over the real one.
        /// </summary>
        private static string GetRealIPAddress()
        {
            var addresses = from adapter in NetworkInterface.GetAllNetworkInterfaces()
                            where adapter.OperationalStatus == OperationalStatus.Up
                                  && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback
                            let properties = adapter.GetIPProperties()
                            from address in properties.UnicastAddresses
                            where address.Address.AddressFamily == AddressFamily.InterNetwork
                            orderby properties.GatewayAddresses.Count == 0
                            select address.Address.ToString();
            return addresses.FirstOrDefault() ?? string.Empty;
        }
    }
}
