using System.Collections;
using JetBrains.Annotations;
using UnityEngine;

namespace CritterCatch.Player
{
    /// <summary>
    /// The player singleton: the movement axes and stats that input, characters and consumables
    /// set, the guarded pickup and drop, and the caught state an enemy's catch starts.
    /// </summary>
    public class PlayerBase : UnitySingleton<PlayerBase>
    {
        public float MovementAxisX;
        public float MovementAxisZ;
        public float LastMovementAxisX;
        public float LastMovementAxisZ;
        public float Speed;
        public float ObjectWeight;
        public float TurnSmoothing;
        public float AnimationSpeed;
        public Animator PlayerAnimator;
        public NavMeshAgent PlayerNavMesh;
        public Rigidbody PlayerRigidbody;
        public bool Caught;
        public bool CaughtSequence;

        [UsedImplicitly]
        public override void Awake()
        {
            base.Awake();
            // The animator belongs to the spawned animal, so Character sets it.
            PlayerNavMesh = GetComponent<NavMeshAgent>();
            PlayerRigidbody = GetComponent<Rigidbody>();
        }

        /// <summary>
        /// Picks up the closest item in reach, unless pickups are disabled, a pickup or drop is
        /// still running, or nothing is in reach (Pickup would throw then).
        /// </summary>
        public void PickupObject()
        {
            var pickup = PlayerPickup.Instance;
            if (pickup.PickingUpDisabled || pickup.IsPickingUp || PlayerDrop.Instance.IsDropping ||
                pickup.PickupItems.Count == 0)
                return;
            pickup.Pickup();
        }

        /// <summary>
        /// Drops the last item picked up, unless drops are disabled, a drop or pickup is still
        /// running, or nothing is carried (Drop would throw then).
        /// </summary>
        public void DropObject()
        {
            var drop = PlayerDrop.Instance;
            if (drop.DroppingDisabled || drop.IsDropping || PlayerPickup.Instance.IsPickingUp ||
                PlayerPickup.Instance.PickupItemsInStack.Count == 0)
                return;
            drop.Drop();
        }

        /// <summary>
        /// Blinks the meshes off and on every 0.15 s for 3 s, then ends the caught state so the
        /// player walks again and can be caught again.
        /// </summary>
        public IEnumerator PlayerCaught(GameObject[] meshes)
        {
            for (var i = 0; i < 20; i++)
            {
                foreach (var mesh in meshes)
                {
                    mesh.SetActive(i % 2 == 1);
                }
                yield return new WaitForSeconds(0.15f);
            }
            PlayerAnimator.SetBool("Caught", false);
            CaughtSequence = false;
        }
    }
}
