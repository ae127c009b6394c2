using System;

using CoreLib;
using CoreLib.Application;
using SharedLib.Dispatcher;
using SharedLib.Messages;

using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace SharedLib.Commands
{
    [Serializable]
    public class CommandBase
    {
        int id;
        int sourceID;
        int destinationID;

        public CommandBase() { }

        public int SourceID
        {
            get { return sourceID; }
            set { sourceID = value; }
        }

        public int DestinationID
        {
            get { return destinationID; }
            set { destinationID = value; }
        }

        public int Id
        {
            get { return id; }
            set { id = value; }
        }
    }

    [Serializable]
    public class Command : CommandBase, IDispatcherCommand
    {
        CommandStates state;
        CommandStates responseStates;
        CommandType pcType;
        RequestsType prType;
        object pParams;
        int requestId;
        [NonSerialized]
        IOperation operation;

        [NonSerialized]
        IMessageDispatcher dispatcher;

        [OptionalField(VersionAdded = 1)]
        OperationState operationState;

        internal Command() { }

        public Command(IMessageDispatcher dispatcher)
            : this()
        {
            DispatcherExtensions.ThrowDispatcherNull(dispatcher);
            this.Dispatcher = dispatcher;
        }

        public Command(IDispatcherCommand cmd)
        {
            if (cmd == null)
                throw new ArgumentNullException("cmd");

            this.Id = cmd.Id;
            this.DestinationID = cmd.DestinationID;
            this.Dispatcher = cmd.Dispatcher;
            this.Params = cmd.Params;
            this.RequestID = cmd.RequestID;
            this.RequestType = cmd.RequestType;
            this.ResponseStates = cmd.ResponseStates;
            this.SourceID = cmd.SourceID;
            this.State = cmd.State;
            this.Type = cmd.Type;
            this.OperationState = cmd.OperationState;
        }

        [field: NonSerialized]
        public event StateChangeDelegate StateChange;
        public CommandStates State
        {
            get { return state; }
            set
            {
                state = value;
                UpdateState(value);
            }

        }

        public int RequestID
        {
            get { return requestId; }
            set
            {
                requestId = value;
            }
        }

        public CommandStates ResponseStates
        {
            get { return responseStates; }
            set { responseStates = value; }
        }

        public CommandType Type
        {
            get { return pcType; }
            set { pcType = value; }
        }

        public RequestsType RequestType
        {
            get { return prType; }
            set { prType = value; }
        }

        public OperationState OperationState
        {
            get { return operationState; }
            set { operationState = value; }
        }

        public object Params
        {
            get { return pParams; }
            set { pParams = value; }
        }

        public IOperation Operation
        {
            get
            {
                if (operation == null)
                    operation = new IOperationBase(this);
                return operation;
            }
            set
            {
                this.operation = value;
            }
        }

        public IMessageDispatcher Dispatcher
        {
            get { return dispatcher; }
            set { dispatcher = value; }
        }

        public object[] ParamsArray
        {
            get
            {
                object[] array = Params as object[];
                return array == null ? new object[0] : array;
            }
        }

        // Indicates whether command requires response based on its current state.
        public bool NeedsResponse
        {
            get { return ResponseStates.HasFlag(State); }
        }

        public T ParamsAs<T>()
        {
            return (T)Params;
        }

        public bool NeedsResponseToState(CommandStates newState)
        {
            return ResponseStates.HasFlag(newState);
        }

        public void UpdateState(CommandStates state, params object[] parameters)
        {
            this.state = state;
            if (StateChange != null)
            {
                Delegate[] delegates = StateChange.GetInvocationList();
                foreach (StateChangeDelegate d in delegates)
                    d.BeginInvoke(this, state, parameters, StateChangeCallBack, d);
            }
        }

        private void StateChangeCallBack(IAsyncResult result)
        {
            StateChangeDelegate stateDelegate = result.AsyncState as StateChangeDelegate;
            try
            {
                stateDelegate.EndInvoke(result);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("State Change Callback error {0}", ex));
            }
        }

        public override string ToString()
        {
            return string.Format("Command Type {0} Request Type {1}.", Type.ToString(), RequestType.ToString());
        }
    }
}
