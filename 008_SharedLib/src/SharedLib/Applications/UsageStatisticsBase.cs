namespace SharedLib.Applications
{
    using System;

    /// <summary>
    /// Usage figures of one application.
    /// </summary>
    [Serializable]
    public abstract class UsageStatisticsBase
    {
        private readonly int applicationId;

        protected DateTime lastRun;

        protected UsageStatisticsBase(int appId)
        {
            applicationId = appId;
        }

        public int ApplicationId
        {
            get { return applicationId; }
        }

        public abstract int TotalRuns { get; }

        public abstract TimeSpan TotalSpan { get; }

        public virtual DateTime LastRun
        {
            get { return lastRun; }
            protected set { lastRun = value; }
        }
    }
}
