/*
 * Handles the leaderboard UI events. Each handler builds a leaderboard key from a level number and
 * a difficulty value joined as text. It then asks the SpellbookCloudDisplay singleton to show
 * scores for that key, or the SpellbookCloudManager singleton to post one. Level and difficulty
 * come from ObscuredPrefs ("SelectedLevel", "SelectedDifficulty") unless the map or difficulty
 * dropdown has set a static override. The three dropdown handlers share the static filter, map and
 * difficulty fields, so a change in one dropdown reloads the board with the latest choices from
 * the other two.
 */
using CritterCatch.Managers;
using Spellbook.Cloud.Library;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SpellbookCloudButtons : MonoBehaviour, ISbCloudButtons
{
    /// <summary>
    /// Number of rows requested whenever a dropdown reloads the board, and the default count for
    /// DisplayClientScoreAndLeaderboard_Button.
    /// </summary>
    private const int PlayerCount = 20;

    /// <summary>
    /// Static, so every instance shares it; the map and difficulty handlers read it so they reload
    /// with the time span last chosen in the filter dropdown.
    /// </summary>
    private static CloudTimeFilter _filterSelected = CloudTimeFilter.Month;

    /// <summary>
    /// Null until the map dropdown is used; then holds the raw dropdown index, which becomes the
    /// level part of the key as it is.
    /// </summary>
    private static int? _dropDownMapSelected;
    /// <summary>
    /// Null until the difficulty dropdown is used; then holds the stored difficulty value (1, 5,
    /// 10, 15, 20, 30 or 40) converted back from the dropdown index, or null for an index outside 1
    /// to 7.
    /// </summary>
    private static int? _dropDownDifficulitySelected;

    public void DisplayClientScore_Button()
    {
        // The key is the level followed by the difficulty, joined as text: level 2 and difficulty
        // 15 give "215".
        var leaderboard = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedLevel").ToString()
            + CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedDifficulty");

        UnitySingleton<SpellbookCloudDisplay>.Instance.DisplayClientScore(leaderboard);
    }

    public void SetClientScore_Button()
    {
        var leaderboard = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedLevel").ToString()
            + CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedDifficulty");

        // The score is truncated to int and passed to SetScore with the minimum, maximum and
        // ordering constants; SetScore runs as a coroutine on this component.
        StartCoroutine(UnitySingleton<SpellbookCloudManager>.Instance.SetScore(leaderboard, (int)EndGameManager.Instance.Score, CritterCatchConstants.MinimumScore, CritterCatchConstants.MaximumScore, CritterCatchConstants.LeaderboardHigherIsBetter));
    }

    public void DisplayLeaderboard_Button(int playersToDisplay)
    {
        var leaderboard = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedLevel").ToString()
            + CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedDifficulty");

        // Always starts at rank index 0 over the All span, whatever filter is stored.
        UnitySingleton<SpellbookCloudDisplay>.Instance.DisplayLeaderboard(leaderboard, 0, playersToDisplay, CloudTimeFilter.All);
    }

    /// <summary>
    /// Opens the board for the current level and difficulty, syncs both dropdowns to them and
    /// resets the filter to Month.
    /// </summary>
    public void DisplayClientScoreAndLeaderboard_Button(int count = PlayerCount)
    {
        var leaderboard = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedLevel").ToString()
            + CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedDifficulty");

        var leaderboardPanel = PanelManager.Instance.PanelsDictionary["Leaderboard"].transform;
        // Turns the stored difficulty into a dropdown index, e.g. 30 becomes 6; a value outside
        // the table gives null and leaves the difficulty dropdown as it is.
        int? SelectedDifficulty = UnitySingleton<SpellbookCloudDisplay>.Instance.DifficultyConverter(CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedDifficulty"));

        // The map dropdown is set straight to the stored level number, so dropdown index and level
        // share one numbering.
        leaderboardPanel.FindChild("Map").GetComponent<Dropdown>().value = (CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedLevel"));

        if (SelectedDifficulty != null)
        {
            leaderboardPanel.FindChild("Difficulty").GetComponent<Dropdown>().value = (int)SelectedDifficulty;
        }

        PanelManager.Instance.PanelsDictionary["Leaderboard"].transform.FindChild("Filter").FindChild("FilterText").GetComponent<TextMeshProUGUI>().text = "Month";
        // Kept with the label, so a later map or difficulty change loads the same span.
        _filterSelected = CloudTimeFilter.Month;

        UnitySingleton<SpellbookCloudDisplay>.Instance.DisplayClientScoreAndLeaderboard(leaderboard, 0, count, CloudTimeFilter.Month);
    }

    public void DisplayAllMyScores()
    {
        StartCoroutine(UnitySingleton<SpellbookCloudDisplay>.Instance.DisplayAllMyScores());
    }

    public void DisplayAllScores(Button playerSelected)
    {
        StartCoroutine(UnitySingleton<SpellbookCloudDisplay>.Instance.DisplayAllScores(playerSelected));
    }

    /// <summary>
    /// Reloads the board with the chosen time span and keeps the current map and difficulty.
    /// </summary>
    public void Leaderboard_Filter_Dropdown(Dropdown option)
    {
        int optionIndex = option.value;

        string leaderboard;
        string filterText = null;
        CloudTimeFilter _filterType = CloudTimeFilter.Month;

        // Indices 1 to 4 choose Month, Week, Day and All; any other index keeps Month and leaves
        // the label text unchanged.
        switch (optionIndex)
        {
            case 1:
                _filterType = CloudTimeFilter.Month;
                filterText = "Month";
                break;
            case 2:
                _filterType = CloudTimeFilter.Week;
                filterText = "Week";
                break;
            case 3:
                _filterType = CloudTimeFilter.Day;
                filterText = "Day";
                break;
            case 4:
                _filterType = CloudTimeFilter.All;
                filterText = "All";
                break;
        }

        _filterSelected = _filterType;

        if (!string.IsNullOrEmpty(filterText))
        {
            PanelManager.Instance.PanelsDictionary["Leaderboard"].transform.FindChild("Filter").FindChild("FilterText").GetComponent<TextMeshProUGUI>().text = filterText;
        }

        // Each part of the key comes from the dropdown override when it is set, otherwise from
        // ObscuredPrefs; e.g. map override 3, no difficulty override and stored difficulty 20 give
        // "320".
        if (_dropDownMapSelected != null && _dropDownDifficulitySelected != null)
        {
            leaderboard = _dropDownMapSelected.ToString() + _dropDownDifficulitySelected;

        }
        else if (_dropDownMapSelected != null && _dropDownDifficulitySelected == null)
        {
            leaderboard = _dropDownMapSelected.ToString() + CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedDifficulty");
        }
        else if (_dropDownMapSelected == null && _dropDownDifficulitySelected != null)
        {
            // optionIndex is reused here to hold the stored level; the filter choice was already
            // applied above.
            optionIndex = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedLevel");
            leaderboard = optionIndex.ToString() + _dropDownDifficulitySelected;

        }
        else
        {
            leaderboard = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedLevel").ToString()
            + CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedDifficulty");
        }
        

        // No request is made while this GameObject is inactive, but the static selection and the
        // label are still updated.
        if (!string.IsNullOrEmpty(leaderboard) && gameObject.activeSelf)
        {
            // Passes the local _filterType; the static field holds the same value at this point.
            UnitySingleton<SpellbookCloudDisplay>.Instance.DisplayClientScoreAndLeaderboard(leaderboard, 0, PlayerCount, _filterType);
        }
    }

    /// <summary>
    /// Records the chosen map and reloads the board for it with the current difficulty and the
    /// stored filter.
    /// </summary>
    public void Leaderboard_Map_Dropdown(Dropdown option)
    {
        var difficultyDropDown = PanelManager.Instance.PanelsDictionary["Leaderboard"].transform.FindChild("Difficulty").GetComponent<Dropdown>();

        // Puts the difficulty dropdown back to the index of the remembered difficulty, e.g. stored
        // 10 becomes index 3.
        if (_dropDownDifficulitySelected != null)
        {
            int? convertedDifficulty = UnitySingleton<SpellbookCloudDisplay>.Instance.DifficultyConverter((int)_dropDownDifficulitySelected);

            if (convertedDifficulty != null)
            {
                difficultyDropDown.value = (int)convertedDifficulty;
            }
        }

        _dropDownMapSelected = option.value;

        string leaderboard;
        string filterText = null;

        if (_dropDownDifficulitySelected != null)
        {
            // int plus string joins as text: map 2 with difficulty 15 gives "215".
            leaderboard = option.value + _dropDownDifficulitySelected.ToString();
        }
        else
        {
            leaderboard = option.value + CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedDifficulty").ToString();
        }

        // Indices 1 to 4 relabel the map text; any other index keeps the old label but still
        // triggers a reload.
        switch (option.value)
        {
            case 1:
                filterText = "Map 1";
                break;
            case 2:
                filterText = "Map 2";
                break;
            case 3:
                filterText = "Map 3";
                break;
            case 4:
                filterText = "Map 4";
                break;
        }

        if (!string.IsNullOrEmpty(filterText))
        {
            PanelManager.Instance.PanelsDictionary["Leaderboard"].transform.FindChild("Map").FindChild("MapText").GetComponent<TextMeshProUGUI>().text = filterText;
        }

        if (!string.IsNullOrEmpty(leaderboard) && gameObject.activeSelf)
        {
            UnitySingleton<SpellbookCloudDisplay>.Instance.DisplayClientScoreAndLeaderboard(leaderboard, 0, PlayerCount, _filterSelected);
        }
    }

    /// <summary>
    /// Remembers the chosen difficulty in stored form and reloads the board for the current map.
    /// </summary>
    public void Leaderboard_Difficulty_Dropdown(Dropdown option)
    {
        // DifficultyReConvert maps indices 1 to 7 to 1, 5, 10, 15, 20, 30 and 40; any other index
        // stores null.
        _dropDownDifficulitySelected = UnitySingleton<SpellbookCloudDisplay>.Instance.DifficultyReConvert(option.value);
        string leaderboard;
        if (_dropDownMapSelected != null)
        {
            // Index 4 becomes 15, so map override 2 gives "215"; for an index with no mapping the
            // null adds nothing, leaving only the level, e.g. "2".
            leaderboard = _dropDownMapSelected.ToString() + UnitySingleton<SpellbookCloudDisplay>.Instance.DifficultyReConvert(option.value);
        }
        else
        {
            int selectedLevel = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetInt("SelectedLevel");
            leaderboard = selectedLevel.ToString() + UnitySingleton<SpellbookCloudDisplay>.Instance.DifficultyReConvert(option.value);
        }

        string filterText = null;

        // Labels follow the same 1 to 7 order as DifficultyReConvert.
        switch (option.value)
        {
            case 1:
                filterText = "Novice";
                break;
            case 2:
                filterText = "Easy";
                break;
            case 3:
                filterText = "Normal";
                break;
            case 4:
                filterText = "Hard";
                break;
            case 5:
                filterText = "Very Hard";
                break;
            case 6:
                filterText = "Master";
                break;
            case 7:
                filterText = "Insane";
                break;
        }

        if (!string.IsNullOrEmpty(filterText))
        {
            PanelManager.Instance.PanelsDictionary["Leaderboard"].transform.FindChild("Difficulty").FindChild("DifficultyText").GetComponent<TextMeshProUGUI>().text = filterText;
        }

        if (!string.IsNullOrEmpty(leaderboard) && gameObject.activeSelf)
        {
            UnitySingleton<SpellbookCloudDisplay>.Instance.DisplayClientScoreAndLeaderboard(leaderboard, 0, PlayerCount, _filterSelected);
        }
    }
}
