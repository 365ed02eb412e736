/*
 * Keeps reusable inactive instances of critters, coins, candies, chaser enemies and guard enemies.
 * Start builds each pool once from its prefab and counts; a missing prefab logs an error and
 * leaves that list unbuilt. Each Get method returns the first inactive entry in list order, or,
 * when its Increase flag allows, instantiates one more, adds it to the list and returns it, else
 * null. Callers activate the object they receive and deactivate it to give it back, since an
 * active object is never returned. Critters and grown pickups are parented under the WorldPickups
 * object.
 */
#region

using System.Collections.Generic;
using System.Linq;
using UnityEngine;

#endregion

namespace CritterCatch.Utilties
{
    /// <summary>
    /// One shared instance through UnitySingleton, whose Awake sets Instance before this Start
    /// runs.
    /// </summary>
    public class ObjectPooler : UnitySingleton<ObjectPooler>
    {
        /// <summary>
        /// Starting counts for each pool; the Increase flags let a pool grow past them on demand.
        /// </summary>
        public int PooledAmount = 25;
        public bool IncreasePoolAmount = true;
        public int CandyPoolAmount = 10;
        public bool IncreaseCandyPoolAmount = true;
        public int CoinPoolAmount = 20;
        public bool IncreaseCoinPoolAmount = true;
        public int AIPoolChaserAmount = 2;
        public int AIPoolGuardAmount = 1;
        public bool IncreaseAIChaserAmount = true;
        public bool IncreaseAIGuardAmount = true;

        //SCENE

        public GameObject _worldPickups;


        //CRITTER
        public GameObject[] PooledObject;
        public List<GameObject> PooledObjects;

        //CANDY
        public GameObject PooledCandy;
        public List<GameObject> PooledCandies;

        //COIN
        public GameObject PooledCoin;
        public List<GameObject> PooledCoins;
            //AIChaser
        public GameObject PooledAIChaser;
        public GameObject PooledAIGuard;
        public List<GameObject> PooledAIChasers;
        public List<GameObject> PooledAIGuards;

        /// <summary>
        /// WorldPickups must be found here, because Critters parents every critter under it.
        /// </summary>
        private void Start()
        {
            if (_worldPickups == null)
            {
                _worldPickups = GameObject.Find("WorldPickups");
            }

            Critters();
            Coin();
            Candy();
            AIChaser();
            AIGuard();
        }

        //CRITTER

        private void Critters()
        {
            if (PooledObject == null)
            {
                Debug.LogError("No Object to pool, please check GameController");
                return;
            }

            PooledObjects = new List<GameObject>();
            for (int i = 0; i < PooledAmount; i++)
            {
                // Each slot picks a random prefab from the array; with three prefabs the index is
                // 0, 1 or 2, as the integer upper bound is excluded.
                GameObject obj = (GameObject) Instantiate(PooledObject[Random.Range(0, PooledObject.Length)]);
                obj.transform.parent = _worldPickups.transform;
                obj.SetActive(false);
                PooledObjects.Add(obj);
            }
        }

        //COIN  
        private void Coin()
        {
            if (PooledCoin == null)
            {
                Debug.LogError("No Object to pool, please check GameController");
                return;
            }

            PooledCoins = new List<GameObject>();
            for (int i = 0; i < CoinPoolAmount; i++)
            {
                GameObject obj = Instantiate(PooledCoin);
                obj.SetActive(false);
                PooledCoins.Add(obj);
            }
        }

        //CANDY
        private void Candy()
        {
            if (PooledCandy == null)
            {
                Debug.LogError("No Object to pool, please check GameController");
                return;
            }

            PooledCandies = new List<GameObject>();
            for (int i = 0; i < CandyPoolAmount; i++)
            {
                GameObject obj = Instantiate(PooledCandy);
                obj.SetActive(false);
                PooledCandies.Add(obj);
            }
        }

        //AI
        private void AIChaser()
        {
            if (PooledAIChaser == null)
            {
                Debug.LogError("No Object to pool, please check GameController - AIChaser");
                return;
            }

            PooledAIChasers = new List<GameObject>();
            for (int i = 0; i < AIPoolChaserAmount; i++)
            {
                GameObject obj = Instantiate(PooledAIChaser);
                obj.SetActive(false);
                PooledAIChasers.Add(obj);
            }
        }

        private void AIGuard()
        {
            if (PooledAIGuard == null)
            {
                Debug.LogError("No Object to pool, please check GameController - AIChaser");
                return;
            }

            PooledAIGuards = new List<GameObject>();
            for (int i = 0; i < AIPoolGuardAmount; i++)
            {
                GameObject obj = Instantiate(PooledAIGuard);
                obj.SetActive(false);
                PooledAIGuards.Add(obj);
            }
        }

        //GET FUNCTIONS
        public GameObject GetPooledObject()
        {
            // The first inactive entry wins, so earlier list entries are reused before later ones.
            foreach (GameObject t in PooledObjects.Where(t => !t.activeInHierarchy))
            {
                return t;
            }

            // A grown critter is added and returned without being deactivated, so it is already in
            // use when handed out.
            if (IncreasePoolAmount)
            {
                GameObject obj = (GameObject) Instantiate(PooledObject[Random.Range(0, PooledObject.Length)]);
                if (_worldPickups == null)
                {
                    _worldPickups = GameObject.Find("WorldPickups");
                }
                obj.transform.parent = _worldPickups.transform;
                PooledObjects.Add(obj);
                return obj;
            }

            // Null means the pool is full of active objects and growth is off; callers get nothing
            // to place.
            return null;
        }

        public GameObject GetPooledCoin()
        {
            foreach (GameObject t in PooledCoins.Where(t => !t.activeInHierarchy))
            {
                return t;
            }

            // A grown coin is parented under WorldPickups, while the coins made in Coin are not.
            if (IncreaseCoinPoolAmount)
            {
                GameObject obj = (GameObject) Instantiate(PooledCoin);
                if (_worldPickups == null)
                {
                    _worldPickups = GameObject.Find("WorldPickups");
                }
                obj.transform.parent = _worldPickups.transform;
                PooledCoins.Add(obj);
                return obj;
            }

            return null;
        }

        public GameObject GetPooledCandies()
        {
            foreach (GameObject t in PooledCandies.Where(t => !t.activeInHierarchy))
            {
                return t;
            }

            if (IncreaseCandyPoolAmount)
            {
                GameObject obj = (GameObject) Instantiate(PooledCandy);
                if (_worldPickups == null)
                {
                    _worldPickups = GameObject.Find("WorldPickups");
                }
                obj.transform.parent = _worldPickups.transform;
                PooledCandies.Add(obj);
                return obj;
            }
            return null;
        }

        //AI
        public GameObject GetPooledAIChaser()
        {
            foreach (GameObject t in PooledAIChasers.Where(t => !t.activeInHierarchy))
            {
                return t;
            }

            // Grown enemies are deactivated first, so the caller's activation runs AIBase.OnEnable
            // and sets up the enemy like any pooled one.
            if (IncreaseAIChaserAmount)
            {
                GameObject obj = ((GameObject) Instantiate(PooledAIChaser));
                obj.SetActive(false);
                PooledAIChasers.Add(obj);
                return obj;
            }

            return null;
        }

        public GameObject GetPooledAIGuard()
        {
            foreach (GameObject t in PooledAIGuards.Where(t => !t.activeInHierarchy))
            {
                return t;
            }

            if (IncreaseAIGuardAmount)
            {
                // Same growth rule as chasers, limited by IncreaseAIGuardAmount.
                GameObject obj = ((GameObject) Instantiate(PooledAIGuard));
                obj.SetActive(false);
                PooledAIGuards.Add(obj);
                return obj;
            }

            return null;
        }
    }
}
