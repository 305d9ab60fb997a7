/*
 * Wraps a connected socket in an asynchronous receive loop and a pooled, bounded asynchronous send
 * path. Received chunks go to subclasses through ReceivedBytes, and the end of the connection is
 * reported through Disconnected. Setup must run first: it checks out the receive buffer, feeds any
 * bytes already read, and starts the loop, where each completed receive calls ReceivedBytes and
 * then begins the next. Sends copy data into buffers checked out of the send pool, and each buffer
 * returns to the pool when its send completes or fails. Send failures and Disconnect record the
 * first error and close the socket under a lock; the pending receive then fails, and
 * receiveLoopEnded reports that recorded error and returns the receive buffer.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PlayerIOClient.Internal {
    internal abstract class Connection : MarshalByRefObject {
        /// <summary>
        /// Carries one pooled array as the async state of a send, so sentCallback can return
        /// exactly that array to the pool. Start stays 0 unless set elsewhere, so a fresh buffer
        /// offers its whole Length.
        /// </summary>
        public class SendBuffer {
            public readonly byte[] Buffer;
            public readonly int Length;
            public int Start;

            public SendBuffer(byte[] buffer) {
                this.Buffer = buffer;
                this.Length = buffer.Length;
            }
        }

        protected bool IsDebugEnabled = false;

        bool isConnected = false;
        SocketError? sendSocketError = null;
        string sendSocketErrorMessage = null;
        bool socketIsClosed = false;
        /// <summary>
        /// Limit on sends started but not yet completed; GetSendBuffer drops the connection once
        /// the count reaches it.
        /// </summary>
        int MaxOutstandingPackets = 200;

        Socket socket;
        EndPoint remoteEndPoint;
        AsyncCallback onReceiveCallback;
        public AsyncCallback onSentCallback;
        byte[] receiveBuffer;
        BufferPool sendBufferPool;
        BufferPool receiveBufferPool;
        int currentOutstandingPackets;

        public abstract void ReceivedBytes(byte[] buffer, int start, int count);
        public abstract void Disconnected(SocketError error, string message);

        /// <summary>
        /// Closes through the same path as a send failure, so the receive loop ends and
        /// Disconnected reports SocketError.Disconnecting.
        /// </summary>
        public void Disconnect() {
            handleSendError(SocketError.Disconnecting, null);
        }

        protected void LogDebug(string message) {
        }

        protected void LogWarn(string message, Exception e) {
        }

        public EndPoint RemoteEndpoint {
            get {
                return this.remoteEndPoint;
            }
        }

        static int errorCounter = 0; 
        static readonly string unattachedFromSocketMessage = string.Intern("Unattached From Socket");
        /// <summary>
        /// The counter is static and shared by every connection, so only the first three errors in
        /// the process are logged and reported. Each report runs on a thread-pool thread, and any
        /// exception it throws is swallowed.
        /// </summary>
        void saveError(string message, Exception e) {
            if (errorCounter++ < 3) {
                ThreadPool.QueueUserWorkItem((state) => {
                    try {
                        LogWarn(message, e);
                        PlayerIO.GetChannel().WriteError("PlayerIOClient.SocketLibrary", e.Message, Environment.MachineName, e.StackTrace, null);
                    } catch { }
                });
            }
        }

        public void Setup(BufferPool sendBufferPool, BufferPool receiveBufferPool, Socket socket, EndPoint remoteEndPoint) {
            this.Setup(sendBufferPool, receiveBufferPool, socket, remoteEndPoint, null, 0, 0);
        }

        /// <summary>
        /// initialBytes lets the caller pass bytes it has already read from the socket. They reach
        /// ReceivedBytes before the first BeginReceive, so data stays in order. An exception while
        /// handling them is logged, and the receive loop still starts.
        /// </summary>
        public void Setup(BufferPool sendBufferPool, BufferPool receiveBufferPool, Socket socket, EndPoint remoteEndPoint, byte[] initialBytes, int initialBytesStart, int initialBytesCount) {
            this.socket = socket;
            this.remoteEndPoint = remoteEndPoint;
            this.onReceiveCallback = new AsyncCallback(this.receiveCallback);
            this.onSentCallback = new AsyncCallback(this.sentCallback);
            this.sendBufferPool = sendBufferPool;
            this.receiveBufferPool = receiveBufferPool;

            this.isConnected = true;
            // One receive buffer is held for the whole connection and reused by every receive;
            // receiveLoopEnded returns it to the pool.
            this.receiveBuffer = receiveBufferPool.CheckoutBuffer();

            ConnectionSetup.SetKeepAlive(socket);
            socket.NoDelay = true;

            if (IsDebugEnabled) LogDebug("Connection setup from " + remoteEndPoint);

            if (initialBytes != null) {
                try {
                    this.ReceivedBytes(initialBytes, initialBytesStart, initialBytesCount);
                } catch (Exception e) {
                    saveError("Initial SocketConnection.ReceivedBytes ERROR: " + e.Message + ", Appdomain@ " + AppDomain.CurrentDomain.FriendlyName, e);
                }
            }

            this.startNextReceive();
        }

        /// <summary>
        /// A recorded send error or a cleared isConnected ends the loop here instead of starting
        /// another receive.
        /// </summary>
        void startNextReceive() {
            if (this.isConnected) {
                if (this.sendSocketError.HasValue) {
                    this.receiveLoopEnded(this.sendSocketError.Value, this.sendSocketErrorMessage);
                    return;
                }

                try {
                    SocketError error = SocketError.NotConnected;
                    // A synchronous failure comes back through the out error rather than as an
                    // exception; any exception that is thrown is reported as Fault.
                    this.socket.BeginReceive(this.receiveBuffer, 0, this.receiveBuffer.Length, SocketFlags.None, out error, this.onReceiveCallback, null);
                    if (error != SocketError.Success) {
                        this.receiveLoopEnded(error, null);
                    }
                } catch {
                    this.receiveLoopEnded(SocketError.Fault, null);
                }
            } else {
                this.receiveLoopEnded(SocketError.NotConnected, null);
            }
        }

        void receiveCallback(IAsyncResult ar) {
            SocketError errorCode = SocketError.NotConnected;
            int count = 0;
            if (this.isConnected) {
                try {
                    count = this.socket.EndReceive(ar, out errorCode);
                } catch {
                    count = 0;
                    errorCode = SocketError.Fault;
                }
            }

            // A zero-byte read means the peer closed the connection, so it ends the loop just as
            // an error does.
            if (count == 0 || errorCode != SocketError.Success) {
                this.receiveLoopEnded(errorCode, null);
                return;
            }
            this.Bandwidth.ReceivedBytes(count);
            try {
                // Subclasses read from the shared receive buffer, and the next receive overwrites
                // it, so they must copy any bytes they keep after this call. Their exceptions are
                // logged, and receiving goes on.
                this.ReceivedBytes(this.receiveBuffer, 0, count);
            }
            catch (Exception e) {
                saveError("SocketConnection.ReceivedBytes ERROR: " + e.Message + ", Appdomain: " + AppDomain.CurrentDomain.FriendlyName, e);
            }
            this.startNextReceive();
        }

        private void receiveLoopEnded(SocketError errorCode, string message) {
            // A failure from the send side closed the socket, so it is the reason, not the aborted
            // receive that followed.
            if (this.sendSocketError.HasValue) {
                errorCode = this.sendSocketError.Value;
                message = this.sendSocketErrorMessage;
            }
            this.isConnected = false;
            if (!this.socketIsClosed) {
                try {
                    this.socket.Shutdown(SocketShutdown.Both);
                    this.socket.Close();
                } catch { }
            }
            this.Bandwidth.Closed();
            try {
                this.Disconnected(errorCode, message);
            } catch { }
            if (IsDebugEnabled) LogDebug("Connection from " + remoteEndPoint + " was closed.");
            // The buffer goes back to the pool only after Disconnected has returned, so the
            // subclass handler has finished before the array is released.
            this.receiveBufferPool.ReturnBuffer(this.receiveBuffer);
            this.receiveBuffer = null;
            this.receiveBufferPool = null;
        }

        private SendBuffer GetSendBuffer() {
            // The buffer is counted as outstanding before the check. With 199 sends still pending,
            // the next call raises the count to 200, reaches MaxOutstandingPackets, closes the
            // connection with IOPending, and returns null so that SendBytes stops.
            if (Interlocked.Increment(ref this.currentOutstandingPackets) >= this.MaxOutstandingPackets) {
                if (IsDebugEnabled) LogDebug("Connection was dropped because there were too many outstanding packets");
                this.handleSendError(SocketError.IOPending, "too many outstanding packets");
                return null;
            }
            return new SendBuffer(this.sendBufferPool.CheckoutBuffer());
        }

        public void SendBytes(byte[] bytes) {
            this.SendBytes(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Splits the data over as many pooled buffers as needed. If pool buffers held 4096 bytes,
        /// a count of 10000 would go out as sends of 4096, 4096 and 1808. A null buffer ends the
        /// loop, and whatever is left is not sent.
        /// </summary>
        public void SendBytes(byte[] bytes, int start, int count) {
            while (count > 0) {
                SendBuffer buffer = this.GetSendBuffer();
                if (buffer == null) {
                    break;
                }
                int length = Math.Min(buffer.Length - buffer.Start, count);
                Array.Copy(bytes, start, buffer.Buffer, buffer.Start, length);
                this.Send(buffer, length);
                start += length;
                count -= length;
                if (count > 0 && IsDebugEnabled) LogDebug("Splitting message over multiple sends");
            }
        }

        /// <summary>
        /// Takes ownership of buffer. It goes back to the pool here if the send cannot start,
        /// otherwise in sentCallback once the send completes. Only the first count bytes, from
        /// offset 0, are sent.
        /// </summary>
        public void Send(SendBuffer buffer, int count) {
            if (this.isConnected) {
                this.Bandwidth.SentBytes(count);

                SocketError errorCode = SocketError.Fault;
                try {
                    this.socket.BeginSend(buffer.Buffer, 0, count, SocketFlags.None, out errorCode, this.onSentCallback, buffer);
                    if (errorCode != SocketError.Success) {
                        this.sendBufferPool.ReturnBuffer(buffer.Buffer);
                        this.handleSendError(errorCode, null);
                    }
                } catch (Exception e) {
                    this.sendBufferPool.ReturnBuffer(buffer.Buffer);
                    this.handleSendError(errorCode, e.Message);
                }
            } else {
                this.sendBufferPool.ReturnBuffer(buffer.Buffer);
            }
        }

        /// <summary>
        /// The outstanding slot and the buffer are released before the result is checked, so both
        /// are freed even when the connection is already down.
        /// </summary>
        void sentCallback(IAsyncResult ar) {
            Interlocked.Decrement(ref this.currentOutstandingPackets);
            SendBuffer state = (SendBuffer)ar.AsyncState;
            this.sendBufferPool.ReturnBuffer(state.Buffer);
            if (this.isConnected) {
                try {
                    SocketError errorCode;
                    this.socket.EndSend(ar, out errorCode);
                    if (errorCode != SocketError.Success) {
                        this.handleSendError(errorCode, null);
                    }
                } catch {
                    this.handleSendError(SocketError.Fault, null);
                }
            }
        }

        /// <summary>
        /// Only the first error is kept. Later calls do nothing once isConnected is false, so the
        /// reason reported is that of the earliest failure. The lock keeps two failing send
        /// callbacks from both passing the check.
        /// </summary>
        private void handleSendError(SocketError error, string message) {
            lock (this) {
                if (this.isConnected) {
                    this.isConnected = false;
                    this.sendSocketError = error;
                    this.sendSocketErrorMessage = message;

                    if (!this.socketIsClosed) {
                        this.socketIsClosed = true;
                        try {
                            this.socket.Shutdown(SocketShutdown.Both);
                            this.socket.Close();
                        } catch { }
                    }
                }
            }
        }

        Bandwith _bandwidth;
        /// <summary>
        /// Created on first access with a TimeSpan of one second; it is then updated on every
        /// receive and send and when the loop ends.
        /// </summary>
        public Bandwith Bandwidth {
            get {
                return this._bandwidth ?? (this._bandwidth = new BandwithMeasure(TimeSpan.FromSeconds(1)));
            }
        }
    }
}
