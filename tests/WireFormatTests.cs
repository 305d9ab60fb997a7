using System.Collections.Generic;
using System.IO;
using PlayerIOClient.Internal.MPB;
using Xunit;
using static PlayerIOClient.Internal.PlayerIOService;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class WireFormatTests {
	static T RoundTrip<T>(IMessage message) where T : IMessage, new() {
		return Serializer.Deserialize<T>(new MemoryStream(Serializer.Serialize(message)));
	}

	[Fact]
	public void MessagesEncodeAsTheCommentsSay() {
		// The expected bytes are the protobuf tag followed by the payload. For "abc" that is the
		// tag, the length 3, and then the three characters.
		Assert.Equal(new byte[] { 0x0A, 0x03, 0x61, 0x62, 0x63 }, Serializer.Serialize(new ConnectArgs() { GameId = "abc" }));
		Assert.Equal(new byte[] { 0x10, 0xF8, 0x3F }, Serializer.Serialize(new ServerEndpoint() { Port = 8184 }));
	}

	[Fact]
	public void ValueObjectRoundTripsEveryScalarType() {
		var value = new ValueObject() { Int = -5, UInt = 4000000000, Long = -1234567890123L, Float = 1.5f, Double = -2.25, ByteArray = new byte[] { 1, 0, 255 } };
		byte[] bytes = Serializer.Serialize(value);
		// A negative int is sign-extended to 64 bits, so -5 takes its tag plus ten varint bytes.
		Assert.Equal(new byte[] { 0x18, 0xFB, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x01 }, bytes[0..11]);
		// CalculateSize must match the serialized length exactly.
		Assert.Equal(bytes.Length, value.CalculateSize(new object()));
		var read = RoundTrip<ValueObject>(value);
		Assert.Equal(-5, read.Int);
		Assert.Equal(4000000000u, read.UInt);
		Assert.Equal(-1234567890123L, read.Long);
		Assert.Equal(1.5f, read.Float);
		Assert.Equal(-2.25, read.Double);
		Assert.Equal(new byte[] { 1, 0, 255 }, read.ByteArray);
	}

	[Fact]
	public void NestedListsRoundTrip() {
		var output = new ListRoomsOutput() { Rooms = new List<RoomInfoMessage>() {
			new RoomInfoMessage() { Id = "a", RoomType = "t", OnlineUsers = 3, RoomData = new List<KeyValue>() { new KeyValue() { Key = "k", Value = "v" }, new KeyValue() { Key = "x", Value = "y" } } },
			new RoomInfoMessage() { Id = "b" },
		} };
		var read = RoundTrip<ListRoomsOutput>(output);
		Assert.Equal(2, read.Rooms.Count);
		Assert.Equal("t", read.Rooms[0].RoomType);
		Assert.Equal(3, read.Rooms[0].OnlineUsers);
		Assert.Equal("y", read.Rooms[0].RoomData[1].Value);
		Assert.Equal("b", read.Rooms[1].Id);
		// A room sent without RoomData reads back with null, not an empty list.
		Assert.Null(read.Rooms[1].RoomData);
	}

	[Fact]
	public void UnknownFieldsAreSkippedAndWrongWireTypesThrow() {
		// Field 9 as varint, fixed64, fixed32 and length-delimited, then GameId "abc".
		var unknown = new byte[] { 0x48, 0x96, 0x01, 0x49, 1, 2, 3, 4, 5, 6, 7, 8, 0x4D, 1, 2, 3, 4, 0x4A, 0x02, 9, 9, 0x0A, 0x03, 0x61, 0x62, 0x63 };
		// Each unknown field is skipped according to the length rule of its wire type.
		Assert.Equal("abc", Serializer.Deserialize<ConnectArgs>(new MemoryStream(unknown)).GameId);
		// GameId (field 1) sent as a varint.
		Assert.Throws<ProtocolErrors.ProtocolViolationException>(() => Serializer.Deserialize<ConnectArgs>(new MemoryStream(new byte[] { 0x08, 0x01 })));
	}

	[Fact]
	public void SameSizeCacheIdReturnsCachedSize() {
		var args = new ConnectArgs() { GameId = "abc" };
		var id = new object();
		// Tag, length and three characters make 5. The size is cached per id object, so after
		// GameId changes the same id still gives 5. A new id measures "abcdef" as 8.
		Assert.Equal(5, args.CalculateSize(id));
		args.GameId = "abcdef";
		Assert.Equal(5, args.CalculateSize(id));
		Assert.Equal(8, args.CalculateSize(new object()));
	}
}
