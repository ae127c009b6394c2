namespace Win32API.Headers.Shlobj.Defenitions
{
    using System;

    /// <summary>
    /// User folders that can be redirected (one flag per known folder).
    /// </summary>
    [Flags]
    public enum KnownFolderTypes
    {
        None = 0,
        Desktop = 1 << 0,
        Documents = 1 << 1,
        Downloads = 1 << 2,
        Favorites = 1 << 3,
        Music = 1 << 4,
        Pictures = 1 << 5,
        Videos = 1 << 6,
        SavedGames = 1 << 7,
        AppData = 1 << 8,
        All = Desktop | Documents | Downloads | Favorites | Music | Pictures | Videos | SavedGames | AppData
    }
}
