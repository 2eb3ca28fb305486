/*
 * Keeps one TCP connection to ServerIp and Port, optionally wrapped in TLS, and moves bytes both
 * ways. Reads run as a chain of asynchronous BeginRead calls that hand each chunk to
 * ReceiveEventHandler, while SendData queues buffers that a background thread writes in order.
 * Connect returns at once and reports success or failure through ConnectEventHandler. A shared
 * lock guards the send queue, the run and should-be-connected flags and the list of clients that
 * may still report a disconnect, so errors after a deliberate disconnect are dropped and each
 * client raises at most one disconnect event.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;

namespace ElteVex
{   
    public class SocketConnector : IDisposable
    {
        private readonly bool _useSSL;
        
        private TcpClientEx _tcpClient;
        private Stream _networkStream;
        private SslStream _sslStream;
        private int _serverPort;
        /// <summary>
        /// False between a deliberate disconnect and the next Connect; ProcessException checks it
        /// to drop errors that come from closing the socket on our side.
        /// </summary>
        volatile bool _shouldBeConnected;

        /// <summary>
        /// A single buffer of this size is reused for every read, so one read delivers at most
        /// 60000 bytes.
        /// </summary>
        const int _receiveBufferSize = 60000;
        
        public event EventHandler<ConnectionEventArgs> ConnectEventHandler;
        public delegate void ReceiveMessageDelegate(byte[] data, int byteCount);
        public event ReceiveMessageDelegate ReceiveEventHandler;
        public delegate void SendMessageDelegate(byte[] data);
        public event SendMessageDelegate SendEventHandler;

        public bool IsConnected
        {
            get
            {
                // A disposed or closed client is reported as not connected through IsDead, without
                // touching its socket.
                if (_tcpClient == null || _tcpClient.IsDead)
                    return false;

                return _tcpClient.Connected;
            }
        }

        public string ServerIp
        {
            get
            {
                return _serverIP;
            }

            set
            {
                if (string.IsNullOrWhiteSpace(value))
                { 
                    throw new ArgumentException("serverIP");
                }

                _serverIP = value;
            }
        }

        public int Port
        {
            get
            {
                return _serverPort;
            }

            set
            {
                // Accepts 1 to 65535; ClearIPAndPort writes the fields directly and so bypasses
                // these checks.
                if (value <= 0 || value > 65535)
                {
                    throw new ArgumentException("serverPort");
                }

                _serverPort = value;
            }
        }
        /// <summary>
        /// True when the send queue is empty; a buffer leaves the queue only after its write
        /// succeeded or when Clear discards it.
        /// </summary>
        public bool SentEverything
        {
            get
            {
                lock (_socketConnectorSynchronization)
                {
                    return _dataToSend.Count == 0;
                }
            }
        }

        readonly object _socketConnectorSynchronization = new object();
        string _serverIP = string.Empty; 
        Thread _workingThread;
        volatile bool _run;
        byte [] _receiveBuffer = new byte[_receiveBufferSize];
        Queue<byte[]> _dataToSend = new Queue<byte[]>();
        AutoResetEvent _processDataEvent = new AutoResetEvent(false);
        /// <summary>
        /// Clients that may still raise a disconnect event; NotifyConnection removes the current
        /// client on its first disconnect, so later failures of that client stay silent.
        /// </summary>
        List<TcpClient> _clientsForRaiseDisconnectEvent = new List<TcpClient>();        
        public SocketConnector(bool useSSL)
        {
            _useSSL = useSSL;
        }
        
        /// <summary>
        /// Runs the blocking connect on a pool thread so the caller is not held up; the outer catch
        /// covers only failures before that task starts.
        /// </summary>
        public void Connect()
        {
            try
            {
                // The first attempt uses an IPv6 client; the close step also disconnects silently
                // if a previous connection is still up.
                CloseOldConnectionsAndCreateNewClient(true);

                Task.Run(() => 
                {
                    try
                    {
                        try
                        {
                            Task connectTask = _tcpClient.ConnectAsync(ServerIp, _serverPort);
                            TaskHelper.HandleTaskExceptionIfOccurr(connectTask); //For service host unreachable message crash
                            ThrowConnectionExceptionIfCantConnect(connectTask);
                        }
                        catch (Exception exception1)
                        {
                            // Any failure of the first attempt, including the 10-second timeout,
                            // leads to one retry with a client built by the default constructor;
                            // if that also fails, the exception reaches ProcessException and a
                            // disconnected event is raised.
                            bool useIPv6 = false;
                            CloseOldConnectionsAndCreateNewClient(useIPv6);
                            Task connectTask = _tcpClient.ConnectAsync(ServerIp, _serverPort);
                            TaskHelper.HandleTaskExceptionIfOccurr(connectTask); //For service host unreachable message crash PO-20023
                            ThrowConnectionExceptionIfCantConnect(connectTask);
                        }

                        // Order matters: the stream and any TLS handshake must exist before
                        // reading starts and before the send thread writes to _networkStream, and
                        // Connected is announced last.
                        PrepareStream();
                        BeginRead(_networkStream);
                        StartWorkingThread();
                        NotifyConnection(ConnectionEventArgs.Connected);
                    }
                    catch (Exception exception2)
                    {
                        ProcessException(exception2);
                    }
                });
            }
            catch (Exception exception3)
            {
                ProcessException(exception3);
            }
        }
        
        void CloseOldConnectionsAndCreateNewClient(bool useIPv6 = false)
        {
            if (IsConnected)
            {
                lock (_socketConnectorSynchronization)
                {
                    _shouldBeConnected = false;
                }

                // Silent, so replacing a live connection raises no disconnected event.
                SilentDisconnect();
            }
            
            lock (_socketConnectorSynchronization)
            {
                _shouldBeConnected = true;
            }

            _tcpClient = useIPv6 ? new TcpClientEx(System.Net.Sockets.AddressFamily.InterNetworkV6) : new TcpClientEx();

            lock (_socketConnectorSynchronization)
            {
                // The new client is registered so that its first failure or disconnect is
                // reported, once.
                _clientsForRaiseDisconnectEvent.Add(_tcpClient);
            }
        }
        private void ThrowConnectionExceptionIfCantConnect(Task connectTask)
        {
            // A faulted connect makes Wait throw, and a connect still pending after 10 seconds
            // becomes ConnectorException CannotConnect; either way Connect's inner catch receives
            // an exception.
            if (!connectTask.Wait(TimeSpan.FromSeconds(10)))
                throw new ConnectorException(ConnectorException.Error.CannotConnect, _serverIP, _serverPort);
        }
        /// <summary>
        /// Unlike SilentDisconnect, this also forgets the certificate accepted through
        /// OnCertificateNotVerified, so the next TLS connection asks again.
        /// </summary>
        public void Disconnect()
        {
            InternalDisconnect(false);
            _trustedCertificate = null;
        }
    
        public void SilentDisconnect()
        {
            InternalDisconnect(true);
        }

        private void InternalDisconnect(bool silent)
        {
            try
            {
                lock (_socketConnectorSynchronization)
                {
                    _shouldBeConnected = false;
                }
                // The send thread is stopped and joined before the socket closes, so no write runs
                // on a closing stream.
                StopWorkingThread();
                if (IsConnected)
                {
                    _tcpClient.Close();
                    if (!silent)
                    {
                        // The event is raised before Clear empties the client list, so
                        // NotifyConnection still finds the client and reports the disconnect once.
                        NotifyConnection(new ConnectionEventArgs(false, null));
                    }
                }
                // Clear also drops unsent data, so buffers still queued at a disconnect are never
                // sent.
                Clear();
            }
            catch (Exception exception)
            {
                if (!silent)
                {
                    ProcessException(exception);
                }
            }
        }

        protected virtual void Clear()
        {
            lock (_socketConnectorSynchronization)
            {
                Array.Clear(_receiveBuffer, 0, _receiveBuffer.Length);
                _dataToSend.Clear();
                _clientsForRaiseDisconnectEvent.Clear();
            }
        }

        public bool SendData(byte [] dataToSend)
        {
            try
            {
                lock (_socketConnectorSynchronization)
                {
                    _dataToSend.Enqueue(dataToSend);
                }

                // Data is only queued here and the working thread writes it; the event wakes that
                // thread from its wait of up to 2 seconds.
                _processDataEvent.Set();
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }
        protected virtual void NotifySend(byte[] sendData)
        {
            try
            {
                if (sendData != null)
                {
                    SendEventHandler?.Invoke(sendData);
                }
            }
            catch (Exception ex)
            {
            }
        }
        
        void BeginRead(Stream networkStream)
        {
            try
            {
                if (IsConnected && networkStream.CanRead)
                {
                    // The stream travels as the async state, so OnRead ends the read on the same
                    // stream even if _networkStream has been replaced in the meantime.
                    networkStream.BeginRead(_receiveBuffer, 0, _receiveBuffer.Length, OnRead, networkStream);
                }
            }
            catch (Exception exception)
            {
                ProcessException(exception);
            }
        }

        void OnRead(IAsyncResult receiveArgs)
        {
            try
            {
                Stream networkStream = (Stream)receiveArgs.AsyncState;
                int byteCount = networkStream.EndRead(receiveArgs);

               
                if (byteCount > 0)
                {
                    // Handlers get the shared buffer and a count, so they must take the bytes they
                    // need before returning, because the next BeginRead, issued right afterwards,
                    // refills the same buffer.
                    ReceiveEventHandler?.Invoke(_receiveBuffer, byteCount);
                }
                else
                {
                    // A zero-byte read means the server closed the connection; it becomes
                    // ConnectorException DisconnectByServer and is reported as a disconnect.
                    throw new ConnectorException(ConnectorException.Error.DisconnectByServer, _serverIP, _serverPort);
                }
                BeginRead(networkStream);
            }
            catch (ObjectDisposedException)
            {
                // The stream was closed by a disconnect of ours, which may come late, after the
                // next connection has begun: that one has not failed.
            }
            catch (Exception exception)
            {
                ProcessException(exception);
            }
        }

        void ProcessException(Exception exception)
        {
            lock (_socketConnectorSynchronization)
            {
                // After a deliberate disconnect, errors from the closing socket and from pending
                // reads are dropped instead of being reported.
                if (!_shouldBeConnected)
                {
                    return;
                }
            }

            NotifyConnection(new ConnectionEventArgs(false, exception));
        }

        public void ClearIPAndPort()
        {
            // Writes the fields directly, bypassing the setters' checks; ToString then falls back
            // to the type name.
            _serverIP = string.Empty;
            _serverPort = 0;
        }

        public void Dispose()
        {
            // Disconnects silently first, so the working thread has been joined before the stream
            // is disposed.
            SilentDisconnect();
            if (_networkStream != null)
            {
                _networkStream.Dispose();
                _networkStream = null;
            }
            _tcpClient = null;
        }

        private void PrepareStream()
        {
            // NoDelay turns off Nagle's algorithm, so small writes go out at once instead of being
            // coalesced.
            _tcpClient.Client.NoDelay = true;
            _networkStream = _tcpClient.GetStream();

            if (_useSSL)
            {
                _sslStream = new SslStream(_networkStream, false, TrustAllCertificatesCallback);
                // ServerIp is passed as the target host name for the handshake; afterwards
                // _networkStream points at the TLS stream, so all reads and writes go through it.
                _sslStream.AuthenticateAsClient(_serverIP);
                _networkStream = _sslStream;
            }
        }

        public delegate bool OnCertificateNotVerifiedDelegate(X509Certificate2 cert, SslPolicyErrors errors);
        /// <summary>
        /// Static, so one handler decides for every connector whether a certificate that failed the
        /// checks is accepted.
        /// </summary>
        public static OnCertificateNotVerifiedDelegate OnCertificateNotVerified;

        X509Certificate2 _trustedCertificate = null;
        /// <summary>
        /// A certificate equal to the one accepted earlier passes without further checks. Any other
        /// certificate counts as verified only when no policy errors were reported and the current
        /// time lies between NotBefore and NotAfter. An unverified certificate goes to
        /// OnCertificateNotVerified: true accepts and remembers it, while anything else, including
        /// having no handler, forgets the remembered one and rejects, which makes
        /// AuthenticateAsClient throw.
        /// </summary>
        public bool TrustAllCertificatesCallback(object sender, System.Security.Cryptography.X509Certificates.X509Certificate cert, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            var cert2 = new X509Certificate2(cert.GetRawCertData());

            if (_trustedCertificate?.Equals(cert2) == true)
            {
                return true;
            }

            bool certificateVerified = (errors == SslPolicyErrors.None);

            if (DateTime.Now > cert2.NotAfter || DateTime.Now < cert2.NotBefore)
                certificateVerified = false;

            if (!certificateVerified)
            {
                if (OnCertificateNotVerified?.Invoke(cert2, errors) == true)
                {
                    _trustedCertificate = cert2;
                }
                else
                {
                    _trustedCertificate = null;
                    return false;
                }
            }

            return true;
        }

        void CertificateRejected()
        {
        }

        void NotifyConnection(ConnectionEventArgs args)
        {
            bool shouldСontinue = false;

            if (args.IsConnected)
            {
                shouldСontinue = true;
            }
            else
            {
                lock (_socketConnectorSynchronization)
                {
                    // Remove returns true only the first time for a client, so each client raises
                    // at most one disconnected event; connected events are never filtered.
                    shouldСontinue = _clientsForRaiseDisconnectEvent.Remove(_tcpClient);
                }
            }


            if (shouldСontinue)
            {
                try
                {
                    // Exceptions from subscribers are swallowed so they cannot break the read or
                    // send path that raised the event.
                    ConnectEventHandler?.Invoke(this, args);
                }
                catch (Exception exception)
                {
                }
            }
        }


        public override string ToString()
        {
            if (string.IsNullOrWhiteSpace(ServerIp))
            {
                return base.ToString();
            }
            else
            {
                return $"{ServerIp}:{Port}";
            }
        }

        public void StartWorkingThread()
        {
            lock (_socketConnectorSynchronization)
            {
                // Prevents a second sender thread when Connect runs while a sender is still
                // active.
                if (_run)
                    return;

                _run = true;
            }

            // A background thread, so it does not keep the process alive.
            _workingThread = new Thread(SendMessage);
            _workingThread.IsBackground = true;
            _workingThread.Start();
        }

        public void StopWorkingThread()
        {
            lock (_socketConnectorSynchronization)
            {
                if (_run)
                {
                    _run = false;
                }
                else
                {
                    return;
                }
            }

            // Setting the event ends the sender's wait early, so Join returns promptly instead of
            // after up to 2 seconds.
            _processDataEvent.Set();
            _workingThread.Join();
        }

        bool Getdata(ref byte[] dataToSend)
        {
            lock (_socketConnectorSynchronization)
            {
                if (_dataToSend.Count > 0)
                {
                    // Peeks without removing: the buffer stays at the head until SendFirstObject
                    // has written it, which keeps the order and allows a retry after a failed
                    // write.
                    dataToSend = _dataToSend.First();
                    return true;
                }
            }
            return false;
        }
        void SendMessage()
        {
            while (_run)
            {
                try
                {
                    byte[] dataToSend = null;
                    if (Getdata(ref dataToSend))
                    {
                        SendFirstObject(_networkStream, dataToSend);
                    }
                    else
                    {
                        const int sleepTime = 2000;
                        // Waits at most 2000 ms, then checks _run and the queue again even if no
                        // SendData woke it.
                        _processDataEvent.WaitOne(sleepTime);
                    }
                }
                catch (Exception exception)
                {
                }
            }
        }
        void SendFirstObject(Stream networkStream, byte[] dataToSend)
        {
            try
            {
                if(!IsConnected)
                    return;

                if (IsConnected && networkStream.CanWrite)
                {
                    // The dequeue comes only after Write returns, so a write that throws leaves
                    // the buffer queued and goes to ProcessException.
                    networkStream.Write(dataToSend, 0, dataToSend.Length);

                    lock (_socketConnectorSynchronization)
                    {
                        _dataToSend.Dequeue();
                    }

                    NotifySend(dataToSend);
                }
            }
            catch (Exception exception)
            {
                ProcessException(exception);
            }
        }
    }
}
