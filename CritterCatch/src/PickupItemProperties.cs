#region

using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

#endregion

/// <summary>
/// Gives a dropped item rising spin resistance once it has touched terrain, so it settles instead
/// of rolling forever.
/// </summary>
public class PickupItemProperties : MonoBehaviour
{
    private ObscuredBool _touched;
    private readonly ObscuredFloat _endDragAmount = 20f;

    // Use this for initialization
    private void Awake ()
    {
        // Set the scale of the child object to have the same size as the parent object
        GetComponent<Transform>().localScale = GetComponent<Transform>().lossyScale;
    }

	// Update is called once per frame
    private void Update()
    {
        // If object has collided with terrain, and object's angular drag is below the end drag amount
        if (_touched && _endDragAmount > GetComponent<Rigidbody>().angularDrag)
        {
            // Each frame adds deltaTime plus a fixed 0.08, so at 60 frames per second it grows
            // about 0.097 a frame and passes 20 after roughly 206 frames.
            GetComponent<Rigidbody>().angularDrag += Time.deltaTime + 0.08f;
        }
    }

    private void OnTriggerEnter(Component other)
    {
        if (other.gameObject.tag == "Terrain")
        {
            // Stays true from then on; nothing here clears it.
            _touched = true;
        }
    }

    private void OnTriggerStay(Component other)
    {
        // If item collides with coin
        if (other.gameObject.tag == "Pickup")
        {
            // Touching another pickup resets the drag to zero, so stacked items keep rolling until
            // the terrain contact builds it up again.
            GetComponent<Rigidbody>().angularDrag = 0f;
        }
    }
}
