using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using NUtility.Shared.Logging;

namespace NUtility.Shared.Network {
  public static class DnsResolver {
    /// <summary>
    /// Calls back with the host and its address, or a null address when it can't be resolved. A
    /// host named in the HOST_MAP setting (name=address[:port],...) is answered with its mapped
    /// address at once; other names are asked of DNS in the background. The logger may be null.
    /// </summary>
    public static void Resolve(ISpellbookLogger logger, string host, bool preferIPv4, Action<string, IPAddress> callback) {
      var mapped = MappedAddress(host);
      if (mapped != null) {
        callback(host, mapped);
        return;
      }

      Task.Run(() => {
        IPAddress address = null;
        try {
          var addresses = Dns.GetHostAddresses(host);
          address = (preferIPv4 ? addresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork) : null)
            ?? addresses.FirstOrDefault();
        } catch (Exception ex) {
          if (logger != null)
            logger.W("DnsResolver", "Resolve", host + ": " + ex.Message);
        }
        callback(host, address);
      });
    }

    private static IPAddress MappedAddress(string host) {
      var map = Environment.GetEnvironmentVariable("HOST_MAP");
      if (string.IsNullOrEmpty(map))
        return null;
      foreach (var entry in map.Split(',')) {
        var parts = entry.Split('=');
        if (parts.Length == 2 && string.Equals(parts[0].Trim(), host, StringComparison.OrdinalIgnoreCase)) {
          var address = parts[1].Trim();
          var colon = address.LastIndexOf(':');
          if (colon > 0 && address.IndexOf(':') == colon)
            address = address.Substring(0, colon);
          IPAddress ip;
          if (IPAddress.TryParse(address, out ip))
            return ip;
        }
      }
      return null;
    }
  }
}
