using System;
using System.Collections;
using System.Threading;
using IntegrationLib;
using SharedLib.Commands;
using SharedLib.Dispatcher;
using SharedLib.Dispatcher.Exceptions;
using SharedLib.Dispatcher.Operations;
using TransformLib;
using Xunit;

namespace Enterprise.Tests
{
    public class DispatcherTests
    {
        /// <summary>Serves "name" with GetComputerNameOperation and "ping" with EmptyOperation.</summary>
        class SystemParser : CommandParserBase
        {
            public override bool TryParse(IDispatcherCommand cmd)
            {
                if (cmd.Type != CommandType.System || cmd.ParamsArray.Length < 1)
                    return false;
                switch (cmd.ParamsArray[0] as string)
                {
                    case "name": cmd.Operation = new GetComputerNameOperation(cmd); return true;
                    case "ping": cmd.Operation = new EmptyOperation(cmd); return true;
                    default: return false;
                }
            }
        }

        /// <summary>Two dispatchers over a connected pair on 127.0.0.1; the server serves the given parsers, or <see cref="SystemParser"/>.</summary>
        public static (MessageDispatcher Client, MessageDispatcher Server) DispatcherPair(MessageDispatcher client = null, MessageDispatcher server = null, params ICommandParser[] parsers)
        {
            var (clientConnection, serverConnection) = NetLibTests.ConnectedPair();
            client = client ?? new MessageDispatcher { DefaultTimeout = 10000 };
            server = server ?? new MessageDispatcher();
            server.Parsers.AddRange(parsers.Length > 0 ? parsers : new ICommandParser[] { new SystemParser() });
            client.AttachConnection(clientConnection);
            server.AttachConnection(serverConnection);
            clientConnection.Receive();
            serverConnection.Receive();
            return (client, server);
        }

        static object[] Request(IMessageDispatcher dispatcher, params object[] parameters)
        {
            var sync = dispatcher.CreateSyncOperation(CommandType.System, 10000, parameters);
            sync.StartEx();
            sync.WaitCompleteEx();
            return sync.Data;
        }

        [Theory]
        [InlineData(0, 0)]
        [InlineData(1, 0)]
        [InlineData(1, 6)]
        public void RequestGetsReplyForEachProtocolAndCompression(int protocol, int compression)
        {
            var (client, server) = DispatcherPair();
            Assert.True(client.SetProtocolVersion(protocol));
            Assert.True(client.SetCompressionLevel(compression));
            Assert.Equal(protocol, server.ProtocolVersion);
            Assert.Equal(compression, server.CompressionLevel);

            Assert.Equal(Environment.MachineName, Request(client, "name")[0]);
            Assert.Empty(Request(client, "ping"));

            // a serialized command, as a peer still at protocol 0 sends it
            var sync = client.CreateSyncOperation(CommandType.System, 10000, "name");
            client.Send(Transformation.Serialize(sync.Command));
            sync.WaitCompleteEx();
            Assert.Equal(Environment.MachineName, sync.Data[0]);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void UnknownRequestFailsWithItsTypedException(int protocol)
        {
            var (client, _) = DispatcherPair();
            client.SetProtocolVersion(protocol);
            var started = DateTime.UtcNow;
            Assert.Throws<OperationNotSupportedException>(() => Request(client, "unknown"));
            Assert.True(DateTime.UtcNow - started < TimeSpan.FromSeconds(5));
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        public void AuthenticateThroughTheServersHandler(int protocol)
        {
            var (client, server) = DispatcherPair();
            client.SetProtocolVersion(protocol);
            server.AuthHandler = (IDictionary headers, IMessageDispatcher dispatcher) =>
                new AuthResult((string)headers["PASSWORD"] == "secret" ? LoginResult.Success : LoginResult.InvalidCredentials, headers["USERNAME"]);

            Assert.Equal(LoginResult.Success, client.Authenticate("admin", "secret").Result);
            Assert.Equal(LoginResult.InvalidCredentials, client.Authenticate("admin", "wrong").Result);
        }

        [Fact]
        public void PoolRoutesProxyRequestsThroughTheHub()
        {
            // client A (with a proxy for B2) -> hub B1 => B2 -> server C
            var (a, b1) = DispatcherPair(new MessageDispatcher(false, true), new MessageDispatcher(true, false));
            var (b2, c) = DispatcherPair(new MessageDispatcher(true, false));
            Assert.True(a.SetProtocolVersion(1));
            Assert.True(b2.SetProtocolVersion(1));

            var proxy = new ProxyDispatcher(a, b2.Id);
            Assert.True(proxy.IsValid);
            Assert.Equal(Environment.MachineName, Request(proxy, "name")[0]);
            Assert.Throws<OperationNotSupportedException>(() => Request(proxy, "unknown"));
        }

        [Fact]
        public void LostConnectionEndsTheWait()
        {
            var (client, server) = DispatcherPair();
            var sync = client.CreateSyncOperation(CommandType.System, 30000, "name");
            server.DetachCurrent();
            client.Reset(OperationState.ConnectionReset);
            Assert.Throws<ConnectionLostException>(() => sync.WaitCompleteEx());
        }

        [Fact]
        public void AsyncWaitsEndOnCancelAndAbortWaitOnLostConnection()
        {
            var (client, _) = DispatcherPair();
            var update = client.CreateSyncOperation(CommandType.System, 10000, "name").WaitUpdateAsync(new CancellationTokenSource(200).Token);
            Assert.ThrowsAny<OperationCanceledException>(() => update.GetAwaiter().GetResult());

            var abort = client.CreateSyncOperation(CommandType.System, 10000, "name").AbortAsync();
            client.Reset(OperationState.ConnectionReset);
            Assert.Throws<ConnectionLostException>(() => abort.GetAwaiter().GetResult());
        }
    }
}
