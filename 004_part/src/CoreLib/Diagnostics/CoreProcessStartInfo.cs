using System;
using System.Runtime.Serialization;

namespace CoreLib.Diagnostics
{
    public interface ICoreProcessStartInfo
    {
        string FileName { get; }
        string Arguments { get; }
        string WorkingDirectory { get; }
        bool CreateNoWindow { get; }
        bool WaitForTermination { get; }
    }

    /// <summary>
    /// How a process is to be started.
    /// </summary>
    [Serializable]
    [DataContract]
    public class CoreProcessStartInfo : SharedLib.ItemBase, ICoreProcessStartInfo
    {
        private string fileName;
        private string arguments = string.Empty;
        private string workingDirectory = string.Empty;
        private bool createNoWindow;
        private bool waitForTermination;

        [DataMember]
        public string FileName
        {
            get { return fileName; }
            set { fileName = value; RaisePropertyChanged("FileName"); }
        }

        [DataMember]
        public string Arguments
        {
            get { return arguments; }
            set { arguments = value; RaisePropertyChanged("Arguments"); }
        }

        [DataMember]
        public string WorkingDirectory
        {
            get { return workingDirectory; }
            set { workingDirectory = value; RaisePropertyChanged("WorkingDirectory"); }
        }

        [DataMember]
        public bool CreateNoWindow
        {
            get { return createNoWindow; }
            set { createNoWindow = value; RaisePropertyChanged("CreateNoWindow"); }
        }

        [DataMember]
        public bool WaitForTermination
        {
            get { return waitForTermination; }
            set { waitForTermination = value; RaisePropertyChanged("WaitForTermination"); }
        }
    }
}
