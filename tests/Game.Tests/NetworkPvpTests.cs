/*
 * Tests the PvP manager and the request, event and mail routing of MyNetClient mostly without a
 * socket; one test connects over loopback through Peer. FeedClient pushes packets straight into
 * HandlePacket and drains the outgoing queue, so a test can feed packets, call Update, and then
 * inspect what would have gone out. The PvpManager tests put a FeedClient into its private
 * NetClient field by reflection and call its private handlers with packets parsed from wire-format
 * JSON. Tests that create a PlayerContext rely on Dispose to destroy it and clear the static S and
 * UIGlobal.BlockInput, because those are process-wide and would otherwise carry into the next
 * test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using netshared;
using Newtonsoft.Json;
using Pvp;
using Xunit;

namespace Game.Tests.Network
{
    /// <summary>MyNetClient without a socket: packets go in as the network thread hands them over.</summary>
    sealed class FeedClient : MyNetClient
    {
        /// <summary>
        /// The tests always call Update after feeding: nothing fed here reaches a registered
        /// handler before that, as UpdateRoutesErrorsRepliesPacketsAndEvents shows.
        /// </summary>
        public void Feed(UserPacket p) { HandlePacket(p); }

        public List<UserPacket> Sent()
        {
            var list = new List<UserPacket>();
            // Loops until GetNextPacketToSend returns null, so each call returns only what was
            // queued since the previous call, and a second call made right after returns an empty
            // list.
            for (UserPacket p; (p = GetNextPacketToSend()) != null;) list.Add(p);
            return list;
        }
    }

    /// <summary>
    /// xUnit builds a new instance for every test and calls Dispose after each one, so the cleanup
    /// below runs once per test.
    /// </summary>
    public class PvpTests : IDisposable
    {
        public void Dispose()
        {
            // DestroyImmediate is used because no frame loop runs here to carry out a deferred
            // Destroy.
            if (PlayerContext.S != null) UnityEngine.Object.DestroyImmediate(PlayerContext.S.gameObject);
            // Sets the static S back to null through reflection, so a later test never sees this
            // test's context.
            typeof(PlayerContext).GetProperty("S").SetValue(null, null);
            // BattleStartFindsTheOpponent... sets BlockInput to true and leaves it set, so it is
            // cleared here.
            UIGlobal.BlockInput = false;
        }

        // PvpManager.StartIfNotStarted wires its handlers to a client of the arena's server, which isn't
        // here: the handlers are called as the client would call them.
        static void Handle(PvpManager m, string handler, object packet)
        {
            // Looks the handler up by name as a private instance method; if the name does not
            // match, GetMethod returns null and the call throws NullReferenceException.
            typeof(PvpManager).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m, new[] { packet });
        }

        static PvpManager Manager(FeedClient c)
        {
            var m = new PvpManager();
            // Whatever the manager sends now lands in the FeedClient's queue, which is how the
            // avatar request is checked.
            typeof(PvpManager).GetField("NetClient", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(m, c);
            return m;
        }

        static T Parse<T>(string json) { return JsonConvert.DeserializeObject<T>(json); }

        /// <summary>
        /// The cases bracket two conditions. 4 wins against 4 losses fails while 7 against 4
        /// passes, so the win-to-loss ratio must be above one. 3 unbeaten battles fail while 6
        /// pass, so a minimum battle count between 4 and 6 is also needed.
        /// </summary>
        [Theory]
        [InlineData(7, 4, true)]
        [InlineData(4, 4, false)]  // a ratio of exactly 100 % is not enough
        [InlineData(6, 0, true)]
        [InlineData(3, 0, false)]  // too few battles
        [InlineData(2, 9, false)]
        public void StrongAiFollowsThePlayersRecord(int won, int lost, bool strong)
        {
            new UnityEngine.GameObject("pc").AddComponent<PlayerContext>();
            var m = Manager(new FeedClient());
            Assert.False(m.ShouldUseStrongAI); // no record yet
            // "tp" becomes PastTournamentPlayerPlace (3), and the record's "win" and "los" are the
            // counts the strong-AI decision uses.
            Handle(m, "OnPlayerInfoUpdate", Parse<PvpArenaPlayerInfoPacket>(
                "{\"tp\":3,\"my\":{\"rec\":{\"id\":77,\"win\":" + won + ",\"los\":" + lost + "}}}"));
            Assert.Equal(3, m.PastTournamentPlayerPlace);
            Assert.Equal(strong, m.ShouldUseStrongAI);
        }

        [Fact]
        public void TablesGiveThePlayersPlace()
        {
            new UnityEngine.GameObject("pc").AddComponent<PlayerContext>();
            var m = Manager(new FeedClient());
            // Registers id 77 as the player's own record, so the table entries below can be
            // matched against it.
            Handle(m, "OnPlayerInfoUpdate", Parse<PvpArenaPlayerInfoPacket>("{\"my\":{\"rec\":{\"id\":77}}}"));
            const string places = "\"pls\":[{\"awrd\":[{\"Count\":500},{\"Count\":1}]},{\"awrd\":[{\"Count\":200}]}]";
            // Id 77 is the second entry, so the place is 2 by position rather than "plc". Awards
            // keep the first Count of each place, giving 500 and 200; the extra 1 is dropped. "ft"
            // of ten minutes becomes a finish time about ten minutes ahead of now.
            Handle(m, "OnTournamentUpdate", Parse<PvpArenaTournamentTableUpdate>(
                "{\"plc\":40,\"ft\":\"00:10:00\"," + places + ",\"entrs\":[{\"rec\":{\"id\":5}},{\"rec\":{\"id\":77}}]}"));
            Assert.Equal(2, m.TournamentPlayerPlace);
            Assert.Equal(new[] { 500, 200 }, m.TournamentAwards);
            Assert.True(m.IsTournamentActive);
            Assert.InRange((m.TournamentFinishTime.Value - DateTime.UtcNow).TotalMinutes, 9.9, 10);
            // A tournament table alone does not make the initial data available; the rating table
            // at the end of this test does.
            Assert.False(m.IsInitialDataAvailable);

            // The player is missing from these entries, so the place falls back to "plc", which is
            // 40.
            Handle(m, "OnTournamentUpdate", Parse<PvpArenaTournamentTableUpdate>(
                "{\"plc\":40," + places + ",\"entrs\":[{\"rec\":{\"id\":5}}]}"));
            Assert.Equal(40, m.TournamentPlayerPlace);
            // Id 77 is the first entry, so the rating place becomes 1, not the 12 given in "plc".
            Handle(m, "OnRatingTableUpdate", Parse<PvpArenaRatingTableUpdate>("{\"plc\":12,\"entrs\":[{\"rec\":{\"id\":77}}]}"));
            Assert.Equal(1, m.RatingPlayerPlace);
            Assert.True(m.IsInitialDataAvailable);
        }

        [Fact]
        public void BattleStartFindsTheOpponentAndAStrayResultResetsTheConnection()
        {
            var c = new FeedClient();
            var m = Manager(c);
            PvpArenaBattlePlayer found = null;
            // OpponentFound receives the first element of "en".
            m.OpponentFound += o => found = o;
            Handle(m, "OnPvpBattleStartedEvent", Parse<PvpArenaBattleStartedEvent>(
                "{\"id\":9,\"bt\":0,\"en\":[{\"Record\":{\"id\":5,\"nm\":\"foe\"}}]}"));
            Assert.Equal(9, m.CurrentBattleId);
            Assert.Equal("foe", found.Record.Name);
            // Starting the battle queues exactly one packet, an avatar request for enemy id 5.
            Assert.Equal(5, Assert.IsType<PvpArenaAvatarRequest>(Assert.Single(c.Sent())).PlayertId.GetId());

            // The private _stop flag of NetClientBase shows whether the manager told the client to
            // stop.
            var stopped = typeof(NetClientBase).GetField("_stop", BindingFlags.NonPublic | BindingFlags.Instance);
            // Set beforehand so the test can see whether a finish handler clears it.
            UIGlobal.BlockInput = true;
            // the server never confirmed the start: the result is ignored
            Handle(m, "OnBattleFinished", Parse<PvpArenaBattleFinishedEvent>("{\"btlid\":9,\"addexp\":30}"));
            Assert.True(UIGlobal.BlockInput);
            // The ignored result neither clears BlockInput nor stops the client.
            Assert.False((bool)stopped.GetValue(c));
            // a result for another battle: client and server are out of step
            Handle(m, "OnBattleActuallyStartedEvent", new PvpArenaBattleActuallyStartedEvent());
            // The result names battle 8 while 9 is current: the client is told to stop, yet
            // BlockInput stays set.
            Handle(m, "OnBattleFinished", Parse<PvpArenaBattleFinishedEvent>("{\"btlid\":8}"));
            Assert.True(UIGlobal.BlockInput);
            Assert.True((bool)stopped.GetValue(c));
        }

        [Fact]
        public void ConnectsOnTheMainThreadAsksForMailAndDeliversPackets()
        {
            // This test uses the real MyNetClient, whose connect and disconnect callbacks arrive
            // through this context's Asyncs.
            var pc = new UnityEngine.GameObject("pc").AddComponent<PlayerContext>();
            using (var peer = new Peer())
            {
                var c = new MyNetClient { ServerHostIp = "127.0.0.1", Port = peer.Port, Name = "pvp" };
                var log = new List<string>();
                c.ConnectedEvent += (id, sid, msg) => log.Add("connected " + id.GetId() + " " + sid);
                c.Disconnect += () => log.Add("disconnected");
                c.NetReceivePacket<TestPacket>(p => log.Add("packet " + p.Num));
                // Awake comes before StartClient, the same order TestClient uses.
                c.Awake();
                c.StartClient();
                try
                {
                    peer.Accept();
                    Assert.IsType<LoginPacket>(peer.Read());
                    peer.Send(new LoggedInPacket(new PlayerId(77), "", "s1", 0, null));
                    // the network thread hands the connect over to the frame loop's asyncs
                    Assert.True(TestClient.WaitFor(() => pc.Asyncs.Items.size > 0));
                    // ConnectedEvent has not fired yet: it runs only when the test, acting as the
                    // frame loop, updates the asyncs.
                    Assert.Empty(log);
                    pc.Asyncs.Filter(a => a.Update());
                    Assert.Equal(new[] { "connected 77 s1" }, log);
                    // Once connected, the client asks for unread mail; ReadNonPing skips any ping
                    // sent before that request.
                    Assert.Equal(MailMessagesRequestFlag.Unread, Assert.IsType<MailMessagesRequest>(peer.ReadNonPing()).Flags);

                    peer.Send(new TestPacket(5));
                    // Received packets reach handlers only inside c.Update, so the wait calls it
                    // on every poll.
                    Assert.True(TestClient.WaitFor(() => { c.Update(); return log.Count == 2; }));
                    Assert.Equal("packet 5", log[1]);
                }
                finally { c.Shutdown(); }
                // Shutdown also passes the disconnect through the asyncs, so they need another
                // pass before Disconnect fires.
                Assert.True(TestClient.WaitFor(() => pc.Asyncs.Items.size > 0));
                pc.Asyncs.Filter(a => a.Update());
                Assert.Equal("disconnected", log.Last());
            }
        }

        [Fact]
        public void UpdateRoutesErrorsRepliesPacketsAndEvents()
        {
            var c = new FeedClient();
            var log = new List<string>();
            c.Error += m => log.Add("global " + m);
            c.NetSendPacket(new TestPacket(1), m => log.Add("req2 " + m));          // request 2
            c.NetSendPacket(new TestPacket(2), null, p => log.Add("req3 " + ((TestPacket)p).Num)); // request 3
            c.NetReceivePacket<TestPacket>(p => log.Add("packet " + p.Num));
            c.NetReceiveEvent<PvpArenaPlayerRegisteredEvent>(e => log.Add("event " + e.AvatarCrc));
            // Both requests are queued in the order they were sent.
            Assert.Equal(new[] { 1, 2 }, c.Sent().Cast<TestPacket>().Select(p => p.Num));

            c.Feed(new GameErrorPacket(SystemMessage.PLAYER_IN_PVP_BATTLE) { RequestNum = 2 });
            c.Feed(new GameErrorPacket(SystemMessage.PLAYER_IN_PVP_BATTLE) { RequestNum = 2 }); // handler used up
            c.Feed(new TestPacket(5) { RequestNum = 3 });
            c.Feed(new TestPacket(6) { RequestNum = 3 });
            c.Feed(new NotificationPacket(new PvpArenaPlayerRegisteredEvent { AvatarCrc = 7 }));
            c.Update();

            // Each request handler is used once. The first error goes to request 2's handler and
            // its copy falls through to the global Error. Reply 5 goes to request 3's handler, and
            // reply 6, with the same RequestNum, falls through to the general TestPacket handler.
            // The notification reaches the handler registered for its event type.
            Assert.Equal(new[] { "req2 PLAYER_IN_PVP_BATTLE", "global PLAYER_IN_PVP_BATTLE", "req3 5", "packet 6", "event 7" }, log);
            log.Clear();
            // The first Update handled everything fed before it, so a second one has nothing left.
            c.Update();
            Assert.Empty(log);
        }

        static IncomingMailPackage Mail(string messages)
        {
            // Wraps the given message objects in a package under "msgs", in the package's
            // wire-format JSON.
            return JsonConvert.DeserializeObject<IncomingMailPackage>("{\"msgs\":[" + messages + "]}");
        }

        /// <summary>
        /// Mail id 5 whose body has type tag 2 and carries a battle-finished event for battle 9
        /// with 30 exp.
        /// </summary>
        const string BattleMail = "{\"id\":{\"id\":5},\"body\":{\"t\":2,\"b\":{\"ev\":{\"id\":9,\"ev\":{\"btlid\":9,\"addexp\":30}}}}}";
        /// <summary>
        /// Mail id 6 with type tag 3; no handler is registered for it in the test below.
        /// </summary>
        const string PrizeMail = "{\"id\":{\"id\":6},\"body\":{\"t\":3,\"b\":{\"pc\":\"P1\"}}}";

        [Fact]
        public void MailIsAskedForHandledOnceAndConfirmed()
        {
            var pc = new UnityEngine.GameObject("pc").AddComponent<PlayerContext>();
            var c = new FeedClient();
            var got = new List<PvpArenaBattleFinishedEvent>();
            c.NetReceiveEventFromMail<PvpArenaBattleFinishedEvent>(got.Add);

            // A new-mail notification makes the client ask for unread messages on its next Update.
            c.Feed(new NotificationPacket(new NewMailMessageEvent()));
            c.Update();
            var ask = Assert.IsType<MailMessagesRequest>(Assert.Single(c.Sent()));
            Assert.Equal(MailMessagesRequestFlag.Unread, ask.Flags);

            // a prize with nobody to claim it stays unprocessed and unconfirmed
            c.Feed(Mail(BattleMail + "," + PrizeMail));
            c.Update();
            Assert.Equal(30, Assert.Single(got).ExpAdded);
            Assert.Equal(9, got[0].BattleId);
            // PlayerContext keeps id 5 as processed until the server confirms it as read; the
            // prize mail, 6, is not listed.
            Assert.Equal(new long[] { 5 }, pc.MailMessagesProcessedButNotConfirmedReadOnServer);
            // A read confirmation goes out for mail 5 only.
            Assert.Equal(5, Assert.IsType<MailMessageReadPacket>(Assert.Single(c.Sent())).MailId.GetId());

            // delivered again before the server confirmed it: not applied twice, confirmed again
            c.Feed(Mail(BattleMail));
            c.Update();
            // The event is not delivered again, because id 5 is still in the processed list.
            Assert.Single(got);
            Assert.Equal(5, Assert.IsType<MailMessageReadPacket>(Assert.Single(c.Sent())).MailId.GetId());

            // The server's confirmation removes id 5 from the list and sends nothing in reply.
            c.Feed(new MailMessageMarkedReadBySeverPacket { MailId = new MailMessageId(5) });
            c.Update();
            Assert.Empty(pc.MailMessagesProcessedButNotConfirmedReadOnServer);
            Assert.Empty(c.Sent());
        }
    }
}
