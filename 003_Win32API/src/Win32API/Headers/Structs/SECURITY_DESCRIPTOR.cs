/*
 * Security descriptor header with revision, control flags and pointer-sized owner, group, SACL and
 * DACL fields; C# structs default to sequential layout.
 */
namespace Win32API.Headers
{
    using Win32API.Headers.WinNT.Enumerations;

    public struct SECURITY_DESCRIPTOR
    {
        public byte Revision;
        public byte Sbz1;
        public SecurityDescriptorControlFlags Control;
        public nint Owner;
        public nint Group;
        public nint Sacl;
        public nint Dacl;
    }
}
