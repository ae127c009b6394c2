/*
 * Describes a program module by file path, version and type, and converts it to and from a
 * "file;version;type" string. Constructing with true fills these values from the running Windows
 * Forms application and classifies the type from the executable's name. Parse reads the same
 * format that ToString writes.
 */
using SharedLib;
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace SharedLib.Configuration
{
    [DataContract]
    [Serializable]
    public class ApplicationModule : PropertyChangedNotificator, IApplicationModule
    {
        string version;
        string filename;

        public ApplicationModule()
        { }

        /// <summary>
        /// Passing false gives the same state as the parameterless constructor.
        /// </summary>
        public ApplicationModule(bool getinfo)
        {
            if (getinfo) { GetInfo(); }
        }

        [DataMember]
        public ModuleEnum ModuleType
        {
            get { return moduleType; }
            set
            {
                moduleType = value;
                RaisePropertyChanged("ModuleType");
            }
        }
        [DataMember]
        public string ModuleVersion
        {
            get { return version; }
            set
            {
                version = value;
                RaisePropertyChanged("ModuleVersion");
            }
        }
        [DataMember]
        public string FileName
        {
            get { return filename; }
            set
            {
                // Unlike the other setters, this one raises no change notification.
                filename = value;
            }
        }

        private void GetInfo()
        {            
            ModuleVersion = Application.ProductVersion;
            FileName = Application.ExecutablePath;
            // The extension is stripped and the comparisons use ToLower, so the match ignores case
            // and directory; any unrecognised name ends as Unknown.
            string name = Path.GetFileNameWithoutExtension(FileName);
            if (name.ToLower() == "gizmoclient")
            {
                ModuleType = ModuleEnum.Client;
            }
            else if (name.ToLower() == "serverservice" || name.ToLower() == "gizmoservice")
            {
                ModuleType = ModuleEnum.Server;
            }
            else if (name.ToLower() == "manager")
            {
                ModuleType = ModuleEnum.Manager;
            }
            else
            {
                ModuleType = ModuleEnum.Unknown;
            }
        }

        public void Parse(string moduleString)
        {
            if (!string.IsNullOrWhiteSpace(moduleString))
            {
                // For example, "app.exe;1.2.3;Client" gives FileName "app.exe", version "1.2.3"
                // and type Client. Parts after the third are ignored, and a ';' inside the path
                // shifts every field.
                string[] moduleParts = moduleString.Split(';');
                if (moduleParts.Length >= 3)
                {
                    this.FileName = moduleParts[0];
                    this.ModuleVersion = moduleParts[1];
                    // Enum.Parse is case-sensitive and throws ArgumentException for a name that is
                    // not a member.
                    this.ModuleType = (ModuleEnum)Enum.Parse(typeof(ModuleEnum), moduleParts[2]);
                }
                else
                {
                    throw new ArgumentException("Insufficient module information.");
                }
            }
            else
            {
                // Whitespace-only input is rejected here as well.
                throw new ArgumentNullException("ModuleString", "Module string cannot be null or empty.");
            }
        }

        public override string ToString()
        {
            return this.FileName + ";" + this.ModuleVersion + ";" + this.ModuleType.ToString();
        }

        /// <summary>
        /// A parameterless instance therefore reports Unknown.
        /// </summary>
        private ModuleEnum moduleType = ModuleEnum.Unknown;
    }
}
