using System.Linq;
using CritterCatch.Managers;
using UnityEngine;

/// <summary>
/// Goes on each cage when the goal is instantiated. Each cage will be filled
/// with critters based on the amount of childern are on the CageSpawn game object.
/// </summary>
public class CageSpawn : MonoBehaviour
{
    public GameObject Critters;
    
    private void Start()
    {
        // Only direct children tagged CageSpawn count as spawn points. Grandchildren are not
        // iterated.
        var spawnPoints = transform.Cast<Transform>()
            .Where(spawnPoint => spawnPoint.tag == "CageSpawn")
            .ToList();

        // The number of critters spawned follows the number of those children.
        UnitySingleton<SpawnManager>.Instance.SpawnCage(spawnPoints, Critters);
    }
}
