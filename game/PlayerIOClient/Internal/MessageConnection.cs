/*
 * Layers messages on Connection: incoming bytes are turned into messages by a deserializer picked
 * for the active protocol, and outgoing messages are encoded in that protocol's wire format and
 * sent through SendBytes. The protocol starts as Auto. It is set either by SendProtocolSelection
 * or from the first received data, which may be a protocol byte, a WebSocket upgrade request
 * answered with the matching handshake, or a plain HTTP request answered through GetHttpReply and
 * then closed. Encoded forms are cached on each Message, so a message sent over many connections
 * is encoded once per protocol.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Net.Sockets;
using System.Globalization;

namespace PlayerIOClient.Internal {
    internal abstract class MessageConnection : Connection {
        /// <summary>
        /// Runs once before the type is first used; on a big-endian machine the throw surfaces as a
        /// TypeInitializationException, and no connection of this type can be created.
        /// </summary>
        static MessageConnection() {
            if (!BitConverter.IsLittleEndian) {
                throw new Exception("You can't run the socket library on big endian machines: we only currently support running on little endian machines.");
            }
        }

        /// <summary>
        /// Set by setProtocol and null while the protocol is still Auto; only the three framed
        /// branches of ReceivedBytes use it.
        /// </summary>
        IMessageDeserializer deserializer;
        MessageSerializer serializer = new MessageSerializer();

        HTTP_REQUEST httpRequest;
        
        MessageProtcol _protocol = MessageProtcol.Auto;
        public MessageProtcol Protocol {
            get {
                return this._protocol; 
            }
        }

        /// <summary>
        /// Writes the protocol's enum value as one raw byte, the same byte a peer in Auto mode
        /// reads to pick its protocol. Only then does the local switch happen, so the byte itself
        /// goes out unframed. The switch counts as explicit, so OnAutoProtocolSelection is not
        /// called.
        /// </summary>
        public void SendProtocolSelection(MessageProtcol newProtocol) {
            this.SendBytes(new byte[] { (byte)newProtocol });
            this.setProtocol(newProtocol, false);
        }

        /// <summary>
        /// Binary reads with the serializer itself, while both WebSocket formats wrap it to handle
        /// their framing; Auto and Http leave the deserializer as it was.
        /// </summary>
        private void setProtocol(MessageProtcol newProtocol, bool isAutoSelection) { 
            this._protocol = newProtocol;
            switch (this._protocol) {
                case MessageProtcol.Binary: this.deserializer = this.serializer; break;
                case MessageProtcol.WebsocketRfc6544Binary: this.deserializer = new WebSocket6455Deserializer(this.serializer); break;
                case MessageProtcol.WebsocketV76Base64: this.deserializer = new WebSocketV76Deserializer(this.serializer); break;
            }
            if (isAutoSelection) this.OnAutoProtocolSelection(newProtocol);
        }

        /// <summary>
        /// Both WebSocket cases reuse the cached binary form when it exists. Otherwise Frame also
        /// fills SerializedCache_Binary through its out parameter, so a later Binary send of the
        /// same message needs no new encoding.
        /// </summary>
        public void Send(Message message) {
            Message.Serialized serializedMessage = null;
            switch (Protocol) {
                case MessageProtcol.WebsocketRfc6544Binary:
                    if (message.SerializedCache_Websocket6455Binary == null) {
                        using (BufferWriter bw = new BufferWriter()) {
                            if (message.SerializedCache_Binary == null) {
                                message.SerializedCache_Websocket6455Binary = WebSocket6455Deserializer.Frame(bw, message, this.serializer, out message.SerializedCache_Binary);
                            } else {
                                message.SerializedCache_Websocket6455Binary = WebSocket6455Deserializer.Frame(bw, message.SerializedCache_Binary);
                            }
                        }
                    }
                    serializedMessage = message.SerializedCache_Websocket6455Binary;
                    break;
                case MessageProtcol.WebsocketV76Base64:
                    if (message.SerializedCache_WebsocketV76Base64 == null) {
                        using (BufferWriter bw = new BufferWriter()) {
                            if (message.SerializedCache_Binary == null) {
                                message.SerializedCache_WebsocketV76Base64 = WebSocketV76Deserializer.Frame(bw, message, this.serializer, out message.SerializedCache_Binary);
                            } else {
                                message.SerializedCache_WebsocketV76Base64 = WebSocketV76Deserializer.Frame(bw, message.SerializedCache_Binary);
                            }
                        }
                    }
                    serializedMessage = message.SerializedCache_WebsocketV76Base64;
                    break;
                case MessageProtcol.Binary:
                    if (message.SerializedCache_Binary == null) {
                        using (BufferWriter bw = new BufferWriter()) {
                            this.serializer.Serialize(message, bw);
                            message.SerializedCache_Binary = new Message.Serialized(bw.GetBytes());
                        }
                    }
                    serializedMessage = message.SerializedCache_Binary;
                    break;
                case MessageProtcol.Auto: throw new Exception("You can't send from a connection with Auto Protocol. First set the protcol to the desired type.");
            }
            // The cached slice may be shared across connections; SendBytes copies it into pool
            // buffers, so sending leaves the cache unchanged.
            this.SendBytes(serializedMessage.Array, serializedMessage.Start, serializedMessage.Count);

        }

        public override void ReceivedBytes(byte[] buffer, int start, int count) {
            switch (Protocol) {
                case MessageProtcol.Binary:
                case MessageProtcol.WebsocketRfc6544Binary:
                case MessageProtcol.WebsocketV76Base64:
                    // Any exception from the deserializer is logged and closes the connection
                    // through Disconnect, so it does not reach the receive loop's handler in
                    // Connection.
                    try {
                        this.deserializer.Deserialize(buffer, start, count, this);
                    } catch (Exception e) {
                        LogWarn("Unhandled exception while deserializing message from client@" + RemoteEndpoint + ", disconnecting.", e);
                        this.Disconnect();
                    }
                    break;

                // Only the first chunk is inspected. Its first byte names the protocol, and any
                // remaining bytes are parsed again under the chosen protocol. Once an HTTP request
                // has begun, later chunks go on as Http.
                case MessageProtcol.Auto:
                    var selectedProtocol = this.httpRequest != null ? MessageProtcol.Http : (MessageProtcol)buffer[0];
                    switch (selectedProtocol) {
                        case MessageProtcol.Binary:
                        case MessageProtcol.WebsocketRfc6544Binary:
                        case MessageProtcol.WebsocketV76Base64:
                            this.setProtocol(selectedProtocol, true);
                            // For a 10-byte chunk whose first byte names Binary, the protocol is
                            // set and the other 9 bytes, from start+1, are parsed again through
                            // the Binary branch. A 1-byte chunk only sets the protocol.
                            if (count > 1) this.ReceivedBytes(buffer, start + 1, count - 1);
                            break;
                            
                        case MessageProtcol.Http:
                            if (this.httpRequest == null) this.httpRequest = new HTTP_REQUEST();
                            // While AddBytes returns false, the request is not yet complete. The
                            // bytes stay in httpRequest, and the next chunk comes back here
                            // because httpRequest is no longer null.
                            if (this.httpRequest.AddBytes(buffer, start, count)) {
                                string upgradeVal = "";
                                var reqHeaders = this.httpRequest.Headers;
                                // Header keys are looked up in lower case, and the upgrade value
                                // is compared case-insensitively, so an Upgrade: WebSocket header
                                // also matches.
                                if (this.httpRequest.Headers.TryGetValue("upgrade", out upgradeVal) && string.Compare(upgradeVal, "websocket", true) == 0) {
                                    // UTF8Encoding(false) writes no byte-order mark, so the status
                                    // line is the first thing the client receives.
                                    using (var result = new MemoryStream(2048))
                                    using (var rw = new StreamWriter(result, new UTF8Encoding(false))) {
                                        rw.WriteLine("HTTP/1.1 101 WebSocket Protocol Handshake");
                                        rw.WriteLine("Upgrade: websocket");
                                        rw.WriteLine("Connection: Upgrade");
                                        if (reqHeaders.ContainsKey("origin")) rw.WriteLine("Sec-WebSocket-Origin: " + reqHeaders["origin"]);

                                        rw.WriteLine("Sec-WebSocket-Location: ws://" + reqHeaders["host"] + httpRequest.Resource);
                                        string protocol = null;
                                        if (reqHeaders.TryGetValue("sec-websocket-protocol", out protocol)) rw.WriteLine("Sec-WebSocket-Protocol: " + protocol);
                                        // A sec-websocket-key header marks an RFC 6455 client. The
                                        // accept value is the base64 SHA-1 of the key joined with
                                        // the fixed GUID, and the blank line ends the headers.
                                        if (reqHeaders.ContainsKey("sec-websocket-key")) {
                                            string concatVal = reqHeaders["sec-websocket-key"] + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";
                                            string acceptVal = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.UTF8.GetBytes(concatVal)));
                                            rw.WriteLine("Sec-WebSocket-Accept: " + acceptVal);
                                            rw.WriteLine("");
                                            rw.Flush();

                                            setProtocol(MessageProtcol.WebsocketRfc6544Binary, true);
                                        } else {
                                            rw.WriteLine("");
                                            rw.Flush();
                                            var keyChallengeBytes = new byte[16];
                                            this.httpRequest.Body.Read(keyChallengeBytes, 8, 8);
                                            this.addKeyBytes(keyChallengeBytes, 0, reqHeaders["sec-websocket-key1"]);
                                            this.addKeyBytes(keyChallengeBytes, 4, reqHeaders["sec-websocket-key2"]);
                                            var challengeResponse = MD5.Create().ComputeHash(keyChallengeBytes);
                                            result.Write(challengeResponse, 0, challengeResponse.Length);

                                            setProtocol(MessageProtcol.WebsocketV76Base64, true);
                                        }
                                        // The protocol was already switched above, so the bytes
                                        // that arrive after this handshake are read as WebSocket
                                        // frames.
                                        this.SendBytes(result.ToArray());
                                    }
                                } else {
                                    // With a null reply nothing is sent, but the connection is
                                    // still closed below.
                                    var reply = this.GetHttpReply(this.httpRequest);
                                    if (reply != null) {
                                        using (var result = new MemoryStream(2048))
                                        using (var rw = new StreamWriter(result)) {
                                            rw.WriteLine("HTTP/1.1 200 OK");
                                            // These fixed headers overwrite any of the same name
                                            // that GetHttpReply set. Content-Length counts the
                                            // bytes of Content, for example 512 for a 512-byte
                                            // array.
                                            reply.Headers["Cache-Control"] = "private";
                                            reply.Headers["Content-Type"] = reply.ContentType;
                                            reply.Headers["Server"] = "GameServer";
                                            reply.Headers["Connection"] = "close";
                                            reply.Headers["Date"] = DateTime.UtcNow.ToString("R", CultureInfo.InvariantCulture);
                                            reply.Headers["Content-Length"] = reply.Content.Length.ToString();
                                            foreach (var header in reply.Headers) {
                                                rw.Write(header.Key);
                                                rw.Write(": ");
                                                rw.WriteLine(header.Value);
                                            }
                                            rw.WriteLine();
                                            rw.Flush();
                                            result.Write(reply.Content, 0, reply.Content.Length);
                                            this.SendBytes(result.ToArray());
                                        }
                                    }
                                    this.Disconnect();
                                }
                            }
                            break;

                        default:
                            // A first byte with any other value drops the chunk and leaves the
                            // protocol at Auto, so the next chunk is inspected again.
                            return;
                    }
                    break;
            }

        }

        /// <summary>
        /// Turns one key header into a big-endian 32-bit number: all its digits read as one
        /// integer, divided by its count of spaces. For "12 34 5", the digits give 12345 and there
        /// are 2 spaces, so 6172 is written as 00 00 18 1C at position. A key with no spaces throws
        /// DivideByZeroException, and one with no digits makes Int64.Parse throw.
        /// </summary>
        void addKeyBytes(byte[] keyChallengeBytes, int position, string key) {
            var keyChars = key.ToCharArray();
            var number = Int64.Parse(new string(Array.FindAll(keyChars, (char c) => c >= '0' && c <= '9')));
            var spaces = Array.FindAll(keyChars, (char c) => c == ' ').Length;
            var target = (int)(number / spaces);
            var bigend = BitConverter.GetBytes(target);
            if (BitConverter.IsLittleEndian) Array.Reverse(bigend);
            Array.Copy(bigend, 0, keyChallengeBytes, position, 4);
        }

        /// <summary>
        /// Called only for protocols chosen inside ReceivedBytes, never for SendProtocolSelection.
        /// </summary>
        public virtual void OnAutoProtocolSelection(MessageProtcol selectedProtocol) { }

        /// <summary>
        /// The default of null answers a plain HTTP request with no response before the connection
        /// is closed.
        /// </summary>
        public virtual HTTP_RESPONSE GetHttpReply(HTTP_REQUEST request) {
            return null;
        }

        /// <summary>
        /// Receives each whole message that the deserializer reads.
        /// </summary>
        public abstract void OnMessage(Message message);
    }
}
