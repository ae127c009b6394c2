/*
 * Describes a personal user file as a FileList with extra settings. These cover the source path,
 * quota, compression level, allowed groups, activation, a path-or-registry type, visual options
 * and a stable Guid. The properties store values and raise change notifications, and some objects
 * are created on first read. PersonalUserFile adds a template for new entries and fixed
 * value-to-label dictionaries for the compression and activation choices.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;
using CoreLib;


namespace SharedLib.Applications
{
    [Serializable()]
    public class PersonalUserFileBase : SharedLib.Deployment.FileList, IHasVisualOptions, IPersonalUserFile
    {
        private string name;
        private String mstrSourcePath;
        private Int64 mlongMaxQuota = 0;
        private Int32 mintCompressionLevel;
        private ObservableCollection<Int32> allowedGroups;
        private Boolean cleanUp;
        private bool isStorable;
        private ActivationType mintActivationType;
        private ActivationType mintDeactivationType;
        private ItemVisualOptions visualOptions;
        private Guid guid;
        private PersonalUserFileType type;

        public PersonalUserFileBase()
        {
            this.VisualOptions.Container = this;
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
                this.RaisePropertyChanged("Name");
            }
        }
        public string SourcePath
        {
            get
            {
                return this.mstrSourcePath;
            }
            set
            {
                this.mstrSourcePath = value;
                this.RaisePropertyChanged("SourcePath");
            }
        }
        public ObservableCollection<Int32> AllowedGroups
        {
            get
            {
                if (this.allowedGroups == null)
                {
                    this.allowedGroups = new ObservableCollection<Int32>();
                }

                return this.allowedGroups;
            }
            set
            {
                this.allowedGroups = value;
                this.RaisePropertyChanged("AllowedGroups");
            }
        }
        public Int64 MaxQuota
        {
            get
            {
                return this.mlongMaxQuota;
            }
            set
            {
                this.mlongMaxQuota = value;
                this.RaisePropertyChanged("MaxQuota");
            }
        }
        public Int32 CompressionLevel
        {
            get
            {
                return this.mintCompressionLevel;
            }
            set
            {
                this.mintCompressionLevel = value;
                this.RaisePropertyChanged("CompressionLevel");
            }
        }
        public Boolean CleanUp
        {
            get
            {
                return this.cleanUp;
            }
            set
            {
                this.cleanUp = value;
                this.RaisePropertyChanged("CleanUp");
            }
        }
        public ActivationType ActivationType
        {
            get
            {
                return this.mintActivationType;
            }
            set
            {
                this.mintActivationType = value;
                this.RaisePropertyChanged("ActivationType");
            }
        }
        public ActivationType DeactivationType
        {
            get
            {
                return this.mintDeactivationType;
            }
            set
            {
                this.mintDeactivationType = value;
            }
        }
        public ItemVisualOptions VisualOptions
        {
            get
            {
                if (this.visualOptions == null)
                {
                    this.visualOptions = new ItemVisualOptions();
                }

                return this.visualOptions;
            }
            set
            {
                this.visualOptions = value;
                this.RaisePropertyChanged("VisualOptions");
            }
        }
        public bool IsStorable
        {
            get
            {
                return this.isStorable;
            }
            set
            {
                this.isStorable = value;
                this.RaisePropertyChanged("IsStorable");
            }
        }

        IItemVisualOptions IHasVisualOptions.VisualOptions => visualOptions;

        public Guid Guid
        {

            // A Guid is generated the first time an empty one is read and is then kept. That first
            // generation raises no change notification. Setting Guid.Empty causes a new value on
            // the next read.
            get
            {
                if (this.guid == Guid.Empty)
                {
                    this.guid = Guid.NewGuid();
                }
                return guid;
            }
            set
            {
                this.guid = value;
                this.RaisePropertyChanged("Guid");
            }
        }
        public bool IsRegistry
        {
            // Reads true only for Registry. Setting true selects Registry, and setting false
            // always selects Path, replacing any other type value.
            get { return this.Type == PersonalUserFileType.Registry; }
            set
            {
                if (value == true)
                {
                    this.Type = PersonalUserFileType.Registry;
                }
                else
                {
                    this.Type = PersonalUserFileType.Path;
                }
            }
        }
        public PersonalUserFileType Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
                this.RaisePropertyChanged("Type");
                // Also raised for IsRegistry because that property is derived from Type and has no
                // field of its own.
                this.RaisePropertyChanged("IsRegistry");
            }
        }
    }


    [Serializable()]
    public class PersonalUserFile : PersonalUserFileBase
    {
        public static PersonalUserFile GetTemplate()
        {
            // A new entry is storable, not accessible, and uses compression 5, which
            // CompressionLevels labels "Medium".
            return new PersonalUserFile { IsStorable = true, VisualOptions = { Accessible = false }, CompressionLevel = 5 };
        }

        public Dictionary<Int32, String> CompressionLevels
        {
            get
            {
                // A new dictionary is built on every read. Keys 0, 3, 5 and 9 are the compression
                // values offered, and 0 is shown as no compression.
                return new Dictionary<Int32, String>
                {
                    { 0, "Store [No compression]." },
                    { 3, "Low" },
                    { 5, "Medium" },
                    { 9, "High" },
                };
            }
        }
        public Dictionary<ActivationType, String> ActivationTypes
        {
            get
            {
                // Only None and OnLogin are offered, labelled Default and Login.
                return new Dictionary<ActivationType, string>()
                {
                    {SharedLib.ActivationType.None, "Default"},
                    {SharedLib.ActivationType.OnLogin, "Login"},
                };
            }
        }
    }

}
