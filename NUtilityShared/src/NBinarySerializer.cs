using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace NUtility.Shared {
  /// <summary>
  /// Serializes [Serializable] object graphs with the binary formatter.
  /// </summary>
  public class NBinarySerializer : INSerializeProvider {
    public void Serialize(object obj, out byte[] data, out int length) {
      using (var stream = new MemoryStream()) {
        new BinaryFormatter().Serialize(stream, obj);
        // GetBuffer hands back the stream's internal array, which can be longer than the written
        // bytes; length carries the real size.
        data = stream.GetBuffer();
        length = (int)stream.Length;
      }
    }

    public object Deserialize(byte[] data) {
      using (var stream = new MemoryStream(data)) {
        return new BinaryFormatter().Deserialize(stream);
      }
    }
  }
}
