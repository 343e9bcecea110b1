/*
 * Reads identifiers of this machine from its network interfaces, considering only those that are
 * up and are not loopback.
 */
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace POS.Common
{
    public static class SystemInfo
    {
        /// <summary>
        /// The MAC of the first working network card that is not a loopback, as 12 hex digits.
        /// </summary>
        public static string GetMac()
        {
            // Interfaces whose physical address prints as an empty string are skipped. When none
            // qualifies, the result is an empty string, not null.
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .FirstOrDefault(m => !string.IsNullOrEmpty(m)) ?? "";
        }

        public static string GetLocalIPv4Address()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                .Select(a => a.Address.ToString())
                .FirstOrDefault() ?? "127.0.0.1";
        }
    }
}
