namespace SharedLib.Commands
{
    /// <summary>
    /// File system operations of CyClone's commands (first parameter of the command). The clients send the names of
    /// an older version where the parser reads newer ones: such names are aliases of equal value.
    /// </summary>
    public enum FileOperations
    {
        GetFileInfo = 1,
        FILE_GETATTR = GetFileInfo,
        SetFileTime = 2,
        FILE_SETTIME = SetFileTime,
        SetFileAttributes = 3,
        FILE_SETATTR = SetFileAttributes,
        FileExist = 4,
        FILE_EXISTS = FileExist,
        CreateEnumerationContext = 5,
        GetFileDataList = CreateEnumerationContext,
        DirectoryGetFiles = 6,
        GetFiles = DirectoryGetFiles,
        DirectoryGetDirectories = 7,
        GetDirectories = DirectoryGetDirectories,
        GetFilesSystemEntries = 8,
        GetFileSystemEntries = GetFilesSystemEntries,
        MoveFileOrDirectoryOperation = 9,
        FILE_MOVE = MoveFileOrDirectoryOperation,
        GetDiffList = 10,
        GetDirectorySize = 11,
        CreateStructure = 12,
        GetStructure = 13,
        CreateDirectory = 14,
        DeleteDirectory = 15,
        DeleteFile = 16,
        FILE_DELETE = DeleteFile,
        DirectoryExist = 17,
        DirectoryExists = DirectoryExist,
        StreamOpen = 18,
        FILE_OPEN = StreamOpen,
        StreamClose = 19,
        FILE_CLOSE = StreamClose,
        StreamWrite = 20,
        Write = StreamWrite,
        StreamRead = 21,
        Read = StreamRead,
        StreamSeek = 22,
        BaseStreamOperations = StreamSeek,
        StreamSetLength = 23,
        StreamFlush = 24,
        StreamHash = 25,
        MD5HashGet = StreamHash,
        MutilcastStream = 26,
        GetDriveInfos = 27,
        GetDriveInfo = 28,
        CreateJunction = 29,
        JunctionCreate = CreateJunction,
        DeleteJunction = 30,
        JunctionDelete = DeleteJunction,
        JunctionExist = 31,
        JunctionExists = JunctionExist,
        Execute = 32,
    }

    /// <summary>
    /// Steps of a remote enumeration context.
    /// </summary>
    public enum ContextEnumerationTypes
    {
        FindFirst,
        FindNext,
        CloseHandle,
    }

    /// <summary>
    /// Requests to a remote stream's base operation.
    /// </summary>
    public enum StreamOperationTypes
    {
        Seek,
        SetLength,
        GetLength,
        GetPosition,
        Flush,
    }

    /// <summary>
    /// Requests to a multicast receiver.
    /// </summary>
    public enum MulticastOperations
    {
        Read,
        SelectStream,
    }
}
