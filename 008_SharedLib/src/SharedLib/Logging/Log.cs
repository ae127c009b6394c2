using System;

using System.Diagnostics;
using System.ComponentModel;

using CoreLib;

using SharedLib;
using SharedLib.ViewModels;
using SharedLib.Commands;
using SharedLib.Configuration;

using NetLib;

namespace SharedLib.Logging
{
    public abstract class LogBase : PropertyChangedNotificator
    {
        protected object opLock = new object();

        private ILogProvider cacheLogProvider;
        private ILogProvider baseLogProvider;

        protected abstract void AddLogMessage(ILogMessage message);

        public ILogProvider CacheLogProvider
        {
            get { return cacheLogProvider; }
            protected set
            {
                cacheLogProvider = value;
                RaisePropertyChanged("CacheLogProvider");
            }
        }

        public ILogProvider BaseLogProvider
        {
            get { return baseLogProvider; }
            protected set
            {
                baseLogProvider = value;
                RaisePropertyChanged("BaseLogProvider");
            }
        }

        #region Methods

        public void AddMessage(ILogMessage message)
        {
            if (message != null)
            {

                Action<ILogMessage> add = new Action<ILogMessage>(AddLogMessage);
                add.BeginInvoke(message, AddMessageCallBack, add);
            }
            else
                throw new ArgumentNullException("Message", "Log Message cannot be null.");
        }

        public void SyncAddMessage(ILogMessage message)
        {
            AddLogMessage(message);
        }

        public virtual void AddMessage(string message, string exceptionMessage, Exception exception, string stackTrace, LogCategories category, EventTypes logType, string host, IApplicationModule module)
        {
            LogMessage log = new LogMessage()
            {
                Message = message,
                Category = category,
                Type = logType,
                Time = DateTime.Now,
                Host = host,
                Module = (ApplicationModule)module,
                Exception = exception,
            };
            this.AddMessage(log);
        }

        public virtual void AddMessage(string message, LogCategories category, EventTypes logType)
        {
            this.AddMessage(message, null, null, null, category, logType, Environment.MachineName, new ApplicationModule(true));
        }

        public virtual void AddInformation(string message, LogCategories category)
        {
            this.AddMessage(message, category, EventTypes.Information);
        }


        public virtual void AddWarning(string message, LogCategories category)
        {
            this.AddMessage(message, category, EventTypes.Warning);
        }

        public virtual void AddEvent(string message, LogCategories category)
        {
            this.AddMessage(message, category, EventTypes.Event);
        }

        public virtual void AddError(string informationMessage, Exception ex, LogCategories category)
        {
            this.AddMessage(informationMessage, null, ex, null, category, EventTypes.Error, Environment.MachineName, new ApplicationModule(true));
        }

        public virtual void AddError(string informationMessage, LogCategories category)
        {
            this.AddError(informationMessage, null, category);
        }

        public virtual void AddError(string informationMessage, Exception ex, LogCategories category, string hostName)
        {
            this.AddMessage(informationMessage, null, ex, null, category, EventTypes.Error, hostName, new ApplicationModule(true));
        }

        #endregion

        private void AddMessageCallBack(IAsyncResult result)
        {
            try
            {
                Action<ILogMessage> action = (Action<ILogMessage>)result.AsyncState;
                action.EndInvoke(result);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("LogBase:AddLoggMessage callback error {0}", ex.ToString()));
            }
        }
    }
}
