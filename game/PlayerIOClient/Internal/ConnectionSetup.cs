using System.Net.Sockets;

namespace PlayerIOClient.Internal {
    internal static class ConnectionSetup {
        /// <summary>
        /// Turns TCP keep-alive on, so a peer that vanishes without closing is noticed.
        /// </summary>
        public static void SetKeepAlive(Socket socket) {
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
        }
    }
}
