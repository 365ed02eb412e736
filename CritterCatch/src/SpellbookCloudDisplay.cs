/*
 * Renders Spellbook Cloud leaderboard data into the "Leaderboard" and "GetAllScores" panels held
 * by PanelManager. Each display method starts a SpellbookCloudManager request as a coroutine and
 * fills Text components from its callback, finding rows by child index under fixed transform
 * paths. DisplayClientScoreAndLeaderboard_Enum chains the board request and the player's own score
 * by polling two done flags, and keeps the loading panel up until both have finished. The
 * converter methods translate between stored difficulty values, dropdown indices and numeric
 * leaderboard keys (level digits followed by difficulty digits).
 */
using CritterCatch.Managers;
using Spellbook.Cloud.Library;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Unity adds a SpellbookCloudManager to the same GameObject when this component is added, if none
/// is present.
/// </summary>
[RequireComponent(typeof(SpellbookCloudManager))]
public class SpellbookCloudDisplay : UnitySingleton<SpellbookCloudDisplay>, ISbCloudDisplay
{

    /// <summary>
    /// Set false at the start of DisplayLeaderboard and true once its callback has filled the rows;
    /// polled by DisplayClientScoreAndLeaderboard_Enum.
    /// </summary>
    private bool _leaderboardDone;
    /// <summary>
    /// Set false by DisplayClientScore and set true on both the success and the failure branch, so
    /// the waiting coroutine resumes whenever the callback runs.
    /// </summary>
    private bool _clientScoreDone;

    #region DisplayClientScore

    /// <summary>
    /// Fills the fixed player row with the player's own rank, name and score on the given
    /// leaderboard.
    /// </summary>
    public void DisplayClientScore(string leaderboard)
    {
        _clientScoreDone = false;

        // The row is the first child of Player_Position; its children 0, 1 and 2 hold rank, name
        // and score.
        var leaderboardItem = PanelManager.Instance.PanelsDictionary["Leaderboard"].transform.Find("LeaderBox").Find("Player_Position").GetChild(0);
        Text lbRank = leaderboardItem.GetChild(0).GetComponent<Text>();
        Text lbUsername = leaderboardItem.GetChild(1).GetComponent<Text>();
        Text lbScore = leaderboardItem.GetChild(2).GetComponent<Text>();

        // GetScore runs as a coroutine on this component and hands its result to the delegate.
        StartCoroutine(SpellbookCloudManager.Instance.GetScore(leaderboard, delegate (SbCloudRequestScoreByPlayer score)
        {
            // Any status other than Success is shown as "no posted score", whatever the cause.
            if (score.Status != SbCloudRequestStatus.Success)
            {
                lbRank.text = string.Empty;
                lbUsername.text = "You have no posted score!";
                lbScore.text = string.Empty;
                _clientScoreDone = true;
            }
            else
            {
                // Rank gets a "# " prefix, e.g. rank 7 shows "# 7".
                lbRank.text = "# " + score.Result.Score.Rank;
                lbUsername.text = score.Result.Score.Player.Name.ToString();
                lbScore.text = score.Result.Score.Value.ToString();
                _clientScoreDone = true;
            }

        }));
    }
    #endregion

    #region DisplayLeaderboard 

    /// <summary>
    /// Replaces the rows under Content with the scores fetched for the given start index, count and
    /// time span.
    /// </summary>
    public void DisplayLeaderboard(string leaderboard, int index, int count, CloudTimeFilter time)
    {
        _leaderboardDone = false;

        var lbPlayers = PanelManager.Instance.PanelsDictionary["Leaderboard"].transform.Find("LeaderBox").Find("ScrollView").Find("Content");

        if (lbPlayers.childCount > 0)
        {
            // Destroy removes the objects at the end of the frame, not at once.
            foreach (Transform child in lbPlayers.transform)
            {
                Destroy(child.gameObject);
            }
        }

        StartCoroutine(SpellbookCloudManager.Instance.GetLeaderboard(leaderboard, index, count, time, delegate (SbCloudResultGotScoreboard scoreboard)
        {
            var playerScores = scoreboard.Scores;

            // Shows the number of entries in the returned Scores list.
            PanelManager.Instance.PanelsDictionary["Leaderboard"].transform.Find("TotalCount").GetComponent<Text>().text = "Total " + playerScores.Count;

            GameObject scorePlayer;

            // On an empty result, one placeholder row is added with "No leaders yet!" in the name
            // column, and the flag is set before returning.
            if (playerScores.Count <= 0)
            {
                scorePlayer = Instantiate(Resources.Load("Prefab/leaderboard_player")) as GameObject;

                if (scorePlayer != null)
                {
                    // With worldPositionStays true, Unity keeps the prefab's world transform and
                    // adjusts its local scale under the new parent; resetting localScale to 1
                    // undoes that.
                    scorePlayer.transform.SetParent(lbPlayers, true);
                    scorePlayer.transform.localScale = new Vector3(1, 1, 1);
                }
                
                // Rows are addressed by child position, which relies on Content holding only the
                // newly created rows by now.
                lbPlayers.GetChild(0).GetChild(0).GetComponent<Text>().text = string.Empty;
                lbPlayers.GetChild(0).GetChild(1).GetComponent<Text>().text = "No leaders yet!";
                lbPlayers.GetChild(0).GetChild(2).GetComponent<Text>().text = string.Empty;

                _leaderboardDone = true;
                return;
            }

            // Row i receives score i, in the order the service returned them.
            for (int i = 0; i < playerScores.Count; i++)
            {
                scorePlayer = Instantiate(Resources.Load("Prefab/leaderboard_player")) as GameObject;

                if (scorePlayer != null)
                {
                    scorePlayer.transform.SetParent(lbPlayers, true);
                    scorePlayer.transform.localScale = new Vector3(1, 1, 1);
                }
                lbPlayers.GetChild(i).GetChild(0).GetComponent<Text>().text = "# " + playerScores[i].Rank;
                lbPlayers.GetChild(i).GetChild(1).GetComponent<Text>().text = playerScores[i].Player.Name.ToString();
                lbPlayers.GetChild(i).GetChild(2).GetComponent<Text>().text = playerScores[i].Value.ToString();
            }

            _leaderboardDone = true;

        }));
    }

    #endregion

    #region DisplayClientScoreAndLeaderboard

    /// <summary>
    /// Hides the Filter, Map and Difficulty controls, starts the chained load, then shows the
    /// controls again. StartCoroutine runs the enumerator only up to its first yield before
    /// returning, so the controls come back within this same call.
    /// </summary>
    public void DisplayClientScoreAndLeaderboard(string leaderboard, int index, int count, CloudTimeFilter time)
    {
        var trans = PanelManager.Instance.PanelsDictionary["Leaderboard"].transform;
        trans.FindChild("Filter").gameObject.SetActive(false);
        trans.FindChild("Map").gameObject.SetActive(false);
        trans.FindChild("Difficulty").gameObject.SetActive(false);

        StartCoroutine(DisplayClientScoreAndLeaderboard_Enum(leaderboard, index, count, time));

        trans.FindChild("Filter").gameObject.SetActive(true);
        trans.FindChild("Map").gameObject.SetActive(true);
        trans.FindChild("Difficulty").gameObject.SetActive(true);
    }

    /// <summary>
    /// The board is requested and awaited before the player's own score, and the loading panel
    /// stops only after both done flags are set; if a callback never arrives, the loop keeps
    /// yielding and the loading panel stays up.
    /// </summary>
    public IEnumerator DisplayClientScoreAndLeaderboard_Enum(string leaderboard, int index, int count, CloudTimeFilter time)
    {
        StartCoroutine(LoadingDisplay.Instance.ShowLoadingPanel());

        DisplayLeaderboard(leaderboard, index, count, time);

        // Checked once per frame; yield return null resumes on the next frame.
        while (!_leaderboardDone)
        {
            yield return null;
        }

        DisplayClientScore(leaderboard);

        while (!_clientScoreDone)
        {
            yield return null;
        }

        LoadingDisplay.Instance.StopLoadingPanel();
    }

    #endregion

    #region GetAllScores
    /// <summary>
    /// Lists every leaderboard the local player has a score on, sorted by rank, then opens the
    /// GetAllScores panel.
    /// </summary>
    public IEnumerator DisplayAllMyScores()
    {
        StartCoroutine(LoadingDisplay.Instance.ShowLoadingPanel());

        var getAllScoresPanel = PanelManager.Instance.PanelsDictionary["GetAllScores"];
        // Child 0 of ScrollView is used as the container that holds the rows.
        var getAllScoresPanelContent = getAllScoresPanel.transform.FindChild("LeaderBox").FindChild("ScrollView").GetChild(0);

        var playerName = getAllScoresPanel.transform.FindChild("LeaderBox").FindChild("playername").GetChild(0).GetComponent<TextMeshProUGUI>();

        var orderedByRank = new List<string[]>();

        var leaderboardNames = new string[0];
        var playerScores = new SbCloudPlayerScore[0];

        // Scroll position is reset to 1 before the list is rebuilt.
        getAllScoresPanel.transform.FindChild("LeaderBox").FindChild("ScrollView").FindChild("Scrollbar").GetComponent<Scrollbar>().value = 1;

        if (getAllScoresPanelContent.childCount > 0)
        {
            foreach (Transform child in getAllScoresPanelContent.transform)
            {
                Destroy(child.gameObject);
            }
        }

        // Waiting on the nested coroutine lets its two callbacks fill the local arrays before they
        // are read below; a null or empty array leaves the empty default in place.
        yield return StartCoroutine(SpellbookCloudManager.Instance.GetAllMyScores(
            delegate (string[] leaderboards)
            {
                if (leaderboards != null && leaderboards.Length > 0)
                {
                    leaderboardNames = leaderboards;
                }
            },
            delegate (SbCloudPlayerScore[] scoreInfo)
            {
                if (scoreInfo != null && scoreInfo.Length > 0)
                {
                    playerScores = scoreInfo;
                }
            }));

        // With no leaderboards, the panel is not opened; the loading panel is stopped either way.
        if (leaderboardNames != null && leaderboardNames.Length > 0)
        {
            // The name comes from the first score, so this step needs at least one score whenever
            // at least one leaderboard name arrived.
            playerName.text = playerScores[0].Player.Name;

            int index = 0;
            // Names and scores are paired by position, so the callbacks must deliver them in the
            // same order, with at least as many scores as names. Each name is parsed as an integer
            // key, e.g. "215" gives Map 2 and Hard.
            foreach (var leaderboard in leaderboardNames)
            {
                // Each row holds map label, difficulty label, score and rank; LeaderboardConverter
                // is called once for each label.
                var displayText = new string[] {
                   LeaderboardConverter(int.Parse(leaderboard))[0],
                    LeaderboardConverter(int.Parse(leaderboard))[1],
                    playerScores[index].Value.ToString(),
                    playerScores[index].Rank.ToString()
                };

                orderedByRank.Add(displayText);

                index++;
            }

            // Sorts by rank parsed as a number, so rank 9 comes before rank 10; OrderBy keeps
            // equal ranks in their original order.
            var orderedPlayers = orderedByRank.OrderBy(i => int.Parse(i[3]));
            index = 0;

            foreach (var playerText in orderedPlayers)
            {
                // Same parenting and scale reset as the leaderboard rows; the columns are map,
                // difficulty, score and rank with a "#" prefix.
                var scoreRow = Instantiate(Resources.Load("Prefab/leaderboard_individual")) as GameObject;

                if (scoreRow != null)
                {
                    scoreRow.transform.SetParent(getAllScoresPanelContent, true);
                    scoreRow.transform.localScale = new Vector3(1, 1, 1);
                }

                getAllScoresPanelContent.GetChild(index).GetChild(0).GetComponent<Text>().text = playerText[0];
                getAllScoresPanelContent.GetChild(index).GetChild(1).GetComponent<Text>().text = playerText[1];
                getAllScoresPanelContent.GetChild(index).GetChild(2).GetComponent<Text>().text = playerText[2];
                getAllScoresPanelContent.GetChild(index).GetChild(3).GetComponent<Text>().text = "#" + playerText[3];
                index++;
            }

            // The panel is shown only when at least one leaderboard name arrived.
            getAllScoresPanel.SetActive(true);
        }

        // Stopped on both paths, so the loading panel closes even when nothing is listed.
        LoadingDisplay.Instance.StopLoadingPanel();
    }

    /// <summary>
    /// Same listing as DisplayAllMyScores, but for the player picked by the clicked button's
    /// sibling index, e.g. the third button passes 2.
    /// </summary>
    public IEnumerator DisplayAllScores(Button playerSelected)
    {
        StartCoroutine(LoadingDisplay.Instance.ShowLoadingPanel());

        var playerIndex = playerSelected.transform.GetSiblingIndex();
        var getAllScoresPanel = PanelManager.Instance.PanelsDictionary["GetAllScores"];
        var getAllScoresPanelContent = getAllScoresPanel.transform.FindChild("LeaderBox").FindChild("ScrollView").GetChild(0);
        var playerName = getAllScoresPanel.transform.FindChild("LeaderBox").FindChild("playername").GetChild(0).GetComponent<TextMeshProUGUI>();

        var orderedByRank = new List<string[]>();

        var leaderboardNames = new string[0];
        var playerScores = new SbCloudPlayerScore[0];
        getAllScoresPanel.transform.FindChild("LeaderBox").FindChild("ScrollView").FindChild("Scrollbar").GetComponent<Scrollbar>().value = 1;

        if (getAllScoresPanelContent.childCount > 0)
        {
            foreach (Transform child in getAllScoresPanelContent.transform)
            {
                Destroy(child.gameObject);
            }
        }

        // GetAllScores receives the sibling index as the player position; its callbacks fill the
        // locals as in DisplayAllMyScores.
        yield return StartCoroutine(SpellbookCloudManager.Instance.GetAllScores(playerIndex,
            delegate(string[] leaderboards)
            {
                if (leaderboards != null && leaderboards.Length > 0)
                {
                    leaderboardNames = leaderboards; 
                }
            },
            delegate (SbCloudPlayerScore[] scoreInfo)
            {
                if (scoreInfo != null && scoreInfo.Length > 0)
                {
                    playerScores = scoreInfo;
                }
            }));

        if (leaderboardNames != null && leaderboardNames.Length > 0)
        {
            playerName.text = playerScores[0].Player.Name;

            int index = 0;
            foreach (var leaderboard in leaderboardNames)
            {
                var displayText = new string[] {
                   LeaderboardConverter(int.Parse(leaderboard))[0],
                    LeaderboardConverter(int.Parse(leaderboard))[1],
                    playerScores[index].Value.ToString(),
                    playerScores[index].Rank.ToString()
                };

                orderedByRank.Add(displayText);

                index++;
            }

            var orderedPlayers = orderedByRank.OrderBy(i => int.Parse(i[3]));
            index = 0;

            foreach (var playerText in orderedPlayers)
            {
                var scoreRow = Instantiate(Resources.Load("Prefab/leaderboard_individual")) as GameObject;

                if (scoreRow != null)
                {
                    scoreRow.transform.SetParent(getAllScoresPanelContent, true);
                    scoreRow.transform.localScale = new Vector3(1, 1, 1);
                }

                getAllScoresPanelContent.GetChild(index).GetChild(0).GetComponent<Text>().text = playerText[0];
                getAllScoresPanelContent.GetChild(index).GetChild(1).GetComponent<Text>().text = playerText[1];
                getAllScoresPanelContent.GetChild(index).GetChild(2).GetComponent<Text>().text = playerText[2];
                getAllScoresPanelContent.GetChild(index).GetChild(3).GetComponent<Text>().text = "#" + playerText[3];
                index++;
            }

            getAllScoresPanel.SetActive(true);
        }

        LoadingDisplay.Instance.StopLoadingPanel();
    }
    #endregion

    #region EndGameLeaderboard

    /// <summary>
    /// Syncs the map and difficulty dropdowns and the filter label to the stored level and
    /// difficulty, then opens that board over the Month span with 20 rows.
    /// </summary>
    public void EndGameLeaderboard()
    {
        var leaderboard = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedLevel").ToString()
            + CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedDifficulty");

        var leaderboardPanel = PanelManager.Instance.PanelsDictionary["Leaderboard"].transform;

        // A difficulty outside the converter table leaves the difficulty dropdown unchanged.
        int? SelectedDifficulty = UnitySingleton<SpellbookCloudDisplay>.Instance.DifficultyConverter(CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedDifficulty"));

        leaderboardPanel.FindChild("Map").GetComponent<Dropdown>().value = (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedLevel"));

        if (SelectedDifficulty != null)
        {
            leaderboardPanel.FindChild("Difficulty").GetComponent<Dropdown>().value = (int)SelectedDifficulty;
        }

        PanelManager.Instance.PanelsDictionary["Leaderboard"].transform.FindChild("Filter").FindChild("FilterText").GetComponent<TextMeshProUGUI>().text = "Month";

        UnitySingleton<SpellbookCloudDisplay>.Instance.DisplayClientScoreAndLeaderboard(leaderboard, 0, 20, CloudTimeFilter.Month);
    }

    #endregion

    #region DifficultyConverter

    /// <summary>
    /// Maps a stored difficulty value to its dropdown index: 1, 5, 10, 15, 20, 30 and 40 become 1
    /// to 7; any other value returns null.
    /// </summary>
    public int? DifficultyConverter(int trueDifficulty)
    {
        int? returnDifficulty = null;
        switch (trueDifficulty)
        {
            case 1:
                returnDifficulty = 1;
                break;
            case 5:
                returnDifficulty = 2;
                break;
            case 10:
                returnDifficulty = 3;
                break;
            case 15:
                returnDifficulty = 4;
                break;
            case 20:
                returnDifficulty = 5;
                break;
            case 30:
                returnDifficulty = 6;
                break;
            case 40:
                returnDifficulty = 7;
                break;
        }
        return returnDifficulty;
    }

    /// <summary>
    /// Inverse of DifficultyConverter: dropdown indices 1 to 7 return 1, 5, 10, 15, 20, 30 and 40;
    /// any other index returns null.
    /// </summary>
    public int? DifficultyReConvert(int difficulty)
    {
        int? returnDifficulty = null;
        switch (difficulty)
        {
            case 1:
                returnDifficulty = 1;
                break;
            case 2:
                returnDifficulty = 5;
                break;
            case 3:
                returnDifficulty = 10;
                break;
            case 4:
                returnDifficulty = 15;
                break;
            case 5:
                returnDifficulty = 20;
                break;
            case 6:
                returnDifficulty = 30;
                break;
            case 7:
                returnDifficulty = 40;
                break;
        }
        return returnDifficulty;
    }


    #endregion

    #region Leaderboard Converter

    /// <summary>
    /// Splits a numeric leaderboard key into labels, returned as [map, difficulty]. The key is the
    /// level digit followed by the stored difficulty, e.g. 45 is Map 4 Easy and 430 is Map 4
    /// Master; an unlisted key returns an array of two nulls.
    /// </summary>
    public string[] LeaderboardConverter(int leaderboard)
    {
        string[] difficultyMap = new string[2];
        switch (leaderboard)
        {
            case 11:
                difficultyMap[0] = "Map 1";
                difficultyMap[1] = "Novice";
                break;
            case 15:
                difficultyMap[0] = "Map 1";
                difficultyMap[1] = "Easy";
                break;
            case 110:
                difficultyMap[0] = "Map 1";
                difficultyMap[1] = "Normal";
                break;
            case 115:
                difficultyMap[0] = "Map 1";
                difficultyMap[1] = "Hard";
                break;
            case 120:
                difficultyMap[0] = "Map 1";
                difficultyMap[1] = "Very Hard";
                break;
            case 130:
                difficultyMap[0] = "Map 1";
                difficultyMap[1] = "Master";
                break;
            case 140:
                difficultyMap[0] = "Map 1";
                difficultyMap[1] = "Insane";
                break;
            case 21:
                difficultyMap[0] = "Map 2";
                difficultyMap[1] = "Novice";
                break;
            case 25:
                difficultyMap[0] = "Map 2";
                difficultyMap[1] = "Easy";
                break;
            case 210:
                difficultyMap[0] = "Map 2";
                difficultyMap[1] = "Normal";
                break;
            case 215:
                difficultyMap[0] = "Map 2";
                difficultyMap[1] = "Hard";
                break;
            case 220:
                difficultyMap[0] = "Map 2";
                difficultyMap[1] = "Very Hard";
                break;
            case 230:
                difficultyMap[0] = "Map 2";
                difficultyMap[1] = "Master";
                break;
            case 240:
                difficultyMap[0] = "Map 2";
                difficultyMap[1] = "Insane";
                break;
            case 31:
                difficultyMap[0] = "Map 3";
                difficultyMap[1] = "Novice";
                break;
            case 35:
                difficultyMap[0] = "Map 3";
                difficultyMap[1] = "Easy";
                break;
            case 310:
                difficultyMap[0] = "Map 3";
                difficultyMap[1] = "Normal";
                break;
            case 315:
                difficultyMap[0] = "Map 3";
                difficultyMap[1] = "Hard";
                break;
            case 320:
                difficultyMap[0] = "Map 3";
                difficultyMap[1] = "Very Hard";
                break;
            case 330:
                difficultyMap[0] = "Map 3";
                difficultyMap[1] = "Master";
                break;
            case 340:
                difficultyMap[0] = "Map 3";
                difficultyMap[1] = "Insane";
                break;
            case 41:
                difficultyMap[0] = "Map 4";
                difficultyMap[1] = "Novice";
                break;
            case 45:
                difficultyMap[0] = "Map 4";
                difficultyMap[1] = "Easy";
                break;
            case 410:
                difficultyMap[0] = "Map 4";
                difficultyMap[1] = "Normal";
                break;
            case 415:
                difficultyMap[0] = "Map 4";
                difficultyMap[1] = "Hard";
                break;
            case 420:
                difficultyMap[0] = "Map 4";
                difficultyMap[1] = "Very Hard";
                break;
            case 430:
                difficultyMap[0] = "Map 4";
                difficultyMap[1] = "Master";
                break;
            case 440:
                difficultyMap[0] = "Map 4";
                difficultyMap[1] = "Insane";
                break;
        }

        return difficultyMap;
    }
    #endregion
}
