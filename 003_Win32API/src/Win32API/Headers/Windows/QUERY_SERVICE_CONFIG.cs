namespace Win32API.Headers.Windows.Structures
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// A service's configuration as QueryServiceConfig returns it. A class, so that it can be filled by
    /// Marshal.PtrToStructure(IntPtr, object).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public class QUERY_SERVICE_CONFIG
    {
        public UInt32 dwServiceType;
        public UInt32 dwStartType;
        public UInt32 dwErrorControl;
        public String lpBinaryPathName;
        public String lpLoadOrderGroup;
        public UInt32 dwTagId;
        public String lpDependencies;
        public String lpServiceStartName;
        public String lpDisplayName;
    }
}
