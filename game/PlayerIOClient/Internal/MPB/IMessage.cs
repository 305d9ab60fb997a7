namespace PlayerIOClient.Internal.MPB {
	/// <summary>
	/// A message of the wire format. CalculateSize caches its count against sizeCacheId, so one
	/// Serialize pass counts each nested message once.
	/// </summary>
	public interface IMessage {
		void Serialize(Writer writer, object sizeCacheId);
		void Deserialize(Reader reader);
		int CalculateSize(object sizeCacheId);
	}

	/// <summary>
	/// The four wire types, with their numbers in the tag's low three bits.
	/// </summary>
	public enum WireType {
		Varint = 0,
		Fixed64 = 1,
		LengthDelimited = 2,
		Fixed32 = 5,
	}

	public static class ProtocolErrors {
		public class ProtocolViolationException : System.Exception {
			public ProtocolViolationException(int fieldId, string name) : base("Protocol violation in field " + fieldId + " (" + name + ")") {
			}
		}
	}
}
