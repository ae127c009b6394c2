using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using CyClone;
using CyClone.Commanding;
using CyClone.Core;
using CyClone.Security;
using NetLib;
using SharedLib.Dispatcher;

namespace SharedLibExample
{
    /// <summary>
    /// Serves a folder with CyClone's file commands on 127.0.0.1 and reads it back through the remote classes:
    /// SharedLibExample.exe folder [local copy]
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: SharedLibExample.exe <folder> [<local copy to compare with>]");
                return 2;
            }
            var folder = Path.GetFullPath(args[0]);
            var copy = Path.GetFullPath(args.Length > 1 ? args[1] : args[0]);

            // the server: a dispatcher serving the file commands, and a share that lets anyone read the folder
            var server = new MessageDispatcher();
            server.Parsers.Add(new cyCommandParser());
            HandleManager.SharesList.Add(folder, new cyAccessList { AllowAny = true, Access = FileAccess.Read });
            var attached = new ManualResetEventSlim();
            var listener = new SocketConnection();
            listener.Bind(IPAddress.Loopback, 0);
            listener.Listen(1);
            listener.NewConnection += (sender, socket) =>
            {
                var connection = new SocketConnection(socket);
                server.AttachConnection(connection);
                connection.Receive();
                attached.Set();
            };
            listener.Receive();

            // the client
            var client = new MessageDispatcher();
            var clientConnection = new SocketConnection();
            clientConnection.Connect((IPEndPoint)listener.Socket.LocalEndPoint);
            client.AttachConnection(clientConnection);
            clientConnection.Receive();
            attached.Wait(10000);

            var directory = new cyRemoteDirectoryInfo(folder, client);
            Console.WriteLine($"{folder} on {directory.GetRootInfo().Name}:");
            foreach (var entry in directory.GteFileSystemEntries("*"))
                Console.WriteLine("  " + Path.GetFileName(entry) + (cyDirectory.Exists(entry, client) ? "/" : ""));

            var file = directory.GetFileInfos().FirstOrDefault();
            if (file != null)
            {
                var head = new byte[16];
                int read;
                using (var stream = file.OpenRead())
                    read = stream.Read(head, 0, head.Length);
                Console.WriteLine($"{file.Name}: {file.Length} bytes, {file.Attributes}, written {file.LastWriteTime}, " +
                    $"starts with {BitConverter.ToString(head, 0, read)}");
            }

            var structure = new cyStructure(directory) { InfoLevel = FileInfoLevel.Files | FileInfoLevel.Folders | FileInfoLevel.Size | FileInfoLevel.MD5Hash };
            structure.Get();
            var diff = structure.Compare(new cyDirectoryInfo(copy));
            Console.WriteLine($"{structure.FilesCount} files, {structure.DirectoriesCount} directories, {structure.TotalSize} bytes; " +
                $"{diff.Count} differ from {copy}");
            foreach (var id in diff.Keys)
                Console.WriteLine($"  {structure.GetEntry(id).RelativePath}: {diff[id]}");

            clientConnection.Close();
            listener.Close();
            return 0;
        }
    }
}
