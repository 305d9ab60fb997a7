// Stand-in for the game-services web API that PlayerIOService.HttpChannel posts to (a game's server is
// not rebuilt). It listens on 127.0.0.1 on a free port and answers POST {Endpoint}/{methodId} for the
// methods 10, 21, 24, 27, 30, 50, 82, 85 and 88 with the reply preamble that HttpChannel reads (flag
// byte, optional token, status byte), then the output or an ErrorOutput. Rooms, objects and error
// reports live in memory.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PlayerIOClient;
using PlayerIOClient.Internal;
using PlayerIOClient.Internal.MPB;
using static PlayerIOClient.Internal.PlayerIOService;

namespace StandIns {
	public class ApiServer : IDisposable {
		class Room {
			public string Id;
			public string Type;
			public bool Visible;
			public Dictionary<string, string> Data;
			public int Joins;
		}

		class StoredObject {
			public string Version;
			public List<ObjectProperty> Properties;
		}

		readonly HttpListener listener = new HttpListener();
		readonly int roomPort;
		readonly HashSet<string> tokens = new HashSet<string>();
		readonly List<Room> rooms = new List<Room>();
		readonly Dictionary<(string, string), StoredObject> objects = new Dictionary<(string, string), StoredObject>();
		int lastVersion;

		/// <summary>
		/// roomPort is the port given out with the loopback address as each joined room's endpoint.
		/// </summary>
		public ApiServer(int roomPort = 8184) {
			this.roomPort = roomPort;
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			this.Endpoint = "http://127.0.0.1:" + port + "/api";
			listener.Prefixes.Add(this.Endpoint + "/");
			listener.Start();
			new Thread(serve) { IsBackground = true, Name = "ApiServer" }.Start();
		}

		public string Endpoint { get; private set; }

		/// <summary>
		/// The error reports received through WriteError (method 50), in order, each as "source: error".
		/// </summary>
		public readonly BlockingCollection<string> Errors = new BlockingCollection<string>();

		public void Dispose() {
			listener.Close();
		}

		void serve() {
			while(true) {
				HttpListenerContext context;
				try {
					context = listener.GetContext();
				} catch(Exception) {
					return;
				}
				try {
					handle(context);
				} catch(Exception e) when(e is ObjectDisposedException || e is HttpListenerException) {
					// Disposed, or the caller went away, while a reply was being written.
				}
			}
		}

		void handle(HttpListenerContext context) {
			var body = new MemoryStream();
			context.Request.InputStream.CopyTo(body);
			// The client sends one zero byte for a message whose fields are all left out.
			if(body.Length == 1 && body.GetBuffer()[0] == 0) {
				body.SetLength(0);
			}
			body.Position = 0;
			string newToken = null;
			bool success = true;
			IMessage output;
			try {
				int method = int.Parse(context.Request.Url.Segments.Last());
				string token = context.Request.Headers["playertoken"];
				// Connect hands out the token; an error report may come before it.
				if(method != 10 && method != 50 && (token == null || !tokens.Contains(token))) {
					throw new PlayerIOError(ErrorCode.NotAuthenticated, "A known playertoken is needed for method " + method);
				}
				output = call(method, body, ref newToken);
			} catch(PlayerIOError e) {
				success = false;
				output = new ErrorOutput() { ErrorCode = (int)e.ErrorCode, Message = e.Message };
			} catch(Exception e) {
				success = false;
				output = new ErrorOutput() { ErrorCode = (int)ErrorCode.GeneralError, Message = e.Message };
			}
			var reply = new MemoryStream();
			if(newToken != null) {
				byte[] tokenBytes = Encoding.UTF8.GetBytes(newToken);
				reply.Write(new byte[] { 1, (byte)(tokenBytes.Length >> 8), (byte)tokenBytes.Length });
				reply.Write(tokenBytes);
			} else {
				reply.WriteByte(0);
			}
			reply.WriteByte(success ? (byte)1 : (byte)0);
			reply.Write(Serializer.Serialize(output));
			context.Response.ContentType = "application/octet-stream";
			context.Response.Close(reply.ToArray(), false);
		}

		IMessage call(int method, Stream args, ref string newToken) {
			switch(method) {
				case 10: {
					var a = Serializer.Deserialize<ConnectArgs>(args);
					if(string.IsNullOrEmpty(a.GameId) || string.IsNullOrEmpty(a.UserId)) {
						throw new PlayerIOError(ErrorCode.InvalidArgument, "Connect needs a GameId and a UserId");
					}
					newToken = Guid.NewGuid().ToString("N");
					tokens.Add(newToken);
					return new ConnectOutput() { Token = newToken, UserId = a.UserId };
				}
				case 21: {
					var a = Serializer.Deserialize<CreateRoomArgs>(args);
					return new CreateRoomOutput() { RoomId = createRoom(a.RoomId, a.RoomType, a.Visible, a.RoomData).Id };
				}
				case 24: {
					var a = Serializer.Deserialize<JoinRoomArgs>(args);
					var room = rooms.Find(r => r.Id == a.RoomId);
					if(room == null) {
						throw new PlayerIOError(ErrorCode.UnknownRoom, "Unknown room: " + a.RoomId);
					}
					return new JoinRoomOutput() { JoinKey = join(room), Endpoints = endpoints() };
				}
				case 27: {
					var a = Serializer.Deserialize<CreateJoinRoomArgs>(args);
					var room = rooms.Find(r => r.Id == a.RoomId) ?? createRoom(a.RoomId, a.RoomType, a.Visible, a.RoomData);
					return new CreateJoinRoomOutput() { RoomId = room.Id, JoinKey = join(room), Endpoints = endpoints() };
				}
				case 30: {
					var a = Serializer.Deserialize<ListRoomsArgs>(args);
					var criteria = Converter.Convert(a.SearchCriteria);
					var found = rooms.Where(r => r.Type == a.RoomType && r.Visible && criteria.All(c => r.Data.TryGetValue(c.Key, out var v) && v == c.Value)).Skip(a.ResultOffset);
					if(a.ResultLimit > 0) {
						found = found.Take(a.ResultLimit);
					}
					return new ListRoomsOutput() { Rooms = found.Select(r => new RoomInfoMessage() { Id = r.Id, RoomType = r.Type, OnlineUsers = r.Joins, RoomData = Converter.Convert(r.Data) }).ToList() };
				}
				case 50: {
					var a = Serializer.Deserialize<WriteErrorArgs>(args);
					Errors.Add(a.Source + ": " + a.Error);
					return new WriteErrorOutput();
				}
				case 82: {
					var a = Serializer.Deserialize<LoadOrCreateObjectsArgs>(args);
					var output = new LoadOrCreateObjectsOutput() { Objects = new List<BigDBObject>() };
					foreach(var o in a.Objects ?? new List<NewObject>()) {
						if(!a.LoadExisting || !objects.TryGetValue((o.Table, o.Key), out var stored)) {
							stored = new StoredObject() { Version = nextVersion(), Properties = o.Properties ?? new List<ObjectProperty>() };
							objects[(o.Table, o.Key)] = stored;
						}
						output.Objects.Add(new BigDBObject() { Key = o.Key, Version = stored.Version, Properties = stored.Properties });
					}
					return output;
				}
				case 85: {
					var a = Serializer.Deserialize<LoadObjectsArgs>(args);
					var output = new LoadObjectsOutput() { Objects = new List<BigDBObject>() };
					foreach(var id in a.ObjectIds ?? new List<BigDBObjectId>()) {
						foreach(var key in id.Keys ?? new List<string>()) {
							var stored = find(id.Table, key);
							output.Objects.Add(new BigDBObject() { Key = key, Version = stored.Version, Properties = stored.Properties });
						}
					}
					return output;
				}
				case 88: {
					var a = Serializer.Deserialize<SaveObjectChangesArgs>(args);
					var changesets = a.Changesets ?? new List<BigDBChangeSet>();
					// Every change set is checked before any is applied, so a refused save changes nothing.
					foreach(var c in changesets) {
						objects.TryGetValue((c.Table, c.Key), out var stored);
						if(stored == null && !a.CreateIfMissing) {
							throw unknownObject(c.Table, c.Key);
						}
						if(c.OnlyIfVersion != null && (stored == null || stored.Version != c.OnlyIfVersion)) {
							throw new PlayerIOError(ErrorCode.StaleVersion, "Object " + c.Table + "/" + c.Key + " is not at version " + c.OnlyIfVersion);
						}
					}
					var output = new SaveObjectChangesOutput() { Versions = new List<string>() };
					foreach(var c in changesets) {
						if(!objects.TryGetValue((c.Table, c.Key), out var stored) || c.FullOverwrite) {
							stored = new StoredObject() { Properties = new List<ObjectProperty>() };
							objects[(c.Table, c.Key)] = stored;
						}
						foreach(var change in c.Changes ?? new List<ObjectProperty>()) {
							stored.Properties.RemoveAll(p => p.Name == change.Name);
							stored.Properties.Add(change);
						}
						stored.Version = nextVersion();
						output.Versions.Add(stored.Version);
					}
					return output;
				}
				default:
					throw new PlayerIOError(ErrorCode.UnsupportedMethod, "Method " + method + " is not served");
			}
		}

		Room createRoom(string id, string type, bool visible, List<KeyValue> data) {
			id = id ?? Guid.NewGuid().ToString("N");
			if(rooms.Exists(r => r.Id == id)) {
				throw new PlayerIOError(ErrorCode.RoomAlreadyExists, "Room already exists: " + id);
			}
			var room = new Room() { Id = id, Type = type, Visible = visible, Data = Converter.Convert(data) };
			rooms.Add(room);
			return room;
		}

		string join(Room room) {
			room.Joins++;
			return Guid.NewGuid().ToString("N");
		}

		List<ServerEndpoint> endpoints() {
			return new List<ServerEndpoint>() { new ServerEndpoint() { Address = IPAddress.Loopback.ToString(), Port = roomPort } };
		}

		StoredObject find(string table, string key) {
			if(!objects.TryGetValue((table, key), out var stored)) {
				throw unknownObject(table, key);
			}
			return stored;
		}

		static PlayerIOError unknownObject(string table, string key) {
			return new PlayerIOError(ErrorCode.UnknownObject, "Unknown object: " + table + "/" + key);
		}

		string nextVersion() {
			return (++lastVersion).ToString();
		}
	}
}
