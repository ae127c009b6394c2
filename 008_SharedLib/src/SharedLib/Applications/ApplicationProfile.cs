namespace SharedLib.Applications
{
    using System;
    using System.Collections.ObjectModel;
    using System.Runtime.Serialization;

    /// <summary>
    /// An application of the catalogue with its executables; its container is its category.
    /// </summary>
    [Serializable]
    public class ApplicationProfile : ItemBase, IApplicationProfile
    {
        private string title;
        private int category;
        private int developer;
        private int publisher;
        private Guid guid;
        private ObservableCollection<Executable> executables;

        public string Title
        {
            get { return title; }
            set
            {
                title = value;
                RaisePropertyChanged("Title");
            }
        }

        /// <summary>
        /// Gets or sets the id of the application's category.
        /// </summary>
        public int Category
        {
            get { return category; }
            set
            {
                category = value;
                RaisePropertyChanged("Category");
            }
        }

        /// <summary>
        /// Gets or sets the id of the developing enterprise.
        /// </summary>
        public int Developer
        {
            get { return developer; }
            set
            {
                developer = value;
                RaisePropertyChanged("Developer");
            }
        }

        /// <summary>
        /// Gets or sets the id of the publishing enterprise.
        /// </summary>
        public int Publisher
        {
            get { return publisher; }
            set
            {
                publisher = value;
                RaisePropertyChanged("Publisher");
            }
        }

        public Guid Guid
        {
            get
            {
                if (guid == Guid.Empty)
                    guid = Guid.NewGuid();
                return guid;
            }
            set
            {
                guid = value;
                RaisePropertyChanged("Guid");
            }
        }

        public ObservableCollection<Executable> Executables
        {
            get { return executables ?? (executables = new ObservableCollection<Executable>()); }
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            foreach (var exe in Executables)
                exe.Container = this;
        }
    }
}
