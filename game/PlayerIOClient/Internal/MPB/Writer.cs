using System;
using System.IO;
using System.Text;

namespace PlayerIOClient.Internal.MPB {
	/// <summary>
	/// Writes the wire format to a stream: varints, little-endian fixed32 and fixed64, and
	/// length-delimited strings, bytes and nested messages.
	/// </summary>
	public class Writer {
		private Stream stream;

		public Writer(Stream stream) {
			this.stream = stream;
		}

		public void WriteTag(int fieldId, WireType wireType) {
			WriteVarint(((ulong)fieldId << 3) | (ulong)wireType);
		}

		public void WriteVarint(ulong value) {
			while(value >= 0x80) {
				stream.WriteByte((byte)(value | 0x80));
				value >>= 7;
			}
			stream.WriteByte((byte)value);
		}

		public void WriteInt32(int value) {
			WriteVarint((ulong)(long)value);
		}

		public void WriteUInt32(uint value) {
			WriteVarint(value);
		}

		public void WriteInt64(long value) {
			WriteVarint((ulong)value);
		}

		public void WriteBool(bool value) {
			WriteVarint(value ? 1UL : 0UL);
		}

		public void WriteFloat(float value) {
			stream.Write(BitConverter.GetBytes(value), 0, 4);
		}

		public void WriteDouble(double value) {
			stream.Write(BitConverter.GetBytes(value), 0, 8);
		}

		public void WriteString(string value) {
			WriteBytes(Encoding.UTF8.GetBytes(value));
		}

		public void WriteBytes(byte[] value) {
			WriteVarint((ulong)value.Length);
			stream.Write(value, 0, value.Length);
		}

		/// <summary>
		/// The length prefix comes from CalculateSize with the same sizeCacheId, so the count made
		/// for the enclosing message is reused.
		/// </summary>
		public void WriteMessage(IMessage message, object sizeCacheId) {
			WriteVarint((ulong)message.CalculateSize(sizeCacheId));
			message.Serialize(this, sizeCacheId);
		}
	}
}
