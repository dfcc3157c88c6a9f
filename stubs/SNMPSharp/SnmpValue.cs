// AlarmReader's own replacement for the SNMPSharp library, which no registry here serves:
// a value that a varbind can carry, encoded in BER by the class that holds it.

namespace SNMPSharp
{
    public abstract class SnmpValue
    {
        internal abstract byte[] Encode();
    }
}
