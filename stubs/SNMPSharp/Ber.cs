// AlarmReader's own replacement for the SNMPSharp library, which no registry here serves:
// the BER (X.690) tag, definite length and integer encodings that the SNMP types share.

using System.Collections.Generic;

namespace SNMPSharp
{
    internal static class Ber
    {
        /// <summary>
        /// Tag, length and contents. Lengths below 128 take one byte; longer ones are 0x80 plus
        /// the count of big-endian length bytes that follow.
        /// </summary>
        internal static byte[] Tlv(byte tag, params byte[][] parts)
        {
            List<byte> content = new List<byte>();
            foreach (byte[] part in parts)
                content.AddRange(part);

            List<byte> result = new List<byte> { tag };
            int length = content.Count;
            if (length < 0x80) {
                result.Add((byte)length);
            } else {
                List<byte> lengthBytes = new List<byte>();
                for (int rest = length; rest > 0; rest >>= 8)
                    lengthBytes.Insert(0, (byte)rest);
                result.Add((byte)(0x80 | lengthBytes.Count));
                result.AddRange(lengthBytes);
            }
            result.AddRange(content);
            return result.ToArray();
        }

        /// <summary>
        /// Minimal two's complement contents: leading 0x00 or 0xff bytes go while the next byte
        /// keeps the sign, so 128 is 0x00 0x80 and -1 is 0xff.
        /// </summary>
        internal static byte[] Integer(long value)
        {
            List<byte> bytes = new List<byte>();
            for (int shift = 56; shift >= 0; shift -= 8)
                bytes.Add((byte)(value >> shift));
            while (bytes.Count > 1 &&
                   ((bytes[0] == 0x00 && (bytes[1] & 0x80) == 0) || (bytes[0] == 0xff && (bytes[1] & 0x80) != 0)))
                bytes.RemoveAt(0);
            return bytes.ToArray();
        }
    }
}
