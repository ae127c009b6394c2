using CyClone.Core;
using CyClone.Streams;
using NetLib;
using SharedLib.Commands;
using SharedLib.Dispatcher;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using TransformLib;

namespace CyClone.Operations
{
    /// <summary>
    /// Opens a file for a cyRemoteFileStream (path, mode, access, share, buffer size, options) and completes with
    /// the handle the other stream operations take.
    /// </summary>
    public class StreamOpenOperation : IOperationBase
    {
        public StreamOpenOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }

        public override void Execute()
        {
            try
            {
                if (HasParamsCount(7) == true)
                {
                    string path = Environment.ExpandEnvironmentVariables(GetParameterAt<string>(1));
                    IcyHandleInfo handleInfo = HandleManager.Open(path,
                        GetParameterAt<FileMode>(2), GetParameterAt<FileAccess>(3), GetParameterAt<FileShare>(4),
                        GetParameterAt<int>(5), GetParameterAt<FileOptions>(6), Dispatcher);
                    RaiseCompleted(handleInfo.SystemPointer);
                }
                else
                {
                    RaiseInvalidParams();
                }
            }
            catch (Exception ex)
            {
                RaiseFailed(ex);
            }
        }
    }

    public class StreamCloseOperation : IOperationBase
    {
        public StreamCloseOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }

        public override void Execute()
        {
            try
            {
                if (HasParamsCount(2) == true)
                {
                    HandleManager.Close(GetParameterAt<int>(1), Dispatcher);
                    RaiseCompleted();
                }
                else
                {
                    RaiseInvalidParams();
                }
            }
            catch (Exception ex)
            {
                RaiseFailed(ex);
            }
        }
    }

    /// <summary>
    /// An operation on a handle the dispatcher opened: once started it signals an update, then answers each update
    /// of the client with an update carrying the result, until the client releases it.
    /// </summary>
    public abstract class StreamOperationBase : IOperationBase
    {
        protected StreamOperationBase(IDispatcherCommand cmd) : base(cmd)
        {
        }

        protected IcyHandleInfo HandleInfo { get; private set; }

        public override void Execute()
        {
            try
            {
                if (HasParamsCount(2) == true)
                {
                    HandleInfo = HandleManager.Open(GetParameterAt<int>(1), Dispatcher);
                    RaiseStarted();
                    RaiseOperationUpdate();
                }
                else
                {
                    RaiseInvalidParams();
                }
            }
            catch (Exception ex)
            {
                RaiseFailed(ex);
            }
        }

        public override void Update(params object[] parameters)
        {
            try
            {
                RaiseOperationUpdate(OnUpdate(HandleInfo.FileStream, parameters));
            }
            catch (Exception ex)
            {
                RaiseFailed(ex);
            }
        }

        public override void Release()
        {
            RaiseCompleted();
        }

        protected abstract object[] OnUpdate(FileStream stream, object[] parameters);
    }

    /// <summary>
    /// Writes each update: a byte array, or [byte array, offset, count] where the array already holds only the count bytes.
    /// </summary>
    public class StreamWriteOperation : StreamOperationBase
    {
        public StreamWriteOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }

        protected override object[] OnUpdate(FileStream stream, object[] parameters)
        {
            var buffer = (byte[])parameters[0];
            int count = parameters.Length > 2 ? (int)parameters[2] : buffer.Length;
            stream.Write(buffer, 0, count);
            return new object[] { count };
        }
    }

    /// <summary>
    /// Reads up to the count of each update; answers [bytes read, the bytes].
    /// </summary>
    public class StreamReadOperation : StreamOperationBase
    {
        public StreamReadOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }

        protected override object[] OnUpdate(FileStream stream, object[] parameters)
        {
            var buffer = new byte[(int)parameters[0]];
            int read = stream.Read(buffer, 0, buffer.Length);
            Array.Resize(ref buffer, read);
            return new object[] { read, buffer };
        }
    }

    /// <summary>
    /// Seek, SetLength, GetLength, GetPosition and Flush of a remote stream.
    /// </summary>
    public class BaseStreamOperation : StreamOperationBase
    {
        public BaseStreamOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }

        protected override object[] OnUpdate(FileStream stream, object[] parameters)
        {
            switch ((StreamOperationTypes)parameters[0])
            {
                case StreamOperationTypes.Seek:
                    return new object[] { stream.Seek((long)parameters[1], (SeekOrigin)parameters[2]) };
                case StreamOperationTypes.SetLength:
                    stream.SetLength((long)parameters[1]);
                    break;
                case StreamOperationTypes.GetLength:
                    return new object[] { stream.Length };
                case StreamOperationTypes.GetPosition:
                    return new object[] { stream.Position };
                case StreamOperationTypes.Flush:
                    stream.Flush((bool)parameters[1]);
                    break;
            }
            return new object[0];
        }
    }

    /// <summary>
    /// MD5 of a part of the stream (offset, length), or of the whole stream (offset, length, true).
    /// </summary>
    public class StreamHashOperation : StreamOperationBase
    {
        public StreamHashOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }

        protected override object[] OnUpdate(FileStream stream, object[] parameters)
        {
            if (parameters.Length > 2 && (bool)parameters[2])
            {
                long position = stream.Position;
                stream.Seek(0, SeekOrigin.Begin);
                string hash = Transformation.CalculateMD5(stream);
                stream.Seek(position, SeekOrigin.Begin);
                return new object[] { hash };
            }
            return new object[] { stream.GetMD5Hash((long)parameters[0], (int)parameters[1]) };
        }
    }

    /// <summary>
    /// Receives a cyMultiCastStreamsWriter's datagrams (address, port: a multicast group is joined, 0 takes any port;
    /// the port is sent with the start) into the stream chosen by SelectStream(handle). Read(amount, timeout) answers
    /// at once that it is ready, then again when the amount has arrived and was written.
    /// </summary>
    public class MulticastStreamOperation : IOperationBase
    {
        private readonly BlockingCollection<byte[]> datagrams = new BlockingCollection<byte[]>();
        private SocketConnection connection;
        private FileStream stream;

        public MulticastStreamOperation(IDispatcherCommand cmd) : base(cmd)
        {
        }

        public override void Execute()
        {
            try
            {
                if (HasParamsCount(3) == true)
                {
                    var address = IPAddress.Parse(GetParameterAt<string>(1));
                    byte first = address.GetAddressBytes()[0];
                    bool group = first >= 224 && first < 240;
                    connection = new SocketConnection(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    connection.Bind(group ? IPAddress.Any : address, GetParameterAt<int>(2));
                    if (group)
                        connection.Socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.AddMembership, new MulticastOption(address));
                    connection.Received += (sender, buffer) => datagrams.Add(buffer);
                    connection.Receive();
                    RaiseStateUpdate(OperationState.Begin, ((IPEndPoint)connection.Socket.LocalEndPoint).Port);
                }
                else
                {
                    RaiseInvalidParams();
                }
            }
            catch (Exception ex)
            {
                RaiseFailed(ex);
            }
        }

        public override void Update(params object[] parameters)
        {
            try
            {
                switch ((MulticastOperations)parameters[0])
                {
                    case MulticastOperations.SelectStream:
                        stream = HandleManager.Open((int)parameters[1], Dispatcher).FileStream;
                        RaiseOperationUpdate();
                        break;
                    case MulticastOperations.Read:
                        int amount = (int)parameters[1];
                        RaiseOperationUpdate();
                        int received = 0;
                        while (received < amount)
                        {
                            byte[] data;
                            if (!datagrams.TryTake(out data, (int)parameters[2]))
                                throw new TimeoutException("Multicast data did not arrive in time.");
                            stream.Write(data, 0, data.Length);
                            received += data.Length;
                        }
                        RaiseOperationUpdate(received);
                        break;
                }
            }
            catch (Exception ex)
            {
                RaiseFailed(ex);
            }
        }

        public override void Release()
        {
            if (connection != null)
                connection.Close();
            RaiseCompleted();
        }
    }
}
