/*
 * Bit flags for file-copy calls; combine them with |, e.g. FAIL_IF_EXISTS | NO_BUFFERING gives
 * 0x1001.
 */
namespace Win32API.Headers.Kernel32
{
    using System;

    [Flags]
    public enum CopyFileFlags : uint
    {
        COPY_FILE_FAIL_IF_EXISTS = 0x00000001,
        COPY_FILE_RESTARTABLE = 0x00000002,
        COPY_FILE_COPY_SYMLINK = 0x00000800,
        COPY_FILE_NO_BUFFERING = 0x00001000,
        COPY_FILE_OPEN_SOURCE_FOR_WRITE = 0x00000004,
        COPY_FILE_ALLOW_DECRYPTED_DESTINATION = 0x00000008,
    }
}
