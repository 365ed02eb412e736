/*
 * Runs the round countdown: Start fixes an absolute EndTime from WorldStartTime, and each Update
 * recomputes the seconds left and writes them as mm:ss to the UI timer. Under 20 seconds it raises
 * the music pitch and plays a warning animation, and at 1 second it ends the round. Ending pauses
 * the game and starts EndGameManager's win check, except in the Tutorial, where 180 seconds are
 * added instead.
 */
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using JetBrains.Annotations;
using UnityEngine;

namespace CritterCatch.Managers
{
    public class GameTimeManager : UnitySingleton<GameTimeManager>
    {
        /// <summary>
        /// Set when the round-end branch fires and reset only in OnEnable, so the end runs once per
        /// enable; after a Tutorial extension it also keeps the low-time warning from firing again.
        /// </summary>
        private bool _runOnce;
        private bool _timeLowColored;
        private StringBuilder _stringBuilder;
        public string Minutes;
        public string Seconds;
        public ObscuredFloat WorldRoundTime;
        public ObscuredFloat WorldStartTime;
        public ObscuredFloat EndTime;

        [UsedImplicitly]
        private void OnEnable()
        {
            _runOnce = false;
        }

        [UsedImplicitly]
        private void Start()
        {
            _stringBuilder = new StringBuilder();
            // Because Time.time stops advancing while timeScale is 0, pausing freezes the
            // countdown.
            EndTime = Time.time + (float) WorldStartTime;
        }

        [UsedImplicitly]
        private void Update()
        {
            WorldRoundTime = (float)EndTime - Time.time;

            var oldString = _stringBuilder;
            string oldTime = UnitySingleton<UIManager>.Instance.DisplayGameTime.text;

            // Example: 125.4 seconds left gives floor(2.09) = 2 and floor(5.4) = 5, shown as
            // "02:05".
            string newTime = Mathf.Floor((float) WorldRoundTime/60).ToString("00") + ":" +
                             Mathf.Floor((float) WorldRoundTime%60).ToString("00");


            UnitySingleton<UIManager>.Instance.DisplayGameTime.text = newTime;
            oldString.Replace(oldTime, newTime);

            if ((float) WorldRoundTime <= 20 && !UnitySingleton<EndGameManager>.Instance.RoundOver && !_runOnce)
            {
                GameObject.Find("BGM").GetComponent<AudioSource>().pitch = 1.15f;
                if (!_timeLowColored)
                {
                    GameObject.Find("GameTimeUI").GetComponent<Animation>().Play();
                    _timeLowColored = true;
                }
            }

            if (!((float) WorldRoundTime <= 1) || UnitySingleton<EndGameManager>.Instance.RoundOver || _runOnce) return;
            GameObject.Find("GameTimeUI").GetComponent<Animation>().Stop();
            _runOnce = true;
            GameObject.Find("BGM").GetComponent<AudioSource>().pitch = 1f;
            if (Application.loadedLevelName != "Tutorial")
            {
                UnitySingleton<GameManager>.Instance.Pause();
                StartCoroutine(UnitySingleton<EndGameManager>.Instance.CheckForWin());
            }
            else
            {
                EndTime = EndTime + 180;
            }
        }
    }
}
