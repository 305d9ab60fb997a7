using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PlayerIOClient.Internal {
    /// <summary>
    /// An HTTP request gathered from received chunks: the request line, the headers (names compared
    /// without case) and the body.
    /// </summary>
    internal class HTTP_REQUEST {
        readonly MemoryStream received = new MemoryStream();

        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Resource;
        public Stream Body;

        /// <summary>
        /// True once the request line, the headers up to the blank line and the body are in. The
        /// body is Content-Length bytes, or the 8 key bytes of a draft-76 WebSocket handshake.
        /// </summary>
        public bool AddBytes(byte[] buffer, int start, int count) {
            this.received.Write(buffer, start, count);
            byte[] data = this.received.GetBuffer();
            int length = (int)this.received.Length;
            int bodyStart = -1;
            for (int i = 0; i < length - 1 && bodyStart < 0; i++) {
                if (data[i] != '\n') continue;
                if (data[i + 1] == '\n') bodyStart = i + 2;
                else if (data[i + 1] == '\r' && i + 2 < length && data[i + 2] == '\n') bodyStart = i + 3;
            }
            if (bodyStart < 0) return false;

            this.Headers.Clear();
            var lines = Encoding.UTF8.GetString(data, 0, bodyStart).Split('\n');
            var requestLine = lines[0].Trim().Split(' ');
            this.Resource = requestLine.Length > 1 ? requestLine[1] : "/";
            for (int i = 1; i < lines.Length; i++) {
                int colon = lines[i].IndexOf(':');
                if (colon > 0) this.Headers[lines[i].Substring(0, colon).Trim()] = lines[i].Substring(colon + 1).Trim();
            }

            string contentLength;
            int bodyLength = this.Headers.TryGetValue("content-length", out contentLength) ? int.Parse(contentLength) : this.Headers.ContainsKey("sec-websocket-key1") ? 8 : 0;
            if (length - bodyStart < bodyLength) return false;
            this.Body = new MemoryStream(data, bodyStart, bodyLength);
            return true;
        }
    }

    /// <summary>
    /// The reply to a plain HTTP request; it goes out as "200 OK".
    /// </summary>
    internal class HTTP_RESPONSE {
        public string ContentType;
        public byte[] Content;
        public Dictionary<string, string> Headers = new Dictionary<string, string>();
    }
}
