// AlarmReader's own replacement for the SNMPSharp library, which no registry here serves:
// an OCTET STRING holding a text's bytes.

using System.Text;

namespace SNMPSharp
{
    public class OctetString : SnmpValue
    {
        private readonly byte[] _bytes;

        public OctetString(string text)
        {
            _bytes = Encoding.UTF8.GetBytes(text);
        }

        internal override byte[] Encode()
        {
            return Ber.Tlv(0x04, _bytes);
        }
    }
}
