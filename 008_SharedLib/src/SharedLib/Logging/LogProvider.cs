using System;
using System.Collections.Generic;


using SharedLib.ViewModels;

using System.ComponentModel.Composition;

using SharedLib.Dispatcher;
using SharedLib.Commands;
using SharedLib.Serialization;

namespace SharedLib.Logging
{
    public abstract class LogProviderBase : PropertyChangedNotificator, ILogProvider
    {
        public abstract void AddMessage(ILogMessage message);

        public virtual void Open()
        {
        }

        public virtual void Close()
        {
        }

        public virtual void Remove(int messageId)
        {
            throw new NotImplementedException();
        }

        public virtual IEnumerable<LogMessage> Get()
        {
            return new List<LogMessage>();
        }

        public virtual IEnumerable<LogMessage> Get(EventTypes logType, LogCategories logCategory, TimeSpan logTimeSpan)
        {
            return new List<LogMessage>();
        }

        protected void ThrowIfNotOpened()
        {
            if (!IsOpened)
                throw new Exception("Provider source is not opened.");
        }

        protected void ThrowIfOpened()
        {
            if (IsOpened)
                throw new Exception("Provider source is already opened.");
        }

        public virtual bool IsAvailable
        {
            get { return false; }
        }

        public virtual bool IsOpened
        {
            get;
            protected set;
        }

        public bool IsClosed
        {
            get { return !IsOpened; }
        }
    }

    [Export(typeof(ILogProvider))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class NTierLogProvider : LogProviderBase
    {
        private IMessageDispatcher messageDispatcher;

        public NTierLogProvider(IMessageDispatcher dispatcher)
        {
            if (dispatcher == null)
                throw new ArgumentNullException("Dispatcher instance may not be null");
            MessageDispatcher = dispatcher;
        }

        public IMessageDispatcher MessageDispatcher
        {
            get { return messageDispatcher; }
            protected set
            {
                messageDispatcher = value;
                RaisePropertyChanged("MessageDispatcher");
            }
        }

        public override bool IsAvailable
        {
            get { return MessageDispatcher != null && MessageDispatcher.IsValid; }
        }

        public override void AddMessage(ILogMessage message)
        {
            ISyncOperation op = MessageDispatcher.CreateSyncOperation(CommandType.LogManagement, LogManagement.Add, message);
            op.StartEx();
            op.WaitCompleteEx();
        }
    }
}
