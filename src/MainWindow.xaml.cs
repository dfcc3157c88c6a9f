/*
 * Listens for SNMP traps on a UDP port, decodes each received packet into an SnmpTlv, writes it to
 * the alarm log and reports a one-line status in ResultBox. The constructor registers
 * ReceiveCallbackSnmp and ErrorStop with a SocketSupport helper. Each completed receive then runs
 * ReceiveCallbackSnmp, ReadMessageSummary and ReadMessage, which finishes the UDP read, trims the
 * buffer and parses it. The Start and End buttons open and stop the socket. IsShuttingDown, set by
 * ErrorStop and cleared by Start, decides whether a failed read is reported as fatal. The Test
 * button sends a random alarm to localhost on the same port, so one running window can receive its
 * own test alarm.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using SNMPSharp;
using System.Net.Sockets;


using NLog;

using System.Threading;
using System.Windows.Threading;



namespace AlarmReader
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Outcome of ReadMessage: RP_FAIL is a skipped or expected failure, and RP_FATAL is a read
        /// failure while the monitor was not shutting down.
        /// </summary>
        public enum RpResult
        {
            RP_SUCCESS,
            RP_FAIL,
            RP_FATAL
        }

        /// <summary>
        /// Created lazily on the first RandomInt call and shared by every window.
        /// </summary>
        private static Random m_RandomNumberGenerator = null;

        public const int ReceivePort = 162;             // snmp trap port for receiving messages

   
        /// <summary>
        /// Text describing the last receive attempt, overwritten at each stage of ReadMessage.
        /// </summary>
        protected string _receiveResult;

        /// <summary>
        /// Holds only the most recently parsed packet, and is replaced on each successful parse.
        /// </summary>
        private SnmpTlv _snmpPacketTlv;              // current snmp pdu packet TLV class

        private SocketSupport mSocketSupport;           // helper to implement socket "receipt"

        private static NLog.Logger mLogger = NLog.LogManager.GetCurrentClassLogger();


        public MainWindow()
        {
            InitializeComponent();

            mSocketSupport = new SocketSupport();
            mSocketSupport.ReceivePort = ReceivePort;


            // Registers the handlers before any Start click, so the first completed receive or
            // error already reaches this window.
            mSocketSupport.SetCallbackH(ReceiveCallbackSnmp, ErrorStop);
        }

        public void DisplayResultMessage(string aMessage)
        {
            // Invoke marshals the append onto ResultBox's UI thread, so receive callbacks on other
            // threads can call this. The caller blocks until the text is added.
            ResultBox.Dispatcher.Invoke(() =>
            {
                mLogger.Info("DisplayResultMessage:1: writing '" + aMessage + "'");
                ResultBox.Text += aMessage + "\r\n";
            });
        }



        private void ErrorStop()
        {
            // should call with sync & cancel on error
            try
            {
                mLogger.Error("");
                mLogger.Error("MainWindow.ErrorStop: start");

                // Set before closing the socket, so a read failure seen afterwards is treated as
                // shutdown (RP_FAIL) and not as fatal.
                mSocketSupport.IsShuttingDown = true;
                
                // close input socket
                try
                {
                    if (mSocketSupport.ReceiveSocket != null)
                    {
                        mSocketSupport.ReceiveSocket.Close();
                        mSocketSupport.ReceiveSocket = null;
                    }
                }
                catch
                { // ignore any errors closing socket
                }
                mSocketSupport.IsRunning = false;
            }
            catch (Exception ex)
            {
                mLogger.Error("ErrorStop: got ex: " + ex);
            }
        }


        private void ReceiveCallbackSnmp(IAsyncResult result)
        {
            try
            {
                // called when data received - probably in another thread, locks are appropriate
                mLogger.Trace("ReceiveCallbackSnmp: start");

                // Reset first, so a stale value from the previous packet never survives a failed
                // read.
                _receiveResult = "Receive result not initialized!";

                // pacifier log for incoming alarms
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("");
                sb.AppendLine("====================== Incoming alarm ======================");
                sb.AppendLine("");
                // The banner goes to the alarm log before parsing, so each alarm's entries,
                // including a hex dump of a packet that failed to parse, start under their own
                // header.
                SnmpTlv.WriteAlarmLog(sb.ToString());

                // read and parse the message
                if (!ReadMessageSummary(result))
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                // Catches everything, so no exception escapes the receive callback.
                mLogger.Error("ReceiveCallbackSnmp: Got ex:" + ex);
            }
        }



        public static int RandomInt(int minimum, int maximum)
        {
            if (m_RandomNumberGenerator == null)
            {

                m_RandomNumberGenerator = new Random();
            }
            // Random.Next excludes its upper bound, so adding 1 makes maximum reachable. For
            // example, RandomInt(1, 5) returns a value from 1 to 5.
            return m_RandomNumberGenerator.Next(minimum, maximum + 1);

        }


        // utility functions for parms/validity

        private bool ReadMessageSummary(IAsyncResult result)
        {
            // Turns the three-way result into a status line in the window, and returns false for
            // both failure kinds.
            RpResult rpResult = ReadMessage(result);
            if (rpResult == RpResult.RP_FAIL)
            {
                DisplayResultMessage("ReadMessage non-fatal error.");
                return false;
            }
            else if (rpResult == RpResult.RP_FATAL)
            {
                DisplayResultMessage("ReadMessage fatal error - see log.");
                mLogger.Error("ReceiveCallback: ReadMessage fatal error");
                return false;
            }
            else
            {
                DisplayResultMessage("Received alarm - details in log.");

            }
            return true;
        }

        private RpResult ReadMessage(IAsyncResult result)
        {
            mLogger.Trace("ReadMessage: start");


            // get pertinent information from completed async operation
            if (mSocketSupport.CompleteUdpRead(result) < 0)
            {
                _receiveResult = "Failed to complete UDP read!";
                mLogger.Error("ReadMessage: " + _receiveResult);

                // A read that fails while shutting down is expected after the socket is closed, so
                // it is downgraded to non-fatal.
                if (mSocketSupport.IsShuttingDown)
                    return RpResult.RP_FAIL;
                else
                    return RpResult.RP_FATAL;
            }


            // check for empty packets - just possible
            if (mSocketSupport.InBufferLength < 1)
            {
                _receiveResult = "Discarded empty packet";
                mLogger.Info("ReadParseMessage: " + _receiveResult);
                return RpResult.RP_FAIL;
            }

            mLogger.Debug("ReadMessage: completed udp read of at least 1 byte");

            // copy the effective received contents to a new array, getting rid of the extra space at end
            mSocketSupport.InBuffer = SnmpTlv.CopySection(mSocketSupport.InBuffer, 0, mSocketSupport.InBufferLength);

            if (mSocketSupport.InBuffer.Length != mSocketSupport.InBufferLength)
            {
                mLogger.Info("ReadMessage: _inbuffer array length(" + mSocketSupport.InBuffer.Length + "!= _inbufferLength(" + mSocketSupport.InBufferLength + ")");
            }



            // decode the snmp tlv packet and create my tlv mirroring the supplied snmp structure
            try
            {
                // Passing false is part of the SnmpTlv construction, and the decoded tree is then
                // commented and logged at depth 0.
                _snmpPacketTlv = new SnmpTlv(mSocketSupport.InBuffer, false);

                _snmpPacketTlv.SnmpComment();
                _snmpPacketTlv.AlarmLogit(0);
            }
            catch (Exception e)
            {
                // A packet that cannot be parsed is logged as hex and as raw alarm bytes, but
                // ReadMessage still returns RP_SUCCESS.
                mLogger.Error("SnmpManager.ReadMessage: Couldn't do SnmpTlv on packet, ex=" + e);

                // log incoming packet in hex
                LogBytes(LogLevel.Info, mSocketSupport.InBuffer, mSocketSupport.InBuffer.Length);

                // log the alarm itself
                SnmpTlv.AlarmLogBytes(mSocketSupport.InBuffer, mSocketSupport.InBufferLength, 0);
 
            }

            _receiveResult = "Message read successfully";
            return RpResult.RP_SUCCESS;
        }

        /// <summary>
        /// Same hex dump as the overload below, with no indent.
        /// </summary>
        public static void LogBytes(LogLevel lvl, byte[] buffer, int len)
        {
            LogBytes(lvl, buffer, len, 0);
        }

        public static void LogBytes(LogLevel lvl, byte[] buffer, int len, int indent)
        {
            string indentStr = "";
            if (indent > 0)
                indentStr = "                                                                                                                                    ".Substring(0, indent);

            if (buffer == null || len < 0)
            {
                mLogger.Error(indentStr + "LogBytes: invalid buffer or len argument");
                return;
            }
            // With len 0, only this length line is logged.
            mLogger.Log(lvl, indentStr + "LogBytes: buffer length=" + len);


            StringBuilder sb = new StringBuilder(48);
            StringBuilder sbchar = new StringBuilder(10);
            for (int i = 0; i < len; i++)
            {
                // Flushes a row every 10 bytes. Each byte adds 4 characters ("  xx"), so a full
                // row is 40 characters, padded to 48 before the ASCII column. For example, len 23
                // gives rows of 10, 10 and 3 bytes.
                if ((i % 10) == 0 && i > 0)
                {
                    mLogger.Log(lvl, indentStr + String.Format("    {0,-48}    {1}", sb, sbchar));
                    sb.Length = 0;
                    sbchar.Length = 0;
                }
                sb.Append(String.Format("  {0}", buffer[i].ToString("x2")));

                // Only printable ASCII from space to tilde is shown as itself. Every other byte
                // appears as '.'.
                if (buffer[i] >= 0x20 && buffer[i] < 0x7f)
                    sbchar.Append((char)buffer[i]);
                else
                    sbchar.Append(".");
            }
            //  log the rest out if we had any left over
            if (sb.Length > 0)
                mLogger.Log(lvl, indentStr + String.Format("    {0,-48}    {1}", sb, sbchar));
        }



        private void StartButton_Click(object sender, RoutedEventArgs e)
        {
            mLogger.Info("StartButton_Click:1: start monitor");
            DisplayResultMessage("Starting monitor of port " + MainWindow.ReceivePort + ".");
            // Cleared before restarting, so read failures on the new socket are reported as fatal
            // again.
            mSocketSupport.IsShuttingDown = false;
            mSocketSupport.RestartSocket();

        }



        private void EndButton_Click(object sender, RoutedEventArgs e)
        {
            mLogger.Info("EndButton_Click:1: stop monitor");

            DisplayResultMessage("Stopping monitor of port " + MainWindow.ReceivePort + ".");

            mSocketSupport.Stop();

        }

        private void TestButton_Click(object sender, RoutedEventArgs e)
        {
            int res;
            const int numAlarms = 1;
            mLogger.Info("TestButton_Click:1: numAlarms=" + numAlarms);

            int successes = 0;
            int fails = 0;
            // Lets pending UI work at Background priority run before the sends start.
            DoEvents();

            for (int i = 0; i < numAlarms; i++)
            {
                // The alarm type is chosen uniformly from 1 to HIGHEST_SNMP_ALARM_TYPE inclusive.
                int type = RandomInt(1, TestAlarm.HIGHEST_SNMP_ALARM_TYPE);
                res = TestAlarm.Send1SnmpAlarm(type, "localhost", MainWindow.ReceivePort);

                // Any non-negative return counts as a sent alarm, and only a negative value counts
                // as a failure.
                if (res >= 0)
                {
                    
                    successes++;
                }
                else
                {
                 
                    fails++;
                }

            }

            DisplayResultMessage("Sent " + successes + " snmp alarms successfully, " + fails + " failed.");

        }

        static void DoEvents()
        {
            // Invoking an empty delegate at Background priority blocks until the dispatcher has
            // processed queued work of higher priority, such as rendering.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Background, new ThreadStart(delegate { }));
        }


    }


}
