/*
 * Looks up the Player-tagged object in Awake and caches its PlayerInventory component.
 */
using UnityEngine;

public class ItemInventoryGUI : MonoBehaviour 
{
	GameObject player;
	PlayerInventory playerItemInventory;

	void Awake()
	{
		player = GameObject.FindGameObjectWithTag ("Player");
		playerItemInventory = player.GetComponent<PlayerInventory> ();
	}
}
