using System;

namespace SharedLib.Applications
{
    [Serializable]
    public class StatisticsOptionsBase : ItemBase
    {
        #region Fields
        private bool countAllInstances;

        #endregion Fields

        #region Properties
        /// <summary>
        /// Gets or sets a value indicating whether service should 
        /// count all running instances of monitored process of 
        /// the single session.
        /// </summary>
        public bool CountAllInstances
        {
            get { return countAllInstances; }

            set
            {
                // Notification is raised on every assignment, even when the value is unchanged.
                countAllInstances = value;
                RaisePropertyChanged("CountAllInstances");
            }
        }

        #endregion Properties
    }

    /// <summary>
    /// Adds no members; all state lives in StatisticsOptionsBase.
    /// </summary>
    [Serializable]
    public class StatisticsOptions : StatisticsOptionsBase { }
}
