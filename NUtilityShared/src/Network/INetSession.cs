namespace NUtility.Shared.Network {
  /// <summary>
  /// Implemented by NetSession, which sends each message framed with a 4-byte length.
  /// </summary>
  public interface INetSession {
    bool IsConnected { get; }
    string RemoteIdentity { get; }

    /// <summary>
    /// Sends the first length bytes of data as one message.
    /// </summary>
    void Send(byte[] data, int length);
    void Disconnect(string reason);
  }
}
