using CyClone.Core;
using SharedLib.Commands;
using SharedLib.Dispatcher;
using System;
using System.IO;
using Win32API.Headers.Winbase.Structures;

namespace CyClone.Operations
{
    /// <summary>
    /// An operation on the path its command carries after the operation code: checks the share access to the path,
    /// runs and completes with its result, or fails with the error.
    /// </summary>
    public abstract class PathOperationBase : IOperationBase
    {
        private readonly int paramsCount;
        private readonly FileAccess access;

        protected PathOperationBase(IDispatcherCommand cmd, int paramsCount, FileAccess access) : base(cmd)
        {
            this.paramsCount = paramsCount;
            this.access = access;
        }

        public override void Execute()
        {
            try
            {
                if (HasParamsCount(paramsCount) == true)
                {
                    string path = Environment.ExpandEnvironmentVariables(GetParameterAt<string>(1));
                    HandleManager.SharesList.VerifyAccess(path, access, Dispatcher);
                    RaiseCompleted(OnExecute(path));
                }
                else
                {
                    RaiseInvalidParams();
                }
            }
            catch (Exception ex)
            {
                RaiseFailed(ex);
            }
        }

        /// <summary>
        /// Runs the operation on the path and returns the results for the client.
        /// </summary>
        protected abstract object[] OnExecute(string path);
    }

    /// <summary>
    /// Attributes, times and size of a file or directory; fails with the Win32 error when it is missing.
    /// </summary>
    public class GetFileInfoOperation : PathOperationBase
    {
        public GetFileInfoOperation(IDispatcherCommand cmd) : base(cmd, 2, FileAccess.Read)
        {
        }

        protected override object[] OnExecute(string path)
        {
            WIN32_FILE_ATTRIBUTE_DATA data;
            cyFile.TryGetAttributeData(path, out data, true);
            return new object[] { data };
        }
    }

    public class SetFileTimeOperation : PathOperationBase
    {
        public SetFileTimeOperation(IDispatcherCommand cmd) : base(cmd, 5, FileAccess.Write)
        {
        }

        protected override object[] OnExecute(string path)
        {
            cyFile.SetFileTime(path, GetParameterAt<DateTime>(2), GetParameterAt<DateTime>(3), GetParameterAt<DateTime>(4));
            return new object[0];
        }
    }

    public class SetFileAttributesOperation : PathOperationBase
    {
        public SetFileAttributesOperation(IDispatcherCommand cmd) : base(cmd, 3, FileAccess.Write)
        {
        }

        protected override object[] OnExecute(string path)
        {
            cyFile.SetFileAttributes(path, GetParameterAt<FileAttributes>(2));
            return new object[0];
        }
    }

    public class DeleteFileOperation : PathOperationBase
    {
        public DeleteFileOperation(IDispatcherCommand cmd) : base(cmd, 2, FileAccess.Write)
        {
        }

        protected override object[] OnExecute(string path)
        {
            cyFile.Delete(path);
            return new object[0];
        }
    }

    /// <summary>
    /// Files of a directory (path, pattern, search option); the result is the array of names itself.
    /// </summary>
    public class DirectoryGetFilesOperation : PathOperationBase
    {
        public DirectoryGetFilesOperation(IDispatcherCommand cmd) : base(cmd, 4, FileAccess.Read)
        {
        }

        protected override object[] OnExecute(string path)
        {
            return new cyDirectoryInfo(path, false).GetFiles(GetParameterAt<string>(2), GetParameterAt<SearchOption>(3));
        }
    }

    public class DirectoryGetDirectoriesOperation : PathOperationBase
    {
        public DirectoryGetDirectoriesOperation(IDispatcherCommand cmd) : base(cmd, 4, FileAccess.Read)
        {
        }

        protected override object[] OnExecute(string path)
        {
            return new cyDirectoryInfo(path, false).GetDirectories(GetParameterAt<string>(2), GetParameterAt<SearchOption>(3));
        }
    }

    public class GetFilesSystemEntriesOperation : PathOperationBase
    {
        public GetFilesSystemEntriesOperation(IDispatcherCommand cmd) : base(cmd, 3, FileAccess.Read)
        {
        }

        protected override object[] OnExecute(string path)
        {
            return cyDirectory.GetFileSystemEntries(path, GetParameterAt<string>(2));
        }
    }

    public class CreateDirectoryOperation : PathOperationBase
    {
        public CreateDirectoryOperation(IDispatcherCommand cmd) : base(cmd, 2, FileAccess.Write)
        {
        }

        protected override object[] OnExecute(string path)
        {
            cyDirectory.Create(path);
            return new object[0];
        }
    }

    /// <summary>
    /// Removes a directory (path, recursive).
    /// </summary>
    public class DeleteDirectoryOperation : PathOperationBase
    {
        public DeleteDirectoryOperation(IDispatcherCommand cmd) : base(cmd, 3, FileAccess.Write)
        {
        }

        protected override object[] OnExecute(string path)
        {
            cyDirectory.RemoveDirectory(path, GetParameterAt<bool>(2));
            return new object[0];
        }
    }

    public class DirectoryExistOperation : PathOperationBase
    {
        public DirectoryExistOperation(IDispatcherCommand cmd) : base(cmd, 2, FileAccess.Read)
        {
        }

        protected override object[] OnExecute(string path)
        {
            return new object[] { cyDirectory.Exists(path) };
        }
    }

    /// <summary>
    /// Creates a junction (path, target, overwrite); the target must be readable through the shares too.
    /// </summary>
    public class CreateJunctionOperation : PathOperationBase
    {
        public CreateJunctionOperation(IDispatcherCommand cmd) : base(cmd, 4, FileAccess.Write)
        {
        }

        protected override object[] OnExecute(string path)
        {
            string target = Environment.ExpandEnvironmentVariables(GetParameterAt<string>(2));
            HandleManager.SharesList.VerifyAccess(target, FileAccess.Read, Dispatcher);
            cyDirectory.JunctionCreate(path, target, GetParameterAt<bool>(3));
            return new object[0];
        }
    }

    public class DeleteJunctionOperation : PathOperationBase
    {
        public DeleteJunctionOperation(IDispatcherCommand cmd) : base(cmd, 2, FileAccess.Write)
        {
        }

        protected override object[] OnExecute(string path)
        {
            cyDirectory.JunctionDelete(path);
            return new object[0];
        }
    }

    public class JunctionPointExistOperation : PathOperationBase
    {
        public JunctionPointExistOperation(IDispatcherCommand cmd) : base(cmd, 2, FileAccess.Read)
        {
        }

        protected override object[] OnExecute(string path)
        {
            return new object[] { cyDirectory.JunctionExists(path) };
        }
    }

    /// <summary>
    /// Walks a directory for a RemoteEnumerationContext: started with the search path, each FindFirst or FindNext
    /// update is answered with [found, WIN32_FIND_DATA or null], CloseHandle with one element.
    /// </summary>
    public class CreateEnumerationContextOperation : IOperationBase
    {
        private LocalEnumerationContext context;

        public CreateEnumerationContextOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }

        public override void Execute()
        {
            try
            {
                if (HasParamsCount(2) == true)
                {
                    string path = Environment.ExpandEnvironmentVariables(GetParameterAt<string>(1));
                    HandleManager.SharesList.VerifyAccess(path, FileAccess.Read, Dispatcher);
                    context = new LocalEnumerationContext(path);
                    RaiseStarted();
                }
                else
                {
                    RaiseInvalidParams();
                }
            }
            catch (Exception ex)
            {
                RaiseFailed(ex);
            }
        }

        public override void Update(params object[] parameters)
        {
            try
            {
                var data = new WIN32_FIND_DATA();
                switch ((ContextEnumerationTypes)parameters[0])
                {
                    case ContextEnumerationTypes.FindFirst:
                    case ContextEnumerationTypes.FindNext:
                        bool found = (ContextEnumerationTypes)parameters[0] == ContextEnumerationTypes.FindFirst
                            ? context.FindFirst(ref data) : context.FindNext(ref data);
                        RaiseOperationUpdate(found, found ? (object)data : null);
                        break;
                    case ContextEnumerationTypes.CloseHandle:
                        context.Close();
                        RaiseOperationUpdate(true);
                        break;
                }
            }
            catch (Exception ex)
            {
                RaiseFailed(ex);
            }
        }

        public override void Release()
        {
            if (context != null)
                context.Close();
            RaiseCompleted();
        }
    }
}
