using SharedLib.Commands;

namespace CyClone.Operations
{
    public class GetFileInfoOperation : IOperationBase
    {
        public GetFileInfoOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
    }

    public class SetFileTimeOperation : IOperationBase
    {
        public SetFileTimeOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
    }

    public class SetFileAttributesOperation : IOperationBase
    {
        public SetFileAttributesOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
    }

    public class CreateEnumerationContext : IOperationBase
    {
        public CreateEnumerationContext(IDispatcherCommand cmd) : base(cmd)
        {
        }
    }

    public class DirectoryGetFilesOperation : IOperationBase
    {
        public DirectoryGetFilesOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
    }

    public class DirectoryGetDirectoriesOperation : IOperationBase
    {
        public DirectoryGetDirectoriesOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
    }

    public class GetFilesSystemEntriesOperation : IOperationBase
    {
        public GetFilesSystemEntriesOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
    }

    public class CreateDirectoryOperation : IOperationBase
    {
        public CreateDirectoryOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
    }

    public class DeleteDirectoryOperation : IOperationBase
    {
        public DeleteDirectoryOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
    }

    public class DeleteFileOperation : IOperationBase
    {
        public DeleteFileOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
    }

    public class DirectoryExistOperation : IOperationBase
    {
        public DirectoryExistOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
    }

    public class StreamOpenOperation : IOperationBase
    {
        public StreamOpenOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
    }

    public class StreamCloseOperation : IOperationBase
    {
        public StreamCloseOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
    }

    public class StreamWriteOperation : IOperationBase
    {
        public StreamWriteOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
    }

    public class StreamReadOperation : IOperationBase
    {
        public StreamReadOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
    }

    public class BaseStreamOperation : IOperationBase
    {
        public BaseStreamOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
    }

    public class StreamHashOperation : IOperationBase
    {
        public StreamHashOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
    }

    public class MulticastStreamOperation : IOperationBase
    {
        public MulticastStreamOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
    }

    public class CreateJunctionOperation : IOperationBase
    {
        public CreateJunctionOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
    }

    public class DeleteJunctionOperation : IOperationBase
    {
        public DeleteJunctionOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
    }

    public class JunctionPointExistOperation : IOperationBase
    {
        public JunctionPointExistOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
    }

}
