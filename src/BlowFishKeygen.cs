using System;
using System.Text;

/// <summary>
/// Completes the Blowfish key of a session. The server sends 8 random key bytes in
/// LoggedInPacket; the client puts them first in a 17-byte key and this fills the other 9 with the
/// protocol's fixed key tail, so the key is the session bytes followed by the ASCII of "netshared".
/// The server must build its key the same way.
/// </summary>
public static class BlowFishKeygen
{
    private static readonly byte[] KeyTail = Encoding.ASCII.GetBytes("netshared");

    /// <summary>
    /// Writes the key tail into the last 9 bytes of the buffer; the bytes before them are kept.
    /// </summary>
    public static void InitLastBytes(byte[] key)
    {
        Array.Copy(KeyTail, 0, key, key.Length - KeyTail.Length, KeyTail.Length);
    }
}
