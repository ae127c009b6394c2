using System;
using SharedLib.Commands;
using System.Management;
using Win32API.Modules;
using Win32API.Headers.Winbase;
using System.Net.NetworkInformation;

namespace SharedLib.Dispatcher.Operations
{
	public class GetMacAddressOperation : IOperationBase
	{
		public GetMacAddressOperation (IDispatcherCommand cmd) : base(cmd)
		{
			
		}

		public override void Execute ()
		{
			try {
				
					RaiseStarted ();
					string addr = SharedFunctions.GetLocalMacAddress();
					RaiseCompleted (addr);
				
			} catch (Exception ex) {
				RaiseFailed (ex);
			}
		}
	}
}
