using System;
using System.Net.Sockets;
using System.Timers;
using System.Runtime.Remoting.Messaging;
using CoreLib;
using SharedLib.Dispatcher.Operations;
using SharedLib.Commands;
using SharedLib;
using NetLib.Crypto;
using NetLib;
using SharedLib.Dispatcher;

namespace SharedLib.Dispatcher
{
	public class ProxyDispatcher : SharedLib.Dispatcher.MessageDispatcherBase
	{
		public ProxyDispatcher (MessageDispatcherBase parent, int destId)
		{
			parent.ThrowDispatcherNull ();
			this.DestinationId = destId;
			this.ParentDispatcher = parent;
			this.ParentDispatcher.ConnectionStateChanged += this.OnParentDispatcherConnectionStateChanged;
			this.ParentDispatcher.ConnectionAttached += this.OnParentDispatcherConnectionAttached;
			this.ParentDispatcher.ConnectionDetached += this.OnParentDispatcherConnectionDetached;


		}
		void OnParentDispatcherConnectionDetached (NetLib.IConnection connection)
		{
			
		}
		void OnParentDispatcherConnectionAttached (NetLib.IConnection connection)
		{
			
		}
		void OnParentDispatcherConnectionStateChanged (SharedLib.Dispatcher.IMessageDispatcher sender, bool connected)
		{
			if (!connected) {
				this.Reset (OperationState.Lost);
			}
		}
		public int DestinationId {
			get;
			protected set;
		}

		public MessageDispatcherBase ParentDispatcher {
			get;
			protected set;
		}

		public override int ProtocolVersion {
			get {
				return this.ParentDispatcher.ProtocolVersion;
			}
			protected set {
				base.ProtocolVersion = value;
			}
		}

		public override bool IsValid {
			get {
				return this.ParentDispatcher.IsValid;
			}
		}

		internal override int GetCommandId ()
		{
			return this.ParentDispatcher.GetCommandId ();
		}

		public override SharedLib.Commands.IDispatcherCommand GetCommand (SharedLib.Commands.CommandType cmdtype, SharedLib.Commands.RequestsType reqtype, SharedLib.Commands.CommandStates resstates, bool transitional, int destId = 0, object parameters = null)
		{
			var cmd = base.GetCommand (cmdtype, reqtype, resstates, transitional, destId, parameters);
			cmd.DestinationID = this.DestinationId;
			return cmd;
		}

		protected override void OnSend (SharedLib.Commands.IDispatcherCommand cmd)
		{
			this.ParentDispatcher.Send (cmd);
		}

		protected override void OnDispatch (byte[] data)
		{
			throw new NotSupportedException ();
		}

		protected override void OnConnectionAttaching (NetLib.IConnection connection)
		{
			throw new NotSupportedException ();
		}

		protected override void OnConnectionDetaching (NetLib.IConnection connection)
		{
			throw new NotSupportedException ();
		}
	}
}
