using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Enterprise.Stubs;
using ServerQueryLib;
using Xunit;

namespace Enterprise.Tests
{
    public class ServerQueryTests
    {
        // GameSpy, Source and GoldSrc answers carry only the number of players; getstatus and getInfo list them.
        [Theory]
        [InlineData(ServerType.UnrealTournament, false, 2, "")]
        [InlineData(ServerType.TeamFortress2, false, 2, "")]
        [InlineData(ServerType.HalfLife, true, 2, "")]
        [InlineData(ServerType.CallOfDuty4, false, 2, "Alice,Big Al")]
        [InlineData(ServerType.Doom3, false, 0, "Alice,Big Al")]
        public void GetInfoReadsNameMapAndPlayers(ServerType type, bool goldSrc, int activePlayers, string players)
        {
            using (var game = new GameServer("Test Server", "dm_test", goldSrc, "Alice", "Big Al"))
            using (var left = new GameServer("Test Server", "dm_test", goldSrc, "Big Al"))
            {
                var server = new SQServer { Hostname = "127.0.0.1", QueryPort = game.Port, ServerType = type };
                server.GetInfo();
                Assert.Equal(("Test Server", "dm_test", activePlayers), (server.GameServerName, server.MapName, server.ActivePlayers));
                Assert.Equal(players, string.Join(",", server.Players.Select(p => p.Name)));

                // Alice has left: a second query of the same server lists only who is still there.
                server.QueryPort = left.Port;
                server.GetInfo();
                Assert.Equal(players.Replace("Alice,", ""), string.Join(",", server.Players.Select(p => p.Name)));
            }
        }

        // Unreal Tournament sends each player in a packet of its own, each with the query's id.
        [Fact]
        public void GetInfoReadsEveryGameSpyPacket()
        {
            using (var game = new GameServer("Test Server", "dm_test", false, "Alice", "Big Al"))
            {
                var server = new SQServer { Hostname = "127.0.0.1", QueryPort = game.Port, ServerType = ServerType.UnrealTournament };
                server.GetInfo();
                Assert.Equal(("Alice", "Big Al"), (server.FindProperty("player_0"), server.FindProperty("player_1")));
            }
        }

        [Fact]
        public void GetInfoReadsSourceAndGoldSrcFields()
        {
            using (var source = new GameServer("Test Server", "ctf_2fort", false))
            using (var goldSrc = new GameServer("Test Server", "crossfire", true))
            {
                var server = new SQServer { Hostname = "127.0.0.1", QueryPort = source.Port, ServerType = ServerType.TeamFortress2 };
                server.GetInfo();
                Assert.Equal(("440", true), (server.FindProperty("appid"), server.IsAntiCheat));

                server.ServerType = ServerType.HalfLife;
                server.QueryPort = goldSrc.Port;
                server.GetInfo();
                Assert.Equal(("127.0.0.1:" + goldSrc.Port, true), (server.FindProperty("gameip"), server.IsAntiCheat));
            }
        }

        // The server drops a query that does not return its challenge; the query ends with the reply, not the time-out.
        [Fact]
        public void GetInfoAnswersAGameSpy3Challenge()
        {
            using (var game = new GameServer("Test Server", "dm_test", false))
            {
                var server = new SQServer { Hostname = "127.0.0.1", QueryPort = game.Port, ServerType = ServerType.UnrealTournament3, ResponseTimeout = 5000 };
                var watch = Stopwatch.StartNew();
                server.GetInfo();
                Assert.InRange(watch.ElapsedMilliseconds, 0, server.ResponseTimeout - 1);
            }
        }

        [Fact]
        public void RulesRequestsAskForRules()
        {
            byte[] rules = SQRequestFactory.CreateRequest(ServerRequestType.Rules, ServerRequestType.DefaultRequest, null, ServerProtocol.CryEngine);
            Assert.Equal("rules", Encoding.ASCII.GetString(rules, 4, rules.Length - 4));
        }

        [Fact]
        public void IsAliveOnlyWhenTheServerAnswersAtItsHostname()
        {
            using (var game = new GameServer("Test Server", "dm_test", false))
            {
                var server = new SQServer { Hostname = "127.0.0.2", Port = game.Port, QueryPort = game.Port, ServerType = ServerType.CallOfDuty4 };
                Assert.False(server.IsAlive);
                server.Hostname = "127.0.0.1";
                Assert.True(server.IsAlive);
                game.Dispose();
                Assert.False(server.IsAlive);
            }
        }

        [Fact]
        public void EnabledQueriesOneAtATime()
        {
            using (var silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var server = new SQServer { Hostname = "127.0.0.1", QueryPort = ((IPEndPoint)silent.Client.LocalEndPoint).Port, ServerType = ServerType.CallOfDuty4, ResponseTimeout = 3000 };
                Assert.Equal(1000, server.RefreshInterval);
                server.RefreshInterval = 50;
                server.Enabled = true;
                silent.Client.ReceiveTimeout = 5000;
                var from = new IPEndPoint(IPAddress.Any, 0);
                silent.Receive(ref from);
                // the next query comes once the first has waited out its time-out, not at every tick
                int queries = 0;
                silent.Client.ReceiveTimeout = 100;
                for (var watch = Stopwatch.StartNew(); watch.ElapsedMilliseconds < 1500;)
                    try { silent.Receive(ref from); queries++; } catch (SocketException) { }
                server.Enabled = false;
                Assert.Equal(0, queries);
            }
        }

        [Fact]
        public void ChangesNotifyThePropertyThatChanged()
        {
            var server = new SQServer();
            var names = new List<string>();
            server.PropertyChanged += (s, e) => names.Add(e.PropertyName);
            server.SetInfo();
            server.IsMod = server.IsFriendlyFire = server.IsVoiceEnabled = true;
            Assert.Contains("Version", names);
            Assert.All(names, name => Assert.NotNull(typeof(SQServer).GetProperty(name)));
        }

        [Fact]
        public async Task GetInfoGivesUpOnASilentServer()
        {
            using (var silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var server = new SQServer { Hostname = "127.0.0.1", QueryPort = ((IPEndPoint)silent.Client.LocalEndPoint).Port, ServerType = ServerType.CallOfDuty4 };
                var info = Task.Run(() => server.GetInfo());
                Assert.Same(info, await Task.WhenAny(info, Task.Delay(10000)));
                Assert.Null(server.GameServerName);
            }
        }
    }
}
