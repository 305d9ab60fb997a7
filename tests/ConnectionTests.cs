/*
 * Tests the socket Connection base class over a real loopback TCP pair. The constructor connects a
 * peer socket to a listener and accepts the server side, and every test hands that accepted socket
 * to Connection.Setup with fresh buffer pools. TestConnection records received chunks and
 * disconnect reasons in blocking collections, and the helpers wait up to five seconds for each
 * one, so a missing event fails the test instead of hanging it. The tests cover delivery and byte
 * counts, the ways a connection ends, and a receive handler that throws.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PlayerIOClient;
using PlayerIOClient.Internal;
using StandIns;
using Xunit;

public class ConnectionTests : IDisposable {
	class TestConnection : Connection {
		public readonly BlockingCollection<byte[]> Received = new BlockingCollection<byte[]>();
		public readonly BlockingCollection<SocketError> Reasons = new BlockingCollection<SocketError>();
		public bool ThrowOnNextBytes;

		/// <summary>
		/// The chunk is recorded before the throw, so the test still sees the byte that made the
		/// handler fail; the flag clears itself, so only one call throws.
		/// </summary>
		public override void ReceivedBytes(byte[] buffer, int start, int count) {
			Received.Add(buffer.Skip(start).Take(count).ToArray());
			if (ThrowOnNextBytes) {
				ThrowOnNextBytes = false;
				throw new InvalidOperationException("fails once");
			}
		}

		public override void Disconnected(SocketError error, string message) {
			Reasons.Add(error);
		}
	}

	readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
	readonly Socket peer = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
	readonly TestConnection connection = new TestConnection();
	readonly Socket accepted;

	public ConnectionTests() {
		listener.Start();
		peer.Connect(listener.LocalEndpoint);
		accepted = listener.AcceptSocket();
	}

	public void Dispose() {
		peer.Dispose();
		listener.Stop();
	}

	void Setup(int bufferSize = 1024, byte[] initialBytes = null) {
		// initialBytes are bytes already read from the socket before Setup; a null array is passed
		// with a count of 0.
		connection.Setup(new BufferPool(bufferSize), new BufferPool(1024), accepted, accepted.RemoteEndPoint, initialBytes, 0, initialBytes == null ? 0 : initialBytes.Length);
	}

	byte[] Next() {
		Assert.True(connection.Received.TryTake(out var bytes, 5000));
		return bytes;
	}

	byte[] PeerReads(int count) {
		var bytes = new byte[count];
		peer.ReceiveTimeout = 5000;
		// Receive can return fewer bytes than asked for, so this loops until all have arrived; a
		// zero return means the connection closed and fails the assertion instead of looping
		// forever.
		for (int read = 0; read < count;) {
			int n = peer.Receive(bytes, read, count - read, SocketFlags.None);
			Assert.True(n > 0);
			read += n;
		}
		return bytes;
	}

	SocketError Reason() {
		Assert.True(connection.Reasons.TryTake(out var reason, 5000));
		return reason;
	}

	[Fact]
	public void BytesFlowBothWaysAndAreCounted() {
		Setup(initialBytes: new byte[] { 9 });
		peer.Send(new byte[] { 1, 2, 3 });
		Assert.Equal(new byte[] { 9 }, Next());
		Assert.Equal(new byte[] { 1, 2, 3 }, Next());
		// 2500 bytes go out over 1024-byte buffers as 1024, 1024 and 452.
		var payload = Enumerable.Range(0, 2500).Select(i => (byte)(i * 7)).ToArray();
		connection.SendBytes(payload);
		Assert.Equal(payload, PeerReads(2500));
		var bandwidth = (BandwithMeasure)connection.Bandwidth;
		// The count is 3, not 4: the initial byte given to Setup is delivered but not counted as
		// received.
		Assert.Equal(3, bandwidth.TotalBytesReceived);
		Assert.Equal(2500, bandwidth.TotalBytesSent);
	}

	[Fact]
	public void PeerClosingDisconnectsOnce() {
		Setup();
		peer.Shutdown(SocketShutdown.Both);
		peer.Close();
		Reason();
		// A send after the disconnect must not raise a second disconnect within 300 ms.
		connection.SendBytes(new byte[] { 1 });
		Assert.False(connection.Reasons.TryTake(out _, 300));
	}

	[Fact]
	public void DisconnectGivesDisconnectingAndClosesTheSocket() {
		Setup();
		connection.Disconnect();
		Assert.Equal(SocketError.Disconnecting, Reason());
		peer.ReceiveTimeout = 5000;
		// A zero-byte read means the connection shut its socket down normally.
		Assert.Equal(0, peer.Receive(new byte[1]));
		Assert.False(connection.Reasons.TryTake(out _, 300));
	}

	[Fact]
	public void TooManySendsInFlightDropThePeer() {
		// The peer reads nothing, so once the socket's buffers are full the sends stay in flight.
		Setup(bufferSize: 65536);
		var chunk = new byte[65536];
		// The loop stops as soon as a reason arrives, and the cap of 2000 sends of 64 KiB each
		// (131,072,000 bytes) keeps it finite if none does.
		for (int i = 0; i < 2000 && connection.Reasons.Count == 0; i++) {
			connection.SendBytes(chunk);
		}
		Assert.Equal(SocketError.IOPending, Reason());
	}

	[Fact]
	public void ExceptionFromReceivedBytesIsReportedAndDoesNotStopTheLoop() {
		using var server = new ApiServer();
		PlayerIO.ApiEndpoint = server.Endpoint;
		new HB_FullInit().Start();
		Setup();
		connection.ThrowOnNextBytes = true;
		peer.Send(new byte[] { 1 });
		Assert.Equal(new byte[] { 1 }, Next());
		peer.Send(new byte[] { 2 });
		// Byte 2 still arrives after the throw, which shows the receive loop kept going.
		Assert.Equal(new byte[] { 2 }, Next());
		// The report reaches the web API through WriteError.
		Assert.True(server.Errors.TryTake(out var report, 10000));
		Assert.Equal("PlayerIOClient.SocketLibrary: fails once", report);
	}
}
