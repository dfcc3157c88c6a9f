// AlarmReader's own replacement for the SNMPSharp library, which no registry here serves:
// an SNMP IpAddress, from dotted IPv4 text or a host name resolved to its IPv4 address.

using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace SNMPSharp
{
    public class IpAddress
    {
        internal readonly IPAddress Address;

        public IpAddress(string hostOrAddress)
        {
            Address = Dns.GetHostAddresses(hostOrAddress).FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            if (Address == null)
                throw new ArgumentException("No IPv4 address for '" + hostOrAddress + "'");
        }

        public override string ToString()
        {
            return Address.ToString();
        }
    }
}
