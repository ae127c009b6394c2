/*
 * Data contract that pairs a computer group id with a user group id, application profile, security
 * profile and a personal-storage flag. The setters are protected, so values come from the
 * constructor, derived classes or the serializer.
 */
using System;
using System.Runtime.Serialization;
namespace SharedLib.Configuration
{
    [Serializable]
    [DataContract]
    public class GroupConfiguration
    {
        public GroupConfiguration(int computerGroup, int userGroupId, int appProfile, int secProfile, bool disableStorage)
        {
            this.GroupId = computerGroup;
            this.UserGroupId = userGroupId;
            this.AppProfile = appProfile;
            this.SecurityProfile = secProfile;
            this.PersonalStorageDisabled = disableStorage;
        }
        /// <summary>
        /// Leaves every id at zero and the storage flag false.
        /// </summary>
        public GroupConfiguration()
        { }

        [DataMember]
        public int AppProfile { get; protected set; }
        [DataMember]
        public int SecurityProfile { get; protected set; }
        [DataMember]
        public bool PersonalStorageDisabled { get; protected set; }
        [DataMember]
        public int GroupId { get; protected set; }
        [DataMember]
        public int UserGroupId { get; protected set; }
    }

}
