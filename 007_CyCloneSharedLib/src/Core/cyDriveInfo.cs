/*
 * Takes a snapshot of a drive's properties at construction, from either a path or a DriveInfo.
 * Local paths are reduced to their root and read through DriveInfo. UNC paths skip DriveInfo and
 * query the Kernel32 free-space functions directly, reporting Network type and "SMB" format.
 * Values live in protected fields that cyRemoteDriveInfo inherits. The remote subclass adds a
 * dispatcher so that RootDirectory returns a directory object working on the remote host.
 */
using SharedLib;
using SharedLib.Commands;
using SharedLib.Udp.Extensions;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using Win32API.Modules;

namespace CyClone.Core
{
    [Serializable]
    public class cyDriveInfo:PropertyChangedNotificator, IcyDriveInfo
    {
        protected UInt32 clusterSize;
        protected ulong availableFreeSpace;
        protected ulong totalFreeSpace;
        protected ulong totalSize;
        protected String format;
        protected String name;
        protected String volumeLabel;
        protected DriveType driveType;
        protected bool isReady;
        
        /// <summary>
        /// A null or whitespace path throws ArgumentNullException. Environment variables are
        /// expanded first, so %SystemDrive%\Windows becomes, for example, C:\Windows, which is then
        /// reduced to the root C:\.
        /// </summary>
        public cyDriveInfo(String path)
        {
            if (String.IsNullOrWhiteSpace(path))
                throw new ArgumentNullException("path");

            var tempPath = Environment.ExpandEnvironmentVariables(path);
            if (cyPath.IsUncPath(tempPath))
            {
                this.DriveType = DriveType.Network;
                this.IsReady = true;
                this.Name = tempPath;
                this.DriveFormat = "SMB";
                // The out arguments write straight into the fields, bypassing the setters. Either
                // Kernel32 call failing on a UNC path throws Win32Exception.
                if (!Kernel32.GetDiskFreeSpaceEx(tempPath, out this.availableFreeSpace, out this.totalSize, out this.totalFreeSpace))
                    throw new System.ComponentModel.Win32Exception();
                UInt32 bytesPerSector, sectorsPerCluster, freeClusters, totalClusters;
                if (!Kernel32.GetDiskFreeSpace(tempPath, out sectorsPerCluster, out bytesPerSector, out freeClusters, out totalClusters))
                    throw new System.ComponentModel.Win32Exception();
                // Cluster size is bytes per sector times sectors per cluster, e.g. 512 × 8 = 4096.
                this.ClusterSize = bytesPerSector * sectorsPerCluster;
            }
            else
            {
                tempPath = Path.GetPathRoot(tempPath);
                this.ParseDriveInfo(new DriveInfo(tempPath));
            }
        }

        public cyDriveInfo(DriveInfo driveInfo)
        {
            if (driveInfo == null)
                throw new ArgumentNullException("driveInfo");
            this.ParseDriveInfo(driveInfo);
        }

        public string Name
        {
            get { return name; }
            protected set { name = value; }
        }

        public ulong AvailableFreeSpace
        {
            get { return availableFreeSpace; }
            protected set { availableFreeSpace = value; }
        }

        public ulong TotalFreeSpace
        {
            get { return totalFreeSpace; }
            protected set { totalFreeSpace = value; }
        }

        public DriveType DriveType
        {
            get { return driveType; }
            protected set { driveType = value; }
        }

        public ulong TotalSize
        {
            get { return totalSize; }
            protected set { totalSize = value; }
        }

        public string VolumeLabel
        {
            get { return volumeLabel; }
            protected set { volumeLabel = value; }
        }

        public string DriveFormat
        {
            get { return format; }
            protected set { format = value; }
        }

        public uint ClusterSize
        {
            get { return clusterSize; }
            protected set { clusterSize = value; }
        }

        /// <summary>
        /// The only setter that raises PropertyChanged. Construction writes isReady directly, so no
        /// notification is raised then.
        /// </summary>
        public bool IsReady
        {
            get { return this.isReady; }
            protected set { this.isReady = value; RaisePropertyChanged("IsReady"); }
        }

        /// <summary>
        /// Creates a new directory object, with a fresh attribute read, on every access.
        /// </summary>
        [DebuggerHidden]
        public virtual IcyDirectoryInfo RootDirectory
        {
            [DebuggerHidden]
            get { return new cyDirectoryInfo(Name, true); }
        }

        /// <summary>
        /// For a drive that is not ready, only the name and readiness are set; format, sizes, label
        /// and type keep their default values. If GetDiskFreeSpace fails here, ClusterSize simply
        /// stays 0, whereas on the UNC path the constructor throws.
        /// </summary>
        private void ParseDriveInfo(DriveInfo info)
        {
            if (info.IsReady)
            {

                this.DriveFormat = info.DriveFormat;
                this.TotalFreeSpace = (UInt64)info.TotalFreeSpace;
                this.AvailableFreeSpace = (UInt64)info.AvailableFreeSpace;
                this.DriveType = info.DriveType;
                this.VolumeLabel = info.VolumeLabel;
                this.TotalSize = (UInt64)info.TotalSize;
                //cluster size
                UInt32 sectorsPerCluster, bytesPerSector;
                UInt32 freeClusters, totalClusters;
                if (Kernel32.GetDiskFreeSpace(info.Name, out sectorsPerCluster, out bytesPerSector, out freeClusters, out totalClusters))
                {
                    this.ClusterSize = sectorsPerCluster * bytesPerSector;
                }

            }
            this.name = info.Name;
            this.isReady = info.IsReady;

        }
    }

    [Serializable]
    public class cyRemoteDriveInfo : cyDriveInfo, IcyRemoteDriveInfo
    {
        /// <summary>
        /// Marked NonSerialized. cyDrive sets it through the internal setter after a remote lookup
        /// returns the object.
        /// </summary>
        [NonSerialized]
        private SharedLib.Dispatcher.IMessageDispatcher dispatcher;

        /// <summary>
        /// Both constructors run the base lookup against the machine where the object is
        /// constructed.
        /// </summary>
        public cyRemoteDriveInfo(String path) 
            : base(path)
        {
            
        }

        public cyRemoteDriveInfo(DriveInfo driveInfo)
            : base(driveInfo)
        {
            
        }

        public SharedLib.Dispatcher.IMessageDispatcher Dispatcher
        {
            get { return dispatcher; }
            internal set { dispatcher = value; }
        }

        /// <summary>
        /// Returns a remote directory with getInfo at its default of true, so each access makes one
        /// remote attribute request through Dispatcher.
        /// </summary>
        [DebuggerHidden]
        public override IcyDirectoryInfo RootDirectory
        {
            [DebuggerHidden]
            get
            {
                return new cyRemoteDirectoryInfo(Name, Dispatcher);
            }
        }
    }
}
