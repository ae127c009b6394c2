// Stand-in for a game server's UDP query port, as ServerQueryLib queries it: answers GameSpy's \status\,
// GameSpy3's challenge and query, Source's and GoldSrc's A2S_INFO, Quake 3 / Call of Duty's getstatus and Doom 3's
// getInfo in each game's reply format, with the name, map and players it is started with. Listens on 127.0.0.1 at a
// free port.
namespace Enterprise.Stubs
{
    using System;
    using System.Collections.Generic;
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
        private readonly int challenge = new Random().Next(int.MinValue, int.MaxValue);
        private int queries;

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
                    foreach (byte[] reply in Answer(udp.Receive(ref from)))
                        if (reply.Length > 0)
                            udp.Send(reply, reply.Length, from);
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { }
        }

        private IEnumerable<byte[]> Answer(byte[] request)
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
                // as Unreal Tournament does: the server's keys, then each player in a packet of its own, numbered under one query id
                string[] packets = new[] { $"\\gamename\\ut\\hostname\\{name}\\mapname\\{map}\\numplayers\\{players.Length}\\maxplayers\\16" }
                    .Concat(players.Select((p, i) => $"\\player_{i}\\{p}\\frags_{i}\\{i}")).ToArray();
                packets[packets.Length - 1] += "\\final\\";
                int query = ++queries;
                return packets.Select((p, i) => Encoding.ASCII.GetBytes($"{p}\\queryid\\{query}.{i + 1}")).ToArray();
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
                Put(name); Put(map); Put("tf"); Put("Team Fortress");
                w.Write((short)440);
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
            else if (request.Length >= 7 && request[0] == 0xFE && request[1] == 0xFD)
            {
                // GameSpy3: the challenge in ASCII digits; a query that returns it (big-endian) gets one packet of the
                // split format, with the server's keys when it asks for them
                if (request[2] != 9 && (request.Length < 15 || IPAddress.NetworkToHostOrder(BitConverter.ToInt32(request, 7)) != challenge))
                    return new byte[0][];
                w.Write(request, 2, 5); // type and the client's session id
                if (request[2] == 9)
                    Put(challenge.ToString());
                else
                {
                    Put("splitnum");
                    w.Write(new byte[] { 0x80, 0 });
                    if (request[11] == 0xFF)
                        foreach (string s in new[] { "hostname", name, "mapname", map, "numplayers", players.Length.ToString(), "maxplayers", "16" })
                            Put(s);
                    Put("");
                }
            }
            return new[] { reply.ToArray() };
        }
    }
}
