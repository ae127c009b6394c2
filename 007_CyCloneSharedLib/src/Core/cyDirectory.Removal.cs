namespace CyClone.Core
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Runtime.InteropServices;
    using CoreLib.Threading;
    using Win32API.Headers.Winbase;
    using Win32API.Modules;

    public static partial class cyDirectory
    {
        /// <summary>
        /// Deletes the specified directory and, if indicated, its entries. With <see cref="RemovalOperation.ForceAndReboot"/>,
        /// when the removal fails (e.g. a file is in use) the remaining entries and the directory are marked for deletion
        /// when the system restarts.
        /// </summary>
        /// <exception cref="System.ComponentModel.Win32Exception"/>
        public static void RemoveDirectory(string fullPath, bool recursive, RemovalOperation operation, IAbortHandle abortHandle)
        {
            try
            {
                RemoveDirectory(fullPath, recursive, 3, abortHandle);
            }
            catch (Exception ex) when (operation == RemovalOperation.ForceAndReboot &&
                (ex is Win32Exception || ex is IOException || ex is UnauthorizedAccessException))
            {
                var entries = recursive ? Directory.GetFileSystemEntries(fullPath, "*", SearchOption.AllDirectories) : new string[0];
                // children are longer than their parents, so they are marked first
                foreach (var entry in entries.OrderByDescending(e => e.Length).Concat(new[] { fullPath }))
                {
                    var name = cyPath.IsNormalUNCPath(entry) ? cyPath.ToUNCFileName(entry) : entry;
                    if (!Kernel32.MoveFileEx(@"\\?\" + name, null, Defenitions.MOVE_FILE_FLAGS.MOVEFILE_DELAY_UNTIL_REBOOT))
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                }
            }
        }
    }
}
