/*
 * Describes a license profile: its name, a Guid assigned on first read, a collection of
 * application licenses, and the license manager plugin that serves it. The plugin is stored as its
 * type and assembly names plus its settings object. SetManager fills the plugin fields from a live
 * plugin instance, and Clone copies a profile together with each of its licenses. Each property
 * setter raises a property-change notification with the property's name.
 */
using CoreLib;
using IntegrationLib;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace SharedLib.Applications
{
    [Serializable]
    public class LicenseProfileBase : ItemBase, ILicenseProfile
    {
        #region Fields

        private string name;
        private string managerPlugin;
        private string pluginAssembly;
        private  IPluginSettings pluginSettings;

        /// <summary>
        /// Binary serialization skips this field, so it is null after deserialization and the
        /// Licenses getter then supplies a new empty collection.
        /// </summary>
        [NonSerialized]
        private ObservableCollection<IApplicationLicense> licenses;

        private Guid guid;

       

        #endregion Fields

        public LicenseProfileBase() { }

        
        public Guid Guid
        {
            get 
            {
                // The first read of an empty Guid assigns a random one without raising a change
                // notification, so the id stays stable from then on; setting Guid.Empty makes the
                // next read generate a new one.
                if(guid == Guid.Empty)
                    guid = Guid.NewGuid();

                return guid;
            }
            set
            {
                guid = value;
                RaisePropertyChanged("Guid");
            }
        }


        public ObservableCollection<IApplicationLicense> Licenses 
        {
            get
            {
                return licenses ?? (licenses = new ObservableCollection<IApplicationLicense>());
            }
        }
        public string ManagerPlugin
        {
            get
            {
                return managerPlugin;
            }
            set
            {
                managerPlugin = value;
                RaisePropertyChanged("ManagerPlugin");
            }
        }
        public string PluginAssembly
        {
            get
            {
                return pluginAssembly;
            }
            set
            {
                pluginAssembly = value;
                RaisePropertyChanged("PluginAssembly");
            }
        }
        public IPluginSettings PluginSettings
        {
            get
            {
                return pluginSettings;
            }
            set
            {
                pluginSettings = value;
                RaisePropertyChanged("PluginSettings");
            }
        }
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                RaisePropertyChanged("Name");
            }
        }

        public void SetManager(ILicenseManagerPlugin manager)
        {
            // A null manager throws ArgumentNullException. PluginSettings is replaced only when
            // the plugin implements IConfigurablePlugin; otherwise any earlier settings stay.
            if (manager != null)
            {
                this.ManagerPlugin = manager.GetType().FullName;
                this.PluginAssembly = manager.GetType().Assembly.FullName;

                var configurable = manager as IConfigurablePlugin;
                if (configurable != null)
                    this.PluginSettings = configurable.GetSettingsInstance();
            }
            else
                throw new ArgumentNullException("Manager", "Manager plugin cannot be null.");
        }
    }

    [Serializable]
    public class LicenseProfile : LicenseProfileBase
    {
        public static LicenseProfile GetTemplate()
        {
            return new LicenseProfile {Name = "License Profile"};
        }

        public static LicenseProfile Clone(LicenseProfile profile)
        {
            var retVal = ObjectCopier.Clone(profile);
            // Each source license is cloned on its own and appended, in source order, to the
            // copy's Licenses.
            foreach (var license in profile.Licenses)
            {
                retVal.Licenses.Add(ObjectCopier.Clone(license));
            }
            return retVal;
        }

        public LicenseProfile Clone()
        {
            return Clone(this);
        }
    }
}
