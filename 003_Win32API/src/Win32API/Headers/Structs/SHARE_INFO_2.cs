/*
 * Sequential layout for share details at level 2: name, type, remark, permissions, use counts,
 * path and password.
 */
namespace Win32API.Headers
{
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential)]
    public struct SHARE_INFO_2
    {
        /// <summary>
        /// Strings marshal as UTF-16 pointers, and the enum and count fields marshal as 4-byte
        /// unsigned values.
        /// </summary>
        [MarshalAs(UnmanagedType.LPWStr)]
        public string shi2_netname;

        [MarshalAs(UnmanagedType.U4)]
        public STYPE shi2_type;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string shi2_remark;

        [MarshalAs(UnmanagedType.U4)]
        public SHARE_ACCESS shi2_permissions;

        [MarshalAs(UnmanagedType.U4)]
        public int shi2_max_uses;

        [MarshalAs(UnmanagedType.U4)]
        public int shi2_current_uses;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string shi2_path;

        [MarshalAs(UnmanagedType.LPWStr)]
        public string shi2_passwd;
    }
}
