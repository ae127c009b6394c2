/*
 * Collects Win32 and native constants, two bit-packing helpers, a few values computed from
 * structure layouts, a window-procedure delegate type and a helper that throws the thread's last
 * Win32 error. Everything sits on one static class, so callers such as the MSI wrapper use
 * Win32.ERROR_SUCCESS and Win32.ThrowLastWin32Exception directly. The readonly fields call
 * Marshal.OffsetOf and Marshal.SizeOf, so they are evaluated when the class is first touched and
 * follow the marshalled layouts of KNOWN_ACE and SECURITY_DESCRIPTOR.
 */
namespace Win32API
{
    #region Using Directives

    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;

    using Win32API.Headers;
    using Win32API.Headers.Winternl.Enumerations;
    
    #endregion


    /// <summary>
    /// Members declared const are compiled into callers' code, while the BIF, SHGFI and TH32CS
    /// values further down are ordinary static fields read at run time.
    /// </summary>
    public static class Win32
    {
        #region Numeric Type Values

        public const int AclRevision = 2;
        public const int AclRevisionDs = 4;

        /// <summary>
        /// Each server DLL index pairs with the first API number that server uses, and
        /// CsrMakeApiNumber can combine the two into one value.
        /// </summary>
        public const int CsrSrvServerDllIndex = 0;
        public const int CsrSrvFirstApiNumber = 0;

        public const int BaseSrvServerDllIndex = 1;
        public const int BaseSrvFirstApiNumber = 0;

        public const int ConSrvServerDllIndex = 2;
        public const int ConSrvFirstApiNumber = 512;

        public const int UserSrvServerDllIndex = 3;
        public const int UserSrvFirstApiNumber = 1024;

        public const int ExceptionMaximumParameters = 15;

        public const uint FileWriteToEndOfFile = 0xffffffff; //  writes file to end of file
        public const uint FileUseFilePointerPosition = 0xfffffffe; //  writes file at actual file pointer

        public const int FlsMaximumAvailable = 128;
        public const int GdiHandleBufferSize = 34;
        public const int MaximumSupportedExtension = 512;
        public const int MaximumWaitObjects = 64;
        public const int MaxKeyNameLength = 512;
        /// <summary>
        /// 32767 equals short.MaxValue.
        /// </summary>
        public const int MaxKeyValueNameLength = 32767;
        public const int MaxStackDepth = 32;
        public const int MaxWow64SharedEntries = 16;

        /// <summary>
        /// These are values of the Magic field in a PE optional header: 0x10b marks a 32-bit image
        /// and 0x20b a 64-bit image.
        /// </summary>
        public const short Pe32Magic = 0x10b;
        public const short Pe32PlusMagic = 0x20b;
        public const short RomMagic = 0x107;

        public const int PortMessageMaxDataLength = 304; // (MS Internals)
        public const int PortMessageMaxLength = 328; // (MS Internals)

        public const int ProcessHandleTracingMaxStacks = 16;
        public const int ProcessorFeatureMax = 64;

        public const int SecurityDescriptorRevision = 1;

        public const int SidMaxSubAuthorities = 15;
        public const int SidRecommendedSubAuthorities = 1;
        public const int SidRevision = 1;

        public const int SizeOf80387Registers = 80;
        /// <summary>
        /// One millisecond is 10,000 intervals of 100 ns, so multiplying 5 ms by this value gives
        /// 50,000.
        /// </summary>
        public const int TimeMsTo100Ns = 10000;

        public const int MAX_ADAPTER_NAME_LENGTH = 256;
        public const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128;
        public const int MAX_ADAPTER_ADDRESS_LENGTH = 8;
        public const int MAX_ADAPTER_NAME = 128;
        public const int MAX_HOSTNAME_LEN = 128;
        public const int MAX_DOMAIN_NAME_LEN = 128;

        /// <summary>
        /// ERROR_SUCCESS is zero, and the MSI wrapper also compares a returned record handle
        /// against it.
        /// </summary>
        public const int ERROR_SUCCESS = 0;
        public const int ERROR_BUFFER_OVERFLOW = 111;
        public const int ERROR_INSUFFICIENT_BUFFER = 122;
        public const int MAX_SCOPE_ID_LEN = 256;
        public const int GMEM_FIXED = 0;
        public const int LB_SETTABSTOPS = 402;
        public const int IP_SUCCESS = 0;
        /// <summary>
        /// The DBT_ values below arrive as the wParam of a WM_DEVICECHANGE message.
        /// </summary>
        public const int WM_DEVICECHANGE = 0x219;
        public const int DBT_CONFIGCHANGECANCELED = 0x0019;
        public const int DBT_CONFIGCHANGED = 0x0018;
        public const int DBT_CUSTOMEVENT = 0x8006;
        public const int DBT_DEVICEARRIVAL = 0x8000;
        public const int DBT_DEVICEQUERYREMOVE = 0x8001;
        public const int DBT_DEVICEQUERYREMOVEFAILED = 0x8002;
        public const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
        public const int DBT_DEVICEREMOVEPENDING = 0x8003;
        public const int DBT_DEVICETYPESPECIFIC = 0x8005;
        public const int DBT_DEVNODES_CHANGED = 0x0007;
        public const int DBT_QUERYCHANGECONFIG = 0x0017;
        public const int DBT_USERDEFINED = 0xFFFF;

        public const string BeepDeviceName = @"\Device\Beep";
        public const string EnlistmentPath = @"\Enlistment";
        public const string MailslotPath = @"\Device\Mailslot";
        public const string MountMgrDeviceName = @"\Device\MountPointManager";
        public const string NamedPipePath = @"\Device\NamedPipe";
        public const string ResourceManagerPath = @"\ResourceManager";
        public const string TransactionPath = @"\Transaction";
        public const string TransactionManagerPath = @"\TransactionManager";

        /// <summary>
        /// The EWX_ flags are bits to OR together. EWX_LOGOFF is zero, so it is the result when no
        /// other flag is set, and EWX_SHUTDOWN | EWX_FORCE gives 5.
        /// </summary>
        public const long EWX_LOGOFF = 0;
        public const long EWX_SHUTDOWN = 0x00000001;
        public const long EWX_REBOOT = 0x00000002;
        public const long EWX_FORCE = 0x00000004;
        public const long EWX_POWEROFF = 0x00000008;
        public const long EWX_FORCEIFHUNG = 0x00000010;

        public const long HWND_BROADCAST = 0xFFFF;

        public const int HC_ACTION = 0;
        /// <summary>
        /// These bits are tested in the flags of a low-level keyboard hook event, and HC_ACTION is
        /// the hook code for which that event carries data.
        /// </summary>
        public const int LLKHF_EXTENDED = 0x01;
        public const int LLKHF_INJECTED = 0x10;
        public const int LLKHF_ALTDOWN = 0x20;
        public const int LLKHF_UP = 0x80;

        public const long KEYEVENTF_KEYDOWN = 0x0000;
        public const long KEYEVENTF_KEYUP = 0x0002;

        public const int SM_CXSCREEN = 0;
        public const int SM_CYSCREEN = 1;


        public static uint BIF_RETURNONLYFSDIRS = 0x0001;
        public static uint BIF_DONTGOBELOWDOMAIN = 0x0002;
        public static uint BIF_STATUSTEXT = 0x0004;
        public static uint BIF_RETURNFSANCESTORS = 0x0008;
        public static uint BIF_EDITBOX = 0x0010;
        public static uint BIF_VALIDATE = 0x0020;
        public static uint BIF_NEWDIALOGSTYLE = 0x0040;
        /// <summary>
        /// Adding works like OR here because the two bits don't overlap: 0x40 + 0x10 = 0x50.
        /// </summary>
        public static uint BIF_USENEWUI = BIF_NEWDIALOGSTYLE + BIF_EDITBOX;
        public static uint BIF_BROWSEINCLUDEURLS = 0x0080;
        public static uint BIF_BROWSEFORCOMPUTER = 0x1000;
        public static uint BIF_BROWSEFORPRINTER = 0x2000;
        public static uint BIF_BROWSEINCLUDEFILES = 0x4000;
        public static uint BIF_SHAREABLE = 0x8000;

        public static uint SHGFI_ICON = 0x000000100;     // get icon
        public static uint SHGFI_DISPLAYNAME = 0x000000200;     // get display name
        public static uint SHGFI_TYPENAME = 0x000000400;     // get type name
        public static uint SHGFI_ATTRIBUTES = 0x000000800;     // get attributes
        public static uint SHGFI_ICONLOCATION = 0x000001000;     // get icon location
        public static uint SHGFI_EXETYPE = 0x000002000;     // return exe type
        public static uint SHGFI_SYSICONINDEX = 0x000004000;     // get system icon index
        public static uint SHGFI_LINKOVERLAY = 0x000008000;     // put a link overlay on icon
        public static uint SHGFI_SELECTED = 0x000010000;     // show icon in selected state
        public static uint SHGFI_ATTR_SPECIFIED = 0x000020000;     // get only specified attributes
        /// <summary>
        /// SHGFI_LARGEICON is zero, so large icons are what you get when none of the size flags are
        /// set.
        /// </summary>
        public static uint SHGFI_LARGEICON = 0x000000000;     // get large icon
        public static uint SHGFI_SMALLICON = 0x000000001;     // get small icon
        public static uint SHGFI_OPENICON = 0x000000002;     // get open icon
        public static uint SHGFI_SHELLICONSIZE = 0x000000004;     // get shell size icon
        public static uint SHGFI_PIDL = 0x000000008;     // pszPath is a pidl
        public static uint SHGFI_USEFILEATTRIBUTES = 0x000000010;     // use passed dwFileAttribute
        public static uint SHGFI_ADDOVERLAYS = 0x000000020;     // apply the appropriate overlays
        public static uint SHGFI_OVERLAYINDEX = 0x000000040;     // Get the index of the overlay         



        /// <summary>
        /// 0x80000000 is above int.MaxValue, so the unchecked cast keeps the bit pattern and yields
        /// int.MinValue.
        /// </summary>
        public static int TH32CS_INHERIT = unchecked((int)0x80000000);
        /// <summary>
        /// 0x0F is the OR of the four snapshot flags below: 1 | 2 | 4 | 8.
        /// </summary>
        public static int TH32CS_SNAPALL = 0x0F;
        public static int TH32CS_SNAPHEAPLIST = 0x00000001;
        public static int TH32CS_SNAPPROCESS = 0x00000002;
        public static int TH32CS_SNAPTHREAD = 0x00000004;
        public static int TH32CS_SNAPMODULE = 0x00000008;

        /// <summary>
        /// Puts the server DLL index in the upper 16 bits and the API index in the lower bits. For
        /// example, dllIndex 2 and apiIndex 512 + 5 = 517 give (2 &lt;&lt; 16) | 517 = 131589. The
        /// API index is not masked, so a value of 65536 or more would spill into the DLL index
        /// bits.
        /// </summary>
        public static int CsrMakeApiNumber(int dllIndex, int apiIndex)
        {
            return (dllIndex << 16) | apiIndex;
        }

        /// <summary>
        /// Packs an I/O control code with the device type from bit 16, access in bits 14–15,
        /// function from bit 2 and method in bits 0–1. A type whose value is 0x22, with function 1,
        /// access 0 and method 0, gives 0x220000 | 0x4 = 0x220004. No field is masked, so function
        /// must fit in 12 bits, and access and method in 2 bits each, or they overlap their
        /// neighbours.
        /// </summary>
        public static int CtlCode(DeviceType type, int function, DeviceControlMethod method, DeviceControlAccess access)
        {
            return ((int)type << 16) | ((int)access << 14) | (function << 2) | (int)method;
        }

        #endregion


        #region Custom Structure Field Values
        /// <summary>
        /// Evaluated once at type initialization. If KNOWN_ACE had no SidStart field,
        /// Marshal.OffsetOf would throw, and the first use of Win32 would fail with a
        /// TypeInitializationException.
        /// </summary>
        public static readonly IntPtr KnownAceSidStartOffset = Marshal.OffsetOf(typeof(KNOWN_ACE), "SidStart");
        /// <summary>
        /// This is the marshalled size of SECURITY_DESCRIPTOR, so it changes with that struct's
        /// layout and packing.
        /// </summary>
        public static readonly Int32 SecurityDescriptorMinLength = Marshal.SizeOf(typeof(SECURITY_DESCRIPTOR));
        public static readonly Int32 SecurityMaxSidSize = Marshal.SizeOf(typeof(SECURITY_DESCRIPTOR)) - 4 + 60;
        public static readonly IntPtr UserSharedData = new IntPtr(0x7FFE0000);
        #endregion


        #region Miscellaneous Structure Values


        /// <summary>
        /// UnmanagedFunctionPointer with the Winapi convention lets an instance be marshalled as a
        /// native window procedure. The managed delegate must stay referenced for as long as native
        /// code may call it, or the garbage collector can collect it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Winapi, CharSet = CharSet.Auto, SetLastError = true)]
        public delegate IntPtr WndProc(IntPtr hWnd, uint msg,
            IntPtr wParam, IntPtr lParam);


        #endregion

        /// <summary>
        /// The parameterless Win32Exception reads Marshal.GetLastWin32Error. The code it reports is
        /// meaningful only when this runs right after an import declared with SetLastError = true
        /// and before any other such call.
        /// </summary>
        public static void ThrowLastWin32Exception()
        {
            throw new Win32Exception();
        }
    }
}
