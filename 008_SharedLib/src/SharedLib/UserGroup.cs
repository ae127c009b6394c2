/*
 * A serializable user group record with a name, a description, application and security profile
 * ids, the user information it requires, a personal-storage switch and group overrides, all sent
 * as data members.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SharedLib.Management;

namespace SharedLib
{
    [DataContract]
    [Serializable]
    public class UserGroup : ItemObject, IUserGroup
    {
        public UserGroup()
        {
        }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public int ApplicationProfileId { get; set; }
        [DataMember]
        public int SecurityProfileId { get; set; }
        [DataMember]
        public UserInfoTypes RequiredUserInfo { get; set; }
        [DataMember]
        public bool DisablePersonalStorage { get; set; }
        [DataMember]
        public GroupOverrides Overrides { get; set; }
    }
}
