using CoreLib.Threading;
using CyClone.Core;
using SharedLib.Commands;
using SharedLib.Dispatcher;
using System;
using System.IO;
using TransformLib;

namespace CyClone.Operations
{
    public class GetDiffListOperation : IOperationBase
    {
        public GetDiffListOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }

        protected IAbortHandle AbortHandle { get; set; }

        protected cyStructure SourceStructure { get; set; }

        public override void Execute()
        {   
            try
            {
                if (HasParamsCount(2) == true)
                {
                    byte[] data = (byte[])Command.ParamsArray[1];

                    SourceStructure =
                        (cyStructure)Transformation.DeSerialize(data);

                    cyDirectoryInfo destination =
                        new cyDirectoryInfo(Environment.ExpandEnvironmentVariables(
                            SourceStructure.Destination), true);

                    HandleManager.SharesList.VerifyAccess(destination.FullName,
                        FileAccess.Read, Dispatcher);

                    RaiseStarted();
                    AbortHandle = SourceStructure.BeginCompare(destination);

                    cyDiffList<int, FileInfoLevel> difflist =
                        SourceStructure.EndCompare(AbortHandle);

                    if (AbortHandle.IsAborted == false)
                    {
                        RaiseCompleted(difflist);
                    }
                }
                else
                {
                    RaiseStateUpdate(OperationState.InvalidParams, "Count");
                }
            }
            catch (Exception ex)
            {
                RaiseStateUpdate(OperationState.Failed, ex);
            }
        }

        public override void Abort()
        {
            if (AbortHandle != null)
            {
                AbortHandle.AbortWait();
            }
            base.Abort();
        }
    }


    public class StructureOperation : GetDiffListOperation
    {
        public StructureOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }

        public override void Execute()
        {
            try
            {
                if (HasParamsCount(2) == true)
                {
                    byte[] data = (byte[])Command.ParamsArray[1];

                    SourceStructure = Transformation.DeSerialize<cyStructure>(data);

                    cyDirectoryInfo destination =
                        new cyDirectoryInfo(Environment.ExpandEnvironmentVariables(
                            SourceStructure.Destination), true);

                    HandleManager.SharesList.VerifyAccess(destination.FullName,
                        FileAccess.ReadWrite, Dispatcher);

                    RaiseStateUpdate(OperationState.WaitingDispatcher);
                    AbortHandle = SourceStructure.BeginCompare(destination);

                    cyDiffList<int, FileInfoLevel> difflist =
                        SourceStructure.EndCompare(AbortHandle);

                    if (AbortHandle.IsAborted == false)
                    {
                        RaiseStateUpdate(OperationState.Update, difflist);
                    }
                }
                else
                {
                    RaiseInvalidParams("Count");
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
                if (parameters.Length > 1)
                {
                    if ((FileOperations)parameters[0] ==
                         FileOperations.Execute)
                    {
                        bool excludeExisting = (bool)parameters[1];
                        SourceStructure.Create(excludeExisting);
                        RaiseStateUpdate(OperationState.Completed);
                    }
                }
                else
                {
                    RaiseStateUpdate(OperationState.InvalidParams,
                                         "FileOperation");
                }
            }
            catch (Exception ex)
            {
                RaiseFailed(ex);
            }
        }
    }

    public class GetStructureOperation : IOperationBase
    {
        public GetStructureOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }
        IAbortHandle AbortHandle { get; set; }
        public override void Execute()
        {
            try
            {
                if (HasOpParametersCount(5) == true)
                {
                    RaiseStarted();
                    AbortHandle = new AbortHandle();
                    string fullName = GetParameterAt<string>(1);
                    var flevel = GetParameterAt<FileInfoLevel>(2);
                    var inclubeHiddenFiles = GetParameterAt<bool>(3);
                    var bufferSize = GetParameterAt<int>(4);
                    var hashType = GetParameterAt<HashType>(5);

                    HandleManager.SharesList.VerifyAccess(fullName,
                                    FileAccess.Read, Dispatcher);

                    cyStructure structure = HandleManager.GetStructure(fullName,
                                        true, flevel, AbortHandle,
                                        bufferSize, hashType);
                    RaiseCompleted(structure);
                }
                else
                {
                    RaiseStateUpdate(OperationState.InvalidParams);
                }
            }
            catch (Exception ex)
            {
                RaiseFailed(ex);
            }
        }
        public override void Abort()
        {
            if (AbortHandle != null)
            {
                AbortHandle.AbortWait();
            }
            base.Abort();
        }
    }
}
