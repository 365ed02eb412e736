using System;

namespace NUtility.Shared.Logging {
  /// <summary>
  /// Each method has a sender-object overload and a string-tag overload, both taking the caller's
  /// method name; only the E overloads take sendEmail, which defaults to true.
  /// </summary>
  public interface ISpellbookLogger {
    bool Debug { get; set; }

    void I(object sender, string callerMethodName, string log);
    void I(string tag, string callerMethodName, string log);
    void D(object sender, string callerMethodName, string log);
    void D(string tag, string callerMethodName, string log);
    void W(object sender, string callerMethodName, string log);
    void W(string tag, string callerMethodName, string log);
    void E(object sender, string callerMethodName, Exception ex, bool sendEmail = true);
    void E(string tag, string callerMethodName, Exception ex, bool sendEmail = true);
    void E(object sender, string callerMethodName, string log, bool sendEmail = true);
    void E(string tag, string callerMethodName, string log, bool sendEmail = true);
  }
}
