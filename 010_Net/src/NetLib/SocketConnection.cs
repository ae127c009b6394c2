using System;
using System.Net;
using System.Net.Sockets;

namespace NetLib
{
    /// <summary>
    /// Socket connection. Stream sockets frame every sent buffer with a four byte length so that each Received event
    /// delivers exactly one whole message; datagram sockets deliver one datagram per event.
    /// </summary>
    public class SocketConnection : SocketConnectionBase
    {
        public SocketConnection()
        {
        }

        public SocketConnection(Socket socket) : base(socket)
        {
        }

        public SocketConnection(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
            : base(addressFamily, socketType, protocolType)
        {
        }

        private readonly object SEND_LOCK = new object();

        private bool IsStream
        {
            get { return Socket.SocketType == SocketType.Stream; }
        }

        protected override int InternalSend(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            if (!IsStream)
                return Count(Socket.Send(buffer, offset, size, socketFlags), buffer, offset, size);

            lock (SEND_LOCK)
            {
                SendAll(BitConverter.GetBytes(size), 0, 4, socketFlags);
                SendAll(buffer, offset, size, socketFlags);
            }
            return Count(size, buffer, offset, size);
        }

        protected override int InternalSendTo(byte[] buffer, int offset, int size, SocketFlags socketFlags, ref EndPoint remoteEp)
        {
            return Count(Socket.SendTo(buffer, offset, size, socketFlags, remoteEp), buffer, offset, size, remoteEp);
        }

        protected override int ReceiveInternal(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            var read = Socket.Receive(buffer, offset, size, socketFlags);
            BytesReceived += (ulong)read;
            return read;
        }

        protected override int ReceiveFromInternal(byte[] buffer, int offset, int size, SocketFlags socketFlags, ref EndPoint remoteEP)
        {
            var read = Socket.ReceiveFrom(buffer, offset, size, socketFlags, ref remoteEP);
            BytesReceived += (ulong)read;
            return read;
        }

        protected override void OnReceive()
        {
            if (!Socket.Connected && Socket.IsBound)
            {
                // a listening socket accepts connections until it is closed
                try
                {
                    while (true)
                        RaiseNewConnectionEvent(Socket.Accept());
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    OnHandledException(ex);
                }
                return;
            }

            var header = new byte[4];
            try
            {
                while (true)
                {
                    if (!ReadExact(header) || BitConverter.ToInt32(header, 0) < 0)
                        break;

                    var message = new byte[BitConverter.ToInt32(header, 0)];
                    if (!ReadExact(message))
                        break;

                    RaiseDataReceivedEvent(Socket.RemoteEndPoint, message);
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                OnHandledException(ex);
            }

            IsConnected = false;
        }

        protected override void OnReceiveFrom()
        {
            var buffer = new byte[65536];
            try
            {
                while (true)
                {
                    EndPoint remote = new IPEndPoint(Socket.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                    var read = ReceiveFromInternal(buffer, 0, buffer.Length, SocketFlags.None, ref remote);
                    var message = new byte[read];
                    Buffer.BlockCopy(buffer, 0, message, 0, read);
                    RaiseDataReceivedEvent(remote, message);
                }
            }
            catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
            {
                OnHandledException(ex);
            }
        }

        private bool ReadExact(byte[] buffer)
        {
            var offset = 0;
            while (offset < buffer.Length)
            {
                var read = ReceiveInternal(buffer, offset, buffer.Length - offset, SocketFlags.None);
                if (read == 0)
                    return false;
                offset += read;
            }
            return true;
        }

        private void SendAll(byte[] buffer, int offset, int size, SocketFlags socketFlags)
        {
            while (size > 0)
            {
                var sent = Socket.Send(buffer, offset, size, socketFlags);
                offset += sent;
                size -= sent;
            }
        }

        private int Count(int sent, byte[] buffer, int offset, int size, EndPoint sentTo = null)
        {
            lock (SEND_LOCK)
                BytesSent += (ulong)sent;
            var endpoint = sentTo ?? Socket.RemoteEndPoint ?? Socket.LocalEndPoint;
            if (endpoint != null)
                RaiseDataSentEvent(endpoint, buffer);
            return sent;
        }
    }
}
