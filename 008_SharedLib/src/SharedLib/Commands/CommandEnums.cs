using System;

namespace SharedLib.Commands
{
    /// <summary>
    /// Command types. Stored as one byte on the wire. The file system names are the one type that CyClone's
    /// clients send and its parser reads.
    /// </summary>
    public enum CommandType : byte
    {
        System = 0,
        Task = 1,
        LogManagement = 2,
        OPERATION = 3,
        FromClient = 4,
        FileSystem = FromClient,
        FileOperation = FromClient,
        File = FromClient,
        LOW_LEVEL_FILE_COMMAND = FromClient,
    }

    /// <summary>
    /// Request types. Stored as one byte on the wire; the names of older versions are aliases.
    /// </summary>
    public enum RequestsType : byte
    {
        Request = 0,
        NONE = Request,
        Response = 1,
        RequestUpdate = 2,
        Update = RequestUpdate,
        RequestAbort = 3,
        Abort = RequestAbort,
        ABORT = RequestAbort,
        RequestRelease = 4,
        Release = RequestRelease,
        RequestState = 5,
        OPERATION = RequestState,
        CommandState = 6,
        RESPONSE = CommandState,
        SetCompressionLevel = 7,
        SetProtocolVersion = 8,
        Authenticate = 9,
    }

    /// <summary>
    /// Command states, written as UInt32; the names of older versions are aliases.
    /// </summary>
    [Flags]
    public enum CommandStates : uint
    {
        None = 0,
        Unauthorized = 1,
        RequestNotFound = 2,
        OperationNotSupported = 4,
        NotSupported = OperationNotSupported,
        InvalidParams = 8,
        INVALID = InvalidParams,
        NotRecognized = 16,
        Unrecoginized = NotRecognized,
        Unrecognized = 32,
        Error = Unrecognized,
        Failed = 64,
        FAILCOMPLETED = Failed,
        ACCEPT = 128,
        REJECT = 256,
        RESOLVE = 512,
        FAILSTUCK = 1024,
        All = 2047,
    }

    /// <summary>
    /// Operation states, written as UInt32; the names of older versions are aliases.
    /// </summary>
    public enum OperationState : uint
    {
        None = 0,
        NONE = None,
        Begin = 1,
        STARTED = Begin,
        WaitingDispatcher = Begin,
        Update = 2,
        EXECUTING = Update,
        Result = 3,
        End = 4,
        Completed = End,
        Success = End,
        Failed = 5,
        Error = Failed,
        InvalidParams = 6,
        Aborted = 7,
        Cancelled = 8,
        Released = 9,
        Lost = 10,
        ConnectionReset = Lost,
        TERMINATED = Lost,
        NotAvailable = 11,
        SessionReset = NotAvailable,
        Timeout = 12,
    }

    public enum LogManagement
    {
        Add,
    }

    public enum TaskOperations
    {
        Execute,
    }

    public enum PowerStates
    {
        Reboot,
        Shutdown,
        Sleep,
        Hibernate,
    }

    public delegate void StateChangeDelegate(IDispatcherCommand sender, CommandStates state, params object[] parameters);
    public delegate void OperationStateDelegate(IOperation sender, OperationState state, object parameters);
    public delegate void OperationUpdateDelegate(IOperation sender, object parameters);
}
