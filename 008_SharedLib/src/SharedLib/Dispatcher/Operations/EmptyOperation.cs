using SharedLib.Commands;

namespace SharedLib.Dispatcher.Operations
{
	public class EmptyOperation : IOperationBase
	{
		public EmptyOperation (IDispatcherCommand cmd) : base(cmd)
		{
			
		}

		public override void Execute ()
		{
			RaiseStarted ();
			RaiseCompleted ();
		}
	}
}
