// AlarmReader's own replacement for the SNMPSharp library, which no registry here serves:
// builds an SNMPv1 trap message (RFC 1157) and sends it as one UDP datagram.

using System.Net;
using System.Net.Sockets;

namespace SNMPSharp
{
    public class TrapAgent
    {
        public void SendV1Trap(IpAddress receiver, int receiverPort, string community, Oid enterprise,
                               IpAddress agentAddress, int genericTrap, int specificTrap, uint timeStamp,
                               VbCollection varBinds)
        {
            byte[] pdu = Ber.Tlv(0xa4,
                                 enterprise.Encode(),
                                 Ber.Tlv(0x40, agentAddress.Address.GetAddressBytes()),
                                 Ber.Tlv(0x02, Ber.Integer(genericTrap)),
                                 Ber.Tlv(0x02, Ber.Integer(specificTrap)),
                                 new TimeTicks(timeStamp).Encode(),
                                 varBinds.Encode());
            byte[] message = Ber.Tlv(0x30,
                                     Ber.Tlv(0x02, Ber.Integer(0)),
                                     new OctetString(community).Encode(),
                                     pdu);

            using (UdpClient client = new UdpClient(AddressFamily.InterNetwork)) {
                client.Send(message, message.Length, new IPEndPoint(receiver.Address, receiverPort));
            }
        }
    }
}
