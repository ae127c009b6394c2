using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace CoreLib.Tools
{
    /// <summary>
    /// The operating system of this machine, read when created.
    /// </summary>
    [Serializable]
    [DataContract]
    public class OperatingSystemInfo
    {
        public OperatingSystemInfo()
        {
            OperatingSystem os = Environment.OSVersion;
            Platform = os.Platform;
            Version = os.Version;
            ServicePack = os.ServicePack;
            Is64Bit = Environment.Is64BitOperatingSystem;
            Name = ReadName() ?? os.VersionString;
        }

        [DataMember]
        public string Name { get; private set; }

        [DataMember]
        public PlatformID Platform { get; private set; }

        [DataMember]
        public Version Version { get; private set; }

        [DataMember]
        public string ServicePack { get; private set; }

        [DataMember]
        public bool Is64Bit { get; private set; }

        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Windows names itself in the registry, Linux in /etc/os-release.
        /// </summary>
        private static string ReadName()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ProductName", null) as string;

            const string release = "/etc/os-release";
            if (!File.Exists(release))
                return null;
            string line = File.ReadAllLines(release).FirstOrDefault(l => l.StartsWith("PRETTY_NAME="));
            return line?.Substring("PRETTY_NAME=".Length).Trim('"');
        }
    }
}
