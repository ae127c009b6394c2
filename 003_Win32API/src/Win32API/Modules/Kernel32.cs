namespace Win32API.Modules
{
    using System.Runtime.InteropServices;
    using System.Security;

    using Win32API.Headers.Winbase;

    [SuppressUnmanagedCodeSecurity]
    public static partial class Kernel32
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetComputerNameEx(Defenitions.COMPUTER_NAME_FORMAT nameType, string lpBuffer);
    }
}
