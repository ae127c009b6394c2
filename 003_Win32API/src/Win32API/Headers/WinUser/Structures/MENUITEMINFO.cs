/*
 * Menu item description passed to native menu calls; fMask selects which fields are valid, and
 * cbSize must hold the marshaled size.
 */
using System;
using System.Runtime.InteropServices;
using Win32API.Headers.Shell32.Enumerations;
using Win32API.Headers.WinUser.Enumerations;

namespace Win32API.Headers.WinUser.Structures
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct MENUITEMINFO
    {
        public int cbSize;
        public MIIM fMask;
        public MFT fType;
        public MFS fState;
        public uint wID;
        public IntPtr hSubMenu;
        public IntPtr hbmpChecked;
        public IntPtr hbmpUnchecked;
        public IntPtr dwItemData;

        /// <summary>
        /// Marshaled as a TCHAR string pointer whose width follows CharSet.Auto, so Unicode on
        /// current Windows.
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        public string dwTypeData;

        /// <summary>
        /// Character count for dwTypeData.
        /// </summary>
        public int cch;
        public IntPtr hbmpItem;
    }
}
