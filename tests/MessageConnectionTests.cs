/*
 * Tests MessageConnection's handling of each wire protocol end to end over loopback. The
 * constructor accepts one socket in the background and hands it to a Peer that records every
 * message and, because Answers is set, echoes it back typed "re:" plus the original type. Each
 * test then talks to that server as a binary client, a raw byte writer, an RFC 6455 WebSocket
 * client, a draft WebSocket client or a plain HTTP client. The shared message carries one value of
 * each supported type, and the tests check that it survives each trip and that bad input or HTTP
 * requests end the connection.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PlayerIOClient;
using PlayerIOClient.Internal;
using Xunit;

public class MessageConnectionTests : IDisposable {
	class Peer : MessageConnection {
		public readonly BlockingCollection<Message> Messages = new BlockingCollection<Message>();
		public readonly ManualResetEventSlim Closed = new ManualResetEventSlim();
		public bool Answers;
		public HTTP_RESPONSE Reply;

		public override void OnMessage(Message message) {
			Messages.Add(message);
			if (Answers) {
				var answer = new Message("re:" + message.Type);
				for (int i = 0; i < message.Count; i++) answer.Add(message[i]);
				// The answer is sent from inside OnMessage, so a received message can be replied
				// to on the same connection before the handler returns.
				Send(answer);
			}
		}

		public override void Disconnected(SocketError error, string message) {
			Closed.Set();
		}

		/// <summary>
		/// Reply stays null unless a test sets it; the last test expects the connection to close
		/// without writing anything in that case.
		/// </summary>
		public override HTTP_RESPONSE GetHttpReply(HTTP_REQUEST request) {
			return Reply;
		}

		public Message Next() {
			Assert.True(Messages.TryTake(out var message, 5000));
			return message;
		}

		public void Setup(Socket socket) {
			Setup(new BufferPool(8192), new BufferPool(8192), socket, socket.RemoteEndPoint);
		}
	}

	readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
	readonly Peer server = new Peer() { Answers = true };
	readonly Socket client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
	/// <summary>
	/// One value of each value type Message accepts; Assert.Equal compares the boxed values, so a
	/// value that came back as another numeric type would fail.
	/// </summary>
	readonly Message every = new Message("every", "text", -1, 2u, -3L, 4ul, 1.5f, 2.5, true, new byte[] { 0, 255 });

	public MessageConnectionTests() {
		listener.Start();
		// Setup runs once a client connects; a test that never connects leaves the accept waiting
		// until Dispose stops the listener.
		Task.Run(() => server.Setup(listener.AcceptSocket()));
	}

	public void Dispose() {
		client.Dispose();
		listener.Stop();
	}

	int Port {
		get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
	}

	static void AssertSameValues(Message expected, Message actual) {
		Assert.Equal(expected.Count, actual.Count);
		for (int i = 0; i < expected.Count; i++) Assert.Equal(expected[i], actual[i]);
	}

	static byte[] Binary(Message message) {
		return new MessageSerializer().Serialize(message).Array;
	}

	static Message Read(byte[] binary) {
		var sink = new Peer();
		new MessageSerializer().Deserialize(binary, 0, binary.Length, sink);
		return sink.Next();
	}

	/// <summary>
	/// Reads until done is satisfied or the peer closes; with a predicate that never holds, it
	/// returns only after the close, so an empty result means the server closed without sending
	/// anything.
	/// </summary>
	byte[] ReceiveUntil(Func<byte[], bool> done) {
		var received = new byte[0];
		var buffer = new byte[4096];
		client.ReceiveTimeout = 5000;
		while (!done(received)) {
			int n = client.Receive(buffer);
			if (n == 0) break;
			received = received.Concat(buffer.Take(n)).ToArray();
		}
		return received;
	}

	[Fact]
	public void BinaryMessagesGoBothWays() {
		client.Connect(IPAddress.Loopback, Port);
		var peer = new Peer();
		peer.Setup(client);
		// The first byte on the connection picks the protocol; the split-chunk test writes the
		// same byte by hand.
		peer.SendProtocolSelection(MessageProtcol.Binary);
		peer.Send(every);
		var received = server.Next();
		Assert.Equal("every", received.Type);
		AssertSameValues(every, received);
		var answer = peer.Next();
		Assert.Equal("re:every", answer.Type);
		AssertSameValues(every, answer);
		// Sending fills the message's binary cache, and it stays set because nothing is added
		// afterwards.
		Assert.NotNull(every.SerializedCache_Binary);
	}

	[Fact]
	public void MessageSplitOverTwoChunksIsHandedOnWholeOnce() {
		client.Connect(IPAddress.Loopback, Port);
		client.NoDelay = true;
		var bytes = new byte[] { (byte)MessageProtcol.Binary }.Concat(Binary(every)).ToArray();
		client.Send(bytes, 0, 20, SocketFlags.None);
		// The first 20 bytes hold only part of the message, so nothing may be handed on until the
		// rest arrives.
		Assert.False(server.Messages.TryTake(out _, 300));
		client.Send(bytes, 20, bytes.Length - 20, SocketFlags.None);
		AssertSameValues(every, server.Next());
		Assert.False(server.Messages.TryTake(out _, 300));
	}

	[Fact]
	public void MalformedBinaryInputDisconnects() {
		client.Connect(IPAddress.Loopback, Port);
		// Length 6, type "x", then the unknown value type 99.
		client.Send(new byte[] { (byte)MessageProtcol.Binary, 6, 0, 0, 0, 1, 0, 0, 0, (byte)'x', 99 });
		Assert.True(server.Closed.Wait(5000));
		Assert.Empty(ReceiveUntil(r => false));
	}

	[Fact]
	public void SendingWhileAutoThrows() {
		// Assert.Throws wants exactly System.Exception, so a subclass thrown by Send would fail
		// this test; the Peer here was never set up.
		Assert.Throws<Exception>(() => new Peer().Send(new Message("x")));
	}

	[Fact]
	public async Task Rfc6455WebSocketCarriesMessages() {
		using (var socket = new ClientWebSocket()) {
			// This connection sends no protocol byte; the server recognises the WebSocket
			// handshake from the request itself.
			await socket.ConnectAsync(new Uri("ws://127.0.0.1:" + Port + "/"), CancellationToken.None);
			await socket.SendAsync(Binary(every), WebSocketMessageType.Binary, true, CancellationToken.None);
			AssertSameValues(every, server.Next());
			var buffer = new byte[4096];
			var result = await socket.ReceiveAsync(buffer, CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(5));
			Assert.Equal(WebSocketMessageType.Binary, result.MessageType);
			var answer = Read(buffer.Take(result.Count).ToArray());
			Assert.Equal("re:every", answer.Type);
			AssertSameValues(every, answer);
		}
	}

	[Fact]
	public void DraftWebSocketAnswersTheKeyChallengeAndCarriesBase64Frames() {
		client.Connect(IPAddress.Loopback, Port);
		// The two key headers and the eight bytes after the blank line form the draft key
		// challenge; the reply is read until it ends with the 16-byte answer below.
		client.Send(Encoding.ASCII.GetBytes("GET /demo HTTP/1.1\r\nHost: example.com\r\nConnection: Upgrade\r\nSec-WebSocket-Key2: 1_ tx7X d  <  nw  334J702) 7]o}` 0\r\n" +
			"Sec-WebSocket-Protocol: sample\r\nUpgrade: WebSocket\r\nSec-WebSocket-Key1: 18x 6]8vM;54 *(5:  {   U1]8  z [  8\r\nOrigin: http://example.com\r\n\r\nTm[K T2u"));
		var challenge = Encoding.ASCII.GetBytes("fQJ,fN/4F4!~K~MH");
		var reply = ReceiveUntil(r => r.Length >= 16 && r.Skip(r.Length - 16).SequenceEqual(challenge));
		Assert.StartsWith("HTTP/1.1 101", Encoding.ASCII.GetString(reply));

		// A draft frame is a 0x00 byte, the message's binary form as Base64 text, then 0xFF.
		client.Send(new byte[] { 0 }.Concat(Encoding.ASCII.GetBytes(Convert.ToBase64String(Binary(every)))).Concat(new byte[] { 0xFF }).ToArray());
		AssertSameValues(every, server.Next());
		var frame = ReceiveUntil(r => r.Contains((byte)0xFF));
		Assert.Equal(0, frame[0]);
		// This drops the 0x00 and 0xFF and assumes exactly one frame arrived.
		var answer = Read(Convert.FromBase64String(Encoding.ASCII.GetString(frame, 1, frame.Length - 2)));
		Assert.Equal("re:every", answer.Type);
	}

	[Fact]
	public void HttpRequestInTwoWritesGetsTheReplyThenTheConnectionCloses() {
		server.Reply = new HTTP_RESPONSE() { ContentType = "text/plain", Content = Encoding.UTF8.GetBytes("hello") };
		client.Connect(IPAddress.Loopback, Port);
		client.Send(Encoding.ASCII.GetBytes("GET /status HTTP/1.1\r\n"));
		// The pause makes the request arrive in two reads, so the server has to hold the partial
		// header until the blank line comes.
		Thread.Sleep(300);
		client.Send(Encoding.ASCII.GetBytes("Host: 127.0.0.1\r\n\r\n"));
		var reply = Encoding.UTF8.GetString(ReceiveUntil(r => false));
		Assert.StartsWith("HTTP/1.1 200 OK", reply);
		Assert.Contains("Content-Type: text/plain", reply);
		// The length 5 is the byte count of "hello" in UTF-8.
		Assert.Contains("Content-Length: 5", reply);
		Assert.EndsWith("hello", reply);
	}

	[Fact]
	public void HttpRequestWithoutReplyJustCloses() {
		client.Connect(IPAddress.Loopback, Port);
		client.Send(Encoding.ASCII.GetBytes("GET /status HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n"));
		Assert.Empty(ReceiveUntil(r => false));
		Assert.True(server.Closed.Wait(5000));
	}
}
