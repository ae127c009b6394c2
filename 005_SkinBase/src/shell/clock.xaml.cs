/*
 * Shows the current time as hours and minutes, refreshed by a one-second System.Timers timer.
 * Loading the control attaches the tick handler and starts the timer, and unloading stops it.
 * Ticks arrive on a worker thread and are queued onto the UI dispatcher before the text block
 * changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Timers;
using System.Windows.Threading;
using SkinInterfaces;

namespace SkinBase
{
    public partial class Clock : UserControl, ICustomComponent
    {
        /// <summary>
        /// Starts running at construction because Enabled is true, but does nothing visible until
        /// OnGadgetLoaded attaches Elapsed.
        /// </summary>
        private Timer TimeTimer = new Timer()
        {
            Enabled = true,
            Interval = 1000,
            AutoReset = true
        };
        public Clock()
        {
            InitializeComponent();
            Loaded += OnGadgetLoaded;
            Unloaded += OnGadgetUnloaded;
        }

        void OnGadgetUnloaded(object sender, RoutedEventArgs e)
        {
            TimeTimer.Enabled = false;
            TimeTimer.Stop();
        }



        void OnGadgetLoaded(object sender, RoutedEventArgs e)
        {
            // Fills the text immediately instead of waiting up to a second for the first tick.
            UpdateStatus();
            TimeTimer.Elapsed += OnTimerElapsed;
            TimeTimer.Start();
        }

        void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs off the UI thread, so the update is queued on the dispatcher that owns
            // TimeBlock.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,new Action(UpdateStatus));
        }


        private void UpdateStatus()
        {
            DateTime now = DateTime.Now;
            var time = new TimeSpan(now.Hour, now.Minute, now.Second);
            // Custom TimeSpan formats need the colon escaped. 14:07:59 displays as "14:07", so the
            // text changes at most once a minute despite the per-second ticks.
            TimeBlock.Text = time.ToString("hh\\:mm");
        }

        #region ICustomComponent Members

        public ComponentTypes Type
        {
            get { return ComponentTypes.Gadget; }
        }

        #endregion
    }
}
