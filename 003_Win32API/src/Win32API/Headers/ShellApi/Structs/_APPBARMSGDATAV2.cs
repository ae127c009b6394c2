/*
 * Wraps _APPBARDATAV2 with a message code, a shared-memory handle and a source process id, padded
 * by a trailing int for alignment.
 */
namespace Win32API.Headers.ShellApi.Structures
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct _APPBARMSGDATAV2
    {
        public _APPBARDATAV2 abd;
        public int dwMessage; // NOT HRESULT
        public System.IntPtr hSharedMemory;
        public int dwSourceProcessId;
        public int dw64BitAlign;
    }
}
