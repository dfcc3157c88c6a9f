// AlarmReader's own replacement for the SNMPSharp library, which no registry here serves:
// the variable bindings of a trap, in the order they were added.

using System.Collections.Generic;

namespace SNMPSharp
{
    public class VbCollection
    {
        private readonly List<byte[]> _items = new List<byte[]>();

        public void Add(Oid name, SnmpValue value)
        {
            _items.Add(Ber.Tlv(0x30, name.Encode(), value.Encode()));
        }

        internal byte[] Encode()
        {
            return Ber.Tlv(0x30, _items.ToArray());
        }
    }
}
