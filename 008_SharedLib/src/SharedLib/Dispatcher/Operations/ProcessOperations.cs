using System;
using System.Diagnostics;
using CoreLib.Diagnostics;
using SharedLib.Commands;

namespace SharedLib.Commands
{
	/// <summary>
	/// Process requests: a System command with this code first and the process id second.
	/// </summary>
	public enum ProcessOperations
	{
		GetModuleInfo,
		Kill,
	}
}

namespace SharedLib.Dispatcher.Operations
{
	public class ProcessCommandParser : CommandParserBase
	{
		public override bool TryParse (IDispatcherCommand cmd)
		{
			if (cmd.Type != CommandType.System || cmd.ParamsArray.Length < 1 || !(cmd.ParamsArray [0] is ProcessOperations)) {
				return false;
			}

			switch ((ProcessOperations)cmd.ParamsArray [0]) {
			case ProcessOperations.GetModuleInfo:
				cmd.Operation = new GetProcessModuleOperation (cmd);
				return true;

			case ProcessOperations.Kill:
				cmd.Operation = new KillProcessOperation (cmd);
				return true;
			}

			return false;
		}
	}

	public class GetProcessModuleOperation : IOperationBase
	{
		public GetProcessModuleOperation (IDispatcherCommand cmd) : base(cmd)
		{

		}

		public override void Execute ()
		{
			try {
				if (HasOpParametersCount (1)) {
					int processId = GetParameterAt<int> (1);
					RaiseStarted ();
					ICoreProcessModule module = new CoreProcessModule (processId);
					RaiseCompleted (module);
				} else {
					RaiseInvalidParams ("ProcessId");
				}
			} catch (Exception ex) {
				RaiseFailed (ex);
			}
		}
	}

	public class KillProcessOperation : IOperationBase
	{
		public KillProcessOperation (IDispatcherCommand cmd) : base(cmd)
		{

		}

		public override void Execute ()
		{
			try {
				if (HasOpParametersCount (1)) {
					int processId = GetParameterAt<int> (1);
					RaiseStarted ();
					using (Process process = Process.GetProcessById (processId)) {
						process.Kill ();
					}
					RaiseCompleted ();
				} else {
					RaiseInvalidParams ("ProcessId");
				}
			} catch (Exception ex) {
				RaiseFailed (ex);
			}
		}
	}
}
