// Stands in for the LZF codec library (namespace Lzf) that NetClientBase uses to compress and expand
// packet bodies. Real LZF: literal runs (control byte 0..31 = run length - 1) and back references
// (3 high bits = length - 2, 7 meaning an extra length byte follows; 13 bits = offset - 1).
using System.Collections.Generic;
using netshared;

namespace Lzf
{
    public class LZF
    {
        private const int HashBits = 14;
        private const int MaxLiteral = 32;
        private const int MaxOffset = 1 << 13;
        private const int MaxRef = (1 << 8) + (1 << 3);

        /// <summary>
        /// Compresses input (from its start to its length) into output at its position. Returns the
        /// number of bytes written, or 0 when the output is too small.
        /// </summary>
        public int Compress(NetStream input, NetStream output)
        {
            byte[] src = ReadAll(input);
            var dst = new List<byte>(src.Length + src.Length / 16 + 8);
            int[] table = new int[1 << HashBits];
            for (int i = 0; i < table.Length; i++) table[i] = -1;

            int ip = 0;
            int literalStart = 0;
            while (ip < src.Length)
            {
                int reference = -1;
                if (ip + 2 < src.Length)
                {
                    int h = Hash(src, ip);
                    reference = table[h];
                    table[h] = ip;
                    if (reference < 0 || ip - reference > MaxOffset
                        || src[reference] != src[ip] || src[reference + 1] != src[ip + 1] || src[reference + 2] != src[ip + 2])
                    {
                        reference = -1;
                    }
                }
                if (reference < 0)
                {
                    ip++;
                    if (ip - literalStart == MaxLiteral)
                    {
                        WriteLiterals(src, literalStart, ip, dst);
                        literalStart = ip;
                    }
                    continue;
                }

                WriteLiterals(src, literalStart, ip, dst);
                int len = 3;
                int maxLen = System.Math.Min(MaxRef, src.Length - ip);
                while (len < maxLen && src[reference + len] == src[ip + len]) len++;

                int offset = ip - reference - 1;
                int l = len - 2;
                if (l < 7)
                {
                    dst.Add((byte)((l << 5) | (offset >> 8)));
                }
                else
                {
                    dst.Add((byte)((7 << 5) | (offset >> 8)));
                    dst.Add((byte)(l - 7));
                }
                dst.Add((byte)offset);

                int end = ip + len;
                for (ip++; ip < end; ip++)
                {
                    if (ip + 2 < src.Length) table[Hash(src, ip)] = ip;
                }
                literalStart = ip;
            }
            WriteLiterals(src, literalStart, src.Length, dst);

            return WriteAll(dst, output);
        }

        /// <summary>
        /// Expands input (from its start to its length) into output at its position. Returns the
        /// number of bytes written, or 0 for corrupt data or too small an output.
        /// </summary>
        public int Decompress(NetStream input, NetStream output)
        {
            byte[] src = ReadAll(input);
            var dst = new List<byte>(src.Length * 2);
            int ip = 0;
            while (ip < src.Length)
            {
                int ctrl = src[ip++];
                if (ctrl < 32)
                {
                    int run = ctrl + 1;
                    if (ip + run > src.Length) return 0;
                    for (int i = 0; i < run; i++) dst.Add(src[ip++]);
                    continue;
                }

                int len = ctrl >> 5;
                if (len == 7)
                {
                    if (ip >= src.Length) return 0;
                    len += src[ip++];
                }
                len += 2;
                if (ip >= src.Length) return 0;
                int from = dst.Count - ((ctrl & 0x1f) << 8) - src[ip++] - 1;
                if (from < 0) return 0;
                for (int i = 0; i < len; i++) dst.Add(dst[from + i]);
            }
            return WriteAll(dst, output);
        }

        private static int Hash(byte[] src, int i)
        {
            int v = (src[i] << 16) | (src[i + 1] << 8) | src[i + 2];
            return (int)(((uint)v * 2654435761u) >> (32 - HashBits));
        }

        private static void WriteLiterals(byte[] src, int from, int to, List<byte> dst)
        {
            while (from < to)
            {
                int run = System.Math.Min(MaxLiteral, to - from);
                dst.Add((byte)(run - 1));
                for (int i = 0; i < run; i++) dst.Add(src[from++]);
            }
        }

        private static byte[] ReadAll(NetStream input)
        {
            byte[] data = new byte[input.Length];
            for (int i = 0; i < data.Length; i++) data[i] = input.AbsoluteLook(i);
            return data;
        }

        private static int WriteAll(List<byte> data, NetStream output)
        {
            if (output.Position + data.Count > output.Length) return 0;
            foreach (byte b in data) output.Write(b);
            return data.Count;
        }
    }
}
