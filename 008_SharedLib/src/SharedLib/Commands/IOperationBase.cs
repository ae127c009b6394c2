using System;
using SharedLib.Dispatcher;

namespace SharedLib.Commands
{
    /// <summary>
    /// Base of every operation. A command's own operation (the requesting side) is a plain instance of this class;
    /// the serving side's operations derive from it and report their progress with the Raise methods.
    /// </summary>
    public class IOperationBase : IOperation
    {
        private OperationState state;

        public IOperationBase(IDispatcherCommand command)
        {
            if (command == null)
                throw new ArgumentNullException("command");
            Command = command;
        }

        public event OperationStateDelegate StateChange;
        public event OperationUpdateDelegate OperationUpdate;

        public IDispatcherCommand Command { get; private set; }

        public IMessageDispatcher Dispatcher
        {
            get { return Command.Dispatcher; }
        }

        /// <summary>
        /// Gets or sets the state; a new state is raised to the listeners.
        /// </summary>
        public OperationState State
        {
            get { return state; }
            set
            {
                if (state != value)
                    RaiseStateUpdateWithParam(value, null);
            }
        }

        public virtual void Execute()
        {
        }

        public virtual void Update(params object[] parameters)
        {
        }

        public virtual void Abort()
        {
        }

        public virtual void Release()
        {
        }

        public void RaiseOperationUpdate(params object[] parameters)
        {
            RaiseOperationUpdateWithParam(parameters);
        }

        public void RaiseOperationUpdateWithParam(object parameter)
        {
            OperationUpdate?.Invoke(this, parameter);
        }

        public void RaiseStateUpdate(OperationState state, params object[] parameters)
        {
            RaiseStateUpdateWithParam(state, parameters);
        }

        public void RaiseStateUpdateWithParam(OperationState state, object parameter)
        {
            this.state = state;
            StateChange?.Invoke(this, state, parameter);
        }

        protected void RaiseStarted()
        {
            RaiseStateUpdate(OperationState.Begin);
        }

        protected void RaiseCompleted(params object[] result)
        {
            RaiseStateUpdate(OperationState.Completed, result);
        }

        protected void RaiseFailed(Exception ex)
        {
            RaiseStateUpdate(OperationState.Failed, ex);
        }

        protected void RaiseInvalidParams(string parameterName = null)
        {
            RaiseStateUpdate(OperationState.InvalidParams, parameterName);
        }

        /// <summary>
        /// Gets whether the command carries at least the given number of parameters.
        /// </summary>
        protected bool HasParamsCount(int count)
        {
            return Command.ParamsArray.Length >= count;
        }

        /// <summary>
        /// Gets whether the command carries at least the given number of parameters after its operation code (the first parameter).
        /// </summary>
        protected bool HasOpParametersCount(int count)
        {
            return Command.ParamsArray.Length - 1 >= count;
        }

        protected T GetParameterAt<T>(int index)
        {
            return (T)Command.ParamsArray[index];
        }
    }
}
