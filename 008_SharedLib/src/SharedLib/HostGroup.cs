/*
 * A host group record, marked both DataContract and Serializable, holding a name, the ids of the
 * application and security profiles it uses, a skin name and whether the shell is enabled, with
 * every property sent as a data member.
 */
namespace SharedLib
{
    using System;
    using System.Runtime.Serialization;
    using System.Xml.Serialization;
    using SharedLib.Management;

    [DataContract]
    [Serializable]
    public class HostGroup : ItemObject, IHostGroup
    {
        public HostGroup()
        {
        }
        #region IHostGroup Members
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int ApplicationProfileId { get; set; }
        [DataMember]
        public int SecurityProfileId { get; set; }
        [DataMember]
        public string SkinName { get; set; }
        [DataMember]
        public bool ShellEnabled { get; set; }
        #endregion
    }
}
