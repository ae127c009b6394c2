using System;
using SharedLib;
using SharedLib.Commands;
using SharedLib.Configuration;
using System.Runtime.InteropServices;
using Win32API.Modules;
using Win32API.Headers.Winbase;
using System.Management;

namespace SharedLib.Dispatcher.Operations
{
	public class SetComputerNameOperation : IOperationBase
	{
		public SetComputerNameOperation (IDispatcherCommand cmd) : base(cmd)
		{
			
		}

		public override void Execute ()
		{
			try {
				if(HasOpParametersCount(1))
				{
				string hostName = GetParameterAt<string> (1);
				RaiseStarted ();


						if (!Kernel32.SetComputerNameEx (Defenitions.COMPUTER_NAME_FORMAT.ComputerNamePhysicalDnsHostname, hostName)) {
							throw new System.ComponentModel.Win32Exception (Marshal.GetLastWin32Error ());
						}
						RaiseCompleted ();

				}
				else{
					RaiseInvalidParams ("Hostname");
				}
			} catch (Exception ex) {
				RaiseStateUpdate (OperationState.Failed, ex);
			}
		}
	}

	public class GetComputerNameOperation : IOperationBase
	{
		public GetComputerNameOperation (IDispatcherCommand cmd) : base(cmd)
		{

		}

		public override void Execute ()
		{
			RaiseStarted ();
			string machinename = System.Environment.MachineName;
			RaiseCompleted (machinename);
		}
	}
}
