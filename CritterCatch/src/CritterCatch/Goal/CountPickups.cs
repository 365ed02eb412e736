/*
 * Tracks pickups entering and leaving one goal trigger by retagging them between "Pickup" and
 * "Score". It keeps a per-goal count and the shared Goal singleton total in step, and writes that
 * total to the UI. Each score raises SoundEvents.Scored, which Start routes to the AudioManager.
 */
using CritterCatch.Map;
using CritterCatch.Managers;
using JetBrains.Annotations;
using UnityEngine;

namespace CritterCatch.Goal
{

    /// <summary>
    /// Counts pickups that are within the Goal player trigger zone.
    /// </summary>
    public class CountPickups : MonoBehaviour
    {
        public int LocalGoalCount;

        [UsedImplicitly]
        private void Start()
        {
            // With several goals, each Start removes and re-adds the same static method, so one
            // score still plays its sound once.
            SoundEvents.Scored -= CCAudioListener;
            SoundEvents.Scored += CCAudioListener;
        }

        private static void CCAudioListener(string msg)
        {
            UnitySingleton<AudioManager>.Instance.PlayAudio(msg);
        }

        /// <summary>
        /// dont do this using OnTriggerStay
        /// </summary>
        [UsedImplicitly]
        private void OnTriggerEnter(Collider obj)
        {
            if (obj.tag != "Pickup" || obj.tag == "Score")
			    return;

            // Retagging to "Score" makes a later enter from the same collider return early, so a
            // pickup counts once until it leaves.
            obj.tag = "Score";
			Physics.IgnoreCollision(obj.transform.GetComponent<Collider>(), Object.FindObjectOfType<Collider>());

            SoundEvents.OnScored("PlayerScored");

            LocalGoalCount++;
            Map.Goal.Instance.GoalCount++;
            UpdateGoalUI();
        }

        [UsedImplicitly]
        private void OnTriggerExit(Collider obj)
        {
            if (obj.tag != "Score") return;

            // Restoring "Pickup" lets the object score again on re-entry; in then out moves the
            // total from 1 back to 0.
            obj.tag = "Pickup";
            LocalGoalCount--;
            Map.Goal.Instance.GoalCount--;
            UpdateGoalUI();
        }

        private static void UpdateGoalUI()
        {
            int allGoalCount = Map.Goal.Instance.GoalCount;
            string allGoalCountText = allGoalCount.ToString();
            UnitySingleton<UIManager>.Instance.DisplayGoalCount.text = allGoalCountText;
        }
    }
}
