using System.Linq;
using System.Net;
using System.Net.Sockets;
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
        [InlineData(ServerType.CounterStrikeSource, false, 2, "")]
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
