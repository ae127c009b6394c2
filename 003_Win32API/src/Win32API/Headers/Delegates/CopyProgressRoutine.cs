/*
 * Delegate type for a native copy-progress callback, marshalled as a stdcall function pointer; the
 * returned CopyProgressResult tells the copy how to proceed.
 */
namespace Win32API.Headers.Kernel32
{
    using System;
    using System.Runtime.InteropServices;
    using System.Security;

    /// <summary>
    /// Keep the delegate instance referenced while native code may still call it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto, SetLastError = true)]
    [SuppressUnmanagedCodeSecurity]
    public delegate CopyProgressResult CopyProgressRoutine(long TotalFileSize, long TotalBytesTransferred, long StreamSize, long StreamBytesTransferred, uint dwStreamNumber, CopyProgressCallbackReason dwCallbackReason, IntPtr hSourceFile, IntPtr hDestinationFile, IntPtr lpData);
}
