using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using PlayerIOClient;
using PlayerIOClient.Internal;
using PlayerIOClient.Internal.MPB;
using StandIns;
using Xunit;
using static PlayerIOClient.Internal.PlayerIOService;

public class WebApiTests : IDisposable {
	readonly ApiServer server = new ApiServer();
	readonly PlayerIOService channel;

	public WebApiTests() {
		PlayerIO.ApiEndpoint = server.Endpoint;
		new HB_FullInit().Start();
		// GetChannel reads ApiEndpoint as it builds the channel, so it has to come after the
		// endpoint is set.
		channel = PlayerIO.GetChannel();
	}

	public void Dispose() {
		server.Dispose();
	}

	static async Task<T> Answer<T>(Action<Callback<T>, Callback<PlayerIOError>> call) {
		// Continuations run asynchronously, so the test code does not run inline inside the
		// callback that completes the task.
		var answer = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
		call(value => answer.SetResult(value), error => answer.SetException(error));
		return await answer.Task.WaitAsync(TimeSpan.FromSeconds(10));
	}

	Task<ConnectOutput> Connect() {
		return Answer<ConnectOutput>((ok, fail) => channel.Connect("game", null, "user", null, null, ok, fail));
	}

	Task<string> CreateRoom(string id, string type, Dictionary<string, string> data) {
		return Answer<string>((ok, fail) => channel.CreateRoom(id, type, true, data, false, ok, fail));
	}

	class LoadOrCreate : LoadOrCreateObjectsCall<string> {
		public override string Convert(LoadOrCreateObjectsOutput output) {
			// Flattens each object to key@version:first property's string, so a whole reply can be
			// compared in one assertion.
			return string.Join(";", output.Objects.Select(o => o.Key + "@" + o.Version + ":" + o.Properties[0].Value.String));
		}
	}

	class Load : LoadObjectsCall<string> {
		public override string Convert(LoadObjectsOutput output) {
			return string.Join(";", output.Objects.Select(o => o.Key + "@" + o.Version + ":" + o.Properties[0].Value.String));
		}
	}

	Task<string> Create(string key, string name) {
		return Answer<string>((ok, fail) => new LoadOrCreate() { Channel = channel, LoadExisting = true, Objects = new List<NewObject>() {
			new NewObject() { Table = "Players", Key = key, Properties = new List<ObjectProperty>() { Name(name) } },
		} }.CallAsync(ok, fail));
	}

	static ObjectProperty Name(string name) {
		return new ObjectProperty() { Name = "name", Value = new ValueObject() { String = name } };
	}

	[Fact]
	public async Task ConnectStoresTheTokenForLaterCalls() {
		var connected = await Connect();
		Assert.Equal("user", connected.UserId);
		Assert.False(string.IsNullOrEmpty(connected.Token));
		// The stand-in refuses every later call without the token that Connect stored.
		await Answer<RoomInfo[]>((ok, fail) => channel.ListRooms("Lobby", null, 0, 0, false, ok, fail));
	}

	[Fact]
	public async Task CreateRoomGivesTheNewRoomsId() {
		await Connect();
		Assert.Equal("r1", await CreateRoom("r1", "Lobby", null));
	}

	[Fact]
	public async Task JoinRoomGivesJoinKeyAndEndpoints() {
		await Connect();
		await CreateRoom("r1", "Lobby", null);
		var joined = await Answer<JoinRoomOutput>((ok, fail) => channel.JoinRoom("r1", null, false, ok, fail));
		Assert.False(string.IsNullOrEmpty(joined.JoinKey));
		Assert.Equal("127.0.0.1", joined.Endpoints.Single().Address);
		Assert.Equal(8184, joined.Endpoints.Single().Port);
	}

	[Fact]
	public async Task CreateJoinRoomGivesRoomJoinKeyAndEndpoints() {
		await Connect();
		var room = await Answer<CreateJoinRoomOutput>((ok, fail) => channel.CreateJoinRoom("r2", "Lobby", true, null, null, false, ok, fail));
		Assert.Equal("r2", room.RoomId);
		Assert.False(string.IsNullOrEmpty(room.JoinKey));
		Assert.Equal(8184, room.Endpoints.Single().Port);
	}

	[Fact]
	public async Task ListRoomsAppliesTypeCriteriaOffsetAndLimit() {
		await Connect();
		var coop = new Dictionary<string, string>() { { "mode", "coop" } };
		await CreateRoom("a", "Lobby", new Dictionary<string, string>() { { "mode", "coop" }, { "map", "x" } });
		await CreateRoom("b", "Lobby", new Dictionary<string, string>() { { "mode", "versus" } });
		await CreateRoom("c", "Arena", coop);
		await CreateRoom("d", "Lobby", coop);
		var rooms = await Answer<RoomInfo[]>((ok, fail) => channel.ListRooms("Lobby", coop, 0, 0, false, ok, fail));
		// Of the four rooms, "b" has another mode and "c" another type, so "a" and "d" match, in
		// creation order; a's extra "map" entry does not stop it matching.
		Assert.Equal(new[] { "a", "d" }, rooms.Select(r => r.Id));
		Assert.Equal("x", rooms[0].RoomData["map"]);
		var page = await Answer<RoomInfo[]>((ok, fail) => channel.ListRooms("Lobby", null, 1, 1, false, ok, fail));
		// Without criteria, the Lobby rooms are a, b and d; skipping one and taking one leaves
		// "b".
		Assert.Equal("b", page.Single().Id);
	}

	[Fact]
	public async Task LoadOrCreateObjectsCreatesOrLoadsExisting() {
		await Connect();
		Assert.Equal("p1@1:Ann", await Create("p1", "Ann"));
		// LoadExisting gives back the stored object, not the new one.
		Assert.Equal("p1@1:Ann", await Create("p1", "Bob"));
	}

	[Fact]
	public async Task SaveObjectChangesGivesTheNewVersions() {
		await Connect();
		await Create("p1", "Ann");
		var versions = await Answer<List<string>>((ok, fail) => channel.SaveObjectChanges(BigDBLockType.NoLocks, new List<BigDBChangeSet>() {
			new BigDBChangeSet() { Table = "Players", Key = "p1", OnlyIfVersion = "1", Changes = new List<ObjectProperty>() { Name("Cid") } },
			new BigDBChangeSet() { Table = "Players", Key = "p2", Changes = new List<ObjectProperty>() { Name("Dee") } },
		}, true, ok, fail));
		// p1 is at version 1 after Create, so its check passes; p2 is created because missing
		// objects may be created here, and the two saves take versions 2 and 3 in order.
		Assert.Equal(new[] { "2", "3" }, versions);
	}

	[Fact]
	public async Task LoadObjectsGivesTheStoredObjects() {
		await Connect();
		await Create("p1", "Ann");
		await Create("p2", "Bob");
		var loaded = await Answer<string>((ok, fail) => new Load() { Channel = channel, ObjectIds = new List<BigDBObjectId>() {
			new BigDBObjectId() { Table = "Players", Keys = new List<string>() { "p2", "p1" } },
		} }.CallAsync(ok, fail));
		// p1 got version 1 and p2 version 2; results come back in the order the keys were asked
		// for, not the order they were stored.
		Assert.Equal("p2@2:Bob;p1@1:Ann", loaded);
	}

	[Fact]
	public async Task ErrorRepliesBecomeThePlayerIOErrorSent() {
		// No Connect has run yet, so CreateRoom, method 21, goes out without a token.
		var noToken = await Assert.ThrowsAsync<PlayerIOError>(() => CreateRoom("r1", "Lobby", null));
		Assert.Equal(ErrorCode.NotAuthenticated, noToken.ErrorCode);
		Assert.Equal("A known playertoken is needed for method 21", noToken.Message);
		await Connect();
		var unknown = await Assert.ThrowsAsync<PlayerIOError>(() => Answer<JoinRoomOutput>((ok, fail) => channel.JoinRoom("none", null, false, ok, fail)));
		Assert.Equal(ErrorCode.UnknownRoom, unknown.ErrorCode);
		Assert.Equal("Unknown room: none", unknown.Message);
	}

	[Fact]
	public async Task FailedTransferBecomesGeneralError() {
		var probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		// Stopping the probe leaves the port with no listener, so the transfer fails and the error
		// arrives as a GeneralError.
		probe.Stop();
		var closed = new HttpChannel("http://127.0.0.1:" + port + "/api");
		var error = await Assert.ThrowsAsync<PlayerIOError>(() => Answer<ConnectOutput>((ok, fail) => closed.Connect("game", null, "user", null, null, ok, fail)));
		Assert.Equal(ErrorCode.GeneralError, error.ErrorCode);
	}

	[Fact]
	public void RegistrationErrorKeepsTheFieldErrors() {
		var body = Serializer.Serialize(new RegistrationErrorOutput() { ErrorCode = (int)ErrorCode.InvalidArgument, Message = "bad", UsernameError = "u", PasswordError = "p", EmailError = "e", CaptchaError = "c" });
		// GetError reads the error reply from the stream and gives back the requested error type
		// with its per-field messages.
		var error = GetError<PlayerIORegistrationError>(new MemoryStream(body));
		Assert.Equal(ErrorCode.InvalidArgument, error.ErrorCode);
		Assert.Equal(new[] { "bad", "u", "p", "e", "c" }, new[] { error.Message, error.UsernameError, error.PasswordError, error.EmailError, error.CaptchaError });
	}

	[Fact]
	public void CallsThatCannotRunThrowAtTheCallSite() {
		// Both calls throw at once instead of reporting through an error callback.
		Assert.Throws<PlayerIOError>(() => channel.Call<WriteErrorArgs, WriteErrorOutput, PlayerIOError>(50, new WriteErrorArgs()));
		// This clears the global owner; the next test's constructor sets it again through
		// HB_FullInit.Start.
		PlayerIO.owner = null;
		Assert.Throws<PlayerIOError>(() => channel.Connect("game", null, "user", null, null, null, null));
	}
}
