using System;
using SharedLib.Commands;

namespace SharedLib.Dispatcher.Operations
{
	public class GetOsInfoOperation : IOperationBase
	{
		public GetOsInfoOperation (IDispatcherCommand cmd) : base(cmd)
		{
			
		}

		public override void Execute ()
		{
			try {
				RaiseStarted ();
				CoreLib.Tools.OperatingSystemInfo osinfo = new CoreLib.Tools.OperatingSystemInfo ();
				RaiseCompleted (osinfo);
			} catch (Exception ex) {
				RaiseFailed (ex);
			}
		}

	}
}
