/*
 * Sends test alarms as SNMP traps, either one at a time through Send1SnmpAlarm or as a repeating
 * series run on a BackgroundWorker. SendSeries stores the interval, server name and port in static
 * fields and starts the worker. The worker loop picks an alarm type, sends it through
 * Send1SnmpAlarm, then sleeps for a random time shortened by how long the send took.
 * Send1SnmpAlarm builds the peer address, gets the variable bindings for the type from
 * CreateVbColl and passes them to SendV1Trap, which stamps and sends the trap. StopSeries requests
 * cancellation and clears the worker field so that another series can start.
 */
using System;
using System.Threading;



// This code includes the sending of SNMP traps using the SNMPSharp library.


using SNMPSharp;
using System.ComponentModel;



namespace AlarmReader
{
    /// <summary>
    /// Sends dummy SNMP alarms to a given SNMP Server. The alarms are generated
    /// randomly from a list of known alarm formats.
    /// </summary>
    public static class TestAlarm
    {
        // for date conversions to SRA format
        public const string MS_DATE_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";

        // base SNMP OID
        public const string RETURN_OID = "1.3.6.1.4.1.1111";

        /// <summary>
        /// Upper argument passed to MainWindow.RandomInt when the series loop picks an alarm type;
        /// the lower argument is 1.
        /// </summary>
        public const int HIGHEST_SNMP_ALARM_TYPE = 7;
        
        /// <summary>
        /// Written by SendSeries and read by the worker thread on every pass of its loop. It is
        /// treated as milliseconds because it is combined with send durations in ms and passed to
        /// Thread.Sleep.
        /// </summary>
        private static int averageInterval;
        private static string serverName;
        private static int serverPort;

        /// <summary>
        /// Non-null means a series has been started and not yet stopped. It is set only in
        /// SendSeries and cleared only in StopSeries, so a series that ends by itself after a
        /// failed send still blocks a new SendSeries until StopSeries is called.
        /// </summary>
        private static BackgroundWorker backgroundWorker = null;

        /// <summary>
        /// All logging flows through this class variable.
        /// </summary>
        private static NLog.Logger mLogger = NLog.LogManager.GetCurrentClassLogger();

        
        /// <summary>
        /// Starts a background series of random alarms, or logs and does nothing if one is already
        /// running. The parameters are copied into static fields before the worker starts, so the
        /// worker always reads the values from this call.
        /// </summary>
        public static void SendSeries(int avgInterval, string svName, int svPort)
        {
            if (backgroundWorker != null)
            {
                mLogger.Info("SendSeries: already an alarm series running, returning");
                return;
            }

            averageInterval = avgInterval;
            serverName = svName;
            serverPort = svPort;

            try
            {
                backgroundWorker = new BackgroundWorker();
                // The handler must be attached before RunWorkerAsync, because RunWorkerAsync
                // raises DoWork on a thread-pool thread right away.
                backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
                // Without this flag, the CancelAsync call in StopSeries would throw
                // InvalidOperationException instead of setting CancellationPending.
                backgroundWorker.WorkerSupportsCancellation = true;
                backgroundWorker.RunWorkerAsync();
                mLogger.Info("TestAlarm.Series Started.");
            }
            catch (Exception e)
            {
                mLogger.Error("SendSeries: Exception on startup=" + e);
            }
        }


        /// <summary>
        /// Ends a running series. If no series is running, it only logs and returns.
        /// </summary>
        public static void StopSeries()
        {
            if (backgroundWorker == null)
            {
                mLogger.Info("StopSeries: no alarm series running, returning");
                return;
            }

            try
            {
                // CancelAsync only sets CancellationPending; the worker notices the flag at its
                // next check, after a send or after a sleep ends.
                backgroundWorker.CancelAsync();
                // Blocks the caller for this fixed time before the field is cleared, to give the
                // worker time to reach its next cancellation check.
                Thread.Sleep(510);
                mLogger.Info("TestAlarm.Series Completed.");
                // Clearing the field is what lets a later SendSeries start a new worker.
                backgroundWorker = null;
            }
            catch (Exception e)
            {
                mLogger.Error("StopSeries: Exception on stop=" + e);
            }
            
        }



        // BackgroundWorker
        private static void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The sender is the worker started in SendSeries, and its CancellationPending flag is
            // the loop's only stop signal.
            BackgroundWorker worker = sender as BackgroundWorker;

            // sleep interval between sending a random alarm
            int sleepInterval;
            int durationInMs;
            int alarmType;

            // Each pass sends one alarm and then sleeps once, so CancellationPending is checked
            // once per send plus once before each sleep.
            while (!worker.CancellationPending)
            {
                alarmType = MainWindow.RandomInt(1, HIGHEST_SNMP_ALARM_TYPE);
                durationInMs = Send1SnmpAlarm(alarmType, serverName, serverPort);
                // Send1SnmpAlarm returns -1 for both a bad server name and a failed send. A send
                // that took 0 ms returns 0, which still counts as success here.
                if (durationInMs < 0)
                {
                    // stop the series if the alarm could not be sent
                    mLogger.Info("SendSeries: failed to send test snmp alarm at " + DateTime.Now.ToString(MS_DATE_FORMAT));
                    // Leaving the handler ends the worker without clearing backgroundWorker.
                    return;
                }

                // This second check lets a stop requested during the send take effect without
                // waiting through another sleep.
                if (worker.CancellationPending)
                {
                    break;
                }

                // The random value runs from 1 up to twice the average, so its centre is near
                // averageInterval. The send time is subtracted to keep the gap between sends near
                // that average. Example: average 500, random 700, send took 30 ms, so the loop
                // sleeps 670 ms.
                sleepInterval = MainWindow.RandomInt(1, (2 * averageInterval)) - durationInMs;
                // A slow send can make the result zero or negative. For example, random 200 minus
                // a 350 ms send gives -150, which becomes 1 ms, so the next alarm follows almost
                // at once.
                if (sleepInterval < 1)
                {
                    sleepInterval = 1;
                }
                // A stop requested during this sleep is seen only after it ends, at the loop
                // condition.
                Thread.Sleep(sleepInterval);
            }
        }


        /// <summary>
        /// Sends one test alarm and returns its duration in ms, or -1 when sending failed.
        /// </summary>
        public static int Send1SnmpAlarm(int alarmType, string serverName, int aToPort)
        {
            // A new agent is created for every alarm, so nothing from this call carries over to
            // the next one.
            TrapAgent agent = new TrapAgent();
            VbCollection col;
            bool ret;
            DateTime start, done;
            TimeSpan duration;
            string resultText;


            // The peer address is built from serverName before the trap is sent. A name it cannot
            // take is logged and reported as -1, like a failed send.
            IpAddress peer;
            try
            {
                peer = new IpAddress(serverName);
            }
            catch (Exception e)
            {
                mLogger.Info("Send1SnmpAlarm: Cannot use serverName='" + serverName + "', ex='" + e + "'");
                return -1;
            }

            // Logged only after the peer address is built, so a bad server name produces only the
            // log entry above.
            mLogger.Info("Send1SnmpAlarm:1: alarmType=" + alarmType + ", serverName='" + serverName + "'");

            // capture the starting time for this alarm
            start = System.DateTime.Now;

            // get oid to send
            col = CreateVbColl(alarmType);
            
            // SendV1Trap catches its own exceptions and reports failure as false, so nothing from
            // the send escapes this method.
            ret = SendV1Trap(agent, peer, aToPort, col, alarmType);

            // capture the ending time for this alarm and duration
            done = System.DateTime.Now;
            // The measured time covers both building the bindings and sending, using wall-clock
            // DateTime.Now.
            duration = done - start;

            resultText = "SUCCESS";
            // The result text is logged for both outcomes before the failure is turned into -1.
            if (!ret)
			{
                resultText = "FAIL";
			}
            mLogger.Info("Send1SnmpAlarm: Sent alarm " + alarmType + " at " + start.ToString(MS_DATE_FORMAT) +
                " to " + serverName + " (" + peer + ") result (" + resultText + "),  dur " + duration.TotalMilliseconds + " ms");

            if (!ret)
            {
                return -1;
            }
            // The cast drops the fraction. For example, 12.7 ms becomes 12, and a send under 1 ms
            // returns 0.
            return (int)duration.TotalMilliseconds;
        }

        /// <summary>
        /// Sends one trap with the given bindings and returns true, or logs and returns false if
        /// the library throws.
        /// </summary>
        private static bool SendV1Trap(TrapAgent agent, IpAddress toAddr, int aToPort, VbCollection col, int alarmType)
        {
            // determine timestamp
            DateTime tsStart = new DateTime(2010, 1, 1);
            // Taken from local time, so a clock change between calls shifts the trap timestamp.
            TimeSpan tsDiff = System.DateTime.Now - tsStart;
            // The trap timestamp counts from 2010-01-01 in hundredths of a second and wraps as a
            // 32-bit TimeTicks counter. Example: 2.5 s after the base gives 2500 ms and a value
            // of 250.
            uint ticks = (uint)(long)(tsDiff.TotalMilliseconds / 10);

            try
            {
                // The community string, enterprise OID, local agent address and the two codes 3
                // and 0 are the same for every alarm type, so the alarm types differ only in the
                // bindings in col.
                agent.SendV1Trap(toAddr, aToPort, "public", new Oid(RETURN_OID), new IpAddress("localhost"), 3, 0, ticks, col);
            }
            catch (Exception e)
            {
                mLogger.Info("SendV1Trap: Failed to send trap for alarm type " + alarmType + " at " + DateTime.Now.ToString(MS_DATE_FORMAT) + ", ex='" + e + "'");
                return false;
            }

            return true;
        }




        /// <summary>
        /// Returns the variable bindings for one alarm type. Types 1 to 7 use one shared set of
        /// eleven OIDs with different values, type 8 uses its own six, types 9 and 10 share ten
        /// others, and any other number gets a small generic set and a log entry. Every value is an
        /// OctetString except two in the default case.
        /// </summary>
        private static VbCollection CreateVbColl(int alarmType)
        {
            VbCollection col = new VbCollection();

            // A new type needs both a case here and a matching range in the series loop's
            // RandomInt call to be sent automatically.
            switch (alarmType)
            {
                // In types 1 to 7, each case sends the same OIDs in the same order. Only the
                // values change, including a per-type number, a per-type text string and the final
                // description.
                case 1:
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.2.1.1.1.4"), new OctetString("Test Inc"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.18"), new OctetString("8999000001"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.17"), new OctetString("FPA:00000:0526135204:0000000000::N"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.1"), new OctetString("A"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.3"), new OctetString("UPG"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.4"), new OctetString("1"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.6"), new OctetString("MAJ"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.26"), new OctetString("0.0.0.0"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.27"), new OctetString("Proxy Message"));
                    // Empty strings are sent as zero-length OctetStrings, not left out, so the
                    // receiver always gets all eleven bindings.
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.28"), new OctetString(""));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.99"), new OctetString("Test Alarm type 1"));
                    break;

                case 2:
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.2.1.1.1.4"), new OctetString("Test Inc"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.18"), new OctetString("8999000002"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.17"), new OctetString("FPA:00000:0526140245:0000000000::N"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.1"), new OctetString(""));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.3"), new OctetString("ALL ALARMS RESOLVED"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.4"), new OctetString("n"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.6"), new OctetString("WAR"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.26"), new OctetString("0.0.0.0"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.27"), new OctetString("Proxy Message"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.28"), new OctetString(""));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.99"), new OctetString("Test Alarm type 2 - All Alarms Resolved"));
                    break;

                case 3:
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.2.1.1.1.4"), new OctetString("Test Inc"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.18"), new OctetString("8999000003"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.17"), new OctetString("FPA:00000:0526140347:0000000000::N"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.1"), new OctetString(""));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.3"), new OctetString("VP-VOICE_PORT"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.4"), new OctetString("1"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.6"), new OctetString("MAJ"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.26"), new OctetString("0.0.0.0"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.27"), new OctetString("Proxy Message"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.28"), new OctetString(""));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.99"), new OctetString("Test Alarm type 3 - VP-VOICE_PORT"));
                    break;

                case 4:
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.2.1.1.1.4"), new OctetString("Test Inc"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.18"), new OctetString("8999000004"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.17"), new OctetString("FPA:00000:0526140444:0000000000::N"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.1"), new OctetString(""));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.3"), new OctetString("REBOOT"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.4"), new OctetString("n"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.6"), new OctetString("WAR"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.26"), new OctetString("0.0.0.0"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.27"), new OctetString("Proxy Message"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.28"), new OctetString(""));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.99"), new OctetString("Test Alarm type 4 - REBOOT"));
                    break;


                case 5:
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.2.1.1.1.4"), new OctetString("Test Inc"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.18"), new OctetString("8999000005"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.17"), new OctetString("FPA:00000:0526140723:0000000000::N"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.1"), new OctetString("42"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.3"), new OctetString("VM-ALARM_ORIG"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.4"), new OctetString("0"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.6"), new OctetString("MIN"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.26"), new OctetString("0.0.0.0"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.27"), new OctetString("Proxy Message"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.28"), new OctetString(""));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.99"), new OctetString("Test Alarm type 5 - Test of alarm origination"));
                    break;


                // Type 6 has the same fields as the other types in its group, but its final
                // description is several paragraphs long.
                case 6:
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.2.1.1.1.4"), new OctetString("Test Inc"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.18"), new OctetString("8999000006"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.17"), new OctetString("FPA:00000:0526143023:0000000000::N"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.1"), new OctetString("11A02A"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.3"), new OctetString("DS1-FAC"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.4"), new OctetString("n"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.6"), new OctetString("MIN"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.26"), new OctetString("0.0.0.0"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.27"), new OctetString("Proxy Message"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.28"), new OctetString(""));
                    // The paragraphs are separated by CRLF pairs and joined with +, so the whole
                    // description is sent as one OctetString.
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.99"), new OctetString("Test Alarm type 6 - Long desc. DS1 Facility.\r\n\r\n" +
                        "The DS1-FAC is a part of the DS1 Converter (DS1C-BD) complex. The DS1C-BD " +
                        "complex consists of two TN574 DS1C-BD circuit packs or two TN1654 " +
                        "DS1C-BD circuit packs connected by one to four DS1 facilities. " +
                        "The MO name for the DS1 converter circuit pack is DS1C-BD, and the " +
                        "MO name for the connected DS1 facilities is DS1-FAC.\r\n\r\n" +
                        "The TN1654 DS1 Converter circuit pack is a redesign of the TN574 DS1 " +
                        "Converter board. The TN1654 provides functionality equivalent to the " +
                        "TN574, and adds a 32-channel E1 interface for international support " +
                        "as well as circuit-switched wideband connections (NxDS0). The TN1654 " +
                        "DS1 converter circuit pack is not compatible with the TN574 DS1 " +
                        "converter board or the Y-cable used to interface to the TN574 " +
                        "DS1 converter. A TN573B (or higher-suffixed) SNI board must " +
                        "be used when connecting to the TN1654 DS1 converter board. " +
                        "See DS1C-BD for information about both DS1 converter circuit packs." +
                        "\r\n\r\n" +
                        "The DS1 converter complex is a part of the " +
                        "port-network connectivity (PNC). The DS1 converter complex " +
                        "is used to extend the range of the 32-Mbps fiber links that " +
                        "connect PNs to the Center Stage Switch, allowing PNs to be " +
                        "located at remote sites." +
                        "\r\n\r\n" +
                        "The DS1 converter circuit pack contains on-board firmware that detects " +
                        "DS1 facility alarms and errors, communicates status to maintenance " +
                        "software, and runs either background or on-demand tests from " +
                        "maintenance software. The overall maintenance software strategy " +
                        "includes demand tests, recovery strategies, error and alarm logging, " +
                        "and periodic audits."));
                    break;
                case 7:
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.2.1.1.1.4"), new OctetString("Test Inc"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.18"), new OctetString("8999000007"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.17"), new OctetString("FPA:00000:0526150010:0000000000::N"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.1"), new OctetString(""));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.3"), new OctetString("TESTING INADS LINK"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.4"), new OctetString("n"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.6"), new OctetString("WAR"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.26"), new OctetString("0.0.0.0"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.27"), new OctetString("Proxy Message"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.28"), new OctetString(""));
                    // Like type 6, this description holds more than one paragraph separated by a
                    // blank CRLF line.
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.99"), new OctetString("Test Alarm type 7 - TEST LINK. MEDIA GATEWAY.\r\n\r\n"+
                        "The MEDIA GATEWAY maintenance object monitors the H.248 link " +
                        "to the Media Gateway. It logs errors when there are H.248 link " +
                        "problems or when hyperactive H.248 link bounce occurs."));
                    break;


                // Type 8 uses a different OID layout from types 1 to 7 and shares only the final
                // description OID with them.
                case 8:
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.2.1.2.1.9"), new OctetString("4"));
                    // This value is sent as text characters, not as raw bytes.
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.2.1.2.1.2"), new OctetString("07 DA 06 11 0A 35 1F 00"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.2.1.2.1.10"), new OctetString("8999000008"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.2.1.2.1.5"), new OctetString("2"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.8.1.4.6.1.99"), new OctetString("Test Alarm type 8 - IP Office"));
                    col.Add(new Oid("1.3.6.1.2.1.1.1"), new OctetString("IP 406 DS 5.0(15)"));
                    break;

                // Types 9 and 10 use the same ten OIDs. They differ only in the first two values
                // and in the final description.
                case 9:
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.70.1.1.1.0"), new OctetString("1000270571 08/01:19,EOF,CLR|ALL ALARMS RESOLVED"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.70.1.1.3.0"), new OctetString("1307510359"));
                    col.Add(new Oid("1.3.6.1.2.1.1.6.0"), new OctetString("SRA MLM ALARM"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.70.2.1.1.0"), new OctetString("10.218.112.44"));
                    // As in the other cases, empty values are still sent so the count of bindings
                    // stays fixed.
                    col.Add(new Oid("1.3.6.1.4.1.37137.2.70.1.1.1"), new OctetString(""));
                    col.Add(new Oid("1.3.6.1.4.1.37137.2.70.1.1.2"), new OctetString("1000270571"));
                    col.Add(new Oid("1.3.6.1.4.1.37137.2.70.1.1.4"), new OctetString(""));
                    col.Add(new Oid("1.3.6.1.4.1.37137.2.70.1.1.5"), new OctetString(""));
                    col.Add(new Oid("1.3.6.1.4.1.37137.2.70.1.1.6"), new OctetString(""));
                    col.Add(new Oid("1.3.6.1.4.1.37137.2.70.1.1.7"), new OctetString("All Alarms Resolved is sent when no more active alarms are present on the system."));
                    break;


                case 10:
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.70.1.1.1.0"), new OctetString("1000270571 08/01:20,EOF,ACT|,SP-REG-S,n,MIN;"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.70.1.1.3.0"), new OctetString("1307510455"));
                    col.Add(new Oid("1.3.6.1.2.1.1.6.0"), new OctetString("SRA MLM ALARM"));
                    col.Add(new Oid("1.3.6.1.4.1.6889.2.70.2.1.1.0"), new OctetString("10.218.112.44"));
                    col.Add(new Oid("1.3.6.1.4.1.37137.2.70.1.1.1"), new OctetString(""));
                    col.Add(new Oid("1.3.6.1.4.1.37137.2.70.1.1.2"), new OctetString("1000270571"));
                    col.Add(new Oid("1.3.6.1.4.1.37137.2.70.1.1.4"), new OctetString(""));
                    col.Add(new Oid("1.3.6.1.4.1.37137.2.70.1.1.5"), new OctetString(""));
                    col.Add(new Oid("1.3.6.1.4.1.37137.2.70.1.1.6"), new OctetString(""));
                    col.Add(new Oid("1.3.6.1.4.1.37137.2.70.1.1.7"), new OctetString("The alarm forwarded to the SRA from a product via SNMP with a trap used for acknowledgment."));
                    break;


                // Any unknown type, including zero or negative numbers, is logged and still
                // returns a non-empty collection, so the trap is sent anyway.
                default:
                    mLogger.Info("CreateVbColl: Don't recognize alarm type " + alarmType);
                    col.Add(new Oid("1.3.6.1.2.1.1.1.0"), new OctetString("Test string"));
                    // Unlike every other binding here, these two carry an Oid value and a
                    // TimeTicks value instead of text.
                    col.Add(new Oid("1.3.6.1.2.1.1.2.0"), new Oid("1.3.6.1.9.1.1.0"));
                    col.Add(new Oid("1.3.6.1.2.1.1.3.0"), new SNMPSharp.TimeTicks(2324));
                    col.Add(new Oid("1.3.6.1.2.1.1.4.0"), new OctetString("CreateVbColl unknown alarm type"));
                    break;
            }
        
            // The collection is always non-empty, whatever alarmType is passed.
            return col;
        }
    }
}
