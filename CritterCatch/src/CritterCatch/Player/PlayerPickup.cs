/*
 * Tracks pickup objects inside the player's trigger, picks up the nearest one on request, and
 * collects coins on contact. Pickup pushes the chosen object onto PickupItemsInStack, which
 * PlayerDrop pops, so critters come back out in reverse order. While IsPickingUp is set, Update
 * turns the player and the character model toward the object. The PickingUp coroutine later hides
 * it, clears the flag and lowers speed by the carried weight. PlayerPanda reads IsPickingUp to
 * stop walking during that window.
 */
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CritterCatch.Managers;
using JetBrains.Annotations;
using UnityEngine;

namespace CritterCatch.Player
{
    public class PlayerPickup : UnitySingleton<PlayerPickup>
    {
        private ObscuredVector3 _endPos;
        public ObscuredBool IsPickingUp;
        public GameObject OtherObj;
        public ObscuredBool PickingUpDisabled;
        public ObscuredInt PickupCount;
        /// <summary>
        /// Objects currently in trigger range. Entries are added on enter and removed on exit or
        /// after a pickup completes.
        /// </summary>
        public List<GameObject> PickupItems;
        public Stack<GameObject> PickupItemsInStack;
        public GameObject Player;
        public GameObject Character;

        [UsedImplicitly]
        void Start()
        {
            Player = GameObject.FindGameObjectWithTag("Player");
            Character = GameObject.FindGameObjectWithTag("Character");
            PickupItems = new List<GameObject>();
            PickupItemsInStack = new Stack<GameObject>();
            SoundEvents.PlayerPickup -= CCAudioListener;
            SoundEvents.PlayerPickup += CCAudioListener;
        }

        private static void CCAudioListener(string msg)
        {
            AudioManager.Instance.PlayAudio(msg);
        }

        [UsedImplicitly]
        void Update()
        {
            if (!IsPickingUp)
                return;

            _endPos = new Vector3(Player.transform.position.x, 1.2f, Player.transform.position.z);
            var targetPoint = OtherObj.transform.position - Player.transform.position;
            targetPoint.y = 0;
            // RotateTowards takes radians, so at a 0.02 second frame the facing can turn up to 2
            // radians in one step.
            float singleStep = 100 * Time.deltaTime;

            Vector3 newDirection = Vector3.RotateTowards(Player.transform.forward, targetPoint, singleStep, 0);
            Player.transform.rotation = Quaternion.LookRotation(newDirection);
            Character.transform.rotation = Quaternion.LookRotation(newDirection);
            OtherObj.transform.position = Vector3.Slerp(OtherObj.transform.position, _endPos, 0);
            OtherObj.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
        }

        [UsedImplicitly]
        void OnTriggerEnter(Component other)
        {
            if (other.tag == "Pickup")
            {
                PickupItems.Add(other.gameObject);
            }

            // Coins are collected on contact: the coin is hidden, Goal's CoinCount goes up, and
            // the UI shows the new total.
            if (other.tag == "Coin")
            {
                SoundEvents.OnPlayerPickup("PlayerPickupCoin");
                other.gameObject.SetActive(false);
                Map.Goal.Instance.CoinCount++;
                UIManager.Instance.DisplayCoins.text = Map.Goal.Instance.CoinCount.ToString();
            }
        }

        [UsedImplicitly]
        void OnTriggerExit(Component other)
        {
            // Objects tagged Score are also removed from the range list on exit.
            if (other.tag == "Pickup" || other.tag == "Score")
            {
                PickupItems.Remove(other.gameObject);
            }
        }

        /// <summary>
        /// Needs at least one object in range. With an empty list, FindClosestPickup returns null
        /// and reading its name throws.
        /// </summary>
        public void Pickup(bool called = false)
        {
            OtherObj = FindClosestPickup(PickupItems);
            IsPickingUp = true;
            var animator = GameObject.FindGameObjectWithTag("Character").GetComponent<Animator>();
            animator.Play("A_putup");
            var objName = OtherObj.name;
            // Sound key example: Bear(Clone) becomes BearPickup.
            var correctedName = objName.Replace("(Clone)", string.Empty) + "Pickup";
            SoundEvents.OnPlayerPickup(correctedName);
            StartCoroutine(PickingUp());
            PickupItemsInStack.Push(OtherObj);
            PickupCount++;
            UIManager.Instance.DisplayObjectCarried.text = PickupCount.ToString();
        }

        /// <summary>
        /// Compares squared distances, which keep the same order as real distances without a square
        /// root: 3 and 4 units compare as 9 and 16. On a tie the earlier list entry wins because
        /// the test is strict.
        /// </summary>
        private GameObject FindClosestPickup(IEnumerable<GameObject> pickupItems)
        {
            GameObject closestPickup = null;
            var sqrDistanceToCenter = float.PositiveInfinity;
            foreach (var pickupItem in pickupItems)
            {
                Vector3 directionToTarget = pickupItem.transform.position - Player.transform.position;
                float dSqrToTarget = directionToTarget.sqrMagnitude;
                if (!(dSqrToTarget < sqrDistanceToCenter))
                    continue;
                closestPickup = pickupItem;
                sqrDistanceToCenter = dSqrToTarget;
            }

            return closestPickup;
        }

        private IEnumerator PickingUp()
        {
            // The object is hidden after 0.06 seconds but stays in the range list until the 1
            // second wait ends.
            yield return new WaitForSeconds(.06f);
            OtherObj.SetActive(false);
            yield return new WaitForSeconds(1.0f);
            PickupItems.Remove(OtherObj);
            IsPickingUp = false;
            // Example: a Cat at speed 7 with weight 0.4 moves at 6.6 while carrying one critter,
            // and each Drop adds the weight back.
            PlayerBase.Instance.Speed -= PlayerBase.Instance.ObjectWeight;
        }
    }
}
