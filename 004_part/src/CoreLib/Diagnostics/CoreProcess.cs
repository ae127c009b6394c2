using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using SharedLib.Commands;
using SharedLib.Dispatcher;

namespace CoreLib.Diagnostics
{
    public delegate void ProcessEventDelegate(object sender, ICoreProcess process);

    public interface ICoreProcessModule
    {
        string FileName { get; }
        string ModuleName { get; }
        string CompanyName { get; }
        string Description { get; }
        string FileVersion { get; }
        long EntryPointAddress { get; }
        int ModuleMemorySize { get; }
        long BaseAddress { get; }
        byte[] IconData { get; }
        bool Obtained { get; }
    }

    public interface ICoreProcess
    {
        int Id { get; }
        int ParentId { get; }
        string Name { get; }
        int SessionId { get; }
        DateTime StartTime { get; }
        DateTime ExitTime { get; }
        bool HasExited { get; }
        int ExitCode { get; }
        string CommandLine { get; }
        string CurrentDirectory { get; }
        ICoreProcessModule MainModule { get; }
        bool IsAccessible { get; }
        void Kill();
        void Kill(bool force);
    }

    public interface IRemoteCoreProcess : ICoreProcess
    {
        IMessageDispatcher Dispatcher { get; }
    }

    /// <summary>
    /// Snapshot of a process. Parent id, command line and current directory come from /proc where the system has it,
    /// else from WMI's Win32_Process.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CoreProcess : ICoreProcess
    {
        protected ICoreProcessModule mainModule;
        private int id;
        private int parentId;
        private string name;
        private int sessionId;
        private DateTime startTime;
        private DateTime exitTime;
        private bool hasExited;
        private int exitCode;
        private string commandLine;
        private string currentDirectory;

        public CoreProcess(Process process, bool getParent = false, int parentId = -1)
        {
            if (process == null)
                throw new ArgumentNullException("process");

            this.id = process.Id;
            this.name = process.ProcessName;
            this.hasExited = TryRead(processId => process.HasExited, this.id, false);
            try
            {
                this.sessionId = process.SessionId;
                this.startTime = process.StartTime;
                if (this.hasExited)
                {
                    this.exitCode = process.ExitCode;
                    this.exitTime = process.ExitTime;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"CoreProcess:Failed to read process times {ex.Message}");
            }
            this.parentId = getParent ? TryRead(ReadParentId, this.id, parentId) : parentId;
            this.ReadEnvironment();
        }

        public CoreProcess(bool hasExited, int exitCode, int parentId, int processId, string name, int sessionId, DateTime startTime, DateTime exitTime)
        {
            this.hasExited = hasExited;
            this.exitCode = exitCode;
            this.parentId = parentId;
            this.id = processId;
            this.name = name;
            this.sessionId = sessionId;
            this.startTime = startTime;
            this.exitTime = exitTime;
            this.ReadEnvironment();
        }

        [DataMember]
        public int Id { get { return id; } private set { id = value; } }

        [DataMember]
        public int ParentId { get { return parentId; } private set { parentId = value; } }

        [DataMember]
        public string Name { get { return name; } private set { name = value; } }

        [DataMember]
        public int SessionId { get { return sessionId; } private set { sessionId = value; } }

        [DataMember]
        public DateTime StartTime { get { return startTime; } private set { startTime = value; } }

        [DataMember]
        public DateTime ExitTime { get { return exitTime; } private set { exitTime = value; } }

        [DataMember]
        public bool HasExited { get { return hasExited; } private set { hasExited = value; } }

        [DataMember]
        public int ExitCode { get { return exitCode; } private set { exitCode = value; } }

        [DataMember]
        public string CommandLine { get { return commandLine; } private set { commandLine = value; } }

        [DataMember]
        public string CurrentDirectory { get { return currentDirectory; } private set { currentDirectory = value; } }

        public virtual ICoreProcessModule MainModule
        {
            get
            {
                if (mainModule == null)
                    mainModule = new CoreProcessModule(Id);
                return mainModule;
            }
        }

        public virtual bool IsAccessible
        {
            get
            {
                try
                {
                    using (Process process = Process.GetProcessById(Id))
                        return CoreProcessModule.CheckModuleAccess(process);
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }
        }

        public virtual void Kill()
        {
            using (Process process = Process.GetProcessById(Id))
                process.Kill();
        }

        /// <summary>
        /// Kills the process; unless forced, a process with a main window is asked to close it instead.
        /// </summary>
        public virtual void Kill(bool force)
        {
            using (Process process = Process.GetProcessById(Id))
            {
                if (force || !process.CloseMainWindow())
                    process.Kill();
            }
        }

        public override string ToString()
        {
            return $"{Name} ({Id})";
        }

        #region Static

        public static ManagementObject GetWmiInfo(int processId)
        {
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Process WHERE ProcessId = " + processId))
            using (var processes = searcher.Get())
                return processes.Cast<ManagementObject>().FirstOrDefault();
        }

        /// <summary>
        /// Reads the main module of a process on the dispatcher's side.
        /// </summary>
        public static ICoreProcessModule GetModuleInfo(int processId, IMessageDispatcher dispatcher)
        {
            dispatcher.ThrowIfInvalidDispatcher();
            ISyncOperation op = dispatcher.CreateSyncOperation(CommandType.System, ProcessOperations.GetModuleInfo, processId);
            op.StartEx();
            op.WaitCompleteEx();
            return op.Data.Length > 0 ? op.Data[0] as ICoreProcessModule : null;
        }

        /// <summary>
        /// Kills a process on the dispatcher's side.
        /// </summary>
        public static void Kill(int processId, IMessageDispatcher dispatcher)
        {
            dispatcher.ThrowIfInvalidDispatcher();
            ISyncOperation op = dispatcher.CreateSyncOperation(CommandType.System, ProcessOperations.Kill, processId);
            op.StartEx();
            op.WaitCompleteEx();
        }

        private static bool HasProcFs
        {
            get { return Directory.Exists("/proc/self"); }
        }

        private void ReadEnvironment()
        {
            if (hasExited)
                return;
            commandLine = TryRead(ReadCommandLine, id, null);
            currentDirectory = TryRead(ReadCurrentDirectory, id, null);
        }

        private static T TryRead<T>(Func<int, T> read, int processId, T fallback)
        {
            try
            {
                return read(processId);
            }
            catch (Exception ex)
            {
                Trace.WriteLine($"CoreProcess:Failed to read process {processId} {ex.Message}");
                return fallback;
            }
        }

        private static int ReadParentId(int processId)
        {
            if (HasProcFs)
            {
                // pid (comm) state ppid ...; comm may hold spaces and parentheses.
                string stat = File.ReadAllText($"/proc/{processId}/stat");
                return int.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[1]);
            }

            using (ManagementObject process = GetWmiInfo(processId))
                return process == null ? -1 : Convert.ToInt32(process["ParentProcessId"]);
        }

        private static string ReadCommandLine(int processId)
        {
            if (HasProcFs)
            {
                // As Windows reports it: the program's full path in quotes, then the arguments.
                string line = File.ReadAllText($"/proc/{processId}/cmdline").TrimEnd('\0');
                if (line.Length == 0)
                    return string.Empty;
                return "\"" + ReadLink($"/proc/{processId}/exe") + "\"" + string.Concat(line.Split('\0').Skip(1).Select(arg => " " + (arg.Length == 0 || arg.Contains(" ") ? "\"" + arg + "\"" : arg)));
            }

            using (ManagementObject process = GetWmiInfo(processId))
                return process == null ? null : (string)process["CommandLine"];
        }

        /// <summary>
        /// Windows keeps another process's directory only in that process's memory: it is known for this process alone there.
        /// </summary>
        private static string ReadCurrentDirectory(int processId)
        {
            if (HasProcFs)
                return ReadLink($"/proc/{processId}/cwd");

            return processId == Process.GetCurrentProcess().Id ? Environment.CurrentDirectory : null;
        }

        private static string ReadLink(string path)
        {
            byte[] buffer = new byte[4096];
            long length = readlink(path, buffer, (IntPtr)buffer.Length).ToInt64();
            if (length < 0)
                throw new IOException("Cannot read " + path, Marshal.GetLastWin32Error());
            return Encoding.UTF8.GetString(buffer, 0, (int)length);
        }

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr readlink(string path, byte[] buffer, IntPtr size);

        #endregion
    }
}
