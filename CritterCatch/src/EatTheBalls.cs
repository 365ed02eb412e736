using UnityEngine;

/// <summary>
/// Goal Area trigger super slow down.
/// </summary>
public class EatTheBalls : MonoBehaviour
{
    private void OnTriggerStay(Component other)
    {
        // Freezes scored pickups in place so they stay inside the goal.
        if (other.tag == "Score")
            other.gameObject.GetComponent<Rigidbody>().isKinematic = true;
    }
}
