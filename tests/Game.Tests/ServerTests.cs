using System;
using System.IO;
using netshared;
using Pvp;
using Xunit;

namespace Game.Tests.Server
{
    /// <summary>
    /// The client against the game-server stand-in (stubs/GameServer) that the start program starts on loopback.
    /// </summary>
    public class ServerTests
    {
        [Fact]
        public void TheClientAuthorisesWithTheUserIdThatTheServerGivesOut()
        {
            var tmp = StartRun.NewFolder();
            var log = StartRun.Run(tmp, "120", "init");
            Assert.Contains("[game server] auth of device", log);
            Assert.Contains("WServer: responce received\nuser_id=1\n", log);
            // the arena logs in with it
            Assert.Contains("connected PlayerId: 1", log);
            // the device keeps its user id on its next start
            Assert.Contains("responce received\nuser_id=1\n", StartRun.Run(tmp, "120", "init"));
        }

        // From the start: the first session's player is chosen and named, the tutorial's tasks button is tapped, then the
        // menu's PVP button opens the arena; its search registers the player, the stand-in pairs it with a ship of the game's
        // data, the fight closes the arena's windows and the battle runs inside fsp_base to its end; the result comes as
        // mail, which is confirmed, and is shown; closing it opens the arena again, and the save holds the rating and the
        // experience.
        [Fact]
        public void TheArenaBattleFromThePvpButtonRunsToItsEndAndItsResultIsShownAndSaved()
        {
            var tmp = StartRun.NewFolder();
            var log = StartRun.Run(tmp, "1400", "init", "245:tap:512,384", "250:click:PersonasList", "280:click:OkButton", "330:click:OKButton",
                "420:click:TasksButton", "450:click:PVPButton", "+70:click:UI Root/UI Camera/PVPWindow(Clone)/ActionButton", "+50:click:FightButton",
                "620-1300:click:UI Root/UI Camera/PVPResultsWindow(Clone)/OkButton");
            var at = 0;
            foreach (var line in new[] { "StartTransition True: PVPWindow", "[game server] user 1 paired with Scout (user 0) in battle 1", "StartTransition False: PVPWindow",
                "PlayerContext.CurrentScreen = Battle", "Phase changed: BattleEnd", "PlayerContext.CurrentScreen = FreeSpace",
                "[game server] battle 1 of user 1 WON: rating 10, honor +1, exp +50 (mail 1)", "Processing mail message: EventMessageBody [1]",
                "Experience changed: 50", "StartTransition True: PVPResultsWindow", "[game server] mail 1 of user 1 read", "StartTransition True: PVPWindow" })
                Assert.True((at = log.IndexOf(line, at, StringComparison.Ordinal)) >= 0, line + " missing in order");
            var save = Game.Tests.Economy.EconomyTests.Save(tmp);
            Assert.Equal(new[] { 10, 50 }, new[] { (int)save["CachedPvpRating"], (int)save["experience"] });
        }

        // A device whose save the server holds starts with its local save deleted: the auth tells the server that there is
        // no save on disk (the start save is written after it), the server answers restore_user and the client takes the
        // save back through restore_save.php onto the disk, where the next start finds the chosen player.
        [Fact]
        public void ASecondRunWithTheLocalSaveDeletedGetsTheSaveBackFromTheServer()
        {
            var tmp = StartRun.NewFolder();
            StartRun.Run(tmp, "360", "init", "245:tap:512,384", "250:click:PersonasList", "280:click:OkButton", "330:click:OKButton");
            var local = Path.Combine(tmp, "unity-standin", "persistent", "save.txt");
            var saved = File.ReadAllBytes(local);
            // the save as the client's upload carries it (save.php: the user, the save's guid and increment, the file)
            using (var server = new GameServer(Path.Combine(tmp, "unity-standin", "server"), Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "Json", "ru")))
            using (var http = new System.Net.Http.HttpClient())
                Assert.Equal("1", http.PostAsync("http://127.0.0.1:" + server.HttpPort + "/save.php?u=1&saveGuid=g&saveIncrement=1", new System.Net.Http.ByteArrayContent(saved)).Result.Content.ReadAsStringAsync().Result);
            File.Delete(local);
            var log = StartRun.Run(tmp, "150", "init");
            Assert.Contains("d[0][save]=n", log);
            Assert.Contains("restore_user=1\n", log);
            Assert.Contains("[game server] save of user 1 given back", log);
            Assert.Contains("Save restored", log);
            Assert.Equal(saved, File.ReadAllBytes(local));
            Assert.Equal("Pilot", (string)Game.Tests.Economy.EconomyTests.Save(tmp)["PlayerName"]);
        }

        [Fact]
        public void TheArenaPairsThePlayerAndMailsTheResultOfTheBattle()
        {
            var folder = Path.Combine(Path.GetTempPath(), "server-" + Guid.NewGuid().ToString("N"));
            var pc = new UnityEngine.GameObject("pc").AddComponent<PlayerContext>();
            using (var server = new GameServer(folder, Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "Json", "ru")))
            {
                var c = new MyNetClient { ServerHostIp = "127.0.0.1", Port = server.PvpPort, Name = "client", StatsId = "7" };
                PvpArenaBattleStartedEvent started = null;
                PvpArenaBattleFinishedEvent finished = null;
                bool actuallyStarted = false;
                c.NetReceiveEvent<PvpArenaBattleStartedEvent>(e => started = e);
                c.NetReceiveEvent<PvpArenaBattleActuallyStartedEvent>(e => actuallyStarted = true);
                c.NetReceiveEventFromPacketsOrMail<PvpArenaBattleFinishedEvent>(e => finished = e);
                Func<Func<bool>, bool> frames = until => Network.TestClient.WaitFor(() => { pc.Asyncs.Filter(a => a.Update()); c.Update(); return until(); });
                c.Awake();
                c.StartClient();
                try
                {
                    Assert.True(frames(() => c.Connected));
                    c.NetSendPacket(new PvpArenaPlayerRegisterRequest(new PvpArenaPlayer("pilot", 3, new PvpShipInfo { ShipTemplateID = 1 })));
                    Assert.True(frames(() => started != null));
                    // nobody else has been seen: a player's ship of the game's data with its weapon
                    Assert.Equal(new object[] { "Scout", 300, 202 }, new object[] { started.Enemies[0].Record.Name, started.Enemies[0].Player.Ship.ShipTemplateID, started.Enemies[0].Player.Ship.EquipmentIDs[0] });
                    c.NetSendPacket(new PvpArenaBattleStartedByClientPacket());
                    Assert.True(frames(() => actuallyStarted));
                    c.NetSendPacket(new PvpArenaPlayerBattleFinishedPacket(new PvpArenaBattleResult(PvpArenaBattleResultStatus.WON, new PvpArenaBattlePlayerStats(), new PvpArenaBattlePlayerStats())));
                    // the result comes as mail, which the client confirms and the server marks read
                    Assert.True(frames(() => finished != null));
                    Assert.Equal(new object[] { started.BattleId, 10, 1, PvpArenaBattleResultStatus.WON }, new object[] { finished.BattleId, finished.RatingAdded, finished.PointsAdded, finished.BattleResultStatus });
                    Assert.True(frames(() => pc.MailMessagesProcessedButNotConfirmedReadOnServer.Count == 0));
                }
                finally
                {
                    c.Shutdown();
                    UnityEngine.Object.DestroyImmediate(pc.gameObject);
                    typeof(PlayerContext).GetProperty("S").SetValue(null, null);
                }
            }
        }

        [Fact]
        public void AMessageThatNeverReachesTheServerIsReportedNotSent()
        {
            // the server's host resolves to a port where nothing listens
            var closed = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            closed.Start();
            var host = new Uri(SocialStats.SERVER_URL).Host;
            UnityEngine.EngineHost.Hosts[host] = "127.0.0.1:" + ((System.Net.IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            new Data.EditorParsedData(false);
            var go = new UnityEngine.GameObject("server");
            go.AddComponent<WSrvClient>();
            var thread = go.AddComponent<WServerThread>();
            try
            {
                UnityEngine.EngineHost.RunFrames(1);
                bool notSent = false;
                thread.SendMessage(new StatsMessageFreeGoldStats { MaxTry = 1, NotSend = () => notSent = true });
                Assert.True(Network.TestClient.WaitFor(() => { UnityEngine.EngineHost.RunFrames(10); return notSent; }, 10000));
            }
            finally
            {
                UnityEngine.Object.DestroyImmediate(go);
                // WSrvClient's report of logged exceptions goes with it
                UnityEngine.Application.RegisterLogCallback(null);
                WServerThread.S = null;
                WSrvClient.S = null;
                UnityEngine.EngineHost.Hosts.Remove(host);
                Data.EditorParsedData.S = null;
            }
        }

        [Fact]
        public void AReplyReachesTheHandlerOfItsRequest()
        {
            var folder = Path.Combine(Path.GetTempPath(), "server-" + Guid.NewGuid().ToString("N"));
            var pc = new UnityEngine.GameObject("pc").AddComponent<PlayerContext>();
            using (var server = new GameServer(folder, Path.Combine(AppContext.BaseDirectory, "Resources", "Data", "Json", "ru")))
            {
                var c = new MyNetClient { ServerHostIp = "127.0.0.1", Port = server.PvpPort, Name = "client", StatsId = "7" };
                c.Awake();
                c.StartClient();
                try
                {
                    Assert.True(Network.TestClient.WaitFor(() => c.Connected));
                    PvpArenaPlayerInfoPacket reply = null;
                    c.NetSendPacket(new PvpArenaTournamentTableRequest(), null, null);
                    c.NetSendPacket(new PvpArenaPlayerInfoRequest(), null, p => reply = (PvpArenaPlayerInfoPacket)p);
                    Assert.True(Network.TestClient.WaitFor(() => { c.Update(); return reply != null; }));
                    Assert.Empty(reply.LastBattles);
                }
                finally
                {
                    c.Shutdown();
                    UnityEngine.Object.DestroyImmediate(pc.gameObject);
                    typeof(PlayerContext).GetProperty("S").SetValue(null, null);
                }
            }
        }
    }
}
