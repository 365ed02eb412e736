/*
 * Holds plain integer counters for a transport's connection attempts, failures, completed sends
 * and receives, byte totals and timeouts, and renders them all as one log line.
 */
namespace Spellbook.Transport.Base {
	public class TransportStats {
		public int numCompletedSends;
		public int numCompletedReceives;
		public int numBytesSent;
		public int numBytesReceived;
		public int numConnectionAttempts;
		public int numConnected;
		public int numConnectionFailures;
		public int timeouts;

		public override string ToString() {
			// Connection counters are listed first, then sends, receives and timeouts, which is
			// not the order the fields are declared in.
			string s = string.Format("[TransportStats]: ConnectionAttempts: {0} ConnectionFailures: {1} ConnectionsCompleted: {2} CompletedSends: {3} BytesSent: {4} CompletedRecevies: {5} BytesReceived: {6} Timeouts: {7}",
				this.numConnectionAttempts,
				this.numConnectionFailures,
				this.numConnected,
				this.numCompletedSends,
				this.numBytesSent,
				this.numCompletedReceives,
				this.numBytesReceived,
				this.timeouts
			);
			return s;
		}
	}
}
