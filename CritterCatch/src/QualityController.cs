/*
 * Persists across scene loads and, on start, turns off vsync, targets 60 fps and keeps the screen
 * awake.
 */
using UnityEngine;

public class QualityController : MonoBehaviour {

	void Awake ()
    {
        DontDestroyOnLoad(this);
	}

    void Start ()
    {
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        
	}
	
}
