/*
 * Static helpers that list drives, or look up one drive, either locally through DriveInfo or on a
 * remote host through an IMessageDispatcher. Each remote call follows the same sequence. It
 * validates the dispatcher, creates a synchronous File command operation, starts it and waits for
 * it to complete. It then takes the first element of the operation's object[] Data as the result.
 * Each returned remote drive has its Dispatcher set to the one used for the call, so later calls
 * on it go back to the same host.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Win32API.Modules;
using SharedLib.Dispatcher;
using SharedLib.Commands;

namespace CyClone.Core
{
    public static class cyDrive
    {
        /// <summary>
        /// T needs a public constructor taking a DriveInfo, or Activator.CreateInstance throws.
        /// There is one entry per drive DriveInfo.GetDrives reports, including drives that are not
        /// ready.
        /// </summary>
        public static List<IcyDriveInfo> GetDrives<T>()
            where T : IcyDriveInfo
        {
            return DriveInfo.GetDrives().Select(driveInfo => (IcyDriveInfo)Activator.CreateInstance(typeof(T), driveInfo)).ToList();
        }

        public static List<IcyDriveInfo> GetDrives()
        {
            return GetDrives<cyDriveInfo>();
        }

        public static List<IcyDriveInfo> GetDrives(IMessageDispatcher dispatcher)
        {
            dispatcher.ThrowIfInvalidDispatcher();

            var op = dispatcher.CreateSyncOperation(CommandType.File, new object[] { FileOperations.GetDriveInfos });
            op.StartEx();
            op.WaitCompleteEx();
            // Assumes Data[0] is a List<IcyDriveInfo> whose items are all cyRemoteDriveInfo. Any
            // other item type makes the cast in the loop throw InvalidCastException.
            var drives = (List<IcyDriveInfo>)((object[])op.Data)[0];
            foreach (var drive in drives)
                ((cyRemoteDriveInfo)drive).Dispatcher = dispatcher;
            return drives;
        }

        public static IcyDriveInfo GetDriveInfo(String path, IMessageDispatcher dispatcher)
        {
            dispatcher.ThrowIfInvalidDispatcher();
            var operation = dispatcher.CreateSyncOperation(CommandType.File, new object[] { FileOperations.GetDriveInfo, path});
            operation.StartEx();
            operation.WaitCompleteEx();
            var info =(cyRemoteDriveInfo)((object[])operation.Data)[0];
            info.Dispatcher = dispatcher;
            return info;
      
        }

        /// <summary>
        /// All the work, including dispatcher validation, runs inside the task, so its exceptions
        /// surface through the task rather than from this call. The token is passed to StartNew and
        /// to both waits, so cancellation can end either wait with an OperationCanceledException.
        /// </summary>
        public static Task<IcyDriveInfo> GetDriveInfoAsync(String path, IMessageDispatcher dispatcher, CancellationToken token)
        {
            return Task.Factory.StartNew<IcyDriveInfo>(() =>
                {
                    dispatcher.ThrowIfInvalidDispatcher();
                    var operation = dispatcher.CreateSyncOperation(CommandType.File, new object[] { FileOperations.GetDriveInfo, path });
                    operation.StartAsync(token).Wait(token);                    
                    operation.WaitCompleteAsync(token).Wait(token);
                    var info = (cyRemoteDriveInfo)((object[])operation.Data)[0];
                    info.Dispatcher = dispatcher;
                    return info;
                },token);
        }
    }
}
