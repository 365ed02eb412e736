// Stands in for the Unity engine (UnityEngine): WWW downloads, asset bundles and their cache.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>
    /// Fetches a file: or http: URL for real in the background (a host named in HOST_MAP, read at each call,
    /// is replaced by its address and port); isDone turns true when it ends, error holds the failure.
    /// </summary>
    public class WWW : IDisposable
    {
        static readonly HttpClient http = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(10) };
        readonly (string, int)? cacheKey;
        volatile bool done;
        byte[] data;

        public WWW(string url) : this(url, null) { }

        WWW(string url, (string, int)? cacheKey)
        {
            this.cacheKey = cacheKey;
            Task.Run(() => Fetch(url));
        }

        WWW(byte[] cached)
        {
            data = cached;
            done = true;
        }

        public bool isDone { get { return done; } }
        public string error { get; private set; }
        public AssetBundle assetBundle { get { return data == null ? null : new AssetBundle(); } }

        /// <summary>The bundle of that URL and version from the cache, else downloaded and cached.</summary>
        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            lock (Caching.bundles)
                if (Caching.bundles.TryGetValue((url, version), out byte[] cached)) return new WWW(cached);
            return new WWW(url, (url, version));
        }

        public void Dispose() { }

        async Task Fetch(string url)
        {
            try
            {
                var uri = new Uri(url);
                if (uri.IsFile)
                {
                    data = File.ReadAllBytes(uri.LocalPath);
                }
                else
                {
                    using (HttpResponseMessage response = await http.GetAsync(Rewrite(uri)))
                    {
                        if (!response.IsSuccessStatusCode) error = (int) response.StatusCode + " " + response.ReasonPhrase;
                        else data = await response.Content.ReadAsByteArrayAsync();
                    }
                }
                if (data != null && cacheKey != null)
                    lock (Caching.bundles) Caching.bundles[cacheKey.Value] = data;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            done = true;
        }

        static Uri Rewrite(Uri uri)
        {
            string map = Environment.GetEnvironmentVariable("HOST_MAP") ?? "";
            foreach (string entry in map.Split(','))
            {
                string[] parts = entry.Split('=');
                if (parts.Length != 2 || !string.Equals(parts[0].Trim(), uri.Host, StringComparison.OrdinalIgnoreCase)) continue;
                string[] address = parts[1].Trim().Split(':');
                var builder = new UriBuilder(uri) { Host = address[0] };
                if (address.Length == 2) builder.Port = int.Parse(address[1]);
                return builder.Uri;
            }
            return uri;
        }
    }

    /// <summary>A downloaded bundle; the stand-in holds no assets.</summary>
    public class AssetBundle : Object
    {
        public AssetBundleRequest LoadAllAssetsAsync() { return new AssetBundleRequest { isDone = true, progress = 1 }; }
        public Object LoadAsset(string name) { return null; }
        public void Unload(bool unloadAllLoadedObjects) { }
    }

    public class AssetBundleRequest : AsyncOperation
    {
    }

    /// <summary>Downloaded bundles by URL and version, in memory; always ready.</summary>
    public static class Caching
    {
        internal static readonly Dictionary<(string, int), byte[]> bundles = new Dictionary<(string, int), byte[]>();

        public static bool ready { get { return true; } }

        public static bool CleanCache()
        {
            lock (bundles) bundles.Clear();
            return true;
        }
    }
}
