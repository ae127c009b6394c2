/*
 * A serializable security profile holding a name, a disabled-drives value and lists of
 * restrictions and policies, which the profile's own getters always return as non-null lists.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using SharedLib.Management;
using System.Collections.Generic;

namespace SharedLib
{
    [DataContract]
    [Serializable]
    public class SecurityProfile : ItemObject, ISecurityProfile
    {
        #region ISecurityProfile Members
        [DataMember]
        public string Name { get; set; }
        /// <summary>
        /// Backing lists are created on first read, so Restrictions and Policies never return null,
        /// even after a setter stores null or DataContractSerializer builds the object without
        /// running constructors.
        /// </summary>
        List<IRestriction> restrictions;
        List<ISecurityPolicy> policies;
        [DataMember]
        public int DisabledDrives { get; set; }

        [DataMember]
        public List<IRestriction> Restrictions
        {
            get
            {
                if (restrictions == null) restrictions = new List<IRestriction>();
                return restrictions;
            }

            set { this.restrictions = value; }
        }

        [DataMember]
        public List<ISecurityPolicy> Policies
        {
            get
            {
                if (policies == null) policies = new List<ISecurityPolicy>();
                return policies;
            }

            set { this.policies = value; }
        }

        #endregion
    }
}
