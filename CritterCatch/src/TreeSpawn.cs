/*
 * At start, has the shared spawn manager spawn candy at this object's child points tagged
 * TreeSpawnPoint.
 */
using System.Linq;
using UnityEngine;

public class TreeSpawn : MonoBehaviour
{
    private void Start()
    {
        // Enumerating a Transform yields only its direct children, not deeper descendants.
        var spawnPoints = transform.Cast<Transform>().Where(spawnPoint => spawnPoint.tag == "TreeSpawnPoint").ToList();

        UnitySingleton<CritterCatch.Managers.SpawnManager>.Instance.SpawnCandy(spawnPoints, this.gameObject, false);
    }
}
