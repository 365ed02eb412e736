namespace NUtility.Shared {
  public interface INSerializeProvider {
    /// <summary>
    /// data may be longer than the serialized bytes; only the first length bytes are valid.
    /// </summary>
    void Serialize(object obj, out byte[] data, out int length);

    object Deserialize(byte[] data);
  }
}
