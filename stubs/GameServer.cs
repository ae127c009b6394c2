// Stand-in for a game server's UDP query port, as ServerQueryLib queries it: answers GameSpy's \status\,
// Source's and GoldSrc's A2S_INFO, Quake 3 / Call of Duty's getstatus and Doom 3's getInfo in each game's reply
// format, with the name, map and players it is started with. Listens on 127.0.0.1 at a free port.
namespace Enterprise.Stubs
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading;

    public sealed class GameServer : IDisposable
    {
        private readonly UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        private readonly string name, map;
        private readonly string[] players;
        private readonly bool goldSrc;

        public GameServer(string name, string map, bool goldSrc, params string[] players)
        {
            this.name = name;
            this.map = map;
            this.goldSrc = goldSrc;
            this.players = players;
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public int Port => ((IPEndPoint)udp.Client.LocalEndPoint).Port;

        public void Dispose() => udp.Close();

        private void Serve()
        {
            try
            {
                for (;;)
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    byte[] reply = Answer(udp.Receive(ref from));
                    if (reply.Length > 0)
                        udp.Send(reply, reply.Length, from);
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { }
        }

        private byte[] Answer(byte[] request)
        {
            string text = Encoding.ASCII.GetString(request.SkipWhile(b => b == 0xFF).ToArray());
            var reply = new MemoryStream();
            var w = new BinaryWriter(reply);
            void Put(string s, bool terminated = true)
            {
                w.Write(Encoding.ASCII.GetBytes(s));
                if (terminated) w.Write((byte)0);
            }
            if (text.StartsWith("\\status\\"))
            {
                Put($"\\gamename\\ut\\hostname\\{name}\\mapname\\{map}\\numplayers\\{players.Length}\\maxplayers\\16", false);
                for (int i = 0; i < players.Length; i++)
                    Put($"\\player_{i}\\{players[i]}\\frags_{i}\\{i}", false);
                Put("\\final\\\\queryid\\1.1", false);
            }
            else if (text.StartsWith("TSource Engine Query") && goldSrc)
            {
                w.Write(-1);
                w.Write((byte)'m');
                Put("127.0.0.1:" + Port); Put(name); Put(map); Put("valve"); Put("Half-Life");
                w.Write(new byte[] { (byte)players.Length, 16, 47, (byte)'d', (byte)'l', 0, 0, 1, 0 });
            }
            else if (text.StartsWith("TSource Engine Query"))
            {
                w.Write(-1);
                w.Write(new byte[] { (byte)'I', 17 });
                Put(name); Put(map); Put("cstrike"); Put("Counter-Strike: Source");
                w.Write((short)240);
                w.Write(new byte[] { (byte)players.Length, 16, 0, (byte)'d', (byte)'l', 0, 1 });
                Put("1.0.0.0");
            }
            else if (text.StartsWith("getstatus"))
            {
                w.Write(-1);
                Put($"statusResponse\n\\sv_hostname\\{name}\\mapname\\{map}\\sv_maxclients\\16\n", false);
                for (int i = 0; i < players.Length; i++)
                    Put($"{i} 50 \"{players[i]}\"\n", false);
            }
            else if (text.StartsWith("getInfo"))
            {
                w.Write((short)-1);
                Put("infoResponse");
                w.Write(request.Length >= 14 ? BitConverter.ToInt32(request, 10) : -1); // the client's challenge
                w.Write(0x10029); // protocol 1.41
                foreach (string s in new[] { "si_name", name, "si_map", map, "si_maxPlayers", "16", "", "" })
                    Put(s);
                for (int i = 0; i < players.Length; i++)
                {
                    w.Write((byte)i); w.Write((short)50); w.Write(16000); Put(players[i]);
                }
                w.Write((byte)32);
                w.Write(0); // OS mask
            }
            return reply.ToArray();
        }
    }
}
