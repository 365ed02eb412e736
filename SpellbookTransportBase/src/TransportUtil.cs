/*
 * Writes and reads little-endian length prefixes: PopulateHeader stores a content length in the
 * first 1, 2 or 4 buffer bytes, and the GetPayloadSize helpers decode the 2- and 4-byte forms.
 */
namespace Spellbook.Transport.Base {
	public static class TransportUtil {
		public static int GetPayloadSizeU16(byte[] buffer) {
			// Bytes 0x34, 0x12 decode to 0x1234, which is 4660.
			return buffer[0] | (buffer[1] << 8);
		}

		public static int GetPayloadSizeU32(byte[] buffer) {
			uint size = (uint)(buffer[0] | (buffer[1] << 8) | (buffer[2] << 16) | (buffer[3] << 24));
			// The bits are kept, so prefixes above int.MaxValue come back negative.
			return (int)size;
		}

		public static void PopulateHeader(byte[] buffer, int contentLength, TransportHeader header) {
			switch (header) {
				case TransportHeader.HEADER_U8:
					if (contentLength > byte.MaxValue) {
						throw new System.ArgumentException("Invalid byte size for header");
					}
					buffer[0] = (byte)contentLength;
					break;
				case TransportHeader.HEADER_U16:
					if (contentLength > ushort.MaxValue) {
						throw new System.ArgumentException("Invalid byte size for header");
					}
					// For example, 300 is stored as 44, then 1.
					buffer[0] = (byte)(contentLength % 256);
					buffer[1] = (byte)(contentLength / 256);
					break;
				case TransportHeader.HEADER_U32:
					buffer[0] = (byte)(contentLength % 256);
					buffer[1] = (byte)((contentLength >> 8) % 256);
					buffer[2] = (byte)((contentLength >> 16) % 256);
					buffer[3] = (byte)((contentLength >> 24) % 256);
					break;
				// Nothing is written, so the buffer is left unchanged.
				case TransportHeader.HEADER_NONE:
					return;
				default:
					throw new System.ArgumentException("Invalid send header size");
			}
		}
	}
}
