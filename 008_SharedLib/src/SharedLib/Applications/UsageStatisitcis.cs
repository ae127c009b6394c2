/*
 * Records one module's usage: application, executable, user, host, duration in seconds and last
 * run time. As a single record it reports TotalRuns 1 and a TotalSpan of Span seconds, and
 * ApplicationUsageStatistics adds these up.
 */
using System;
using System.Xml.Serialization;
using CoreLib;

namespace SharedLib.Applications
{
    [Serializable()]
    public class ModuleUsageStatisitcis : UsageStatisticsBase
    {
        private int userId;
        private int hostId;
        private int id;
        private int executableId;
        private double span;

        public ModuleUsageStatisitcis(int appId, int exeId, int userId, int hostId, double span, DateTime lastRun) : base(appId)
        {
            ExecutableId = exeId;
            UserId = userId;
            Span = span;
            // Id receives exeId, so Id and ExecutableId always hold the same value after
            // construction.
            Id = exeId;
            LastRun = lastRun;
            HostId = hostId;
        }
        public double Span
        {
            get { return span; }
            protected set { span = value; }
        }
        public int Id
        {
            get { return id; }
            protected set { id = value; }
        }
        public int UserId
        {
            get { return userId; }
            protected set { userId = value; }
        }
        public int HostId
        {
            get { return hostId; }
            protected set { hostId = value; }
        }
        public int ExecutableId
        {
            get { return executableId; }
            protected set { executableId = value; }
        }
        public override DateTime LastRun { get => lastRun; protected set => lastRun = value; }

        public override int TotalRuns => 1;

        /// <summary>
        /// For example, a Span of 90 gives a TotalSpan of one minute thirty seconds.
        /// </summary>
        public override TimeSpan TotalSpan => TimeSpan.FromSeconds(Span);
    }
}
