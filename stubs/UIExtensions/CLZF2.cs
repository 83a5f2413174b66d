// Stand-in for Unity UI Extensions' CLZF2 (UnityEngine.UI.Extensions): a real LZF (liblzf) decoder for
// the server's compressed files. Raw stream, no header: a control byte below 32 starts a literal run
// of ctrl+1 bytes; otherwise it is a back-reference of length (ctrl >> 5) + 2 (a length field of 7
// reads one more byte and adds it) at distance ((ctrl & 31) << 8 | next byte) + 1.
using System;
using System.IO;

namespace UnityEngine.UI.Extensions
{
    public static class CLZF2
    {
        public static byte[] Decompress(byte[] inputBytes)
        {
            if (inputBytes == null)
            {
                throw new ArgumentNullException(nameof(inputBytes));
            }

            byte[] output = new byte[Math.Max(64, inputBytes.Length * 2)];
            int op = 0;
            int ip = 0;
            int inLength = inputBytes.Length;

            while (ip < inLength)
            {
                int ctrl = inputBytes[ip++];
                if (ctrl < 32)
                {
                    int run = ctrl + 1;
                    if (ip + run > inLength)
                    {
                        throw new InvalidDataException("LZF: literal run goes past the end of the input.");
                    }
                    EnsureCapacity(ref output, op + run);
                    Buffer.BlockCopy(inputBytes, ip, output, op, run);
                    ip += run;
                    op += run;
                }
                else
                {
                    int length = ctrl >> 5;
                    if (length == 7)
                    {
                        if (ip >= inLength)
                        {
                            throw new InvalidDataException("LZF: truncated back-reference length.");
                        }
                        length += inputBytes[ip++];
                    }
                    length += 2;
                    if (ip >= inLength)
                    {
                        throw new InvalidDataException("LZF: truncated back-reference offset.");
                    }
                    int reference = op - ((ctrl & 31) << 8) - inputBytes[ip++] - 1;
                    if (reference < 0)
                    {
                        throw new InvalidDataException("LZF: back-reference before the start of the output.");
                    }
                    EnsureCapacity(ref output, op + length);
                    // Byte by byte: the source may overlap the bytes being written.
                    for (int i = 0; i < length; i++)
                    {
                        output[op++] = output[reference++];
                    }
                }
            }

            Array.Resize(ref output, op);
            return output;
        }

        private static void EnsureCapacity(ref byte[] buffer, int needed)
        {
            if (needed > buffer.Length)
            {
                Array.Resize(ref buffer, Math.Max(needed, buffer.Length * 2));
            }
        }
    }
}
