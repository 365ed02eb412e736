using UnityEngine;

/// <summary>
/// Marks the Player object's item inventory; ItemInventoryGUI caches it.
/// </summary>
public class PlayerInventory : MonoBehaviour
{
}
