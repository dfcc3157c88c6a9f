/*
 * Runs the alarm receiver end to end over loopback UDP and checks the decoder directly. Monitor
 * listens on a free port with SocketSupport. For each datagram it decodes the bytes with SnmpTlv
 * into the dated alarm log, or dumps them as hex, then signals Arrived. Tests send traps through
 * TestAlarm or raw bytes, wait on Arrived, stop the socket, and read only the log text written
 * after the offset taken when the Monitor was built. The SnmpTlv tests build small BER packets by
 * hand to check lengths, rejected input and value formatting.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using NLog;
using NLog.Targets;
using SNMPSharp;
using Xunit;

// The alarm log, NLog's configuration and the ports are shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlarmReader.Tests
{
    /// <summary>
    /// Joins SocketSupport and SnmpTlv as MainWindow does: the receive handler completes the
    /// read, decodes the datagram and writes it to the alarm log, or its hex dump when it is not
    /// SNMP (MainWindow.ReadMessage).
    /// </summary>
    internal class Monitor
    {
        public readonly SocketSupport Support = new SocketSupport();
        /// <summary>
        /// Auto-reset, so each WaitOne consumes one signal and a test that sends two datagrams must
        /// wait once per datagram.
        /// </summary>
        public readonly AutoResetEvent Arrived = new AutoResetEvent(false);
        public readonly int Port = FreePort();
        /// <summary>
        /// The log length before the test, so AlarmLogSince returns only this test's output even
        /// when the day's log already holds earlier runs.
        /// </summary>
        public readonly long LogOffset;
        public int ReadLength;
        /// <summary>
        /// Set when decoding throws and never cleared, so it stays set across later datagrams of
        /// the same Monitor.
        /// </summary>
        public Exception DecodeError;

        public Monitor()
        {
            // Created first because the alarm log path is relative to the working directory.
            Directory.CreateDirectory("logs");
            LogOffset = AlarmLogLength();
            Support.ReceivePort = Port;
            Support.SetCallbackH(ReceiveCallbackSnmp, () => { });
        }

        private void ReceiveCallbackSnmp(IAsyncResult result)
        {
            ReadLength = Support.CompleteUdpRead(result);
            // Only a positive count is decoded; Arrived is still set below for a zero-length read,
            // which lets a test wait on an empty datagram.
            if (ReadLength > 0)
            {
                // Trims the buffer to the bytes read, since SnmpTlv rejects a root shorter than
                // its array (the last BadPackets case) and would fail on spare buffer space.
                Support.InBuffer = SnmpTlv.CopySection(Support.InBuffer, 0, Support.InBufferLength);
                try
                {
                    SnmpTlv tlv = new SnmpTlv(Support.InBuffer, false);
                    tlv.SnmpComment();
                    tlv.AlarmLogit(0);
                }
                catch (Exception e)
                {
                    DecodeError = e;
                    // Dumps the trimmed buffer, so the logged length equals the datagram size, 5
                    // for the raw test packet.
                    SnmpTlv.AlarmLogBytes(Support.InBuffer, Support.InBufferLength, 0);
                }
            }
            Arrived.Set();
        }

        public static int FreePort()
        {
            // Port 0 lets the OS choose an unused port; disposing the probe releases it for
            // SocketSupport to bind.
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
        }

        public static void SendRaw(byte[] datagram, int port)
        {
            using (UdpClient client = new UdpClient())
            {
                client.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, port));
            }
        }

        /// <summary>
        /// The alarm log as SnmpTlv.WriteAlarmLog names it, and what was written to it since offset.
        /// </summary>
        public static string AlarmLogPath
        {
            get { return "logs\\alarm" + DateTime.Now.ToString("yyyy-MM-dd") + ".log"; }
        }

        public static long AlarmLogLength()
        {
            // A missing log counts as empty, so the day's first write is read from offset 0.
            return File.Exists(AlarmLogPath) ? new FileInfo(AlarmLogPath).Length : 0;
        }

        public static string AlarmLogSince(long offset)
        {
            using (FileStream file = File.OpenRead(AlarmLogPath))
            {
                file.Seek(offset, SeekOrigin.Begin);
                return new StreamReader(file).ReadToEnd();
            }
        }
    }

    public class JobTests
    {
        [Fact]
        public void StartDecodesTestAlarmsIntoTheAlarmLog()
        {
            Monitor monitor = new Monitor();
            Assert.True(monitor.Support.RestartSocket());

            foreach (int type in new[] { 1, 6 })
            {
                // A negative result from Send1SnmpAlarm is treated as a failed send.
                Assert.True(TestAlarm.Send1SnmpAlarm(type, "localhost", monitor.Port) >= 0);
                // One wait per trap, because Arrived resets after each signal; the 5 s limit
                // bounds a lost datagram.
                Assert.True(monitor.Arrived.WaitOne(5000), "alarm type " + type + " did not arrive");
            }
            monitor.Support.Stop();

            string log = Monitor.AlarmLogSince(monitor.LogOffset);
            // Both traps must decode, or they would have gone to the hex dump.
            Assert.Null(monitor.DecodeError);
            foreach (string label in new[] { "// Version: SnmpV1", "// Community String", "// Enterprise",
                                             "// From Device", "// Generic Trap: Link Up",
                                             "// Specific Trap - Unused", "// Timestamp",
                                             "// VarBind List", "// VarBind Item" })
            {
                Assert.Contains(label, log);
            }
            Assert.Contains("1.3.6.1.4.1.1111", log);
            Assert.Contains("127.0.0.1", log);
            Assert.Contains("1.3.6.1.4.1.6889.2.8.1.4.6.1.99", log);
            Assert.Contains("8999000001", log);
            Assert.Contains("8999000006", log);

            // The timestamp counts hundredths of a second since 2010-01-01, wrapping at 2^32.
            Match timestamp = Regex.Match(log, @"// Timestamp\r?\n *?((?:  [0-9a-f]{2})+)");
            // Folds the dumped hex bytes big-endian into a uint: "  01  02" gives 0x0102, 258; a
            // leading 00 sign byte adds nothing.
            uint ticks = timestamp.Groups[1].Value.Split(' ', StringSplitOptions.RemoveEmptyEntries)
                                  .Aggregate(0u, (value, hex) => value << 8 | Convert.ToUInt32(hex, 16));
            // Truncating through long to uint keeps the low 32 bits, matching the wrap.
            uint expected = (uint)(long)((DateTime.Now - new DateTime(2010, 1, 1)).TotalMilliseconds / 10);
            // The difference is unsigned, so the trap may be at most 1000 hundredths (10 s) older
            // than now; ticks ahead of expected wrap to a huge value and fail.
            Assert.InRange(expected - ticks, 0u, 1000u);
        }

        [Fact]
        public void EndStopsListeningAndStartListensAgain()
        {
            Monitor monitor = new Monitor();
            Assert.True(monitor.Support.RestartSocket());

            // Stopped before sending, so 500 ms without a signal counts as not received.
            monitor.Support.Stop();
            Assert.True(TestAlarm.Send1SnmpAlarm(2, "localhost", monitor.Port) >= 0);
            Assert.False(monitor.Arrived.WaitOne(500));

            // The flag is reset by hand before restarting; the test then expects the same port to
            // receive again.
            monitor.Support.IsShuttingDown = false;
            Assert.True(monitor.Support.RestartSocket());
            Assert.True(TestAlarm.Send1SnmpAlarm(2, "localhost", monitor.Port) >= 0);
            Assert.True(monitor.Arrived.WaitOne(5000));
            monitor.Support.Stop();
        }

        [Fact]
        public void TesterLogsTheDecodedV2Sample()
        {
            MemoryTarget memory = new MemoryTarget { Layout = "${message}" };
            // Replaces the global NLog configuration, sending every logger to one in-memory target
            // that keeps only message text.
            LogManager.Setup().LoadConfiguration(builder => builder.ForLogger().WriteTo(memory));

            SnmpTlv.Tester();

            string log = string.Join("\n", memory.Logs);
            Assert.Contains("// Version: SnmpV2", log);
            Assert.Contains("(V2 TRAP PDU)", log);
            Assert.Contains("// Request ID - Unused", log);
            Assert.Contains("// VarBind List", log);
            Assert.Contains("1.3.6.1.4.1.6889.2.70.1.1.1.0", log);
            Assert.Contains("SnmpTlv.Tester: returning", log);
        }
    }

    public class SnmpTlvTests
    {
        [Theory]
        [InlineData(new byte[] { 0x81, 0xc8 }, 200, "Length: 0xc8 (200 dec)")]
        [InlineData(new byte[] { 0x82, 0x01, 0x2c }, 300, "Length: 0x012c (300 dec)")]
        [InlineData(new byte[] { 0x83, 0x01, 0x00, 0x00 }, 65536, "Length: 0x10000 (65536 dec)")]
        public void LongFormLengthsAreRead(byte[] lengthBytes, int length, string lengthText)
        {
            // An OCTET STRING with a long-form length followed by exactly that many zero bytes, so
            // only the header is under test.
            byte[] packet = new byte[] { 0x04 }.Concat(lengthBytes).Concat(new byte[length]).ToArray();

            SnmpTlv tlv = new SnmpTlv(packet, false);

            // The header is the tag plus its length bytes: 0x82 0x01 0x2c gives 1 + 3 = 4 and a
            // length of 0x012c, 300.
            Assert.Equal(1 + lengthBytes.Length, tlv.GetHeaderLength());
            // The hex is not padded to the length bytes: three bytes 01 00 00 print as 0x10000.
            Assert.Equal(lengthText, tlv.LengthString());
        }

        /// <summary>
        /// The first two are no packet and a tag with no length byte; in the last, tag, length and
        /// 3 content bytes leave one of the 6 bytes over.
        /// </summary>
        public static TheoryData<byte[]> BadPackets = new TheoryData<byte[]>
        {
            null,
            new byte[] { 0x04 },
            new byte[] { 0x04, 0x80, 0x00, 0x00, 0x03 },                   // indefinite length
            new byte[] { 0x04, 0x84, 0x00, 0x00, 0x00, 0x00 },             // four length bytes
            new byte[] { 0x04, 0x82, 0x01 },                               // header cut short
            new byte[] { 0x30, 0x03, 0x02, 0x05, 0x00 },                   // child runs past the end
            new byte[] { 0x30, 0x03, 0x02, 0x01, 0x00, 0x00 },             // root short of the packet
        };

        [Theory]
        [MemberData(nameof(BadPackets))]
        public void MalformedPacketsThrow(byte[] packet)
        {
            // xUnit's Assert.Throws matches the exact type, so SnmpTlv must throw System.Exception
            // itself; a subclass such as ArgumentNullException would fail.
            Assert.Throws<Exception>(() => new SnmpTlv(packet, false));
        }

        [Fact]
        public void ValueDecoders()
        {
            // 0x2b is 40*1+3, giving 1.3; 0xb5 0x69 is 53*128+105 = 6889, and 0x82 0xa2 0x11 is
            // 2*16384+34*128+17 = 37137.
            Assert.Equal("1.3.6.1.4.1.6889.37137",
                         SnmpTlv.OidString(new byte[] { 0x2b, 0x06, 0x01, 0x04, 0x01, 0xb5, 0x69, 0x82, 0xa2, 0x11 }));
            // The leading 00 is the sign byte BER adds when the top bit is set, so five bytes
            // still fit 32 bits; the expected text comes from the stub's TimeTicks.
            Assert.Equal(new TimeTicks(0x80000000).ToString(),
                         SnmpTlv.TimeTickString(new byte[] { 0x00, 0x80, 0x00, 0x00, 0x00 }));
            // A nonzero first byte of five needs more than 32 bits.
            Assert.Equal("Time value too big!", SnmpTlv.TimeTickString(new byte[] { 0x01, 0x00, 0x00, 0x00, 0x00 }));
            // Start 2 plus length 3 passes the end of a 4-byte array, which gives null rather than
            // a short copy.
            Assert.Null(SnmpTlv.CopySection(new byte[4], 2, 3));
        }

        [Theory]
        [InlineData(0, "Version: SnmpV1")]
        [InlineData(1, "Version: SnmpV2")]
        [InlineData(3, "Version: SnmpV3")]
        public void VersionIsLabelled(byte version, string label)
        {
            Directory.CreateDirectory("logs");
            long offset = Monitor.AlarmLogLength();
            // A 5-byte SEQUENCE holding INTEGER version (02 01 v) and an empty OCTET STRING (04
            // 00).
            SnmpTlv tlv = new SnmpTlv(new byte[] { 0x30, 0x05, 0x02, 0x01, version, 0x04, 0x00 }, false);

            tlv.SnmpComment();
            tlv.AlarmLogit(0);

            Assert.Contains("// " + label, Monitor.AlarmLogSince(offset));
        }
    }

    public class ReceiveTests
    {
        [Fact]
        public void NonSnmpDatagramIsDumpedAndEmptyOneReadsZero()
        {
            Monitor monitor = new Monitor();
            Assert.True(monitor.Support.RestartSocket());

            // These five bytes do not parse as a BER packet, so the handler dumps them as hex
            // pairs separated by two spaces.
            Monitor.SendRaw(new byte[] { 0x68, 0x65, 0x6c, 0x6c, 0x6f }, monitor.Port);
            Assert.True(monitor.Arrived.WaitOne(5000));
            Assert.NotNull(monitor.DecodeError);
            string log = Monitor.AlarmLogSince(monitor.LogOffset);
            Assert.Contains("AlarmLogBytes: buffer length=5", log);
            Assert.Contains("68  65  6c  6c  6f", log);

            // An empty datagram reads 0, is neither decoded nor logged, and still signals Arrived.
            Monitor.SendRaw(new byte[0], monitor.Port);
            Assert.True(monitor.Arrived.WaitOne(5000));
            Assert.Equal(0, monitor.ReadLength);
            monitor.Support.Stop();
        }

        [Fact]
        public void RestartSocketFailsOnABoundPortAndGivesUpAfterRestartMax()
        {
            int port = Monitor.FreePort();
            SocketSupport support = new SocketSupport();
            support.ReceivePort = port;

            // Holding the port on all addresses makes each of the RESTART_MAX attempts fail to
            // bind.
            using (UdpClient holder = new UdpClient(new IPEndPoint(IPAddress.Any, port)))
            {
                for (int i = 0; i < SocketSupport.RESTART_MAX; i++)
                {
                    Assert.False(support.RestartSocket());
                }
            }
            // The port is free again, yet the attempt after RESTART_MAX failures still fails and
            // leaves no socket.
            Assert.False(support.RestartSocket());
            Assert.Null(support.ReceiveSocket);
        }

        [Fact]
        public void CompleteUdpReadWithoutSocketIsMinusOne()
        {
            // -1 with no socket, distinct from the 0 of an empty datagram; the handler decodes
            // neither.
            Assert.Equal(-1, new SocketSupport().CompleteUdpRead(null));
        }

        [Fact]
        public void UnknownAlarmTypeSendsTheDefaultVarBinds()
        {
            Monitor monitor = new Monitor();
            Assert.True(monitor.Support.RestartSocket());

            // Per the test name, type 11 takes the default varbinds: OID 1.3.6.1.9.1.1.0 with
            // TimeTicks 2324.
            Assert.True(TestAlarm.Send1SnmpAlarm(11, "localhost", monitor.Port) >= 0);
            Assert.True(monitor.Arrived.WaitOne(5000));
            monitor.Support.Stop();

            string log = Monitor.AlarmLogSince(monitor.LogOffset);
            Assert.Contains("1.3.6.1.9.1.1.0", log);
            Assert.Contains("(TIMETICKS)", log);
            // The expected text is the stub's format, "0d 0h 0m 23.24s", so SnmpTlv must print
            // TimeTicks the same way.
            Assert.Contains(new TimeTicks(2324).ToString(), log);
        }
    }
}
