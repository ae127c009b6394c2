using CyClone.Core;
using SharedLib.Commands;
using SharedLib.Dispatcher;
using System;
using System.IO;

namespace CyClone.Operations
{
    public class MoveFileOrDirectoryOperation : IOperationBase

    {
        public MoveFileOrDirectoryOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }

        public override void Execute()
        {
            if (HasParamsCount(3) == true)
            {
                string sourcePath = Command.ParamsArray[1] as string;
                string destinationPath = Command.ParamsArray[2] as string;

                if (string.IsNullOrEmpty(sourcePath) == false &&
                    string.IsNullOrEmpty(destinationPath) == false)
                {
                    try
                    {
                        sourcePath = Environment.ExpandEnvironmentVariables(sourcePath);
                        destinationPath = Environment.ExpandEnvironmentVariables(destinationPath);

                        HandleManager.SharesList.VerifyAccess(sourcePath,
                                        FileAccess.ReadWrite, Dispatcher);
                        HandleManager.SharesList.VerifyAccess(destinationPath,
                                        FileAccess.ReadWrite, Dispatcher);
                        cyFile.MoveFile(sourcePath, destinationPath);
                        RaiseStateUpdate(OperationState.Success); 
                    }
                    catch (Exception ex)
                    {
                        RaiseStateUpdate(OperationState.Failed, ex);
                    }
                }
                else
                {
                    RaiseInvalidParams();
                }
            }
            else
            {
                RaiseInvalidParams();
            }
        }
    }

    public class FileExistOperation : IOperationBase
    {
        public FileExistOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
        public override void Execute()
        {
            try
            {
                if (HasParamsCount(2) == true)
                {
                    string file =
                        GetParameterAt<string>(1);

                    if (string.IsNullOrWhiteSpace(file) == false)
                    {
                        file = Environment.ExpandEnvironmentVariables(file);
                        HandleManager.SharesList.VerifyAccess(file,
                                        FileAccess.Read, Dispatcher);
                        bool exists = cyFile.Exists(file);
                        RaiseStateUpdate(OperationState.Success, exists);
                    }
                    else
                    {
                        RaiseInvalidParams("fileName");
                    }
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
    }
}
