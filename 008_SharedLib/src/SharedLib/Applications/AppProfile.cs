/*
 * Holds a named application profile with a set of integer profile ids, and a plain record of one
 * user's rating value for an application with the time it was last rated.
 */
using System;
using System.Collections.Generic;

namespace SharedLib.Applications
{
    [Serializable]
    public class AppProfile : ItemObject, IAppProfile
    {
        #region Fields

        private HashSet<int> profiles;
        private string name;
       
        #endregion Fields

        public AppProfile()
        {
        }

        public HashSet<int> Profiles
        {
            // The set is created on first read, so the getter never returns null, even after null
            // has been assigned.
            get { return profiles ?? (profiles = new HashSet<int>()); }

            set
            {
                profiles = value;
            }
        }
        public string Name
        {
            get { return name; }

            set
            {
                name = value;
                RaisePropertyChanged("Name");
            }
        }
    }

    public class UserApplicationRating
    {
        public int UserId { get; set; }
        public int ApplicationId { get; set; }
        public DateTime LastRate { get; set; }
        public int Value { get; set; }
    }
}
