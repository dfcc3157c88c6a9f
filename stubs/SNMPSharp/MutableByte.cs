// AlarmReader's own replacement for the SNMPSharp library, which no registry here serves:
// a byte buffer that grows as bytes are appended.

using System.Collections.Generic;

namespace SNMPSharp
{
    public class MutableByte
    {
        private readonly List<byte> _bytes = new List<byte>();

        public void Append(byte value)
        {
            _bytes.Add(value);
        }

        public int Length
        {
            get { return _bytes.Count; }
        }

        public byte this[int index]
        {
            get { return _bytes[index]; }
        }
    }
}
