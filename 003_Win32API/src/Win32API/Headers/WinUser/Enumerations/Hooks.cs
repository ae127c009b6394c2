namespace Win32API.Headers.WinUser.Enumerations
{
    using System;

    [Flags]
    public enum LLKHF : uint
    {
        EXTENDED = 0x01,
        LOWER_IL_INJECTED = 0x02,
        INJECTED = 0x10,
        ALTDOWN = 0x20,
        UP = 0x80
    }

    [Flags]
    public enum LLMHF : uint
    {
        INJECTED = 0x01,
        LOWER_IL_INJECTED = 0x02
    }

    [Flags]
    public enum MIIM : uint
    {
        STATE = 0x00000001,
        ID = 0x00000002,
        SUBMENU = 0x00000004,
        CHECKMARKS = 0x00000008,
        TYPE = 0x00000010,
        DATA = 0x00000020,
        STRING = 0x00000040,
        BITMAP = 0x00000080,
        FTYPE = 0x00000100
    }

    [Flags]
    public enum MFT : uint
    {
        STRING = 0x00000000,
        BITMAP = 0x00000004,
        MENUBARBREAK = 0x00000020,
        MENUBREAK = 0x00000040,
        OWNERDRAW = 0x00000100,
        RADIOCHECK = 0x00000200,
        SEPARATOR = 0x00000800,
        RIGHTORDER = 0x00002000,
        RIGHTJUSTIFY = 0x00004000
    }

    [Flags]
    public enum MFS : uint
    {
        ENABLED = 0x00000000,
        GRAYED = 0x00000003,
        CHECKED = 0x00000008,
        HILITE = 0x00000080,
        DEFAULT = 0x00001000
    }
}
