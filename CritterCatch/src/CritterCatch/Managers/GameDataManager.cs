/*
 * Holds player progress in static fields shared by every instance, and keeps its object alive
 * across scene loads. Per-level star records live in LevelStats, a list searched linearly by
 * difficulty and level number. GetOrCreateLevelStats builds on TryGetLevelStats and appends a new
 * record when none matches, so later lookups return that same object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CritterCatch.Managers;
using UnityEngine;

namespace CritterCatch.Managers
{
public class GameDataManager : UnitySingleton<GameDataManager>
{

	public static string FacebookUserId, SbCloudUsername, GoogleId;

    public static Dictionary<string, int> CharactersUnlocked = new Dictionary<string, int>();

	public static List<string> FacebookInviteData = new List<string>();

	public static Dictionary<string, int> InventoryData = new Dictionary<string, int>();

	public static int LastKnownSaveId = 0;

    
	public static List<LevelStatsObj> LevelStats = new List<LevelStatsObj>();

    public static bool CompletedTutorial;


    public override void Awake()
    {
        base.Awake();
        DontDestroyOnLoad(this);
    }

    public bool TryGetLevelStats(int difficulty, int levelNumber, out LevelStatsObj value)
    {
        // Returns the first match, so if the list ever holds two records for one pair, the later
        // ones are never returned.
        value = LevelStats.FirstOrDefault(o => o.Difficulty == difficulty && o.LevelNumber == levelNumber);
        return value != null;
    }

    public LevelStatsObj GetOrCreateLevelStats(int difficulty, int levelNumber)
    {
        LevelStatsObj o;
        if (!TryGetLevelStats(difficulty, levelNumber, out o))
        {
            o = new LevelStatsObj()
            {
                Difficulty = difficulty,
                LevelNumber = levelNumber
            };
            LevelStats.Add(o);
        }
        return o;
    }
}


[Serializable]
public class LevelStatsObj
{
    public int LevelNumber;
    public int Difficulty;
    public int Stars;
}
}
