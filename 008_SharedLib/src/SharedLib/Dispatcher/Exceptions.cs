using System;
using System.Runtime.Serialization;
using SharedLib.Commands;

namespace SharedLib.Dispatcher.Exceptions
{
    [Serializable]
    public class DispatcherException : Exception
    {
        public DispatcherException(string message, Exception inner = null) : base(message, inner) { }
        public DispatcherException(IMessageDispatcher dispatcher, string message, Exception inner = null) : base(message, inner) { }
        protected DispatcherException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class InvalidDispatcherException : DispatcherException
    {
        public InvalidDispatcherException(IMessageDispatcher dispatcher) : base(dispatcher, "Dispatcher is not valid.") { }
        protected InvalidDispatcherException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class PoolDispatchFailedException : DispatcherException
    {
        public PoolDispatchFailedException(string message) : base(message) { }
        public PoolDispatchFailedException(Exception inner) : base("Pool dispatch failed.", inner) { }
        protected PoolDispatchFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class PoolProcessFailedException : DispatcherException
    {
        public PoolProcessFailedException(Exception inner) : base("Pool process failed.", inner) { }
        protected PoolProcessFailedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class CommandUnrecognizedException : DispatcherException
    {
        public CommandUnrecognizedException(string message, Exception inner) : base(message, inner) { }
        public CommandUnrecognizedException(string message, IDispatcherCommand command) : base(message) { }
        protected CommandUnrecognizedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class OperationException : Exception
    {
        public OperationException(string message, Exception inner = null) : base(message, inner) { }
        protected OperationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class OperationTimeoutException : OperationException
    {
        public OperationTimeoutException(string message, int timeout, IDispatcherCommand command) : base(message)
        {
            Timeout = timeout;
        }

        protected OperationTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public int Timeout { get; private set; }
    }

    [Serializable]
    public class InvalidParametersException : OperationException
    {
        public InvalidParametersException() : base("Invalid parameters.") { }
        public InvalidParametersException(string message) : base(message) { }
        protected InvalidParametersException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class RequestNotFoundException : OperationException
    {
        public RequestNotFoundException() : base("Request not found.") { }
        protected RequestNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class OperationNotSupportedException : OperationException
    {
        public OperationNotSupportedException() : base("Operation not supported.") { }
        public OperationNotSupportedException(string message) : base(message) { }
        protected OperationNotSupportedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class UnhandledOperationException : OperationException
    {
        public UnhandledOperationException(Exception inner) : base("Unhandled operation exception.", inner) { }
        protected UnhandledOperationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class ConnectionLostException : OperationException
    {
        public ConnectionLostException(string message) : base(message) { }
        protected ConnectionLostException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
