using System;
using SharedLib.Commands;
using CoreLib.Registry;

namespace SharedLib.Dispatcher.Operations
{
	public class InstallRegistryString : IOperationBase
	{
		public InstallRegistryString (IDispatcherCommand cmd) : base(cmd)
		{

		}

		public override void Execute ()
		{
			try {
				if (HasParamsCount (2)) {
					string path = (string)this.Command.ParamsArray [1];
					RaiseStarted ();


					var reg = new CoreRegistryFile ();
					reg.LoadFromString (path);
					reg.Import ();

					RaiseCompleted ();
				} else {
					RaiseInvalidParams ("Count");
				}
			} catch (Exception ex) {
				RaiseStateUpdate (OperationState.Failed, ex);
			}
		}
	}
}
