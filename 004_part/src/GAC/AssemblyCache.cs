using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace System.GAC
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct ASSEMBLY_INFO
    {
        public uint cbAssemblyInfo;
        public uint dwAssemblyFlags;
        public ulong uliAssemblySizeInKB;
        public string pszCurrentAssemblyPathBuf;
        public uint cchBuf;
    }

    [Flags]
    public enum ASM_CACHE_FLAGS
    {
        ASM_CACHE_ZAP = 0x1,
        ASM_CACHE_GAC = 0x2,
        ASM_CACHE_DOWNLOAD = 0x4
    }

    [Flags]
    public enum ASM_CMP_FLAGS
    {
        NAME = 0x1,
        MAJOR_VERSION = 0x2,
        MINOR_VERSION = 0x4,
        BUILD_NUMBER = 0x8,
        REVISION_NUMBER = 0x10,
        PUBLIC_KEY_TOKEN = 0x20,
        CULTURE = 0x40,
        CUSTOM = 0x80,
        ALL = (NAME | MAJOR_VERSION | MINOR_VERSION | BUILD_NUMBER | REVISION_NUMBER | PUBLIC_KEY_TOKEN | CULTURE | CUSTOM),
        DEFAULT = 0x100
    }

    [Flags]
    public enum ASM_DISPLAY_FLAGS
    {
        VERSION = 0x1,
        CULTURE = 0x2,
        PUBLIC_KEY_TOKEN = 0x4,
        PUBLIC_KEY = 0x8,
        CUSTOM = 0x10,
        PROCESSORARCHITECTURE = 0x20,
        LANGUAGEID = 0x40
    }

    public enum ASM_NAME
    {
        ASM_NAME_PUBLIC_KEY,
        ASM_NAME_PUBLIC_KEY_TOKEN,
        ASM_NAME_HASH_VALUE,
        ASM_NAME_NAME,
        ASM_NAME_MAJOR_VERSION,
        ASM_NAME_MINOR_VERSION,
        ASM_NAME_BUILD_NUMBER,
        ASM_NAME_REVISION_NUMBER,
        ASM_NAME_CULTURE,
        ASM_NAME_PROCESSOR_ID_ARRAY,
        ASM_NAME_OSINFO_ARRAY,
        ASM_NAME_HASH_ALGID,
        ASM_NAME_ALIAS,
        ASM_NAME_CODEBASE_URL,
        ASM_NAME_CODEBASE_LASTMOD,
        ASM_NAME_NULL_PUBLIC_KEY,
        ASM_NAME_NULL_PUBLIC_KEY_TOKEN,
        ASM_NAME_CUSTOM,
        ASM_NAME_NULL_CUSTOM,
        ASM_NAME_MVID,
        ASM_NAME_MAX_PARAMS
    }

    public enum CREATE_ASM_NAME_OBJ_FLAGS
    {
        CANOF_PARSE_DISPLAY_NAME = 0x1,
        CANOF_SET_DEFAULT_VALUES = 0x2
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct FUSION_INSTALL_REFERENCE
    {
        public uint cbSize;
        public uint dwFlags;
        public Guid guidScheme;
        public string szIdentifier;
        public string szNonCannonicalData;
    }

    public enum IASSEMBLYCACHE_INSTALL_FLAG
    {
        IASSEMBLYCACHE_INSTALL_FLAG_REFRESH = 0x1,
        IASSEMBLYCACHE_INSTALL_FLAG_FORCE_REFRESH = 0x2
    }

    public enum IASSEMBLYCACHE_UNINSTALL_DISPOSITION
    {
        IASSEMBLYCACHE_UNINSTALL_DISPOSITION_UNINSTALLED = 1,
        IASSEMBLYCACHE_UNINSTALL_DISPOSITION_STILL_IN_USE = 2,
        IASSEMBLYCACHE_UNINSTALL_DISPOSITION_ALREADY_UNINSTALLED,
        IASSEMBLYCACHE_UNINSTALL_DISPOSITION_DELETE_PENDING = 4,
        IASSEMBLYCACHE_UNINSTALL_DISPOSITION_HAS_INSTALL_REFERENCES,
        IASSEMBLYCACHE_UNINSTALL_DISPOSITION_REFERENCE_NOT_FOUND
    }

    [ComImport]
    [Guid("e707dcde-d1cd-11d2-bab9-00c04f8eceae")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAssemblyCache
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int UninstallAssembly([In] uint dwFlags,
                                           [In, MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName,
                                           [In, MarshalAs(UnmanagedType.LPArray)] FUSION_INSTALL_REFERENCE[] pRefData,
                                           out uint pulDisposition);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int QueryAssemblyInfo([In] uint dwFlags,
                              [In, MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName,
                              ref ASSEMBLY_INFO pAsmInfo);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CreateAssemblyCacheItem([In] uint dwFlags,
                                    [In] IntPtr pvReserved,
                                    out IAssemblyCacheItem ppAsmItem,
                                    [In, MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int CreateAssemblyScavenger([MarshalAs(UnmanagedType.IUnknown)] out object ppAsmScavenger);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int InstallAssembly([In] uint dwFlags,
                                         [In, MarshalAs(UnmanagedType.LPWStr)] string pszManifestFilePath,
                                         [In, MarshalAs(UnmanagedType.LPArray)] FUSION_INSTALL_REFERENCE[] pRefData);
    }

    [ComImport]
    [Guid("9E3AAEB4-D1CD-11D2-BAB9-00C04F8ECEAE")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAssemblyCacheItem
    {
        void CreateStream([In] uint dwFlags,
                          [In, MarshalAs(UnmanagedType.LPWStr)] string pszStreamName,
                          [In] uint dwFormat,
                          [In] uint dwFormatFlags,
                          out System.Runtime.InteropServices.ComTypes.IStream ppIStream,
                          [In, Out] ref long puliMaxSize);

        void Commit([In] uint dwFlags,
                    out long pulDisposition);

        void AbortItem();
    }

    [ComImport]
    [Guid("21b8916c-f28e-11d2-a473-00c04f8ef448")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IAssemblyEnum
    {
        [MethodImpl(MethodImplOptions.PreserveSig)]
        int GetNextAssembly([In] IntPtr pvReserved,
                                         out IAssemblyName ppName,
                                         [In] uint dwFlags);

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Reset();

        [MethodImpl(MethodImplOptions.PreserveSig)]
        int Clone(out IAssemblyEnum ppEnum);
    }
}
