#region

using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

#endregion

/// <summary>
/// Pressure button that sinks while the player stands on it and, after DropTime seconds of
/// standing, releases the sibling pickups under gravity.
/// </summary>
public class SpawnButton : MonoBehaviour
{
    /// <summary>
    /// The child object.
    /// </summary>
    private List<Transform> _childObj;

    /// <summary>
    /// Has the event already occurred?
    /// </summary>
    private ObscuredBool _triggered;

    // Not obscured - who cares?
    public Vector3 _position;
    public Vector3 _downPosition;

    public ObscuredFloat DropTime = 2f;

    private void Awake()
    {
        // Create list
        _childObj = new List<Transform>();

        // get the first position of the button
        _position = transform.position;
        // The pressed position sits 0.2 units below the starting position.
        _downPosition = new Vector3(transform.position.x, transform.position.y - 0.2f, transform.position.z);
    }

    private void OnTriggerStay (Component other)
    {
        if (other.tag == "PlayerTrigger")
        {
            // Moves at most 0.01 units per trigger-stay call, so a full press takes about 20
            // calls.
            transform.position = Vector3.MoveTowards(transform.position, _downPosition, 0.01f);

        }

        // If player has touched the button.
        if (other.tag == "PlayerTrigger" && !_triggered)
        {
            // Coroutine that lets the coins fall
            StartCoroutine("Drop");
        }
    }

    // Once player exits, the button goes up and the coroutine stops
	private void OnTriggerExit (Component other) 
    {
        if (other.tag == "PlayerTrigger")
        {
            StartCoroutine("returnToPosition");
            // Stopping the coroutine by name cancels the pending wait, so stepping off before
            // DropTime leaves the pickups in place.
            StopCoroutine("Drop");
        }

    }

    // Return button to original position
    private IEnumerator returnToPosition()
    {
        while (transform.position != _position)
        {
                transform.position = Vector3.MoveTowards(transform.position, _position, 0.1f);
                yield return null;
        }
    }

    /// <summary>
    /// After the drop time, this enables gravity on the coins, takes note of those coins
    /// and detaches them so they rain down.
    /// </summary>
    /// <returns>Coroutine</returns>
    private IEnumerator Drop ()
    {
        // Wait for the drop time
        yield return new WaitForSeconds(DropTime);

        // Do this operation once per level
        _triggered = true;

        // For each child object whose tag is "Pickup" do the following:
        // Source: http://stackoverflow.com/a/500624
        foreach (Transform child in transform.parent.Cast<Transform>().Where(child => child.tag == "Pickup"))
        {
            // coins become affected by gravity
            child.GetComponent<Rigidbody>().useGravity = true;
            
            // add child object to list
            _childObj.Add(child);
            
        }
        // For each child object in list, set its parent to null
        foreach (Transform child in _childObj)
        {
                // Parents are cleared in a second pass so that sibling pickups are not detached
                // while the parent's children are still being enumerated.
                child.parent = null;
        }


    }
}
