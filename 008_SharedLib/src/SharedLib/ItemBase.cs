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
