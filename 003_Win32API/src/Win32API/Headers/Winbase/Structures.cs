namespace Win32API.Headers.Winbase.Structures
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Attributes, times and size of a file (GetFileAttributesEx).
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential)]
    public struct WIN32_FILE_ATTRIBUTE_DATA
    {
        public uint fileAttributes;
        public uint ftCreationTimeLow;
        public uint ftCreationTimeHigh;
        public uint ftLastAccessTimeLow;
        public uint ftLastAccessTimeHigh;
        public uint ftLastWriteTimeLow;
        public uint ftLastWriteTimeHigh;
        public uint fileSizeHigh;
        public uint fileSizeLow;
    }

    /// <summary>
    /// An entry found by FindFirstFile/FindNextFile.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct WIN32_FIND_DATA
    {
        public uint dwFileAttributes;
        public uint ftCreationTimeLow;
        public uint ftCreationTimeHigh;
        public uint ftLastAccessTimeLow;
        public uint ftLastAccessTimeHigh;
        public uint ftLastWriteTimeLow;
        public uint ftLastWriteTimeHigh;
        public uint nFileSizeHigh;
        public uint nFileSizeLow;
        public uint dwReserved0;
        public uint dwReserved1;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string cFileName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 14)]
        public string cAlternateFileName;

        public WIN32_FILE_ATTRIBUTE_DATA ToAttributeData()
        {
            return new WIN32_FILE_ATTRIBUTE_DATA
            {
                fileAttributes = dwFileAttributes,
                ftCreationTimeLow = ftCreationTimeLow,
                ftCreationTimeHigh = ftCreationTimeHigh,
                ftLastAccessTimeLow = ftLastAccessTimeLow,
                ftLastAccessTimeHigh = ftLastAccessTimeHigh,
                ftLastWriteTimeLow = ftLastWriteTimeLow,
                ftLastWriteTimeHigh = ftLastWriteTimeHigh,
                fileSizeHigh = nFileSizeHigh,
                fileSizeLow = nFileSizeLow,
            };
        }
    }

    /// <summary>
    /// Security of a new object; CreateFile takes null for the default.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public class SECURITY_ATTRIBUTES
    {
        public int nLength;
        public IntPtr lpSecurityDescriptor;
        public bool bInheritHandle;
    }
}
