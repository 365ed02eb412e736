namespace NUtility.Shared {
  public interface INCompressionProvider {
    string Compress(string text);
    string Decompress(string compressedText);
    byte[] Compress(byte[] data);
    /// <summary>
    /// These dataLength overloads take an explicit byte count alongside the array.
    /// </summary>
    byte[] Compress(byte[] data, int dataLength);
    byte[] Decompress(byte[] compressedData);
    byte[] Decompress(byte[] compressedData, int dataLength);
  }
}
