/*
 * Why the progress callback fired: a chunk finished or a new stream began.
 */
namespace Win32API.Headers.Kernel32
{
    public enum CopyProgressCallbackReason : uint
    {
        CALLBACK_CHUNK_FINISHED = 0x00000000,
        CALLBACK_STREAM_SWITCH = 0x00000001,
    }
}
