namespace Win32API.Modules
{
    using System;
    using System.Runtime.InteropServices;

    public static partial class Kernel32
    {
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool CloseHandle(IntPtr hObject);
    }
}
