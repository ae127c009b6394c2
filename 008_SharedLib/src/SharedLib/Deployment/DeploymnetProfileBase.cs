/*
 * Describes one deployment: a name, source and destination paths, a registry string, an untyped
 * file structure, dependent profiles, an identity Guid, a comparison level and a set of deploy
 * option flags. Every setter raises a change notification. It extends FileList and overrides
 * IncludeSubDirectories to read and write the Recursive bit of DeployOptions, so that flag set is
 * the only store for recursion. The boolean option properties are read-only views of
 * DeployOptions, and its setter raises notifications for them.
 */
using System;
using System.Collections.ObjectModel;

namespace SharedLib.Deployment
{
    [Serializable]
   public class DeploymnetProfileBase : FileList, Applications.IDeploymentProfile
    {
        private string mstrSource;
        private string name;
        private string registryString;
        private string mstrDestination;
        private object fileStructure;
        private ObservableCollection<DeploymnetProfileBase> dependencies;
        private Guid guid;
        /// <summary>
        /// New profiles start at MixdOpt; the setter below also never stores None.
        /// </summary>
        private CyClone.FileInfoLevel infoLevel = CyClone.FileInfoLevel.MixdOpt;
        private DeployOptionType deployOptions;

        public virtual string Name
        {
            get { return name; }
            set { name = value;
                RaisePropertyChanged("Name");
            }
        }
        public virtual string RegistryString
        {
            get { return registryString; }
            set
            {
                registryString = value;
                RaisePropertyChanged("RegistryString");
            }
        }
        public virtual string Source
        {
            get { return mstrSource; }
            set
            {
                mstrSource = value;
                RaisePropertyChanged("Source");
            }
        }
        public virtual string Destination
        {
            get { return mstrDestination; }
            set
            {
                mstrDestination = value;
                RaisePropertyChanged("Destination");
            }
        }
        public virtual object FileStructure
        {
            get { return fileStructure; }
            set
            {
                fileStructure = value;
                RaisePropertyChanged("FileStructure");
            }
        }
        public virtual ObservableCollection<DeploymnetProfileBase> Dependencies
        {
            get
            {
                // Created on demand, so the getter never returns null, even after null has been
                // assigned.
                if (dependencies == null)
                {
                    dependencies = new ObservableCollection<DeploymnetProfileBase>();
                }
                return dependencies;
            }
            set
            {
                dependencies = value;
                RaisePropertyChanged("Dependencies");
            }
        }
        public Guid Guid
        {
            get
            {
                // An unset or explicitly Empty Guid is replaced by a random one on first read, and
                // that value is then kept.
                if (guid == Guid.Empty)
                {
                    guid = Guid.NewGuid();
                }
                return guid;
            }
            set
            {
                guid = value;
                RaisePropertyChanged("Guid");
            }
        }
        public CyClone.FileInfoLevel ComparisonLevel
        {
            get { return infoLevel; }
            set
            {
                // None is coerced to MixdOpt, so assigning None leaves the level at MixdOpt.
                if (value == CyClone.FileInfoLevel.None)
                {
                    value = CyClone.FileInfoLevel.MixdOpt;
                }
                infoLevel = value;
                RaisePropertyChanged("ComparisonLevel");
            }
        }
        public DeployOptionType DeployOptions
        {
            get
            {
                return deployOptions;
            }
            set
            {
                deployOptions = value;
                RaisePropertyChanged("DeployOptions");
                // The derived flag properties have no setters, so their notifications are raised
                // here whenever the options change.
                RaisePropertyChanged("DirectAccess");
                RaisePropertyChanged("MirrorDestination");
                RaisePropertyChanged("IgnoreCleanup");
                RaisePropertyChanged("RepairDeploy");
            }
        }
        public bool DirectAccess =>
           DeployOptions.HasFlag(DeployOptionType.DirectAccess);
        /// <summary>
        /// Mirroring is read from the CleanOutDestination bit.
        /// </summary>
        public virtual bool MirrorDestination =>
             DeployOptions.HasFlag(DeployOptionType.CleanOutDestination);
        public bool IgnoreCleanup =>
            DeployOptions.HasFlag(DeployOptionType.IgnoreCleanUp);
        public bool RepairDeploy =>
            DeployOptions.HasFlag(DeployOptionType.RepairDeploy);
        public override bool IncludeSubDirectories
        {
            get { return this.DeployOptions.HasFlag(DeployOptionType.Recursive); }
            set
            {
                // The bit is toggled only when it differs, and XOR changes no other bit. For
                // example, DirectAccess|Recursive set to false becomes DirectAccess. The write
                // goes through the DeployOptions setter, so its notifications fire.
                if (value != this.DeployOptions.HasFlag(DeployOptionType.Recursive))
                {
                    DeployOptions ^= DeployOptionType.Recursive;
                }
            }
        }
    }
}
