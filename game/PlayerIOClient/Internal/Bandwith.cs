using System;

namespace PlayerIOClient.Internal {
    /// <summary>
    /// Receives the byte counts of one connection.
    /// </summary>
    internal abstract class Bandwith {
        public abstract void ReceivedBytes(int count);
        public abstract void SentBytes(int count);
        public abstract void Closed();
    }

    /// <summary>
    /// Counts each direction's total, and its bytes over the last full window of the given length.
    /// Counts that come after Closed are ignored.
    /// </summary>
    internal class BandwithMeasure : Bandwith {
        readonly long windowTicks;
        long windowStart = DateTime.UtcNow.Ticks;
        long receivedInWindow, sentInWindow;
        long receivedLastWindow, sentLastWindow;
        long totalReceived, totalSent;
        bool closed;

        public BandwithMeasure(TimeSpan window) {
            this.windowTicks = window.Ticks;
        }

        public long TotalBytesReceived { get { lock (this) return this.totalReceived; } }
        public long TotalBytesSent { get { lock (this) return this.totalSent; } }
        public long BytesReceivedLastWindow { get { lock (this) { this.roll(); return this.receivedLastWindow; } } }
        public long BytesSentLastWindow { get { lock (this) { this.roll(); return this.sentLastWindow; } } }

        public override void ReceivedBytes(int count) {
            lock (this) {
                if (this.closed) return;
                this.roll();
                this.receivedInWindow += count;
                this.totalReceived += count;
            }
        }

        public override void SentBytes(int count) {
            lock (this) {
                if (this.closed) return;
                this.roll();
                this.sentInWindow += count;
                this.totalSent += count;
            }
        }

        public override void Closed() {
            lock (this) this.closed = true;
        }

        /// <summary>
        /// Moves to the window that holds now. The window just ended becomes the last full one; if
        /// more than one has passed, the last full one was empty.
        /// </summary>
        void roll() {
            long elapsed = (DateTime.UtcNow.Ticks - this.windowStart) / this.windowTicks;
            if (elapsed == 0) return;
            this.receivedLastWindow = elapsed == 1 ? this.receivedInWindow : 0;
            this.sentLastWindow = elapsed == 1 ? this.sentInWindow : 0;
            this.receivedInWindow = this.sentInWindow = 0;
            this.windowStart += elapsed * this.windowTicks;
        }
    }
}
