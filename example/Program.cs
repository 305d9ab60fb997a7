// The README's start command. It does the engine's part (creates the game script and calls Start, as
// the engine does on its first frame), then uses the web-API channel as the client's callers do,
// against the stand-in server. Last it serves a MessageConnection on a loopback socket and sends it one
// message in the binary protocol.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using PlayerIOClient;
using PlayerIOClient.Internal;
using StandIns;
using static PlayerIOClient.Internal.PlayerIOService;

// The server is disposed when the top-level statements end, on either return.
using var server = new ApiServer();
PlayerIO.ApiEndpoint = server.Endpoint;
new HB_FullInit().Start();

var channel = PlayerIO.GetChannel();
try {
	// Answer wraps the success and error callbacks, so the await throws if the error callback
	// fires or no answer comes within 10 seconds, and control goes to the catch below.
	var connected = await Answer<ConnectOutput>((ok, fail) => channel.Connect("example-game", null, "player-1", null, null, ok, fail));
	Console.WriteLine("Connected as " + connected.UserId + ", token " + connected.Token);

	var roomData = new Dictionary<string, string>() { { "mode", "coop" } };
	var room = await Answer<CreateJoinRoomOutput>((ok, fail) => channel.CreateJoinRoom("lobby-1", "Lobby", true, roomData, null, false, ok, fail));
	Console.WriteLine("Room " + room.RoomId + " created and joined with key " + room.JoinKey + " at " + string.Join(", ", room.Endpoints.Select(e => e.Address + ":" + e.Port)));

	var rooms = await Answer<RoomInfo[]>((ok, fail) => channel.ListRooms("Lobby", roomData, 0, 0, false, ok, fail));
	foreach (var info in rooms) {
		Console.WriteLine("Listed room " + info.Id + " (" + info.RoomType + ", " + info.OnlineUsers + " online): " + string.Join(", ", info.RoomData.Select(d => d.Key + "=" + d.Value)));
	}

	// LoadOrCreatePlayers.Convert takes the Objects list from the output, so the task's result is
	// a List<BigDBObject>.
	var created = await Answer<List<BigDBObject>>((ok, fail) => new LoadOrCreatePlayers() { Channel = channel, LoadExisting = true, Objects = new List<NewObject>() {
		new NewObject() { Table = "PlayerObjects", Key = "player-1", Properties = new List<ObjectProperty>() { Property("level", 1) } },
	} }.CallAsync(ok, fail));
	Print("Created", created);

	// OnlyIfVersion comes from the object just created; if that list were empty, created[0] would
	// throw and the catch would report it.
	var versions = await Answer<List<string>>((ok, fail) => channel.SaveObjectChanges(BigDBLockType.LockIndividual, new List<BigDBChangeSet>() {
		new BigDBChangeSet() { Table = "PlayerObjects", Key = "player-1", OnlyIfVersion = created[0].Version, Changes = new List<ObjectProperty>() { Property("level", 2) } },
	}, false, ok, fail));
	Console.WriteLine("Saved, new versions: " + string.Join(", ", versions));

	var loaded = await Answer<List<BigDBObject>>((ok, fail) => new LoadPlayers() { Channel = channel, ObjectIds = new List<BigDBObjectId>() {
		new BigDBObjectId() { Table = "PlayerObjects", Keys = new List<string>() { "player-1" } },
	} }.CallAsync(ok, fail));
	Print("Loaded", loaded);

	// Port 0 lets the system pick a free port; LocalEndpoint then holds the real one for Connect.
	var listener = new TcpListener(IPAddress.Loopback, 0);
	listener.Start();
	// The accept is begun before the client connects and awaited after it.
	var accepting = listener.AcceptSocketAsync();
	var socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
	socket.Connect(listener.LocalEndpoint);
	// The accepting side is a GameConnection too, so its OnMessage answers the hello with a
	// welcome.
	new GameConnection().Start(await accepting);
	var client = new GameConnection();
	client.Start(socket);
	// Sent before the first message, since the peer picks its wire format from the first byte it
	// receives.
	client.SendProtocolSelection(MessageProtcol.Binary);
	// Traced through OnMessage, the peer replies with "welcome" carrying "hello back, player-1"
	// and 2, the count of values sent here.
	client.Send(new Message("hello", "player-1", 42));
	// Completes when OnMessage keeps the welcome, faults if the socket disconnects first, and
	// throws TimeoutException after 10 seconds.
	var reply = await client.Answer.Task.WaitAsync(TimeSpan.FromSeconds(10));
	Console.WriteLine("Answered message " + reply.Type + ": " + string.Join(", ", Enumerable.Range(0, reply.Count).Select(i => reply[i])));
	client.Disconnect();
	listener.Stop();
} catch (Exception e) {
	Console.WriteLine("Failed: " + e.Message);
	// Any failure ends the program with exit code 1, and success with 0.
	return 1;
}
return 0;

// Turns one callback-style call into a task, with a time limit for its answer.
static async Task<T> Answer<T>(Action<Callback<T>, Callback<PlayerIOError>> call) {
	// Continuations run asynchronously, so the code after an await doesn't run inside the callback
	// that completed the task.
	var answer = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
	// Only one of the two callbacks may fire, and only once; a second call would make SetResult or
	// SetException throw.
	call(value => answer.SetResult(value), error => answer.SetException(error));
	return await answer.Task.WaitAsync(TimeSpan.FromSeconds(10));
}

static ObjectProperty Property(string name, int value) {
	// The value is typed Int, which is the field Print reads.
	return new ObjectProperty() { Name = name, Value = new ValueObject() { ValueType = ObjectValueType.Int, Int = value } };
}

static void Print(string what, List<BigDBObject> objects) {
	foreach (var o in objects) {
		// Print shows p.Value.Int for every property, which matches the int values that Property
		// sets.
		Console.WriteLine(what + " object " + o.Key + " version " + o.Version + ": " + string.Join(", ", o.Properties.Select(p => p.Name + "=" + p.Value.Int)));
	}
}

class LoadOrCreatePlayers : LoadOrCreateObjectsCall<List<BigDBObject>> {
	public override List<BigDBObject> Convert(LoadOrCreateObjectsOutput output) {
		return output.Objects;
	}
}

class LoadPlayers : LoadObjectsCall<List<BigDBObject>> {
	public override List<BigDBObject> Convert(LoadObjectsOutput output) {
		return output.Objects;
	}
}

// Answers each message it is sent with a "welcome" message, and keeps a "welcome" that it gets.
class GameConnection : MessageConnection {
	/// <summary>
	/// Set at most once; TrySetResult and TrySetException ignore a later welcome or a disconnect
	/// after it.
	/// </summary>
	public readonly TaskCompletionSource<Message> Answer = new TaskCompletionSource<Message>(TaskCreationOptions.RunContinuationsAsynchronously);

	public void Start(Socket socket) {
		Setup(new BufferPool(8192), new BufferPool(8192), socket, socket.RemoteEndPoint);
	}

	public override void OnMessage(Message message) {
		if (message.Type == "welcome") {
			Answer.TrySetResult(message);
		} else {
			// message[0] is the first value after the type; the count sent back lets the receiver
			// see how many values arrived.
			Send(new Message("welcome", "hello back, " + message[0], message.Count));
		}
	}

	public override void Disconnected(SocketError error, string message) {
		// The SocketError value is passed on as the exception's error code.
		Answer.TrySetException(new SocketException((int)error));
	}
}
