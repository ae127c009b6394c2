using System;
using System.Collections.Generic;
using SharedLib.Configuration;

namespace SharedLib.Logging
{
    public enum EventTypes
    {
        Information,
        Warning,
        Event,
        Error,
    }

    public enum LogCategories
    {
        Generic,
        Configuration,
        Network,
        Operation,
        Task,
        User,
        Security,
    }

    public interface ILogMessage
    {
        string Message { get; }
        LogCategories Category { get; }
        EventTypes Type { get; }
        DateTime Time { get; }
        string Host { get; }
        IApplicationModule Module { get; }
        Exception Exception { get; }
    }

    public interface ILogProvider
    {
        bool IsAvailable { get; }
        bool IsOpened { get; }
        bool IsClosed { get; }

        void AddMessage(ILogMessage message);
        void Open();
        void Close();
        void Remove(int messageId);
        IEnumerable<LogMessage> Get();
        IEnumerable<LogMessage> Get(EventTypes logType, LogCategories logCategory, TimeSpan logTimeSpan);
    }

    [Serializable]
    public class LogMessage : ILogMessage
    {
        public string Message { get; set; }
        public LogCategories Category { get; set; }
        public EventTypes Type { get; set; }
        public DateTime Time { get; set; }
        public string Host { get; set; }
        public ApplicationModule Module { get; set; }
        public Exception Exception { get; set; }

        IApplicationModule ILogMessage.Module => Module;

        public override string ToString()
        {
            return $"{Time} {Type} {Category} {Host}: {Message}";
        }
    }
}
