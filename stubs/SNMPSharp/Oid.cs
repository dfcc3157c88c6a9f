// AlarmReader's own replacement for the SNMPSharp library, which no registry here serves:
// an OBJECT IDENTIFIER made from dotted text.

using System.Collections.Generic;
using System.Linq;

namespace SNMPSharp
{
    public class Oid : SnmpValue
    {
        private readonly uint[] _arcs;

        public Oid(string dotted)
        {
            _arcs = dotted.Split('.').Select(uint.Parse).ToArray();
        }

        /// <summary>
        /// The first two arcs share one sub-identifier, 40 * first + second. Each sub-identifier
        /// is written base 128, high bit set on every byte but its last (6889 is 0xb5 0x69).
        /// </summary>
        internal override byte[] Encode()
        {
            List<uint> subIds = new List<uint> { 40 * _arcs[0] + _arcs[1] };
            subIds.AddRange(_arcs.Skip(2));

            List<byte> content = new List<byte>();
            foreach (uint subId in subIds) {
                List<byte> groups = new List<byte> { (byte)(subId & 0x7f) };
                for (uint rest = subId >> 7; rest > 0; rest >>= 7)
                    groups.Insert(0, (byte)(0x80 | (rest & 0x7f)));
                content.AddRange(groups);
            }
            return Ber.Tlv(0x06, content.ToArray());
        }
    }
}
