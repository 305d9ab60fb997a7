/*
 * Encodes Messages into the binary format and decodes a received byte stream back into Messages
 * for a MessageConnection. Serialize first builds the body in a scratch BufferWriter, because the
 * length prefix needs the body's size; the second overload wraps the result as a
 * Message.Serialized. Deserialize keeps leftover bytes in pending between calls, so each incoming
 * stream needs its own instance. The WebSocket deserializers feed it unwrapped payloads and reuse
 * its Append.
 */
using System;
using System.IO;
using System.Text;

namespace PlayerIOClient.Internal {
    /// <summary>
    /// The binary format: each message is a 4-byte little-endian length of the rest, the type as a
    /// string, then each value as a type byte and its little-endian bytes. Strings (UTF-8) and byte
    /// arrays follow a 4-byte length. A partial message is kept until the rest arrives.
    /// </summary>
    internal class MessageSerializer : IMessageDeserializer {
        /// <summary>
        /// Each value's position in this list is its byte on the wire, String 0 through ByteArray
        /// 8, so reordering it changes the format.
        /// </summary>
        enum ValueType : byte { String, Int, UInt, Long, ULong, Float, Double, Bool, ByteArray }

        /// <summary>
        /// Starts empty and holds the bytes of an unfinished message between calls.
        /// </summary>
        byte[] pending = new byte[0];

        public void Serialize(Message message, BufferWriter writer) {
            using (var body = new BufferWriter()) {
                writeBytes(body, Encoding.UTF8.GetBytes(message.Type));
                for (int i = 0; i < message.Count; i++) {
                    // The match uses the value's runtime type, so a value of any other type, such
                    // as short, byte or char, falls to default and throws.
                    switch (message[i]) {
                        case string value: body.WriteByte((byte)ValueType.String); writeBytes(body, Encoding.UTF8.GetBytes(value)); break;
                        case int value: body.WriteByte((byte)ValueType.Int); body.Write(BitConverter.GetBytes(value)); break;
                        case uint value: body.WriteByte((byte)ValueType.UInt); body.Write(BitConverter.GetBytes(value)); break;
                        case long value: body.WriteByte((byte)ValueType.Long); body.Write(BitConverter.GetBytes(value)); break;
                        case ulong value: body.WriteByte((byte)ValueType.ULong); body.Write(BitConverter.GetBytes(value)); break;
                        case float value: body.WriteByte((byte)ValueType.Float); body.Write(BitConverter.GetBytes(value)); break;
                        case double value: body.WriteByte((byte)ValueType.Double); body.Write(BitConverter.GetBytes(value)); break;
                        // One byte, 1 or 0; read treats any nonzero byte as true.
                        case bool value: body.WriteByte((byte)ValueType.Bool); body.WriteByte(value ? (byte)1 : (byte)0); break;
                        case byte[] value: body.WriteByte((byte)ValueType.ByteArray); writeBytes(body, value); break;
                        default: throw new ArgumentException("Messages can't hold a value of type " + (message[i] == null ? "null" : message[i].GetType().Name));
                    }
                }
                // Example: type "hi" with the int 5 gives a body of 4 + 2 bytes for the type plus
                // 1 + 4 for the value, 11 in all, so the prefix is 11 and the whole message is 15
                // bytes.
                writer.Write(BitConverter.GetBytes((int)body.Length));
                // The body is copied in after the 4-byte prefix.
                body.WriteTo(writer);
            }
        }

        public Message.Serialized Serialize(Message message) {
            using (var writer = new BufferWriter()) {
                this.Serialize(message, writer);
                return new Message.Serialized(writer.GetBytes());
            }
        }

        static void writeBytes(BufferWriter writer, byte[] bytes) {
            writer.Write(BitConverter.GetBytes(bytes.Length));
            writer.Write(bytes);
        }

        /// <summary>
        /// Throws on a negative length or an unknown type byte; MessageConnection then disconnects.
        /// </summary>
        public void Deserialize(byte[] buffer, int start, int count, MessageConnection connection) {
            this.pending = Append(this.pending, buffer, start, count);
            while (this.pending.Length >= 4) {
                int length = BitConverter.ToInt32(this.pending, 0);
                if (length < 0) throw new InvalidDataException("Negative message length " + length);
                // Not all of this message has arrived; pending is kept as it is and the next call
                // appends to it.
                if (this.pending.Length - 4 < length) return;
                // The stream covers exactly this message's bytes, so read's loop ends at the
                // message's end.
                var message = read(new BinaryReader(new MemoryStream(this.pending, 4, length)));
                // Cut before OnMessage runs, so the next loop pass starts at the following
                // message.
                this.pending = this.pending[(4 + length)..];
                connection.OnMessage(message);
            }
        }

        static Message read(BinaryReader reader) {
            var message = new Message(Encoding.UTF8.GetString(readBytes(reader)));
            // Values are read until the message's bytes run out; a value cut off midway makes
            // BinaryReader throw EndOfStreamException.
            while (reader.BaseStream.Position < reader.BaseStream.Length) {
                switch ((ValueType)reader.ReadByte()) {
                    case ValueType.String: message.Add(Encoding.UTF8.GetString(readBytes(reader))); break;
                    case ValueType.Int: message.Add(reader.ReadInt32()); break;
                    case ValueType.UInt: message.Add(reader.ReadUInt32()); break;
                    case ValueType.Long: message.Add(reader.ReadInt64()); break;
                    case ValueType.ULong: message.Add(reader.ReadUInt64()); break;
                    case ValueType.Float: message.Add(reader.ReadSingle()); break;
                    case ValueType.Double: message.Add(reader.ReadDouble()); break;
                    case ValueType.Bool: message.Add(reader.ReadByte() != 0); break;
                    case ValueType.ByteArray: message.Add(readBytes(reader)); break;
                    default: throw new InvalidDataException("Unknown value type in message " + message.Type);
                }
            }
            return message;
        }

        static byte[] readBytes(BinaryReader reader) {
            int length = reader.ReadInt32();
            // The length must fit in the bytes left in this message, so a bad length fails before
            // any array is allocated.
            if (length < 0 || length > reader.BaseStream.Length - reader.BaseStream.Position) throw new InvalidDataException("Bad length " + length);
            return reader.ReadBytes(length);
        }

        /// <summary>
        /// The bytes kept from earlier calls followed by the new ones.
        /// </summary>
        internal static byte[] Append(byte[] pending, byte[] buffer, int start, int count) {
            // Each call allocates a new array holding both parts; neither input array is changed.
            var all = new byte[pending.Length + count];
            Buffer.BlockCopy(pending, 0, all, 0, pending.Length);
            Buffer.BlockCopy(buffer, start, all, pending.Length, count);
            return all;
        }
    }

    /// <summary>
    /// A growable byte writer.
    /// </summary>
    internal class BufferWriter : MemoryStream {
        /// <summary>
        /// ToArray copies only the bytes written, not the stream's spare capacity.
        /// </summary>
        public byte[] GetBytes() {
            return this.ToArray();
        }
    }
}
