using System;
using System.Linq;
using System.ServiceProcess;

namespace ConfigurationTool
{
    public static class ServiceInstallerEx
    {
        /// <summary>
        /// Gets the installed service of the given name, or null when no such service is installed.
        /// </summary>
        public static ServiceController GetService(String serviceName) {
            return ServiceController.GetServices()
                .FirstOrDefault(x => String.Equals(x.ServiceName, serviceName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
