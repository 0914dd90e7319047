// Stand-in for the game's PvP server: the server's side of the netshared framing as NetClientBase writes and reads it:
// a PacketHeader, then a BSON body, LZF-compressed (its plain size first) when flagged, and GameCrypt-encrypted once
// the login has handed out a key.
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using Lzf;
using netshared;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using SevenZip;

public static class Frames
{
    static readonly JsonSerializer Ser = new JsonSerializer { TypeNameHandling = TypeNameHandling.None };

    static byte[] ReadExactly(Socket s, int n)
    {
        var buf = new byte[n];
        for (int got = 0; got < n;)
        {
            int r = s.Receive(buf, got, n - got, SocketFlags.None);
            if (r == 0) throw new EndOfStreamException();
            got += r;
        }
        return buf;
    }

    /// <summary>Reads one frame: the packet (null for a ping), its header and the body as it came off the wire.</summary>
    public static UserPacket Read(Socket s, GameCrypt crypt, out PacketHeader h, out byte[] wire)
    {
        h = new PacketHeader();
        h.Load(ReadExactly(s, PacketHeader.PACKET_HEADER_SIZE));
        var body = ReadExactly(s, h.Size);
        wire = (byte[])body.Clone();
        if (crypt != null) crypt.Decrypt(body, 0, body.Length);
        if (h.Crc != CRC.CalculateDigest(body, 0, (uint)body.Length)) throw new InvalidDataException("frame CRC");
        if ((h.Flags & PacketHeaderFlag.Compressed) != 0)
        {
            var plain = new byte[BitConverter.ToInt32(body, 0)];
            if (new LZF().Decompress(new NetStream(body, 4, body.Length - 4), new NetStream(plain, 0, plain.Length)) != plain.Length)
                throw new InvalidDataException("frame size");
            body = plain;
        }
        if (h.PacketId == (ushort)PacketId.PingPacket) return null;
        // the client's factory has no LoginPacket (the server reads it)
        var p = h.PacketId == (ushort)PacketId.LoginPacket ? new LoginPacket() : UserPacketFactory.INSTANCE.Create(h.PacketId);
        using (var r = new BsonReader(new MemoryStream(body))) Ser.Populate(r, p);
        return p;
    }

    public static void Send(Socket s, GameCrypt crypt, Packet p, ushort num = 0, ushort ack = 0, bool compress = false)
    {
        var ms = new MemoryStream();
        using (var w = new BsonWriter(ms)) Ser.Serialize(w, p);
        var body = ms.ToArray();
        var h = new PacketHeader { PacketId = (ushort)p.Id, Num = num, LastRecvNum = ack };
        if (compress)
        {
            var packed = new byte[body.Length + 64];
            int n = new LZF().Compress(new NetStream(body, 0, body.Length), new NetStream(packed, 4, packed.Length - 4));
            BitConverter.GetBytes(body.Length).CopyTo(packed, 0);
            body = packed.Take(n + 4).ToArray();
            h.Flags = PacketHeaderFlag.Compressed;
        }
        SendRaw(s, crypt, h, body);
    }

    public static void SendRaw(Socket s, GameCrypt crypt, PacketHeader h, byte[] body)
    {
        h.Size = body.Length;
        h.Crc = CRC.CalculateDigest(body, 0, (uint)body.Length);
        if (crypt != null) crypt.Encrypt(body, 0, body.Length);
        var frame = new byte[PacketHeader.PACKET_HEADER_SIZE + body.Length];
        h.Store(frame);
        body.CopyTo(frame, PacketHeader.PACKET_HEADER_SIZE);
        s.Send(frame);
    }

    /// <summary>The server's cipher for a session key handed out at login: the 8 key bytes, completed by BlowFishKeygen.</summary>
    public static GameCrypt Crypt(byte[] key)
    {
        var full = new byte[17];
        key.CopyTo(full, 0);
        BlowFishKeygen.InitLastBytes(full);
        var crypt = new GameCrypt();
        crypt.SetKey(full);
        return crypt;
    }
}
