namespace Win32API.Headers.Shlobj.Defenitions
{
    /// <summary>
    /// Which path SHGetFolderPath returns.
    /// </summary>
    public enum SHGFP
    {
        SHGFP_TYPE_CURRENT = 0,
        SHGFP_TYPE_DEFAULT = 1,
    }
}
