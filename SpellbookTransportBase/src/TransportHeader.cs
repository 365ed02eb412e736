namespace Spellbook.Transport.Base {
	/// <summary>
	/// Each value equals the header's byte count, so casting to int gives the prefix size;
	/// HEADER_NONE adds zero bytes.
	/// </summary>
	public enum TransportHeader {
		HEADER_NONE = 0,// so that we can get byte size out of it, to calculate final buffer min size: byte meta + header + content
		HEADER_U8 = 1,
		HEADER_U16 = 2,
		HEADER_U32 = 4
	}
}
