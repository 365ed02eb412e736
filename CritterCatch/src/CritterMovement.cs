using UnityEngine;

/// <summary>
/// Walking state of a critter that can be picked up.
/// </summary>
public class CritterMovement : MonoBehaviour
{
    /// <summary>
    /// Clears the walk flag of the critter's animator, as a dropped critter is tossed instead.
    /// </summary>
    public void StopCritterWalking()
    {
        GetComponent<Animator>().SetBool("Walking", false);
    }
}
