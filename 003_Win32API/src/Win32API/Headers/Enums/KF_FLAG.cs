/*
 * Known-folder retrieval flags, each a single bit from 256 upward; ALIAS_ONLY is 0x80000000, which
 * needs the uint base type because it exceeds int.MaxValue.
 */
namespace Win32API.Headers.Shell32.Enumerations
{
    public enum KF_FLAG : uint
    {
        KF_FLAG_DEFAULT = 0,
        KF_FLAG_SIMPLE_IDLIST = 256,
        KF_FLAG_NOT_PARENT_RELATIVE = 512,
        KF_FLAG_DEFAULT_PATH = 1024,
        KF_FLAG_INIT = 2048,
        KF_FLAG_NO_ALIAS = 4096,
        KF_FLAG_DONT_UNEXPAND = 8192,
        KF_FLAG_DONT_VERIFY = 16384,
        KF_FLAG_CREATE = 32768,
        KF_FLAG_NO_APPCONTAINER_REDIRECTION = 65536,
        KF_FLAG_ALIAS_ONLY = 2147483648,
    }
}
