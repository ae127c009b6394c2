using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Management;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Win32API;
using Win32API.Headers.ShellApi.Structures;
using Win32API.Modules;


namespace CoreLib.Diagnostics
{
    [Serializable]
    [DataContract]
    public class RemoteCoreProcess : CoreProcess, IRemoteCoreProcess
    {
        [NonSerialized]
        private SharedLib.Dispatcher.IMessageDispatcher dispatcher;

        public RemoteCoreProcess(Process process)
            : this(process, false)
        {

        }

        internal RemoteCoreProcess(Process process, bool getParent = false, int parentId = -1)
            : base(process, getParent, parentId)
        {

        }

        public SharedLib.Dispatcher.IMessageDispatcher Dispatcher
        {
            get { return dispatcher; }
            set {  dispatcher = value; }
        }

        /// <summary>
        /// Gets the main module of a process.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public override ICoreProcessModule MainModule
        {
            get
            {
                if (mainModule == null && Dispatcher != null && Dispatcher.IsValid)
                {
                    mainModule = CoreProcess.GetModuleInfo(Id, Dispatcher);
                }

                return mainModule;
            }
        }

        public override bool IsAccessible
        {
            get { return false; }
        }

        public override void Kill()
        {
            CoreProcess.Kill(Id, Dispatcher);
        }

        public override void Kill(bool force)
        {
            CoreProcess.Kill(Id, Dispatcher);
        }
    }

    [Serializable]
    [DataContract]
    public class CoreProcessModule : ICoreProcessModule
    {
        protected string fileName;
        protected string moduleName;
        protected string companyName;
        protected string description;
        protected string fileVersion;
        int moduleMemorySize;
        Int64 entryPointAddress;
        Int64 baseAddress;
        byte[] icon;
        bool obtained = true;

        internal CoreProcessModule()
        {
            this.Obtained = false;
        }

        public CoreProcessModule(Process process)
        {
            if (process == null)
                throw new ArgumentNullException("process");

            try
            {
                if (CheckModuleAccess(process))
                {
                    this.ParseInfo(process.MainModule);
                }
                else
                {
                    ParseProcessInfoByWmi(process.Id);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"CoreProcessModule:Failed to parse module {ex}");
            }
        }

        public CoreProcessModule(int processId)
            : this(Process.GetProcessById(processId))
        {

        }

        [DataMember]
        public string FileName
        {
            get { return fileName; }
        }

        [DataMember]
        public string ModuleName
        {
            get { return moduleName; }
        }

        [DataMember]
        public string CompanyName
        {
            get { return companyName; }
        }

        [DataMember]
        public string Description
        {
            get { return description; }
        }

        [DataMember]
        public string FileVersion
        {
            get { return fileVersion; }
        }

        [DataMember]
        public long EntryPointAddress
        {
            get { return entryPointAddress; }
        }

        [DataMember]
        public int ModuleMemorySize
        {
            get { return moduleMemorySize; }
        }

        [DataMember]
        public long BaseAddress
        {
            get { return baseAddress; }
        }

        [DataMember]
        public byte[] IconData
        {
            get { return icon; }
        }

        public bool Obtained
        {
            get { return obtained; }
            protected set { obtained = value; }
        }

        private void ParseInfo(ProcessModule process)
        {
            this.fileName = process.FileName;
            this.moduleName = process.ModuleName;
            this.baseAddress = process.BaseAddress.ToInt64();
            this.entryPointAddress = process.EntryPointAddress.ToInt64();
            this.moduleMemorySize = process.ModuleMemorySize;
            this.description = process.FileVersionInfo.FileDescription;
            this.companyName = process.FileVersionInfo.CompanyName;
            this.fileVersion = process.FileVersionInfo.FileVersion;
            this.ParseFileIcon(this.fileName);
        }

        private void ParseProcessInfoByWmi(int processId)
        {
            using (ManagementObject moProcess = CoreProcess.GetWmiInfo(processId))
            {
                if (moProcess != null)
                {
                    this.fileName = (string)moProcess["ExecutablePath"];

                    if (File.Exists(this.fileName))
                    {
                        FileVersionInfo fileInfo = FileVersionInfo.GetVersionInfo(this.fileName);

                        this.moduleName = (string)moProcess["Name"];                        
                        this.description = fileInfo.FileDescription;
                        this.companyName = fileInfo.CompanyName;
                        this.fileVersion = fileInfo.FileVersion;
                        this.ParseFileIcon(this.fileName);
                    }
                }
            }
        }

        private void ParseFileIcon(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName))
                return;

            SHFILEINFO fileInfo = new SHFILEINFO();
            Shell32.SHGetFileInfo(fileName, 0x80, ref fileInfo, (uint)Marshal.SizeOf(fileInfo), Win32API.Win32.SHGFI_ICON | Win32API.Win32.SHGFI_LARGEICON | Win32API.Win32.SHGFI_USEFILEATTRIBUTES);
            if (fileInfo.hIcon != IntPtr.Zero)
            {
                ImageSource image = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(fileInfo.hIcon,
                    Int32Rect.Empty,
                    null);

                User32.DestroyIcon(fileInfo.hIcon);
                this.icon = CoreLib.Imaging.Imaging.GetEncodedImageData(image, ".png");
            }
        }

        public static bool CheckModuleAccess(Process process)
        {
            if (process == null)
                throw new ArgumentNullException("process");

            try
            {
                return (process.MainModule != null);
            }
            catch
            {
                return false;
            }

        }
    }
}

namespace CoreLib.Diagnostics
{
    public class ProcessTrace : SharedLib.PropertyChangedNotificator, IDisposable
    {
        bool isEnabled;
        WqlEventQuery createQuery;
        WqlEventQuery exitQuery;
        ManagementEventWatcher createWatcher;
        ManagementEventWatcher exitWatcher;

        public event ProcessEventDelegate ProcessCreated;
        public event ProcessEventDelegate ProcessExited;
        public event ExceptionEventDelegate ErrorEvent;

        public ProcessTrace()
            : this(false)
        {
        }

        public ProcessTrace(bool autoEnable)
        {
            this.IsEnabled = autoEnable;
        }

        protected WqlEventQuery CreateQuery
        {
            get
            {
                if (createQuery == null)
                {
                    createQuery = new WqlEventQuery("SELECT * FROM Win32_ProcessStartTrace");
                }

                return createQuery;
            }
        }

        protected WqlEventQuery ExitQuery
        {
            get
            {
                if (exitQuery == null)
                {
                    exitQuery = new WqlEventQuery("SELECT * FROM Win32_ProcessStopTrace");
                }

                return exitQuery;
            }
        }

        protected ManagementEventWatcher CreateWatcher
        {
            get
            {
                if (createWatcher == null)
                {
                    createWatcher = new ManagementEventWatcher(CreateQuery);
                }

                return createWatcher;
            }
        }

        protected ManagementEventWatcher ExitWatcher
        {
            get
            {
                if (exitWatcher == null)
                {
                    exitWatcher = new ManagementEventWatcher(ExitQuery);
                }

                return exitWatcher;
            }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                bool koldKsaugotame = this.isEnabled;
                this.isEnabled = value;

                if (value && !koldKsaugotame)
                {
                    this.CreateWatcher.EventArrived += StartEvent;
                    this.ExitWatcher.EventArrived += StopEvent;
                    this.CreateWatcher.Start();
                    this.ExitWatcher.Start();
                }
                else if (!value && koldKsaugotame)
                {
                    this.CreateWatcher.EventArrived -= StartEvent;
                    this.ExitWatcher.EventArrived -= StopEvent;
                    this.CreateWatcher.Stop();
                    this.ExitWatcher.Stop();
                }

                this.RaisePropertyChanged("IsEnabled");
            }
        }

        private void RaiseProcessStart(ICoreProcess process)
        {
            if (ProcessCreated != null && process != null)
            {
                foreach (ProcessEventDelegate @delegate in ProcessCreated.GetInvocationList())
                {
                    @delegate.BeginInvoke(this, process, (result) =>
                        {
                            try
                            {
                                ((ProcessEventDelegate)result.AsyncState).EndInvoke(result);
                            }
                            catch (Exception)
                            {
                            }
                        }, @delegate);
                }
            }
        }

        private void RaiseProcessExit(ICoreProcess process)
        {
            if (ProcessExited != null && process != null)
            {
                foreach (ProcessEventDelegate @delegate in ProcessExited.GetInvocationList())
                {
                    @delegate.BeginInvoke(this, process, (result) =>
                    {
                        try
                        {
                            ((ProcessEventDelegate)result.AsyncState).EndInvoke(result);
                        }
                        catch (Exception)
                        {
                        }
                    }, @delegate);
                }
            }
        }

        private void RaiseErrorEvent(Exception exception)
        {
            if (ErrorEvent != null && exception != null)
            {
                foreach (ExceptionEventDelegate @delegate in ErrorEvent.GetInvocationList())
                {
                    @delegate.BeginInvoke(this, new ExceptionEventArgs(exception), (result) =>
                    {
                        try
                        {
                            ((ExceptionEventDelegate)result.AsyncState).EndInvoke(result);
                        }
                        catch (Exception)
                        {
                        }

                    }, @delegate);
                }
            }
        }

        private void StartEvent(object sender, EventArrivedEventArgs e)
        {
            try
            {
                int ppid = 0;
                int pid = 0;
                int session = 0;
                DateTime createTime = DateTime.Now;

                string name = string.Empty;

                try
                {
                    name = e.NewEvent.GetPropertyValue("ProcessName").ToString();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StartEvent:GetPropertyValue {ex}");
                }

                try
                {
                    pid = Convert.ToInt32(e.NewEvent.GetPropertyValue("ProcessID"));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StartEvent:GetPropertyValue {ex}");
                }

                try
                {
                    ppid = Convert.ToInt32(e.NewEvent.GetPropertyValue("ParentProcessID"));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StartEvent:GetPropertyValue {ex}");
                }

                try
                {
                    session = Convert.ToInt32(e.NewEvent.GetPropertyValue("SessionID"));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StartEvent:GetPropertyValue {ex}");
                }

                try
                {
                    createTime = DateTime.FromFileTime(Convert.ToInt64(e.NewEvent.GetPropertyValue("TIME_CREATED")));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StartEvent:GetPropertyValue {ex}");
                }

                CoreProcess process = new CoreProcess(false, 0, ppid, pid, name, session, createTime, DateTime.MinValue);
                this.OnProcessStart(process);
            }
            catch (Exception ex)
            {
                this.RaiseErrorEvent(ex);
            }

        }

        private void StopEvent(object sender, EventArrivedEventArgs e)
        {
            try
            {
                int ppid = 0;
                int pid = 0;
                int session = 0;
                int code = 0;
                string name = string.Empty;
                DateTime exitTime = DateTime.Now;

                try
                {
                    name = e.NewEvent.GetPropertyValue("ProcessName").ToString();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StopEvent:GetPropertyValue {ex}");
                }

                try
                {
                    pid = Convert.ToInt32(e.NewEvent.GetPropertyValue("ProcessID"));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StopEvent:GetPropertyValue {ex}");
                }

                try
                {
                    ppid = Convert.ToInt32(e.NewEvent.GetPropertyValue("ParentProcessID"));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StopEvent:GetPropertyValue {ex}");
                }

                try
                {
                    session = Convert.ToInt32(e.NewEvent.GetPropertyValue("SessionID"));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StopEvent:GetPropertyValue {ex}");
                }

                try
                {
                    exitTime = DateTime.FromFileTime(Convert.ToInt64(e.NewEvent.GetPropertyValue("TIME_CREATED")));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StopEvent:GetPropertyValue {ex}");
                }

                try
                {
                    code = unchecked((int)Convert.ToUInt32(e.NewEvent.GetPropertyValue("ExitStatus")));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StopEvent:GetPropertyValue {ex}");
                }

                CoreProcess process = new CoreProcess(true, code, ppid, pid, name, session, DateTime.MinValue, exitTime);
                this.OnProcessExit(process);
            }
            catch (Exception ex)
            {
                this.RaiseErrorEvent(ex);
            }
        }

        protected virtual void OnProcessStart(ICoreProcess process)
        {
            this.RaiseProcessStart(process);
        }

        protected virtual void OnProcessExit(ICoreProcess process)
        {
            this.RaiseProcessExit(process);
        }

        #region IDisposable Members

        public void Dispose()
        {
            try
            {
                this.CreateWatcher.Stop();
                this.ExitWatcher.Stop();
                this.CreateWatcher.Dispose();
                this.ExitWatcher.Dispose();
            }
            catch
            {
            }
        }

        #endregion

    }
}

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
