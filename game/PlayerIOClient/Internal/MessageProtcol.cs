namespace PlayerIOClient.Internal {
    /// <summary>
    /// The wire format of a MessageConnection, picked by the peer's first byte. Http is 'G', the
    /// first byte of a GET request; Auto is a value that no byte maps to.
    /// </summary>
    internal enum MessageProtcol {
        Auto = -1,
        Binary = 1,
        WebsocketRfc6544Binary = 2,
        WebsocketV76Base64 = 3,
        Http = 71,
    }

    /// <summary>
    /// Reads received bytes, which may hold part of a message or several, and hands each whole
    /// message to connection.OnMessage.
    /// </summary>
    internal interface IMessageDeserializer {
        void Deserialize(byte[] buffer, int start, int count, MessageConnection connection);
    }
}
