using SharedLib.Dispatcher;

namespace SharedLib.Commands
{
    public interface IDispatcherCommand
    {
        event StateChangeDelegate StateChange;

        int Id { get; set; }
        int SourceID { get; set; }
        int DestinationID { get; set; }
        int RequestID { get; set; }
        CommandStates State { get; set; }
        CommandStates ResponseStates { get; set; }
        CommandType Type { get; set; }
        RequestsType RequestType { get; set; }
        OperationState OperationState { get; set; }
        object Params { get; set; }
        object[] ParamsArray { get; }
        IOperation Operation { get; set; }
        IMessageDispatcher Dispatcher { get; set; }
        bool NeedsResponse { get; }

        T ParamsAs<T>();
        bool NeedsResponseToState(CommandStates newState);
        void UpdateState(CommandStates state, params object[] parameters);
    }

    public interface IOperation
    {
        event OperationStateDelegate StateChange;
        event OperationUpdateDelegate OperationUpdate;

        IDispatcherCommand Command { get; }
        OperationState State { get; set; }

        void Execute();
        void Update(params object[] parameters);
        void Abort();
        void Release();
        void RaiseOperationUpdate(params object[] parameters);
        void RaiseOperationUpdateWithParam(object parameter);
        void RaiseStateUpdate(OperationState state, params object[] parameters);
        void RaiseStateUpdateWithParam(OperationState state, object parameter);
    }
}
