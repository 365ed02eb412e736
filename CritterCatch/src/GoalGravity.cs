/*
 * Pulls each Pickup-tagged rigidbody inside this trigger toward its centre: trigger enter and exit
 * keep the set of items in range, and each physics step pushes every one of them.
 */
using UnityEngine;
using System.Collections.Generic;

public class GoalGravity : MonoBehaviour {
    public HashSet<GameObject> GoalGravityPickupItems; 
	public float gravitationalPull = 50f;

	// Use this for initialization
	public void Start () {
        GoalGravityPickupItems = new HashSet<GameObject>();
	}

    public void FixedUpdate()
    {
        if (GoalGravityPickupItems == null)
        {
            Debug.LogError("GoalGravity is NULL!");
            return;
        }

        foreach (GameObject obj in GoalGravityPickupItems)
        {
            if (obj.GetComponent<Rigidbody>())
            {
                // Normalizing keeps the force size fixed at gravitationalPull, so an item 1 unit
                // or 10 units away gets the same 50.
                obj.GetComponent<Rigidbody>().AddForce((this.transform.position - obj.transform.position).normalized * gravitationalPull);
            }
        }
    }

	public void OnTriggerEnter(Component other)
    {   
        if(other.tag == "Pickup")
        {
            GoalGravityPickupItems.Add(other.gameObject);            
        }
    }

    public void OnTriggerExit(Component other)
    {
        if (other.tag == "Pickup")
        {
            GoalGravityPickupItems.Remove(other.gameObject);
        }
    }
}
