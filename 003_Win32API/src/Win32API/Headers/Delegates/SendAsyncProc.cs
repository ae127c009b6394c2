/*
 * Stdcall callback signature receiving a window handle, message number, caller-supplied data
 * pointer and an integer result.
 */
namespace Win32API.Headers
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    public delegate void SendAsyncProc([In] IntPtr hwnd, [In] uint uMsg, [In] IntPtr dwData, [In] int lResult);
}
