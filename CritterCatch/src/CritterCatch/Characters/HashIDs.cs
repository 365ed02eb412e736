/*
 * Caches Animator hashes for two base-layer state paths and the Speed parameter once in Awake, so
 * later lookups skip string hashing.
 */
using UnityEngine;

namespace CritterCatch.Characters
{
    public class HashIDs : MonoBehaviour
    {
        public int walk;
        public int run;
        public int speedFloat;

        void Awake()
        {
            walk = Animator.StringToHash("Base Layer.A_walk");
            run = Animator.StringToHash("Base Layer.A_run");
            speedFloat = Animator.StringToHash("Speed");
        }
    }
}
