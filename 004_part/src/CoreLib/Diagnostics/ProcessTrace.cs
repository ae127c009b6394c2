/*
 * Watches Windows process starts and stops through WMI trace events and republishes each one to
 * subscribers as an ICoreProcess. Setting IsEnabled to true attaches StartEvent and StopEvent to
 * two lazily created ManagementEventWatchers and starts them, and setting it to false detaches and
 * stops them. Each arriving event is read field by field into a CoreProcess, passed through the
 * overridable OnProcessStart or OnProcessExit, and handed to each subscriber through its own
 * asynchronous BeginInvoke. Exceptions outside the individual field reads go to ErrorEvent, and
 * Dispose stops and disposes both watchers.
 */
using System;
using System.Diagnostics;
using System.Management;

namespace CoreLib.Diagnostics
{
    public class ProcessTrace : SharedLib.PropertyChangedNotificator, IDisposable
    {
        /// <summary>
        /// Records whether the handlers are currently attached, so the IsEnabled setter can act
        /// only on a real change of state.
        /// </summary>
        bool isEnabled;
        WqlEventQuery createQuery;
        WqlEventQuery exitQuery;
        ManagementEventWatcher createWatcher;
        ManagementEventWatcher exitWatcher;

        public event ProcessEventDelegate ProcessCreated;
        public event ProcessEventDelegate ProcessExited;
        public event ExceptionEventDelegate ErrorEvent;

        /// <summary>
        /// Leaves tracing off; nothing is watched until IsEnabled is set to true.
        /// </summary>
        public ProcessTrace()
            : this(false)
        {
        }

        public ProcessTrace(bool autoEnable)
        {
            // Goes through the property rather than the field, so passing true starts the watchers
            // at once; passing false changes nothing except raising PropertyChanged.
            this.IsEnabled = autoEnable;
        }

        protected WqlEventQuery CreateQuery
        {
            get
            {
                if (createQuery == null)
                {
                    createQuery = new WqlEventQuery("SELECT * FROM Win32_ProcessStartTrace");
                }

                return createQuery;
            }
        }

        protected WqlEventQuery ExitQuery
        {
            get
            {
                if (exitQuery == null)
                {
                    exitQuery = new WqlEventQuery("SELECT * FROM Win32_ProcessStopTrace");
                }

                return exitQuery;
            }
        }

        /// <summary>
        /// Created on first use and kept afterwards, so disabling and re-enabling reuses the same
        /// watcher. Dispose also reaches it through this getter.
        /// </summary>
        protected ManagementEventWatcher CreateWatcher
        {
            get
            {
                if (createWatcher == null)
                {
                    createWatcher = new ManagementEventWatcher(CreateQuery);
                }

                return createWatcher;
            }
        }

        protected ManagementEventWatcher ExitWatcher
        {
            get
            {
                if (exitWatcher == null)
                {
                    exitWatcher = new ManagementEventWatcher(ExitQuery);
                }

                return exitWatcher;
            }
        }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                // The old value is kept so that watchers start or stop only on a false-to-true or
                // true-to-false change; setting true twice would otherwise subscribe StartEvent
                // twice and deliver every start twice. PropertyChanged is raised on every set,
                // even when the value is unchanged.
                bool wasEnabled = this.isEnabled;
                this.isEnabled = value;

                if (value && !wasEnabled)
                {
                    // Handlers are attached before Start so that an event arriving right after the
                    // watcher starts already has a receiver.
                    this.CreateWatcher.EventArrived += StartEvent;
                    this.ExitWatcher.EventArrived += StopEvent;
                    this.CreateWatcher.Start();
                    this.ExitWatcher.Start();
                }
                else if (!value && wasEnabled)
                {
                    // Handlers are removed before stopping, and the watchers are only stopped, not
                    // disposed, so a later enable can start them again.
                    this.CreateWatcher.EventArrived -= StartEvent;
                    this.ExitWatcher.EventArrived -= StopEvent;
                    this.CreateWatcher.Stop();
                    this.ExitWatcher.Stop();
                }

                this.RaisePropertyChanged("IsEnabled");
            }
        }

        /// <summary>
        /// Walks the invocation list so each subscriber runs in its own asynchronous call; a slow
        /// or throwing handler neither blocks the watcher callback nor stops the others from
        /// running. A null process or an empty event raises nothing.
        /// </summary>
        private void RaiseProcessStart(ICoreProcess process)
        {
            if (ProcessCreated != null && process != null)
            {
                foreach (ProcessEventDelegate @delegate in ProcessCreated.GetInvocationList())
                {
                    // The delegate itself is passed as the async state so the callback can call
                    // EndInvoke on the same instance; EndInvoke rethrows any exception from the
                    // handler, and the empty catch discards it.
                    @delegate.BeginInvoke(this, process, (result) =>
                        {
                            try
                            {
                                ((ProcessEventDelegate)result.AsyncState).EndInvoke(result);
                            }
                            catch (Exception)
                            {
                            }
                        }, @delegate);
                }
            }
        }

        private void RaiseProcessExit(ICoreProcess process)
        {
            if (ProcessExited != null && process != null)
            {
                foreach (ProcessEventDelegate @delegate in ProcessExited.GetInvocationList())
                {
                    @delegate.BeginInvoke(this, process, (result) =>
                    {
                        try
                        {
                            ((ProcessEventDelegate)result.AsyncState).EndInvoke(result);
                        }
                        catch (Exception)
                        {
                        }
                    }, @delegate);
                }
            }
        }

        /// <summary>
        /// Wraps the exception in ExceptionEventArgs and delivers it with the same
        /// one-call-per-handler pattern as the process events; a null exception is ignored.
        /// </summary>
        private void RaiseErrorEvent(Exception exception)
        {
            if (ErrorEvent != null && exception != null)
            {
                foreach (ExceptionEventDelegate @delegate in ErrorEvent.GetInvocationList())
                {
                    @delegate.BeginInvoke(this, new ExceptionEventArgs(exception), (result) =>
                    {
                        try
                        {
                            ((ExceptionEventDelegate)result.AsyncState).EndInvoke(result);
                        }
                        catch (Exception)
                        {
                        }

                    }, @delegate);
                }
            }
        }

        /// <summary>
        /// Each property is read in its own try, so a missing or unconvertible field keeps its
        /// default (0, an empty name, or the current time) and is only written to Trace, while the
        /// other fields are still read.
        /// </summary>
        private void StartEvent(object sender, EventArrivedEventArgs e)
        {
            try
            {
                int ppid = 0;
                int pid = 0;
                int session = 0;
                DateTime createTime = DateTime.Now;

                string name = string.Empty;

                try
                {
                    // If the property value is null, ToString throws, the catch logs it, and the
                    // name stays empty.
                    name = e.NewEvent.GetPropertyValue("ProcessName").ToString();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StartEvent:GetPropertyValue {ex}");
                }

                try
                {
                    pid = Convert.ToInt32(e.NewEvent.GetPropertyValue("ProcessID"));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StartEvent:GetPropertyValue {ex}");
                }

                try
                {
                    ppid = Convert.ToInt32(e.NewEvent.GetPropertyValue("ParentProcessID"));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StartEvent:GetPropertyValue {ex}");
                }

                try
                {
                    session = Convert.ToInt32(e.NewEvent.GetPropertyValue("SessionID"));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StartEvent:GetPropertyValue {ex}");
                }

                try
                {
                    // TIME_CREATED is a Windows FILETIME count of 100-nanosecond ticks;
                    // FromFileTime converts it to local time.
                    createTime = DateTime.FromFileTime(Convert.ToInt64(e.NewEvent.GetPropertyValue("TIME_CREATED")));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StartEvent:GetPropertyValue {ex}");
                }

                // Passes false and 0 where StopEvent passes true and the exit code, and
                // DateTime.MinValue in the slot where StopEvent passes the exit time.
                CoreProcess process = new CoreProcess(false, 0, ppid, pid, name, session, createTime, DateTime.MinValue);
                this.OnProcessStart(process);
            }
            catch (Exception ex)
            {
                // Exceptions from building the CoreProcess or from an OnProcessStart override are
                // reported here instead of propagating into the watcher's event callback.
                this.RaiseErrorEvent(ex);
            }

        }

        /// <summary>
        /// Builds the same fields as StartEvent from the stop trace, with the exit status added.
        /// </summary>
        private void StopEvent(object sender, EventArrivedEventArgs e)
        {
            try
            {
                int ppid = 0;
                int pid = 0;
                int session = 0;
                int code = 0;
                string name = string.Empty;
                DateTime exitTime = DateTime.Now;

                try
                {
                    name = e.NewEvent.GetPropertyValue("ProcessName").ToString();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StopEvent:GetPropertyValue {ex}");
                }

                try
                {
                    pid = Convert.ToInt32(e.NewEvent.GetPropertyValue("ProcessID"));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StopEvent:GetPropertyValue {ex}");
                }

                try
                {
                    ppid = Convert.ToInt32(e.NewEvent.GetPropertyValue("ParentProcessID"));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StopEvent:GetPropertyValue {ex}");
                }

                try
                {
                    session = Convert.ToInt32(e.NewEvent.GetPropertyValue("SessionID"));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StopEvent:GetPropertyValue {ex}");
                }

                try
                {
                    // The exit time comes from the stop event's own TIME_CREATED, meaning the
                    // moment that trace event was created.
                    exitTime = DateTime.FromFileTime(Convert.ToInt64(e.NewEvent.GetPropertyValue("TIME_CREATED")));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StopEvent:GetPropertyValue {ex}");
                }

                try
                {
                    // ExitStatus is read as unsigned and its bits are reinterpreted as int, so a
                    // value of 4294967295 becomes -1 instead of overflowing the conversion.
                    code = unchecked((int)Convert.ToUInt32(e.NewEvent.GetPropertyValue("ExitStatus")));
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"ProcessTrace:StopEvent:GetPropertyValue {ex}");
                }

                // Passes true and the exit code here, and DateTime.MinValue in the position where
                // StartEvent passes the creation time.
                CoreProcess process = new CoreProcess(true, code, ppid, pid, name, session, DateTime.MinValue, exitTime);
                this.OnProcessExit(process);
            }
            catch (Exception ex)
            {
                this.RaiseErrorEvent(ex);
            }
        }

        /// <summary>
        /// Hook for subclasses to filter or enrich a process before subscribers see it; an override
        /// that skips the base call suppresses ProcessCreated, and anything it throws reaches
        /// ErrorEvent through StartEvent.
        /// </summary>
        protected virtual void OnProcessStart(ICoreProcess process)
        {
            this.RaiseProcessStart(process);
        }

        protected virtual void OnProcessExit(ICoreProcess process)
        {
            this.RaiseProcessExit(process);
        }

        #region IDisposable Members

        /// <summary>
        /// Stops and then disposes both watchers, swallowing any exception so Dispose itself never
        /// throws. It leaves the handlers attached and isEnabled unchanged, and the getters create
        /// watchers if none existed yet.
        /// </summary>
        public void Dispose()
        {
            try
            {
                this.CreateWatcher.Stop();
                this.ExitWatcher.Stop();
                this.CreateWatcher.Dispose();
                this.ExitWatcher.Dispose();
            }
            catch
            {
            }
        }

        #endregion

    }
}
