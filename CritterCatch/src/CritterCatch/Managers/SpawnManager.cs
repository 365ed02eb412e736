/*
 * Fills a level with pooled objects when it starts. It places SpawnAmount items at random nav-mesh
 * points, one at each custom spawn marker, then CoinSpawnAmount coins. RandomPoint samples the XZ
 * rectangle set by the bounds fields and accepts a point only if it is near the nav mesh, farther
 * than minDistance from its edge, and clear of colliders within 0.75. It gives up after tryTimes
 * samples. The public methods put pooled objects at given transforms, optionally parenting them
 * and turning gravity off. Candy also gets a random material and tint, and cage objects are tagged
 * Caged. Colored debug lines show how far each sample got.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using CritterCatch.Utilties;
using UnityEngine;
using Random = UnityEngine.Random;

namespace CritterCatch.Managers
{
    public class SpawnManager : UnitySingleton<SpawnManager>
    {
        /// <summary>
        /// Filled in Awake, so the active CustomSpawnPoint objects are known before Start uses
        /// them.
        /// </summary>
        private GameObject[] _customSpawns;
        /// <summary>
        /// Default sampling area is x from -74 to 0 and z from -37 to 37, and the inspector can
        /// change it.
        /// </summary>
        public ObscuredFloat XMin = -74f;
        public ObscuredFloat XMax = 0f;
        public ObscuredFloat ZMin = -37f;
        public ObscuredFloat ZMax = 37f;
        public ObscuredInt SpawnAmount = 35;
        public ObscuredInt CoinSpawnAmount = 200;
        /// <summary>
        /// The list-based SetSpawnPoints, SpawnCandy and SpawnCage all stop with an error when this
        /// is empty, but only SpawnCandy reads a material from it.
        /// </summary>
        public Material[] DropItemMaterial;
        public bool DebugSpawnPts;

        public override void Awake()
        {
            // The base Awake runs before the spawn markers are cached.
            base.Awake();
            _customSpawns = GameObject.FindGameObjectsWithTag("CustomSpawnPoint");
        }

        private void Start()
        {
            // Order is world items, then custom markers, then coins. All three draw from
            // ObjectPooler.
            WorldSpawnPoints();
            SetSpawnPoints(_customSpawns);
            SpawnCoins();
        }

        public void SetSpawnPoints(GameObject[] spawnPoints, GameObject parent = null, bool gravity = true)
        {
            foreach (var spawnPoint in spawnPoints)
            {
                // Each marker takes one pooled object. Passing false for gravity turns off
                // useGravity on its Rigidbody, while true leaves it unchanged.
                var instance = ObjectPooler.Instance.GetPooledObject();
                instance.transform.position = spawnPoint.transform.position;

                if (parent != null)
                {
                    instance.transform.parent = parent.transform;
                }

                if (gravity == false)
                {
                    instance.GetComponent<Rigidbody>().useGravity = false;
                }

                // Activation comes last, after position and parent are set.
                instance.SetActive(true);
            }
        }

        public void SetSpawnPoints(List<Transform> spawnPoints, GameObject parent = null, bool gravity = true)
        {
            if (DropItemMaterial.Length == 0)
            {
                Debug.LogError("No item material, please add them in the GameController");
                return;
            }

            foreach (var spawnPoint in spawnPoints)
            {
                var instance = ObjectPooler.Instance.GetPooledObject();
                // Unlike the GameObject overload, this one reads positions straight from
                // Transforms.
                instance.transform.position = spawnPoint.position;

                if (parent != null)
                {
                    instance.transform.parent = parent.transform;
                }

                if (gravity == false)
                {
                    instance.GetComponent<Rigidbody>().useGravity = false;
                }

                instance.SetActive(true);
            }
        }

        private void WorldSpawnPoints()
        {
            // A failed RandomPoint skips that item, so 35 attempts with 3 failures place 32
            // objects.
            for (var i = 0; i < SpawnAmount; i++)
            {
                Vector3 point;
                if (RandomPoint(out point, 1, 20))
                {
                    var instance = ObjectPooler.Instance.GetPooledObject();
                    instance.transform.position = point;
                    instance.SetActive(true);
                }
            }
        }

        private void SpawnCoins()
        {
            for (var i = 0; i < CoinSpawnAmount; i++)
            {
                Vector3 point;
                if (RandomPoint(out point, 1, 20))
                {
                    var instance = ObjectPooler.Instance.GetPooledCoin();
                    // Overwrites the nav-mesh height with a fixed 0.75.
                    point.y = 0.75f; //Coins look better floating UI style. 
                    instance.transform.position = point;
                    instance.SetActive(true);
                }
            }
        }

        public void SpawnCandy(List<Transform> spawnPoints, GameObject parent = null, bool gravity = true)
        {
            if (DropItemMaterial.Length == 0)
            {
                Debug.LogError("No item material, please add them in the GameController");
                return;
            }

            foreach (var spawnPoint in spawnPoints)
            {
                var instance = ObjectPooler.Instance.GetPooledCandies();
                instance.transform.position = spawnPoint.position;

                if (parent != null)
                {
                    instance.transform.parent = parent.transform;
                }

                if (gravity == false)
                {
                    instance.GetComponent<Rigidbody>().useGravity = false;
                }
                {
                    // The integer Random.Range excludes its upper bound, so the index stays within
                    // 0 to Length-1. Each color channel falls between 0.5 and 1.
                    instance.GetComponent<Renderer>().material = DropItemMaterial[Random.Range(0, DropItemMaterial.Length)];
                    instance.GetComponent<Renderer>().material.SetColor("_Color", new Color(Random.Range(0.5f, 1), Random.Range(0.5f, 1), Random.Range(0.5f, 1)));
                }

                instance.SetActive(true);
            }
        }

        public void SpawnCage(List<Transform> spawnPoints, GameObject Critters)
        {
            if (DropItemMaterial.Length == 0)
            {
                Debug.LogError("No item material, please add them in the GameController");
                return;
            }

            foreach (var spawnPoint in spawnPoints)
            {
                var instance = ObjectPooler.Instance.GetPooledObject();
                instance.transform.position = spawnPoint.position;
                if (Critters != null)
                {
                    instance.transform.parent = Critters.transform;
                }
                // Caged objects come from the same pool as normal spawns, and only this tag sets
                // them apart.
                instance.tag = "Caged";
                instance.SetActive(true);
            }
        }

        public bool RandomPoint(out Vector3 result, float minDistance = 1, int tryTimes = 20)
        {
            for (var i = 0; i < tryTimes; i++)
            {
                // Each sample starts at height 1 inside the bounds.
                var randomPoint = new Vector3(Random.Range(XMin, XMax), 1f, Random.Range(ZMin, ZMax));

                if (DebugSpawnPts)
                {
                    Debug.DrawLine(randomPoint, new Vector3(randomPoint.x, 0, randomPoint.z), Color.red, 20f);
                }

                NavMeshHit navHit;
                // SamplePosition looks for the nearest nav-mesh point within 3 units.
                // navHit.position is what a success returns.
                var onNavMesh = NavMesh.SamplePosition(randomPoint, out navHit, 3f, NavMesh.AllAreas);

                if (onNavMesh == true)
                {
                    if (DebugSpawnPts)
                    {
                        Debug.DrawLine(randomPoint, new Vector3(randomPoint.x, 0, randomPoint.z), Color.magenta, 15f);
                    }

                    NavMeshHit edgeHit;
                    // FindClosestEdge gives the distance to the nearest nav-mesh boundary, which
                    // must be more than minDistance (default 1).
                    var edge = NavMesh.FindClosestEdge(randomPoint, out edgeHit, NavMesh.AllAreas);

                    if (edge != false && edgeHit.distance > minDistance)
                    {
                        if (DebugSpawnPts)
                        {
                            Debug.DrawLine(randomPoint, new Vector3(randomPoint.x, 0, randomPoint.z), Color.yellow, 15f);
                        }

                        //Check if we encapsulate another colider
                        var encapsulate = Physics.CheckSphere(randomPoint, minDistance);
                        // This sphere check only decides whether the blue debug line is drawn.
                        if (encapsulate && DebugSpawnPts)
                        {
                            Debug.DrawLine(randomPoint, navHit.position, Color.blue, 10f);
                        }

                        // Acceptance uses a fixed 0.75 radius whatever minDistance is: any
                        // collider that close rejects the sample and the next try begins.
                        if (!Physics.CheckSphere(randomPoint, 0.75f))
                        {
                            if (DebugSpawnPts)
                            {
                                Debug.DrawLine(randomPoint, new Vector3(randomPoint.x, 0, randomPoint.z), Color.green, 5f);
                            }

                            // Returns the snapped nav-mesh point, not the sample at height 1.
                            result = navHit.position;
                            return true;
                        }
                    }
                }
            }

            // After every try fails, result is the zero vector and false is returned.
            result = Vector3.zero;
            return false;
        }
    }
}
