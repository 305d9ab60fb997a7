/*
 * Decodes the tagged wire format from a stream, one value per call. Callers loop on ReadHeader,
 * then call the typed read that matches the field or Skip for a field they don't know. Position
 * counts every byte consumed, and limit bounds it, so ReadMessage can confine a nested message's
 * Deserialize to its own length and then check that it stopped exactly there. A stream that ends
 * inside a value throws EndOfStreamException.
 */
using System;
using System.IO;
using System.Text;

namespace PlayerIOClient.Internal.MPB {
	/// <summary>
	/// Reads the wire format from a stream. ReadHeader is false at the end of the current message:
	/// the end of the stream, or the end of the nested message that ReadMessage is reading.
	/// </summary>
	public class Reader {
		private Stream stream;
		/// <summary>
		/// Bytes consumed by this reader, counted here rather than taken from the stream, so the
		/// stream never has to seek.
		/// </summary>
		private long position;
		/// <summary>
		/// No bound at the top level; ReadMessage narrows it while a nested message is read.
		/// </summary>
		private long limit = long.MaxValue;

		public Reader(Stream stream) {
			this.stream = stream;
		}

		public bool ReadHeader(out int fieldId, out WireType wireType) {
			fieldId = 0;
			wireType = WireType.Varint;
			if(position >= limit) {
				return false;
			}
			int first = stream.ReadByte();
			if(first < 0) {
				return false;
			}
			position++;
			ulong tag = (ulong)first;
			if(first >= 0x80) {
				// Example: tag bytes 0x88 0x01 give 0x08 | (1 << 7) = 136, so fieldId 17 and wire
				// type 0.
				tag = (tag & 0x7F) | (ReadVarint() << 7);
			}
			fieldId = (int)(tag >> 3);
			wireType = (WireType)(tag & 7);
			return true;
		}

		public ulong ReadVarint() {
			ulong value = 0;
			// At most ten bytes (shifts 0 to 63); a tenth byte that still has its high bit set
			// throws below.
			for(int shift = 0; shift < 64; shift += 7) {
				byte b = readByte();
				value |= (ulong)(b & 0x7F) << shift;
				if(b < 0x80) {
					return value;
				}
			}
			throw new InvalidDataException("Malformed varint");
		}

		public int ReadInt32() {
			// The cast keeps the low 32 bits, so a negative int written as ten sign-extended bytes
			// reads back as itself: -1 arrives as ulong.MaxValue and becomes -1.
			return (int)ReadVarint();
		}

		public uint ReadUInt32() {
			return (uint)ReadVarint();
		}

		public long ReadInt64() {
			return (long)ReadVarint();
		}

		public bool ReadBool() {
			return ReadVarint() != 0;
		}

		public float ReadFloat() {
			return BitConverter.ToSingle(readBytes(4), 0);
		}

		public double ReadDouble() {
			return BitConverter.ToDouble(readBytes(8), 0);
		}

		public string ReadString() {
			return Encoding.UTF8.GetString(ReadBytes());
		}

		public byte[] ReadBytes() {
			return readBytes(readLength());
		}

		/// <summary>
		/// Reads a length-delimited message into message and returns it. Inside, ReadHeader stops at
		/// the message's end.
		/// </summary>
		public T ReadMessage<T>(T message) where T : IMessage {
			int length = readLength();
			long end = position + length;
			long outer = limit;
			limit = end;
			message.Deserialize(this);
			// Deserialize stops when ReadHeader reaches limit; a last value that ran past the end
			// leaves position beyond it and is caught here.
			if(position != end) {
				throw new InvalidDataException("Nested message overruns its length");
			}
			limit = outer;
			return message;
		}

		public void Skip(int fieldId, WireType wireType) {
			switch(wireType) {
				case WireType.Varint: ReadVarint(); break;
				case WireType.Fixed64: readBytes(8); break;
				case WireType.Fixed32: readBytes(4); break;
				// readLength has already checked that the skipped bytes fit inside the current
				// limit.
				case WireType.LengthDelimited: readBytes(readLength()); break;
				default: throw new ProtocolErrors.ProtocolViolationException(fieldId, "unknown wire type " + (int)wireType);
			}
		}

		private int readLength() {
			ulong length = ReadVarint();
			// Example: with limit 20 and position 15, a length of 10 would end at 25 and throws.
			if(length > int.MaxValue || position + (long)length > limit) {
				throw new InvalidDataException("Length " + length + " runs past the end of the message");
			}
			return (int)length;
		}

		private byte readByte() {
			int b = stream.ReadByte();
			if(b < 0) {
				throw new EndOfStreamException();
			}
			position++;
			return (byte)b;
		}

		private byte[] readBytes(int count) {
			byte[] buffer = new byte[count];
			int read = 0;
			while(read < count) {
				int n = stream.Read(buffer, read, count - read);
				if(n <= 0) {
					throw new EndOfStreamException();
				}
				read += n;
			}
			position += count;
			return buffer;
		}
	}
}
