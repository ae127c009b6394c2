using System;
using SharedLib.Commands;
using System.Threading.Tasks;
using System.Threading;
using SharedLib.Dispatcher.Exceptions;

namespace SharedLib.Dispatcher
{

	public class SyncOperation : ISyncOperation
	{
		private IDispatcherCommand command;
		private IMessageDispatcher dispatcher;
		private ManualResetEventSlim updateResetEvent = new ManualResetEventSlim (false);
		private ManualResetEventSlim startResetEvent = new ManualResetEventSlim (false);
		private ManualResetEventSlim completeResetEvent = new ManualResetEventSlim (false);
		private ManualResetEventSlim abortResetEvent = new ManualResetEventSlim (false);
		private ManualResetEventSlim releaseResetEvent = new ManualResetEventSlim (false);
		private int timeout = 60000;
		private TimeSpan waitSpan;
		private object[] data;
		private object dataObject;

		public SyncOperation (IDispatcherCommand cmd, int timeout, IMessageDispatcher dispatcher)
		{
			if (cmd == null) {
				throw new ArgumentNullException ("cmd", "Command may not be null");
			}
			dispatcher.ThrowDispatcherNull();
			Dispatcher = dispatcher;
			Command = cmd;
			Timeout = timeout;
			cmd.Operation.OperationUpdate += OnOperationUpdate;
			cmd.Operation.StateChange += OnOperationStateChange;
			cmd.StateChange += OnCommandStateChange;
		}


		private ManualResetEventSlim UpdateResetEvent {
			get {
				return updateResetEvent;
			}
		}

		private ManualResetEventSlim CompleteResetEvent {
			get {
				return completeResetEvent;
			}
		}

		private ManualResetEventSlim StartResetEvent {
			get {
				return startResetEvent;
			}
		}

		private ManualResetEventSlim AbortResetEvent {
			get {
				return abortResetEvent;
			}
		}

		private ManualResetEventSlim ReleaseResetEvent {
			get { return releaseResetEvent; }
		}

		private TimeSpan WaitSpan {
			get {
				return waitSpan;
			}
			set {
				waitSpan = value;
			}
		}

		public int Timeout {
			get {
				return timeout;
			}
			set {
				timeout = value;
				WaitSpan = (value > 0) ? TimeSpan.FromMilliseconds (value) : TimeSpan.FromMilliseconds (-1);
			}
		}

		public IDispatcherCommand Command {
			get {
				return command;
			}
			protected set {
				command = value;
			}
		}

		public object[] Data {
			get { 
				var arr = dataObject as object[];
				return arr == null ? new object[0] : arr;
			}
			protected set { 
				data = value; 
			}
		}

		public object DataObject {
			get {
				return dataObject;
			}
			protected set {
				dataObject = value;
			}
		}

		public IMessageDispatcher Dispatcher {
			get {
				return dispatcher;
			}
			protected set {
				dispatcher = value;
			}
		}

		public bool IsStarted {
			get;
			protected set;
		}

		public bool IsCompleted {
			get;
			protected set;
		}

		public bool IsReleased {
			get;
			protected set;
		}

		public bool IsAborted {
			get;
			protected set;
		}

		public bool IsFailed {
			get;
			protected set;
		}

		protected void OnOperationUpdate (IOperation sender, object parameters)
		{
			DataObject = parameters;
			UpdateResetEvent.Set ();
		}

		protected void OnOperationStateChange (IOperation sender, OperationState state, object parameters)
		{
			DataObject = parameters;
			switch (state) {
			case OperationState.Begin: 
				IsStarted = true;
				StartResetEvent.Set ();
				break;
			case OperationState.End: 
				IsStarted = false;
				IsCompleted = true;
				StartResetEvent.Set ();
				CompleteResetEvent.Set ();
				break;
			case OperationState.Update: 
				UpdateResetEvent.Set ();
				break;
			case OperationState.Aborted: 
				IsStarted = false;
				IsAborted = true;
				SetBaseHandles ();
				AbortResetEvent.Set ();
				break;
			case OperationState.Released: 
				IsStarted = false;
				IsReleased = true;
				SetBaseHandles ();
				ReleaseResetEvent.Set ();
				break;
			case OperationState.Lost:
			case OperationState.NotAvailable:
			case OperationState.InvalidParams:
			case OperationState.Failed:
			case OperationState.Cancelled:
			case OperationState.Timeout:
				IsFailed = (state == OperationState.Failed || state == OperationState.InvalidParams);
				IsStarted = false;
				SetAllHandles ();
				break;
			}
		}

		protected void OnCommandStateChange (IDispatcherCommand sender, CommandStates state, params object[] parameters)
		{
			DataObject = parameters;
			switch (state) {
			case CommandStates.Unauthorized:
			case CommandStates.Unrecognized:
			case CommandStates.RequestNotFound:
			case CommandStates.InvalidParams:
			case CommandStates.NotRecognized:
			case CommandStates.NotSupported:
			case CommandStates.Failed:
				SetAllHandles ();
				break;
			}
		}


		public void Start ()
		{
			
			try {
				Dispatcher.Send (Command);
			} catch (Exception ex) {
				throw new SharedLib.Dispatcher.Exceptions.OperationException ("Operation could not be started", ex);
			}
		}

		public void StartEx ()
		{
			this.Start ();
			if (!StartResetEvent.Wait (WaitSpan)) {
				ThrowTimedOut ();
			}
			StartResetEvent.Reset ();
			Validate ();

		}

		public Task StartAsync ()
		{
			return this.StartAsync (CancellationToken.None);
		}

		public Task StartAsync (CancellationToken token)
		{
			return Task.Factory.StartNew (() => {
				this.Start ();
				try {
					if (!StartResetEvent.Wait (this.WaitSpan, token)) {
						ThrowTimedOut ();
					}
				} catch (OperationCanceledException) {
					throw;
				}
				StartResetEvent.Reset ();
				this.Validate ();
			}, token);
		}

		public void SendUpdate (params object[] param)
		{
			var cmd = Dispatcher.GetResponseCommand (Command, CommandStates.All, param);
			try {
				cmd.ResponseStates = CommandStates.All;
				cmd.DestinationID = Command.DestinationID;
				cmd.SourceID = Command.SourceID;
				cmd.RequestType = RequestsType.Update;
				Dispatcher.Send (cmd);
			} catch (Exception ex) {
				throw new SharedLib.Dispatcher.Exceptions.OperationException ("Operation could not be updated", ex);
			}
		}

		public Task SendUpdateAsync (params object[] param)
		{
			return Task.Factory.StartNew (() => {
				this.SendUpdate (param);
			});

		}

		public void SendUpdate (object param)
		{
			var cmd = Dispatcher.GetResponseCommandWithParam (Command, CommandStates.All, param);
			try {
				cmd.ResponseStates = CommandStates.All;
				cmd.DestinationID = Command.DestinationID;
				cmd.SourceID = Command.SourceID;
				cmd.RequestType = RequestsType.Update;
				Dispatcher.Send (cmd);
			} catch (Exception ex) {
				throw new SharedLib.Dispatcher.Exceptions.OperationException ("Operation could not be updated", ex);
			}
		}

		public Task SendUpdateAsync (object param)
		{
			return Task.Factory.StartNew (() => {
				this.SendUpdate (param);
			});
		}

		public bool WaitUpdate ()
		{
			var res = this.UpdateResetEvent.Wait (WaitSpan);
			UpdateResetEvent.Reset ();
			return res;
		}

		public void WaitUpdateEx ()
		{
			
			if (!UpdateResetEvent.Wait (WaitSpan)) {
				ThrowTimedOut ();
			}
			UpdateResetEvent.Reset ();
			Validate ();
		}

		public Task WaitUpdateAsync ()
		{
			return this.WaitUpdateAsync (CancellationToken.None);
		}

		public Task WaitUpdateAsync (CancellationToken token)
		{
			return Task.Factory.StartNew (() => {
				try {
					if (!UpdateResetEvent.Wait (WaitSpan, token)) {
						ThrowTimedOut ();
					}
				} catch (OperationCanceledException) {
					throw;
				}
				UpdateResetEvent.Reset ();
				this.Validate ();
			}, token);
		}

		public bool WaitComplete ()
		{
			var res = CompleteResetEvent.Wait (WaitSpan);
			CompleteResetEvent.Reset ();
			return res;
		}

		public void WaitCompleteEx ()
		{
			
			if (!CompleteResetEvent.Wait (WaitSpan)) {
				ThrowTimedOut ();
			}
			CompleteResetEvent.Reset ();
			Validate ();
		}

		public Task WaitCompleteAsync ()
		{
			return this.WaitCompleteAsync (CancellationToken.None);
		}

		public Task WaitCompleteAsync (CancellationToken token)
		{
			return Task.Factory.StartNew (() => {
				if (!CompleteResetEvent.Wait (WaitSpan, token)) {
					ThrowTimedOut ();
				}
				CompleteResetEvent.Reset ();
				this.Validate ();
			}, token);
		}

		public void Abort ()
		{
			var cmd = Dispatcher.GetResponseCommand (Command, CommandStates.All);
			try {
				cmd.DestinationID = Command.DestinationID;
				cmd.SourceID = Command.SourceID;
				cmd.RequestType = RequestsType.Abort;
				Dispatcher.Send (cmd);
			} catch (Exception ex) {
				throw new SharedLib.Dispatcher.Exceptions.OperationException ("Operation could not be aborted", ex);
			}
		}

		public void AbortEx ()
		{
			Abort ();
			
			if (!AbortResetEvent.Wait (WaitSpan)) {
				ThrowTimedOut ();
			}
			AbortResetEvent.Reset ();
			Validate ();
		}

		public Task AbortAsync ()
		{
			return this.AbortAsync (CancellationToken.None);
		}

		public Task AbortAsync (CancellationToken token)
		{
			return Task.Factory.StartNew (() => {
				Abort ();
				try {
					if (!AbortResetEvent.Wait (WaitSpan, token)) {
						ThrowTimedOut ();
					}
				} catch (OperationCanceledException) {
					throw;
				}
				AbortResetEvent.Reset ();
				Validate ();
			}, token);
		}

		public void Release ()
		{
			var cmd = Dispatcher.GetResponseCommand (Command, CommandStates.All);
			try {
				cmd.DestinationID = Command.DestinationID;
				cmd.SourceID = Command.SourceID;
				cmd.RequestType = RequestsType.Release ;
				Dispatcher.Send (cmd);
			} catch (Exception ex) {
				throw new SharedLib.Dispatcher.Exceptions.OperationException ("Operation could not be released", ex);
			}
		}

		public void ReleaseEx ()
		{
			Release ();
			
			if (!ReleaseResetEvent.Wait (WaitSpan)) {
				ThrowTimedOut ();
			}
			ReleaseResetEvent.Reset ();
			Validate ();
		}

		public Task ReleaseAsync ()
		{
			return this.ReleaseAsync (CancellationToken.None);
		}

		public Task ReleaseAsync (CancellationToken token)
		{
			return Task.Factory.StartNew (() => {
				Release ();
				try {
					if (!ReleaseResetEvent.Wait (WaitSpan, token)) {
						ThrowTimedOut ();
					}
				} catch (OperationCanceledException) {
					throw;
				}
				ReleaseResetEvent.Reset ();
				Validate ();
			}, token);
		}

		private void SetBaseHandles ()
		{
			UpdateResetEvent.Set ();
			CompleteResetEvent.Set ();
		}

		private void SetAllHandles ()
		{
			ReleaseResetEvent.Set ();
			AbortResetEvent.Set ();
			UpdateResetEvent.Set ();
			StartResetEvent.Set ();
			CompleteResetEvent.Set ();
		}

		private void ThrowTimedOut ()
		{
			throw new OperationTimeoutException ("Operation timed out.", Timeout, Command);
		}

		public void Validate ()
		{
			switch (Command.Operation.State) {
				case OperationState.Failed: 
					if (Data.Length > 0 && Data [0] is Exception) {
						throw Data [0] as Exception;
					} else if (Data.Length > 0 && Data [0] is string) {
						throw new Exception (Data [0] as string);
					}
					throw new Exception ("Unspecified exception occurred");
				case OperationState.InvalidParams:
					throw new InvalidParametersException (Data.Length > 0 ? Data [0] as string : "Unspecified");

				case OperationState.Lost:
				case OperationState.NotAvailable:
					throw new ConnectionLostException ("Connection to remote host was lost");
			}
			switch (Command.State) {
				case CommandStates.NotSupported: 
					throw new OperationNotSupportedException ("Operation not supported");
				case CommandStates.InvalidParams: 
					throw new InvalidParametersException ();
				case CommandStates.RequestNotFound: 
					throw new RequestNotFoundException ();
				case CommandStates.Unrecognized: 
					throw new UnhandledOperationException (Data.Length > 0 ? Data [0] as Exception : null);
				case CommandStates.NotRecognized: 
					throw new CommandUnrecognizedException ("Command not recognized", Command);
				case CommandStates.Unauthorized: 
					throw new UnauthorizedAccessException ("Unauthorized Access", Data.Length > 0 ? Data [0] as Exception : null);

			}
		}
	}
}
