namespace NUtility.Shared {
  public static class Arrays {
    /// <summary>
    /// FNV-1a over the contents, so arrays with the same bytes give the same hash.
    /// </summary>
    public static int ComputeHash(byte[] data) {
      unchecked {
        var hash = (int)2166136261;
        foreach (var b in data)
          hash = (hash ^ b) * 16777619;
        return hash;
      }
    }
  }
}
