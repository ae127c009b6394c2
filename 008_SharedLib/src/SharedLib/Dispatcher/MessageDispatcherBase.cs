/*
 * Exchanges commands with one remote endpoint over an IConnection. Outgoing commands are framed
 * either as a fixed binary layout (protocol 1) or as one Transformation-serialized object (any
 * other version), then gzip-compressed when a compression level is set. Received bytes go through
 * OnConnectionReceived to OnDispatch, which decompresses and decodes them, then either hands them
 * to DispatcherPool or to OnProcessCommand, which acts on the RequestType. Requests received from
 * the peer are kept in the incoming table, and their operation events send states back. Commands
 * made by GetCommand stay in the outgoing table until a final state arrives. negLock keeps format
 * changes from interleaving with encoding and decoding, and opLock serializes attach and detach.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IntegrationLib;
using NetLib;
using SharedLib.Commands;
using SharedLib.Dispatcher.Exceptions;
using CoreLib;
using TransformLib;
using TransformLib.Compression;
using System.Runtime.Remoting.Metadata.W3cXsd2001;

namespace SharedLib.Dispatcher
{
	public abstract class MessageDispatcherBase : PropertyChangedNotificator, IMessageDispatcher
	{
		/// <summary>
		/// Invoked for Authenticate requests with the header dictionary and this dispatcher. While
		/// it is null, such requests are rejected as OperationNotSupported.
		/// </summary>
		public UserAuthDelegate AuthHandler;

		/// <summary>
		/// Requests received from the peer, keyed by their command Id. The dictionary object itself
		/// is also the lock for every access.
		/// </summary>
		private Dictionary<int, IDispatcherCommand> inCommands;
		/// <summary>
		/// Commands this side created and still expects replies for, keyed by Id. Also used as its
		/// own lock.
		/// </summary>
		private Dictionary<int, IDispatcherCommand> outCommands;
		private int protocolVersion;
		private int compressionLevel;
		private int id;
		/// <summary>
		/// Shared counter behind GetCommandId. It starts at 0, so the first id handed out is 1.
		/// </summary>
		private int commandId;
		private IConnection connection;
		private List<ICommandParser> parsers;
		private string hostName;
		private bool poolDispatch;
		private bool poolProcess;
		private IPrincipal principal;
		/// <summary>
		/// Milliseconds, so 60 seconds unless changed.
		/// </summary>
		private int defaultTimeout = 60000;
		protected Object opLock = new object();
		/// <summary>
		/// Held while protocol version or compression level is read for encoding or decoding, and
		/// while the peer's change request is answered and applied, so one message never mixes two
		/// formats.
		/// </summary>
		protected Object negLock = new object();

		/// <summary>
		/// Operation Execute, Update, Abort and Release run on this factory, so a long operation
		/// does not block the receive path.
		/// </summary>
		private TaskFactory taskFactory = 
			new TaskFactory(TaskCreationOptions.PreferFairness, TaskContinuationOptions.None);
		
		/// <summary>
		/// Four ASCII bytes that open every protocol 1 frame; OnDispatch rejects frames that lack
		/// them unless the serialized prefix matches.
		/// </summary>
		public static readonly byte[] PROTO_HEADER = Encoding.ASCII.GetBytes("GTTP");		
		/// <summary>
		/// Compared against the start of a message or payload to decide whether it holds
		/// Transformation-serialized data instead of plain bytes.
		/// </summary>
		public static readonly byte[] BINARY_SER_HEADER = new byte[] { 0, 1, 0, 0, 0, 255, 255, 255, 255 };
		public static readonly byte[] GZIP_HEADER = new byte[] {0x1f, 0x8b};
		/// <summary>
		/// Frame header: 4 magic bytes, a 4-byte protocol version, then a 4-byte parameter length,
		/// giving 12.
		/// </summary>
		public static readonly int BINARY_COMMAND_HEADER_SIZE = 12;
		/// <summary>
		/// Fixed command block written by CommandToBinary and read by CommandFromBinary.
		/// </summary>
		public static readonly int BINARY_COMMAND_SIZE = 30;
		/// <summary>
		/// 12 + 30 = 42, the smallest valid protocol 1 frame; parameter bytes start at this offset.
		/// </summary>
		public static readonly int BINARY_COMMAND_SIZE_WITH_HEADER = BINARY_COMMAND_SIZE + BINARY_COMMAND_HEADER_SIZE;
		public static readonly int GZIP_HEADER_LENGTH = GZIP_HEADER.Length;
		
		protected MessageDispatcherBase()
		{
			// Every constructor chains here, so each dispatcher is registered with DispatcherPool
			// before any property is set.
			DispatcherPool.OnCreate(this);
		}

		protected MessageDispatcherBase(bool poolDispatch)
			: this()
		{
			PoolDispatch = poolDispatch;
		}

		protected MessageDispatcherBase(bool poolDispatch, bool poolProcess)
			: this()
		{
			PoolDispatch = poolDispatch;
			PoolProcess = poolProcess;
		}		

		public event ConnectionDelegate ConnectionAttached;
		public event ConnectionDelegate ConnectionDetached;
		public event ConnectionStateDelegate ConnectionStateChanged;
		public event DispatcherExceptionDelegate DispatcherException;

		/// <summary>
		/// Gets or sets the current session principal.
		/// </summary>
		public IPrincipal Principal
		{
			get { return principal; }
			set { principal = value; }
		}

		/// <summary>
		/// Gets the unique id of the dispatcher.
		/// </summary>
		public int Id
		{
			get { return id; }
			internal set
			{
				id = value;
				RaisePropertyChanged("Id");
			}
		}

		/// <summary>
		/// Gets or sets the sockket connection.
		/// </summary>
		public IConnection Connection
		{
			// Creates a SocketConnection when none is set, so the getter never returns null, even
			// right after a detach.
			get { if (connection == null) { connection = new SocketConnection(); } return connection; }
			protected set
			{
				connection = value;
				RaisePropertyChanged("Connection");
			}
		}				
		
		/// <summary>
		/// Gets or seta the command timeout time in milliseconds.
		/// </summary>
		public int DefaultTimeout
		{
			get { return defaultTimeout; }
			set { defaultTimeout = value; RaisePropertyChanged("DefaultTimeout"); }
		}

		/// <summary>
		/// Gets the incoming commands.
		/// </summary>
		public Dictionary<int, IDispatcherCommand> IncomingCommands
		{
			get { if (inCommands == null) { inCommands = new Dictionary<int, IDispatcherCommand>(); } return inCommands; }
		}

		/// <summary>
		/// Gets the outgoing commands.
		/// </summary>
		public Dictionary<int, IDispatcherCommand> OutGoingCommands
		{
			get { if (outCommands == null) { outCommands = new Dictionary<int, IDispatcherCommand>(); } return outCommands; }
		}

		/// <summary>
		/// Gets a value whether this dispatcher is valid.
		/// </summary>
		public virtual bool IsValid
		{
			get
			{
				// Valid only while the current connection reports connected; a lazily created
				// connection counts as well.
				return Connection.IsConnected;
			}
		}

		/// <summary>
		/// Gets the host name for the connected endpoint.
		/// </summary>
		public string Hostname
		{
			get
			{
				// Reverse DNS runs only while no name is cached. Any failure, including a missing
				// socket or a non-IP endpoint, stores "Unresolved", and because that text is not
				// blank no further lookup is tried.
				if (String.IsNullOrWhiteSpace(hostName))
				{
					try
					{
						var host = Dns.GetHostEntry((Connection.Socket.RemoteEndPoint as IPEndPoint).Address);
						if (host != null)
						{
							hostName = host.HostName;
						}
					}
					catch
					{
						hostName = "Unresolved";
					}
				}

				return hostName;
			}
			protected set
			{
				hostName = value;
				RaisePropertyChanged("Hostname");
			}
		}

		/// <summary>
		/// Gets the command parsers.
		/// </summary>
		public virtual List<ICommandParser> Parsers
		{
			get { if (parsers == null) { parsers = new List<ICommandParser>(); } return parsers; }
		}

		/// <summary>
		/// Gets or sets whether this dispatcher should pool command process or just do it itself.
		/// </summary>
		public virtual bool PoolDispatch
		{
			get
			{
				return poolDispatch;
			}
			set
			{
				poolDispatch = value;
				RaisePropertyChanged("PoolDispatch");
			}
		}

		/// <summary>
		/// Gets or sets whether this dispatcher should pool command process or just do it itself.
		/// </summary>
		public virtual bool PoolProcess
		{
			get
			{
				return poolProcess;
			}
			set
			{
				poolProcess = value;
				RaisePropertyChanged("PoolProcess");
			}
		}		

		/// <summary>
		/// Gets the protocol version of this dispatcher.
		/// </summary>
		public virtual int ProtocolVersion
		{
			get { return protocolVersion; }
			protected set
			{
				// The old value is kept so OnProtocolChanged receives both values after the change
				// notification.
				var oldVersion = protocolVersion;
				protocolVersion = value;
				RaisePropertyChanged("ProtocolVersion");
				OnProtocolChanged(oldVersion, value);
			}
		}

		/// <summary>
		/// Gets the compression level of this dispatcher.
		/// </summary>
		public virtual int CompressionLevel
		{
			get { return compressionLevel; }
			protected set
			{
				// Same pattern as ProtocolVersion: notify, then call the hook with old and new
				// level.
				var oldLevel = compressionLevel;
				compressionLevel = value;
				RaisePropertyChanged("CompressionLevel");
				OnCompressionLevelChanged(oldLevel, value);
			}
		}

		/// <summary>
		/// Gets whether compression is currently in use.
		/// </summary>
		public bool IsCompressionEnabled
		{
			// Level 0 disables compression; -1 (default) and 1 through 9 all enable it.
			get { return CompressionLevel != 0; }
		}

		/// <summary>
		/// Called when data is recieved from endpoint.
		/// </summary>
		protected virtual void OnDispatch(byte[] data)
		{
			// cmd stays null if decoding fails, and the catch blocks below pass it to
			// RaiseException in that state.
			IDispatcherCommand cmd = null;
			byte[] raw = null;
			bool isBinary = false;
			try
			{
				try
				{
					// Decompression and format choice must use the same settings the peer used.
					// Holding negLock stops a concurrent negotiation from switching them
					// mid-decode.
					lock (negLock)
					{						
						try
						{
							// Data is treated as compressed only when this side has a non-zero
							// level, so both ends must agree on the level.
							raw = IsCompressionEnabled ? GzipCompression.GzipDecompress(data) : data;
						}
						catch
						{
							throw;
						}
						switch (ProtocolVersion)
						{
							case 1:
								// A protocol 1 frame shorter than 42 bytes cannot hold header and
								// command block. The exception is wrapped below as a
								// DispatcherException.
								if (raw.Length < BINARY_COMMAND_SIZE_WITH_HEADER )
								{
									throw new ArgumentException("Message data size to small");
								}
								var header = new byte[PROTO_HEADER.Length];
								Buffer.BlockCopy(raw, 0, header, 0, PROTO_HEADER.Length);
								// A frame without the magic bytes is still accepted if it starts
								// with the serialized prefix. It then jumps to the serialized
								// branch, so a protocol 1 dispatcher can still read whole-object
								// messages.
								if (!header.UnSafeEquals(PROTO_HEADER))
								{
									if (raw.Length >= BINARY_SER_HEADER.Length)
									{
										var serHeader = new byte[BINARY_SER_HEADER.Length];
										Buffer.BlockCopy(raw, 0, serHeader, 0, BINARY_SER_HEADER.Length);

										if (serHeader.UnSafeEquals(BINARY_SER_HEADER))
										{
											goto serialized;
										}
									}

									throw new ArgumentException(String.Format("Invalid message data header.\nExpected {0} got {1} " +
															"(Raw command size {2})", new SoapHexBinary(PROTO_HEADER), new SoapHexBinary(header),
															raw.Length));
								}

								// The 30-byte command block sits right after the 12-byte frame
								// header.
								cmd = CommandFromBinary(raw,BINARY_COMMAND_HEADER_SIZE);
								isBinary = true;

							break;
							// Covers version 0 and any other value: the whole message is one
							// serialized command.
							default:							
								
							serialized:

								try
								{
									cmd = Transformation.DeSerialize<IDispatcherCommand>(raw);
								}
								catch
								{
									throw;
								}
							break;

						}
					}
				}
				catch (Exception ex)
				{
					// Any decode failure, including bad gzip data, reaches the outer handler as a
					// DispatcherException and is raised unchanged. No state reply is sent because
					// no command was decoded.
					throw new Exceptions.DispatcherException("Could not process command data.", ex);
				}

				try
				{
					// Commands addressed to another dispatcher id go to the pool with the full
					// decompressed frame before the payload is extracted. Destination 0, which
					// GetCommand uses by default, always stays here.
					if (PoolDispatch && !(cmd.DestinationID == Id || cmd.DestinationID == 0))
					{
						DispatcherPool.OnPoolDispatch(this, cmd, raw);
						return;
					}
					else
					{
						cmd.Dispatcher = this;
					}

					byte[] cdata = null;
					int cLength = 0;
					lock (negLock)
					{
						if (isBinary)
						{
							
							// The parameter length sits at frame offset 8. For example, a 142-byte
							// frame holding 100 there yields a 100-byte payload copied from offset
							// 42.
							cLength = BitConverter.ToInt32(raw, 8);
							if (cLength > 0)
							{
								cdata = new byte[cLength];
								Buffer.BlockCopy(raw, BINARY_COMMAND_SIZE_WITH_HEADER, cdata, 0, cLength);
							}
						}
					}

					if (cdata != null)
					{
						try
						{
							bool isSerialized = false;
							// Only payloads longer than the prefix are checked. Shorter or
							// non-matching payloads become Params as a raw byte array.
							if (cLength > BINARY_SER_HEADER.Length)
							{
								var serHeader = new byte[BINARY_SER_HEADER.Length];
								Buffer.BlockCopy(cdata, 0, serHeader, 0, BINARY_SER_HEADER.Length);
								isSerialized = serHeader.UnSafeEquals(BINARY_SER_HEADER);
							}
							if (isSerialized)
							{
								cmd.Params = Transformation.DeSerialize(cdata);
							}
							else
							{
								cmd.Params = cdata;
							}
						}
						catch (SerializationException ex)
						{
							throw new CommandUnrecognizedException("Could not deserialize command parameters.", ex);
						}
					}

					// Same destination test as PoolDispatch; the decoded command with its
					// parameters is handed to the pool instead of processed here.
					if (PoolProcess && !(cmd.DestinationID == Id || cmd.DestinationID == 0))
					{
						DispatcherPool.OnPoolProcess(this, cmd);
					}
					else
					{
						OnProcessCommand(cmd);
					}
				}
				catch (Exception ex)
				{
					// The exception type picks the CommandStates value reported to the peer; it is
					// only sent if the command asked for that state. The exception is then
					// rethrown so the outer handler also raises it locally.
					if (ex is SecurityException)
					{
						SendCommandStateUpdateIfRequired(cmd, CommandStates.Unauthorized, ex);					
					}
					else if (ex is RequestNotFoundException)
					{
						SendCommandStateUpdateIfRequired(cmd, CommandStates.RequestNotFound, ex);
					}
					else if (ex is OperationNotSupportedException)
					{
						SendCommandStateUpdateIfRequired(cmd, CommandStates.OperationNotSupported, ex);
					}
					else if (ex is InvalidParametersException)
					{
						SendCommandStateUpdateIfRequired(cmd, CommandStates.InvalidParams, ex);
					}
					else if (ex is CommandUnrecognizedException)
					{
						SendCommandStateUpdateIfRequired(cmd, CommandStates.Unrecoginized, ex);
					}
					else
					{
						SendCommandStateUpdateIfRequired(cmd, CommandStates.Error, ex);
					}									
					throw;
				}

			}
			catch (Exceptions.DispatcherException ex)
			{
				// Dispatcher exceptions are raised as they are; anything else is wrapped with this
				// dispatcher attached.
				RaiseException(ex, cmd);
			}
			catch (Exception ex)
			{
				RaiseException(GetException("Could not dispatch command.", ex), cmd);
			}
		}

		/// <summary>
		/// Called when a command is to be processed.
		/// </summary>
		internal virtual void OnProcessCommand(IDispatcherCommand cmd)
		{
			// Throws rather than returns, so callers in OnDispatch report it as a failed command.
			if (cmd == null)
			{
				throw new ArgumentNullException("Cmd", "Command may not be null.");
			}

			IDispatcherCommand reqCmd = null;

			// Parsers, handlers and operations run with the session principal that OnAuthenticated
			// stored. It is null before authentication and after a disconnect.
			Thread.CurrentPrincipal = Principal;
			switch (cmd.RequestType)
			{
				case RequestsType.Request:
				{
					// A parser must accept the command and give it an operation. It is registered
					// and hooked before Execute starts, so update, abort and release messages can
					// find it by RequestID and its state changes are reported back.
					if (OnParseCommand(cmd))
					{
						AddIncoming(cmd);
						HookIncoming(cmd);

						// The continuation runs only when Execute faults. It reports Error to the
						// peer and raises a local exception only if that reporting itself throws.
						taskFactory.StartNew(() => cmd.Operation.Execute()).ContinueWith(t =>
						{
							try
							{
								var ex = t.Exception.InnerException;
								SendCommandStateUpdateIfRequired(cmd, CommandStates.Error, ex);
							}
							catch (Exception ex)
							{								
								RaiseException(GetException("Request handling failed.", ex), cmd);
							}
						}, TaskContinuationOptions.OnlyOnFaulted);
					}
					else
					{
						throw new OperationNotSupportedException();
					}				
				}
					break;
				
				case RequestsType.RequestUpdate:
				{
					if (TryFindIncoming(cmd.RequestID, out reqCmd))
					{
						taskFactory.StartNew(() =>
						{
							// An object[] is passed on as is and a byte[] as bytes; anything else,
							// including null, is wrapped. For example, an int 5 becomes new
							// object[] { 5 }.
							var paramsArray = cmd.Params as object[];
							if (paramsArray != null)
							{
								reqCmd.Operation.Update(paramsArray);
								return;
							}
							var data = cmd.Params as byte[];
							if (data != null)
							{
								reqCmd.Operation.Update(data);
								return;
							}
							
							reqCmd.Operation.Update(new object[] { cmd.Params });
							
						}).ContinueWith(t =>
						{							
							try
							{
								var ex = t.Exception.InnerException;
								SendCommandStateUpdateIfRequired(cmd, CommandStates.Error, ex);
							}
							catch (Exception ex)
							{								
								RaiseException(GetException("Operation update failed.", ex), cmd);
							}
							
						}, TaskContinuationOptions.OnlyOnFaulted);
					}
					else
					{
						throw new RequestNotFoundException();
					}						
				}
					break;

				case RequestsType.RequestAbort:
				{
					if (TryFindIncoming(cmd.RequestID, out reqCmd))
					{
						// Abort runs in the background; a fault is reported to the peer as Error
						// on the abort command.
						taskFactory.StartNew(() => reqCmd.Operation.Abort()).ContinueWith(t =>
						{
							try
							{
								var ex = t.Exception.InnerException;
								SendCommandStateUpdateIfRequired(cmd, CommandStates.Error, ex);
							}
							catch (Exception ex)
							{								
								RaiseException(GetException("Request abort failed.", ex), cmd);
							}
						}, TaskContinuationOptions.OnlyOnFaulted);
					}
					else
					{
						throw new RequestNotFoundException();
					}						
				}
					break;

				case RequestsType.RequestRelease:
				{
					if (TryFindIncoming(cmd.RequestID, out reqCmd))
					{
						// Release follows the same pattern as abort, on the request found by
						// RequestID.
						taskFactory.StartNew(() => reqCmd.Operation.Release()).ContinueWith(t =>
						{
							try
							{
								var ex = t.Exception.InnerException;
								SendCommandStateUpdateIfRequired(cmd, CommandStates.Error, ex);
							}
							catch (Exception ex)
							{								
								RaiseException(GetException("Request release failed.", ex), cmd);
							}							
						}, TaskContinuationOptions.OnlyOnFaulted);
					}
					else
					{
						throw new RequestNotFoundException();
					}					
				}
					break;

				case RequestsType.SetCompressionLevel:
				{
					if (cmd.ParamsArray.Length > 0 && cmd.ParamsArray[0] is int)
					{
						// The Completed reply is sent before the level changes, so it still uses
						// the old compression the peer expects. negLock keeps other traffic from
						// slipping in between.
						lock (negLock)
						{
							var level = (int) cmd.ParamsArray[0];

							SendOperationStateUpdate(cmd, OperationState.Completed, level);

							CompressionLevel = level;
						}
					}
					else
					{
						throw new InvalidParametersException();
					}
				}
					break;

				case RequestsType.SetProtocolVersion:
				{
					if (cmd.ParamsArray.Length > 0 && cmd.ParamsArray[0] is int)
					{
						// Same ordering as compression: reply in the old format, then switch the
						// local version.
						lock (negLock)
						{
							var version = (int) cmd.ParamsArray[0];

							SendOperationStateUpdate(cmd, OperationState.Completed, version);

							ProtocolVersion = version;
						}

					}
					else
					{
						throw new InvalidParametersException();
					}
				}
					break;

				case RequestsType.Authenticate:
				{
					var handler = AuthHandler;
					if (handler != null)
					{
						try
						{
							// The first parameter must be a dictionary; any other value reaches
							// the handler as null.
							var headers = cmd.ParamsArray[0] as System.Collections.IDictionary;

							var result = handler(headers, this);
							
							// On Success, OnAuthenticated stores the thread's current principal as
							// the session principal, so whatever principal the handler leaves on
							// the thread becomes the session identity.
							OnAuthenticated(result);

							SendOperationStateUpdate(cmd, OperationState.Completed, result);
						}
						catch (Exception ex)
						{							
							// Handler failures are sent back as an Error operation state instead
							// of propagating to OnDispatch.
							SendOperationStateUpdate(cmd, OperationState.Error, ex);
						}
					}
					else
					{
						throw new OperationNotSupportedException();
					}
				}
					break;

				case RequestsType.RequestState:
				{
					if (TryFindOutgoing(cmd.RequestID, out reqCmd))
					{
						// Protocol 1 carries the operation state in the command header and the
						// payload directly in Params. Other versions carry [state, payload] in the
						// array, as SendOperationStateUpdate builds it.
						var protocol = ProtocolVersion;
						if (protocol == 1)
						{
							var opState = cmd.OperationState;
							if (opState == OperationState.Result)
							{
								reqCmd.Operation.RaiseOperationUpdateWithParam(cmd.Params);
							}
							else
							{
								reqCmd.Operation.RaiseStateUpdateWithParam(cmd.OperationState, cmd.Params);
							}
						}
						else
						{
							var opState = (OperationState) cmd.ParamsArray[0];

							if (opState == OperationState.Result)
							{
								reqCmd.Operation.RaiseOperationUpdate(cmd.ParamsArray[1] as Object[]);
							}
							else
							{
								// A payload that is not an object[] is wrapped in a one-element
								// array before raising the state update.
								reqCmd.Operation.RaiseStateUpdate(opState, cmd.ParamsArray[1] as Object[] ?? new[] { cmd.ParamsArray[1] });
							}
						}
					}
					else
					{
						throw new RequestNotFoundException();
					}
				}
					break;

				case RequestsType.CommandState:
				{
					if (TryFindOutgoing(cmd.RequestID, out reqCmd))
					{
						// Failure states applied here reach OnRequestCommandStateChange, which
						// stops tracking the command.
						reqCmd.UpdateState(cmd.State, cmd.ParamsArray);
					}
					else
					{
						throw new RequestNotFoundException();
					}
				}
					break;

				default:
					// Response and any other unlisted request type end up here and are answered as
					// OperationNotSupported.
					throw new OperationNotSupportedException();
			}
		}

		/// <summary>
		/// Called to parse a command.
		/// </summary>
		/// <returns>True if the command was parsed successfully.</returns>
		/// <remarks>Called from this to parse command. Will call parsers.</remarks>
		protected virtual bool OnParseCommand(IDispatcherCommand cmd)
		{
			// Parsers are tried in list order and the first that accepts wins, so order matters.
			// An empty list means no request is ever accepted.
			foreach (var parser in Parsers)
			{
				try
				{
					if (parser.TryParse(cmd))
					{
						return true;
					}
				}
				catch (SecurityException)
				{
					// Security failures abort the parse so OnDispatch can answer Unauthorized.
					// Other parser errors are raised locally, and the next parser is tried.
					throw;
				}
				catch (Exception ex)
				{
					RaiseException(GetException("Could not parse command.", ex), cmd);
				}

			}

			// No parser accepted the command; the caller turns this into OperationNotSupported.
			return false;
		}

		/// <summary>
		/// Called when a command needs to be sent.
		/// </summary>
		/// <remarks>This is called from Send(cmd) to send the command</remarks>
		protected virtual void OnSend(IDispatcherCommand cmd)
		{
			if (cmd == null)
			{
				throw new ArgumentNullException("cmd");
			}

			byte[] buffer = null;
			lock (negLock)
			{				
				switch (ProtocolVersion)
				{
					case 1:
					{
                        // Byte-array parameters go out unchanged; anything else is serialized.
                        // null gives a zero-length payload.
                        byte[] serializedBytes = null;
                        if (cmd.Params != null)
						{
                            serializedBytes = cmd.Params as byte[];
                            if(serializedBytes == null)
						        serializedBytes = Transformation.Serialize(cmd.Params);
						}
                        var serializedLength = serializedBytes != null ? serializedBytes.Length : 0;
                        // Frame size is 42 plus payload, for example 42 + 100 = 142 for a 100-byte
                        // parameter array.
                        buffer = serializedLength== 0 ? new byte[BINARY_COMMAND_SIZE_WITH_HEADER] :
                            new byte[BINARY_COMMAND_SIZE_WITH_HEADER+serializedLength];

						Buffer.BlockCopy(PROTO_HEADER, 0, buffer, 0, PROTO_HEADER.Length);
						// Header layout: magic at 0, version at 4, payload length at 8, which
						// OnDispatch reads back at those offsets.
						Buffer.BlockCopy(BitConverter.GetBytes(protocolVersion), 0, buffer, 4, 4);
                        Buffer.BlockCopy(BitConverter.GetBytes(serializedLength), 0, buffer, 8, 4);

						// Command block fills offsets 12 to 41; the payload, if any, starts at 42.
						Buffer.BlockCopy(CommandToBinary(cmd), 0, buffer, BINARY_COMMAND_HEADER_SIZE, 
													BINARY_COMMAND_SIZE);
                        if (serializedLength > 0)
                        {
                            Buffer.BlockCopy(serializedBytes, 0, buffer, BINARY_COMMAND_SIZE_WITH_HEADER,
                                                    serializedLength);
                        }
					}
						break;
					default:
						// Other versions send the whole command object, parameters included, as
						// one serialized blob.
						buffer = Transformation.Serialize(cmd);
						break;
				}
			}
   
			// Compression is applied by the byte overload, after the negLock section above is
			// released.
			OnSend(buffer);
		}

		/// <summary>
		/// Called once the message has been serialized. 
		/// </summary>
		protected virtual void OnSend(byte[] message)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}

			// Compression is under negLock so the level cannot change while this message is
			// compressed; the send itself happens outside the lock.
			lock (negLock)
			{
				if (IsCompressionEnabled)
				{
					message = GzipCompression.GzipCompress(message, CompressionLevel);
				}
			}

			Connection.Send(message);
		}

		/// <summary>
		/// Called to reset this dispatcher.
		/// </summary>
		protected virtual void OnReset(OperationState state)
		{
			// Only connection and session resets are accepted as reset states.
			if (state != OperationState.ConnectionReset && state != OperationState.SessionReset)
			{
				throw new ArgumentException("Invalid state specified", "state");
			}

			// Iterates a snapshot because RemoveIncoming changes the dictionary. Unhooking first
			// keeps the Abort and Release state changes from being reported to the peer or removed
			// a second time.
			lock (IncomingCommands)
			{
				foreach (Command cmd in IncomingCommands.Values.ToArray())
				{					
					try
					{
						UnHookIncoming(cmd);
						RemoveIncoming(cmd.Id);
						cmd.Operation.Abort();
						cmd.Operation.Release();
						cmd.Operation.State = state;						
					}
					catch (Exception ex)
					{
						// A failure on one command is traced and the loop continues with the rest.
						Trace.WriteLine(String.Format("DispatcherBase:Could not abort incoming command {0}.", ex));
					}
				}

				// Clears anything left, for example entries whose cleanup threw before
				// RemoveIncoming.
				IncomingCommands.Clear();
			}

			lock (OutGoingCommands)
			{
				foreach (Command cmd in OutGoingCommands.Values.ToArray())
				{
					try
					{
						UnhookOutGoing(cmd);
						RemoveOutgoing(cmd.Id);

						// Outgoing operations are aborted and released only on a connection reset;
						// a session reset just sets their state.
						if (state == OperationState.ConnectionReset)
						{
							cmd.Operation.Abort();
							cmd.Operation.Release();
						}

						cmd.Operation.State = state;						
					}
					catch (Exception ex)
					{
						Trace.WriteLine(String.Format("DispatcherBase:Could not abort outgoing command {0}.", ex));
					}
				}

				OutGoingCommands.Clear();
			}
		}

		/// <summary>
		/// Called when the compression level changes.
		/// </summary>
		protected virtual void OnCompressionLevelChanged(int oldValue, int newValue)
		{

		}

		/// <summary>
		/// Called when the protocol version changes.
		/// </summary>
		protected virtual void OnProtocolChanged(int oldValue, int newValue)
		{
			
		}

		/// <summary>
		/// Called when authentication has succeeded or failed.
		/// </summary>
		protected virtual void OnAuthenticated(AuthResult result)
		{
			if (result == null)
			{
				throw new ArgumentNullException("result");
			}

			// Only a successful login replaces the principal; a failed one leaves the previous
			// value in place.
			if (result.Result == LoginResult.Success)
			{
				Principal = Thread.CurrentPrincipal;
			}
		}

		/// <summary>
		/// Sends a command to the endpoint.
		/// </summary>
		public void Send(IDispatcherCommand cmd)
		{
			OnSend(cmd);
		}

		/// <summary>
		/// Sends message to endpoint.
		/// </summary>
		public void Send(byte[] message)
		{
			OnSend(message);
		}

		/// <summary>
		/// Tries to send a command to the endpoint.
		/// </summary>
		public bool TrySend(IDispatcherCommand cmd)
		{
			// Any send failure is raised through DispatcherException and reported as false instead
			// of being thrown.
			try
			{
				OnSend(cmd);
				return true;
			}
			catch (Exception ex)
			{
				RaiseException(GetException("Could not send data to remote host.", ex), cmd);
				return false;
			}
		}

		/// <summary>
		/// Resets incoming and outgoing commands currently in list.
		/// </summary>
		public void Reset(OperationState state)
		{
			OnReset(state);
		}

		public void Reset()
		{
			OnReset(OperationState.SessionReset);
		}

		/// <summary>
		/// Attaches a connection to this dispatcher.
		/// </summary>
		public void AttachConnection(IConnection connection)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("Connnection", "Connection may not be null");
			}

			// opLock serializes attach and detach. Pending commands are reset with ConnectionReset
			// before the new connection is set and its events are subscribed.
			lock (opLock)
			{
				OnConnectionAttaching(connection);

				Reset(OperationState.ConnectionReset);

				Connection = connection;
				Connection.Received += OnConnectionReceived;
				Connection.EndpointDisconnected += OnConnectionEndpointDisconnected;
				Connection.EndpointConnected += OnConnectionEndpointConnected;

				OnConnectionAttached(connection);
			}

			// Handlers are started one by one with BeginInvoke outside the lock; a handler's
			// exception is only traced.
			var del = ConnectionAttached;
			if (del != null)
			{
				foreach (ConnectionDelegate d in del.GetInvocationList())
				{
					d.BeginInvoke(connection, result =>
												{
													try
													{
														((ConnectionDelegate)result.AsyncState).EndInvoke(result);
													}
													catch (Exception ex)
													{
														Trace.WriteLine(String.Format("Dispatcher:Error in connection attached event handler {0}", ex));
													}
												}, d);
				}
			}
		}

		/// <summary>
		/// Detaches the specified connection from the dispatcher.
		/// </summary>
		public void DetachConnection(IConnection connection)
		{
			if (connection == null)
			{
				throw new ArgumentNullException("Connnection", "Connection may not be null");
			}

			lock (opLock)
			{
				// The subscriptions removed below belong to the current Connection property, not
				// necessarily to the argument.
				OnConnectionDetaching(connection);

				Reset(OperationState.ConnectionReset);

				Connection.Received -= OnConnectionReceived;
				Connection.EndpointDisconnected -= OnConnectionEndpointDisconnected;
				Connection.EndpointConnected -= OnConnectionEndpointConnected;
				// After this, the next read of Connection creates a fresh SocketConnection.
				Connection = null;

				OnConnectionDetached(connection);
			}

			var del = ConnectionDetached;
			if (del != null)
			{
				foreach (ConnectionDelegate d in del.GetInvocationList())
				{
					d.BeginInvoke(connection, result =>
												{
													try
													{
														((ConnectionDelegate)result.AsyncState).EndInvoke(result);
													}
													catch (Exception ex)
													{
														Trace.WriteLine(String.Format("Dispatcher:Error in connection detached event handler {0}", ex));
													}
												}, d);
				}
			}
		}

		public void DetachCurrent()
		{
			// Since the getter never returns null, this check always passes; with nothing
			// attached, a newly created SocketConnection is detached.
			var conn = Connection;

			if (conn != null)
			{
				DetachConnection(conn);
			}
		}

		/// <summary>
		/// Sets the protocol version to be used.
		/// </summary>
		/// <param name="version">Protocol version to set. 0 = default.</param>
		/// <returns>True if this succssfully sent a command to set the version.</returns>
		/// <remarks>Negotiation will be complete once this commands parameters are sent to the remote ednpoint.</remarks>
		public bool SetProtocolVersion(int version)
		{
			// Only 0 and 1 pass; the non-short-circuit | still evaluates both comparisons.
			if (version < 0 | version > 1)
			{
				throw new ArgumentException("Invalid protocol version");
			}

			try
			{
				// The version travels as the request's parameter. The local version changes only
				// after StartEx returns without throwing, so request and reply both use the old
				// format.
				var sync = CreateSyncOperation(CommandType.System, DefaultTimeout, version);
				sync.Command.RequestType = RequestsType.SetProtocolVersion;
				sync.StartEx();
				ProtocolVersion = version;
				return true;
			}
			catch
			{
				// Any failure, including a timeout or error surfaced by StartEx, returns false and
				// leaves the version unchanged.
				return false;
			}			
		}

		/// <summary>
		/// Sets the compression level to be used by this dispatcher.
		/// </summary>
		/// <param name="level">Compression level to be set. Lower being better compression but slower speed. -1 sets compression to default. 0 disables compression.</param>
		/// <returns>True if a command was sucessfully sent to complete negotiation with remote endpoint.</returns>
		/// <remarks>Negotiation will commplete once remote endpoint has recieved this request.</remarks>
		public bool SetCompressionLevel(int level)
		{
			// Accepts -1 through 9; the check mirrors SetProtocolVersion.
			if (level < -1 | level > 9)
			{
				throw new ArgumentException("Invalid Compresion level");
			}

			try
			{
				// Same negotiation as protocol version: the local level changes only after the
				// peer's reply arrives.
				var sync = CreateSyncOperation(CommandType.System, DefaultTimeout, level);
				sync.Command.RequestType = RequestsType.SetCompressionLevel;
				sync.StartEx();
				CompressionLevel = level;
				return true;
			}
			catch
			{
				return false;
			}
		}

		public AuthResult Authenticate(string username, string password)
		{
			// Blank or whitespace-only names and passwords are rejected with
			// ArgumentNullException.
			if (String.IsNullOrWhiteSpace(username))
			{
				throw new ArgumentNullException("username");
			}

			if (String.IsNullOrWhiteSpace(password))
			{
				throw new ArgumentNullException("password");
			}

			return Authenticate(new Dictionary<string, object> { { "USERNAME", username }, { "PASSWORD", password } });
		}

		public Task<AuthResult> AuthenticateAsync(string username, string password)
		{
			// Runs the blocking Authenticate on the default task scheduler.
			return Task.Factory.StartNew(() => Authenticate(username, password));
		}

		public AuthResult Authenticate(Dictionary<string, Object> authHeaders)
		{
			// Subclasses can change the header dictionary before it is sent.
			OnPreAuthenticate(authHeaders);

			var sync = CreateSyncOperation(CommandType.System, authHeaders);
			sync.Command.RequestType = RequestsType.Authenticate;			
			sync.StartEx();

			// Under version 0 the reply data is an array whose first element is the result.
			// Version 1 delivers the result object directly.
			if (ProtocolVersion < 1)
			{
				return ((object[])sync.Data)[0] as AuthResult;			
			}

			return sync.DataObject as AuthResult;	
		}

		protected virtual void OnPreAuthenticate(Dictionary<string, Object> authHeaders)
		{

		}

		/// <summary>
		/// Gets whether a command with the corresponding ID exists.
		/// </summary>
		/// <returns>True if found. False if not.</returns>
		public bool TryFindOutgoing(int commandId, out IDispatcherCommand matched)
		{
			// Locks on the dictionary itself, like every other access to it.
			lock (OutGoingCommands)
			{
				return OutGoingCommands.TryGetValue(commandId, out matched);
			}
		}

		/// <summary>
		/// Gets whether a command with the corresponding ID exists.
		/// </summary>
		/// <returns>True if found. False if not.</returns>
		/// <remarks>This method is used to interact with incoming commands recieved by this dispatcher.</remarks>
		public bool TryFindIncoming(int commandId, out IDispatcherCommand matched)
		{
			lock (IncomingCommands)
			{
				return IncomingCommands.TryGetValue(commandId, out matched);
			}
		}

		/// <summary>
		/// Gets a unique command id.
		/// </summary>
		internal virtual int GetCommandId()
		{
			// Atomic increment gives unique ids across threads; after int.MaxValue the value wraps
			// to negative.
			return Interlocked.Increment(ref commandId);
		}

		/// <summary>
		/// Gets a configured command.
		/// </summary>
		/// <param name="responseStates">States the remote endpoint must notify of.</param>
		/// <param name="transitional">Whether this command will be used to send multiple-parts of a command to the endpoint. If true this command will not be added to court as an ongoing command, and the response type will only be sent when the other part(s) of this transitional command is acknowledged.</param>
		/// <returns>The configured command.</returns>
		public virtual IDispatcherCommand GetCommand(CommandType cmdType, RequestsType requestType,
												CommandStates responseStates, bool transitional = false, 
												int destId = 0, object parameters = null)
		{
			// The command is stamped with this dispatcher's Id as source; destination 0 means
			// local handling on the receiving side.
			var cmd = new Command(this) { Id = GetCommandId(), SourceID = Id, DestinationID = destId, Type=cmdType, ResponseStates = responseStates, RequestType = requestType
                                        , Params = parameters};
			// Normal commands are tracked and hooked so replies can find them by id. Transitional
			// ones, such as responses, are not tracked, and their ResponseStates are cleared so
			// the peer reports nothing about them.
			if (!transitional)
			{
				AddOutgoing(cmd);
				HookOutGoing(cmd);
			}
			else
			{
				cmd.ResponseStates = CommandStates.None;
			}

			return cmd;
		}

		public virtual IDispatcherCommand GetRequestCommandWithParam(CommandType cmdType, CommandStates responseStates
                                                                , object parameters)
        {
			return GetCommand(cmdType,RequestsType.Request, responseStates, parameters : parameters);
		}

		public virtual IDispatcherCommand GetResponseCommandWithParam(IDispatcherCommand cmd, CommandStates responseStates
                                                                , object parameters)
        {
			// Responses go back to the sender's id. Messages that already refer to a request keep
			// that RequestID; a plain request is referenced by its own Id. For example, request 7
			// and an update carrying RequestID 7 both produce a response with RequestID 7.
			var resCmd = GetCommand(cmd.Type, RequestsType.Response, responseStates,true,cmd.SourceID,parameters);
			switch (cmd.RequestType)
			{
				
				case RequestsType.CommandState:
				case RequestsType.RequestState:
				case RequestsType.RequestUpdate:
				case RequestsType.RequestAbort:
				case RequestsType.RequestRelease:
					resCmd.RequestID = cmd.RequestID;
					break;

				default:
					resCmd.RequestID = cmd.Id;
					break;
			}

			return resCmd;
		}

		public virtual IDispatcherCommand GetRequestCommand(CommandType cmdType, CommandStates responseStates
                                                                , object[] parameters)
        {
            // The object[] is passed on as one parameters object.
            return GetRequestCommandWithParam(cmdType, responseStates, parameters);
		}

		public virtual IDispatcherCommand GetResponseCommand(IDispatcherCommand cmd, CommandStates responseStates
                                                                , object[] parameters)
        {
            return GetResponseCommandWithParam(cmd, responseStates, parameters);
		}

		/// <summary>
		/// Sends a command state update to the endpoint. This method should be used to when a state is to be send to an outgoing command at a remote endpoint.
		/// </summary>
		/// <remarks>Use this method of sending a state.</remarks>
		public bool SendOperationStateUpdate(IDispatcherCommand cmd, OperationState state, object parameters = null)
		{
			object objParam = null;
			// Version 0 packs [state, parameters]. Other versions send the parameters alone and
			// rely on the OperationState header field set below.
			if (ProtocolVersion == 0)
			{
				objParam = new object[] {state, parameters};
			}
			else
			{
				objParam = parameters;
			}
			var resCmd = GetResponseCommandWithParam(cmd, CommandStates.None, objParam);
			resCmd.RequestType = RequestsType.RequestState;
			resCmd.OperationState = state;

			return TrySend(resCmd);
		}

		public bool SendCommandStateUpdateIfRequired(IDispatcherCommand cmd, CommandStates state, params object[] parameters)
		{
			// Nothing is sent unless the command asked for this state in its ResponseStates.
			if (!cmd.NeedsResponseToState(state))
			{
				return false;
			}

			var resCmd = GetResponseCommand(cmd, CommandStates.None, parameters);
			resCmd.Type = CommandType.System;
			resCmd.RequestType = RequestsType.CommandState;
			resCmd.State = state;
			return TrySend(resCmd);
		}

		protected void OnRequestCommandStateChange(IDispatcherCommand sender, CommandStates state, params object[] parameters)
		{
			// Any failure-type state ends tracking of the outgoing command.
			if (state == CommandStates.Unauthorized || state == CommandStates.OperationNotSupported || state == CommandStates.InvalidParams || state == CommandStates.Failed || state == CommandStates.RequestNotFound || state == CommandStates.Error || state == CommandStates.Unrecoginized)
			{
				UnhookOutGoing(sender);
				RemoveOutgoing(sender.Id);
			}	
		}

		protected void OnRequestOperationStateChange(IOperation sender, OperationState state, object parameters)
		{
			// Final operation states end tracking of the outgoing command; other states leave it
			// registered.
			switch (state)
			{
				case OperationState.Cancelled:
				case OperationState.Error:
				case OperationState.Timeout:
				case OperationState.Completed:
				case OperationState.Aborted:
					UnhookOutGoing(sender.Command);
					RemoveOutgoing(sender.Command.Id);
					break;
			}
		}

		protected void OnRequestOperationUpdate(IOperation sender, object parameters)
		{
			
		}

		protected void OnCommandStateChange(IDispatcherCommand sender, CommandStates state, params object[] parameters)
		{
			SendCommandStateUpdateIfRequired(sender, state, parameters);
		}

		protected void OnOperationUpdate(IOperation sender, object parameters)
		{
			// Intermediate results go to the peer as a Result operation state.
			SendOperationStateUpdate(sender.Command, OperationState.Result, parameters);
		}

		protected void OnOperationStateChange(IOperation sender, OperationState state, object parameters)
		{
			// Every state is forwarded to the peer first; final states then remove the request
			// from the incoming table.
			SendOperationStateUpdate(sender.Command, state, parameters);

			switch (state)
			{
				case OperationState.Cancelled:
				case OperationState.Error:
				case OperationState.Timeout:
				case OperationState.Completed:
				case OperationState.Aborted:
					UnHookIncoming(sender.Command);
					RemoveIncoming(sender.Command.Id);
					break;
			}
		}

		[Obsolete]
		public IDispatcherCommand SendRequest(CommandType cmdtype, CommandStates resstates, params object[] paramarray)
		{
			var cmd = GetRequestCommand(cmdtype, resstates, paramarray);
			if (!TrySend(cmd))
			{
				// Marking the command Failed triggers OnRequestCommandStateChange, which drops it
				// from the outgoing table.
				cmd.UpdateState(CommandStates.Failed, null);
			}

			return cmd;
		}

		[Obsolete]
		public IDispatcherCommand SendRequest(CommandType cmdtype, params object[] paramarray)
		{
			return SendRequest(cmdtype, CommandStates.All, paramarray);
		}

		public ISyncOperation CreateSyncOperationWithParam(CommandType cmdType, int timeout, object parameters = null)
		{			
			// CommandStates.All asks the peer to report every command state for this request.
			return new SyncOperation(GetRequestCommandWithParam(cmdType, CommandStates.All, parameters), timeout,this);
		}

		public ISyncOperation CreateSyncOperationWithParam(CommandType cmdType, object parameters = null)
		{			
			return CreateSyncOperationWithParam(cmdType, DefaultTimeout, parameters);
		}

		public ISyncOperation CreateSyncOperation(CommandType cmdType, int timeout, params object[] parameters)
		{
			// The params array travels as a single parameters object.
			return CreateSyncOperationWithParam(cmdType,timeout,parameters);
		}

		public ISyncOperation CreateSyncOperation(CommandType cmdType,params object[] parameters)
		{
			return CreateSyncOperationWithParam(cmdType, parameters);
		}

		protected virtual void OnConnectionAttaching(IConnection connection)
		{
			
		}

		protected virtual void OnConnectionAttached(IConnection connection)
		{
			
		}

		protected virtual void OnConnectionDetaching(IConnection connection)
		{
			
		}

		protected virtual void OnConnectionDetached(IConnection connection)
		{
			
		}

		protected virtual void OnConnectionEndpointConnected(IConnection sender, EndPoint endpoint)
		{
			var del = ConnectionStateChanged;
			if (del != null)
			{
				foreach (ConnectionStateDelegate d in del.GetInvocationList())
				{
					d.BeginInvoke(this, true, result =>
											{
												try
												{
													((ConnectionStateDelegate)result.AsyncState).EndInvoke(result);
												}
												catch (Exception ex)
												{
													Trace.WriteLine(String.Format("Dispatcher:Error in connection state change event handler {0}", ex));
												}
											}, d);
				}
			}
		}

		protected virtual void OnConnectionEndpointDisconnected(IConnection sender)
		{
			// A lost endpoint invalidates the session: the principal is cleared, and Reset runs
			// with SessionReset after the listeners are notified.
			Principal = null;
			RaisePropertyChanged("IsValid");

			var del = ConnectionStateChanged;
			if (del != null)
			{
				foreach (ConnectionStateDelegate d in del.GetInvocationList())
				{
					d.BeginInvoke(this, false, result =>
											{
												try
												{
													((ConnectionStateDelegate)result.AsyncState).EndInvoke(result);
												}
												catch (Exception ex)
												{
													Trace.WriteLine(String.Format("Dispatcher:Error in connection state change event handler {0}", ex));
												}
											}, d);
				}
			}

			Reset();
		}

		protected virtual void OnConnectionReceived(IConnection sender, Byte[] buffer)
		{
			OnDispatch(buffer);
		}

		protected void HookOutGoing(IDispatcherCommand cmd)
		{
			if (cmd == null)
			{
				throw new ArgumentNullException("cmd");
			}
			// Outgoing hooks only track lifecycle; they do not send anything to the peer.
			cmd.StateChange += OnRequestCommandStateChange;
			cmd.Operation.StateChange += OnRequestOperationStateChange;
			cmd.Operation.OperationUpdate += OnRequestOperationUpdate;
		}

		protected void UnhookOutGoing(IDispatcherCommand cmd)
		{
			if (cmd == null)
			{
				throw new ArgumentNullException("cmd");
			}
			cmd.StateChange -= OnRequestCommandStateChange;
			cmd.Operation.StateChange -= OnRequestOperationStateChange;
			cmd.Operation.OperationUpdate -= OnRequestOperationUpdate;
		}

		protected void HookIncoming(IDispatcherCommand cmd)
		{
			if (cmd == null)
			{
				throw new ArgumentNullException("cmd");
			}
			// Incoming hooks forward command states, operation updates and operation states to the
			// peer.
			cmd.StateChange += OnCommandStateChange;
			cmd.Operation.StateChange += OnOperationStateChange;
			cmd.Operation.OperationUpdate += OnOperationUpdate;
		}

		protected void UnHookIncoming(IDispatcherCommand cmd)
		{
			if (cmd == null)
			{
				throw new ArgumentNullException("cmd");
			}
			cmd.StateChange -= OnCommandStateChange;
			cmd.Operation.StateChange -= OnOperationStateChange;
			cmd.Operation.OperationUpdate -= OnOperationUpdate;
		}

		protected void AddIncoming(IDispatcherCommand cmd)
		{
			if (cmd == null)
			{
				throw new ArgumentNullException("cmd");
			}

			lock (IncomingCommands)
			{
				// Dictionary.Add throws on a duplicate id, so a repeated request id from the peer
				// fails and is reported as Error.
				IncomingCommands.Add(cmd.Id, cmd);
			}
		}

		protected bool RemoveIncoming(int id)
		{
			lock (IncomingCommands)
			{
				return IncomingCommands.Remove(id);
			}
		}

		protected void AddOutgoing(IDispatcherCommand cmd)
		{
			if (cmd == null)
			{
				throw new ArgumentNullException("cmd");
			}

			lock (OutGoingCommands)
			{
				OutGoingCommands.Add(cmd.Id, cmd);
			}
		}

		protected bool RemoveOutgoing(int id)
		{
			lock (OutGoingCommands)
			{
				return OutGoingCommands.Remove(id);
			}
		}

		public byte[] CommandToBinary(IDispatcherCommand cmd)
		{
			if (cmd == null)
			{
				throw new ArgumentNullException("cmd");
			}

			// Offsets: Id 0, source 4, destination 8, state 12, response states 16, type 20 (one
			// byte), request type 21 (one byte), request id 22, operation state 26, 30 bytes in
			// all.
			byte[] buffer = new byte[BINARY_COMMAND_SIZE];

			Buffer.BlockCopy(BitConverter.GetBytes(cmd.Id), 0, buffer, 0, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(cmd.SourceID), 0, buffer, 4, 4);
			Buffer.BlockCopy(BitConverter.GetBytes(cmd.DestinationID), 0, buffer, 8, 4);
			Buffer.BlockCopy(BitConverter.GetBytes((UInt32)cmd.State), 0, buffer, 12, 4); 
			Buffer.BlockCopy(BitConverter.GetBytes((UInt32)cmd.ResponseStates), 0, buffer, 16, 4);
			// Only the first byte of the value is copied, so type and request type values above
			// 255 do not round-trip.
			Buffer.BlockCopy(BitConverter.GetBytes((short)cmd.Type), 0, buffer, 20, 1); 
			Buffer.BlockCopy(BitConverter.GetBytes((UInt32)cmd.RequestType), 0, buffer, 21, 1); 
			Buffer.BlockCopy(BitConverter.GetBytes((UInt32)cmd.RequestID), 0, buffer, 22, 4);
			Buffer.BlockCopy(BitConverter.GetBytes((UInt32)cmd.OperationState), 0, buffer, 26, 4);

			return buffer;
		}

        public Command CommandFromBinary(byte[] array,int startIndex=0)
		{
			// Reads the same offsets relative to startIndex. Params and Dispatcher are not set
			// here; OnDispatch fills them afterwards.
			return new Command()
			{				
				Id = BitConverter.ToInt32(array,startIndex),
                SourceID = BitConverter.ToInt32(array, 4+startIndex),
                DestinationID = BitConverter.ToInt32(array, 8+startIndex),
                State = (CommandStates)BitConverter.ToUInt32(array, 12 + startIndex),
                ResponseStates = (CommandStates)BitConverter.ToUInt32(array, 16 + startIndex),
                Type = (CommandType)array[20+ startIndex],
                RequestType = (RequestsType)array[21 + startIndex],
                RequestID = BitConverter.ToInt32(array, 22 + startIndex),
                OperationState = (OperationState)BitConverter.ToUInt32(array, 26 + startIndex)
			};
		}

		private Exceptions.DispatcherException GetException(String message, Exception inner)
		{
			return new Exceptions.DispatcherException(this, message, inner);
		}

		private void RaiseException(Exceptions.DispatcherException ex, IDispatcherCommand command)
		{
			// Each handler is started asynchronously with BeginInvoke; a handler's exception is
			// traced rather than propagated.
			var eh = DispatcherException;
			if (eh != null)
			{
				foreach (DispatcherExceptionDelegate d in eh.GetInvocationList())
				{
					d.BeginInvoke(ex, command, result =>
											{
												try
												{
													((DispatcherExceptionDelegate)result.AsyncState).EndInvoke(result);
												}
												catch (Exception ex1)
												{
													Trace.WriteLine(String.Format("Dispatcher:Error in dispatcher exception event handler {0}", ex1));
												}
											}, d);
				}
			}
		}
	}
}
