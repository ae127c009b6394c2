/*
 * Adds up usage for one application from its per-module records. The run count, total time and
 * latest run are not stored; they are computed from the Modules collection each time they are
 * read, so they follow any change to that collection. Each module record counts as one run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq;
using System.Xml.Serialization;
using CoreLib;
using System.Collections.ObjectModel;

namespace SharedLib.Applications
{
    [Serializable()]
    public class ApplicationUsageStatistics : UsageStatisticsBase
    {
        private ObservableCollection<ModuleUsageStatisitcis> modules;

        public ApplicationUsageStatistics(int appId) : base(appId)
        {
        }
        public ApplicationUsageStatistics(int appId, IList<ModuleUsageStatisitcis> modules) : this(appId)
        {
            foreach (var module in modules)
            {
                Modules.Add(module);
            }
        }
        public ApplicationUsageStatistics(int appId, IEnumerable<ModuleUsageStatisitcis> modules) : this(appId)
        {
            foreach (var module in modules)
            {
                Modules.Add(module);
            }
        }
        /// <summary>
        /// Created on first read, so the constructors that add modules and any caller always get a
        /// collection rather than null.
        /// </summary>
        public ObservableCollection<ModuleUsageStatisitcis> Modules
        {
            get
            {
                if (this.modules == null)
                {
                    this.modules = new ObservableCollection<ModuleUsageStatisitcis>();
                }

                return this.modules;
            }
        }

        public override int TotalRuns => Modules.Count;

        /// <summary>
        /// Span holds seconds. For example, modules with Span 30 and 90 give 120 seconds, which is
        /// a TotalSpan of two minutes.
        /// </summary>
        public override TimeSpan TotalSpan => TimeSpan.FromSeconds(Modules.Sum(x => x.Span));

        /// <summary>
        /// Returns the newest LastRun among the modules, or default(DateTime) when there are none.
        /// The setter writes the inherited field, but this getter never reads that field.
        /// </summary>
        public override DateTime LastRun { get => Modules.Select(x => x.LastRun).OrderByDescending(x => x).FirstOrDefault(); protected set => lastRun = value; }
    }
}
