/*
 * Holds the enabled flag, contract name, server IP and port for an integration, and each setter
 * raises a change notification. It is prepared for both data-contract and XML serialization.
 * XmlSerializer omits any property whose value equals its DefaultValue attribute.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.Xml.Serialization;
namespace SharedLib.Configuration
{
    [Serializable]
    [DataContract]
    public class IntegrationSettings : PropertyChangedNotificator
    {
        bool isEnabled;
        string contractName;
        string serverIp;
        int serverPort;
        /// <summary>
        /// Derived from IsEnabled and excluded from XML, so it is never stored separately.
        /// </summary>
        [XmlIgnore]
        [Obsolete]
        public bool IsDisabled { get { return !this.IsEnabled; } }
        [DefaultValue(false)]
        [DataMember]
        public bool IsEnabled { get { return isEnabled; } set { isEnabled = value; RaisePropertyChanged("IsEnabled"); RaisePropertyChanged("IsDisabled"); } }
        [DefaultValue(null)]
        [DataMember]
        public string ContractName { get { return contractName; } set { contractName = value; RaisePropertyChanged("ContractName"); } }
        [DefaultValue(null)]
        [DataMember]
        public string ServerIp { get { return serverIp; } set { serverIp = value; RaisePropertyChanged("ServerIp"); } }
        [DefaultValue(0)]
        [DataMember]
        public int ServerPort { get { return serverPort; } set { serverPort = value; RaisePropertyChanged("ServerPort"); } }
    }
}
