using System.Linq;
using System.Net.NetworkInformation;

namespace SharedLib
{
    public static partial class SharedFunctions
    {
        /// <summary>
        /// Gets the physical address of the first running network adapter that is not a loopback, or an empty string when there is none.
        /// </summary>
        public static string GetLocalMacAddress()
        {
            NetworkInterface adapter = NetworkInterface.GetAllNetworkInterfaces()
                .Where(nic => nic.OperationalStatus == OperationalStatus.Up && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .FirstOrDefault(nic => nic.GetPhysicalAddress().GetAddressBytes().Length > 0);
            return adapter == null ? string.Empty : adapter.GetPhysicalAddress().ToString();
        }
    }
}
