/*
 * Unwraps and wraps the two WebSocket framings a MessageConnection can use, with the binary
 * MessageSerializer encoding the messages inside. Each Deserialize appends the new chunk to its
 * own pending bytes, cuts out every complete frame, and hands the payload to the shared
 * serializer, which may itself keep a partial message across frames. The Frame overloads go the
 * other way: they serialize a message, return its plain binary form through out, and append the
 * framed bytes to the given BufferWriter.
 */
using System;
using System.IO;
using System.Text;

namespace PlayerIOClient.Internal {
    /// <summary>
    /// Reads RFC 6455 frames (masked or not, 7, 16 or 64-bit lengths, split across chunks) and passes
    /// the payloads of data frames to the binary serializer. A close frame disconnects.
    /// </summary>
    internal class WebSocket6455Deserializer : IMessageDeserializer {
        readonly MessageSerializer serializer;
        byte[] pending = new byte[0];

        public WebSocket6455Deserializer(MessageSerializer serializer) {
            this.serializer = serializer;
        }

        public void Deserialize(byte[] buffer, int start, int count, MessageConnection connection) {
            this.pending = MessageSerializer.Append(this.pending, buffer, start, count);
            while (this.pending.Length >= 2) {
                // The opcode is the low four bits of the first byte; the FIN and reserved bits are
                // not read.
                int opcode = this.pending[0] & 0x0F;
                bool masked = (this.pending[1] & 0x80) != 0;
                long length = this.pending[1] & 0x7F;
                int header = 2;
                if (length >= 126) {
                    // A value of 126 means a 16-bit length in bytes 2 and 3, and 127 means a
                    // 64-bit length in bytes 2 to 9, most significant byte first.
                    header = length == 126 ? 4 : 10;
                    if (this.pending.Length < header) return;
                    length = 0;
                    // Example: bytes 0x81 0x7E 0x01 0x00 give length 256 with a 4-byte header.
                    for (int i = 2; i < header; i++) length = length << 8 | this.pending[i];
                    // A 64-bit length with its top bit set shifts into a negative long and is
                    // rejected; the cap keeps header plus length within int range.
                    if (length < 0 || length > int.MaxValue - 14) throw new InvalidDataException("Frame too long: " + length);
                }
                // The 4-byte mask key sits right after the length bytes and adds to the header.
                int mask = header;
                if (masked) header += 4;
                if (this.pending.Length < header + length) return;
                var payload = new byte[length];
                for (int i = 0; i < length; i++) {
                    // Payload byte i is XORed with key byte i % 4; unmasked bytes pass through
                    // unchanged.
                    payload[i] = (byte)(this.pending[header + i] ^ (masked ? this.pending[mask + i % 4] : 0));
                }
                // The frame is cut from pending before it is acted on.
                this.pending = this.pending[(header + (int)length)..];
                if (opcode == 8) {
                    // Returning here leaves any bytes after the close frame unread in pending.
                    connection.Disconnect();
                    return;
                }
                // Only opcodes 0, 1 and 2 (continuation, text and binary) reach the serializer;
                // any other frame, such as a ping, is dropped.
                if (opcode <= 2) this.serializer.Deserialize(payload, 0, payload.Length, connection);
            }
        }

        public static Message.Serialized Frame(BufferWriter bw, Message message, MessageSerializer serializer, out Message.Serialized binary) {
            binary = serializer.Serialize(message);
            return Frame(bw, binary);
        }

        /// <summary>
        /// One unmasked binary frame (0x82) holding the serialized message.
        /// </summary>
        public static Message.Serialized Frame(BufferWriter bw, Message.Serialized binary) {
            bw.WriteByte(0x82);
            // Example: a 300-byte message is written as 0x82, 126, 0x01, 0x2C and then the 300
            // bytes.
            if (binary.Count < 126) {
                bw.WriteByte((byte)binary.Count);
            } else if (binary.Count <= 0xFFFF) {
                bw.WriteByte(126);
                bw.WriteByte((byte)(binary.Count >> 8));
                bw.WriteByte((byte)binary.Count);
            } else {
                bw.WriteByte(127);
                // Eight bytes, most significant first; Count is an int, so the top four are always
                // zero.
                for (int shift = 56; shift >= 0; shift -= 8) bw.WriteByte((byte)((long)binary.Count >> shift));
            }
            bw.Write(binary.Array, binary.Start, binary.Count);
            // Returns everything bw holds, including any bytes that were in it before this call.
            return new Message.Serialized(bw.GetBytes());
        }
    }

    /// <summary>
    /// Reads draft-76 frames: 0x00, the base64 text of a binary message, 0xFF.
    /// </summary>
    internal class WebSocketV76Deserializer : IMessageDeserializer {
        readonly MessageSerializer serializer;
        byte[] pending = new byte[0];

        public WebSocketV76Deserializer(MessageSerializer serializer) {
            this.serializer = serializer;
        }

        public void Deserialize(byte[] buffer, int start, int count, MessageConnection connection) {
            this.pending = MessageSerializer.Append(this.pending, buffer, start, count);
            int end;
            // Base64 text is ASCII and never holds byte 0xFF, so the first 0xFF found ends a
            // frame.
            while ((end = Array.IndexOf(this.pending, (byte)0xFF)) >= 0) {
                // The start byte is checked only once a whole frame has arrived.
                if (this.pending[0] != 0x00) throw new InvalidDataException("A frame must start with 0x00");
                // Text that isn't valid base64 makes FromBase64String throw a FormatException.
                var binary = Convert.FromBase64String(Encoding.ASCII.GetString(this.pending, 1, end - 1));
                this.pending = this.pending[(end + 1)..];
                this.serializer.Deserialize(binary, 0, binary.Length, connection);
            }
        }

        public static Message.Serialized Frame(BufferWriter bw, Message message, MessageSerializer serializer, out Message.Serialized binary) {
            binary = serializer.Serialize(message);
            return Frame(bw, binary);
        }

        public static Message.Serialized Frame(BufferWriter bw, Message.Serialized binary) {
            bw.WriteByte(0x00);
            bw.Write(Encoding.ASCII.GetBytes(Convert.ToBase64String(binary.Array, binary.Start, binary.Count)));
            bw.WriteByte(0xFF);
            return new Message.Serialized(bw.GetBytes());
        }
    }
}
