/*
 * Shows the current time and short date in two text blocks and refreshes them once a second. A
 * System.Timers timer drives the refresh. It runs on a worker thread, so each tick is sent to the
 * UI dispatcher. Loading the control attaches the tick handler and starts the timer, and unloading
 * stops it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using SkinInterfaces;
using System.Timers;
using System.Windows.Threading;

namespace SkinBase
{
    public partial class ClockGadget : UserControl,ICustomComponent
    {
        /// <summary>
        /// Fires every 1000 ms repeatedly. Because Enabled is set here, the timer is already
        /// running at construction, but no Elapsed handler is attached until OnLoaded.
        /// </summary>
        private Timer TimeTimer = new Timer()
        {
            Enabled = true,
            Interval = 1000,
            AutoReset = true
        };

        public ClockGadget()
        {
            // InitializeComponent must run first so that TimeBlock and DateBlock exist before any
            // Loaded handler writes to them.
            InitializeComponent();
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            TimeTimer.Enabled = false;
            TimeTimer.Stop();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Fills the blocks at once so the display is not blank until the first tick a second
            // later.
            UpdateStatus();
            TimeTimer.Elapsed += OnElapsed;
            TimeTimer.Start();
        }

        private void OnElapsed(object sender, ElapsedEventArgs e)
        {
            // Elapsed is raised on a thread-pool thread, and WPF text blocks may only be changed
            // on their owning thread, so the update is queued on the dispatcher.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(UpdateStatus));
        }

        private void UpdateStatus()
        {
            DateTime now = DateTime.Now;
            // Rebuilding a TimeSpan from hour, minute and second drops fractions of a second.
            // ToString then gives "hh:mm:ss", so 9:05:07 shows as "09:05:07".
            var timeOfDay = new TimeSpan(now.Hour, now.Minute, now.Second);
            TimeBlock.Text = timeOfDay.ToString();
            DateBlock.Text = DateTime.Now.ToShortDateString();
        }

        #region ICustomComponent Members

        public ComponentTypes Type
        {
            get { return ComponentTypes.Gadget; }
        }

        #endregion


    }
}
