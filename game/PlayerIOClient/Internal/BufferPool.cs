using System.Collections.Generic;

namespace PlayerIOClient.Internal {
    /// <summary>
    /// Hands out byte arrays of one size and reuses the ones returned. Thread-safe.
    /// </summary>
    internal class BufferPool {
        readonly int bufferSize;
        readonly Stack<byte[]> free = new Stack<byte[]>();

        public BufferPool(int bufferSize) {
            this.bufferSize = bufferSize;
        }

        public byte[] CheckoutBuffer() {
            lock (this.free) {
                if (this.free.Count > 0) return this.free.Pop();
            }
            return new byte[this.bufferSize];
        }

        public void ReturnBuffer(byte[] buffer) {
            lock (this.free) {
                this.free.Push(buffer);
            }
        }
    }
}
