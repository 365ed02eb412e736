using System;
using System.Collections.Generic;
using System.Linq;
using CritterCatch.AI;
using CritterCatch.Managers;
using CritterCatch.Utilties;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class Difficulty : MonoBehaviour
{
    public ObscuredInt LevelDifficulty;

    [SerializeField]
    private GameObject AIGuard;
    [SerializeField]
    private GameObject AIChaser;

    public GameObject[] AIChasers;

    public GameObject[] AIGuards;

    private ObscuredFloat _chaserSpeed;
    private ObscuredFloat _guardSpeed;
    public ObscuredInt TryTimes = 50;

    /// <summary>
    /// Awake
    /// </summary>
    private void Awake()
    {
        // The difficulty is read from obscured prefs. It also counts the tries played, and the
        // spawn and speed formulas below scale with it.
        LevelDifficulty = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedDifficulty");
    }

    private void OnEnable()
    {
        // Captures the shared AIBase speed before Start changes it, so both values start from the
        // same base.
        _chaserSpeed = AIBase.Speed;
        _guardSpeed = AIBase.Speed;
    }

    /// <summary>
    /// Start: Initial difficulty increases for AI
    /// </summary>
    private void Start()
    {
        // Chasers spawn before guards. Each call then collects the spawned objects by tag and
        // gives them to ConsumableManager.
        ChaserDifficulty();
        GuardDifficulty();
        GameObject testAIGuard = UnitySingleton<ObjectPooler>.Instance.GetPooledAIGuard();
    }

    private void ChaserDifficulty()
    {
        AIBase.RunAbility = false; // Ability no longer used for chaser AI        
        // For example, difficulty 30 / 15 = 2.
        int chaserIncAmount = (int)LevelDifficulty / 15; // Increase # chasers every 15 trys

        float chaserBaseSpeed = (float)_chaserSpeed * .1f; // Get base speed value
        
        int firstChaserFix = 1; // Deafult # of chasers

        // At difficulty 15 or more, two chasers spawn instead of one.
        if ((int)LevelDifficulty >= 15)
        {
            firstChaserFix = 2; // gradually increase to 2 chasers
        }

        // Low difficulties clamp the shared speed: 2.75 up to 10, then 2 at 1 or below. Above 10
        // the captured base speed is kept.
        if ((int)LevelDifficulty <= 10)
        {
            _chaserSpeed = 2.75f;
        }

        if ((int)LevelDifficulty <= 1)
        {
            _chaserSpeed = 2f;
        }

        AIBase.Speed = _chaserSpeed;

        GameObject[] AISpawnPointsRed = GameObject.FindGameObjectsWithTag("AIChaserSpawnPoint");

        CustomSpawnPoint(AISpawnPointsRed, "Chaser", firstChaserFix);

        // Gets list of AI (chasers and guards) and passes to interaction manager
        // Probably not safe to assume we are getting the right list of AI
        AIChasers = GameObject.FindGameObjectsWithTag("AI");
        UnitySingleton<ConsumableManager>.Instance.AiChasers = AIChasers;
    }

    private void GuardDifficulty()
    {   // Spawns one guard every 4 tries
        // For example, difficulty 9 / 4 = 2 guards. Difficulties 0 to 3 give 0, which is raised to
        // 1 below.
        int guardIncAmount = (int)LevelDifficulty / 4; // Every 4 plays spawn another guard

        float guardBaseSpeed = (int)LevelDifficulty * .25f; // Every 1 play increase AI speed by .25f

        if (guardIncAmount <= 0)
        {
            guardIncAmount = 1;
        }
        // Sets the roam radius on the shared static AIBase, so it applies to every AI.
        AIBase.RoamRadius = 7f;

        GameObject[] AISpawnPointsGreen = GameObject.FindGameObjectsWithTag("AIGuardSpawnPoint");
        CustomSpawnPoint(AISpawnPointsGreen, "Guard", guardIncAmount);

        // Gets list of AI (chasers and guards) and passes to interaction manager
        // Probably not safe to assume we are getting the right list of AI
        AIGuards = GameObject.FindGameObjectsWithTag("AIGuard"); // Sure is!
        UnitySingleton<ConsumableManager>.Instance.AiGuards = AIGuards;
    }

    /// <summary>
    /// Spawn points for AIDifficultySpawn player based on difficutly and number of spawn points
    /// </summary>
    private static void CustomSpawnPoint(ICollection<GameObject> spawnPoints, string Selector, int spawnAmount)
    {
        List<GameObject> spawnPointsList = new List<GameObject>(spawnPoints);
        var padding = 0;
        var dif = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedDifficulty");
        for (var i = 0; i < spawnAmount; i++) // Spawns AI for selected amount cycles through spawn point list
        {
            GameObject g;
            // For example, difficulty 20 gives a random speed from 4.0 to 5.0. Difficulty 5 or
            // below uses the 3 to 3.5 range.
            float minSpeed = 3.0f + dif * .05f;
            float maxSpeed = 4.0f + dif * .05f;
            if (dif <= 5)
            {
                minSpeed = 3f;
                maxSpeed = 3.5f;
            }

            if (Selector == "Chaser")
            {
                g = UnitySingleton<ObjectPooler>.Instance.GetPooledAIChaser();

                var chaserSpeed = UnityEngine.Random.Range(minSpeed, maxSpeed);
                // These overrides take priority over the random range: 2.75 at difficulty 10 or
                // below, and 2 at 1 or below. Both the NavMeshAgent and the AI script get the same
                // value.
                if (dif <= 10)
                {
                    chaserSpeed = 2.75f;
                }

                if (dif <= 1)
                {
                    chaserSpeed = 2f;
                }

                g.GetComponent<NavMeshAgent>().speed = chaserSpeed;
                g.GetComponent<AIChaser>().ChaserSpeed = chaserSpeed;
            }
            else
            {
                g = UnitySingleton<ObjectPooler>.Instance.GetPooledAIGuard();

                var guardSpeed = UnityEngine.Random.Range(minSpeed, maxSpeed);
                if (dif <= 10)
                {
                    guardSpeed = 2.75f;
                }

                if (dif <= 1)
                {
                    guardSpeed = 2f;
                }

                g.GetComponent<NavMeshAgent>().speed = guardSpeed;
                g.GetComponent<AIGuard>().GuardSpeed = guardSpeed;
            }

            // The AI is repositioned while inactive and turned back on at the chosen point.
            g.SetActive(false);
            // The index is drawn from the original count while the list shrinks.
            // ElementAtOrDefault gives null past the end, so the draw is retried.
            int spawnPoint = UnityEngine.Random.Range(0, spawnPoints.Count);
            while (spawnPointsList.ElementAtOrDefault(spawnPoint) == default(GameObject))
            {
                spawnPoint = UnityEngine.Random.Range(0,spawnPoints.Count);
                padding++;
                // The retry counter is shared across the whole loop. After 50 failed draws the
                // remaining AIs are not placed.
                if (padding > 50)
                {
                    return;
                }
            }
            g.transform.position = spawnPointsList[spawnPoint].transform.position;
            g.SetActive(true);

            if (spawnPointsList.ElementAtOrDefault(spawnPoint) != null)
            {
                // Removing the used point means no two AIs share a spawn point.
                spawnPointsList.RemoveAt(spawnPoint);
            }
            
        }
    }
}
