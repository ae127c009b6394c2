using CyClone.Core;
using SharedLib.Commands;
using SharedLib.Dispatcher;
using System;
using System.IO;

namespace CyClone.Operations
{
    public class GetDirectorySizeOperation : IOperationBase
    {
        public GetDirectorySizeOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
        public override void Execute()
        {
            try
            {
                if (HasOpParametersCount(2) == true)
                {
                    RaiseStarted();

                    string folder =
                          GetParameterAt<string>(1);

                    folder = Environment.ExpandEnvironmentVariables(folder);

                    HandleManager.SharesList.VerifyAccess(folder,
                        FileAccess.Read, Dispatcher);

                    ulong size =
                        HandleManager.GetFolderSize(folder, GetParameterAt<bool>(2));

                    RaiseCompleted(size);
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
