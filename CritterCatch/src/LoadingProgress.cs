/*
 * Loads Level_001 asynchronously and each frame copies its progress as a percentage into asyncP,
 * so 0.45 becomes 45.
 */
using UnityEngine;
using System.Collections;
public class LoadingProgress : MonoBehaviour
{
    public AsyncOperation async = null;
    public float asyncP = 0f;

    public void Start()
    {
        StartCoroutine(LoadLevelAsync());
    }

    // Update is called once per frame
    public void Update () 
    {
        LoadProgress();
    }

    IEnumerator LoadLevelAsync()
    {
        async = Application.LoadLevelAsync("Level_001");
        yield return async;
    }

    void LoadProgress()
    {
        if (async != null)
        {
            asyncP = async.progress * 100;
        }
    }
}
