using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using NetLib;
using Xunit;

namespace Enterprise.Tests
{
    public class NetLibTests
    {
        /// <summary>A listening connection hands each accepted socket to a new connection.</summary>
        public static (SocketConnection Client, SocketConnection Server) ConnectedPair()
        {
            var listener = new SocketConnection();
            listener.Bind(IPAddress.Loopback, 0);
            listener.Listen(1);
            var accepted = new BlockingCollection<Socket>();
            listener.NewConnection += (sender, socket) => accepted.Add(socket);
            listener.Receive();

            var client = new SocketConnection();
            client.Connect((IPEndPoint)listener.Socket.LocalEndPoint);
            Assert.True(accepted.TryTake(out var serverSocket, 5000));
            listener.Close();
            return (client, new SocketConnection(serverSocket));
        }

        [Fact]
        public void StreamConnectionsExchangeWholeMessages()
        {
            var (client, server) = ConnectedPair();
            var received = new BlockingCollection<byte[]>();
            server.Received += (sender, buffer) => received.Add(buffer);
            server.Receive();
            var replies = new BlockingCollection<byte[]>();
            client.Received += (sender, buffer) => replies.Add(buffer);
            client.Receive();

            var sizes = new[] { 1, 0, 70000, 13, 1 << 20 };
            var messages = sizes.Select(size => Enumerable.Range(0, size).Select(i => (byte)(i * size)).ToArray()).ToArray();
            foreach (var message in messages)
                Assert.Equal(message.Length, client.Send(message));
            foreach (var message in messages)
            {
                Assert.True(received.TryTake(out var got, 5000));
                Assert.Equal(message, got);
            }

            server.Send(new byte[] { 42 });
            Assert.True(replies.TryTake(out var reply, 5000));
            Assert.Equal(new byte[] { 42 }, reply);

            var disconnected = new ManualResetEventSlim();
            server.EndpointDisconnected += sender => disconnected.Set();
            client.Close();
            Assert.True(disconnected.Wait(5000));
            Assert.False(server.IsConnected);

            // a negative length header ends the connection like a closed stream
            (client, server) = ConnectedPair();
            disconnected.Reset();
            server.EndpointDisconnected += sender => disconnected.Set();
            server.Receive();
            client.Socket.Send(BitConverter.GetBytes(-1));
            Assert.True(disconnected.Wait(5000));
            client.Close();
        }

        [Fact]
        public void DatagramConnectionDeliversEachDatagram()
        {
            var receiver = new SocketConnection(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            receiver.Bind(IPAddress.Loopback, 0);
            var received = new BlockingCollection<byte[]>();
            receiver.Received += (sender, buffer) => received.Add(buffer);
            receiver.Receive();

            var sender = new SocketConnection(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            sender.Connect((IPEndPoint)receiver.Socket.LocalEndPoint);
            var big = new byte[65500];
            new Random(3).NextBytes(big);
            sender.Send(big);
            var unconnected = new SocketConnection(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            EndPoint to = receiver.Socket.LocalEndPoint;
            Assert.Equal(3, unconnected.SendTo(new byte[] { 1, 2, 3 }, ref to));

            Assert.True(received.TryTake(out var first, 5000));
            Assert.Equal(big, first);
            Assert.True(received.TryTake(out var second, 5000));
            Assert.Equal(new byte[] { 1, 2, 3 }, second);
            receiver.Close();
            sender.Close();
            unconnected.Close();
        }

        [Fact]
        public void NetworkHolderCreatesAndReplacesItsConnections()
        {
            var network = new NetworkBase();
            var changes = new System.Collections.Generic.List<ConnectionChangedArgs>();
            network.ConnectionChanged += (sender, e) => changes.Add(e);

            var stream = network.StreamConnection;
            Assert.Same(stream, network.StreamConnection);
            Assert.Equal(SocketType.Dgram, network.DataGramConnection.Socket.SocketType);
            var replacement = new SocketConnection();
            ((INetwork)network).StreamConnection = replacement;

            Assert.Equal(3, changes.Count);
            Assert.Null(changes[0].OldConnection);
            Assert.Same(stream, changes[0].NewConnection);
            Assert.Same(stream, changes[2].OldConnection);
            Assert.Same(replacement, changes[2].NewConnection);

            network.Initialize();
            Assert.False(network.IsNetworkInitialized);
        }
    }
}
