using System.Collections.Generic;

namespace PlayerIOClient {
    /// <summary>
    /// A message of the socket library: a type and a list of values (string, int, uint, long, ulong,
    /// float, double, bool or byte[]). Each wire format's bytes are cached on it once sent.
    /// </summary>
    public class Message {
        public class Serialized {
            public readonly byte[] Array;
            public readonly int Start;
            public readonly int Count;

            public Serialized(byte[] array) {
                this.Array = array;
                this.Start = 0;
                this.Count = array.Length;
            }
        }

        internal Serialized SerializedCache_Binary;
        internal Serialized SerializedCache_Websocket6455Binary;
        internal Serialized SerializedCache_WebsocketV76Base64;
        readonly List<object> values = new List<object>();

        public Message(string type, params object[] parameters) {
            this.Type = type;
            this.Add(parameters);
        }

        public string Type { get; private set; }

        public int Count {
            get { return this.values.Count; }
        }

        public object this[int index] {
            get { return this.values[index]; }
        }

        /// <summary>
        /// Adding values drops the cached bytes, which no longer match.
        /// </summary>
        public void Add(params object[] parameters) {
            this.values.AddRange(parameters);
            this.SerializedCache_Binary = this.SerializedCache_Websocket6455Binary = this.SerializedCache_WebsocketV76Base64 = null;
        }
    }
}
