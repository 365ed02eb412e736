namespace Spellbook.Transport.Client
{
    /// <summary>
    /// Callbacks run on the connect thread or the receive path, not the caller's thread; exceptions
    /// they throw are logged and swallowed.
    /// </summary>
    public interface TransportToGameClientInterface<T> where T : class {
		void Connected(TransportClientConnection<T> connection, T state);
		void ConnectFailure(TransportClientConnection<T> connection, T state);
		void Disconnected(TransportClientConnection<T> connection, T state);
		void Received(TransportClientConnection<T> connection, byte[] bytes, int length, T state);
    };
}
