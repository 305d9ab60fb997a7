using System.IO;

namespace PlayerIOClient.Internal.MPB {
	public static class Serializer {
		public static byte[] Serialize(IMessage message) {
			using(var stream = new MemoryStream()) {
				message.Serialize(new Writer(stream), new object());
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Reads a message from the rest of the stream.
		/// </summary>
		public static T Deserialize<T>(Stream stream) where T : IMessage, new() {
			T message = new T();
			message.Deserialize(new Reader(stream));
			return message;
		}
	}
}
