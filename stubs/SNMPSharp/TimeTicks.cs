// AlarmReader's own replacement for the SNMPSharp library, which no registry here serves:
// SNMP TimeTicks, an unsigned count of hundredths of a second.

namespace SNMPSharp
{
    public class TimeTicks : SnmpValue
    {
        private readonly uint _hundredths;

        public TimeTicks(uint hundredths)
        {
            _hundredths = hundredths;
        }

        internal override byte[] Encode()
        {
            return Ber.Tlv(0x43, Ber.Integer(_hundredths));
        }

        /// <summary>
        /// Days, hours, minutes and seconds, e.g. 2324 is "0d 0h 0m 23.24s".
        /// </summary>
        public override string ToString()
        {
            uint seconds = _hundredths / 100;
            return string.Format("{0}d {1}h {2}m {3}.{4:00}s", seconds / 86400, seconds / 3600 % 24,
                                 seconds / 60 % 60, seconds % 60, _hundredths % 100);
        }
    }
}
