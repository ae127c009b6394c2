namespace Win32API.Headers.WinNT.Enumerations
{
    public enum GET_FILEEX_INFO_LEVELS
    {
        GetFileExInfoStandard = 0,
    }
}
