using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Media;
using Win32API.Headers.ShellApi.Structures;
using Win32API.Modules;

namespace CoreLib.Diagnostics
{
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

        private void ParseInfo(ProcessModule module)
        {
            this.fileName = module.FileName;
            this.moduleName = module.ModuleName;
            this.baseAddress = module.BaseAddress.ToInt64();
            this.entryPointAddress = module.EntryPointAddress.ToInt64();
            this.moduleMemorySize = module.ModuleMemorySize;
            this.description = module.FileVersionInfo.FileDescription;
            this.companyName = module.FileVersionInfo.CompanyName;
            this.fileVersion = module.FileVersionInfo.FileVersion;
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
