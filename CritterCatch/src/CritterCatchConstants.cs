/*
 * Compile-time game constants: the leaderboard score range and ordering, character id strings, ad
 * viewing limits and save slot indices.
 */
using CritterCatch.Managers;
using Unibill.Impl;
using UnityEngine;

public class CritterCatchConstants : UnitySingleton<CritterCatchConstants>
{
    #region Highscore/Leaderboard Constants
    public const int MinimumScore = 0;
    public const int MaximumScore = 200;
    #endregion

    #region Characters
    public const string BearChar = "crittercatch.character.bear";
    public const string CatChar = "crittercatch.character.cat";
    public const string FoxChar = "crittercatch.character.fox";
    public const string PenguinChar = "crittercatch.character.penguin";
    public const string RabbitChar = "crittercatch.character.rabbit";
    public const string DogChar = "crittercatch.character.dog";
    #endregion

    #region Specials
    public const bool LeaderboardHigherIsBetter = true;
    #endregion
    
    #region Unity Ad Attendance View Constants
    public const int UnityAdViewLimit = 4;
    public const int UnityAdTimeLimit = 6; // 6 hours
    #endregion

    /// <summary>
    /// SaveIndex members carry explicit values, so casting to int gives the same slot number even
    /// if the members are reordered.
    /// </summary>
    public enum SaveIndex
    {
        MainSave = 0,
        FacebookSave = 1
    }
}
