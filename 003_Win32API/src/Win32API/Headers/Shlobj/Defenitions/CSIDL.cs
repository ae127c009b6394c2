namespace Win32API.Headers.Shlobj.Defenitions
{
    /// <summary>
    /// Shell special folder identifiers (shlobj.h CSIDL_*).
    /// </summary>
    public enum CSIDL
    {
        CommonPrograms = 0x0017,
        CommonApplcationData = 0x0023,
        System = 0x0025,
        SystemX86 = 0x0029,
        ProgramFilesX86 = 0x002a,
        ProgramFilesCommon = 0x002b,
        ProgramFilesCommonX86 = 0x002c,
        CommonAdministrativeTools = 0x002f,

        /// <summary>
        /// The Windows\System32 folder as the client's virtual desktop lists it, apart from <see cref="System"/>
        /// (no CSIDL of its own).
        /// </summary>
        WindowsSystem32 = 0x0100
    }
}
