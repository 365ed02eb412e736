/*
 * Tracks one hat found by tag and lets keys either detach it as a free physics body or swap it for
 * a fresh copy of the newHat prefab worn on the head. Awake resolves the hat and the head once, so
 * both tagged objects must exist when it runs. The swap replaces the stored reference, so later
 * drops act on the new copy.
 */
using UnityEngine;
using CritterCatch.Managers;

namespace CritterCatch.Player
{
    public class HatTest : UnitySingleton<HatTest>
    {
        public GameObject hat;

        GameObject playerHead;

        public GameObject newHat;

        public bool AllowDropHat = false;

        public override void Awake()
        {
            base.Awake();

            hat = GameObject.FindGameObjectWithTag("Hat");
            playerHead = GameObject.FindGameObjectWithTag("Head");
        }

        // Keys are read in Update: GetKeyDown holds for one frame, and a frame may run no physics step.
        void Update()
        {
            if(Input.GetKeyDown("c") && hat != null)
            {
                DropHat();
            }

            if(Input.GetKeyDown("v") && hat != null && hat.activeSelf)
            {
                Destroy(hat);

                GameObject newPlayerHat = Instantiate(newHat) as GameObject;
                // The copy stays inactive while it is parented and posed, then is tagged and
                // shown, so it first appears already seated on the head.
                newPlayerHat.SetActive(false);
                newPlayerHat.transform.parent = playerHead.transform;
                newPlayerHat.transform.localPosition = Vector3.zero;
                newPlayerHat.transform.localScale = new Vector3(1f, 1f, 1f);
                newPlayerHat.transform.localRotation = new Quaternion(0f, 0f, 90f, 90f);
                newPlayerHat.tag = "Hat";
                newPlayerHat.SetActive(true);
                hat = newPlayerHat;

            }
        }

        public void DropHat()
        {
            // Dropping needs a current hat still worn and AllowDropHat turned on.
            if(hat && AllowDropHat && hat.transform.parent != null)
            {
                hat = GameObject.FindGameObjectWithTag("Hat");

                hat.transform.parent = null;
                // Physics takes over once the hat has no parent, and the parent check above then
                // blocks a second drop from adding another Rigidbody.
                hat.AddComponent<Rigidbody>();
                SphereCollider hatCollider = hat.AddComponent<SphereCollider>();
                hatCollider.radius = 0.15f;
                hatCollider.center = new Vector3(0f, 0.45f, 0f);
            }
        }


    }
}
