namespace SharedLib.Plugins
{
    using System;

    public interface IPluginConfiguration
    {
        string FileName { get; set; }
    }

    /// <summary>
    /// An installed plugin, by the file name of its assembly.
    /// </summary>
    [Serializable]
    public class PluginConfiguration : PropertyChangedNotificator, IPluginConfiguration
    {
        private string fileName;

        public string FileName
        {
            get { return fileName; }
            set
            {
                fileName = value;
                RaisePropertyChanged("FileName");
            }
        }
    }
}
