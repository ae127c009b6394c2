/*
 * A serializable enterprise item whose Name and Guid setters raise property-change notifications.
 * Only these two are data members, so data contract serialization leaves out the IsRoot flag.
 */
using System;
using System.Runtime.Serialization;

namespace SharedLib.Applications
{
    [Serializable]
    [DataContract]
    public class Enterprise : ItemBase
    {
        #region Fields

        private string name;
        private Guid guid;
        public bool IsRoot { get; set; }

        /// <summary>
        /// Gets or sets the enterprise name.
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                RaisePropertyChanged("Name");
            }
        }

        [DataMember]
        public Guid Guid
        {
            get { return guid; }
            set
            {
                guid = value;
                RaisePropertyChanged("Guid");
            }
        }


        #endregion Fields
    }
}
