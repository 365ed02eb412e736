/*
 * Drops carried critters one at a time from the top of PlayerPickup's stack, either on a single
 * call or repeatedly while a hold is active. Each drop sets nextDrop to WorldRoundTime minus
 * dropRate. Update fires again only once the round time is at or below that mark. IsDropping
 * blocks held drops for 0.2 seconds after each Drop.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using CritterCatch.Managers;
using JetBrains.Annotations;
using UnityEngine;

namespace CritterCatch.Player
{
    public class PlayerDrop : UnitySingleton<PlayerDrop>
    {
        public ObscuredBool DroppingDisabled;
        public ObscuredBool IsDropping;
        public ObscuredBool dropHold;
        public ObscuredFloat dropRate = .5f;
        /// <summary>
        /// Example: with WorldRoundTime at 30 and dropRate 0.5, nextDrop is 29.5, so a held drop
        /// repeats once the round time reaches 29.5.
        /// </summary>
        public ObscuredFloat nextDrop;

        [UsedImplicitly]
        void Start()
        {
            // Unsubscribing first keeps the handler from being attached twice.
            SoundEvents.PlayerDrop -= CCAudioListener;
            SoundEvents.PlayerDrop += CCAudioListener;
            nextDrop = GameTimeManager.Instance.WorldRoundTime - dropRate;
        }

        private static void CCAudioListener(string msg)
        {
            AudioManager.Instance.PlayAudio(msg);
        }

        void Update()
        {
            if (!dropHold || GameTimeManager.Instance.WorldRoundTime > nextDrop || IsDropping)
                return;
            PlayerBase.Instance.DropObject();
            nextDrop = GameTimeManager.Instance.WorldRoundTime - dropRate;
        }

        /// <summary>
        /// Drops once right away, then lets Update repeat the drop until ReleaseDrop.
        /// </summary>
        public void HoldDrop()
        {
            PlayerBase.Instance.DropObject();
            dropHold = true;
            nextDrop = GameTimeManager.Instance.WorldRoundTime - dropRate;
        }

        public void ReleaseDrop()
        {
            dropHold = false;
            nextDrop = GameTimeManager.Instance.WorldRoundTime - dropRate;
        }

        public void Drop()
        {
            nextDrop = GameTimeManager.Instance.WorldRoundTime - dropRate;
            IsDropping = true;
            // Peek throws InvalidOperationException when nothing is carried, so callers need a
            // non-empty stack.
            GameObject pickupItem = PlayerPickup.Instance.PickupItemsInStack.Peek();
            var endPos = PlayerPickup.Instance.Player.transform.position;
            var pos = new Vector3(endPos.x, 1.5f, PlayerPickup.Instance.Player.transform.position.z);
            pickupItem.transform.position = pos;
            pickupItem.transform.localScale = new Vector3(.75f, .75f, .75f);
            pickupItem.SetActive(true);
            pickupItem.GetComponent<CritterMovement>().StopCritterWalking();
            TossBackwards(pickupItem);
            var objName = pickupItem.name;
            // Sound key example: Fox(Clone) becomes FoxDrop.
            var correctedName = objName.Replace("(Clone)", string.Empty) + "Drop";
            SoundEvents.OnPlayerDrop(correctedName);
            PlayerPickup.Instance.PickupItemsInStack.Pop();
            PlayerPickup.Instance.PickupCount--;
            UIManager.Instance.DisplayObjectCarried.text = PlayerPickup.Instance.PickupCount.ToString();
            StartCoroutine(Dropping());
        }

        private static void TossBackwards(GameObject pickupItem)
        {
            pickupItem.transform.rotation = PlayerPickup.Instance.transform.rotation;
            pickupItem.GetComponent<Rigidbody>().AddForce(0, 500, 0);
            pickupItem.GetComponent<Rigidbody>().AddForce(
                (-pickupItem.transform.forward + new Vector3(Random.Range(-1f, 1f), 0, 0)) * 200);
            // Adding ObjectWeight back undoes the speed cut that PlayerPickup applies when a
            // critter is picked up.
            PlayerBase.Instance.Speed += PlayerBase.Instance.ObjectWeight;
        }

        private System.Collections.IEnumerator Dropping()
        {
            yield return new WaitForSeconds(.2f);
            IsDropping = false;
        }
    }
}
