using System;
using CoreLib;
using SharedLib.Commands;
using System.Windows.Forms;
using Win32API.Modules;
using Win32API.Headers.Winbase;

namespace SharedLib.Dispatcher.Operations
{
	public class PowerManagementOperation : IOperationBase
	{
		public PowerManagementOperation (IDispatcherCommand cmd) : base(cmd)
		{
			
		}

		public override void Execute ()
		{
			try {
				if (Command.ParamsArray.Length >= 2) {
					PowerStates ps = GetParameterAt<PowerStates> (0);
					bool force = GetParameterAt<bool> (1);
					bool result = false;
					RaiseStarted ();
					switch (ps) {
					case PowerStates.Reboot:
						result = CoreLib.Tools.PowerTool.Reboot (force);
						break;
					case PowerStates.Shutdown:
						result = CoreLib.Tools.PowerTool.Shutdown (force);
						break;
					case PowerStates.Sleep:
						result = Application.SetSuspendState (PowerState.Suspend, force, false);
						break;
					case PowerStates.Hibernate:
						result = Application.SetSuspendState (PowerState.Hibernate, force, false);
						break;
					default:
						RaiseStateUpdate (OperationState.InvalidParams);
						return;
					}

					RaiseCompleted (result);
				} else {
					RaiseInvalidParams ("Count");
				}
			} catch (Exception ex) {
				RaiseFailed (ex);
			}
		}
	}
}
