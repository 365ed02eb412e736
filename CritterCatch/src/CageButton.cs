using System.Collections;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// Cage button relates to the cage break, when properly positioned this will enable
/// the goal to release the critters. Currently it is set up to all the goal to be
/// broken from more angles then when originally designed.
/// </summary>
public class CageButton : MonoBehaviour
{
    private ObscuredBool _triggered;
    public Vector3 _position;
    public Vector3 _downPosition;
    public GameObject _cageBottom;
    public GameObject[] cageWalls;
    public GameObject[] Critters;
    public GameObject CritterFolder;
    public ObscuredFloat DropTime = 1.5f;

    /// <summary>
    /// The rest and pressed positions are captured once, so the button must not be moved before
    /// Awake. The pressed position is 0.2 units lower.
    /// </summary>
    private void Awake()
    {
        _position = transform.position;
        _downPosition = new Vector3(transform.position.x, transform.position.y - .2f, transform.position.z);
    }

    private void Start()
    {
        Critters = CritterFolder.transform.Cast<Transform>().Select(t => t.gameObject).ToArray();
    }

    private void OnTriggerStay(Component other)
    {
        if (other.tag == "PlayerTrigger")
        {
            // Sinks the button 0.01 units per physics step while the player stands on it.
            transform.position = Vector3.MoveTowards(transform.position, _downPosition, .01f);
        }

        // Until release, staying on the button keeps starting the drop timer. Leaving stops it, so
        // the player must hold for DropTime seconds.
        if (other.tag == "PlayerTrigger" && !_triggered)
        {
            {
                StartCoroutine("Drop");
            }
        }
    }

    private void OnTriggerExit(Component other)
    {
        if (other.tag == "PlayerTrigger")
        {
            StartCoroutine("returnToPosition");
            StopCoroutine("Drop");
        }
    }

    private IEnumerator returnToPosition()
    {
        while (transform.position != _position)
        {
            transform.position = Vector3.MoveTowards(transform.position, _position, .1f);
            yield return null;
        }
    }

    /// <summary>
    /// Releases the cage: critters become world pickups, the walls fall and the carve is removed.
    /// The walls are then hidden after 2 seconds.
    /// </summary>
    private IEnumerator Drop()
    {
        //loop through Critterlist get critter[i] and set to active
        if (!_triggered)
        {
            yield return new WaitForSeconds(DropTime);

            Critters = CritterFolder.transform.Cast<Transform>().Select(t => t.gameObject).ToArray();

            // New location for cage critters
            foreach (var critter in Critters)
            {
                // The Pickup tag and the WorldPickups parent make freed critters collectable and
                // countable in goals.
                critter.tag = "Pickup";
                critter.transform.parent = GameObject.Find("WorldPickups").transform;
            }
            
            // Allow critters to fall
            foreach (var critter in cageWalls)
            {
                // Turning off isKinematic hands the walls to physics so they can fall.
                critter.GetComponent<Rigidbody>().isKinematic = false;
            }

            // Remove Navmesh Obstacle from critter cage bottom
            _cageBottom.GetComponent<NavMeshObstacle>().carving = false;

            // remove cage walls
            foreach (var cage in cageWalls)
            {
                cage.GetComponent<BoxCollider>().enabled = false;
            }

            yield return new WaitForSeconds(2);
            foreach (var cage in cageWalls)
            {
                cage.GetComponent<Renderer>().enabled = false;
                cage.SetActive(false);
            }

            // Set only after the full sequence, so leaving during the final 2-second wait can
            // still cancel it.
            _triggered = true;
        }
    }

    // Not use yet
    public IEnumerator blinkCage()
    {        
        yield return new WaitForSeconds(2);
        // remove cage walls
        foreach (var cage in cageWalls)
        {
            cage.GetComponent<BoxCollider>().enabled = false;
        }

        foreach (var cage in cageWalls)
        {
            cage.GetComponent<Renderer>().enabled = false;
            cage.SetActive(false);
        }

        yield return null;
    }
}
