/*
 * Runs a NetClient against a loopback TCP peer that plays the server, then checks login, framing,
 * encryption, compression, robust-session numbering and the ways a session ends. Peer listens on a
 * free port and reads and writes frames through Frames, using its Crypt once a test sets it.
 * TestClient sets up the connection fields and starts the client in its constructor, then polls
 * the client's packet queue. Each test creates the Peer first, then the client on its port, logs
 * in with the Login helper, exchanges packets, and calls Shutdown in finally. Peer.LastHeader
 * holds the header of the latest frame read, so tests check it right after the read that matters.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Lzf;
using netshared;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using SevenZip;
using Xunit;

namespace Game.Tests.Network
{
    /// <summary>
    /// The server side of one connection on 127.0.0.1, framing packets as NetClientBase reads them (the game-server
    /// stand-in's Frames: PacketHeader, then a BSON body, optionally LZF-compressed and encrypted).
    /// </summary>
    sealed class Peer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system pick a free port, which Port reads back, so no test
        /// needs a fixed port.
        /// </summary>
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        Socket _s;
        /// <summary>
        /// Null until a test sets it, so the LoginPacket and the LoggedInPacket always cross the
        /// wire unencrypted; tests that hand the client a key set this right after Login.
        /// </summary>
        public GameCrypt Crypt;
        /// <summary>
        /// Every Read overwrites this, pings included, so a check of Num or LastRecvNum must follow
        /// the read it is meant for.
        /// </summary>
        public PacketHeader LastHeader;

        public Peer() { _listener.Start(); }

        public int Port { get { return ((IPEndPoint)_listener.LocalEndpoint).Port; } }

        /// <summary>
        /// The wait for the connection fails the test after ms, and the same ms becomes the receive
        /// timeout, so a later read from a silent client fails instead of hanging. Tests call
        /// Accept again on the same Peer when the client reconnects after a resume or a redirect.
        /// </summary>
        public void Accept(int ms = 5000)
        {
            var task = _listener.AcceptSocketAsync();
            Assert.True(task.Wait(ms), "client did not connect");
            _s = task.Result;
            _s.ReceiveTimeout = ms;
        }

        /// <summary>Reads one frame; returns the packet and the body as it came off the wire.</summary>
        public UserPacket Read(out byte[] wire) { return Frames.Read(_s, Crypt, out LastHeader, out wire); }

        /// <summary>
        /// The wire bytes are discarded; only the encryption test needs them.
        /// </summary>
        public UserPacket Read() { byte[] wire; return Read(out wire); }

        /// <summary>Reads frames, skipping pings, until a non-ping packet arrives.</summary>
        public UserPacket ReadNonPing()
        {
            // Read returns null for a ping (ManyUnackedReceivedPacketsForceAPing asserts this), so
            // null means skip and read on; after 20 pings in a row the test fails.
            for (int i = 0; i < 20; i++)
            {
                var p = Read();
                if (p != null) return p;
            }
            throw new Exception("only pings");
        }

        public void Send(Packet p, ushort num = 0, ushort ack = 0, bool compress = false) { Frames.Send(_s, Crypt, p, num, ack, compress); }

        public void SendRaw(PacketHeader h, byte[] body) { Frames.SendRaw(_s, Crypt, h, body); }

        /// <summary>True if nothing arrives within ms.</summary>
        public bool Quiet(int ms)
        {
            // Peek leaves any byte in place for the next Read. A byte or a close (Receive returns
            // 0) gives false; only a TimedOut socket error gives true. The finally block restores
            // 5000 ms whatever Accept set.
            _s.ReceiveTimeout = ms;
            try { return _s.Receive(new byte[1], SocketFlags.Peek) < 0; }
            catch (SocketException e) { return e.SocketErrorCode == SocketError.TimedOut; }
            finally { _s.ReceiveTimeout = 5000; }
        }

        /// <summary>
        /// Bypasses Frames and writes the bytes as given, so the client gets a header with no body
        /// after it.
        /// </summary>
        public void SendHeaderOnly(byte[] head) { _s.Send(head); }

        /// <summary>True once the client has closed the connection (within ms).</summary>
        public bool ClosedByClient(int ms = 5000)
        {
            // Drains and discards whatever still arrives (pings or packets) until Receive returns
            // 0, an orderly close, or throws a socket error other than a timeout, such as a reset.
            // A timeout only repeats the loop. Each Receive can block for the whole receive
            // timeout, so the deadline can be overrun by about one timeout.
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            var buf = new byte[4096];
            while (DateTime.UtcNow < end)
            {
                try { if (_s.Receive(buf) == 0) return true; }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.TimedOut) { }
                catch (SocketException) { return true; }
            }
            return false;
        }

        public void Dispose()
        {
            // _s stays null if Accept never ran, for example when the constructor of a test failed
            // before it.
            if (_s != null) _s.Close();
            _listener.Stop();
        }
    }

    /// <summary>
    /// Collects the client's log lines, each tagged with its level letter; the concurrent queue
    /// allows logging from any thread.
    /// </summary>
    sealed class ListLogger : ILogger
    {
        public readonly ConcurrentQueue<string> Lines = new ConcurrentQueue<string>();
        public void Error(object msg) { Lines.Enqueue("E " + msg); }
        public void Info(object msg) { Lines.Enqueue("I " + msg); }
        public void Debug(object msg) { Lines.Enqueue("D " + msg); }
        public void Warn(object msg) { Lines.Enqueue("W " + msg); }
    }

    sealed class TestClient : NetClient
    {
        /// <summary>
        /// Setting the fields before Awake and StartClient makes the client connect as soon as it
        /// is built, so the Peer must already be listening. Login checks these same values in the
        /// LoginPacket, and ClientType 2 arrives there as a byte.
        /// </summary>
        public TestClient(int port) : base(new ListLogger())
        {
            ServerHostIp = "127.0.0.1";
            Port = port;
            Name = "t";
            PlayerKey = "key-1";
            StatsId = "stats-1";
            Version = "1.0";
            ClientVersion = "1.0.1";
            OsVersion = "os";
            ClientType = 2;
            Awake();
            StartClient();
        }
        /// <summary>
        /// Exposes the protected SendPacket so tests can send any UserPacket.
        /// </summary>
        public void Send(UserPacket p) { SendPacket(p); }

        /// <summary>
        /// Polls GetPacket every 10 ms until a packet arrives or ms runs out. A null result means
        /// nothing arrived, and tests use a short ms to prove a packet was dropped.
        /// </summary>
        public Packet WaitPacket(int ms = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            while (DateTime.UtcNow < end)
            {
                var p = GetPacket();
                if (p != null) return p;
                Thread.Sleep(10);
            }
            return null;
        }

        /// <summary>
        /// cond is evaluated once more after the loop, so a condition that turns true right at the
        /// deadline still counts.
        /// </summary>
        public static bool WaitFor(Func<bool> cond, int ms = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(ms);
            while (!cond() && DateTime.UtcNow < end) Thread.Sleep(10);
            return cond();
        }
    }

    public class NetClientTests
    {
        static LoggedInPacket LoggedIn(SessionFlags flags = 0, byte[] key = null)
        {
            // Player 77 and session "sess-1". The default flags give a plain, non-robust session,
            // and a null key leaves the bodies unencrypted. The resume test relies on "sess-1"
            // coming back in the next LoginPacket.
            return new LoggedInPacket(new PlayerId(77), "hi", "sess-1", flags, key);
        }

        /// <summary>Accepts the client, checks its LoginPacket and logs it in.</summary>
        static void Login(Peer peer, TestClient client, LoggedInPacket reply)
        {
            // Frame 0 is the login; in a robust session the client numbers the frames after it
            // from 1.
            peer.Accept();
            var login = Assert.IsType<LoginPacket>(peer.Read());
            Assert.Equal(0, peer.LastHeader.Num);
            Assert.Equal(new object[] { "key-1", "stats-1", "1.0", "1.0.1", "os", (byte)2 },
                new object[] { login.Key, login.StatsId, login.Version, login.ClientVersion, login.OsVersion, login.ClientType });
            peer.Send(reply);
            // The client handles the reply on its own, so Connected is polled rather than read
            // once.
            Assert.True(TestClient.WaitFor(() => client.Connected), "not logged in");
        }

        [Fact]
        public void LoginThenPacketsBothWays()
        {
            using (var peer = new Peer())
            {
                var client = new TestClient(peer.Port);
                try
                {
                    Login(peer, client, LoggedIn());
                    // Logic connection and socket connection are separate flags; both hold after a
                    // normal login.
                    Assert.True(client.IsLogicConnected);
                    peer.Send(new TestPacket(41));
                    Assert.Equal(41, Assert.IsType<TestPacket>(client.WaitPacket()).Num);

                    // RequestNum is set on the client side and must survive the trip to prove it
                    // is part of the serialized body.
                    client.Send(new TestPacket(42) { RequestNum = 3 });
                    var got = Assert.IsType<TestPacket>(peer.ReadNonPing());
                    Assert.Equal(42, got.Num);
                    Assert.Equal(3, got.RequestNum);
                    // not a robust session: frames are not numbered
                    Assert.Equal(0, peer.LastHeader.Num);
                }
                finally { client.Shutdown(); }
            }
        }

        [Fact]
        public void EventsAndDatesCrossTheWireThroughTheirConverters()
        {
            using (var peer = new Peer())
            {
                var client = new TestClient(peer.Port);
                try
                {
                    Login(peer, client, LoggedIn());
                    var src = new TypedObjectId(new PlayerId(5));
                    peer.Send(new NotificationPacket(new PvpArenaBattleStartedEvent(src, 9)
                    {
                        TimeLimit = TimeSpan.FromMinutes(3),
                        Enemies = new[] { new PvpArenaBattlePlayer { Record = new PvpArenaPlayerRecord { PlayerId = new PlayerId(5), Name = "foe" } } },
                    }));
                    var ev = Assert.IsType<PvpArenaBattleStartedEvent>(Assert.IsType<NotificationPacket>(client.WaitPacket()).Event);
                    // Object equality of boxed values needs matching types, so BattleId and
                    // GetId() are compared with long literals: a boxed 9 would not equal a boxed
                    // 9L.
                    Assert.Equal(new object[] { 9L, src, TimeSpan.FromMinutes(3), "foe", 5L },
                        new object[] { ev.BattleId, ev.EventSrc, ev.TimeLimit, ev.Enemies[0].Record.Name, ev.Enemies[0].Record.PlayerId.GetId() });

                    // AddTicks(7) gives a time finer than milliseconds, so the equality below
                    // shows that the converter keeps every tick.
                    var start = new DateTime(2026, 5, 1, 12, 30, 15, DateTimeKind.Utc).AddTicks(7);
                    client.Send(new PvpArenaBattleStateSyncPacket { State = BattleStateId.InBatte, BattleId = 9, BattleStarTime = start });
                    var sync = Assert.IsType<PvpArenaBattleStateSyncPacket>(peer.ReadNonPing());
                    Assert.Equal(start, sync.BattleStarTime);
                    Assert.Equal(BattleStateId.InBatte, sync.State);
                }
                finally { client.Shutdown(); }
            }
        }

        [Fact]
        public void KeyExchangeThenEncryptedBodies()
        {
            var key = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
            using (var peer = new Peer())
            {
                var client = new TestClient(peer.Port);
                try
                {
                    Login(peer, client, LoggedIn(0, key));
                    // Set only after Login, since the key arrives inside the unencrypted
                    // LoggedInPacket.
                    peer.Crypt = Frames.Crypt(key);

                    client.Send(new TestPacket(1234567));
                    byte[] wire;
                    var got = Assert.IsType<TestPacket>(peer.Read(out wire));
                    Assert.Equal(1234567, got.Num);
                    // the body on the wire is not the plain BSON
                    var plain = new MemoryStream();
                    using (var w = new BsonWriter(plain)) new JsonSerializer().Serialize(w, got);
                    // The wire body has the length of the plain BSON yet differs from it, so the
                    // cipher changes the bytes without changing their count.
                    Assert.Equal(plain.ToArray().Length, wire.Length);
                    Assert.NotEqual(plain.ToArray(), wire);

                    peer.Send(new TestPacket(99));
                    Assert.Equal(99, Assert.IsType<TestPacket>(client.WaitPacket()).Num);
                }
                finally { client.Shutdown(); }
            }
        }

        [Fact]
        public void CompressedBodiesBothWays()
        {
            // 12 characters times 200 gives 2400 highly repetitive characters, which compress far
            // below the quarter (600) checked below.
            var text = string.Concat(Enumerable.Repeat("compress me ", 200));
            using (var peer = new Peer())
            {
                var client = new TestClient(peer.Port);
                try
                {
                    Login(peer, client, LoggedIn(0, new byte[] { 9, 8, 7, 6, 5, 4, 3, 2 }));
                    peer.Crypt = Frames.Crypt(new byte[] { 9, 8, 7, 6, 5, 4, 3, 2 });
                    // The body here exceeds 100 bytes, so the client compresses it. The flags
                    // equal Compressed alone, and encryption sets no flag of its own.
                    client.CompressThreshold = 100;

                    client.Send(new UserAdminCommandPacket { Command = text });
                    var got = Assert.IsType<UserAdminCommandPacket>(peer.ReadNonPing());
                    Assert.Equal(PacketHeaderFlag.Compressed, peer.LastHeader.Flags);
                    Assert.True(peer.LastHeader.Size < text.Length / 4);
                    Assert.Equal(text, got.Command);

                    peer.Send(new UserAdminCommandResponsePacket { Response = text }, compress: true);
                    Assert.Equal(text, Assert.IsType<UserAdminCommandResponsePacket>(client.WaitPacket()).Response);
                }
                finally { client.Shutdown(); }
            }
        }

        [Fact]
        public void RobustSessionNumbersFramesSkipsDuplicatesAndEndsOnGap()
        {
            using (var peer = new Peer())
            {
                var client = new TestClient(peer.Port);
                try
                {
                    // A robust session numbers the client's frames 1, 2 and so on, which is
                    // checked after each read.
                    Login(peer, client, LoggedIn(SessionFlags.Robust));
                    client.Send(new TestPacket(1));
                    client.Send(new TestPacket(2));
                    Assert.Equal(1, ((TestPacket)peer.ReadNonPing()).Num);
                    Assert.Equal(1, peer.LastHeader.Num);
                    Assert.Equal(2, ((TestPacket)peer.ReadNonPing()).Num);
                    Assert.Equal(2, peer.LastHeader.Num);

                    // Server frame 1 also acks the client's frames up to 2.
                    peer.Send(new TestPacket(10), num: 1, ack: 2);
                    // A second frame with an already received number is dropped; the null from
                    // WaitPacket(300) shows that 11 never arrives.
                    peer.Send(new TestPacket(11), num: 1, ack: 2); // a resend: dropped
                    peer.Send(new TestPacket(12), num: 2, ack: 2);
                    Assert.Equal(10, ((TestPacket)client.WaitPacket()).Num);
                    Assert.Equal(12, ((TestPacket)client.WaitPacket()).Num);
                    Assert.Null(client.WaitPacket(300));

                    client.Send(new TestPacket(3));
                    peer.ReadNonPing();
                    // LastRecvNum 2 is the client acking the server's latest frame number.
                    Assert.Equal(3, peer.LastHeader.Num);
                    Assert.Equal(2, peer.LastHeader.LastRecvNum);

                    // A jump from 2 to 4 is a gap, so the client closes the connection and queues
                    // nothing.
                    peer.Send(new TestPacket(13), num: 4); // 3 was lost
                    Assert.True(peer.ClosedByClient());
                    Assert.Null(client.GetPacket());
                }
                finally { client.Shutdown(); }
            }
        }

        [Theory]
        [InlineData("sess-1")]
        [InlineData("sess-2")] // the server did not resume the session: nothing is resent
        public void RobustSessionResumesAndResendsUnackedPackets(string resumedSession)
        {
            using (var peer = new Peer())
            {
                var client = new TestClient(peer.Port);
                try
                {
                    Login(peer, client, LoggedIn(SessionFlags.Robust));
                    // Three frames are sent; acking only 1 below leaves 2 and 3 unacked, and frame
                    // 4 joins them, so 2, 3 and 4 are the ones to resend.
                    for (int n = 1; n <= 3; n++) client.Send(new TestPacket(n));
                    for (int n = 1; n <= 3; n++) peer.ReadNonPing();
                    // acks packet 1 only, then sends the client away to reconnect
                    peer.Send(new TestPacket(10), num: 1, ack: 1);
                    Assert.Equal(10, ((TestPacket)client.WaitPacket()).Num);
                    client.Send(new TestPacket(4));
                    peer.ReadNonPing();
                    // The full-servers message makes the client drop the connection and log in
                    // again, which the next Accept waits for with a longer timeout.
                    peer.Send(new SysMessagePacket(SystemMessage.ALL_SERVERS_ARE_FULLY_LOADED), num: 2, ack: 1);
                    Assert.True(peer.ClosedByClient());

                    peer.Accept(8000);
                    // The new LoginPacket carries the old session id so the server can resume it.
                    Assert.Equal("sess-1", ((LoginPacket)peer.Read()).UserSessionId);
                    peer.Send(new LoggedInPacket(new PlayerId(77), "", resumedSession, SessionFlags.Robust, null));
                    // Same session: 2, 3 and 4 are resent with their old numbers and 50 then gets
                    // 5. Any other session: nothing is resent and numbering starts over, so 50
                    // gets 1.
                    var resent = resumedSession == "sess-1" ? new[] { 2, 3, 4 } : new int[0];
                    foreach (int n in resent)
                    {
                        Assert.Equal(n, ((TestPacket)peer.ReadNonPing()).Num);
                        Assert.Equal(n, peer.LastHeader.Num);
                    }
                    Assert.True(peer.Quiet(500));
                    client.Send(new TestPacket(50));
                    Assert.Equal(50, ((TestPacket)peer.ReadNonPing()).Num);
                    Assert.Equal(resent.Length == 0 ? 1 : 5, peer.LastHeader.Num); // numbering goes on, or starts over
                    Assert.True(client.IsLogicConnected);
                    Assert.Null(client.GetPacket()); // the full-servers message is not for the game
                }
                finally { client.Shutdown(); }
            }
        }

        /// <summary>
        /// Only the unsupported-version error sets IsWrongClientVersion; an internal error or any
        /// packet other than LoggedIn stops the client without it.
        /// </summary>
        public static TheoryData<string, bool> RefusedLogins = new TheoryData<string, bool>
        {
            { "version", true }, { "error", false }, { "other", false },
        };

        [Theory, MemberData(nameof(RefusedLogins))]
        public void LoginAnsweredOtherwiseStopsTheClient(string reply, bool wrongVersion)
        {
            using (var peer = new Peer())
            {
                var client = new TestClient(peer.Port);
                try
                {
                    // Login is not used here, because it expects the client to end up connected.
                    peer.Accept();
                    peer.Read();
                    peer.Send(reply == "version" ? new GameErrorPacket(SystemMessage.NOT_SUPPORTED_CLIENT_VERSION)
                        : reply == "error" ? new GameErrorPacket(SystemMessage.INTERNAL_ERROR) : (UserPacket)new TestPacket(1));
                    Assert.True(peer.ClosedByClient());
                    Assert.True(client.IsShutdown);
                    Assert.Equal(wrongVersion, client.IsWrongClientVersion);
                    Assert.False(client.Connected);
                    Assert.Null(client.GetPacket());
                }
                finally { client.Shutdown(); }
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DisconnectPacketEndsTheSession(bool noReconnect)
        {
            using (var peer = new Peer())
            {
                var client = new TestClient(peer.Port);
                try
                {
                    Login(peer, client, LoggedIn());
                    peer.Send(new DisconnectPacket { NoReconnect = noReconnect });
                    Assert.True(peer.ClosedByClient());
                    Assert.True(TestClient.WaitFor(() => !client.IsLogicConnected));
                    // NoReconnect decides only whether the client shuts down; either way the logic
                    // connection ends.
                    Assert.Equal(noReconnect, client.IsShutdown);
                }
                finally { client.Shutdown(); }
            }
        }

        [Fact]
        public void RedirectMovesTheNextConnectionToTheGameServer()
        {
            using (var login = new Peer())
            using (var game = new Peer())
            {
                var client = new TestClient(login.Port);
                try
                {
                    Login(login, client, LoggedIn());
                    // The client closes the login connection and connects to the given endpoint,
                    // and its LoginPacket carries the redirect's player id (5, not 77).
                    login.Send(new RedirectToServerPacket(new IPEndPoint(IPAddress.Loopback, game.Port), "", new PlayerId(5)));
                    Assert.True(login.ClosedByClient());
                    game.Accept(8000);
                    Assert.Equal(5, ((LoginPacket)game.Read()).PlayerId.GetId());
                }
                finally { client.Shutdown(); }
            }
        }

        [Fact]
        public void FrameLargerThanTheBufferDropsTheConnection()
        {
            using (var peer = new Peer())
            {
                var client = new TestClient(peer.Port);
                try
                {
                    Login(peer, client, LoggedIn());
                    // Size is one past the client's buffer and no body follows, so the client
                    // drops the connection on the header alone.
                    var h = new PacketHeader { PacketId = (ushort)PacketId.TestPacket };
                    h.Size = client.BufferSize + 1;
                    var head = new byte[PacketHeader.PACKET_HEADER_SIZE];
                    h.Store(head);
                    peer.SendHeaderOnly(head);
                    Assert.True(peer.ClosedByClient());
                }
                finally { client.Shutdown(); }
            }
        }

        [Fact]
        public void ManyUnackedReceivedPacketsForceAPing()
        {
            using (var peer = new Peer())
            {
                var client = new TestClient(peer.Port);
                try
                {
                    Login(peer, client, LoggedIn(SessionFlags.Robust));
                    // Eleven numbered frames with no ack from the server make the client send an
                    // early ping whose LastRecvNum acks all 11.
                    for (ushort n = 1; n <= 11; n++) peer.Send(new TestPacket(n), num: n);
                    Assert.Null(peer.Read()); // a ping, well before the 30 s one
                    Assert.Equal((ushort)PacketId.PingPacket, peer.LastHeader.PacketId);
                    Assert.Equal(11, peer.LastHeader.LastRecvNum);
                }
                finally { client.Shutdown(); }
            }
        }

        [Fact]
        public void RobustNumbersGoOnPastTheWrap()
        {
            using (var peer = new Peer())
            {
                var client = new TestClient(peer.Port);
                try
                {
                    Login(peer, client, LoggedIn(SessionFlags.Robust));
                    // a long session: the server numbers its packets up to 65535, the client acks them with pings
                    for (int n = 1; n <= 65535; n += 1000)
                    {
                        // Batches of 1000: n = 1 sends 1 to 1000, and the last batch, n = 65001,
                        // sends 65001 to 65535. The read loop takes pings until the client's ack
                        // is within UeberConnectionMaxNotAckedPacketsCount of the batch's end.
                        int end = Math.Min(n + 999, 65535);
                        for (int k = n; k <= end; k++) peer.Send(new TestPacket(k), num: (ushort)k);
                        for (int k = n; k <= end; k++) Assert.Equal(k, ((TestPacket)client.WaitPacket()).Num);
                        while (peer.LastHeader.LastRecvNum + NetClientBase.UeberConnectionMaxNotAckedPacketsCount < end) Assert.Null(peer.Read());
                    }
                    // after 65535 the numbers start again from 0
                    for (int n = 0; n <= 10; n++) peer.Send(new TestPacket(100 + n), num: (ushort)n);
                    // Numbers 0 to 10 after 65535 are taken as the next frames, not as duplicates
                    // or a gap.
                    for (int n = 0; n <= 10; n++) Assert.Equal(100 + n, Assert.IsType<TestPacket>(client.WaitPacket()).Num);
                    Assert.Null(peer.Read());
                    Assert.Equal((ushort)PacketId.PingPacket, peer.LastHeader.PacketId);
                    // The ack wraps too: after 65535 it reports a number from 0 to 10.
                    Assert.True(peer.LastHeader.LastRecvNum <= 10);
                    Assert.True(client.Connected);
                }
                finally { client.Shutdown(); }
            }
        }

        [Fact]
        public void TooManyUnackedSentPacketsEndTheSession()
        {
            using (var peer = new Peer())
            {
                var client = new TestClient(peer.Port);
                try
                {
                    Login(peer, client, LoggedIn(SessionFlags.Robust));
                    // The server never acks, so two sends past UeberConnectionMaxQueueSize go over
                    // the client's bound on unacked packets and it ends the session.
                    for (int n = 1; n <= NetClientBase.UeberConnectionMaxQueueSize + 2; n++) client.Send(new TestPacket(n));
                    Assert.True(peer.ClosedByClient());
                    Assert.True(TestClient.WaitFor(() => !client.IsLogicConnected));
                }
                finally { client.Shutdown(); }
            }
        }

        [Fact]
        public void BodylessPacketKeepsItsDefaults()
        {
            using (var peer = new Peer())
            {
                var client = new TestClient(peer.Port);
                try
                {
                    Login(peer, client, LoggedIn());
                    // A header whose Size is 0 and no body yield a TestPacket with its defaults,
                    // and the connection stays up.
                    peer.SendRaw(new PacketHeader { PacketId = (ushort)PacketId.TestPacket }, new byte[0]);
                    Assert.Equal(0, Assert.IsType<TestPacket>(client.WaitPacket()).Num);
                    Assert.True(client.Connected);
                }
                finally { client.Shutdown(); }
            }
        }
    }
}
