/*
 * Computes how many bytes each Writer call emits, so that CalculateSize can work out a length
 * prefix before any byte of the message is written.
 */
using System.Text;

namespace PlayerIOClient.Internal.MPB {
	/// <summary>
	/// Encoded sizes, in bytes, of the values that Writer writes.
	/// </summary>
	public static class WireFormat {
		public static int GetVarintSize(ulong value) {
			int size = 1;
			// Each byte carries 7 bits: 300 is at least 128, so 2 bytes; 300 >> 7 is 2, which is
			// below 128, so the count stays at 2.
			while(value >= 0x80) {
				value >>= 7;
				size++;
			}
			return size;
		}

		public static int GetTagSize(int fieldId) {
			// The wire type fills only the low three bits, so it never changes the size: fieldId
			// 15 gives 120 and 1 byte, 16 gives 128 and 2 bytes.
			return GetVarintSize((ulong)fieldId << 3);
		}

		/// <summary>
		/// A negative int32 is sign-extended to 64 bits, so it always takes 10 bytes.
		/// </summary>
		public static int GetInt32Size(int value) {
			return GetVarintSize((ulong)(long)value);
		}

		public static int GetUInt32Size(uint value) {
			return GetVarintSize(value);
		}

		public static int GetInt64Size(long value) {
			return GetVarintSize((ulong)value);
		}

		public static int GetBoolSize(bool value) {
			return 1;
		}

		public static int GetFloatSize(float value) {
			return 4;
		}

		public static int GetDoubleSize(double value) {
			return 8;
		}

		public static int GetStringSize(string value) {
			int length = Encoding.UTF8.GetByteCount(value);
			return GetVarintSize((ulong)length) + length;
		}

		public static int GetBytesSize(byte[] value) {
			return GetVarintSize((ulong)value.Length) + value.Length;
		}

		public static int GetMessageSize(IMessage message, object sizeCacheId) {
			// The same sizeCacheId is passed on, so a count already made for this nested message
			// is reused.
			int length = message.CalculateSize(sizeCacheId);
			return GetVarintSize((ulong)length) + length;
		}
	}
}
