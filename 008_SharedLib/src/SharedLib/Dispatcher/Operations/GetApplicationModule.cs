using System;
using SharedLib;
using SharedLib.Commands;
using CoreLib.Tools;
using NetLib;
using CoreLib.Common;
using CoreLib;
using CoreLib.Security.Utility;
using CoreLib.Serialization;
using CoreLib.Service;
using SharedLib.Configuration;

namespace SharedLib.Dispatcher.Operations
{
	public class GetApplicationModule: IOperationBase{
		public GetApplicationModule (IDispatcherCommand cmd) : base(cmd)
		{

		}

		public override void Execute ()
		{
			try {
				RaiseStarted ();
				
				ApplicationModule m = new ApplicationModule (true);
				
				RaiseCompleted (m);
			} catch (Exception ex) {
				RaiseFailed (ex);
			}
		}
	}
}
