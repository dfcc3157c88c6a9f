/*
 * Parses a BER-encoded SNMP message into a tree of tag/length/value nodes, labels the fields of
 * trap messages, and writes the tree as indented hex and text dumps, either to NLog or to a daily
 * alarm log file. The constructor reads one header, copies the value bytes, and for sequence and
 * trap PDU tags recurses through UnpackSequence, so the whole tree exists once the root
 * constructor returns. SnmpComment then walks the root's children by position and hands trap PDUs
 * and variable binding lists to the other comment methods, which set each node's _Comment. Logit
 * and AlarmLogit dispatch on the tag and recurse the same way, adding _Comment to header lines, so
 * SnmpComment must run before logging for the labels to appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using NLog;
using SNMPSharp;

namespace AlarmReader
{
    /// <summary>
    /// This class defines an Snmp Tag/Length/Value object. Each Snmp message is composed of a nested series
    /// of TLV's.
    /// </summary>
    public class SnmpTlv
    {
        #region Private constants

        /// <summary>
        /// Tag values compared against _Type. A tag outside these lists is still parsed as a leaf,
        /// logged through the octet-string path, and named "Unknown" plus its decimal value by
        /// AsnToString.
        /// </summary>
        private const int ASN_INT = 0x02;
        private const int ASN_OCTSTR = 0x04;
        private const int ASN_NULL = 0x05;
        private const int ASN_OBJID = 0x06;
        private const int ASN_SEQUENCE = 0x30;
        private const int ASN_IPADDR = 0x40;
        private const int ASN_COUNTER = 0x41;
        private const int ASN_GAUGE = 0x42;
        private const int ASN_TIMETICKS = 0x43;
        private const int ASN_OPAQUE = 0x44;
        private const int ASN_NSAP_ADDRESS = 0x45;
        private const int ASN_COUNTER64 = 0x46;
        private const int ASN_UINTEGER32 = 0x47;

        // PDU types
        private const int ASN_GETREQPDU = 0xa0;
        /// <summary>
        /// Among these PDU tags, only the two trap tags are unpacked into children; the others keep
        /// their contents as raw value bytes.
        /// </summary>
        private const int ASN_GETRESPPDU = 0xa2;
        private const int ASN_TRAPPDU = 0xa4;
        private const int ASN_V2GETBULKPDU = 0xa5;
        private const int ASN_V2INFORMPDU = 0xa6;
        private const int ASN_V2TRAPPDU = 0xa7;

        #endregion

        #region Private Data

        /// <summary>
        /// The first byte of this node's encoding, kept exactly as read.
        /// </summary>
        private byte _Type;
        /// <summary>
        /// Number of value bytes decoded from the length field; the header is not included.
        /// </summary>
        private int _Length;
        /// <summary>
        /// Label set by the comment methods and empty otherwise; the header-line writers add it
        /// after "    // " when it is not empty.
        /// </summary>
        private string _Comment;
        /// <summary>
        /// Filled only for sequence and trap PDU tags, in encoding order; it stays empty for every
        /// other tag.
        /// </summary>
        private List<SnmpTlv> _ChildList;
        /// <summary>
        /// Copy of the value bytes only, without tag or length, so child offsets in UnpackSequence
        /// start at zero.
        /// </summary>
        private byte[] _Packet;
        /// <summary>
        /// Raw length field, including the leading long-form byte when there is one; its size alone
        /// fixes GetHeaderLength.
        /// </summary>
        private byte[] _LengthBytes;

        #endregion

        #region Public/Protected/Internal constants

        /// <summary>
        /// Marks a long-form length byte, and marks a continued sub-identifier byte inside an OID.
        /// </summary>
        public static readonly byte HIGH_BIT = 0x80;
        #endregion


        /// <summary>
        /// Shared by all instances and by the static helpers; only WriteAlarmLog writes anywhere
        /// else.
        /// </summary>
        private static NLog.Logger mLogger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Constructor - takes an Snmp packet (or pdu or whatever) and digests it into a nested hierarchy of
        /// Snmp Tag/Length/Value objects
        /// </summary>
        /// <param name="aPacket">packet (or subset thereof) to build TLV's for</param>
        /// <param name="inSequence">Some structures (e.g. ObjectId's and some timetick values) must be
        /// embedded within an ASN sequence - set this flag to true if the replated value is expected to
        /// be part of a sequence, false otherwise</param>
        public SnmpTlv(byte[] aPacket, bool inSequence) {

            // A header needs at least a tag byte and one length byte; a null packet is reported as
            // length 0.
            if (aPacket == null || aPacket.Length < 2) {
                throw new Exception("SnmpTlv: packet too short for a TLV header, length " +
                                    (aPacket == null ? 0 : aPacket.Length));
            }

            _Type = aPacket[0];
            int lenBytes = 1;
            // Long form: the low seven bits count the length bytes that follow, and lenBytes also
            // counts this first byte. For 0x82, lenBytes is 3 and the length is read from the next
            // two bytes. Only one to three following bytes are accepted, so 0x80 (lenBytes 1) and
            // 0x84 or above are rejected.
            if ((aPacket[1] & HIGH_BIT) != 0) {
                lenBytes = (aPacket[1] & 0x7f) + 1;
                // aPacket.Length < lenBytes + 1 catches a packet that ends before all of the
                // length bytes, which sit at indexes 1 to lenBytes.
                if (lenBytes < 2 || lenBytes > 4 || aPacket.Length < lenBytes + 1) {
                    throw new Exception("SnmpTlv: unsupported or truncated length field 0x" +
                                        aPacket[1].ToString("x2") + " in packet of length " + aPacket.Length);
                }
                // The length is assembled big-endian; for example, 0x82 0x02 0x3b gives 2*256 + 59
                // = 571.
                if (lenBytes == 2)
                    _Length = aPacket[2];
                else if (lenBytes == 3)
                    _Length = (aPacket[2] * 256) + aPacket[3];
                else _Length = (aPacket[2] * 65536) + (aPacket[3] * 256) + aPacket[4];
            } else
                _Length = aPacket[1];
            // Kept so GetHeaderLength can be derived later: with 0x30 0x82 0x02 0x3b the stored
            // bytes are 0x82 0x02 0x3b and the header is 4 bytes.
            _LengthBytes = CopySection(aPacket, 1, lenBytes);
            mLogger.Trace("SnmpTlv:1: aPacket.Length=" + aPacket.Length + ", hdrLen=" + GetHeaderLength()
                          + ", _Length=" + _Length + " . LengthBytes:");

            _Comment = "";
            _ChildList = new List<SnmpTlv>();

            // Make sure lengths are right, bar the header lengths for now ...
            if ((GetHeaderLength() + _Length > aPacket.Length) ||
                (!inSequence && GetHeaderLength() + _Length != aPacket.Length)) {
                // Thrown when the declared value runs past the end of the buffer. For a top-level
                // packet (inSequence false) it is also thrown when the value does not fill the
                // buffer exactly. A child parsed from a sequence is handed the whole remainder, so
                // bytes of later siblings may follow it.
                throw new Exception("SnmpTlv: TLV length of " + _Length + GetHeaderLength() + 
                                    "differs from packet length " + aPacket.Length);
            }

            //Copy the packet
            _Packet = CopySection(aPacket, GetHeaderLength(), _Length);
            // CopySection returns null instead of throwing when the range passes the end of the
            // source; this turns that case into an exception.
            if (_Packet == null) {
                throw new Exception("SnmpTlv: Unable to create packet of length " + _Length);
            }

            mLogger.Trace("SnmpTlv:2: Type=" + _Type + "(SEQ=" + ASN_SEQUENCE + "), Length=" + _Length);

            // Only these three tags are split into children. A malformed child throws out of
            // UnpackSequence and out of this constructor, so no partial tree is returned.
            if (_Type == ASN_SEQUENCE ||
                _Type == ASN_TRAPPDU ||
                _Type == ASN_V2TRAPPDU) {
                // If we're looking at a sequence, then create sub-TLV objects for each of the elements ..
                UnpackSequence();

            }

        }

        /// <summary>
        /// The tag byte plus the length field. It is valid only after the constructor has set
        /// _LengthBytes.
        /// </summary>
        public int GetHeaderLength() { return 1 + _LengthBytes.Length; }

        /// <summary>
        /// Returns a new byte array with the given byte buffer section copied into it
        /// </summary>
        /// <param name="arg"></param>
        /// <param name="aStartIdx"></param>
        /// <param name="aLength"></param>
        /// <returns></returns>
        public static byte[] CopySection(byte[] arg, int aStartIdx, int aLength) {
            // Returns null rather than throwing when the source is null or the range ends past it.
            // For example, CopySection({a,b,c,d}, 1, 2) gives {b,c}.
            if (arg == null || aStartIdx + aLength > arg.Length) {
                mLogger.Error("SnmpTlv.CopySection: invalid args");
                return null;
            }

            byte[] buff = new byte[aLength];
            // Copies byte by byte, with i indexing the new buffer and j the source.
            for (int i = 0, j = aStartIdx; i < aLength; ) buff[i++] = arg[j++];
            return buff;
        }


        /// <summary>
        /// Unpacks a packet sequence into sub-TLV objects. Assumes that the sequence 
        /// packet has already been initialised
        /// </summary>
        private void UnpackSequence() {
            // seqLen is the offset in _Packet where the next child starts. Each child is parsed
            // from the remainder with inSequence true, so it may be shorter than the remainder,
            // and the offset then moves on by that child's header plus value. For example, a
            // remainder starting 02 01 01 parses as a 3-byte INTEGER, and seqLen becomes 3.
            int seqLen = 0;

            // Every level of nesting recurses through the constructor, so this throws
            // InsufficientExecutionStackException on very deep input instead of overflowing the
            // stack.
            RuntimeHelpers.EnsureSufficientExecutionStack();
            mLogger.Debug("SnmpTlv.UnpackSequence: Start, Length=" + _Length);
            while (seqLen < _Length) {
                // If only one byte is left, the child constructor throws because the packet is too
                // short for a header.
                byte[] bufferSection = CopySection(_Packet, seqLen, _Length - seqLen);
                SnmpTlv tlv = new SnmpTlv(bufferSection, true);
                seqLen += (tlv._Length + tlv.GetHeaderLength());
                _ChildList.Add(tlv);    // Add child to list
            }
            mLogger.Trace("SnmpTlv.UnpackSequence: returning");
        }

        /// <summary>
        /// Logs out the given packet in a human readable format.
        /// </summary>
        public void Logit(LogLevel lvl, int indent) {
            // OID, IPADDR, TIMETICKS and unknown tags fall to the default case, and OctStrLogit
            // then picks their value formatting with its own switch on the tag.
            switch (_Type) {
                case ASN_INT:
                    IntLogit(lvl, indent);
                    break;

                case ASN_OCTSTR:
                    OctStrLogit(lvl, indent);
                    break;

                case ASN_SEQUENCE:
                case ASN_TRAPPDU:
                case ASN_V2TRAPPDU:
                    SequenceLogit(lvl, indent);
                    break;

                default: 
                    // Unknown type
                    OctStrLogit(lvl, indent);
                    break;
            }
        }

        /// <summary>
        /// Writes one header line that also shows the first value byte in hex and decimal. An empty
        /// value gives the header alone.
        /// </summary>
        public void IntLogit(LogLevel lvl, int indent) {
            string strSpace = SpaceString(indent);
            string line = strSpace + TypeString() + ", " + LengthString();
            if (_Packet.Length > 0)
                line += string.Format("  Value: 0x{0:x2} ({0} dec)", _Packet[0]);
            WriteHdrLine(line, lvl);
        }

        /// <summary>
        /// Writes the header at this indent, each child four columns deeper, then "END" at this
        /// node's indent to close the block. The stack check guards the recursion through Logit.
        /// </summary>
        public void SequenceLogit(LogLevel lvl, int indent) {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            string strSpace = SpaceString(indent);
            string line = strSpace + TypeString() + ", " + LengthString();
            WriteHdrLine(line, lvl);
            for (int i = 0; i < _ChildList.Count; i++) {
                _ChildList[i].Logit(lvl, indent + 4);
            }
            mLogger.Log(lvl, strSpace + "END");
        }


        /// <summary>
        /// Writes the header, then the value bytes four columns deeper, formatted according to the
        /// tag.
        /// </summary>
        public void OctStrLogit(LogLevel lvl, int indent) {
            string strSpace = SpaceString(indent);
            string line = strSpace + TypeString() + ", " + LengthString();
            WriteHdrLine(line, lvl);

            switch (_Type) {
                case ASN_OBJID:
                    ByteStringLogit(_Packet, lvl, indent + 4, BYTE_LIST_TYPE.OID);
                    break;

                case ASN_IPADDR:
                    ByteStringLogit(_Packet, lvl, indent + 4, BYTE_LIST_TYPE.IPADDR);
                    break;

                case ASN_TIMETICKS:
                    ByteStringLogit(_Packet, lvl, indent + 4, BYTE_LIST_TYPE.TIMETICKS);
                    break;

                default:
                    ByteStringLogit(_Packet, lvl, indent + 4, BYTE_LIST_TYPE.OCTSTR);
                    break;
            }
        }

        /// <summary>
        /// Adds the label only when SnmpComment or a method it calls has set one for this node.
        /// </summary>
        public void WriteHdrLine(string line, LogLevel lvl) {
            if (_Comment.Length > 0)
                line = line + "    // " + _Comment;
            mLogger.Log(lvl, line);

        }

        // Same as above but to a different logger destination
        public void AlarmLogit(int indent) {
            // Dispatches on the tag exactly as Logit does, but every line goes to the daily alarm
            // file through WriteAlarmLog, so no log level applies.
            switch (_Type) { 
                case ASN_INT:
                    AlarmIntLogit(indent);
                    break;

                case ASN_OCTSTR:
                    AlarmOctStrLogit(indent);
                    break;

                case ASN_SEQUENCE:
                case ASN_TRAPPDU:
                case ASN_V2TRAPPDU:
                    AlarmSequenceLogit(indent);
                    break;

                default: 
                    // Unknown type
                    AlarmOctStrLogit(indent);
                    break;
            }
        }

        /// <summary>
        /// Alarm-file counterpart of IntLogit, with the same line format.
        /// </summary>
        public void AlarmIntLogit(int indent) {
            string strSpace = SpaceString(indent);
            string line = strSpace + TypeString() + ", " + LengthString();
            if (_Packet.Length > 0)
                line += string.Format("  Value: 0x{0:x2} ({0} dec)", _Packet[0]);
            AlarmWriteHdrLine(line);
        }

        /// <summary>
        /// Alarm-file counterpart of SequenceLogit. Children are indented four more columns and the
        /// block closes with "END".
        /// </summary>
        public void AlarmSequenceLogit(int indent) {
            RuntimeHelpers.EnsureSufficientExecutionStack();
            string strSpace = SpaceString(indent);
            string line = strSpace + TypeString() + ", " + LengthString();
            AlarmWriteHdrLine(line);
            for (int i = 0; i < _ChildList.Count; i++) {
                _ChildList[i].AlarmLogit(indent + 4);
            }
            WriteAlarmLog(strSpace + "END");
        }

        /// <summary>
        /// Alarm-file counterpart of OctStrLogit. The tag selects the text column format for
        /// AlarmByteStringLogit.
        /// </summary>
        public void AlarmOctStrLogit(int indent) {
            string strSpace = SpaceString(indent);
            string line = strSpace + TypeString() + ", " + LengthString();
            AlarmWriteHdrLine(line);

            switch (_Type) {
                case ASN_OBJID:
                    AlarmByteStringLogit(_Packet, indent + 4, BYTE_LIST_TYPE.OID);
                    break;

                case ASN_IPADDR:
                    AlarmByteStringLogit(_Packet, indent + 4, BYTE_LIST_TYPE.IPADDR);
                    break;

                case ASN_TIMETICKS:
                    AlarmByteStringLogit(_Packet, indent + 4, BYTE_LIST_TYPE.TIMETICKS);
                    break;

                default:
                    AlarmByteStringLogit(_Packet, indent + 4, BYTE_LIST_TYPE.OCTSTR);
                    break;
            }
        }

        // Same as above but to a different log stream
        public void AlarmWriteHdrLine(string line) {
            if (_Comment.Length > 0)
                line = line + "    // " + _Comment;
            WriteAlarmLog(line);
        }

        /// <summary>
        /// Alarm-file counterpart of ByteStringLogit with the same layout. An empty buffer is
        /// reported to NLog at Debug, and nothing goes to the file.
        /// </summary>
        public static void AlarmByteStringLogit(byte[] buffer, int indent, BYTE_LIST_TYPE blt) {
            if (buffer == null || buffer.Length < 1) {
                mLogger.Debug("AlarmByteStringLogit: Null or empty buffer, returning");
                return;
            }
            int len = buffer.Length;

            string strSpace = SpaceString(indent);
            int i;
            // Each byte adds four characters ("  xx"), so a full row of ten is 40 characters,
            // padded to 48 by the format string. For OID, IPADDR and TIMETICKS the whole decoded
            // text is built once before the loop, so it appears beside the first row only.
            StringBuilder hexLine = new StringBuilder(0x30);    // e.g 0AB 2E6 B0B 83A 561 D1B A98 B97 20C
            StringBuilder ascLine = new StringBuilder(10);

            // Make a string out of the bytes according to their type
            if (blt == BYTE_LIST_TYPE.OID) {
                ascLine.Append(OidString(buffer));
            } else if (blt == BYTE_LIST_TYPE.IPADDR) {
                for (i = 0; i < len; i++) {
                    if (i != 0) ascLine.Append(".");
                    ascLine.Append(buffer[i]);
                }
            } else if (blt == BYTE_LIST_TYPE.TIMETICKS) {
                ascLine.Append(TimeTickString(buffer));
            }

            for (i = 0; i < len; i++) {
                // Break line into lots of 10 (Cisco's OCTET STRING's are huge)
                if (((i % 10) == 0) && i > 0) {
                    // The current row is flushed before the 11th, 21st and later bytes; for
                    // example, 25 bytes give rows of 10 and 10 here and a last row of 5 after the
                    // loop. After a flush the text column starts empty, so rows after the first
                    // show hex alone for decoded types.
                    WriteAlarmLog(strSpace + string.Format("{0,-48}    {1}", hexLine, ascLine));
                    hexLine.Length = 0;
                    ascLine.Length = 0;
                    if (blt == BYTE_LIST_TYPE.IPADDR || blt == BYTE_LIST_TYPE.OID)
                        ascLine.Clear();
                }

                hexLine.Append(string.Format("  {0:x2}", buffer[i]));
                // Octet strings and unknown types get one text character per byte: printable ASCII
                // from 32 to 126 as itself, anything else as '.'.
                if (!(blt == BYTE_LIST_TYPE.IPADDR || blt == BYTE_LIST_TYPE.OID ||
                      blt == BYTE_LIST_TYPE.TIMETICKS)) {
                    if (buffer[i] >= 32 && buffer[i] < 127)
                        ascLine.Append((char)buffer[i]);
                    else
                        ascLine.Append(".");
                }
            }

            // Flushes the last partial row; a buffer that is a multiple of ten long leaves one
            // full row for this step.
            if (hexLine.Length > 0)
                WriteAlarmLog(strSpace + string.Format("{0,-48}    {1}", hexLine, ascLine));
        }

        /// <summary>
        /// Builds a header line and every row into one string and writes it with a single
        /// WriteAlarmLog call, so the file is opened once. Each row is prefixed by the indent plus
        /// four spaces, and len, not buffer.Length, sets how many bytes are dumped.
        /// </summary>
        public static void AlarmLogBytes(byte[] buffer, int len, int indent) {
            StringBuilder bigLine = new StringBuilder();
            string strSpaces = "";

            //NOTE! : no need to add indent to other lines ..
            if (indent > 0) strSpaces = "                                                                                                                                    ".Substring(
                0, indent);

            // Argument errors go to NLog at Info and never reach the alarm file.
            if (buffer == null || len < 0) {
                mLogger.Info(strSpaces + "AlarmLogBytes: invalid buffer or len argument");
                return;
            }

            bigLine.AppendLine(strSpaces + "AlarmLogBytes: buffer length=" + len);
            int i;
            StringBuilder hexLine = new StringBuilder(0x30); // e.g 0AB 2E6 B0B 83A 561 D1B A98 B97 20C
            StringBuilder ascLine = new StringBuilder(10);
            // Same ten-per-row hex and printable-text layout as AlarmByteStringLogit, but every
            // byte is treated as text.
            for (i = 0; i < len; i++) {
                // Break line into lots of 10 (Cisco's OCTET STRING's are huge)
                if (((i % 10) == 0) && i > 0) {
                    bigLine.AppendLine(strSpaces + string.Format("    {0,-48}    {1}", hexLine, ascLine));
                    hexLine.Length = 0;
                    ascLine.Length = 0;
                }

                hexLine.Append(string.Format("  {0:x2}", buffer[i]));
                if ((buffer[i] >= 32) && (buffer[i] < 127))
                    ascLine.Append((char)buffer[i]);
                else ascLine.Append(".");
            } // for each byte

            if (hexLine.Length > 0)
                bigLine.AppendLine(strSpaces + string.Format("    {0,-48}    {1}", hexLine, ascLine));

            WriteAlarmLog(bigLine.ToString());
        }


        /// <summary>
        /// Opens, appends one line to, and closes a file named for the current local day in a
        /// relative logs folder, which is resolved against the process working directory. Any
        /// failure, such as a missing folder, is logged to NLog and swallowed, so the line is lost
        /// but the caller carries on.
        /// </summary>
        public static void WriteAlarmLog(string aLine) {
            string filename = "logs\\alarm" + DateTime.Now.ToString("yyyy-MM-dd") + ".log";

            try {
                using (System.IO.TextWriter outFile = new System.IO.StreamWriter(filename, true)) {
                    outFile.WriteLine(aLine);
                }
            } catch (System.Exception ex) {
                mLogger.Info("WriteAlarmLog: got ex: " + ex);
            }
        }


        /// <summary>
        /// Returns a string of spaces - up to 256 chars - usable for indenting
        /// </summary>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string SpaceString(int len) {
            // len must lie between 0 and the length of the padding string, or Substring throws
            // ArgumentOutOfRangeException. Each nesting level adds four columns, which limits how
            // deep a dump can go.
            if (len == 0) return "";
            string spcs = "                                                                                                                                                                                                                              ";
            return spcs.Substring(0, len);
        }
        /// <summary>
        /// For example, a sequence tag gives "Type: 0x30 (SEQ)".
        /// </summary>
        public string TypeString() {
            return "Type: " + HexByteString(_Type) + " (" + AsnToString(_Type) + ")";
        }
        public string LengthString() {
            // Lengths above 255 use four hex digits, for example 571 gives "Length: 0x023b (571
            // dec)"; smaller ones use two, so 6 gives "Length: 0x06 (6 dec)".
            if (_Length > 255)
                return "Length: " + string.Format("0x{0:x4} ({0} dec)", _Length);

            return "Length: " + HexByteString((byte)(_Length & 0xff)) + " (" + _Length +
                    " dec)";
        }
        public static string HexByteString(byte value) {
            return string.Format("0x{0:x2}", value);
        }
        /// <summary>
        /// Reads the buffer as a big-endian unsigned integer, taking the last four bytes. For
        /// example, 00 00 01 2c gives 300.
        /// </summary>
        public static string TimeTickString(byte[] buffer) {
            UInt32 ul = 0;
            byte bitshift = 0;

            //Loop through bytes backwards
            for (int x = (buffer.Length - 1); x >= 0; x--) {
                // bitshift takes the values 0, 8, 16 and 24 for the four lowest bytes. Any earlier
                // byte that is non-zero returns "Time value too big!", while leading zero bytes
                // are accepted, so 00 ff ff ff ff gives 4294967295.
                if (bitshift <= 24) {
                    //Convert each individual byte to a ulong, shifting over to the left and OR'ing
                    //with the existing ulong
                    ul |= (uint)buffer[x] << bitshift;
                    bitshift += 8;
                } else {
                    //We'll be at risk of overflowing the UInt32 - determine whether the additional bytes
                    //are worthy of concern
                    if (buffer[x] > 0)
                        return "Time value too big!";
                }
            }

            // The value is wrapped in the library's TimeTicks type and its ToString text is
            // returned; a constructor exception is logged and replaced by a fixed message.
            TimeTicks tt = null;
            try {
                tt = new TimeTicks(ul);
            } catch (Exception ex) {
                mLogger.Error("TimeTickString: Converting buffer len " + buffer.Length + " got ex: " + ex);
                return "Unable to convert value";
            }
            return tt.ToString();
        }
        /// <summary>
        /// Maps the SNMPv1 generic-trap numbers 0 to 6 to names. A 6 means the specific-trap field
        /// carries the meaning; any other value gives "Unknown".
        /// </summary>
        public static string GenTrapString(int value) {
            switch (value) {
                case 0:
                    return "Cold Start";

                case 1:
                    return "Warm Start";

                case 2:
                    return "Link Down";

                case 3:
                    return "Link Up";

                case 4:
                    return "Auth Failure";

                case 5:
                    return "Neighbor Loss";

                case 6:
                    return "See Specific trap";

                default:
                    return "Unknown";
            }
        }

        /// <summary>
        /// Turns BER object identifier bytes into dotted text. The first byte packs the first two
        /// arcs as 40*X + Y, so 42 gives "1.2". Each later sub-identifier is base 128, with the
        /// high bit meaning that another byte follows. buffLen is the read index and i is the count
        /// of bytes left.
        /// </summary>
        public static string OidString(byte[] buffer) {
            int buffLen = 0;
            int i = buffer.Length;
            StringBuilder buf = new StringBuilder(150);

            // An empty buffer gives an empty string instead of reading index 0.
            if (i == 0) return "";

            // Decode first to bytes according to the rules
            int byte1 = buffer[0] / 40;
            int byte2 = buffer[0] % 40;
            buf.Append(byte1 + "." + byte2);
            buffLen++;
            i--;
            while (i > 0) {
                int decoded = 0;

                // A byte without the high bit is a complete sub-identifier by itself.
                if ((buffer[buffLen] & HIGH_BIT) == 0) {
                    decoded = buffer[buffLen];
                    buffLen++;
                    i--;
                } else {
                    //Assemble a string holding the encoded value
                    //so it can be stripped of it's high bit and concatenated
                    //together resulting it an even bit pattern by /* 7
                    // byte swapping and shiftin 
                    MutableByte encoded = new MutableByte();
                    bool endOfBytes = false;

                    // Collects 7-bit groups up to and including the first byte without the high
                    // bit. If the buffer ends first, the groups read so far are still decoded.
                    do {
                        //Extract low order 7 bits only and save pointer to the OID
                        //byte
                        encoded.Append((byte)(buffer[buffLen] & ~HIGH_BIT));
                        if ((buffer[buffLen] & HIGH_BIT) == 0) endOfBytes = true;
                        buffLen++;
                        i--;
                    } while (!endOfBytes && i > 0);

                    //Construct the decoded sub Id from the encoded Id Array
                    for (int j = 0; j < encoded.Length; j++) {
                        decoded <<= 7;
                        decoded |= encoded[j];
                    }
                }
                buf.Append("." + decoded);
            }
            return (buf.ToString());
        }

        /// <summary>
        /// NLog counterpart of AlarmByteStringLogit, with the same row layout and text column
        /// rules. An empty buffer is reported at Info and returns, so only the header line appears
        /// for that node.
        /// </summary>
        public static void ByteStringLogit(byte[] buffer, LogLevel lvl, int indent, BYTE_LIST_TYPE blt) {
            if (buffer == null || buffer.Length < 1) {
                mLogger.Info("ByteStringLogit: Null or empty buffer, returning");
                return;
            }
            int len = buffer.Length;

            string strSpace = SpaceString(indent);
            int i;
            StringBuilder hexLine = new StringBuilder(0x30);    // e.g 0AB 2E6 B0B 83A 561 D1B A98 B97 20C
            StringBuilder ascLine = new StringBuilder(10);

            // Make a string out of the bytes according to their type
            if (blt == BYTE_LIST_TYPE.OID) {
                ascLine.Append(OidString(buffer));
            } else if (blt == BYTE_LIST_TYPE.IPADDR) {
                for (i = 0; i < len; i++) {
                    if (i != 0) ascLine.Append(".");
                    ascLine.Append(buffer[i]);
                }
            } else if (blt == BYTE_LIST_TYPE.TIMETICKS) {
                ascLine.Append(TimeTickString(buffer));
            }

            for (i = 0; i < len; i++) {
                // Break line into lots of 10 (Cisco's OCTET STRING's are huge)
                if (((i % 10) == 0) && i > 0) {
                    mLogger.Log(lvl, strSpace + string.Format("{0,-48}    {1}", hexLine, ascLine));
                    hexLine.Length = 0;
                    ascLine.Length = 0;
                    if (blt == BYTE_LIST_TYPE.IPADDR || blt == BYTE_LIST_TYPE.OID)
                        ascLine.Clear();
                }

                hexLine.Append(string.Format("  {0:x2}", buffer[i]));
                if (!(blt == BYTE_LIST_TYPE.IPADDR || blt == BYTE_LIST_TYPE.OID ||
                      blt == BYTE_LIST_TYPE.TIMETICKS)) {
                    if (buffer[i] >= 32 && buffer[i] < 127)
                        ascLine.Append((char)buffer[i]);
                    else
                        ascLine.Append(".");
                }
            }

            if (hexLine.Length > 0)
                mLogger.Log(lvl, strSpace + string.Format("{0,-48}    {1}", hexLine, ascLine));
        }

        /// <summary>
        /// Generates TLV comments for a complete snmp trap
        /// </summary>
        public void SnmpComment() {
            // Labels the children of a root SEQUENCE by position: 0 is the version, 1 is the
            // community, and later ones are PDUs. Any other root tag is reported and left without
            // labels. A child is labelled only when its tag matches the expected one, so an
            // unexpected layout leaves labels off and does not throw.
            int x;
            SnmpTlv tlv;

            mLogger.Trace("SnmpComment: start");
            if (_Type != ASN_SEQUENCE) {
                mLogger.Info("SnmpComment: not a sequence, returning");
                return;
            }

            for (x = 0; x < _ChildList.Count; x++) {
                tlv = _ChildList[x];
                mLogger.Debug("SnmpComment:2: i=" + x + ", " + tlv.TypeString());

                // An unrecognised version byte, such as 0x02, is only logged and leaves the node
                // without a label.
                if (x == 0) { // Version
                    if (tlv._Type == ASN_INT && tlv._Packet.Length > 0) {
                        // The version integer is 0 for v1, 1 for v2c and 3 for v3.
                        switch (tlv._Packet[0]) {
                            case 0x00:
                                tlv._Comment = "Version: SnmpV1";
                                break;

                            case 0x01:
                                tlv._Comment = "Version: SnmpV2";
                                break;

                            case 0x03:
                                tlv._Comment = "Version: SnmpV3";
                                break;

                            default:
                                mLogger.Info("SnmpComment: not a known Snmp version");
                                break;
                        }
                    }
                } else if (x == 1) { // Community String
                    if (tlv._Type == ASN_OCTSTR) {
                        tlv._Comment = "Community String";
                    }
                } else if (x > 1) { // The rest
                    // Only trap PDUs are interpreted; other PDU types stay without labels.
                    if (tlv._Type == ASN_TRAPPDU || tlv._Type == ASN_V2TRAPPDU) {
                        // IF we have a Trap PDU - interpret it
                        tlv.TrapPduComment();
                    }
                }
            }
        }

        /// <summary>
        /// Sends the node to the v1 or v2 labelling by its own tag; any other tag is logged and
        /// ignored.
        /// </summary>
        public void TrapPduComment() {
            mLogger.Trace("TrapPduComment: start");

            switch (_Type) {
                case ASN_TRAPPDU:
                    V1TrapComment();
                    break;

                case ASN_V2TRAPPDU:
                    V2TrapComment();
                    break;

                default:
                    mLogger.Info("TrapPduComment: not a TrapPdu, returning");
                    return;
            }
        }

        /// <summary>
        /// Labels the fields of a v1 trap PDU by position, in the order enterprise, agent address,
        /// generic trap, specific trap, timestamp and variable binding list. Each field is labelled
        /// only when its tag matches the tag expected at that position.
        /// </summary>
        public void V1TrapComment() {
            SnmpTlv tlv;
            int x;

            for (x = 0; x < _ChildList.Count; x++) {
                tlv = _ChildList[x];
                mLogger.Trace("V1TrapComment:2: i=" + x + ", " + tlv.TypeString());

                if (x == 0) { // Enterprise
                    if (tlv._Type == ASN_OBJID) {
                        tlv._Comment = "Enterprise";
                    }
                } else if (x == 1) { // ip address of sending device
                    if (tlv._Type == ASN_IPADDR) {
                        tlv._Comment = "From Device";
                    }
                } else if (x == 2) { // Generic Trap Type
                    if (tlv._Type == ASN_INT && tlv._Packet.Length > 0) {
                        // Only the first value byte is passed to GenTrapString, which fits the
                        // single-byte values 0 to 6 that it maps.
                        tlv._Comment = "Generic Trap: " + GenTrapString(tlv._Packet[0]);
                    }
                } else if (x == 3) { // Specific Trap Type
                    if (tlv._Type == ASN_INT && tlv._Packet.Length > 0) {
                        // A specific trap field holding one zero byte is labelled as unused; any
                        // other value gets the plain label.
                        if (tlv._Packet.Length == 1 && tlv._Packet[0] == 0)
                            tlv._Comment = "Specific Trap - Unused";
                        else tlv._Comment = "Specific Trap";
                    }
                } else if (x == 4) { // Timestamp
                    if (tlv._Type == ASN_TIMETICKS) {
                        tlv._Comment = "Timestamp";
                    }
                } else if (x == 5) { // Variable bindings
                    if (tlv._Type == ASN_SEQUENCE) {
                        tlv.VarBindComment();
                    }
                }
            }
        }

        /// <summary>
        /// Labels the fields of a v2 trap PDU. The first three integers (request ID, error status
        /// and error index) are labelled unused, and any later SEQUENCE child is treated as the
        /// variable binding list.
        /// </summary>
        public void V2TrapComment() {
            int x;
            SnmpTlv tlv;

            for (x = 0; x < _ChildList.Count; x++) {
                tlv = _ChildList[x];
                mLogger.Trace("V2TrapComment:2: i=" + x + ", " + tlv.TypeString());

                // No request ID
                if (x == 0) {
                    if (tlv._Type == ASN_INT) {
                        tlv._Comment = "Request ID - Unused";
                    }

                    // No error status
                } else if (x == 1) {
                    if (tlv._Type == ASN_INT) {
                        tlv._Comment = "Error Status - Unused";
                    }

                    // No error index
                } else if (x == 2) {
                    if (tlv._Type == ASN_INT) {
                        tlv._Comment = "Error Index - Unused";
                    }

                    // else var_bindings sequence
                } else if (tlv._Type == ASN_SEQUENCE) {
                    tlv.VarBindComment();
                }
            }
        }

        // For Varbind list seq, and for each Varbind item
        private void VarBindComment() {
            SnmpTlv tlv;

            mLogger.Trace("VarBindComment: start");

            // Labels this list and each SEQUENCE child as one binding item. The OID and value
            // inside each item keep no label.
            _Comment = "VarBind List";

            // Loop through sub TLV's, which should make each VarBind item's TLV
            for (int x = 0; x < _ChildList.Count; x++) {
                tlv = _ChildList[x];

                if (tlv._Type == ASN_SEQUENCE) {
                    tlv._Comment = "VarBind Item";
                }
            }
        }

        // Just for dev/test
        public static void Tester() {
            // Parses the sample message below at top level, labels it and logs the tree at Info.
            // Constructor and logging exceptions are logged, and the method returns without
            // throwing.
            SnmpTlv tlv = null;
            mLogger.Info("SnmpTlv.Tester: start");

            // Because this sample is parsed with inSequence false, its outer declared length must
            // equal the array's byte count exactly, or the constructor throws.
            byte[] packetv2 = {
                0x30, 0x82, 0x02, 0x3b,

                // Version, community, trap
                0x02, 0x01, 0x01, 0x04, 0x06, 0x70, 0x75, 0x62, 0x6c, 0x69, 0x63, 0xa7, 0x82, 0x02, 0x2c, 0x02,
                0x01, 0x00, 0x02, 0x01, 0x00, 0x02, 0x01, 0x00,

                // Seq 1
                0x30, 0x82, 0x02, 0x1f,
                // Sub-seq A
                0x30, 0x10, 0x06, 0x08, 0x2b, 0x06, 0x01, 0x02, 0x01, 0x01, 0x03, 0x00, 0x43, 0x04, 0x01, 0x77,
                0x08, 0x4e,
                // Sub-seq B
                0x30, 0x1a, 0x06, 0x0a, 0x2b, 0x06, 0x01, 0x06, 0x03, 0x01, 0x01, 0x04, 0x01, 0x00, 0x06, 0x0c,
                0x2b, 0x06, 0x01, 0x04, 0x01, 0xb5, 0x69, 0x02, 0x46, 0x01, 0x02, 0x01,
                // Sub-seq C
                0x30, 0x3c, 0x06, 0x0d, 0x2b, 0x06, 0x01, 0x04, 0x01, 0xb5, 0x69, 0x02, 0x46, 0x01, 0x01, 0x01,
                0x00, 0x04, 0x2b, 0x32, 0x30, 0x30, 0x30, 0x30, 0x34, 0x39, 0x30, 0x35, 0x30, 0x20, 0x33, 0x31,
                0x2f, 0x31, 0x31, 0x3a, 0x33, 0x38, 0x2c, 0x43, 0x4c, 0x52, 0x7c, 0x41, 0x4c, 0x4c, 0x20, 0x41,
                0x4c, 0x41, 0x52, 0x4d, 0x53, 0x20, 0x52, 0x45, 0x53, 0x4f, 0x4c, 0x56, 0x45, 0x44,
                // Sub-seq D
                0x30, 0x1a, 0x06, 0x0d, 0x2b, 0x06, 0x01, 0x04, 0x01, 0xb5, 0x69, 0x02, 0x46, 0x01, 0x01, 0x03,
                0x00, 0x04, 0x09, 0x32, 0x37, 0x38, 0x37, 0x30, 0x36, 0x34, 0x34, 0x38,
                // Sub-seq E
                0x30, 0x18, 0x06, 0x0a, 0x2b, 0x06, 0x01, 0x06, 0x03, 0x01, 0x01, 0x04, 0x03, 0x00, 0x06, 0x0a,
                0x2b, 0x06, 0x01, 0x04, 0x01, 0xb5, 0x69, 0x02, 0x46, 0x01,
                // Sub-seq F
                0x30, 0x19, 0x06, 0x08, 0x2b, 0x06, 0x01, 0x02, 0x01, 0x01, 0x06, 0x00, 0x04, 0x0d, 0x53, 0x52,
                0x41, 0x20, 0x4d, 0x4c, 0x4d, 0x20, 0x41, 0x4c, 0x41, 0x52, 0x4d,
                // Sub-seq G
                0x30, 0x15, 0x06, 0x0d, 0x2b, 0x06, 0x01, 0x04, 0x01, 0xb5, 0x69, 0x02, 0x46, 0x02, 0x01, 0x01,
                0x00, 0x40, 0x04, 0x0a, 0x64, 0x11, 0x0d,
                // Sub-seq H
                0x30, 0x3c, 0x06, 0x0d, 0x2b, 0x06, 0x01, 0x04, 0x01, 0x8f, 0xb6, 0x60, 0x02, 0x46, 0x01, 0x01,
                0x01, 0x04, 0x2b, 0x54, 0x68, 0x65, 0x20, 0x57, 0x65, 0x73, 0x74, 0x76, 0x61, 0x6c, 0x65, 0x20,
                0x40, 0x20, 0x42, 0x6f, 0x75, 0x6c, 0x64, 0x65, 0x72, 0x2c, 0x20, 0x43, 0x4f, 0x20, 0x2d, 0x20,
                0x43, 0x4d, 0x32, 0x20, 0x2d, 0x20, 0x4d, 0x41, 0x53, 0x20, 0x53, 0x75, 0x70, 0x31,
                // Sub-seq I
                0x30, 0x1b, 0x06, 0x0d, 0x2b, 0x06, 0x01, 0x04, 0x01, 0x8f, 0xb6, 0x60, 0x02, 0x46, 0x01, 0x01,
                0x02, 0x04, 0x0a, 0x32, 0x30, 0x30, 0x30, 0x30, 0x34, 0x39, 0x30, 0x35, 0x30,
                // Sub-seq J
                0x30, 0x17, 0x06, 0x0d, 0x2b, 0x06, 0x01, 0x04, 0x01, 0x8f, 0xb6, 0x60, 0x02, 0x46, 0x01, 0x01,
                0x04, 0x04, 0x06, 0x31, 0x33, 0x37, 0x31, 0x35, 0x37,
                // Sub-seq K
                0x30, 0x16, 0x06, 0x0d, 0x2b, 0x06, 0x01, 0x04, 0x01, 0x8f, 0xb6, 0x60, 0x02, 0x46, 0x01, 0x01,
                0x05, 0x04, 0x05, 0x41, 0x55, 0x44, 0x49, 0x58,
                // Sub-seq L
                0x30, 0x59, 0x06, 0x0d, 0x2b, 0x06, 0x01, 0x04, 0x01, 0x8f, 0xb6, 0x60, 0x02, 0x46, 0x01, 0x01,
                0x06, 0x04, 0x48, 0x53, 0x65, 0x65, 0x20, 0x44, 0x6f, 0x63, 0x75, 0x6d, 0x65, 0x6e, 0x74, 0x73,
                0x20, 0x69, 0x63, 0x6f, 0x6e, 0x20, 0x66, 0x6f, 0x72, 0x20, 0x63, 0x6f, 0x6e, 0x74, 0x61, 0x63,
                0x74, 0x20, 0x69, 0x6e, 0x66, 0x6f, 0x72, 0x6d, 0x61, 0x74, 0x69, 0x6f, 0x6e, 0x2e, 0x0d, 0x0a,
                0x0d, 0x0a, 0x55, 0x73, 0x65, 0x20, 0x53, 0x41, 0x4c, 0x20, 0x66, 0x6f, 0x72, 0x20, 0x63, 0x6f,
                0x6e, 0x6e, 0x65, 0x63, 0x74, 0x69, 0x76, 0x69, 0x74, 0x79, 0x2e,
                // Sub-seq M
                0x30, 0x62, 0x06, 0x0d, 0x2b, 0x06, 0x01, 0x04, 0x01, 0x8f, 0xb6, 0x60, 0x02, 0x46, 0x01, 0x01,
                0x07, 0x04, 0x51, 0x41, 0x6c, 0x6c, 0x20, 0x41, 0x6c, 0x61, 0x72, 0x6d, 0x73, 0x20, 0x52, 0x65,
                0x73, 0x6f, 0x6c, 0x76, 0x65, 0x64, 0x20, 0x69, 0x73, 0x20, 0x73, 0x65, 0x6e, 0x74, 0x20, 0x77,
                0x68, 0x65, 0x6e, 0x20, 0x6e, 0x6f, 0x20, 0x6d, 0x6f, 0x72, 0x65, 0x20, 0x61, 0x63, 0x74, 0x69,
                0x76, 0x65, 0x20, 0x61, 0x6c, 0x61, 0x72, 0x6d, 0x73, 0x20, 0x61, 0x72, 0x65, 0x20, 0x70, 0x72,
                0x65, 0x73, 0x65, 0x6e, 0x74, 0x20, 0x6f, 0x6e, 0x20, 0x74, 0x68, 0x65, 0x20, 0x73, 0x79, 0x73,
                0x74, 0x65, 0x6d, 0x2e
            };

            try {
                tlv = new SnmpTlv(packetv2, false);
            } catch (System.Exception ex) {
                mLogger.Info("SnmpTlv.Tester: constructor returned ex=" + ex);
                return;
            }

            try {
                tlv.SnmpComment();
                mLogger.Info("");
                tlv.Logit(LogLevel.Info, 0);
            } catch (System.Exception ex) {
                mLogger.Error("SnmpTlv.Tester: Logit returned ex=" + ex);
                return;
            }

            mLogger.Info("SnmpTlv.Tester: returning");
        }


        /// <summary>
        /// Chooses how the byte-dump helpers fill the text column: decoded dotted OID, dotted
        /// decimal address, time ticks, or one printable character per byte for OCTSTR.
        /// </summary>
        public enum BYTE_LIST_TYPE {
            OCTSTR,
            IPADDR,
            OID,
            TIMETICKS

        };

        /// <summary>
        /// Names a tag for TypeString. Tags not in the constant lists give "Unknown" followed by
        /// the decimal value, for example "Unknown 9".
        /// </summary>
        public string AsnToString(byte value) {
            switch (value) {
                case ASN_INT:
                    return "INTEGER";

                case ASN_OCTSTR:
                    return "OCTSTR";

                case ASN_NULL:
                    return "NULL";

                case ASN_OBJID:
                    return "OID";

                case ASN_SEQUENCE:
                    return "SEQ";

                case ASN_IPADDR:
                    return "IPADDR";

                case ASN_COUNTER:
                    return "COUNTER";

                case ASN_GAUGE:
                    return "GAUGE";

                case ASN_TIMETICKS:
                    return "TIMETICKS";

                case ASN_OPAQUE:
                    return "OPAQUE";

                case ASN_NSAP_ADDRESS:
                    return "NSAP ADDRESS";

                case ASN_COUNTER64:
                    return "COUNTER64";

                case ASN_UINTEGER32:
                    return "UINTEGER32";

                case ASN_GETREQPDU:
                    return "GETREQ PDU";

                case ASN_GETRESPPDU:
                    return "GETRESP PDU";

                case ASN_TRAPPDU:
                    return "TRAP PDU";

                case ASN_V2GETBULKPDU:
                    return "V2 GetBulk Request PDU";

                case ASN_V2INFORMPDU:
                    return "V2 Inform Request PDU";

                case ASN_V2TRAPPDU:
                    return "V2 TRAP PDU";

                default:
                    return "Unknown " + value;
            }
        }
	}
}
