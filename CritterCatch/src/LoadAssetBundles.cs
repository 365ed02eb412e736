#region

using System;
using System.Collections;
using UnityEngine;

#endregion

/// <summary>
/// Downloads a bundle from BundleUrl, or loads it from the cache when Version matches, then either
/// loads everything and opens Level_001 or instantiates AssetName.
/// </summary>
public class LoadAssetBundles : MonoBehaviour
{
    public string BundleUrl;
    public string AssetName;
    public int Version;
    public bool SkipLoad;

    // Use this for initialization
    private void Start()
    {
        // Clear the cache
        Caching.CleanCache();

        // Get Bundle Asset From Server, If UpToDate Load From Cache; the developer's copy when no URL is set
        if (string.IsNullOrEmpty(BundleUrl))
            BundleUrl = "file:///C:\\Users\\DevUser\\Documents\\Development\\Studio\\CritterCatch\\Assets\\AssetBundles\\level1";

        // SkipLoad turns the whole download off.
        if (!SkipLoad)
        {
            StartCoroutine(DownloadAndCache());
        }
    }

    private IEnumerator DownloadAndCache()
    {
        // Wait for the cache to be ready
        while (!Caching.ready)
        {
            // LoadFromCacheOrDownload must not start until the cache system reports ready.
            yield return null;
        }

        // Start downloading if not already in the cache, otherwise load from the cache.
        using (WWW www = WWW.LoadFromCacheOrDownload(BundleUrl, Version))
        {
            // Wait for download to complete
            yield return www;

            if (www.error != null)
            {
                // The exception stops this coroutine, so nothing is loaded after a failed
                // download.
                throw new Exception("WWW download had an error:" + www.error);
            }

            AssetBundle bundle = www.assetBundle;

            // An empty AssetName means load all assets and go to the level.
            if (AssetName == string.Empty)
            {
                // Load all assets, called on different thread
                bundle.LoadAllAssetsAsync();

                // Load Level After
                Application.LoadLevel("Level_001");
            }
            else
            {
                // Extract an object and instantiate it
                Instantiate(bundle.LoadAsset(AssetName));

                // Unload the AssetBundles compressed contents to conserve memory but don't unload all instances
                bundle.Unload(false);
            }
        }
    }
}
