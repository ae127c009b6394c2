using System;
using System.Net;
using System.Net.Sockets;

namespace NetLib
{
    public delegate void EndpointEventDelegate(IConnection sender, EndPoint endpoint);
    public delegate void ConnectionEventDelegate(IConnection sender);
    public delegate void SentRecieveDelegate(IConnection sender, byte[] buffer);
    public delegate void SendingReceivingDelegate(IConnection sender, byte[] buffer, int offset, int totalDataSize, int dataLeft);
    public delegate void ConnectionExceptionDelegate(IConnection sender, Exception ex);
    public delegate void NewConnectionDelegate(IConnection sender, Socket clientSocket);

    public interface IConnection
    {
        event EndpointEventDelegate EndpointConnected;
        event ConnectionEventDelegate EndpointDisconnected;
        event SentRecieveDelegate Sent;
        event SentRecieveDelegate Received;
        event ConnectionExceptionDelegate Exception;
        event NewConnectionDelegate NewConnection;

        Socket Socket { get; }
        bool IsConnected { get; }
        bool IsReceiving { get; }

        void Connect(EndPoint remoteEP);
        void Connect(string ipAddress, int port);
        int Send(byte[] buffer);
        void Receive();
        void Close();
    }

    public interface INetwork
    {
        IConnection StreamConnection { get; set; }
        IConnection DataGramConnection { get; set; }
    }

    public class ConnectionChangedArgs : EventArgs
    {
        public ConnectionChangedArgs(IConnection oldConnection, IConnection newConnection)
        {
            OldConnection = oldConnection;
            NewConnection = newConnection;
        }

        public IConnection OldConnection { get; }
        public IConnection NewConnection { get; }
    }
}
