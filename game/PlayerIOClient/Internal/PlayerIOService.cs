/*
 * Sends typed remote calls over HTTP from Unity and decodes the replies. The wrapper methods build
 * an argument message, choose a numeric method id and pass both to Call. HttpChannel serializes
 * the message and posts it to endpointUrl plus "/" plus that id, inside a coroutine started on
 * PlayerIO.owner. Each reply begins with a header that may carry a new player token, which
 * SetToken keeps for later requests, and a flag byte that sends the rest of the body either to the
 * output message or to GetError. The nested IMessage classes encode themselves as tagged
 * protocol-buffer style fields and cache their computed size against a caller-supplied token
 * object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PlayerIOClient.Internal;
using PlayerIOClient.Internal.MPB;
using UnityEngine;

namespace PlayerIOClient.Internal {
	/// <summary>
	/// Base for call channels. Subclasses supply the transport through the two Call overloads and
	/// SetToken, and the concrete wrappers here build the arguments and reshape the outputs. In
	/// each Call, A is the request message, O the reply message and E the error type given to the
	/// error callback. The new() constraints let a transport create an empty O to decode into.
	/// </summary>
	internal abstract class PlayerIOService {
		/// <summary>
		/// Blocking form that returns the decoded output directly. HttpChannel throws from it, and
		/// the wrappers in this class use only the callback form.
		/// </summary>
		public abstract O Call<A, O, E>(int methodId, A args) where A : IMessage, new() where O : IMessage, new() where E : Exception;
		/// <summary>
		/// Callback form: success receives the decoded O and error receives an E built from the
		/// error body. Either callback may be null, and HttpChannel checks each one before calling
		/// it.
		/// </summary>
		public abstract void Call<A, O, E>(int methodId, A args, Callback<O> success, Callback<E> error) where A : IMessage, new() where O : IMessage, new() where E : Exception;
		/// <summary>
		/// Replaces the session token sent with later requests. HttpChannel also calls this itself
		/// whenever a reply header carries a token, so the token can change without the caller
		/// asking.
		/// </summary>
		public abstract void SetToken(string token);

		/// <summary>
		/// Method id 10. A null onSuccess is passed on as null, so the transport can tell that no
		/// success callback exists and skip parsing the body.
		/// </summary>
		public void Connect(string gameId, string connectionId, string userId, string auth, string partnerId, Callback<ConnectOutput> onSuccess, Callback<PlayerIOError> onError) {
			// ConnectOutput reaches the caller as decoded, unlike CreateRoom or ListRooms, which
			// unwrap one field first. This method does not apply ConnectOutput.Token itself. On
			// HttpChannel, readHeader takes any new session token from the reply header instead.
			Call<ConnectArgs, ConnectOutput, PlayerIOError>(10, new ConnectArgs() { GameId = gameId, ConnectionId = connectionId, UserId = userId, Auth = auth, PartnerId = partnerId }, onSuccess, onError);
		}

		/// <summary>
		/// Method id 21. Converter.Convert turns roomData into the List&lt;KeyValue&gt; the message
		/// holds. On success only the room id from CreateRoomOutput reaches the caller. The adapter
		/// lambda is built only when onSuccess is non-null, so with no success callback the
		/// transport gets null and does not decode the reply body.
		/// </summary>
		public void CreateRoom(string roomId, string roomType, bool visible, Dictionary<string, string> roomData, bool isDevRoom, Callback<string> onSuccess, Callback<PlayerIOError> onError) {
			Call<CreateRoomArgs, CreateRoomOutput, PlayerIOError>(21, new CreateRoomArgs() { RoomId = roomId, RoomType = roomType, Visible = visible, RoomData = Converter.Convert(roomData), IsDevRoom = isDevRoom }, onSuccess == null ? null : new Callback<CreateRoomOutput>(success => onSuccess(success.RoomId)), onError);
		}
		/// <summary>
		/// Method id 24. joinData is converted to KeyValue pairs, and JoinRoomOutput, with its join
		/// key and endpoint list, goes to onSuccess as decoded.
		/// </summary>
		public void JoinRoom(string roomId, Dictionary<string, string> joinData, bool isDevRoom, Callback<JoinRoomOutput> onSuccess, Callback<PlayerIOError> onError) {
			Call<JoinRoomArgs, JoinRoomOutput, PlayerIOError>(24, new JoinRoomArgs() { RoomId = roomId, JoinData = Converter.Convert(joinData), IsDevRoom = isDevRoom }, onSuccess, onError);
		}
		/// <summary>
		/// Method id 30. A resultLimit or resultOffset of 0 is not written to the wire, so the
		/// server sees it as absent. On success the room messages are converted to a RoomInfo array
		/// before onSuccess sees them. When the reply holds no rooms, success.Rooms is null,
		/// because ListRoomsOutput creates that list only on its first room, and that null is what
		/// Converter.Convert receives.
		/// </summary>
		public void ListRooms(string roomType, Dictionary<string, string> searchCriteria, int resultLimit, int resultOffset, bool onlyDevRooms, Callback<RoomInfo[]> onSuccess, Callback<PlayerIOError> onError) {
			Call<ListRoomsArgs, ListRoomsOutput, PlayerIOError>(30, new ListRoomsArgs() { RoomType = roomType, SearchCriteria = Converter.Convert(searchCriteria), ResultLimit = resultLimit, ResultOffset = resultOffset, OnlyDevRooms = onlyDevRooms }, onSuccess == null ? null : new Callback<ListRoomsOutput>(success => onSuccess(Converter.Convert(success.Rooms))), onError);
		}
		/// <summary>
		/// Method id 27. Room data and join data are converted separately into two KeyValue lists,
		/// and CreateJoinRoomOutput is passed through unchanged.
		/// </summary>
		public void CreateJoinRoom(string roomId, string roomType, bool visible, Dictionary<string, string> roomData, Dictionary<string, string> joinData, bool isDevRoom, Callback<CreateJoinRoomOutput> onSuccess, Callback<PlayerIOError> onError) {
			Call<CreateJoinRoomArgs, CreateJoinRoomOutput, PlayerIOError>(27, new CreateJoinRoomArgs() { RoomId = roomId, RoomType = roomType, Visible = visible, RoomData = Converter.Convert(roomData), JoinData = Converter.Convert(joinData), IsDevRoom = isDevRoom }, onSuccess, onError);
		}
		/// <summary>
		/// Method id 50. No callbacks are passed, so the report is sent and its reply is not read.
		/// </summary>
		public void WriteError(string source, string error, string details, string stacktrace, Dictionary<string, string> extraData) {
			Call<WriteErrorArgs, WriteErrorOutput, PlayerIOError>(50, new WriteErrorArgs() { Source = source, Error = error, Details = details, Stacktrace = stacktrace, ExtraData = Converter.Convert(extraData) }, null, null);
		}
		/// <summary>
		/// Method id 88. The changesets list is placed in the message as given, without conversion
		/// or copying. onSuccess receives SaveObjectChangesOutput.Versions, which is null when the
		/// reply carries no version strings, because that list is created only on the first one. A
		/// lockType of NoLocks (0) is left off the wire entirely.
		/// </summary>
		public void SaveObjectChanges(BigDBLockType lockType, List<BigDBChangeSet> changesets, bool createIfMissing, Callback<List<string>> onSuccess, Callback<PlayerIOError> onError) {
			Call<SaveObjectChangesArgs, SaveObjectChangesOutput, PlayerIOError>(88, new SaveObjectChangesArgs() { LockType = lockType, Changesets = changesets, CreateIfMissing = createIfMissing }, onSuccess == null ? null : new Callback<SaveObjectChangesOutput>(success => onSuccess(success.Versions)), onError);
		}

		/// <summary>
		/// Decodes an error body into E by checking E's runtime type. PlayerIOError reads an
		/// ErrorOutput, and PlayerIORegistrationError reads the larger RegistrationErrorOutput with
		/// its per-field messages. These are the two types decoded from the stream here. The stream
		/// must already be past the reply header, which is where HttpChannel leaves it after
		/// readHeader.
		/// </summary>
		public static E GetError<E>(Stream errorStream) where E : Exception {
			if(typeof(E) == typeof(PlayerIOError)) {
				ErrorOutput error = Serializer.Deserialize<ErrorOutput>(errorStream);
				// The wire carries the code as a plain int, and the cast to ErrorCode keeps a
				// number with no named member as a numeric enum value. A reply without the code
				// field gives 0, since ErrorOutput omits and defaults zero codes.
				return new PlayerIOError((ErrorCode)error.ErrorCode, error.Message) as E;
			}
			if(typeof(E) == typeof(PlayerIORegistrationError)) {
				RegistrationErrorOutput error = Serializer.Deserialize<RegistrationErrorOutput>(errorStream);
				// Any of the four field messages missing from the reply stays null, because
				// RegistrationErrorOutput sets only the fields it actually reads.
				return new PlayerIORegistrationError((ErrorCode)error.ErrorCode, error.Message, error.UsernameError, error.PasswordError, error.EmailError, error.CaptchaError) as E;
			}
			return new Exception("Unexpected error type: " + typeof(E)) as E;
		}

		/// <summary>
		/// Transport that posts each call as an HTTP request through Unity's WWW and handles the
		/// reply in a coroutine. It holds the base URL and the current header table. Every
		/// callback-style call requires PlayerIO.owner to be set before it starts.
		/// </summary>
		public class HttpChannel : PlayerIOService {
			/// <summary>
			/// Base address for all calls. Each request appends "/" and the numeric method id, so
			/// an endpointUrl of "base" with JoinRoom gives "base/24".
			/// </summary>
			private string endpointUrl;
			private Hashtable headers;

			public HttpChannel(string endpointUrl) {
				this.endpointUrl = endpointUrl;
			}

			/// <summary>
			/// Builds a fresh table and swaps the field reference in one assignment instead of
			/// editing the old table, so the field never points at a half-filled table. Any earlier
			/// token is dropped because the new table holds only this entry.
			/// </summary>
			public override void SetToken(string token) {
				Hashtable newHeaders = new Hashtable();
				newHeaders["playertoken"] = token;
				headers = newHeaders;
			}

			/// <summary>
			/// Serializes args and creates the WWW request for it. A serialization failure is
			/// logged here and then rethrown to the caller.
			/// </summary>
			private WWW getRequest(int method, IMessage args) {
				try {
					byte[] data = Serializer.Serialize(args);
					// An args message whose fields are all defaults serializes to zero bytes, for
					// example LoadObjectsArgs with null ObjectIds. In that case a one-byte body
					// holding 0 is sent instead, so the request always carries a body.
					return new WWW(endpointUrl + "/" + method, data.Length > 0 ? data : new byte[1], headers);
				} catch(Exception e) {
					Debug.LogError(e.ToString());
					// Rethrowing keeps the failure visible. Because call runs getRequest before
					// its try block, the coroutine's catch does not absorb this exception.
					throw;
				}
			}

			/// <summary>
			/// The single-result overload always throws on this channel. Anything that goes through
			/// it fails at the call site.
			/// </summary>
			public override O Call<A, O, E>(int method, A args) {
				throw new PlayerIOError(ErrorCode.GeneralError, "Synchronous calls are not support with Unity3D, because they would stall the entire unity runtime");
			}

			/// <summary>
			/// Only schedules the work: control returns before the network exchange completes, and
			/// success or error runs later from inside the coroutine.
			/// </summary>
			public override void Call<A, O, E>(int method, A args, Callback<O> success, Callback<E> error) {
				// PlayerIO.owner hosts the coroutine. Without it there is nothing to run the
				// request on, so the call fails at once with GeneralError instead of quietly never
				// answering.
				if(PlayerIO.owner == null) {
					throw new PlayerIOError(ErrorCode.GeneralError, "You have to call PlayerIO.UnityInit(..) before you can call any of the other methods.");
				}
				// The coroutine carries the callbacks with it, so nothing about this request is
				// stored on the channel except the token that readHeader may update.
				PlayerIO.owner.StartCoroutine(call<A, O, E>(method, args, success, error));
			}

			/// <summary>
			/// Drives one request: it waits for the WWW, reads the reply header and routes the
			/// remaining bytes to success or error. Every exception raised after the wait,
			/// including one thrown by a callback, is caught and logged. A throwing success
			/// callback therefore does not lead to the error callback being called.
			/// </summary>
			private IEnumerator call<A, O, E>(int method, A args, Callback<O> success, Callback<E> error) where A : IMessage, new() where O : IMessage, new() where E : Exception {
				WWW request = getRequest(method, args);
				// Yielding the WWW suspends the coroutine until Unity reports the download
				// finished or failed.
				yield return request;
				try {
					// A null request.error means the HTTP exchange itself worked. The body can
					// still describe a server-side failure, which readHeader's flag byte separates
					// from success.
					if(request.error == null) {
						using(MemoryStream stream = new MemoryStream(request.bytes)) {
							// readHeader consumes the optional token and the flag byte, leaving
							// the stream at the start of the payload for either branch.
							if(readHeader(stream)) {
								// With no success callback the payload is not decoded at all,
								// which is how a null onSuccess in the wrappers avoids the
								// decoding work.
								if(success != null) {
									success(Serializer.Deserialize<O>(stream));
								}
							} else if(error != null) {
								// The error body is decoded according to E, so the wrapper's
								// choice of error type decides which error message layout is read.
								error(GetError<E>(stream));
							}
						}
					} else if(error != null) {
						// A transport failure has no body to decode, so only Unity's error text is
						// kept, wrapped as a GeneralError.
						error(new PlayerIOError(ErrorCode.GeneralError, request.error) as E);
					} else {
						// With no error callback the failure is only written to the log.
						Debug.LogError(new PlayerIOError(ErrorCode.GeneralError, request.error));
					}
				} catch(Exception e) {
					// Decoding faults, such as ProtocolViolationException from a bad wire type,
					// land here together with callback exceptions, and neither callback is then
					// invoked.
					Debug.LogError(e.ToString());
				}
			}

			/// <summary>
			/// Parses the reply prefix. The first byte is 1 when a token follows, and then come a
			/// two-byte big-endian length and that many UTF-8 bytes, which become the new token.
			/// The next byte is 1 for success. Example: bytes 1, 0, 5, five token bytes, 1 set a
			/// five-byte token and return true, while bytes 0, 0 leave the token unchanged and
			/// return false.
			/// </summary>
			private bool readHeader(Stream responseStream) {
				// Any value other than 1, including the -1 Stream.ReadByte returns at end of
				// stream, means no token follows.
				bool hasToken = responseStream.ReadByte() == 1;
				if(hasToken) {
					// The high byte comes first: bytes 0x01 and 0x2C give 256 + 44 = 300, and two
					// bytes can express at most 65535.
					ushort length = (ushort)(responseStream.ReadByte() << 8 | responseStream.ReadByte());
					byte[] tokenBytes = new byte[length];
					responseStream.Read(tokenBytes, 0, tokenBytes.Length);
					// Applying the token here means every request built after this reply sends it
					// in the playertoken header.
					SetToken(Encoding.UTF8.GetString(tokenBytes, 0, tokenBytes.Length));
				}
				// Its position depends on whether a token was present, so it must be read after
				// the token. A value of 1 selects the success branch in call, and anything else
				// selects the error branch.
				return responseStream.ReadByte() == 1;
			}
		}

		/// <summary>
		/// Request for method 10: five optional strings. Each is written only when non-null, so an
		/// omitted Auth or PartnerId is simply absent on the wire and decodes as null.
		/// </summary>
		public class ConnectArgs : IMessage {
			/// <summary>
			/// Together with cachedSize, it memoizes CalculateSize for one token object. Both start
			/// at their defaults, null and 0.
			/// </summary>
			private object cachedSizeId;
			/// <summary>
			/// Holds the last computed encoded length. It is valid only while cachedSizeId still
			/// matches and no property has changed since.
			/// </summary>
			private int cachedSize;

			public string GameId {//1.GameId
				get { return _GameId; }
				set { _GameId = value; }
			}
			private string _GameId;
			public string ConnectionId {//2.ConnectionId
				get { return _ConnectionId; }
				set { _ConnectionId = value; }
			}
			private string _ConnectionId;
			public string UserId {//3.UserId
				get { return _UserId; }
				set { _UserId = value; }
			}
			private string _UserId;
			public string Auth {//4.Auth
				get { return _Auth; }
				set { _Auth = value; }
			}
			private string _Auth;
			public string PartnerId {//5.PartnerId
				get { return _PartnerId; }
				set { _PartnerId = value; }
			}
			private string _PartnerId;

			/// <summary>
			/// Writes the fields in ascending field-number order, each as a tag followed by its
			/// value. sizeCacheId goes unused here because this message has no nested messages.
			/// </summary>
			public void Serialize(Writer writer, object sizeCacheId) {
				if(_GameId != null) {
					writer.WriteTag(1, WireType.LengthDelimited);
					writer.WriteString(_GameId);
				}
				if(_ConnectionId != null) {
					writer.WriteTag(2, WireType.LengthDelimited);
					writer.WriteString(_ConnectionId);
				}
				if(_UserId != null) {
					writer.WriteTag(3, WireType.LengthDelimited);
					writer.WriteString(_UserId);
				}
				if(_Auth != null) {
					writer.WriteTag(4, WireType.LengthDelimited);
					writer.WriteString(_Auth);
				}
				if(_PartnerId != null) {
					writer.WriteTag(5, WireType.LengthDelimited);
					writer.WriteString(_PartnerId);
				}
			}

			/// <summary>
			/// Reads tag headers until ReadHeader reports the end of the message. A known field
			/// with the wrong wire type throws ProtocolViolationException, and an unknown field
			/// number is skipped, so replies that add fields still parse. A field repeated in the
			/// input overwrites its earlier value, and fields not present keep whatever the
			/// instance already held.
			/// </summary>
			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				// ReadHeader supplies both the field number and the wire type. The switch
				// validates them as a pair, so both must match the writer's choice in Serialize.
				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								_GameId = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "GameId");
							}
							break;
						case 2:
							if(wireType == WireType.LengthDelimited) {
								_ConnectionId = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "ConnectionId");
							}
							break;
						case 3:
							if(wireType == WireType.LengthDelimited) {
								_UserId = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "UserId");
							}
							break;
						case 4:
							if(wireType == WireType.LengthDelimited) {
								_Auth = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Auth");
							}
							break;
						case 5:
							if(wireType == WireType.LengthDelimited) {
								_PartnerId = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "PartnerId");
							}
							break;
						default:
							// Skip uses the wire type to step over the value of an unknown field
							// without interpreting it.
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			/// <summary>
			/// Returns the encoded byte count by adding tag size plus value size for exactly the
			/// fields Serialize writes, so the two must skip the same defaults. The result is
			/// cached against sizeCacheId, and setters do not clear that cache. After changing a
			/// property, pass a new token object, or the old size comes back. A null token equals
			/// the initial cachedSizeId, so a first call with null returns 0 without computing.
			/// </summary>
			public int CalculateSize(object sizeCacheId) {
				// == on object compares references, so only the very same token object hits the
				// cache. An equal but distinct object forces recomputation.
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_GameId != null) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetStringSize(_GameId);
				}
				if(_ConnectionId != null) {
					size += WireFormat.GetTagSize(2) + WireFormat.GetStringSize(_ConnectionId);
				}
				if(_UserId != null) {
					size += WireFormat.GetTagSize(3) + WireFormat.GetStringSize(_UserId);
				}
				if(_Auth != null) {
					size += WireFormat.GetTagSize(4) + WireFormat.GetStringSize(_Auth);
				}
				if(_PartnerId != null) {
					size += WireFormat.GetTagSize(5) + WireFormat.GetStringSize(_PartnerId);
				}

				// The cache is updated only after a full computation, so a size computed for one
				// token is never reported for a different one.
				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Reply to method 10. ShowBranding is written only when true, so false and absent look the
		/// same on the wire.
		/// </summary>
		public class ConnectOutput : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public string Token {//1.Token
				get { return _Token; }
				set { _Token = value; }
			}
			private string _Token;
			public string UserId {//2.UserId
				get { return _UserId; }
				set { _UserId = value; }
			}
			private string _UserId;
			public bool ShowBranding {//3.ShowBranding
				get { return _ShowBranding; }
				set { _ShowBranding = value; }
			}
			private bool _ShowBranding;
			public string GameFSRedirectMap {//4.GameFSRedirectMap
				get { return _GameFSRedirectMap; }
				set { _GameFSRedirectMap = value; }
			}
			private string _GameFSRedirectMap;
			public string PartnerId {//5.PartnerId
				get { return _PartnerId; }
				set { _PartnerId = value; }
			}
			private string _PartnerId;

			/// <summary>
			/// ShowBranding uses the Varint wire type, while the four strings are LengthDelimited.
			/// Deserialize insists on those same types for each field.
			/// </summary>
			public void Serialize(Writer writer, object sizeCacheId) {
				if(_Token != null) {
					writer.WriteTag(1, WireType.LengthDelimited);
					writer.WriteString(_Token);
				}
				if(_UserId != null) {
					writer.WriteTag(2, WireType.LengthDelimited);
					writer.WriteString(_UserId);
				}
				// A false flag costs no bytes, and the reader's default false stands in for it.
				if(_ShowBranding) {
					writer.WriteTag(3, WireType.Varint);
					writer.WriteBool(_ShowBranding);
				}
				if(_GameFSRedirectMap != null) {
					writer.WriteTag(4, WireType.LengthDelimited);
					writer.WriteString(_GameFSRedirectMap);
				}
				if(_PartnerId != null) {
					writer.WriteTag(5, WireType.LengthDelimited);
					writer.WriteString(_PartnerId);
				}
			}

			/// <summary>
			/// A Varint header on one of the string fields, or a LengthDelimited header on
			/// ShowBranding, throws instead of being coerced.
			/// </summary>
			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								_Token = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Token");
							}
							break;
						case 2:
							if(wireType == WireType.LengthDelimited) {
								_UserId = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "UserId");
							}
							break;
						case 3:
							if(wireType == WireType.Varint) {
								_ShowBranding = reader.ReadBool();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "ShowBranding");
							}
							break;
						case 4:
							if(wireType == WireType.LengthDelimited) {
								_GameFSRedirectMap = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "GameFSRedirectMap");
							}
							break;
						case 5:
							if(wireType == WireType.LengthDelimited) {
								_PartnerId = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "PartnerId");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			/// <summary>
			/// GetBoolSize is added only under the same true test Serialize uses, keeping the
			/// computed size equal to the bytes written.
			/// </summary>
			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_Token != null) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetStringSize(_Token);
				}
				if(_UserId != null) {
					size += WireFormat.GetTagSize(2) + WireFormat.GetStringSize(_UserId);
				}
				if(_ShowBranding) {
					size += WireFormat.GetTagSize(3) + WireFormat.GetBoolSize(_ShowBranding);
				}
				if(_GameFSRedirectMap != null) {
					size += WireFormat.GetTagSize(4) + WireFormat.GetStringSize(_GameFSRedirectMap);
				}
				if(_PartnerId != null) {
					size += WireFormat.GetTagSize(5) + WireFormat.GetStringSize(_PartnerId);
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Request for method 21. RoomData is a repeated field: each non-null KeyValue becomes its
		/// own tagged, length-delimited entry under field 4, between Visible and IsDevRoom.
		/// </summary>
		public class CreateRoomArgs : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public string RoomId {//1.RoomId
				get { return _RoomId; }
				set { _RoomId = value; }
			}
			private string _RoomId;
			public string RoomType {//2.RoomType
				get { return _RoomType; }
				set { _RoomType = value; }
			}
			private string _RoomType;
			public bool Visible {//3.Visible
				get { return _Visible; }
				set { _Visible = value; }
			}
			private bool _Visible;
			public List<KeyValue> RoomData {//4.RoomData
				get { return _RoomData; }
				set { _RoomData = value; }
			}
			private List<KeyValue> _RoomData;
			public bool IsDevRoom {//5.IsDevRoom
				get { return _IsDevRoom; }
				set { _IsDevRoom = value; }
			}
			private bool _IsDevRoom;

			/// <summary>
			/// Visible and IsDevRoom are written only when true. RoomData entries are written one
			/// after another in list order.
			/// </summary>
			public void Serialize(Writer writer, object sizeCacheId) {
				if(_RoomId != null) {
					writer.WriteTag(1, WireType.LengthDelimited);
					writer.WriteString(_RoomId);
				}
				if(_RoomType != null) {
					writer.WriteTag(2, WireType.LengthDelimited);
					writer.WriteString(_RoomType);
				}
				if(_Visible) {
					writer.WriteTag(3, WireType.Varint);
					writer.WriteBool(_Visible);
				}
				// An empty list writes nothing, exactly like null, so the receiver cannot tell the
				// two apart.
				if(_RoomData != null && _RoomData.Count > 0) {
					foreach(var info in _RoomData) {
						// Null entries are skipped: a list of three with one null sends two
						// entries, and the receiver sees two pairs.
						if(info != null) {
							writer.WriteTag(4, WireType.LengthDelimited);
							// The token is passed down to each KeyValue, so the pair's own size
							// cache keys on the same object as this message's.
							writer.WriteMessage(info, sizeCacheId);
						}
					}
				}
				if(_IsDevRoom) {
					writer.WriteTag(5, WireType.Varint);
					writer.WriteBool(_IsDevRoom);
				}
			}

			/// <summary>
			/// RoomData is built lazily: the list is created on the first field-4 entry, and each
			/// later entry is appended in wire order. A message with no entries leaves RoomData
			/// null rather than empty.
			/// </summary>
			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								_RoomId = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "RoomId");
							}
							break;
						case 2:
							if(wireType == WireType.LengthDelimited) {
								_RoomType = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "RoomType");
							}
							break;
						case 3:
							if(wireType == WireType.Varint) {
								_Visible = reader.ReadBool();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Visible");
							}
							break;
						case 4:
							if(wireType == WireType.LengthDelimited) {
								// Lazy creation is why an absent repeated field decodes to null;
								// callers must allow for a null list.
								if(_RoomData == null) {
									_RoomData = new List<KeyValue>();
								}
								// A fresh KeyValue is given to ReadMessage for each entry, so
								// entries never share an instance.
								_RoomData.Add(reader.ReadMessage(new KeyValue()));
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "RoomData");
							}
							break;
						case 5:
							if(wireType == WireType.Varint) {
								_IsDevRoom = reader.ReadBool();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "IsDevRoom");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			/// <summary>
			/// Each pair adds its tag plus GetMessageSize for that pair, mirroring the per-entry
			/// loop in Serialize, and skips nulls in the same way. An empty or null list adds
			/// nothing.
			/// </summary>
			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_RoomId != null) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetStringSize(_RoomId);
				}
				if(_RoomType != null) {
					size += WireFormat.GetTagSize(2) + WireFormat.GetStringSize(_RoomType);
				}
				if(_Visible) {
					size += WireFormat.GetTagSize(3) + WireFormat.GetBoolSize(_Visible);
				}
				if(_RoomData != null && _RoomData.Count > 0) {
					foreach(var info in _RoomData) {
						if(info != null) {
							size += WireFormat.GetTagSize(4) + WireFormat.GetMessageSize(info, sizeCacheId);
						}
					}
				}
				if(_IsDevRoom) {
					size += WireFormat.GetTagSize(5) + WireFormat.GetBoolSize(_IsDevRoom);
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Reply to method 21, holding only the new room's id. CreateRoom hands just this string to
		/// its caller, and it is null if the reply left the field out.
		/// </summary>
		public class CreateRoomOutput : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public string RoomId {//1.RoomId
				get { return _RoomId; }
				set { _RoomId = value; }
			}
			private string _RoomId;

			public void Serialize(Writer writer, object sizeCacheId) {
				if(_RoomId != null) {
					writer.WriteTag(1, WireType.LengthDelimited);
					writer.WriteString(_RoomId);
				}
			}

			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								_RoomId = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "RoomId");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_RoomId != null) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetStringSize(_RoomId);
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Request for method 24: a room id, repeated join-data pairs under field 2 and a dev-room
		/// flag under field 3.
		/// </summary>
		public class JoinRoomArgs : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public string RoomId {//1.RoomId
				get { return _RoomId; }
				set { _RoomId = value; }
			}
			private string _RoomId;
			public List<KeyValue> JoinData {//2.JoinData
				get { return _JoinData; }
				set { _JoinData = value; }
			}
			private List<KeyValue> _JoinData;
			public bool IsDevRoom {//3.IsDevRoom
				get { return _IsDevRoom; }
				set { _IsDevRoom = value; }
			}
			private bool _IsDevRoom;

			/// <summary>
			/// The wire order is RoomId, then each non-null JoinData pair, then IsDevRoom when
			/// true. An empty JoinData list writes nothing, the same as null.
			/// </summary>
			public void Serialize(Writer writer, object sizeCacheId) {
				if(_RoomId != null) {
					writer.WriteTag(1, WireType.LengthDelimited);
					writer.WriteString(_RoomId);
				}
				if(_JoinData != null && _JoinData.Count > 0) {
					foreach(var info in _JoinData) {
						if(info != null) {
							writer.WriteTag(2, WireType.LengthDelimited);
							writer.WriteMessage(info, sizeCacheId);
						}
					}
				}
				if(_IsDevRoom) {
					writer.WriteTag(3, WireType.Varint);
					writer.WriteBool(_IsDevRoom);
				}
			}

			/// <summary>
			/// Only JoinData accumulates across repeated headers. RoomId and IsDevRoom keep the
			/// last value read.
			/// </summary>
			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								_RoomId = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "RoomId");
							}
							break;
						case 2:
							if(wireType == WireType.LengthDelimited) {
								if(_JoinData == null) {
									_JoinData = new List<KeyValue>();
								}
								_JoinData.Add(reader.ReadMessage(new KeyValue()));
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "JoinData");
							}
							break;
						case 3:
							if(wireType == WireType.Varint) {
								_IsDevRoom = reader.ReadBool();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "IsDevRoom");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			/// <summary>
			/// With RoomId set, two JoinData pairs and IsDevRoom false, the sum has three
			/// tag-plus-value terms: one for RoomId and one per pair. Nothing is added for the
			/// false flag.
			/// </summary>
			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_RoomId != null) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetStringSize(_RoomId);
				}
				if(_JoinData != null && _JoinData.Count > 0) {
					foreach(var info in _JoinData) {
						if(info != null) {
							size += WireFormat.GetTagSize(2) + WireFormat.GetMessageSize(info, sizeCacheId);
						}
					}
				}
				if(_IsDevRoom) {
					size += WireFormat.GetTagSize(3) + WireFormat.GetBoolSize(_IsDevRoom);
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Reply to method 24: a join key and a list of ServerEndpoint messages, which JoinRoom
		/// passes through unchanged.
		/// </summary>
		public class JoinRoomOutput : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public string JoinKey {//1.JoinKey
				get { return _JoinKey; }
				set { _JoinKey = value; }
			}
			private string _JoinKey;
			public List<ServerEndpoint> Endpoints {//2.Endpoints
				get { return _Endpoints; }
				set { _Endpoints = value; }
			}
			private List<ServerEndpoint> _Endpoints;

			public void Serialize(Writer writer, object sizeCacheId) {
				if(_JoinKey != null) {
					writer.WriteTag(1, WireType.LengthDelimited);
					writer.WriteString(_JoinKey);
				}
				if(_Endpoints != null && _Endpoints.Count > 0) {
					foreach(var info in _Endpoints) {
						if(info != null) {
							writer.WriteTag(2, WireType.LengthDelimited);
							writer.WriteMessage(info, sizeCacheId);
						}
					}
				}
			}

			/// <summary>
			/// Endpoints keeps the server's order, one list entry per field-2 occurrence. A reply
			/// with none leaves the list null.
			/// </summary>
			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								_JoinKey = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "JoinKey");
							}
							break;
						case 2:
							if(wireType == WireType.LengthDelimited) {
								if(_Endpoints == null) {
									_Endpoints = new List<ServerEndpoint>();
								}
								_Endpoints.Add(reader.ReadMessage(new ServerEndpoint()));
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Endpoints");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_JoinKey != null) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetStringSize(_JoinKey);
				}
				if(_Endpoints != null && _Endpoints.Count > 0) {
					foreach(var info in _Endpoints) {
						if(info != null) {
							size += WireFormat.GetTagSize(2) + WireFormat.GetMessageSize(info, sizeCacheId);
						}
					}
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Address and port pair nested inside join replies, as a repeated element of
		/// JoinRoomOutput and CreateJoinRoomOutput.
		/// </summary>
		public class ServerEndpoint : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public string Address {//1.Address
				get { return _Address; }
				set { _Address = value; }
			}
			private string _Address;
			public int Port {//2.Port
				get { return _Port; }
				set { _Port = value; }
			}
			private int _Port;

			/// <summary>
			/// A port of 0 is not written, so a zero port and a missing port decode the same way.
			/// </summary>
			public void Serialize(Writer writer, object sizeCacheId) {
				if(_Address != null) {
					writer.WriteTag(1, WireType.LengthDelimited);
					writer.WriteString(_Address);
				}
				if(_Port != 0) {
					writer.WriteTag(2, WireType.Varint);
					writer.WriteInt32(_Port);
				}
			}

			/// <summary>
			/// The port must arrive as a Varint and the address as LengthDelimited. Either mismatch
			/// throws rather than being skipped.
			/// </summary>
			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								_Address = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Address");
							}
							break;
						case 2:
							if(wireType == WireType.Varint) {
								_Port = reader.ReadInt32();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Port");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			/// <summary>
			/// GetInt32Size is added only for a non-zero port, matching Serialize.
			/// </summary>
			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_Address != null) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetStringSize(_Address);
				}
				if(_Port != 0) {
					size += WireFormat.GetTagSize(2) + WireFormat.GetInt32Size(_Port);
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Request for method 30. ResultLimit and ResultOffset are ints written as varints only
		/// when non-zero, and OnlyDevRooms only when true.
		/// </summary>
		public class ListRoomsArgs : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public string RoomType {//1.RoomType
				get { return _RoomType; }
				set { _RoomType = value; }
			}
			private string _RoomType;
			public List<KeyValue> SearchCriteria {//2.SearchCriteria
				get { return _SearchCriteria; }
				set { _SearchCriteria = value; }
			}
			private List<KeyValue> _SearchCriteria;
			public int ResultLimit {//3.ResultLimit
				get { return _ResultLimit; }
				set { _ResultLimit = value; }
			}
			private int _ResultLimit;
			public int ResultOffset {//4.ResultOffset
				get { return _ResultOffset; }
				set { _ResultOffset = value; }
			}
			private int _ResultOffset;
			public bool OnlyDevRooms {//5.OnlyDevRooms
				get { return _OnlyDevRooms; }
				set { _OnlyDevRooms = value; }
			}
			private bool _OnlyDevRooms;

			/// <summary>
			/// Search criteria go out as repeated KeyValue entries under field 2, after RoomType
			/// and before the paging numbers.
			/// </summary>
			public void Serialize(Writer writer, object sizeCacheId) {
				if(_RoomType != null) {
					writer.WriteTag(1, WireType.LengthDelimited);
					writer.WriteString(_RoomType);
				}
				if(_SearchCriteria != null && _SearchCriteria.Count > 0) {
					foreach(var info in _SearchCriteria) {
						if(info != null) {
							writer.WriteTag(2, WireType.LengthDelimited);
							writer.WriteMessage(info, sizeCacheId);
						}
					}
				}
				// A limit of 0 sends no field 3 at all, so an explicit zero limit cannot be told
				// apart from an unset one.
				if(_ResultLimit != 0) {
					writer.WriteTag(3, WireType.Varint);
					writer.WriteInt32(_ResultLimit);
				}
				if(_ResultOffset != 0) {
					writer.WriteTag(4, WireType.Varint);
					writer.WriteInt32(_ResultOffset);
				}
				if(_OnlyDevRooms) {
					writer.WriteTag(5, WireType.Varint);
					writer.WriteBool(_OnlyDevRooms);
				}
			}

			/// <summary>
			/// The paging numbers and the flag must arrive as Varint. The criteria list is created
			/// lazily and appended in wire order.
			/// </summary>
			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								_RoomType = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "RoomType");
							}
							break;
						case 2:
							if(wireType == WireType.LengthDelimited) {
								if(_SearchCriteria == null) {
									_SearchCriteria = new List<KeyValue>();
								}
								_SearchCriteria.Add(reader.ReadMessage(new KeyValue()));
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "SearchCriteria");
							}
							break;
						case 3:
							if(wireType == WireType.Varint) {
								_ResultLimit = reader.ReadInt32();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "ResultLimit");
							}
							break;
						case 4:
							if(wireType == WireType.Varint) {
								_ResultOffset = reader.ReadInt32();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "ResultOffset");
							}
							break;
						case 5:
							if(wireType == WireType.Varint) {
								_OnlyDevRooms = reader.ReadBool();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "OnlyDevRooms");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			/// <summary>
			/// Each non-zero paging number contributes its tag plus GetInt32Size of its value, in
			/// the same order Serialize writes them.
			/// </summary>
			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_RoomType != null) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetStringSize(_RoomType);
				}
				if(_SearchCriteria != null && _SearchCriteria.Count > 0) {
					foreach(var info in _SearchCriteria) {
						if(info != null) {
							size += WireFormat.GetTagSize(2) + WireFormat.GetMessageSize(info, sizeCacheId);
						}
					}
				}
				if(_ResultLimit != 0) {
					size += WireFormat.GetTagSize(3) + WireFormat.GetInt32Size(_ResultLimit);
				}
				if(_ResultOffset != 0) {
					size += WireFormat.GetTagSize(4) + WireFormat.GetInt32Size(_ResultOffset);
				}
				if(_OnlyDevRooms) {
					size += WireFormat.GetTagSize(5) + WireFormat.GetBoolSize(_OnlyDevRooms);
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Reply to method 30: a repeated list of RoomInfoMessage entries. An empty result set
		/// produces no field-1 entries, so Deserialize leaves Rooms null.
		/// </summary>
		public class ListRoomsOutput : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public List<RoomInfoMessage> Rooms {//1.Rooms
				get { return _Rooms; }
				set { _Rooms = value; }
			}
			private List<RoomInfoMessage> _Rooms;

			/// <summary>
			/// Null rooms in the list are skipped, so the written count can be smaller than
			/// Rooms.Count.
			/// </summary>
			public void Serialize(Writer writer, object sizeCacheId) {
				if(_Rooms != null && _Rooms.Count > 0) {
					foreach(var info in _Rooms) {
						if(info != null) {
							writer.WriteTag(1, WireType.LengthDelimited);
							writer.WriteMessage(info, sizeCacheId);
						}
					}
				}
			}

			/// <summary>
			/// Each field-1 entry decodes into a new RoomInfoMessage appended in the order
			/// received, which is the order ListRooms passes on.
			/// </summary>
			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								if(_Rooms == null) {
									_Rooms = new List<RoomInfoMessage>();
								}
								_Rooms.Add(reader.ReadMessage(new RoomInfoMessage()));
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Rooms");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_Rooms != null && _Rooms.Count > 0) {
					foreach(var info in _Rooms) {
						if(info != null) {
							size += WireFormat.GetTagSize(1) + WireFormat.GetMessageSize(info, sizeCacheId);
						}
					}
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// One listed room: its id, type, online user count and data pairs. An OnlineUsers of 0 is
		/// omitted on the wire and decodes as 0.
		/// </summary>
		public class RoomInfoMessage : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public string Id {//1.Id
				get { return _Id; }
				set { _Id = value; }
			}
			private string _Id;
			public string RoomType {//2.RoomType
				get { return _RoomType; }
				set { _RoomType = value; }
			}
			private string _RoomType;
			public int OnlineUsers {//3.OnlineUsers
				get { return _OnlineUsers; }
				set { _OnlineUsers = value; }
			}
			private int _OnlineUsers;
			public List<KeyValue> RoomData {//4.RoomData
				get { return _RoomData; }
				set { _RoomData = value; }
			}
			private List<KeyValue> _RoomData;

			/// <summary>
			/// Strings are written when non-null, the count when non-zero, and each non-null data
			/// pair as its own field-4 entry.
			/// </summary>
			public void Serialize(Writer writer, object sizeCacheId) {
				if(_Id != null) {
					writer.WriteTag(1, WireType.LengthDelimited);
					writer.WriteString(_Id);
				}
				if(_RoomType != null) {
					writer.WriteTag(2, WireType.LengthDelimited);
					writer.WriteString(_RoomType);
				}
				if(_OnlineUsers != 0) {
					writer.WriteTag(3, WireType.Varint);
					writer.WriteInt32(_OnlineUsers);
				}
				if(_RoomData != null && _RoomData.Count > 0) {
					foreach(var info in _RoomData) {
						if(info != null) {
							writer.WriteTag(4, WireType.LengthDelimited);
							writer.WriteMessage(info, sizeCacheId);
						}
					}
				}
			}

			/// <summary>
			/// RoomData pairs are appended in wire order, and two pairs with the same key stay as
			/// separate entries, since nothing here merges them.
			/// </summary>
			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								_Id = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Id");
							}
							break;
						case 2:
							if(wireType == WireType.LengthDelimited) {
								_RoomType = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "RoomType");
							}
							break;
						case 3:
							if(wireType == WireType.Varint) {
								_OnlineUsers = reader.ReadInt32();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "OnlineUsers");
							}
							break;
						case 4:
							if(wireType == WireType.LengthDelimited) {
								if(_RoomData == null) {
									_RoomData = new List<KeyValue>();
								}
								// Each pair gets its own new KeyValue instance, created lazily
								// with the list.
								_RoomData.Add(reader.ReadMessage(new KeyValue()));
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "RoomData");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			/// <summary>
			/// Sums the same four fields Serialize writes, including one tag-plus-message term per
			/// non-null pair.
			/// </summary>
			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_Id != null) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetStringSize(_Id);
				}
				if(_RoomType != null) {
					size += WireFormat.GetTagSize(2) + WireFormat.GetStringSize(_RoomType);
				}
				if(_OnlineUsers != 0) {
					size += WireFormat.GetTagSize(3) + WireFormat.GetInt32Size(_OnlineUsers);
				}
				if(_RoomData != null && _RoomData.Count > 0) {
					foreach(var info in _RoomData) {
						if(info != null) {
							size += WireFormat.GetTagSize(4) + WireFormat.GetMessageSize(info, sizeCacheId);
						}
					}
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Request for method 27, combining CreateRoomArgs' fields with JoinData. IsDevRoom is
		/// field 6 here, whereas CreateRoomArgs uses 5 for it, so the two messages are not
		/// interchangeable.
		/// </summary>
		public class CreateJoinRoomArgs : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public string RoomId {//1.RoomId
				get { return _RoomId; }
				set { _RoomId = value; }
			}
			private string _RoomId;
			public string RoomType {//2.RoomType
				get { return _RoomType; }
				set { _RoomType = value; }
			}
			private string _RoomType;
			public bool Visible {//3.Visible
				get { return _Visible; }
				set { _Visible = value; }
			}
			private bool _Visible;
			public List<KeyValue> RoomData {//4.RoomData
				get { return _RoomData; }
				set { _RoomData = value; }
			}
			private List<KeyValue> _RoomData;
			/// <summary>
			/// The join pairs use field 5, one number after RoomData, and only that number
			/// separates them on the wire.
			/// </summary>
			public List<KeyValue> JoinData {//5.JoinData
				get { return _JoinData; }
				set { _JoinData = value; }
			}
			private List<KeyValue> _JoinData;
			public bool IsDevRoom {//6.IsDevRoom
				get { return _IsDevRoom; }
				set { _IsDevRoom = value; }
			}
			private bool _IsDevRoom;

			/// <summary>
			/// RoomData and JoinData are both KeyValue lists. They are written as two separate
			/// runs, all of RoomData first, and in each run null entries are skipped.
			/// </summary>
			public void Serialize(Writer writer, object sizeCacheId) {
				if(_RoomId != null) {
					writer.WriteTag(1, WireType.LengthDelimited);
					writer.WriteString(_RoomId);
				}
				if(_RoomType != null) {
					writer.WriteTag(2, WireType.LengthDelimited);
					writer.WriteString(_RoomType);
				}
				if(_Visible) {
					writer.WriteTag(3, WireType.Varint);
					writer.WriteBool(_Visible);
				}
				if(_RoomData != null && _RoomData.Count > 0) {
					foreach(var info in _RoomData) {
						if(info != null) {
							writer.WriteTag(4, WireType.LengthDelimited);
							writer.WriteMessage(info, sizeCacheId);
						}
					}
				}
				if(_JoinData != null && _JoinData.Count > 0) {
					foreach(var info in _JoinData) {
						if(info != null) {
							writer.WriteTag(5, WireType.LengthDelimited);
							writer.WriteMessage(info, sizeCacheId);
						}
					}
				}
				if(_IsDevRoom) {
					writer.WriteTag(6, WireType.Varint);
					writer.WriteBool(_IsDevRoom);
				}
			}

			/// <summary>
			/// Keeps two separately created lists. An entry under field 4 never lands in JoinData,
			/// or the reverse, even though both decode the same KeyValue type.
			/// </summary>
			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								_RoomId = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "RoomId");
							}
							break;
						case 2:
							if(wireType == WireType.LengthDelimited) {
								_RoomType = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "RoomType");
							}
							break;
						case 3:
							if(wireType == WireType.Varint) {
								_Visible = reader.ReadBool();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Visible");
							}
							break;
						case 4:
							if(wireType == WireType.LengthDelimited) {
								if(_RoomData == null) {
									_RoomData = new List<KeyValue>();
								}
								_RoomData.Add(reader.ReadMessage(new KeyValue()));
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "RoomData");
							}
							break;
						case 5:
							if(wireType == WireType.LengthDelimited) {
								if(_JoinData == null) {
									_JoinData = new List<KeyValue>();
								}
								_JoinData.Add(reader.ReadMessage(new KeyValue()));
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "JoinData");
							}
							break;
						case 6:
							if(wireType == WireType.Varint) {
								_IsDevRoom = reader.ReadBool();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "IsDevRoom");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			/// <summary>
			/// Adds tag size for fields 4 and 5 per non-null pair in each list, plus field 6 only
			/// when IsDevRoom is true.
			/// </summary>
			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_RoomId != null) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetStringSize(_RoomId);
				}
				if(_RoomType != null) {
					size += WireFormat.GetTagSize(2) + WireFormat.GetStringSize(_RoomType);
				}
				if(_Visible) {
					size += WireFormat.GetTagSize(3) + WireFormat.GetBoolSize(_Visible);
				}
				if(_RoomData != null && _RoomData.Count > 0) {
					foreach(var info in _RoomData) {
						if(info != null) {
							size += WireFormat.GetTagSize(4) + WireFormat.GetMessageSize(info, sizeCacheId);
						}
					}
				}
				if(_JoinData != null && _JoinData.Count > 0) {
					foreach(var info in _JoinData) {
						if(info != null) {
							size += WireFormat.GetTagSize(5) + WireFormat.GetMessageSize(info, sizeCacheId);
						}
					}
				}
				if(_IsDevRoom) {
					size += WireFormat.GetTagSize(6) + WireFormat.GetBoolSize(_IsDevRoom);
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Reply to method 27: the room id used, plus the same join key and endpoint data as
		/// JoinRoomOutput but numbered 2 and 3 instead of 1 and 2.
		/// </summary>
		public class CreateJoinRoomOutput : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public string RoomId {//1.RoomId
				get { return _RoomId; }
				set { _RoomId = value; }
			}
			private string _RoomId;
			public string JoinKey {//2.JoinKey
				get { return _JoinKey; }
				set { _JoinKey = value; }
			}
			private string _JoinKey;
			public List<ServerEndpoint> Endpoints {//3.Endpoints
				get { return _Endpoints; }
				set { _Endpoints = value; }
			}
			private List<ServerEndpoint> _Endpoints;

			public void Serialize(Writer writer, object sizeCacheId) {
				if(_RoomId != null) {
					writer.WriteTag(1, WireType.LengthDelimited);
					writer.WriteString(_RoomId);
				}
				if(_JoinKey != null) {
					writer.WriteTag(2, WireType.LengthDelimited);
					writer.WriteString(_JoinKey);
				}
				if(_Endpoints != null && _Endpoints.Count > 0) {
					foreach(var info in _Endpoints) {
						if(info != null) {
							writer.WriteTag(3, WireType.LengthDelimited);
							writer.WriteMessage(info, sizeCacheId);
						}
					}
				}
			}

			/// <summary>
			/// RoomId and JoinKey take the last value seen. Endpoints appends each field-3 entry as
			/// a new ServerEndpoint.
			/// </summary>
			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								_RoomId = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "RoomId");
							}
							break;
						case 2:
							if(wireType == WireType.LengthDelimited) {
								_JoinKey = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "JoinKey");
							}
							break;
						case 3:
							if(wireType == WireType.LengthDelimited) {
								if(_Endpoints == null) {
									_Endpoints = new List<ServerEndpoint>();
								}
								_Endpoints.Add(reader.ReadMessage(new ServerEndpoint()));
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Endpoints");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_RoomId != null) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetStringSize(_RoomId);
				}
				if(_JoinKey != null) {
					size += WireFormat.GetTagSize(2) + WireFormat.GetStringSize(_JoinKey);
				}
				if(_Endpoints != null && _Endpoints.Count > 0) {
					foreach(var info in _Endpoints) {
						if(info != null) {
							size += WireFormat.GetTagSize(3) + WireFormat.GetMessageSize(info, sizeCacheId);
						}
					}
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Error body that GetError decodes for PlayerIOError. An ErrorCode of 0 is omitted, so an
		/// error reply without field 1 yields code 0.
		/// </summary>
		public class ErrorOutput : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public int ErrorCode {//1.ErrorCode
				get { return _ErrorCode; }
				set { _ErrorCode = value; }
			}
			private int _ErrorCode;
			public string Message {//2.Message
				get { return _Message; }
				set { _Message = value; }
			}
			private string _Message;

			public void Serialize(Writer writer, object sizeCacheId) {
				if(_ErrorCode != 0) {
					writer.WriteTag(1, WireType.Varint);
					writer.WriteInt32(_ErrorCode);
				}
				if(_Message != null) {
					writer.WriteTag(2, WireType.LengthDelimited);
					writer.WriteString(_Message);
				}
			}

			/// <summary>
			/// ErrorCode must arrive as a Varint and Message as LengthDelimited. Other field
			/// numbers are skipped, so longer error layouts still decode into this message.
			/// </summary>
			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.Varint) {
								_ErrorCode = reader.ReadInt32();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "ErrorCode");
							}
							break;
						case 2:
							if(wireType == WireType.LengthDelimited) {
								_Message = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Message");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			/// <summary>
			/// Adds the code's varint size only when it is non-zero and the message size only when
			/// it is non-null.
			/// </summary>
			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_ErrorCode != 0) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetInt32Size(_ErrorCode);
				}
				if(_Message != null) {
					size += WireFormat.GetTagSize(2) + WireFormat.GetStringSize(_Message);
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Request for method 50, carrying four optional strings and extra KeyValue data. Null
		/// strings are left out, so a report with only Error set sends one field.
		/// </summary>
		public class WriteErrorArgs : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public string Source {//1.Source
				get { return _Source; }
				set { _Source = value; }
			}
			private string _Source;
			public string Error {//2.Error
				get { return _Error; }
				set { _Error = value; }
			}
			private string _Error;
			public string Details {//3.Details
				get { return _Details; }
				set { _Details = value; }
			}
			private string _Details;
			public string Stacktrace {//4.Stacktrace
				get { return _Stacktrace; }
				set { _Stacktrace = value; }
			}
			private string _Stacktrace;
			public List<KeyValue> ExtraData {//5.ExtraData
				get { return _ExtraData; }
				set { _ExtraData = value; }
			}
			private List<KeyValue> _ExtraData;

			/// <summary>
			/// Strings go out in field order 1 to 4, followed by each non-null ExtraData pair under
			/// field 5.
			/// </summary>
			public void Serialize(Writer writer, object sizeCacheId) {
				if(_Source != null) {
					writer.WriteTag(1, WireType.LengthDelimited);
					writer.WriteString(_Source);
				}
				if(_Error != null) {
					writer.WriteTag(2, WireType.LengthDelimited);
					writer.WriteString(_Error);
				}
				if(_Details != null) {
					writer.WriteTag(3, WireType.LengthDelimited);
					writer.WriteString(_Details);
				}
				if(_Stacktrace != null) {
					writer.WriteTag(4, WireType.LengthDelimited);
					writer.WriteString(_Stacktrace);
				}
				if(_ExtraData != null && _ExtraData.Count > 0) {
					foreach(var info in _ExtraData) {
						if(info != null) {
							writer.WriteTag(5, WireType.LengthDelimited);
							writer.WriteMessage(info, sizeCacheId);
						}
					}
				}
			}

			/// <summary>
			/// Mirrors Serialize, with ExtraData built lazily like every other repeated field here.
			/// </summary>
			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								_Source = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Source");
							}
							break;
						case 2:
							if(wireType == WireType.LengthDelimited) {
								_Error = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Error");
							}
							break;
						case 3:
							if(wireType == WireType.LengthDelimited) {
								_Details = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Details");
							}
							break;
						case 4:
							if(wireType == WireType.LengthDelimited) {
								_Stacktrace = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Stacktrace");
							}
							break;
						case 5:
							if(wireType == WireType.LengthDelimited) {
								if(_ExtraData == null) {
									_ExtraData = new List<KeyValue>();
								}
								_ExtraData.Add(reader.ReadMessage(new KeyValue()));
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "ExtraData");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_Source != null) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetStringSize(_Source);
				}
				if(_Error != null) {
					size += WireFormat.GetTagSize(2) + WireFormat.GetStringSize(_Error);
				}
				if(_Details != null) {
					size += WireFormat.GetTagSize(3) + WireFormat.GetStringSize(_Details);
				}
				if(_Stacktrace != null) {
					size += WireFormat.GetTagSize(4) + WireFormat.GetStringSize(_Stacktrace);
				}
				if(_ExtraData != null && _ExtraData.Count > 0) {
					foreach(var info in _ExtraData) {
						if(info != null) {
							size += WireFormat.GetTagSize(5) + WireFormat.GetMessageSize(info, sizeCacheId);
						}
					}
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Empty reply for method 50. Serialize writes nothing, Deserialize skips every field it
		/// meets, and the computed size is 0.
		/// </summary>
		public class WriteErrorOutput : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public void Serialize(Writer writer, object sizeCacheId) {
			}

			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				// Each header is skipped, so any content the server sends is consumed without
				// error and without being stored.
				while(reader.ReadHeader(out fieldId, out wireType)) {
					reader.Skip(fieldId, wireType);
				}
			}

			/// <summary>
			/// The cache still records the token even though the size is a constant 0.
			/// </summary>
			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Request for method 82: NewObject entries under field 1, and the LoadExisting flag,
		/// written only when true.
		/// </summary>
		public class LoadOrCreateObjectsArgs : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public List<NewObject> Objects {//1.Objects
				get { return _Objects; }
				set { _Objects = value; }
			}
			private List<NewObject> _Objects;
			public bool LoadExisting {//2.LoadExisting
				get { return _LoadExisting; }
				set { _LoadExisting = value; }
			}
			private bool _LoadExisting;

			/// <summary>
			/// Objects are written in list order with nulls skipped, and each nested message is
			/// given the same token.
			/// </summary>
			public void Serialize(Writer writer, object sizeCacheId) {
				if(_Objects != null && _Objects.Count > 0) {
					foreach(var info in _Objects) {
						if(info != null) {
							writer.WriteTag(1, WireType.LengthDelimited);
							writer.WriteMessage(info, sizeCacheId);
						}
					}
				}
				if(_LoadExisting) {
					writer.WriteTag(2, WireType.Varint);
					writer.WriteBool(_LoadExisting);
				}
			}

			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								if(_Objects == null) {
									_Objects = new List<NewObject>();
								}
								_Objects.Add(reader.ReadMessage(new NewObject()));
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Objects");
							}
							break;
						case 2:
							if(wireType == WireType.Varint) {
								_LoadExisting = reader.ReadBool();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "LoadExisting");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_Objects != null && _Objects.Count > 0) {
					foreach(var info in _Objects) {
						if(info != null) {
							size += WireFormat.GetTagSize(1) + WireFormat.GetMessageSize(info, sizeCacheId);
						}
					}
				}
				if(_LoadExisting) {
					size += WireFormat.GetTagSize(2) + WireFormat.GetBoolSize(_LoadExisting);
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// One object to create: a table name, a key and its properties as ObjectProperty messages.
		/// </summary>
		public class NewObject : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public string Table {//1.Table
				get { return _Table; }
				set { _Table = value; }
			}
			private string _Table;
			public string Key {//2.Key
				get { return _Key; }
				set { _Key = value; }
			}
			private string _Key;
			public List<ObjectProperty> Properties {//3.Properties
				get { return _Properties; }
				set { _Properties = value; }
			}
			private List<ObjectProperty> _Properties;

			/// <summary>
			/// Properties can nest: each ObjectProperty holds a ValueObject that may list further
			/// ObjectProperty or ArrayProperty entries. Serialize and CalculateSize therefore walk
			/// the whole tree, handing the same token to every level.
			/// </summary>
			public void Serialize(Writer writer, object sizeCacheId) {
				if(_Table != null) {
					writer.WriteTag(1, WireType.LengthDelimited);
					writer.WriteString(_Table);
				}
				if(_Key != null) {
					writer.WriteTag(2, WireType.LengthDelimited);
					writer.WriteString(_Key);
				}
				if(_Properties != null && _Properties.Count > 0) {
					foreach(var info in _Properties) {
						if(info != null) {
							writer.WriteTag(3, WireType.LengthDelimited);
							writer.WriteMessage(info, sizeCacheId);
						}
					}
				}
			}

			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								_Table = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Table");
							}
							break;
						case 2:
							if(wireType == WireType.LengthDelimited) {
								_Key = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Key");
							}
							break;
						case 3:
							if(wireType == WireType.LengthDelimited) {
								if(_Properties == null) {
									_Properties = new List<ObjectProperty>();
								}
								_Properties.Add(reader.ReadMessage(new ObjectProperty()));
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Properties");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_Table != null) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetStringSize(_Table);
				}
				if(_Key != null) {
					size += WireFormat.GetTagSize(2) + WireFormat.GetStringSize(_Key);
				}
				if(_Properties != null && _Properties.Count > 0) {
					foreach(var info in _Properties) {
						if(info != null) {
							size += WireFormat.GetTagSize(3) + WireFormat.GetMessageSize(info, sizeCacheId);
						}
					}
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// A named value: Name plus a single nested ValueObject. A null Value writes no field 2 and
		/// decodes as null.
		/// </summary>
		public class ObjectProperty : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public string Name {//1.Name
				get { return _Name; }
				set { _Name = value; }
			}
			private string _Name;
			public ValueObject Value {//2.Value
				get { return _Value; }
				set { _Value = value; }
			}
			private ValueObject _Value;

			public void Serialize(Writer writer, object sizeCacheId) {
				if(_Name != null) {
					writer.WriteTag(1, WireType.LengthDelimited);
					writer.WriteString(_Name);
				}
				if(_Value != null) {
					writer.WriteTag(2, WireType.LengthDelimited);
					writer.WriteMessage(_Value, sizeCacheId);
				}
			}

			/// <summary>
			/// A second Value field replaces the first instead of merging with it, because
			/// ReadMessage is given a fresh ValueObject each time.
			/// </summary>
			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								_Name = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Name");
							}
							break;
						case 2:
							if(wireType == WireType.LengthDelimited) {
								// The nested value must be LengthDelimited, since it is a whole
								// embedded message.
								_Value = reader.ReadMessage(new ValueObject());
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Value");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_Name != null) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetStringSize(_Name);
				}
				if(_Value != null) {
					size += WireFormat.GetTagSize(2) + WireFormat.GetMessageSize(_Value, sizeCacheId);
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Tagged union of value slots selected by ValueType. Each slot is written only when it
		/// differs from its default, so the reader relies on ValueType to know which slot to read.
		/// Example: ValueType Int with Int 0 writes only field 1 with value 1, and the reader sees
		/// Int 0 from the default. ValueType String (0) with String "" writes only field 2, as an
		/// empty string.
		/// </summary>
		public class ValueObject : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public ObjectValueType ValueType {//1.ValueType
				get { return _ValueType; }
				set { _ValueType = value; }
			}
			private ObjectValueType _ValueType;
			public string String {//2.String
				get { return _String; }
				set { _String = value; }
			}
			private string _String;
			public int Int {//3.Int
				get { return _Int; }
				set { _Int = value; }
			}
			private int _Int;
			public uint UInt {//4.UInt
				get { return _UInt; }
				set { _UInt = value; }
			}
			private uint _UInt;
			public long Long {//5.Long
				get { return _Long; }
				set { _Long = value; }
			}
			private long _Long;
			public bool Bool {//6.Bool
				get { return _Bool; }
				set { _Bool = value; }
			}
			private bool _Bool;
			public float Float {//7.Float
				get { return _Float; }
				set { _Float = value; }
			}
			private float _Float;
			public double Double {//8.Double
				get { return _Double; }
				set { _Double = value; }
			}
			private double _Double;
			public byte[] ByteArray {//9.ByteArray
				get { return _ByteArray; }
				set { _ByteArray = value; }
			}
			private byte[] _ByteArray;
			public long DateTime {//10.DateTime
				get { return _DateTime; }
				set { _DateTime = value; }
			}
			private long _DateTime;
			public List<ArrayProperty> ArrayProperties {//11.ArrayProperties
				get { return _ArrayProperties; }
				set { _ArrayProperties = value; }
			}
			private List<ArrayProperty> _ArrayProperties;
			public List<ObjectProperty> ObjectProperties {//12.ObjectProperties
				get { return _ObjectProperties; }
				set { _ObjectProperties = value; }
			}
			private List<ObjectProperty> _ObjectProperties;

			/// <summary>
			/// Float uses Fixed32 and Double Fixed64. The integer, enum, bool and DateTime slots
			/// use Varint, and String and ByteArray use LengthDelimited. Deserialize demands the
			/// same wire type for each field.
			/// </summary>
			public void Serialize(Writer writer, object sizeCacheId) {
				// ObjectValueType.String is 0 and so is never written. A string value is
				// recognized by the absence of field 1.
				if(_ValueType != 0) {
					writer.WriteTag(1, WireType.Varint);
					writer.WriteInt32((int)_ValueType);
				}
				if(_String != null) {
					writer.WriteTag(2, WireType.LengthDelimited);
					writer.WriteString(_String);
				}
				if(_Int != 0) {
					writer.WriteTag(3, WireType.Varint);
					writer.WriteInt32(_Int);
				}
				if(_UInt != 0) {
					writer.WriteTag(4, WireType.Varint);
					writer.WriteUInt32(_UInt);
				}
				if(_Long != 0L) {
					writer.WriteTag(5, WireType.Varint);
					writer.WriteInt64(_Long);
				}
				if(_Bool) {
					writer.WriteTag(6, WireType.Varint);
					writer.WriteBool(_Bool);
				}
				// Negative zero compares equal to 0F, so -0.0 is omitted and decodes as positive
				// zero. NaN compares unequal to zero and is written.
				if(_Float != 0F) {
					writer.WriteTag(7, WireType.Fixed32);
					writer.WriteFloat(_Float);
				}
				if(_Double != 0D) {
					writer.WriteTag(8, WireType.Fixed64);
					writer.WriteDouble(_Double);
				}
				// An empty but non-null byte array is still written, as a zero-length field,
				// unlike a null array, which writes nothing.
				if(_ByteArray != null) {
					writer.WriteTag(9, WireType.LengthDelimited);
					writer.WriteBytes(_ByteArray);
				}
				// DateTime is a long sent as a varint like Long, but under its own field number
				// 10, so the two slots never overwrite each other.
				if(_DateTime != 0L) {
					writer.WriteTag(10, WireType.Varint);
					writer.WriteInt64(_DateTime);
				}
				if(_ArrayProperties != null && _ArrayProperties.Count > 0) {
					foreach(var info in _ArrayProperties) {
						if(info != null) {
							writer.WriteTag(11, WireType.LengthDelimited);
							writer.WriteMessage(info, sizeCacheId);
						}
					}
				}
				if(_ObjectProperties != null && _ObjectProperties.Count > 0) {
					foreach(var info in _ObjectProperties) {
						if(info != null) {
							writer.WriteTag(12, WireType.LengthDelimited);
							writer.WriteMessage(info, sizeCacheId);
						}
					}
				}
			}

			/// <summary>
			/// Any slot can be filled regardless of ValueType. Nothing here checks that the slot
			/// present matches the declared type.
			/// </summary>
			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.Varint) {
								// The raw int is cast without checking it against ObjectValueType,
								// so an unknown number stays as a numeric enum value.
								_ValueType = (ObjectValueType)reader.ReadInt32();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "ValueType");
							}
							break;
						case 2:
							if(wireType == WireType.LengthDelimited) {
								_String = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "String");
							}
							break;
						case 3:
							if(wireType == WireType.Varint) {
								_Int = reader.ReadInt32();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Int");
							}
							break;
						case 4:
							if(wireType == WireType.Varint) {
								_UInt = reader.ReadUInt32();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "UInt");
							}
							break;
						case 5:
							if(wireType == WireType.Varint) {
								_Long = reader.ReadInt64();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Long");
							}
							break;
						case 6:
							if(wireType == WireType.Varint) {
								_Bool = reader.ReadBool();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Bool");
							}
							break;
						case 7:
							if(wireType == WireType.Fixed32) {
								_Float = reader.ReadFloat();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Float");
							}
							break;
						case 8:
							if(wireType == WireType.Fixed64) {
								_Double = reader.ReadDouble();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Double");
							}
							break;
						case 9:
							if(wireType == WireType.LengthDelimited) {
								_ByteArray = reader.ReadBytes();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "ByteArray");
							}
							break;
						case 10:
							if(wireType == WireType.Varint) {
								_DateTime = reader.ReadInt64();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "DateTime");
							}
							break;
						case 11:
							if(wireType == WireType.LengthDelimited) {
								if(_ArrayProperties == null) {
									_ArrayProperties = new List<ArrayProperty>();
								}
								_ArrayProperties.Add(reader.ReadMessage(new ArrayProperty()));
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "ArrayProperties");
							}
							break;
						case 12:
							if(wireType == WireType.LengthDelimited) {
								if(_ObjectProperties == null) {
									_ObjectProperties = new List<ObjectProperty>();
								}
								_ObjectProperties.Add(reader.ReadMessage(new ObjectProperty()));
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "ObjectProperties");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			/// <summary>
			/// Adds exactly the slots Serialize writes under the same default tests, recursing
			/// through nested array and object properties with the same token.
			/// </summary>
			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_ValueType != 0) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetInt32Size((int)_ValueType);
				}
				if(_String != null) {
					size += WireFormat.GetTagSize(2) + WireFormat.GetStringSize(_String);
				}
				if(_Int != 0) {
					size += WireFormat.GetTagSize(3) + WireFormat.GetInt32Size(_Int);
				}
				if(_UInt != 0) {
					size += WireFormat.GetTagSize(4) + WireFormat.GetUInt32Size(_UInt);
				}
				if(_Long != 0L) {
					size += WireFormat.GetTagSize(5) + WireFormat.GetInt64Size(_Long);
				}
				if(_Bool) {
					size += WireFormat.GetTagSize(6) + WireFormat.GetBoolSize(_Bool);
				}
				if(_Float != 0F) {
					size += WireFormat.GetTagSize(7) + WireFormat.GetFloatSize(_Float);
				}
				if(_Double != 0D) {
					size += WireFormat.GetTagSize(8) + WireFormat.GetDoubleSize(_Double);
				}
				if(_ByteArray != null) {
					size += WireFormat.GetTagSize(9) + WireFormat.GetBytesSize(_ByteArray);
				}
				if(_DateTime != 0L) {
					size += WireFormat.GetTagSize(10) + WireFormat.GetInt64Size(_DateTime);
				}
				if(_ArrayProperties != null && _ArrayProperties.Count > 0) {
					foreach(var info in _ArrayProperties) {
						if(info != null) {
							size += WireFormat.GetTagSize(11) + WireFormat.GetMessageSize(info, sizeCacheId);
						}
					}
				}
				if(_ObjectProperties != null && _ObjectProperties.Count > 0) {
					foreach(var info in _ObjectProperties) {
						if(info != null) {
							size += WireFormat.GetTagSize(12) + WireFormat.GetMessageSize(info, sizeCacheId);
						}
					}
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// These numbers are what ValueObject writes as field 1, so renumbering a member changes
		/// what goes over the wire.
		/// </summary>
		public enum ObjectValueType {
			String = 0,
			Int = 1,
			UInt = 2,
			Long = 3,
			Bool = 4,
			Float = 5,
			Double = 6,
			ByteArray = 7,
			DateTime = 8,
			Array = 9,
			Obj = 10,
		}

		/// <summary>
		/// One array slot: its Index and the ValueObject stored at that index.
		/// </summary>
		public class ArrayProperty : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public int Index {//1.Index
				get { return _Index; }
				set { _Index = value; }
			}
			private int _Index;
			public ValueObject Value {//2.Value
				get { return _Value; }
				set { _Value = value; }
			}
			private ValueObject _Value;

			public void Serialize(Writer writer, object sizeCacheId) {
				// Index 0 is omitted, so the entry for the first slot carries only its value and
				// decodes with the default index 0.
				if(_Index != 0) {
					writer.WriteTag(1, WireType.Varint);
					writer.WriteInt32(_Index);
				}
				if(_Value != null) {
					writer.WriteTag(2, WireType.LengthDelimited);
					writer.WriteMessage(_Value, sizeCacheId);
				}
			}

			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.Varint) {
								_Index = reader.ReadInt32();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Index");
							}
							break;
						case 2:
							if(wireType == WireType.LengthDelimited) {
								_Value = reader.ReadMessage(new ValueObject());
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Value");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_Index != 0) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetInt32Size(_Index);
				}
				if(_Value != null) {
					size += WireFormat.GetTagSize(2) + WireFormat.GetMessageSize(_Value, sizeCacheId);
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Reply to method 82: the resulting objects as a repeated BigDBObject list, null when none
		/// were returned.
		/// </summary>
		public class LoadOrCreateObjectsOutput : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public List<BigDBObject> Objects {//1.Objects
				get { return _Objects; }
				set { _Objects = value; }
			}
			private List<BigDBObject> _Objects;

			public void Serialize(Writer writer, object sizeCacheId) {
				if(_Objects != null && _Objects.Count > 0) {
					foreach(var info in _Objects) {
						if(info != null) {
							writer.WriteTag(1, WireType.LengthDelimited);
							writer.WriteMessage(info, sizeCacheId);
						}
					}
				}
			}

			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								if(_Objects == null) {
									_Objects = new List<BigDBObject>();
								}
								_Objects.Add(reader.ReadMessage(new BigDBObject()));
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Objects");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_Objects != null && _Objects.Count > 0) {
					foreach(var info in _Objects) {
						if(info != null) {
							size += WireFormat.GetTagSize(1) + WireFormat.GetMessageSize(info, sizeCacheId);
						}
					}
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// A stored object as returned by loads: its key, a version string, properties, and a
		/// creator number sent as an unsigned varint.
		/// </summary>
		public class BigDBObject : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public string Key {//1.Key
				get { return _Key; }
				set { _Key = value; }
			}
			private string _Key;
			public string Version {//2.Version
				get { return _Version; }
				set { _Version = value; }
			}
			private string _Version;
			public List<ObjectProperty> Properties {//3.Properties
				get { return _Properties; }
				set { _Properties = value; }
			}
			private List<ObjectProperty> _Properties;
			public uint Creator {//4.Creator
				get { return _Creator; }
				set { _Creator = value; }
			}
			private uint _Creator;

			public void Serialize(Writer writer, object sizeCacheId) {
				if(_Key != null) {
					writer.WriteTag(1, WireType.LengthDelimited);
					writer.WriteString(_Key);
				}
				if(_Version != null) {
					writer.WriteTag(2, WireType.LengthDelimited);
					writer.WriteString(_Version);
				}
				if(_Properties != null && _Properties.Count > 0) {
					foreach(var info in _Properties) {
						if(info != null) {
							writer.WriteTag(3, WireType.LengthDelimited);
							writer.WriteMessage(info, sizeCacheId);
						}
					}
				}
				// A Creator of 0 is omitted and decodes as 0.
				if(_Creator != 0u) {
					writer.WriteTag(4, WireType.Varint);
					writer.WriteUInt32(_Creator);
				}
			}

			/// <summary>
			/// Creator is read with ReadUInt32 to match the WriteUInt32 in Serialize. Properties
			/// append lazily in wire order.
			/// </summary>
			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								_Key = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Key");
							}
							break;
						case 2:
							if(wireType == WireType.LengthDelimited) {
								_Version = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Version");
							}
							break;
						case 3:
							if(wireType == WireType.LengthDelimited) {
								if(_Properties == null) {
									_Properties = new List<ObjectProperty>();
								}
								_Properties.Add(reader.ReadMessage(new ObjectProperty()));
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Properties");
							}
							break;
						case 4:
							if(wireType == WireType.Varint) {
								_Creator = reader.ReadUInt32();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Creator");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_Key != null) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetStringSize(_Key);
				}
				if(_Version != null) {
					size += WireFormat.GetTagSize(2) + WireFormat.GetStringSize(_Version);
				}
				if(_Properties != null && _Properties.Count > 0) {
					foreach(var info in _Properties) {
						if(info != null) {
							size += WireFormat.GetTagSize(3) + WireFormat.GetMessageSize(info, sizeCacheId);
						}
					}
				}
				if(_Creator != 0u) {
					size += WireFormat.GetTagSize(4) + WireFormat.GetUInt32Size(_Creator);
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Single-use caller for method 82. Set Channel, Objects and LoadExisting, then call
		/// CallAsync once. A subclass supplies Convert to turn the raw output into T.
		/// </summary>
		public abstract class LoadOrCreateObjectsCall<T> {
			/// <summary>
			/// Must be set before CallAsync, which uses it without a null check.
			/// </summary>
			public PlayerIOService Channel;
			/// <summary>
			/// Set on the first CallAsync and not cleared anywhere in this class, so a second
			/// CallAsync on the same instance throws.
			/// </summary>
			bool inUse = false;
			/// <summary>
			/// Kept for the private success handler, which runs after the reply arrives, long after
			/// CallAsync has returned.
			/// </summary>
			Callback<T> onSuccess;

			/// <summary>
			/// Read when CallAsync runs. The args message holds this same list reference, not a
			/// copy.
			/// </summary>
			public List<NewObject> Objects;
			public bool LoadExisting;

			/// <summary>
			/// Guards against reuse, remembers onSuccess, and issues the call with a new args
			/// message built from the current field values.
			/// </summary>
			public void CallAsync(Callback<T> onSuccess, Callback<PlayerIOError> onError) {
				if(inUse) {
					throw new Exception("Caller already in use");
				} else {
					inUse = true;
					this.onSuccess = onSuccess;
					// The private success method is registered rather than onSuccess, so the
					// transport always decodes the output and Convert always runs. onError goes to
					// the channel unchanged.
					Channel.Call<LoadOrCreateObjectsArgs, LoadOrCreateObjectsOutput, PlayerIOError>(82, new LoadOrCreateObjectsArgs() { Objects = Objects, LoadExisting = LoadExisting }, new Callback<LoadOrCreateObjectsOutput>(success), onError);
				}
			}

			/// <summary>
			/// Runs Convert before checking onSuccess, so the subclass's conversion work, and any
			/// exception it throws, happens either way. On HttpChannel such an exception is caught
			/// and logged by call.
			/// </summary>
			void success(LoadOrCreateObjectsOutput output) {
				T result = Convert(output);
				if(onSuccess != null) {
					onSuccess(result);
				}
			}

			/// <summary>
			/// Subclasses choose the result type. The output's Objects list may be null when the
			/// reply contained no objects.
			/// </summary>
			public abstract T Convert(LoadOrCreateObjectsOutput output);
		}

		/// <summary>
		/// Request for method 85: a repeated list of BigDBObjectId entries, each naming a table and
		/// a list of keys.
		/// </summary>
		public class LoadObjectsArgs : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public List<BigDBObjectId> ObjectIds {//1.ObjectIds
				get { return _ObjectIds; }
				set { _ObjectIds = value; }
			}
			private List<BigDBObjectId> _ObjectIds;

			public void Serialize(Writer writer, object sizeCacheId) {
				if(_ObjectIds != null && _ObjectIds.Count > 0) {
					foreach(var info in _ObjectIds) {
						if(info != null) {
							writer.WriteTag(1, WireType.LengthDelimited);
							writer.WriteMessage(info, sizeCacheId);
						}
					}
				}
			}

			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								if(_ObjectIds == null) {
									_ObjectIds = new List<BigDBObjectId>();
								}
								_ObjectIds.Add(reader.ReadMessage(new BigDBObjectId()));
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "ObjectIds");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_ObjectIds != null && _ObjectIds.Count > 0) {
					foreach(var info in _ObjectIds) {
						if(info != null) {
							size += WireFormat.GetTagSize(1) + WireFormat.GetMessageSize(info, sizeCacheId);
						}
					}
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Identifies objects in one table by a repeated list of key strings.
		/// </summary>
		public class BigDBObjectId : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public string Table {//1.Table
				get { return _Table; }
				set { _Table = value; }
			}
			private string _Table;
			public List<string> Keys {//2.Keys
				get { return _Keys; }
				set { _Keys = value; }
			}
			private List<string> _Keys;

			public void Serialize(Writer writer, object sizeCacheId) {
				if(_Table != null) {
					writer.WriteTag(1, WireType.LengthDelimited);
					writer.WriteString(_Table);
				}
				// Each non-null key is its own field-2 entry, so keys "a", null, "b" are sent as
				// two entries.
				if(_Keys != null && _Keys.Count > 0) {
					foreach(var info in _Keys) {
						if(info != null) {
							writer.WriteTag(2, WireType.LengthDelimited);
							writer.WriteString(info);
						}
					}
				}
			}

			/// <summary>
			/// Keys are appended as plain strings in wire order. Table takes the last value seen.
			/// </summary>
			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								_Table = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Table");
							}
							break;
						case 2:
							if(wireType == WireType.LengthDelimited) {
								if(_Keys == null) {
									_Keys = new List<string>();
								}
								_Keys.Add(reader.ReadString());
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Keys");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_Table != null) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetStringSize(_Table);
				}
				if(_Keys != null && _Keys.Count > 0) {
					foreach(var info in _Keys) {
						if(info != null) {
							size += WireFormat.GetTagSize(2) + WireFormat.GetStringSize(info);
						}
					}
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Reply to method 85, with the same layout as LoadOrCreateObjectsOutput: BigDBObject
		/// entries under field 1.
		/// </summary>
		public class LoadObjectsOutput : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public List<BigDBObject> Objects {//1.Objects
				get { return _Objects; }
				set { _Objects = value; }
			}
			private List<BigDBObject> _Objects;

			public void Serialize(Writer writer, object sizeCacheId) {
				if(_Objects != null && _Objects.Count > 0) {
					foreach(var info in _Objects) {
						if(info != null) {
							writer.WriteTag(1, WireType.LengthDelimited);
							writer.WriteMessage(info, sizeCacheId);
						}
					}
				}
			}

			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								if(_Objects == null) {
									_Objects = new List<BigDBObject>();
								}
								_Objects.Add(reader.ReadMessage(new BigDBObject()));
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Objects");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_Objects != null && _Objects.Count > 0) {
					foreach(var info in _Objects) {
						if(info != null) {
							size += WireFormat.GetTagSize(1) + WireFormat.GetMessageSize(info, sizeCacheId);
						}
					}
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Single-use caller for method 85, with the same reuse guard and convert-then-callback
		/// flow as LoadOrCreateObjectsCall.
		/// </summary>
		public abstract class LoadObjectsCall<T> {
			public PlayerIOService Channel;
			bool inUse = false;
			Callback<T> onSuccess;

			/// <summary>
			/// Placed by reference into the args message when CallAsync runs.
			/// </summary>
			public List<BigDBObjectId> ObjectIds;

			public void CallAsync(Callback<T> onSuccess, Callback<PlayerIOError> onError) {
				if(inUse) {
					throw new Exception("Caller already in use");
				} else {
					inUse = true;
					this.onSuccess = onSuccess;
					// Registers the private success method so Convert always runs on a successful
					// reply.
					Channel.Call<LoadObjectsArgs, LoadObjectsOutput, PlayerIOError>(85, new LoadObjectsArgs() { ObjectIds = ObjectIds }, new Callback<LoadObjectsOutput>(success), onError);
				}
			}

			void success(LoadObjectsOutput output) {
				T result = Convert(output);
				if(onSuccess != null) {
					onSuccess(result);
				}
			}

			public abstract T Convert(LoadObjectsOutput output);
		}

		/// <summary>
		/// Request for method 88: the lock type as an int varint, the change sets, and
		/// CreateIfMissing.
		/// </summary>
		public class SaveObjectChangesArgs : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public BigDBLockType LockType {//1.LockType
				get { return _LockType; }
				set { _LockType = value; }
			}
			private BigDBLockType _LockType;
			public List<BigDBChangeSet> Changesets {//2.Changesets
				get { return _Changesets; }
				set { _Changesets = value; }
			}
			private List<BigDBChangeSet> _Changesets;
			public bool CreateIfMissing {//3.CreateIfMissing
				get { return _CreateIfMissing; }
				set { _CreateIfMissing = value; }
			}
			private bool _CreateIfMissing;

			public void Serialize(Writer writer, object sizeCacheId) {
				// NoLocks is 0 and is therefore not written. LockIndividual writes 1 and LockAll
				// writes 2.
				if(_LockType != 0) {
					writer.WriteTag(1, WireType.Varint);
					writer.WriteInt32((int)_LockType);
				}
				if(_Changesets != null && _Changesets.Count > 0) {
					foreach(var info in _Changesets) {
						if(info != null) {
							writer.WriteTag(2, WireType.LengthDelimited);
							writer.WriteMessage(info, sizeCacheId);
						}
					}
				}
				if(_CreateIfMissing) {
					writer.WriteTag(3, WireType.Varint);
					writer.WriteBool(_CreateIfMissing);
				}
			}

			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.Varint) {
								// The int is cast straight to BigDBLockType, so an unknown number
								// is kept as a numeric enum value.
								_LockType = (BigDBLockType)reader.ReadInt32();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "LockType");
							}
							break;
						case 2:
							if(wireType == WireType.LengthDelimited) {
								if(_Changesets == null) {
									_Changesets = new List<BigDBChangeSet>();
								}
								_Changesets.Add(reader.ReadMessage(new BigDBChangeSet()));
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Changesets");
							}
							break;
						case 3:
							if(wireType == WireType.Varint) {
								_CreateIfMissing = reader.ReadBool();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "CreateIfMissing");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_LockType != 0) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetInt32Size((int)_LockType);
				}
				if(_Changesets != null && _Changesets.Count > 0) {
					foreach(var info in _Changesets) {
						if(info != null) {
							size += WireFormat.GetTagSize(2) + WireFormat.GetMessageSize(info, sizeCacheId);
						}
					}
				}
				if(_CreateIfMissing) {
					size += WireFormat.GetTagSize(3) + WireFormat.GetBoolSize(_CreateIfMissing);
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// These numbers are sent as ints in SaveObjectChangesArgs, so changing one changes what
		/// goes over the wire.
		/// </summary>
		public enum BigDBLockType {
			NoLocks = 0,
			LockIndividual = 1,
			LockAll = 2,
		}

		/// <summary>
		/// Changes to one object addressed by Table and Key. OnlyIfVersion is sent only when
		/// non-null, and FullOverwrite only when true.
		/// </summary>
		public class BigDBChangeSet : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public string Table {//1.Table
				get { return _Table; }
				set { _Table = value; }
			}
			private string _Table;
			public string Key {//2.Key
				get { return _Key; }
				set { _Key = value; }
			}
			private string _Key;
			public string OnlyIfVersion {//3.OnlyIfVersion
				get { return _OnlyIfVersion; }
				set { _OnlyIfVersion = value; }
			}
			private string _OnlyIfVersion;
			public List<ObjectProperty> Changes {//4.Changes
				get { return _Changes; }
				set { _Changes = value; }
			}
			private List<ObjectProperty> _Changes;
			public bool FullOverwrite {//5.FullOverwrite
				get { return _FullOverwrite; }
				set { _FullOverwrite = value; }
			}
			private bool _FullOverwrite;

			/// <summary>
			/// Writes the addressing strings first, then each non-null change as its own field-4
			/// entry, then the flag.
			/// </summary>
			public void Serialize(Writer writer, object sizeCacheId) {
				if(_Table != null) {
					writer.WriteTag(1, WireType.LengthDelimited);
					writer.WriteString(_Table);
				}
				if(_Key != null) {
					writer.WriteTag(2, WireType.LengthDelimited);
					writer.WriteString(_Key);
				}
				if(_OnlyIfVersion != null) {
					writer.WriteTag(3, WireType.LengthDelimited);
					writer.WriteString(_OnlyIfVersion);
				}
				if(_Changes != null && _Changes.Count > 0) {
					foreach(var info in _Changes) {
						if(info != null) {
							writer.WriteTag(4, WireType.LengthDelimited);
							writer.WriteMessage(info, sizeCacheId);
						}
					}
				}
				if(_FullOverwrite) {
					writer.WriteTag(5, WireType.Varint);
					writer.WriteBool(_FullOverwrite);
				}
			}

			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								_Table = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Table");
							}
							break;
						case 2:
							if(wireType == WireType.LengthDelimited) {
								_Key = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Key");
							}
							break;
						case 3:
							if(wireType == WireType.LengthDelimited) {
								_OnlyIfVersion = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "OnlyIfVersion");
							}
							break;
						case 4:
							if(wireType == WireType.LengthDelimited) {
								if(_Changes == null) {
									_Changes = new List<ObjectProperty>();
								}
								_Changes.Add(reader.ReadMessage(new ObjectProperty()));
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Changes");
							}
							break;
						case 5:
							if(wireType == WireType.Varint) {
								_FullOverwrite = reader.ReadBool();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "FullOverwrite");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_Table != null) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetStringSize(_Table);
				}
				if(_Key != null) {
					size += WireFormat.GetTagSize(2) + WireFormat.GetStringSize(_Key);
				}
				if(_OnlyIfVersion != null) {
					size += WireFormat.GetTagSize(3) + WireFormat.GetStringSize(_OnlyIfVersion);
				}
				if(_Changes != null && _Changes.Count > 0) {
					foreach(var info in _Changes) {
						if(info != null) {
							size += WireFormat.GetTagSize(4) + WireFormat.GetMessageSize(info, sizeCacheId);
						}
					}
				}
				if(_FullOverwrite) {
					size += WireFormat.GetTagSize(5) + WireFormat.GetBoolSize(_FullOverwrite);
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Reply to method 88 listing version strings in wire order. SaveObjectChanges hands this
		/// list, possibly null, to its caller.
		/// </summary>
		public class SaveObjectChangesOutput : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public List<string> Versions {//1.Versions
				get { return _Versions; }
				set { _Versions = value; }
			}
			private List<string> _Versions;

			public void Serialize(Writer writer, object sizeCacheId) {
				if(_Versions != null && _Versions.Count > 0) {
					foreach(var info in _Versions) {
						if(info != null) {
							writer.WriteTag(1, WireType.LengthDelimited);
							writer.WriteString(info);
						}
					}
				}
			}

			/// <summary>
			/// Each field-1 entry appends one string, and the list is created only on the first
			/// entry.
			/// </summary>
			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								if(_Versions == null) {
									_Versions = new List<string>();
								}
								_Versions.Add(reader.ReadString());
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Versions");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_Versions != null && _Versions.Count > 0) {
					foreach(var info in _Versions) {
						if(info != null) {
							size += WireFormat.GetTagSize(1) + WireFormat.GetStringSize(info);
						}
					}
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// Error body for PlayerIORegistrationError. It keeps ErrorOutput's code and message at the
		/// same field numbers and adds four optional field-level messages.
		/// </summary>
		public class RegistrationErrorOutput : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public int ErrorCode {//1.ErrorCode
				get { return _ErrorCode; }
				set { _ErrorCode = value; }
			}
			private int _ErrorCode;
			public string Message {//2.Message
				get { return _Message; }
				set { _Message = value; }
			}
			private string _Message;
			public string UsernameError {//3.UsernameError
				get { return _UsernameError; }
				set { _UsernameError = value; }
			}
			private string _UsernameError;
			public string PasswordError {//4.PasswordError
				get { return _PasswordError; }
				set { _PasswordError = value; }
			}
			private string _PasswordError;
			public string EmailError {//5.EmailError
				get { return _EmailError; }
				set { _EmailError = value; }
			}
			private string _EmailError;
			public string CaptchaError {//6.CaptchaError
				get { return _CaptchaError; }
				set { _CaptchaError = value; }
			}
			private string _CaptchaError;

			public void Serialize(Writer writer, object sizeCacheId) {
				if(_ErrorCode != 0) {
					writer.WriteTag(1, WireType.Varint);
					writer.WriteInt32(_ErrorCode);
				}
				if(_Message != null) {
					writer.WriteTag(2, WireType.LengthDelimited);
					writer.WriteString(_Message);
				}
				if(_UsernameError != null) {
					writer.WriteTag(3, WireType.LengthDelimited);
					writer.WriteString(_UsernameError);
				}
				if(_PasswordError != null) {
					writer.WriteTag(4, WireType.LengthDelimited);
					writer.WriteString(_PasswordError);
				}
				if(_EmailError != null) {
					writer.WriteTag(5, WireType.LengthDelimited);
					writer.WriteString(_EmailError);
				}
				if(_CaptchaError != null) {
					writer.WriteTag(6, WireType.LengthDelimited);
					writer.WriteString(_CaptchaError);
				}
			}

			/// <summary>
			/// Decodes all six fields with the same wire-type checks. Absent field messages stay
			/// null for GetError to pass on.
			/// </summary>
			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.Varint) {
								_ErrorCode = reader.ReadInt32();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "ErrorCode");
							}
							break;
						case 2:
							if(wireType == WireType.LengthDelimited) {
								_Message = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Message");
							}
							break;
						case 3:
							if(wireType == WireType.LengthDelimited) {
								_UsernameError = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "UsernameError");
							}
							break;
						case 4:
							if(wireType == WireType.LengthDelimited) {
								_PasswordError = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "PasswordError");
							}
							break;
						case 5:
							if(wireType == WireType.LengthDelimited) {
								_EmailError = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "EmailError");
							}
							break;
						case 6:
							if(wireType == WireType.LengthDelimited) {
								_CaptchaError = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "CaptchaError");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_ErrorCode != 0) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetInt32Size(_ErrorCode);
				}
				if(_Message != null) {
					size += WireFormat.GetTagSize(2) + WireFormat.GetStringSize(_Message);
				}
				if(_UsernameError != null) {
					size += WireFormat.GetTagSize(3) + WireFormat.GetStringSize(_UsernameError);
				}
				if(_PasswordError != null) {
					size += WireFormat.GetTagSize(4) + WireFormat.GetStringSize(_PasswordError);
				}
				if(_EmailError != null) {
					size += WireFormat.GetTagSize(5) + WireFormat.GetStringSize(_EmailError);
				}
				if(_CaptchaError != null) {
					size += WireFormat.GetTagSize(6) + WireFormat.GetStringSize(_CaptchaError);
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}

		/// <summary>
		/// String pair used for room data, join data, search criteria and extra data. A null Key or
		/// Value is omitted, so a pair can arrive with either side null.
		/// </summary>
		public class KeyValue : IMessage {
			private object cachedSizeId;
			private int cachedSize;

			public string Key {//1.Key
				get { return _Key; }
				set { _Key = value; }
			}
			private string _Key;
			public string Value {//2.Value
				get { return _Value; }
				set { _Value = value; }
			}
			private string _Value;

			/// <summary>
			/// Key is written before Value, and each only when non-null, so an all-null pair
			/// encodes to zero bytes.
			/// </summary>
			public void Serialize(Writer writer, object sizeCacheId) {
				if(_Key != null) {
					writer.WriteTag(1, WireType.LengthDelimited);
					writer.WriteString(_Key);
				}
				if(_Value != null) {
					writer.WriteTag(2, WireType.LengthDelimited);
					writer.WriteString(_Value);
				}
			}

			public void Deserialize(Reader reader) {
				int fieldId;
				WireType wireType;

				while(reader.ReadHeader(out fieldId, out wireType)) {
					switch(fieldId) {
						case 1:
							if(wireType == WireType.LengthDelimited) {
								_Key = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Key");
							}
							break;
						case 2:
							if(wireType == WireType.LengthDelimited) {
								_Value = reader.ReadString();
							} else {
								throw new ProtocolErrors.ProtocolViolationException(fieldId, "Value");
							}
							break;
						default:
							reader.Skip(fieldId, wireType);
							break;
					}
				}
			}

			public int CalculateSize(object sizeCacheId) {
				if(cachedSizeId == sizeCacheId) {
					return cachedSize;
				}
				int size = 0;

				if(_Key != null) {
					size += WireFormat.GetTagSize(1) + WireFormat.GetStringSize(_Key);
				}
				if(_Value != null) {
					size += WireFormat.GetTagSize(2) + WireFormat.GetStringSize(_Value);
				}

				this.cachedSizeId = sizeCacheId;
				this.cachedSize = size;
				return size;
			}
		}
	}
}
