using System;
using System.Numerics;

/// <summary>
/// Packet body cipher: Blowfish (64-bit blocks, 16 rounds, key of 4 to 56 bytes) as its author
/// specified it, used in CBC mode with a zero IV that restarts with every packet, so each body is
/// encrypted on its own and in place. The bytes after the last whole block are XORed with the
/// encryption of the last cipher block (the IV when the body is shorter than a block), so a body
/// keeps its length. Blocks are read big-endian, as in the cipher's published test vectors.
/// </summary>
public class GameCrypt
{
    private const int Rounds = 16;

    /// <summary>
    /// The initial P-array and S-boxes: the fractional part of pi in hexadecimal, 18 + 4 * 256
    /// words in that order, computed once.
    /// </summary>
    private static readonly uint[] PiWords = ComputePiWords(18 + 4 * 256);

    private readonly uint[] _p = new uint[Rounds + 2];
    private readonly uint[][] _s = { new uint[256], new uint[256], new uint[256], new uint[256] };

    /// <summary>
    /// Runs the Blowfish key schedule for this key; it must be called before Encrypt or Decrypt.
    /// </summary>
    public void SetKey(byte[] key)
    {
        Array.Copy(PiWords, _p, _p.Length);
        for (int i = 0; i < 4; i++)
        {
            Array.Copy(PiWords, _p.Length + i * 256, _s[i], 0, 256);
        }

        // The key bytes, repeated as often as needed, are XORed into P 32 bits at a time.
        int k = 0;
        for (int i = 0; i < _p.Length; i++)
        {
            uint word = 0;
            for (int j = 0; j < 4; j++)
            {
                word = (word << 8) | key[k];
                k = (k + 1) % key.Length;
            }
            _p[i] ^= word;
        }

        // Encrypting from an all-zero block, each output replaces the next two words of P and then
        // of the S-boxes.
        uint l = 0, r = 0;
        for (int i = 0; i < _p.Length; i += 2)
        {
            EncryptBlock(ref l, ref r);
            _p[i] = l;
            _p[i + 1] = r;
        }
        foreach (uint[] box in _s)
        {
            for (int i = 0; i < 256; i += 2)
            {
                EncryptBlock(ref l, ref r);
                box[i] = l;
                box[i + 1] = r;
            }
        }
    }

    public void Encrypt(byte[] buffer, int offset, int size)
    {
        uint prevL = 0, prevR = 0;
        int end = offset + size / 8 * 8;
        for (int i = offset; i < end; i += 8)
        {
            uint l = ReadWord(buffer, i) ^ prevL;
            uint r = ReadWord(buffer, i + 4) ^ prevR;
            EncryptBlock(ref l, ref r);
            WriteWord(buffer, i, l);
            WriteWord(buffer, i + 4, r);
            prevL = l;
            prevR = r;
        }
        CryptTail(buffer, end, offset + size - end, prevL, prevR);
    }

    public void Decrypt(byte[] buffer, int offset, int size)
    {
        uint prevL = 0, prevR = 0;
        int end = offset + size / 8 * 8;
        for (int i = offset; i < end; i += 8)
        {
            uint cl = ReadWord(buffer, i);
            uint cr = ReadWord(buffer, i + 4);
            uint l = cl, r = cr;
            DecryptBlock(ref l, ref r);
            WriteWord(buffer, i, l ^ prevL);
            WriteWord(buffer, i + 4, r ^ prevR);
            prevL = cl;
            prevR = cr;
        }
        CryptTail(buffer, end, offset + size - end, prevL, prevR);
    }

    /// <summary>
    /// The same in both directions: the tail is XORed with the encryption of the last cipher block.
    /// </summary>
    private void CryptTail(byte[] buffer, int start, int count, uint l, uint r)
    {
        if (count == 0)
        {
            return;
        }
        EncryptBlock(ref l, ref r);
        for (int i = 0; i < count; i++)
        {
            uint word = i < 4 ? l : r;
            buffer[start + i] ^= (byte)(word >> (24 - 8 * (i % 4)));
        }
    }

    private uint F(uint x)
    {
        return ((_s[0][x >> 24] + _s[1][(x >> 16) & 0xFF]) ^ _s[2][(x >> 8) & 0xFF]) + _s[3][x & 0xFF];
    }

    private void EncryptBlock(ref uint l, ref uint r)
    {
        for (int i = 0; i < Rounds; i++)
        {
            l ^= _p[i];
            r ^= F(l);
            uint t = l;
            l = r;
            r = t;
        }
        // The last round does not swap, so the swap above is undone here.
        uint last = l;
        l = r ^ _p[Rounds + 1];
        r = last ^ _p[Rounds];
    }

    private void DecryptBlock(ref uint l, ref uint r)
    {
        for (int i = Rounds + 1; i > 1; i--)
        {
            l ^= _p[i];
            r ^= F(l);
            uint t = l;
            l = r;
            r = t;
        }
        uint last = l;
        l = r ^ _p[0];
        r = last ^ _p[1];
    }

    private static uint ReadWord(byte[] buffer, int index)
    {
        return (uint)(buffer[index] << 24 | buffer[index + 1] << 16 | buffer[index + 2] << 8 | buffer[index + 3]);
    }

    private static void WriteWord(byte[] buffer, int index, uint word)
    {
        buffer[index] = (byte)(word >> 24);
        buffer[index + 1] = (byte)(word >> 16);
        buffer[index + 2] = (byte)(word >> 8);
        buffer[index + 3] = (byte)word;
    }

    /// <summary>
    /// The first count 32-bit words of the fractional part of pi, from Machin's formula
    /// pi = 16 atan(1/5) - 4 atan(1/239) in fixed point with 64 guard bits.
    /// </summary>
    private static uint[] ComputePiWords(int count)
    {
        int bits = count * 32 + 64;
        BigInteger pi = 16 * ArcTanInverse(5, bits) - 4 * ArcTanInverse(239, bits);
        BigInteger fraction = pi - (new BigInteger(3) << bits);
        uint[] words = new uint[count];
        for (int i = 0; i < count; i++)
        {
            words[i] = (uint)((fraction >> (bits - 32 * (i + 1))) & uint.MaxValue);
        }
        return words;
    }

    /// <summary>
    /// atan(1/x) scaled by 2^bits: the series 1/x - 1/(3x^3) + 1/(5x^5) - ...
    /// </summary>
    private static BigInteger ArcTanInverse(int x, int bits)
    {
        BigInteger power = (BigInteger.One << bits) / x;
        BigInteger sum = power;
        int xSquared = x * x;
        for (int k = 1; !power.IsZero; k++)
        {
            power /= xSquared;
            BigInteger term = power / (2 * k + 1);
            sum += (k % 2 == 1) ? -term : term;
        }
        return sum;
    }
}
