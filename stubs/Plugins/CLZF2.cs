// Stand-in for CLZF2 (C# port of the LZF compressor): real LZF compression and decompression.
using System;

public static class CLZF2
{
    const int HashBits = 14;
    const int MaxOffset = 1 << 13;
    const int MaxLiteral = 1 << 5;
    const int MaxMatch = (1 << 8) + (1 << 3);

    public static byte[] Compress(byte[] input)
    {
        int n = input.Length;
        byte[] output = new byte[n + n / MaxLiteral + 2];
        int[] table = new int[1 << HashBits];
        for (int i = 0; i < table.Length; i++) table[i] = -1;
        int ip = 0, op = 1, lit = 0, litPos = 0;
        while (ip < n)
        {
            int off = -1, len = 0;
            if (ip + 2 < n)
            {
                int h = ((input[ip] << 8 | input[ip + 1]) ^ (input[ip + 2] << 5) ^ (input[ip] << 11)) & ((1 << HashBits) - 1);
                int r = table[h];
                table[h] = ip;
                if (r >= 0 && ip - r - 1 < MaxOffset && input[r] == input[ip] && input[r + 1] == input[ip + 1] && input[r + 2] == input[ip + 2])
                {
                    int maxLen = Math.Min(n - ip, MaxMatch);
                    len = 3;
                    while (len < maxLen && input[r + len] == input[ip + len]) len++;
                    off = ip - r - 1;
                }
            }
            if (off < 0)
            {
                output[op++] = input[ip++];
                if (++lit == MaxLiteral)
                {
                    output[litPos] = MaxLiteral - 1;
                    lit = 0;
                    litPos = op++;
                }
                continue;
            }
            // Close the pending literal run (or drop its unused control byte), then write the back reference.
            if (lit > 0) output[litPos] = (byte)(lit - 1); else op--;
            int l = len - 2;
            if (l < 7) output[op++] = (byte)((l << 5) | (off >> 8));
            else
            {
                output[op++] = (byte)((7 << 5) | (off >> 8));
                output[op++] = (byte)(l - 7);
            }
            output[op++] = (byte)off;
            ip += len;
            lit = 0;
            litPos = op++;
        }
        if (lit > 0) output[litPos] = (byte)(lit - 1); else op--;
        Array.Resize(ref output, op);
        return output;
    }

    public static byte[] Decompress(byte[] input)
    {
        byte[] output = new byte[Math.Max(64, input.Length * 4)];
        int ip = 0, op = 0;
        while (ip < input.Length)
        {
            int c = input[ip++];
            if (c < MaxLiteral)
            {
                c++;
                if (ip + c > input.Length) throw new ArgumentException("LZF data is truncated");
                Grow(ref output, op + c);
                Buffer.BlockCopy(input, ip, output, op, c);
                ip += c;
                op += c;
            }
            else
            {
                int len = c >> 5;
                if (len == 7) len += input[ip++];
                int r = op - ((c & 0x1f) << 8) - input[ip++] - 1;
                if (r < 0) throw new ArgumentException("LZF back reference out of range");
                len += 2;
                Grow(ref output, op + len);
                for (int i = 0; i < len; i++) output[op++] = output[r++];
            }
        }
        Array.Resize(ref output, op);
        return output;
    }

    static void Grow(ref byte[] buffer, int needed)
    {
        if (needed > buffer.Length) Array.Resize(ref buffer, Math.Max(needed, buffer.Length * 2));
    }
}
