/*
 * Six inline bytes held in a fixed buffer, which requires unsafe code.
 */
namespace Win32API.Headers
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct SID_IDENTIFIER_AUTHORITY
    {
        public fixed byte Value[6];
    }
}
