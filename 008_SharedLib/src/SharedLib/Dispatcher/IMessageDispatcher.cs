using System;
using System.Collections;
using System.Threading;
using System.Threading.Tasks;
using IntegrationLib;
using NetLib;
using SharedLib.Commands;

namespace SharedLib.Dispatcher
{
    public delegate void ConnectionDelegate(IConnection connection);
    public delegate void ConnectionStateDelegate(IMessageDispatcher sender, bool connected);
    public delegate void DispatcherExceptionDelegate(Exceptions.DispatcherException exception, IDispatcherCommand command);
    public delegate AuthResult UserAuthDelegate(IDictionary headers, IMessageDispatcher dispatcher);

    public interface IMessageDispatcher
    {
        event ConnectionDelegate ConnectionAttached;
        event ConnectionDelegate ConnectionDetached;
        event ConnectionStateDelegate ConnectionStateChanged;

        int Id { get; }
        bool IsValid { get; }
        string Hostname { get; }
        int ProtocolVersion { get; }
        int DefaultTimeout { get; set; }

        void Send(IDispatcherCommand cmd);
        void Send(byte[] message);
        bool TrySend(IDispatcherCommand cmd);
        IDispatcherCommand GetCommand(CommandType cmdType, RequestsType requestType, CommandStates responseStates,
            bool transitional = false, int destId = 0, object parameters = null);
        IDispatcherCommand GetRequestCommand(CommandType cmdType, CommandStates responseStates, params object[] parameters);
        IDispatcherCommand GetRequestCommandWithParam(CommandType cmdType, CommandStates responseStates, object parameters);
        IDispatcherCommand GetResponseCommand(IDispatcherCommand cmd, CommandStates responseStates, params object[] parameters);
        IDispatcherCommand GetResponseCommandWithParam(IDispatcherCommand cmd, CommandStates responseStates, object parameters);
        bool SendOperationStateUpdate(IDispatcherCommand cmd, OperationState state, object parameters = null);
        ISyncOperation CreateSyncOperation(CommandType cmdType, int timeout, params object[] parameters);
        ISyncOperation CreateSyncOperation(CommandType cmdType, params object[] parameters);
        ISyncOperation CreateSyncOperationWithParam(CommandType cmdType, int timeout, object parameters = null);
        ISyncOperation CreateSyncOperationWithParam(CommandType cmdType, object parameters = null);
    }

    public interface ISyncOperation
    {
        int Timeout { get; set; }
        object[] Data { get; }
        object DataObject { get; }
        IDispatcherCommand Command { get; }
        IMessageDispatcher Dispatcher { get; }
        bool IsStarted { get; }
        bool IsCompleted { get; }
        bool IsReleased { get; }
        bool IsAborted { get; }
        bool IsFailed { get; }

        void Start();
        void StartEx();
        Task StartAsync();
        Task StartAsync(CancellationToken token);
        void SendUpdate(params object[] param);
        void SendUpdate(object param);
        Task SendUpdateAsync(params object[] param);
        Task SendUpdateAsync(object param);
        bool WaitUpdate();
        void WaitUpdateEx();
        Task WaitUpdateAsync();
        Task WaitUpdateAsync(CancellationToken token);
        bool WaitComplete();
        void WaitCompleteEx();
        Task WaitCompleteAsync();
        Task WaitCompleteAsync(CancellationToken token);
        void Abort();
        void AbortEx();
        Task AbortAsync();
        Task AbortAsync(CancellationToken token);
        void Release();
        void ReleaseEx();
        Task ReleaseAsync();
        Task ReleaseAsync(CancellationToken token);
        void Validate();
    }

    public interface ICommandParser
    {
        /// <summary>
        /// Sets the command's operation when the command is one this parser serves.
        /// </summary>
        bool TryParse(IDispatcherCommand cmd);
    }

    public abstract class CommandParserBase : ICommandParser
    {
        public abstract bool TryParse(IDispatcherCommand cmd);
    }

    public static class DispatcherExtensions
    {
        public static void ThrowDispatcherNull(this IMessageDispatcher dispatcher)
        {
            if (dispatcher == null)
                throw new ArgumentNullException("dispatcher", "Dispatcher may not be null.");
        }

        public static void ThrowIfInvalidDispatcher(this IMessageDispatcher dispatcher)
        {
            dispatcher.ThrowDispatcherNull();
            if (!dispatcher.IsValid)
                throw new Exceptions.InvalidDispatcherException(dispatcher);
        }
    }

    /// <summary>
    /// Message dispatcher of a program: attach a connection, add the command parsers it serves and send requests.
    /// </summary>
    public class MessageDispatcher : MessageDispatcherBase
    {
        public MessageDispatcher()
        {
        }

        public MessageDispatcher(bool poolDispatch, bool poolProcess) : base(poolDispatch, poolProcess)
        {
        }
    }
}
