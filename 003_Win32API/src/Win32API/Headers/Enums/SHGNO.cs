/*
 * Display-name flags; NORMAL is zero and the others are separate combinable bits.
 */
namespace Win32API.Headers.Shell32.Enumerations
{
    using System;

    [Flags]
    public enum SHGNO
    {
        NORMAL = 0x0000,
        INFOLDER = 0x0001,
        FOREDITING = 0x1000,
        FORADDRESSBAR = 0x4000,
        FORPARSING = 0x8000,
    }
}
