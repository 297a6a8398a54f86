using System;
using System.Net.Sockets;
using System.Runtime;
using System.Net;
using System.Runtime.InteropServices;

namespace NorsaVex.OPCServer.TCPLib
{
    /// <summary>
    /// This class offers a facility to manage TCP connections as a TCP client.
    /// The connection can be manually connected and established
    /// or automatically connected and established.
    /// </summary>
    public sealed class TCPConnection
    {
        /// <summary>
        /// The current connection established as a TCP client
        /// </summary>
        private TcpClient client;
        /// <summary>
        /// The current network stream for the connection
        /// </summary>
        private NetworkStream stream;

        /// <summary>
        /// Gets the local end point used by this connection
        /// </summary>
        public IPEndPoint LocalEndPoint { get; private set; }
       
        /// <summary>
        /// Gets the remote ip endpoint (IP address + port no)
        /// of the tcp server which is connected to
        /// </summary>
        public IPEndPoint RemoteEndPoint { get; private set; }       

        /// <summary>
        /// Gets the send buffer size
        /// </summary>
        public int SendBufferSize{ get; set; }
        /// <summary>
        /// Zero is passed straight to TcpClient.SendBufferSize in connect(), so the socket is asked
        /// for no send buffer of its own.
        /// </summary>
        private const int SENDBUFFERSIZE_DEFAULT = 0;
        
        /// <summary>
        /// Gets the send timeout value
        /// </summary>
        public int SendTimeout{ get; set; }
        private const int SENDTIMEOUT_DEFAULT = 3000;
        
        /// <summary>
        /// Gets the receive buffer size
        /// </summary>
        public int RcvBufferSize { get; set; }
        /// <summary>
        /// About 10 MB; startReceiving() sizes its single receive array from
        /// client.ReceiveBufferSize, so this value also becomes the largest chunk one read can
        /// deliver.
        /// </summary>
        private const int RCVBUFFERSIZE_DEFAULT =  10000000;
        
        /// <summary>
        /// Gets the receive timeout value
        /// </summary>
        public int RcvTimeout { get; set; }
        private const int RCVTIMEOUT_DEFAULT = 3000;
        
        /// <summary>
        /// This variable is used to distiguish different TCP connections from each other
        /// </summary>
        public Guid ConnectionKey { get; set; }
        public int ThreadId { get; set; }

        /// <summary>
        /// Determine if the connection is still connected
        /// using TCPClient
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // Reports only the TcpClient's own connected flag, which reflects the last socket
                // operation; a peer that went away silently still reads as connected until a read
                // or write fails, and after disconnect() the null client makes this false.
                return client != null && client.Connected;
            }
        }

        /// <summary>
        /// Register own event handler for receiving data
        /// </summary>
        public event EventHandler<TCPExtendedBuffer> OnReceiving = delegate{};
        
        /// <summary>
        /// Register own event handler for terminating the connection
        /// which receives the connection key
        /// </summary>
        public event EventHandler<Guid> OnTerminating = delegate{};
        
        /// <summary>
        /// Register own event handler for retrieving the ready event for sending data,
        /// e.g. you might stop receiving first before sending data
        /// and restart it again in your event handler
        /// </summary>
        public event EventHandler OnSendingTerminated = delegate{};

        private enum COUNTER_ID
        {
            NUMBYTES_SENT,
            NUMBYTES_RCV
        }

        /// <summary>
        /// One counter slot per COUNTER_ID member, so adding a member to the enum grows the counter
        /// set without further changes here.
        /// </summary>
        private TCPCounters counters = new TCPCounters( (uint)Enum.GetNames(typeof( COUNTER_ID )).Length );
        
        /// <summary>
        /// Serialises sendSync and sendAsync so that writes on the shared stream are not
        /// interleaved.
        /// </summary>
        private readonly object sendLock = new object();
        /// <summary>
        /// Guards disconnect(), which is reached both from callers and from the receive callback on
        /// a pool thread.
        /// </summary>
        private readonly object disconnectLock = new object();
        
        /// <summary>
        /// Default TCP connection client which must be
        /// connected and established explicitly
        /// TCP connection as a client to a TCP server must refer to an
        /// remote IP endpoint as the parameter
        /// </summary>
        /// <param name="remoteEndPoint">The IP endpoint of the interface of the remote TCP server 
        /// (pair of IP address and port no)</param>
        public TCPConnection(IPEndPoint remoteEndPoint)
        {
            if (remoteEndPoint == null)
            {
                throw new Exception("no endpoint defined");
            }
            LocalEndPoint         = null;

            RemoteEndPoint        = remoteEndPoint;
            SendBufferSize        = SENDBUFFERSIZE_DEFAULT;
            SendTimeout           = SENDTIMEOUT_DEFAULT;
            RcvBufferSize         = RCVBUFFERSIZE_DEFAULT;
            RcvTimeout            = RCVTIMEOUT_DEFAULT;
            // Every new connection starts with the same fixed key; callers must assign a distinct
            // ConnectionKey if they tell connections apart by it.
            ConnectionKey         = new Guid("FFFFFFFF-EEEE-DDDD-CCCC-BBBBBBBBBBBB");
            ThreadId              = -1;

            // Counters start at zero for each new instance, the same as after clearStatistics().
            counters.clearAll();
        }

        /// <summary>
        /// Secondary TCP connection client which is automatically established and connected
        /// asynchroneously returned by
        /// Tcp socket Accept() or Tcp socket BeginAccept()
        /// TCP secondary connection client to a TCP server must refer to
        /// a TCPClient object of the client
        /// The only difference is that this connection is automatically connected.
        /// The connection status is established and in the connected status
        /// </summary>
        /// <param name="client">The TCP client connection returned by the Tcp socket Accept() or Tcp socket BeginAccept() </param>
        public TCPConnection( TcpClient client )
        {
            if( client == null )
            {
                throw new Exception("no client defined");
            }
            
            // An accepted client is already connected, so both endpoints can be read at once;
            // receiving is not started here and must be started by the caller.
            LocalEndPoint         = (IPEndPoint)client.Client.LocalEndPoint;
            RemoteEndPoint        = (IPEndPoint)client.Client.RemoteEndPoint;
            
            this.client           = client;

            SendBufferSize        = SENDBUFFERSIZE_DEFAULT;
            SendTimeout           = SENDTIMEOUT_DEFAULT;
            RcvBufferSize         = RCVBUFFERSIZE_DEFAULT;
            RcvTimeout            = RCVTIMEOUT_DEFAULT;
            ConnectionKey         = new Guid("FFFFFFFF-EEEE-DDDD-CCCC-BBBBBBBBBBBB");
            ThreadId              = -1;

            counters.clearAll();
        }
        
        /// <summary>
        /// Connect and establish the connection to the TCP server
        /// that is defined in the default constructor
        /// The connection must be connected explicitly before any data transfer
        /// </summary>
        /// <returns> retuns true if an error occurs,
        /// otherwise returns false </returns>
        public bool connect()
        {
            // Inverted result: stays true unless every step through startReceiving() succeeds, so
            // callers treat false as success.
            bool exceptionRaised = true;

            Logger.Log.Debug(String.Format("connecting to {0}, instance id: {1}", RemoteEndPoint, ConnectionKey ));

            try
            {
                // Connects only when no client exists; calling again on a live or accepted
                // connection does nothing and still returns true.
                if (client == null) 
                {
                    client                     = new TcpClient();
                    // Buffer sizes and timeouts are copied only at creation, so property changes
                    // after connect() do not reach the socket.
                    client.SendBufferSize      = SendBufferSize;
                    client.SendTimeout         = SendTimeout;
                    client.ReceiveBufferSize   = RcvBufferSize;
                    client.ReceiveTimeout      = RcvTimeout;

		            if (client != null) {

			            client.Connect(RemoteEndPoint);
                        // Only the stream is needed for sendSync; startReceiving() sets the same
                        // client's stream again before posting the first read.
                        stream                  = client.GetStream();
                        LocalEndPoint           = (IPEndPoint)client.Client.LocalEndPoint;
			
			            // The first asynchronous read must be posted only after Connect succeeds,
			            // since GetStream throws on an unconnected client.
			            startReceiving();

                        exceptionRaised        = false;

			            Logger.Log.Info(String.Format("connected to {0}, local endpoint: {1}, instance id: {2}", RemoteEndPoint, LocalEndPoint, ConnectionKey ));
	                }                    
                }
            }
            catch (SocketException socketException)
            {
                Logger.Log.Debug(new System.Diagnostics.StackFrame().GetMethod().Name + " Exception: " + socketException.GetType() + " from " + socketException.Source + ": " + socketException.Message + ", socket error: " + socketException.ErrorCode.ToString() + " instance id: " + ConnectionKey.ToString()  );
                                  
                Logger.Log.Info( new System.Diagnostics.StackFrame().GetMethod().Name + String.Format(": NOT connected to {0}, socket error: {1}", RemoteEndPoint, socketException.ErrorCode ));

                // Drops the half-built client so a later connect() call can create a fresh one
                // instead of being skipped by the null check.
                disconnect();
            }
            catch (Exception generalException)
            {
                Logger.Log.Error(new System.Diagnostics.StackFrame().GetMethod().Name + " Exception: " + generalException.GetType() + " from " + generalException.Source + ": " + generalException.Message + " instance id: " + ConnectionKey.ToString()  );
                
                disconnect();
            }
			
			return exceptionRaised;
        }
        
        /// <summary>
        /// Disconnect and reset the connection with the TCP server
        /// </summary>
        public void disconnect()
        {
            lock (disconnectLock)
            {
                // The stream is closed before the client, and both fields are nulled, so calling
                // this twice or concurrently is harmless under the lock.
                if (stream != null)
                {
                    stream.Close();
                    stream = null;
                }
                if (client != null)
                {
                    client.Close();
                    client = null;
                    Logger.Log.Debug(String.Format("disconnected from {0}, local endpoint: {1}, instance id: {2}", RemoteEndPoint.ToString(), LocalEndPoint != null? LocalEndPoint.ToString() : "not available", ConnectionKey ));
                }
            }
        }

        /// <summary>
        /// Send message data to the TCP server (synchronous operation) via a TCP network stream.
        /// Make sure you have called connection() to have an established and connected
        /// TCP client connection @see connect()
        /// </summary>
        /// <param name="sendData">The bytes array of message data to be sent</param>
        public void sendSync(byte[] sendData)
        {
            lock(sendLock)
            {
                try
                {
                    if ( stream != null && sendData != null )
                    {
                        int noOfBytesToSend = sendData.Length;

                        // Empty arrays are skipped, so nothing is written and the counter is not
                        // touched; null data or a missing stream are ignored silently as well.
                        if ( noOfBytesToSend > 0)
                        {
                            stream.Write(sendData, 0, noOfBytesToSend);
                            // Counted only after Write returns without throwing; a failed write is
                            // logged and never counted.
                            counters.add((uint)COUNTER_ID.NUMBYTES_SENT, noOfBytesToSend);
                            Logger.Log.Debug(String.Format("{0} bytes sent to {1}, local endpoint: {2}, instance id: {3}", noOfBytesToSend, RemoteEndPoint.ToString(), LocalEndPoint != null? LocalEndPoint.ToString() : "not available", ConnectionKey ));
                        }
                    }
                }
                catch (Exception generalException)
                {
                    Logger.Log.Error(new System.Diagnostics.StackFrame().GetMethod().Name + " Exception: " + generalException.GetType() + " from " + generalException.Source + ": " + generalException.Message + " instance id:" + ConnectionKey.ToString()  );
                    // A failed or partial write leaves the stream unusable: closing it ends the
                    // pending read, which raises OnTerminating.
                    disconnect();
                }
            }
        }
        
        /// <summary>
        /// Send message data to the TCP server (asynchronous operation) via a TCP network stream.
        /// Make sure you have called connection() to have an established and connected TCP client connection
        /// </summary>
        /// <param name="sendData">The bytes array of message data to be sent</param>
        public void sendAsync(byte[] sendData)
        {
            lock(sendLock)
            {
                try
	            {
                    if ( stream != null )
                    {
                        // pass the stream and noOfBytesSent via an AsyncState object, instead via a object as parameter of the sendCallback
                        stream.BeginWrite( sendData, 0, sendData.Length, new AsyncCallback(sendCallback), new TCPSendCallbackData { Caller = this, Stream = stream, NoOfBytesToSend = sendData.Length } );
                        Logger.Log.Debug(String.Format("sending {0} bytes to {1} has started, local endpoint: {2}, instance id: {3}", sendData.Length, RemoteEndPoint,  LocalEndPoint != null? LocalEndPoint.ToString() : "not available", ConnectionKey ));
                    }
	            }
	            catch (Exception generalException)
	            {
                    Logger.Log.Error(new System.Diagnostics.StackFrame().GetMethod().Name + " Exception: " + generalException.GetType() + " from " + generalException.Source + ": " + generalException.Message + " instance id: " + ConnectionKey.ToString()  );
	            }
            }
        }

        /// <summary>
        /// Prepare to receive data and set a buffer within the bytes of arrays
        /// </summary>
        public void startReceiving()
        {
            // setup buffer for receiving data
            if (client != null)
            {
                TCPExtendedBuffer rcvBuffer = new TCPExtendedBuffer( client.ReceiveBufferSize );
                Logger.Log.Debug(String.Format("ready to receive data from {0}, local endpoint: {1}, instance id: {2}", RemoteEndPoint, LocalEndPoint != null ? LocalEndPoint.ToString() : "not available", ConnectionKey ));

                // prepare to receive data using bytes array as a buffer
                // the data I want to receive/transfer
                stream = client.GetStream();
                // One buffer is allocated per connection and reused by every later read, so
                // OnReceiving handlers must copy the data before returning if they keep it.
                stream.BeginRead( rcvBuffer.Contents, 0, rcvBuffer.Contents.Length, new AsyncCallback(rcvCallback), new TCPRcvCallbackData { Caller = this, Buffer = rcvBuffer } );
            }
        }

        /// <summary>
        /// Get the statistics details of the connection
        /// e.g. number of bytes being received, number of bytes being sent, etc.
        /// </summary>
        /// <returns>Connection statistics</returns>
        public TCPConnectionStatistics getStatistics()
        {
            // The local shadows the field; it holds the snapshot returned by getAll(), indexed by
            // COUNTER_ID.
            var counters = this.counters.getAll();

            return new TCPConnectionStatistics { ConnectionKey = ConnectionKey, RemoteEndPoint = RemoteEndPoint, LocalEndPoint = LocalEndPoint, NumBytesSent = counters[(uint)COUNTER_ID.NUMBYTES_SENT], NumBytesRcv = counters[(uint)COUNTER_ID.NUMBYTES_RCV], ThreadId = ThreadId, ConnectionState = IsConnected ? TCPConnectionStatistics.CONNECTIONSTATE.CONNECTED : TCPConnectionStatistics.CONNECTIONSTATE.DISCONNECTED };        
        }

        /// <summary>
        /// Clear the statistics details of the connection
        /// e.g. number of bytes being received, number of bytes being sent, etc.
        /// </summary>
        public void clearStatistics()
        {
            counters.clearAll();
        }
        
        /// <summary>
        /// Send data to the TCP server (asynchronous send) via a TCP network stream
        /// </summary>
        /// <param name="ar">The asynchronous callback refer to TCPSendCallbackData class for more details</param>
        private void sendCallback( IAsyncResult ar )
        {
            TCPSendCallbackData cbData = (TCPSendCallbackData)ar.AsyncState;
            try
            {
                // the stream passed in the callback data could be closed concurrently,
                // so the current stream of the client is used to end the write
                TcpClient client = cbData.Caller.client;

                if (client != null)
                { 
                    // EndWrite is called on the client's current stream rather than the one saved
                    // in the callback data, because that stream may already be closed by
                    // disconnect().
                    client.GetStream().EndWrite(ar);
                    counters.add((uint)COUNTER_ID.NUMBYTES_SENT, cbData.NoOfBytesToSend);
                    Logger.Log.Debug(String.Format("{0} bytes sent to {1}, local endpoint: {2}, instance id: {3}", cbData.NoOfBytesToSend, cbData.Caller.RemoteEndPoint, cbData.Caller.LocalEndPoint, ConnectionKey ));
                    
                    // for synchonisation, wait to be ready to send next time
                    OnSendingTerminated(this, null);
                }
            }
            catch (Exception)
            {
                Logger.Log.Debug(String.Format("connection closed for {0},  local endpoint: {1}, instance id: {2}", cbData.Caller.RemoteEndPoint, cbData.Caller.LocalEndPoint, cbData.Caller.ConnectionKey ));
            }		
        }                  

        /// <summary>
        /// Receive data from the TCP server (asynchronous receive) via a TCP network stream
        /// </summary>
        /// <param name="ar">The asynchronous callback refer to TCPExtendedBuffer class for more details</param>
        private void rcvCallback( IAsyncResult ar)                                  
		{                                                                                
            TCPRcvCallbackData cbData           = (TCPRcvCallbackData)ar.AsyncState;
            TCPExtendedBuffer rcvBuffer         = cbData.Buffer;
            
            try
            {
                TcpClient client                = cbData.Caller.client;

                // since the server could terminate the connection at any time
                // we try to detect whether there is any server connected or not
                // via client
		        if (client != null) 
                {
			        NetworkStream stream        = client.GetStream();

                    if (stream != null)
                    {
                        // now the variable stream will contain the data received while 
                        // the client was reading the stream.
						rcvBuffer.NoOfBytes     = stream.EndRead(ar);


                        // EndRead returning 0 means the remote side closed the connection
                        // gracefully; any other count is data.
                        if (rcvBuffer.NoOfBytes != 0)
						{ 
                            counters.add((uint)COUNTER_ID.NUMBYTES_RCV, rcvBuffer.NoOfBytes);

							Logger.Log.Debug(String.Format("{0} bytes received from {1}, local endpoint: {2}, instance id: {3}", rcvBuffer.NoOfBytes, cbData.Caller.RemoteEndPoint, cbData.Caller.LocalEndPoint, cbData.Caller.ConnectionKey ));
						
							// Handlers run on the I/O callback thread before the next read is
							// posted, so a slow handler holds up all further receiving on this
							// connection.
							OnReceiving(cbData.Caller, cbData.Buffer);

							// and listen for more receiving data
                            stream.BeginRead( rcvBuffer.Contents, 0, rcvBuffer.Contents.Length, new AsyncCallback(rcvCallback), cbData );
						}
						else
						{
                            Logger.Log.Debug(String.Format("connection closed by remote host {0}, local endpoint: {1}, instance id: {2}", cbData.Caller.RemoteEndPoint.ToString(), cbData.Caller.LocalEndPoint.ToString(), cbData.Caller.ConnectionKey ));
							
                            // Closing first ensures IsConnected is false by the time OnTerminating
                            // subscribers run.
                            disconnect();
							
                            OnTerminating(this, cbData.Caller.ConnectionKey);
						}
 					}
					else
                    {
                        throw new Exception("socket not connected anymore");    
                    }                   
				}
				else
				{
					// a connection might be terminated due to data transfer error
					// or some other reasons

					OnTerminating(this, cbData.Caller.ConnectionKey);
				}
			}
			catch (Exception generalException)
			{
                Logger.Log.Debug(new System.Diagnostics.StackFrame().GetMethod().Name + " Exception: " + generalException.GetType() + " from " + generalException.Source + ": " + generalException.Message );
                Logger.Log.Debug(String.Format("id: {0}: connection closed for {1},  local endpoint: {2}", cbData.Caller.ConnectionKey, cbData.Caller.RemoteEndPoint, cbData.Caller.LocalEndPoint ));

				// Any read failure ends the connection: the socket is closed and subscribers
				// receive the connection key.
				disconnect();
				
				OnTerminating(this, cbData.Caller.ConnectionKey);
			}
        }

        /// <summary>
        /// Echo (re-send) just received data
        /// It can be considered as a scope
        /// of user data modification and manipulation
        /// </summary>
        /// <param name="rcvBuffer"></param>
        public void echoData(TCPExtendedBuffer rcvBuffer)
        {
            // Writes without the send lock or a null check, so it must not run alongside sendSync
            // or sendAsync, and fails if the stream was already cleared.
            stream.Write(rcvBuffer.Contents, 0, rcvBuffer.NoOfBytes);
            counters.add((uint)COUNTER_ID.NUMBYTES_SENT, rcvBuffer.NoOfBytes);
            Logger.Log.Debug(String.Format("{0} bytes echoed", rcvBuffer.NoOfBytes));
        }
    } // class TCPConnection
}
