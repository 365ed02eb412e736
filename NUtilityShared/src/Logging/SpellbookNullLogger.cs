using System;

namespace NUtility.Shared.Logging {
  /// <summary>
  /// Drops every log call.
  /// </summary>
  public class SpellbookNullLogger : ISpellbookLogger {
    /// <summary>
    /// Stores the value only; nothing here reads it.
    /// </summary>
    public bool Debug { get; set; }

    public void I(object sender, string callerMethodName, string log) { }
    public void I(string tag, string callerMethodName, string log) { }
    public void D(object sender, string callerMethodName, string log) { }
    public void D(string tag, string callerMethodName, string log) { }
    public void W(object sender, string callerMethodName, string log) { }
    public void W(string tag, string callerMethodName, string log) { }
    /// <summary>
    /// Optional defaults come from the static type at the call site, so these repeat true to match
    /// calls made through the interface.
    /// </summary>
    public void E(object sender, string callerMethodName, Exception ex, bool sendEmail = true) { }
    public void E(string tag, string callerMethodName, Exception ex, bool sendEmail = true) { }
    public void E(object sender, string callerMethodName, string log, bool sendEmail = true) { }
    public void E(string tag, string callerMethodName, string log, bool sendEmail = true) { }
  }
}
