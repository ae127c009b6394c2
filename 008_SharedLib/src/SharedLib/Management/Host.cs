using System;


using SharedLib.Commands;
using CoreLib.Xml;
using System.Runtime.Serialization;

namespace SharedLib.Management
{ 
    [Serializable]
    [DataContract]
    public abstract class HostBase : ItemBase
    {
        private string hostName;
        private string ipAddress;
        private string macAddress;
        private int port;
        private int number;
        private bool registered;
        private HostState state;

        [DataMember]
        public string HostName
        {
            get { return hostName; }
            set { hostName = value; RaisePropertyChanged("HostName"); }
        }

        [DataMember]
        public string IpAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; RaisePropertyChanged("IpAddress"); }
        }

        [DataMember]
        public int Port
        {
            get { return port; }
            set { port = value; RaisePropertyChanged("Port"); }
        }

        [DataMember]
        public string MacAddress
        {
            get { return macAddress; }
            set { macAddress = value; RaisePropertyChanged("MacAddress"); }
        }

        [DataMember]
        public bool Registered
        {
            get { return registered; }
            set { registered = value; RaisePropertyChanged("Registered"); }
        }

        [DataMember]
        public int Number
        {
            get { return number; }
            set { number = value; RaisePropertyChanged("Number"); }
        }

        [DataMember]
        public int GroupId { get; set; }

        [DataMember]
        public virtual HostState State
        {
            get { return state; }
            set { state = value; RaisePropertyChanged("State"); }
        }

        protected HostBase() { }
    }
}
