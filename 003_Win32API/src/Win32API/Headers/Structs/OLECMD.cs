/*
 * Pairs an OLE command ID with its status flags.
 */
namespace Win32API.Headers.DocObj
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct OLECMD
    {
        public uint cmdID;
        public uint cmdf;
    }
}
