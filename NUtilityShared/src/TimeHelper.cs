/*
 * Formats the current local time and UTC tick counts as strings in fixed log, clock, display and
 * file-name layouts.
 */
using System;

namespace NUtility.Shared {
  public static class TimeHelper {
    public const string LogTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
    public const string ClockTimeFormat = "H:mm:ss";
    public const string DisplayTimeFormat = "MM/dd/yy hh:mm:ss tt";
    public const string FileNameTimeFormat = "yyyyMMddHHmmss";

    public static string Now { get { return DateTime.Now.ToString(LogTimeFormat); } }

    public static string GetDisplayTime(long utcTicks) {
      // The ticks are read as UTC and converted to local time before formatting, so the output
      // reflects this machine's time zone.
      return new DateTime(utcTicks, DateTimeKind.Utc).ToLocalTime().ToString(DisplayTimeFormat);
    }

    public static string GetFileNameTime(long utcTicks) {
      return new DateTime(utcTicks, DateTimeKind.Utc).ToLocalTime().ToString(FileNameTimeFormat);
    }
  }
}
