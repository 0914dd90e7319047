/*
 * Runs a TCP client on its own thread that logs in, exchanges header-framed BSON packets with a
 * server and reconnects after failures. StartClient spawns Run, which loops through resolving the
 * address, connecting a socket and handing it to MainLoop. Every 50 ms MainLoop reads whole
 * packets (header, then body) and writes queued ones with a CRC, optional LZF compression and,
 * once the server supplies a key, encryption. Each connection starts with a LoginPacket, and any
 * reply other than LoggedInPacket shuts the client down. In a robust session, robust packets carry
 * wrapping ushort numbers, stay queued until acknowledged and are resent after a reconnect;
 * subclasses supply and consume packets through the two abstract methods.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Lzf;
using SevenZip;

/// <summary>
/// Thrown for protocol violations such as bad sizes, sequence gaps, an overlong resend queue or
/// failed serialization. Run catches it separately so the session is reset even when RobustSession
/// is set, instead of being resumed.
/// </summary>
public class CriticalSessionException : Exception
{
    public CriticalSessionException(string msg)
        : base(msg)
    {
    }
}

public abstract class NetClientBase
{
    /// <summary>
    /// No .NET type names are written or read. On receipt the concrete packet class comes from the
    /// header's PacketId through the factory, and Populate fills that instance.
    /// </summary>
    private readonly JsonSerializer SERIALIZER = new JsonSerializer { TypeNameHandling = TypeNameHandling.None };

    /// <summary>
    /// Serialized bodies of at least this many bytes (1000*1024 = 1,024,000) are LZF-compressed
    /// before sending.
    /// </summary>
    public int CompressThreshold = 1000*1024;
    /// <summary>
    /// Size of each of the read and write buffers allocated per connection. An incoming body larger
    /// than this is rejected with a CriticalSessionException.
    /// </summary>
    public int BufferSize = 65536; //64k
    /// <summary>
    /// Upper bound on unacknowledged robust packets plus the subclass's pending count. Going over
    /// it in SendingPacket aborts the session.
    /// </summary>
    public const int UeberConnectionMaxQueueSize = 30;
    /// <summary>
    /// When more than this many received packets are still unacknowledged by an outgoing header,
    /// MainLoop sends a ping to carry the acknowledgement.
    /// </summary>
    public const int UeberConnectionMaxNotAckedPacketsCount = 10;

    protected netshared.ILogger log;

    private Socket _socket;

    public string ServerHostIp;
    public int Port;

    // client parameters
    public string Name;
    public netshared.PlayerId PlayerId;
    public string Password;
    public string StatsId;
    public string PlayerKey;
    public string Version;
    public byte ClientType;
    public string OsVersion;
    public string ClientVersion;

    /// <summary>
    /// _logged is set when a LoggedInPacket arrives, and _logging once the LoginPacket has been
    /// issued on this connection. Run clears both at the start of every connection attempt.
    /// </summary>
    private volatile bool _logged;
    private volatile bool _logging;

    // logging parameters
    private string _id; // log id
    /// <summary>
    /// Null means connect to _defaultServerEndPoint. A redirect sets a game server here, and any
    /// connect failure or exception clears it again.
    /// </summary>
    private IPEndPoint _tcpEndPoint; // server to connect
    private string _httpEndPoint;
    private IPEndPoint _localEndPoint;

    private IPEndPoint _defaultServerEndPoint;

    private DateTime _loggingStart;

    private volatile bool _stop;
    private volatile bool _shutdown;
    private int _sleepBeforeConnect;
    /// <summary>
    /// Spans the reconnects of a robust session. OnConnected fires when this turns true, and
    /// OnDisconnected when ResetSession clears it.
    /// </summary>
    private bool _logicConnected;

    private Thread _thread;

    /// <summary>
    /// Time of the last send, used for the 30 s keepalive ping.
    /// </summary>
    private DateTime _lastSentTime;

    /// <summary>
    /// Session id from the last LoggedInPacket. It is sent back in the next LoginPacket and cleared
    /// by ResetSession.
    /// </summary>
    private string _userSessionId;

    private int _packetNum;

    /// <summary>
    /// Taken from the server's LoggedInPacket flags. When false, no sequence numbers are assigned
    /// and every reconnect resets the session.
    /// </summary>
    public bool RobustSession;

    /// <summary>
    /// Packet numbers are ushort and wrap from 65535 to 0, so the number after 65535 is 0.
    /// </summary>
    private ushort _lastSentAck; //last packet number ack we sent
    private ushort _lastAckedPacketNum; //last packet we don't need to resend
    private ushort _lastNotAckedPacketNum; //last packet sent we need to resend
    private ushort _lastRecvPacketNum; //last packet received
    /// <summary>
    /// Sent robust packets in send order. The head's number is _lastNotAckedPacketNum - Count + 1.
    /// </summary>
    private Queue<netshared.Packet> _nonAckPackets = new Queue<netshared.Packet>();

    /// <summary>
    /// Unacknowledged packets carried over a reconnect. GetNextPacketToSendInternal drains these
    /// before asking the subclass for new ones.
    /// </summary>
    private Queue<netshared.Packet> _bufferedPackets;

    /// <summary>
    /// Created when the LoggedInPacket carries a key, and cleared on every TCP disconnect. While it
    /// is null, bodies travel unencrypted.
    /// </summary>
    private GameCrypt _crypt;

    private bool _wrongClientVersion;
    private netshared.SystemMessage _lastErrMessage;

    public NetClientBase(netshared.ILogger logger)
    {
        log = logger;
    }

    /// <summary>
    /// Resets the keepalive timer and tries to resolve the server address early. A failure here is
    /// retried by Run on each connection attempt.
    /// </summary>
    public void Awake()
    {
        _lastSentTime = DateTime.Now;
        ResolveServerEndPoint();
    }

    /// <summary>
    /// Resolves ServerHostIp once and caches the result. The DNS lookup must yield exactly one IPv4
    /// address, because Single throws on zero or several; otherwise the string is parsed as a
    /// literal IP. Returns false if both fail, and Run tries again on a later pass.
    /// </summary>
    bool ResolveServerEndPoint()
    {
        if (_defaultServerEndPoint != null)
        {
            return true;
        }

        IPAddress address = null;
        try
        {
            address = Dns.GetHostEntry(ServerHostIp).AddressList.Single(a => a.AddressFamily == AddressFamily.InterNetwork);
        }
        catch (Exception)
        {
            try
            {
                address = IPAddress.Parse(ServerHostIp);
            }
            catch (Exception){}
        }

        if (address != null) _defaultServerEndPoint = new IPEndPoint(address, Port);

        return _defaultServerEndPoint != null;
    }

    public bool IsWrongClientVersion
    {
        get { return _wrongClientVersion; }
    }

    public bool IsShutdown {
		get { return _shutdown; }
	}

	/// <summary>
	/// Ends only the current connection's MainLoop, after which Run reconnects after 5 s. Shutdown,
	/// by contrast, ends the thread.
	/// </summary>
	public void Stop () {
		_stop = true;
	}

	public void ResetConnection()
    {
        Stop();
    }

    public bool IsLogicConnected
    {
        get { return _logicConnected; }
    }

	public int SleepBeforeConnect
    {
	    get { return _sleepBeforeConnect; }
	    set { _sleepBeforeConnect = value; }
	}

    protected virtual void OnTcpDisconnected()
    {
        log.Info(netshared.StringExt.Fmt("tcp disconnected {0}", new object[] { PlayerId }));
    }

    protected virtual void OnTcpConnected(netshared.PlayerId playerId, string sessionId, string msg)
    {
        log.Info(netshared.StringExt.Fmt("tcp connected {0}, session id '{1}'", new object[] { playerId, sessionId }));
    }

    protected virtual void OnDisconnected()
    {
        log.Info(netshared.StringExt.Fmt("disconnected {0}", new object[] { PlayerId }));
    }

    protected virtual void OnConnected(netshared.PlayerId playerId, string sessionId, string msg)
    {
        log.Info(netshared.StringExt.Fmt("connected {0}, session '{1}'", new object[] { playerId, sessionId }));
    }

    protected virtual void OnShuttedDown()
    {
    }

    protected virtual void OnStarted()
    {
    }

    /// <summary>
    /// Shutdown runs first so any previous thread and socket are torn down, and clearing _shutdown
    /// afterwards lets the new thread's loops run. A surviving old thread exits because Run checks
    /// that it is still the current _thread.
    /// </summary>
    public void StartClient()
    {
        Shutdown();
        _shutdown = false;
        _thread = new Thread(Run);
        _thread.Name = "thread " + Name;
        _thread.Start();
    }

    public void OnDestroy()
    {
        Shutdown();
    }

    /// <summary>
    /// Pausing stops the thread and the socket entirely. Resuming starts a new thread and a new
    /// login.
    /// </summary>
    public void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            Shutdown();
        }
        else
        {
            StartClient();
        }
    }

    /// <summary>
    /// Sets the flag first so the loops exit, then shuts down and closes the socket to end any
    /// connect or I/O in progress. It then interrupts the thread to break out of Thread.Sleep,
    /// waits up to 1 s and aborts the thread if it is still alive. Exceptions from each step are
    /// only logged.
    /// </summary>
    public void Shutdown()
    {
        _shutdown = true;
        var oldSocket = _socket;
        _socket = null;
        if (oldSocket != null)
        {
            try
            {
                oldSocket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception exc) {
                log.Error(exc);
            }

            try
            {
                oldSocket.Close();
            }
            catch (Exception exc)
            {
                log.Error(exc);
            }
        }

        var oldThread = _thread;
        _thread = null;
        if (oldThread != null)
        {
            try
            {
                oldThread.Interrupt();
                oldThread.Join(1000);
            }
            catch (Exception exc)
            {
                log.Error(exc);
            }

            try
            {
                if (oldThread.IsAlive)
                {
                    oldThread.Abort();
                }
            }
            catch(Exception exc)
            {
                log.Error(exc);
            }
        }
    }

	/// <summary>
	/// The client thread's connection loop. Each pass clears login state, waits 5 s except on the
	/// first pass, resolves the address, connects and runs MainLoop until it returns. Afterwards
	/// the session is either reset or, for a robust session without a CriticalSessionException,
	/// kept with its unacknowledged packets queued for resending. The loop ends when _shutdown is
	/// set or another thread has replaced _thread.
	/// </summary>
	void Run()
    {
        try
        {
            try
            {
                OnStarted();
            }
            catch (Exception exc)
            {
                log.Error(exc);
            }

            int i = 0;
            bool preConnect = true;
            var currentThread = Thread.CurrentThread;
            while ((currentThread == _thread) && !_shutdown)
            {
                i++;
                log.Debug("client " + Name + " start " + i + ", thread " + Thread.CurrentThread.ManagedThreadId + ", thread name " + Thread.CurrentThread.Name);
                log.Debug(_localEndPoint + ": connecting to server " + Name);

                _logged = false;
                _logging = false;

                if (!preConnect) {
                    Thread.Sleep(5000);
                }
                preConnect = false;

                //  connect
                if (!ResolveServerEndPoint()) continue;

                bool sessionErr = false;
                using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    _socket = socket;

                    try
                    {
                        // With no redirect target, connect to the default endpoint. After a
                        // RedirectToServerPacket, _tcpEndPoint survives Stop, so this pass reaches
                        // the redirected server.
                        if (ReferenceEquals(_tcpEndPoint, null))
                        {
                            _tcpEndPoint = _defaultServerEndPoint;
                            log.Warn($"connect to login server {_tcpEndPoint}");
                        }
                        else
                        {
                            log.Warn($"connect to game server {_tcpEndPoint}");
                        }
                        
                        log.Debug("client " + Name + " connecting , remote " + _tcpEndPoint +", local " + _localEndPoint);

                        _socket.Connect(_tcpEndPoint);

                        if (!_socket.Connected)
                        {
                            log.Debug("client " + Name + " not connected , remote " + _tcpEndPoint + ", local " + _localEndPoint);
                            // Clearing the target sends the next attempt back to the default
                            // server.
                            _tcpEndPoint = null;
                            continue;
                        }

                        // Non-blocking mode lets MainLoop poll both directions from this one
                        // thread without waiting inside Receive or Send.
                        _socket.Blocking = false;

                        _localEndPoint = (IPEndPoint)_socket.LocalEndPoint;
                        _id = "[session " + _socket.LocalEndPoint + "]";
                        log.Info(_socket.LocalEndPoint + ": connected to server " + Name);

                        // main loop
                        try
                        {
                            log.Debug("main loop started");
                            MainLoop(socket);
                        }
                        finally
                        {
                            log.Debug(netshared.StringExt.Fmt("main loop finished, stop = {0}, shutdown {1}, connected {2}", new object[] { _stop, _shutdown, socket.Connected }));
                            // Runs whether MainLoop returned or threw, so this connection's cipher
                            // is dropped before the next connect.
                            HandleTcpDisconnected();
                        }
                    }
                    catch (CriticalSessionException exc)
                    {
                        _tcpEndPoint = null;
                        log.Error("client " + Name + ", local " + _localEndPoint + ", remote " + _tcpEndPoint + ", error: " + exc.Message);
                        log.Error(exc);
                        sessionErr = true;
                    }
                    catch (Exception exc)
                    {
                        _tcpEndPoint = null;
                        log.Error("client " + Name + ", local " + _localEndPoint + ", remote " + _tcpEndPoint + ", error: " + exc.Message);
                        log.Error(exc);
                    }
                }
                _socket = null;

                // A protocol error or a non-robust session starts over with a fresh session.
                if (sessionErr || !RobustSession)
                {
                    ResetSession();
                }
                else
                {
                    //  not acked packets are not fit in buffer and they'll lost
                    _bufferedPackets = null;

                    if (_nonAckPackets != null)
                    {
                        // The counter is rewound by the number of unacknowledged packets so that
                        // resending gives them the same numbers. Example: counter 12 with packets
                        // 10, 11 and 12 unacked becomes 9, and the resend numbers them 10, 11 and
                        // 12 again.
                        _lastNotAckedPacketNum -= (ushort)_nonAckPackets.Count;
                        _bufferedPackets = new Queue<netshared.Packet>(_nonAckPackets);
                    }

                    //throw not acked packets away
                    _nonAckPackets = new Queue<netshared.Packet>();
                }
            }
        }
        catch (Exception exc)
        {
            log.Error(exc);
        }

        // Runs however the loop ended, so subclasses get OnDisconnected if a logical connection
        // was up.
        try
        {
            ResetSession();
        }
        catch (Exception exc)
        {
            log.Error(exc);
        }

        try
        {
            OnShuttedDown();
        }
        catch (Exception exc)
        {
            log.Error(exc);
        }
    }

    private void HandleTcpDisconnected()
    {
        _crypt = null;
        OnTcpDisconnected();
    }

    /// <summary>
    /// Forgets the server session id and all sequence state, and discards buffered and
    /// unacknowledged packets. OnDisconnected fires only when a logical connection existed, so
    /// repeated calls notify once.
    /// </summary>
    private void ResetSession()
    {
        _userSessionId = null;

        _bufferedPackets = null;
        _nonAckPackets = new Queue<netshared.Packet>();
        _lastSentAck = 0;
        _lastAckedPacketNum = 0;
        _lastNotAckedPacketNum = 0;
        _lastRecvPacketNum = 0;

        if (_logicConnected) {
            _logicConnected = false;
            OnDisconnected();
        }
    }

    /// <summary>
    /// Polls the non-blocking socket every 50 ms. It first reads whatever is available, assembling
    /// a fixed-size header and then a body of header.Size bytes in inBuffer. It then finishes
    /// sending the current frame and frames further packets until nothing is pending. It returns on
    /// a socket error, on Stop or Shutdown, or when ProcessPacketInternal asks to end;
    /// serialization problems throw.
    /// </summary>
    void MainLoop(Socket socket)
    {
        Thread currentThread = Thread.CurrentThread;

        byte[] inBuffer = new byte[BufferSize];
        byte[] outBuffer = new byte[BufferSize];

        int packetHeaderSize = netshared.PacketHeader.PACKET_HEADER_SIZE;

        // inStreamSize is the total expected for the current header or body, and remainPacketSize
        // the bytes still missing, so the next read offset is their difference. Example: a
        // 300-byte body arriving as 120 bytes and then 180 lands at offsets 0 and 120.
        int inStreamSize = packetHeaderSize;
        int remainPacketSize = packetHeaderSize;

        netshared.PacketHeader inHeader = new netshared.PacketHeader();
        bool readingHeader = true;

        // outStreamSize is the length of the framed packet in outBuffer, and outSentBytes how much
        // of it is still unsent.
        int outStreamSize = 0;
        int outSentBytes = 0;

        // Cleared per connection, so a Stop issued on the previous connection does not end this
        // one.
        _stop = false;

        while (currentThread == _thread && !_shutdown && !_stop && socket.Connected)
        {
            Thread.Sleep(50);
            SocketError socketError;

            //  read
            while (currentThread == _thread && !_stop)
            {
                int readed = socket.Receive(inBuffer, (inStreamSize - remainPacketSize), remainPacketSize, SocketFlags.None, out socketError);
                // Success and error code 10035 both continue. Any other socket error ends this
                // connection.
                if (socketError != SocketError.Success && (int) socketError != 10035) return;

                // With no bytes available now, reading pauses until the next 50 ms pass.
                if (readed == 0) break;

                remainPacketSize -= readed;

                if (remainPacketSize == 0)
                {
                    if (readingHeader)
                    {
                        // The header is decoded from the start of inBuffer. The body later
                        // overwrites that area from offset 0, which is harmless because inHeader
                        // already holds the fields.
                        inHeader.Load(inBuffer);
                        // A header without a body is processed at once, with no buffer, and the
                        // next read expects another header.
                        if (inHeader.Size == 0)
                        {
                            if (!ProcessPacketInternal(inHeader))
                            {
                                _stop = true;
                                break;
                            }
                            remainPacketSize = inStreamSize = packetHeaderSize;
                        }
                        else
                        {
                            // The body must fit in inBuffer because it is read from offset 0. A
                            // negative or larger size is a protocol error.
                            if (inHeader.Size < 0 || inHeader.Size > inBuffer.Length)
                            {
                                throw new CriticalSessionException(netshared.StringExt.Fmt("wrong packet size {0}, buffer size {1}", new object[] { inHeader.Size, inBuffer.Length }));
                            }
                            readingHeader = false;
                            remainPacketSize = inStreamSize = inHeader.Size;
                        }
                    }
                    else
                    {
                        if (!ProcessPacketInternal(inHeader, inBuffer))
                        {
                            _stop = true;
                            break;
                        }
                        remainPacketSize = inStreamSize = packetHeaderSize;
                        readingHeader = true;
                    }
                    
                }
            }
            //  write
            while (currentThread == _thread && !_stop)
            {
                //  we have not sent all data from buffer
                if (outSentBytes > 0)
                {
                    int sentBytes = 0;
                    do
                    {
                        int sizeToSend = outSentBytes;
                        // Each send resumes at the first unsent byte. If Send takes nothing, the
                        // remainder is retried on the next iteration of the write loop.
                        sentBytes = socket.Send(outBuffer, (outStreamSize - outSentBytes), sizeToSend, SocketFlags.None, out socketError);
                        if (socketError != SocketError.Success && (int)socketError != 10035) return;
                        if (sentBytes == 0) break;
                        outSentBytes -= sentBytes;
                    } while (sentBytes > 0);
                }

                if (outSentBytes == 0)
                {
                    //all data from buffer has been sent, try to get next packet
                    netshared.Packet packetToSend = GetNextPacketToSendInternal();
                    if (packetToSend == null)
                    {
                        //  make protocol only ping
                        if (DateTime.Now - _lastSentTime > TimeSpan.FromSeconds(30) || (ushort)(_lastRecvPacketNum - _lastSentAck) > UeberConnectionMaxNotAckedPacketsCount)
                        {
                            //  ping packet will not be returned by next call while packet has been sent and hasn't been acked
                            packetToSend = netshared.PingPacket.Instance;
                        }
                    }
                    //if there is nothing to send, try to read new data
                    if (packetToSend != null)
                    {
                        log.Info(netshared.StringExt.Fmt("session {0} sending packet {1}", new object[] { socket.LocalEndPoint, packetToSend.Id }));
                        _lastSentTime = DateTime.Now;

                        // The body is serialized after the space reserved for the header, and the
                        // header is stored in front once Size, Num and Crc are known. This
                        // stream's Position is relative to packetHeaderSize, so it equals the body
                        // length.
                        using (var writer = new netshared.NetWriter(new MemoryStream(outBuffer, packetHeaderSize, outBuffer.Length - packetHeaderSize, true)))
                        {
                            netshared.PacketHeader outHeader = new netshared.PacketHeader();
                            using (var jsonWriter = new BsonWriter(writer.BaseStream))
                            {
                                // Keeps the NetWriter's stream open after the BsonWriter is
                                // disposed, so its position can still be read.
                                jsonWriter.CloseOutput = false;

                                try
                                {
                                    SERIALIZER.Serialize(jsonWriter, packetToSend);
                                }
                                catch (Exception exc)
                                {
                                    throw new CriticalSessionException("error during packet sesrialization " + packetToSend.Id + ", " + exc.Message);
                                }
                            }
                            writer.Flush();

                            outHeader.PacketId = (ushort)packetToSend.Id;
                            outHeader.Size = (int)writer.BaseStream.Position;
                            // SendingPacket assigns the sequence number and queues robust packets
                            // for resending, so it must run exactly once per packet actually
                            // framed. The number is 0 for non-robust packets or sessions.
                            outHeader.Num = SendingPacket(packetToSend);
                            // Every outgoing header carries the number of the last received packet
                            // as its acknowledgement.
                            outHeader.LastRecvNum = _lastRecvPacketNum;
                            outHeader.Flags = 0;

                            // The compressed layout is header, then a 4-byte uncompressed length,
                            // then the LZF data. Size includes the length prefix, which is what
                            // ProcessPacketInternal expects on receipt.
                            if (outHeader.Size >= CompressThreshold)
                            {
                                LZF lzfCodec = new LZF();
                                byte[] outBufferCompress = new byte[BufferSize];
                                MemoryStream compressStream = new MemoryStream(outBufferCompress, packetHeaderSize, outBufferCompress.Length - packetHeaderSize, true);
                                compressStream.Write(BitConverter.GetBytes(outHeader.Size), 0, 4);
                                int compressedSize = lzfCodec.Compress(new netshared.NetStream(outBuffer, packetHeaderSize, outHeader.Size), new netshared.NetStream(outBufferCompress, packetHeaderSize + 4, outBufferCompress.Length - packetHeaderSize - 4));
                                if (compressedSize <= 0)
                                {
                                    throw new Exception(netshared.StringExt.Fmt("packet compression error: packet {0} size {1}", new object[] { packetToSend.Id, outHeader.Size }));
                                }

                                outHeader.Size = compressedSize + 4;
                                outHeader.Flags = outHeader.Flags | netshared.PacketHeaderFlag.Compressed;

                                // From here on, this connection frames all later packets in the
                                // compressed buffer.
                                outBuffer = outBufferCompress;
                            }

                            //  4 bytes reserved for crc
                            outHeader.Crc = CRC.CalculateDigest(outBuffer, (uint)packetHeaderSize, (uint)outHeader.Size);
                            log.Debug(netshared.StringExt.Fmt("send packet ladd {0}, num {1}, id {2},  size {3}, crc {4}, data {5}", new object[] { socket.LocalEndPoint, ++_packetNum, (netshared.PacketId)outHeader.PacketId, outHeader.Size, outHeader.Crc, packetToSend is netshared.LoginPacket ? "<hidden>" : ByteArrayToString(outBuffer, packetHeaderSize, outHeader.Size) }));

                            // Encryption runs after the CRC is computed and covers only the body,
                            // so the header stays in clear.
                            if (_crypt != null)
                            {
                                _crypt.Encrypt(outBuffer, packetHeaderSize, outHeader.Size);
                            }

                            outHeader.Store(outBuffer);

                            outStreamSize = packetHeaderSize + outHeader.Size;
                            outSentBytes = outStreamSize;
                        }
                    }
                    else
                    {
                        //  nothing to send - the packet is empty
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Writes two lowercase hex digits for each of the size bytes starting at offset. Example:
    /// bytes 0x0A and 0xFF give "0aff".
    /// </summary>
    public static string ByteArrayToString(byte[] ba, int offset, int size)
    {
        var hex = new StringBuilder(ba.Length * 2);
        for (int i = offset; i < offset + size; i++)
            hex.AppendFormat("{0:x2}", (byte)ba[i]);
        return hex.ToString();
    }

    /// <summary>
    /// Returns the sequence number for the outgoing header. In a robust session it first trims
    /// acknowledged packets and records that this send carries the current acknowledgement. It then
    /// numbers robust packets consecutively and keeps them in _nonAckPackets. Example: with 25
    /// queued and the subclass reporting 6 pending, 31 exceeds 30 and the session aborts.
    /// </summary>
    ushort SendingPacket(netshared.Packet packet)
    {
        if (!RobustSession) return 0;

        RemoveAckedPackets();

        _lastSentAck = _lastRecvPacketNum;
        if (netshared.UserPacket.IsRobust(packet.Id))
        {
            if (_nonAckPackets.Count + GetPendingPacketsCount() > UeberConnectionMaxQueueSize)
            {
                throw new CriticalSessionException("too long _nonAckPackets queue " + _nonAckPackets.Count);
            }
            ++_lastNotAckedPacketNum;
            log.Debug(netshared.StringExt.Fmt("sending packet {0}, num {1}, queue size {2}", new object[] { packet.Id, _lastNotAckedPacketNum, _nonAckPackets.Count }));
            _nonAckPackets.Enqueue(packet);
            return _lastNotAckedPacketNum;
        }
        else
        {
            return 0;
        }
    }

    /// <summary>
    /// Lets subclasses count packets waiting elsewhere toward UeberConnectionMaxQueueSize. The base
    /// reports none.
    /// </summary>
    [UsedImplicitly]
    protected virtual int GetPendingPacketsCount()
    {
        return 0;
    }

    /// <summary>
    /// Drops queue entries up to and including _lastAckedPacketNum. The counter minus the queue
    /// length is the number just before the queue's head.
    /// </summary>
    void RemoveAckedPackets()
    {          
        // Example: counter 12 with 5 queued gives head number 7, so the queue holds 8 to 12, and
        // acked 10 gives a count of 3, dropping 8, 9 and 10. Across the wrap, counter 2 with 5
        // queued gives -3, and acked 65535 gives (ushort)65538 = 2, dropping 65534 and 65535.
        int currentQueueHeadNum = _lastNotAckedPacketNum - _nonAckPackets.Count;
        int ackedPacketCount = (ushort)(_lastAckedPacketNum - currentQueueHeadNum);
        while (--ackedPacketCount >= 0 && _nonAckPackets.Count > 0)
        {
            _nonAckPackets.Dequeue();
        }
    }

    /// <summary>
    /// Applies a received header. For robust packet ids the receive counter advances to recvNum,
    /// and for any packet ackedNum advances the acknowledged counter. The short casts compare
    /// modulo 65536, so a value counts as newer when it is ahead by less than 32768. Example: last
    /// 65535 and recvNum 0 give (short)(0 - 65535) = 1, so 0 is taken.
    /// </summary>
    void AckPackets(netshared.PacketId packetId, ushort ackedNum, ushort recvNum)
    {
        log.Debug(netshared.StringExt.Fmt("acked packet {0} num {1}, {2}", new object[] { packetId, ackedNum, recvNum }));
        if (netshared.UserPacket.IsRobust(packetId))
        {
            if (recvNum > _lastRecvPacketNum + 1)
            {
                throw new CriticalSessionException(netshared.StringExt.Fmt("wrong packet number received recvNum {0}, _lastRecvPacketNum {1}", new object[] { recvNum, _lastRecvPacketNum }));
            }
            _lastRecvPacketNum = (short)(recvNum - _lastRecvPacketNum) > 0 ? recvNum : _lastRecvPacketNum;
        }

        if ((short)(ackedNum - _lastAckedPacketNum) > 0)
        {
            _lastAckedPacketNum = ackedNum;
        }
    }

    /// <summary>
    /// Acts as the sender's login state machine. Before login, the first call returns a LoginPacket
    /// and later calls return null until 60 s pass, then throw so Run reconnects. After login,
    /// buffered packets are resent first, then the subclass's queue is polled.
    /// </summary>
    protected virtual netshared.Packet GetNextPacketToSendInternal()
    {
        netshared.Packet packet = null;
        if (_logged)
        {
            if (_bufferedPackets != null && _bufferedPackets.Count > 0)
            {
                return _bufferedPackets.Dequeue();
            }

            packet = GetNextPacketToSend();
        }
        else if (!_logging)
        {
            _loggingStart = DateTime.Now;
            _logging = true;

            packet = new netshared.LoginPacket
            {
                Password = Password,
                Key = PlayerKey,
                StatsId = StatsId,
                PlayerId = PlayerId,
                Version = Version,
                UserSessionId = _userSessionId,

                ClientType = ClientType,
                ClientVersion = ClientVersion,
                OsVersion = OsVersion,
            };
            log.Info("start logging " + PlayerId);
        }
        else if (DateTime.Now - _loggingStart > TimeSpan.FromSeconds(60))
        {
            log.Info("logging timeout " + PlayerId);
            throw new Exception("logging timeout");
        }

        return packet;
    }

    /// <summary>
    /// Only robust packets in a robust session are checked, and the expected number is one past
    /// _lastRecvPacketNum. Example: with 5, packet 6 is processed, 5 or earlier is a duplicate and
    /// is ignored, and 7 or later is a gap that aborts the session.
    /// </summary>
    bool IgnorePacket(netshared.PacketHeader header)
    {
        if (!netshared.UserPacket.IsRobust((netshared.PacketId)header.PacketId)) return false;
        if (!RobustSession) return false;

        if ((short)(header.Num - _lastRecvPacketNum) > 1)
        {
            throw new CriticalSessionException(netshared.StringExt.Fmt("wrong packet number received recvNum {0}, _lastRecvPacketNum {1}", new object[] { header.Num, _lastRecvPacketNum }));
        }

        return header.Num != (ushort)(_lastRecvPacketNum + 1);
    }

    /// <summary>
    /// Handles one incoming packet: decrypt, drop duplicates, apply acknowledgements, build the
    /// packet from the header id, decompress if flagged and fill it from BSON. Returns false to end
    /// the current connection. Before login, only a LoggedInPacket is accepted.
    /// </summary>
    bool ProcessPacketInternal(netshared.PacketHeader header, byte[] inBuffer = null)
    {
        // Decryption comes before decompression, mirroring the sender, which compresses before
        // encrypting.
        if (inBuffer != null && _crypt != null)
        {
            _crypt.Decrypt(inBuffer, 0, header.Size);
        }

        if (IgnorePacket(header))
        {
            return true;            
        }

        // Acknowledgements are applied before the ping check, so pings also deliver
        // acknowledgements.
        AckPackets((netshared.PacketId)header.PacketId, header.LastRecvNum, header.Num);

        if (header.PacketId == (int)netshared.PacketId.PingPacket) return true;

        netshared.UserPacket packet = netshared.UserPacketFactory.INSTANCE.Create(header.PacketId);
        if (packet == null)
        {
            log.Warn("unknown packet " + header.PacketId);
            return true;
        }
        log.Debug("incoming packet " + header.PacketId);

        if ((header.Flags & netshared.PacketHeaderFlag.Compressed) != 0)
        {
                if (inBuffer == null || header.Size < 4)
                {
                    throw new CriticalSessionException("bad compressed packet size " + header.Size);
                }
                // The first 4 bytes hold the uncompressed length, which must fit the 65536-byte
                // target buffer.
                int uncompressedSize = BitConverter.ToInt32(inBuffer, 0);
                byte[] outBuffer = new byte[65536];
                if (uncompressedSize < 0 || uncompressedSize > outBuffer.Length)
                {
                    throw new CriticalSessionException("bad uncompressed packet size " + uncompressedSize);
                }
                LZF lzfCodec = new LZF();
                var readSize = lzfCodec.Decompress(new netshared.NetStream(inBuffer, 4,  header.Size - 4), new netshared.NetStream(outBuffer, 0, outBuffer.Length));
                if (readSize <= 0)
                {
                    throw new Exception("bad compressed packet " + readSize);
                }
                if (readSize != uncompressedSize)
                {
                    throw new Exception(netshared.StringExt.Fmt("something wrong with decompression: got {0}, must{1}", new object[] { readSize, uncompressedSize }));
                }

                header.Size = uncompressedSize;
                inBuffer = outBuffer;
        }

        // A header-only packet has a null buffer and keeps the values the factory gave it.
        using (var reader = new netshared.NetReader(new MemoryStream(inBuffer ?? new byte[0], 0, header.Size, false)))
        {
            if (inBuffer != null)
            {
                using (var jsonReader = new BsonReader(reader.BaseStream))
                {
                    jsonReader.CloseInput = false;
                    SERIALIZER.Populate(jsonReader, packet);
                }
            }
        }
        log.Debug(_id + ": receive packet " + packet);

        if (!_logged)
        {
            netshared.LoggedInPacket loggedInPacket = packet as netshared.LoggedInPacket;
            if (loggedInPacket != null)
            {
                _logged = true;
                RobustSession = (loggedInPacket.Flags & netshared.SessionFlags.Robust) != 0;
                PlayerId = loggedInPacket.PlayerId;
                // A different session id means the server started a new session, so local sequence
                // state and resend queues are discarded before the id is stored.
                if (_userSessionId != loggedInPacket.UserSessionId)
                {
                    ResetSession();
                    _userSessionId = loggedInPacket.UserSessionId;
                }

                OnTcpConnected(loggedInPacket.PlayerId, loggedInPacket.UserSessionId, loggedInPacket.Msg);

                if (!_logicConnected)
                {
                    _logicConnected = true;
                    OnConnected(loggedInPacket.PlayerId, loggedInPacket.UserSessionId, loggedInPacket.Msg);
                }

                // The first 8 bytes of the server key are copied into a 17-byte buffer whose
                // remainder BlowFishKeygen.InitLastBytes fills. From the next packet on, bodies
                // are encrypted both ways.
                if (loggedInPacket.Key != null)
                {
                    _crypt = new GameCrypt();
                    var buff = new byte[17];
                    Array.Copy(loggedInPacket.Key, buff, 8);
                    BlowFishKeygen.InitLastBytes(buff);
                    _crypt.SetKey(buff);
                }
            }
            else
            {
                // Any other reply to the login ends the client for good. The error is kept, a
                // version rejection sets IsWrongClientVersion, and _shutdown stops Run from
                // reconnecting.
                var gameErrorPacket = packet as netshared.GameErrorPacket;
                if (gameErrorPacket != null)
                {
                    _lastErrMessage = gameErrorPacket.SysMessage;
                    if (gameErrorPacket.SysMessage == netshared.SystemMessage.NOT_SUPPORTED_CLIENT_VERSION)
                    {
                        _wrongClientVersion = true;
                    }
                }
                else
                {
                    _lastErrMessage = netshared.SystemMessage.WRONG_RESPONSE;
                }

                log.Error(netshared.StringExt.Fmt("received packet {0} on login. disconect", new object[] { packet }));
                ResetSession();
                _shutdown = true;
                return false;
            }
        }
        else
        {
            // Ends the connection, and Run reconnects after 5 s unless NoReconnect shuts the
            // client down.
            if (packet is netshared.DisconnectPacket)
            {
                ResetSession();
                if (((netshared.DisconnectPacket)packet).NoReconnect) {
                    _shutdown = true;
                }
                return false;
            }
            else if (packet is netshared.SysMessagePacket)
            {
                netshared.SysMessagePacket sysMsgPacket = (netshared.SysMessagePacket)packet;
                // When all servers are full, this connection ends and is retried after Run's 5 s
                // wait. Other system messages go to the subclass.
                if (sysMsgPacket.SysMessage == netshared.SystemMessage.ALL_SERVERS_ARE_FULLY_LOADED)
                {
                    log.Warn("all server full. try again");
                    Stop();
                }
                else
                {
                    HandlePacket(packet);
                }
            }
            else if (packet is netshared.RedirectToServerPacket)
            {
                var redirectPacket = (netshared.RedirectToServerPacket)packet;
                log.Info($"redirected to: tcp {redirectPacket.ServerTcpAddress}, http {redirectPacket.ServerHttpAddress}");
                // Stop ends this connection but keeps _tcpEndPoint, so Run's next pass connects
                // and logs in to the redirected server.
                _tcpEndPoint = redirectPacket.ServerTcpAddress;
                _httpEndPoint = redirectPacket.ServerHttpAddress;
                PlayerId = redirectPacket.PlayerId;
                Stop();
            }
            else if (packet is netshared.ServerLogMessagePacket)
            {
                var logPacket = (netshared.ServerLogMessagePacket)packet;
                // Levels 0 to 3 map to Debug, Info, Warn and Error; any other level is dropped.
                switch (logPacket.Level)
                {
                    case 0:
                        log.Debug($"[gs] {logPacket.Msg}");
                        break;

                    case 1:
                        log.Info($"[gs] {logPacket.Msg}");
                        break;

                    case 2:
                        log.Warn($"[gs] {logPacket.Msg}");
                        break;

                    case 3:
                        log.Error($"[gs] {logPacket.Msg}");
                        break;
                }
            }
            else
            {
                HandlePacket(packet);
            }
        }
        return true;
    }

    /// <summary>
    /// Called on the client thread for each user-level packet. Implementations that share data with
    /// other threads need their own locking, as NetClient does.
    /// </summary>
    protected abstract void HandlePacket(netshared.UserPacket packet);
    /// <summary>
    /// Polled on the client thread after login; returning null means there is nothing to send.
    /// </summary>
    protected abstract netshared.UserPacket GetNextPacketToSend();

    /// <summary>
    /// Reflects a completed login on the current connection, not the socket state, so it is false
    /// while reconnecting.
    /// </summary>
    public bool Connected {
        get { return _logged; }
    }
}
