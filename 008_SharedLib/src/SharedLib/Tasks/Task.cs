using System;
using System.Diagnostics;
using System.Threading;
using System.IO;
using System.Text;
using System.Windows;
using Microsoft.Win32;

using CoreLib;
using CoreLib.Tools;
using CoreLib.Logging;
using CoreLib.Registry;
using CoreLib.Tasks;
using CoreLib.Threading;
using Client;
using SharedLib.Commands;
using SharedLib.Management;
using SharedLib.Database;
using SharedLib.Concurrency;
using SharedLib.ViewModels;
using SharedLib.Dispatcher;

using CyClone.Core;
using Win32API.Internals;

namespace SharedLib.Tasks
{
    [Serializable]
    public class Task : TaskBase, IComparable<Task>
    {
        [NonSerialized]
        internal Process internalProcess;

        [NonSerialized]
        private object executionLock;

        [NonSerialized]
        private INotifyWindowViewModel notificationModel;

        [NonSerialized]
        private string randomFile = string.Empty;

        public Task() { }

        public Process InternalProcess
        {
            get
            {
                if (internalProcess == null)
                    internalProcess = new Process();
                return internalProcess;
            }
            protected set { internalProcess = value; }
        }

        public INotifyWindowViewModel NotificationModel
        {
            get { return notificationModel; }
            protected set { notificationModel = value; }
        }

        public override void Execute(IAbortHandle abortHandle)
        {
            try
            {
                if (executionLock == null)
                    Interlocked.CompareExchange(ref executionLock, new object(), null);
                lock (executionLock)
                {
                    if (TaskType == TaskType.Notification)
                    {
                        IsActive = true;
                        WindowShowParams param = GetNotificationParams();
                        NotificationModel = ClientInstance.Instance.CreateNotificationModel(this.Data, param);                        
                        NotificationModel.ShowDialogAsync(ClientInstance.Instance.MainWindowHandle);
                        if (StartInfo.WaitForTermination)
                        {
                            while (true)
                            {
                                if ((NotificationModel.WasClosed) || (abortHandle!=null && abortHandle.IsAborted))
                                {
                                    if(abortHandle==null || !abortHandle.IsAborted)
                                        break; 
                                    NotificationModel.HideAsync();
                                    break;                                    
                                }
                                Thread.Sleep(500);
                            }
                            OnCompletion();
                        }
                        else
                        {
                            NotificationModel.Closed += OnInternalCompleted;
                        }

                        return;
                    }
                    else if (TaskType == TaskType.Junction)
                    {
                        if (string.IsNullOrWhiteSpace(Data))
                            throw new ArgumentException("Invalid Junction Directories specified");
                        if (string.IsNullOrWhiteSpace(StartInfo.WorkingDirectory))
                            throw new ArgumentException("Invalid Junction Target Directory specified");
                        string directories = Environment.ExpandEnvironmentVariables(Data);
                        string target = Environment.ExpandEnvironmentVariables(StartInfo.WorkingDirectory);
                        bool deleteDirectory = this.StartInfo.CreateNoWindow;
                        string[] dirsArray = directories.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                        foreach (string subDir in dirsArray)
                        {
                            if (deleteDirectory &&
                                Directory.Exists(subDir) &&
                                !JunctionPoint.Exists(subDir))
                            {
                                cyDirectory.RemoveDirectory(subDir, true, CyClone.Core.RemovalOperation.ForceAndReboot, null);
                            }
                            if (!Directory.Exists(target))
                            {
                                Directory.CreateDirectory(target);
                            }
                            JunctionPoint.Create(subDir, target, true);
                        }
                        return;
                    }                    
                    else if ((this.ScriptType == ScriptTypes.Registry) &&
                            (TaskType == TaskType.Script))
                    {
                        CoreRegistryFile file = new CoreRegistryFile();
                        MemoryStream s = new MemoryStream(Encoding.UTF8.GetBytes(this.Data));
                        file.LoadFromStream(s);
                        file.Import();
                        s.Close();
                        s.Dispose();
                        OnCompletion();
                        return;
                    }

                    InternalProcess.StartInfo.UseShellExecute = true;
                    if(this.StartInfo.CreateNoWindow)
                    {
                        InternalProcess.StartInfo.CreateNoWindow = StartInfo.CreateNoWindow;
                        InternalProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    }
                    if(!StartInfo.WaitForTermination)
                    {
                        InternalProcess.EnableRaisingEvents = true;
                        internalProcess.Exited += OnInternalCompleted;
                    }
                    
                    if (TaskType == TaskType.Application)
                    {
                        InternalProcess.StartInfo.FileName = Environment.ExpandEnvironmentVariables(StartInfo.FileName);
                        InternalProcess.StartInfo.WorkingDirectory = Environment.ExpandEnvironmentVariables(StartInfo.WorkingDirectory);
                        InternalProcess.StartInfo.Arguments = Environment.ExpandEnvironmentVariables(StartInfo.Arguments);
                    }
                    else if (TaskType == TaskType.Script)
                    {
                        if (ScriptType == ScriptTypes.Batch)
                        {
                            randomFile = GenerateBatFile();
                            InternalProcess.StartInfo.FileName = randomFile;
                            InternalProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(randomFile);

                        }
                        else if (ScriptType == ScriptTypes.VBSCript)
                        {
                            randomFile = GenrateScriptFile();
                            InternalProcess.StartInfo.FileName = randomFile;
                            InternalProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(randomFile);
                        }
                        else if (ScriptType == ScriptTypes.AutoIT)
                        {

                            randomFile = GenrateAutoitScriptFile();
                            RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                            RegistryKey autoitKey = hklm.OpenSubKey(@"SOFTWARE\AutoIt v3\Autoit\");
                            if (autoitKey == null)
                                throw new Exception("Autoit Script Interpreter not installed.");
                            string dir = (string)autoitKey.GetValue("InstallDir", null);
                            string executablePath = String.Empty;
                            hklm.Close();
                            autoitKey.Close();
                            if (!string.IsNullOrWhiteSpace(dir))
                            {
                                executablePath = Path.Combine(dir, "AutoIt3.exe");
                            }
                            else
                                throw new Exception(string.Format("Autoit executable path is invalid.", executablePath));
                            if (File.Exists(executablePath))
                            {
                                InternalProcess.StartInfo.FileName = executablePath;
                                InternalProcess.StartInfo.WorkingDirectory = dir;
                                InternalProcess.StartInfo.Arguments = randomFile;
                            }
                            else
                                throw new Exception(string.Format("Autoit executable not found at {0}.", executablePath));
                        }
                    }
                    if(InternalProcess.Start())
                    {
                        IsActive = true;
                    }
                    if (StartInfo.WaitForTermination)
                    {
                        while (true)
                        {
                            if (InternalProcess.HasExited || (abortHandle !=null && abortHandle.IsAborted))
                            {
                                if(abortHandle==null || !abortHandle.IsAborted)
                                    break;
                                try
                                {
                                    InternalProcess.Kill();
                                    break;
                                }catch
                                { break; }                                
                            }
                            Thread.Sleep(500);
                        }
                        OnCompletion();
                    }                    
                }
            }
            catch
            {
                throw;
            }
        }

        // Apart from Execute: naming a WPF type there would keep every task from running where WPF is missing.
        private WindowShowParams GetNotificationParams()
        {
            WindowShowParams param = new WindowShowParams(TaskName);
            param.Icon = System.Windows.MessageBoxImage.Asterisk;
            param.AllowDrag = false;
            param.TopMost = true;
            return param;
        }

        public override void Terminate()
        {
            if (IsActive)
            {
                if (TaskType == TaskType.Notification && NotificationModel != null)
                {
                    if (NotificationModel != null && !NotificationModel.WasClosed)
                    {
                        NotificationModel.Hide();
                    }
                }
                else
                {
                    if (!InternalProcess.HasExited)
                        InternalProcess.Kill();
                }
            }
        }


        private void OnInternalCompleted(object sender, EventArgs e) { OnCompletion(); }

        private void OnCompletion()
        {
            try
            {
                if (InternalProcess != null)
                {
                    InternalProcess.Exited -= OnInternalCompleted;
                    InternalProcess = null;
                }
                if (!String.IsNullOrEmpty(randomFile) &&
                File.Exists(randomFile))
                {
                    File.Delete(randomFile);
                }
            }
            catch (Exception ex)
            {
                Trace.Write(string.Format("Task:Completion method failed {0}", ex.ToString()));
            }
            finally
            {
                IsActive = false;
            }
        }

        public static void Execute(ITask task, IMessageDispatcher dispatcher)
        {
            if (task == null)
                throw new NullReferenceException("Task cannot be null.");
            if (dispatcher != null)
            {
                ISyncOperation op = dispatcher.CreateSyncOperation(CommandType.Task, TaskOperations.Execute, task);
                op.StartEx();
                if (task.StartInfo.WaitForTermination)
                    op.Timeout = 0;
                op.WaitCompleteEx();
            }
            else
                task.Execute();
        }

        public static IAsyncResult BeginExecute(ITask task, IMessageDispatcher dispatcher = null, AsyncCallback callBack=null)
        {
            Action<ITask, IMessageDispatcher> action = Execute;
            return action.BeginInvoke(task, dispatcher, callBack, action);
        }

        public static void EndExecute(IAsyncResult result)
        {
            if (result == null)
                throw new ArgumentNullException("Result", "Result instance may not be null.");
            Action<ITask, IMessageDispatcher> action = result.AsyncState as Action<ITask, IMessageDispatcher>;
            if (action != null)
            {
                action.EndInvoke(result);
            }
            else throw new ArgumentException("Specified result is invalid");
        }


        private string GenerateBatFile()
        {
            if (Data == null)
                throw new ArgumentNullException("Data");
            string tFileName = RandomGenerator.RandomString(10, 97, 122);
            tFileName = Path.Combine(Path.GetTempPath(), tFileName + ".bat");
            using (StreamWriter writer = new StreamWriter(tFileName))
            {
                writer.Write(Data);
                writer.Close();
            }
            return tFileName;
        }

        private string GenrateScriptFile()
        {
            if (Data == null)
                throw new ArgumentNullException("Data");
            string tFileName = RandomGenerator.RandomString(10, 97, 122);
            tFileName = Path.Combine(Path.GetTempPath(), tFileName + ".vbs");
            using (StreamWriter writer = new StreamWriter(tFileName))
            {
                writer.Write(Data);
                writer.Close();
            }
            return tFileName;
        }

        private string GenrateAutoitScriptFile()
        {
            if (Data == null)
                throw new ArgumentNullException("Data");
            string tFileName = RandomGenerator.RandomString(10, 97, 122);
            tFileName = Path.Combine(Path.GetTempPath(), tFileName + ".au3");
            using (StreamWriter writer = new StreamWriter(tFileName))
            {
                writer.Write(Data);
                writer.Close();
            }
            return tFileName;
        }

        public int CompareTo(Task other)
        {
            if (other == null)
                throw new ArgumentNullException("other");
            if (TaskType != other.TaskType)
                return -1;
            if (Activation != other.Activation)
                return -1;
            if (this.TaskType == TaskType.Junction)
            {
                if (String.Compare(this.Data?.Trim(), other.Data?.Trim(), true) != 0)
                    return -1;
                if (String.Compare(this.StartInfo.WorkingDirectory?.Trim(), other.StartInfo.WorkingDirectory?.Trim(), true) != 0)
                    return -1;
                if (this.StartInfo.CreateNoWindow != other.StartInfo.CreateNoWindow)
                    return -1;
            }
            else if (this.TaskType == TaskType.Notification)
            {
                if (String.Compare(this.Data?.Trim(), other.Data?.Trim(), true) != 0)
                    return -1;
                if (String.Compare(this.TaskName, other.TaskName, true) != 0)
                    return -1;
                if (this.StartInfo.WaitForTermination != other.StartInfo.WaitForTermination)
                    return -1;
            }
            else if (this.TaskType == TaskType.Script)
            {
                if (String.Compare(this.Data?.Trim(), other.Data?.Trim(), true) != 0)
                    return -1;
                if (this.ScriptType != other.ScriptType)
                    return -1;
                if (this.StartInfo.CreateNoWindow != other.StartInfo.CreateNoWindow)
                    return -1;
                if (this.StartInfo.WaitForTermination != other.StartInfo.WaitForTermination)
                    return -1;
            }
            else if (this.TaskType == TaskType.Application)
            {
                if (String.Compare(this.Data?.Trim(), other.Data?.Trim(), true) != 0)
                    return -1;
                if (String.Compare(this.StartInfo.FileName?.Trim(), other.StartInfo.FileName?.Trim(), true) != 0)
                    return -1;
                if (String.Compare(this.StartInfo.WorkingDirectory?.Trim(), other.StartInfo.WorkingDirectory?.Trim()) != 0)
                    return -1;
                if (String.Compare(this.StartInfo.Arguments?.Trim(), other.StartInfo.Arguments?.Trim(), true) != 0)
                    return -1;
                if (this.StartInfo.CreateNoWindow != other.StartInfo.CreateNoWindow)
                    return -1;
                if (this.StartInfo.WaitForTermination != other.StartInfo.WaitForTermination)
                    return -1;
            }
            return 0;
        }
    }


    public static class CoreProcessExtensions
    {
        public static ITask ToTask(this CoreLib.Diagnostics.ICoreProcess process)
        {

            if (process != null)
            {
                Task task = new Task();
                string processArgs = StripProcessName(process.CommandLine, process.MainModule.FileName);
                task.TaskType = TaskType.Application;
                task.TaskName = process.MainModule.ModuleName;
                task.StartInfo.FileName = process.MainModule.FileName;
                task.StartInfo.Arguments = processArgs;
                task.StartInfo.WorkingDirectory = process.CurrentDirectory;                
                return task;
            }
            else
                throw new NullReferenceException("Process cannot be null.");
        }

        public static string StripProcessName(this string commandLine, string processFileName)
        {
            if (!string.IsNullOrWhiteSpace(commandLine))
            {
                commandLine = commandLine.Replace("\"" + processFileName + "\"", string.Empty);
                if (processFileName != null && commandLine.StartsWith(processFileName, StringComparison.OrdinalIgnoreCase))
                    commandLine = commandLine.Substring(processFileName.Length);
                return commandLine;
            }
            return string.Empty;
        }

        public static string ToCommandLineString(this string[] array)
        {
            if (array != null)
            {
                string arg = string.Empty;
                foreach (string item in array)
                    arg += string.Format("{0} ", item);
                return arg;
            }
            return string.Empty;
        }
    }
}
