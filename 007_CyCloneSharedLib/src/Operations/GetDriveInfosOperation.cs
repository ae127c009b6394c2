using CyClone.Core;
using SharedLib.Commands;
using SharedLib.Dispatcher;
using System;

namespace CyClone.Operations
{
    public class GetDriveInfosOperation : IOperationBase
    {
        public GetDriveInfosOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
        public override void Execute()
        {
            try
            {
                RaiseStarted();

                var driveInfos = cyDrive.GetDrives<cyRemoteDriveInfo>();

                RaiseCompleted(driveInfos);
            }
            catch (Exception ex)
            {
                RaiseStateUpdate(OperationState.Failed, ex);
            }
        }
    }

    public class GetDriveInfoOperation : IOperationBase
    {
        public GetDriveInfoOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
        public override void Execute()
        {
            try
            {
                if (HasParamsCount(2) == true)
                {
                    RaiseStarted();

                    string path =
                        Command.ParamsArray[1] as string;

                    cyRemoteDriveInfo driveInfo =
                        new cyRemoteDriveInfo(path);

                    RaiseCompleted(driveInfo);
                }
                else
                {
                    RaiseInvalidParams("path");
                }
            }
            catch (Exception ex)
            {
                RaiseFailed(ex);
            }
        }
    }
}
