namespace NUtility.Shared {
  /// <summary>
  /// Builds a new T without arguments; made by Extensions.GetActivator.
  /// </summary>
  public delegate T ObjectActivator<T>();
}
