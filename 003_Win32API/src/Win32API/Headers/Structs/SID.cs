/*
 * SID header fields: revision, sub-authority count and the six-byte identifier authority, in
 * sequential order.
 */
namespace Win32API.Headers
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct SID
    {
        public byte Revision;
        public byte SubAuthorityCount;
        public SID_IDENTIFIER_AUTHORITY IdentifierAuthority;
    }
}
