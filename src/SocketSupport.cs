using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using NLog;

namespace AlarmReader
{
    class SocketSupport
    {
        public const String MS_DATE_FORMAT = "yyyy-MM-dd h:mm:ss.fff tt";
        public const int RESTART_MAX = 10; // number of times to restart the socket
        /// <summary>
        /// 64 KB covers the largest UDP payload, so a datagram is never cut short.
        /// </summary>
        public const int INP_BUF_SIZE = 64*1024; // max UDP packet size
        public static string CLASS_NAME = typeof(SocketSupport).ToString();
        private static Logger mLogger = LogManager.GetCurrentClassLogger();

        // these represent the external API
        public delegate void ReceiveDelegateH(IAsyncResult result); // delegate for callback
        public delegate void ReceiveDelegateE();
        private ReceiveDelegateH _ReceiveCallback;
        private ReceiveDelegateE _ErrorCallback;

        private Boolean _intentionalFail = false; // debug - force the fail path
        private int _intentionalFailCount = 0;

        protected byte[] _inbuffer;
        public byte[] InBuffer { // the input buffer
            get { return _inbuffer; }
            set { _inbuffer = value; }
        }
        protected int _inbufferLength;
        public int InBufferLength {
            get { return _inbufferLength; }
            set { _inbufferLength = value; }
        }
        protected Socket _ReceiveSocket; // Socket to receive messages on
        public Socket ReceiveSocket {
            get { return _ReceiveSocket; }
            set { _ReceiveSocket = value; }
        }
        protected IPEndPoint _peerIP;
        private int _ReceivePort; // The local udp port to receive on
        public int ReceivePort {
            get { return _ReceivePort; }
            set { _ReceivePort = value; }
        }

        protected Boolean _isShuttingDown; // class is shutting down
        public Boolean IsShuttingDown {
            get { return _isShuttingDown; }
            set { _isShuttingDown = value; }
        }
        protected Boolean _isRunning;
        public Boolean IsRunning {
            get { return _isRunning; }
            set { _isRunning = value; }
        }
        private int _restartCount;

        public SocketSupport ()
        {
            try
            {
                _inbuffer = null;
                // -1 means nothing has been read yet.
                _inbufferLength = -1;
                _restartCount = 0;
                _ReceiveSocket = null;
                // -1 means no port has been set; it must be set before OpenBindSocket binds.
                _ReceivePort = -1;
                _isShuttingDown = false;
                _isRunning = false;
            }
            catch ( Exception exc ) {
                throw new Exception ("SocketSupport constructor failed", exc );
            }
        }

        // Set the callback function for socket udp packet read
        public void SetCallbackH ( ReceiveDelegateH callerDelegate, ReceiveDelegateE errorDelegate )
        {
            _ReceiveCallback = callerDelegate;
            _ErrorCallback = errorDelegate;
        }

        public Boolean RestartSocket()
        {
            // During shutdown this returns true so that ReceiveCallback does not call the error
            // callback.
            if ( _isShuttingDown ) {
                mLogger.Info ("Cancelling RestartSocket() during shutdown");
                return true;
            }

            // get rid of old receive socket if any
            if ( _ReceiveSocket != null ) {
                _ReceiveSocket.Close();
                _ReceiveSocket = null;
            }

            // The count is reset only after a full reopen and re-register succeed, so more than
            // RESTART_MAX failures in a row with no success in between make it give up.
            _restartCount++; // see if we can't fix it
            mLogger.Info("RestartSocket: start, count is now " + _restartCount + 
                         ", time=" + DateTime.Now.ToString(MS_DATE_FORMAT));
            // With RESTART_MAX = 10, the eleventh failed restart in a row returns false without
            // trying to open a socket.
            if ( _restartCount > RESTART_MAX ) {
                return false; // we give up
            }

            // try to reopen the socket
            Boolean success = OpenBindSocket();
            if (! success ) {
                mLogger.Error("RestartSocket: failed to open or bind socket!");
                Thread.Sleep(100); // wait 100 ms
                return false;
            }
            mLogger.Info("restartSocket: successfully bound socket");

            // try to re-register to receive messages
            if ( ! RegisterReceiveOperation() ) {
                mLogger.Error("RestartSocket: RegisterReceiveOperation() failed!");
                return false;
            }
            mLogger.Info("restartSocket: success RegisterReceiveOperation");
            _restartCount = 0; // success, so clear the restart counter
            return true;
        }

        private Boolean OpenBindSocket()
        {
            try {
                // IPv4 UDP only, bound below to every local address.
                _ReceiveSocket = new Socket ( AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp );
            }
            catch ( Exception e ) {
                mLogger.Error("OpenBindSocket: socket initialization failed with error: " + e.Message);
                _ReceiveSocket = null;
                return false;
            }

            mLogger.Info("Binding socket to local port " + _ReceivePort);
            try {
                EndPoint localEp = new IPEndPoint(IPAddress.Any, _ReceivePort );
                _ReceiveSocket.Bind ( localEp );
            }
            catch ( Exception e ) {
                mLogger.Error("OpenBindSocket: Receiver Bind failed with error: " + e.Message);
                _ReceiveSocket.Close();
                _ReceiveSocket = null;
                return false;
            }
            return true;
        }

        // try to ( re-)register to receive udp messages
        public Boolean RegisterReceiveOperation()
        {
            mLogger.Trace("RegisterReceiveOperation: ReceiveSocket=" + _ReceiveSocket);
            if ( _ReceiveSocket == null ) {
                mLogger.Error("RegisterReceiveOperation: attempted to use closed socket!");
                return false;
            }
            try {
                _peerIP = new IPEndPoint ( IPAddress.Any, 0 );
                EndPoint Peer = _peerIP;
                // reset the inbuffer and length
                _inbuffer = new byte[INP_BUF_SIZE];
                // When _intentionalFail is set, the first register succeeds and every later one
                // throws, which drives the restart path.
                if ( _intentionalFail && ++_intentionalFailCount > 1 ) { // force an error to test re-init
                    throw new Exception("Intentional fail exception");
                }	
                mLogger.Debug("RegisterReceiveOperation:2: About to call BeginReceiveFrom");
                _ReceiveSocket.BeginReceiveFrom ( _inbuffer, 0, INP_BUF_SIZE, SocketFlags.None, ref Peer,
                                                 new AsyncCallback ( ReceiveCallback ), _ReceiveSocket);
                mLogger.Debug("RegisterReceiveOperation:3: Called BeginReceiveFrom success");
            }
            catch ( Exception e ) {
                mLogger.Error("RegisterReceiveOperation: failed with message: " + e.Message);
                // After any failure the socket is closed and set to null, so RestartSocket starts
                // again from an empty state. Stop() may already have closed and cleared it.
                _ReceiveSocket?.Close();
                _ReceiveSocket = null;
                Thread.Sleep(100); // wait 100 ms
                return false;
            }
            mLogger.Info("RegisterReceiveOp: Successfully registered ReceiveCallback");
            return true;
        }

        // This function is called when the system receives a udp trap message
        private void ReceiveCallback(IAsyncResult result)
        {
            // A pending receive completes when the socket is closed in Stop(); this check keeps
            // that completion from reaching the handler or re-arming.
            if ( _isShuttingDown ) {
                mLogger.Info("ReceiveCallback returning immediately because in shutdown process");
                return;
            }
            mLogger.Info("\r\n"); // for easier log reading
            mLogger.Info("ReceiveCallback: ======= start =======  Packet received");
            // The handler is expected to call CompleteUdpRead to finish the read and get the
            // length.
            _ReceiveCallback ( result );
            // The receive is re-armed only after the handler returns, so packets are read one at a
            // time and InBuffer stays stable while the handler runs.
            if ( ! RegisterReceiveOperation () ) {
                // If re-arming fails, the socket is reopened; the error callback runs only when
                // that also fails or the restart limit is passed.
                if ( ! RestartSocket () ) { // if we can't re-register to read, we try again, if fail, give up!
                    _ErrorCallback ();
                }
            }
            mLogger.Info("======= End of ReceiveCallback =======");
        }

        // perform the actual UDP read operation (read the udp datagram)
        public int CompleteUdpRead ( IAsyncResult result )
        {
            // Stop() and the failure paths set the socket to null, so a packet completing after
            // that gets length -1 and no read is tried.
            if ( _ReceiveSocket == null ) { // these NULL checks are after the fact, should not happen
                mLogger.Error("CompleteUdpRead: received over null socket, discarding");
                // -1 marks no data; callers treat a negative length as a failed read.
                _inbufferLength = -1;
                return -1; // we are shutting down, do nothing
            }

            IPEndPoint peer = new IPEndPoint ( IPAddress.Any, 0 );
            // Don't convert (EndPoint)peer into a function parm, need definite copy back
            try {
                EndPoint p = peer;
                // EndReceiveFrom writes the sender back through a ref EndPoint, so it goes through
                // the local p and is cast back to IPEndPoint afterwards; a cast expression cannot
                // be passed by ref.
                _inbufferLength = _ReceiveSocket.EndReceiveFrom ( result, ref p );
                peer = (IPEndPoint) p;
            }
            catch ( Exception e ) {
                mLogger.Error("CompleteUdpRead: Receive operation failed with message: " + e.Message);
                // A failed EndReceiveFrom also gives -1 and is logged; nothing is thrown to the
                // caller.
                _inbufferLength = -1;
            }
            return _inbufferLength;
        }

        // Stop() the class functions
        public void Stop()
        {
            // The flag is set before the socket is closed so that the callback raised by Close
            // sees it and returns early.
            _isShuttingDown = true;
            mLogger.Info(CLASS_NAME+".Stop: Support stopped at " + DateTime.Now.ToString(MS_DATE_FORMAT) );
            try {
                if ( _ReceiveSocket != null ) {
                    _ReceiveSocket.Close();
                    _ReceiveSocket = null;
                }
            }
            catch { }
            _isRunning = false;
        }
    }
}
