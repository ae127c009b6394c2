namespace SharedLib
{
    using System;
    using System.Runtime.Serialization;

    public interface IItemBase
    {
        IItemBase Container { get; set; }
    }

    [Serializable]
    [DataContract]
    public class ItemBase : PropertyChangedNotificator, IItemBase
    {
        private int id;

        [NonSerialized]
        private IItemBase container;

        [NonSerialized]
        private bool isInitialized;

        [NonSerialized]
        private System.Windows.Threading.Dispatcher uiDispatcher;

        [DataMember]
        public int ID
        {
            get { return id; }
            set
            {
                id = value;
                RaisePropertyChanged("ID");
            }
        }

        public IItemBase Container
        {
            get { return container; }
            set
            {
                container = value;
                RaisePropertyChanged("Container");
            }
        }

        /// <summary>
        /// Gets or sets whether the item has been set up for use (templates and loaded items).
        /// </summary>
        public bool IsInitialized
        {
            get { return isInitialized; }
            set
            {
                isInitialized = value;
                RaisePropertyChanged("IsInitialized");
            }
        }

        /// <summary>
        /// Gets or sets the dispatcher of the thread that owns the item's collections (null: any thread).
        /// </summary>
        public System.Windows.Threading.Dispatcher UIDispatcher
        {
            get { return uiDispatcher; }
            set { uiDispatcher = value; }
        }
    }

    [Serializable]
    [DataContract]
    public class ItemObject : PropertyChangedNotificator
    {
        private int id;

        [DataMember]
        public int Id
        {
            get { return id; }
            set
            {
                id = value;
                RaisePropertyChanged("Id");
            }
        }
    }
}
