namespace Win32API.Internals
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using Microsoft.Win32.SafeHandles;

    using Win32API.Headers.Windows;
    using Win32API.Modules;

    public static class Constants
    {
        public const uint FILE_ATTRIBUTE_DIRECTORY = 0x10;
        public const uint GENERIC_READ = 0x80000000;
        public const uint GENERIC_WRITE = 0x40000000;
        public const int FILE_FLAG_BACKUP_SEMANTICS = 0x02000000;
        public const int FILE_FLAG_OPEN_REPARSE_POINT = 0x00200000;
        public const uint IO_REPARSE_TAG_MOUNT_POINT = 0xA0000003;
        public const int ERROR_NOT_A_REPARSE_POINT = 4390;
    }

    /// <summary>
    /// Directory junctions: mount point reparse points that redirect a directory to another one.
    /// </summary>
    public static class JunctionPoint
    {
        /// <summary>
        /// Prefix of a target path that the object manager does not interpret.
        /// </summary>
        private const string NonInterpretedPathPrefix = @"\??\";

        /// <summary>
        /// Reparse data header: tag, data length, reserved, then the offsets and lengths of the two names.
        /// </summary>
        private const int HeaderSize = 16;

        /// <summary>
        /// Creates a junction at <paramref name="junctionPoint"/> that points to the directory <paramref name="target"/>.
        /// An existing empty directory or junction is replaced only when <paramref name="overwrite"/> is true.
        /// </summary>
        public static void Create(string junctionPoint, string target, bool overwrite)
        {
            target = Path.GetFullPath(target);
            if (!Directory.Exists(target))
                throw new IOException("Junction target does not exist or is not a directory.");

            if (Directory.Exists(junctionPoint))
            {
                if (!overwrite)
                    throw new IOException("Junction point already exists.");
            }
            else
            {
                Directory.CreateDirectory(junctionPoint);
            }

            var substitute = Encoding.Unicode.GetBytes(NonInterpretedPathPrefix + target);
            var print = Encoding.Unicode.GetBytes(target);
            var data = new byte[HeaderSize + substitute.Length + 2 + print.Length + 2];
            BitConverter.GetBytes(Constants.IO_REPARSE_TAG_MOUNT_POINT).CopyTo(data, 0);
            BitConverter.GetBytes((ushort)(data.Length - 8)).CopyTo(data, 4);
            BitConverter.GetBytes((ushort)substitute.Length).CopyTo(data, 10);
            BitConverter.GetBytes((ushort)(substitute.Length + 2)).CopyTo(data, 12);
            BitConverter.GetBytes((ushort)print.Length).CopyTo(data, 14);
            substitute.CopyTo(data, HeaderSize);
            print.CopyTo(data, HeaderSize + substitute.Length + 2);

            using (var handle = OpenReparsePoint(junctionPoint))
                Control(handle, IOCTLCodesAttributes.FSCTL_SET_REPARSE_POINT, data, 0);
        }

        /// <summary>
        /// Deletes the junction and the directory that held it; nothing is done when there is no junction.
        /// </summary>
        public static void Delete(string junctionPoint)
        {
            if (!Directory.Exists(junctionPoint))
            {
                if (File.Exists(junctionPoint))
                    throw new IOException("Path is not a junction point.");
                return;
            }

            var data = new byte[8];
            BitConverter.GetBytes(Constants.IO_REPARSE_TAG_MOUNT_POINT).CopyTo(data, 0);
            using (var handle = OpenReparsePoint(junctionPoint))
                Control(handle, IOCTLCodesAttributes.FSCTL_DELETE_REPARSE_POINT, data, 0);

            Directory.Delete(junctionPoint);
        }

        /// <summary>
        /// Gets whether the path is a junction.
        /// </summary>
        public static bool Exists(string path)
        {
            if (!Directory.Exists(path))
                return false;

            using (var handle = OpenReparsePoint(path))
            {
                var data = Control(handle, IOCTLCodesAttributes.FSCTL_GET_REPARSE_POINT, null, 16 * 1024);
                return data != null && BitConverter.ToUInt32(data, 0) == Constants.IO_REPARSE_TAG_MOUNT_POINT;
            }
        }

        private static SafeFileHandle OpenReparsePoint(string path)
        {
            var handle = Kernel32.CreateFile(path, Constants.GENERIC_READ | Constants.GENERIC_WRITE,
                FileShare.ReadWrite | FileShare.Delete, null, FileMode.Open,
                Constants.FILE_FLAG_BACKUP_SEMANTICS | Constants.FILE_FLAG_OPEN_REPARSE_POINT, IntPtr.Zero);
            if (handle.IsInvalid)
                throw new Win32Exception(Marshal.GetLastWin32Error());
            return handle;
        }

        /// <summary>
        /// Sends a reparse point control code; returns the output data, or null when the path is not a reparse point.
        /// </summary>
        private static byte[] Control(SafeFileHandle handle, IOCTLCodesAttributes code, byte[] input, int outputSize)
        {
            var inBuffer = input == null ? IntPtr.Zero : Marshal.AllocHGlobal(input.Length);
            var outBuffer = outputSize == 0 ? IntPtr.Zero : Marshal.AllocHGlobal(outputSize);
            try
            {
                if (input != null)
                    Marshal.Copy(input, 0, inBuffer, input.Length);
                int returned;
                var overlapped = new NativeOverlapped();
                if (!Kernel32.DeviceIoControl(handle.DangerousGetHandle(), (uint)code, inBuffer, input == null ? 0 : input.Length,
                    outBuffer, outputSize, out returned, ref overlapped))
                {
                    var error = Marshal.GetLastWin32Error();
                    if (error == Constants.ERROR_NOT_A_REPARSE_POINT && code == IOCTLCodesAttributes.FSCTL_GET_REPARSE_POINT)
                        return null;
                    throw new Win32Exception(error);
                }
                var output = new byte[returned];
                if (returned > 0)
                    Marshal.Copy(outBuffer, output, 0, returned);
                return output;
            }
            finally
            {
                if (inBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(inBuffer);
                if (outBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(outBuffer);
            }
        }
    }
}
