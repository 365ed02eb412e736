/*
 * Wraps Google Play Games for sign-in, cloud saves of the local save file, and a text leaderboard
 * built from three TextMeshPro columns. Start activates the platform once and tries sign-in on
 * first launch. The cloud coroutines start NeedToLogin, run OpenGame to get metadata for the
 * "Default" slot, and then commit, read or delete against the cached _saveMetadata. Each platform
 * callback records a status and a "called" flag, which the polling loops use to reissue the
 * request until it succeeds. Leaderboard data flows from LeaderboardCallback to LoadScore to
 * LoadUser, filling two dictionaries and setting loaded flags that ShowLeaders waits on before
 * DisplayLeaders writes the columns.
 */
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using JetBrains.Annotations;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SocialPlatforms;

namespace CritterCatch.Managers
{
    /// <summary>
    /// All login, save-slot and leaderboard state lives in instance fields, so coroutines running
    /// at the same time on this object share flags such as _openGameDone and _saveMetadata.
    /// </summary>
    public class GooglePlayManagerOLD : UnitySingleton<GooglePlayManager>
    {
        /// <summary>
        /// Guards Start so the platform is configured and activated at most once per instance.
        /// </summary>
        public bool _isInit;

        /// <summary>
        /// Maps a user id to a display name; filled by LoadUser and cleared at the start of each
        /// ShowLeaders. Dictionary.Add throws if the same id arrives twice in one reply.
        /// </summary>
        readonly Dictionary<string, string> _leaderboardUserInfo = new Dictionary<string, string>();
        /// <summary>
        /// Maps a user id to that user's score; filled by LoadScore, and its keys are the ids
        /// LoadUser requests profiles for.
        /// </summary>
        readonly Dictionary<string, IScore> _leaderboardUserScoreInfo = new Dictionary<string, IScore>();

        TextMeshProUGUI _leaderboardRank;
        /// <summary>
        /// One builder per displayed column; ShowLeaders empties them by setting Length to 0 and
        /// DisplayLeaders appends one newline-terminated row per entry.
        /// </summary>
        readonly StringBuilder _sbRank = new StringBuilder();

        TextMeshProUGUI _leaderboardScore;
        readonly StringBuilder _sbScore = new StringBuilder();

        TextMeshProUGUI _leaderboardUsername;
        readonly StringBuilder _sbUsername = new StringBuilder();

        /// <summary>
        /// Each "Called" flag is set by the matching platform callback on every reply, success or
        /// not, so the polling loop knows a reply arrived and can reissue the request; the loop
        /// clears it before reissuing.
        /// </summary>
        bool _openSaveCalled;
        bool _openGameDone;
        bool _saveCalled;
        bool _loadCalled;
        /// <summary>
        /// _needToLoginRunning is true while NeedToLogin is looping; _needToLoginStop is set by a
        /// failed Authenticate so that loop ends without a login.
        /// </summary>
        bool _needToLoginRunning;
        bool _needToLoginStop;
        /// <summary>
        /// Set by the leaderboard loading chain; ShowLeaders waits until both loaded flags are true
        /// and then passes the empty flag on to DisplayLeaders.
        /// </summary>
        bool _loadedScoreData;
        bool _loadedUserData;
        bool _isLeaderboardsEmpty;

        /// <summary>
        /// Null means no reply has arrived yet for the current request; each coroutine resets its
        /// status to null before issuing the request.
        /// </summary>
        SavedGameRequestStatus? _openStatus;
        /// <summary>
        /// Set to true once ShowLeaders has both score and user data; nothing in this class sets it
        /// back to false.
        /// </summary>
        public bool DoneLoadingLeaderData;
        SavedGameRequestStatus? _saveStatus;
        SavedGameRequestStatus? _loadStatus;

        // Object holding save game metadata
        ISavedGameMetadata _saveMetadata;

        // If we are logged in
        public bool IsLoggedIn;

        // Called by Unity before the first frame execution
        [UsedImplicitly]
        void Start()
        {
            // In the editor the Play Games platform is neither configured nor activated, and no
            // sign-in is attempted.
            if (Application.isEditor) return;

            // Creating the PlayGames instance with settings
            PlayGamesClientConfiguration.Builder builder = new PlayGamesClientConfiguration.Builder();
            // Saved games must be enabled here for PlayGamesPlatform.Instance.SavedGame to be
            // usable by the open, commit, read and delete calls below.
            PlayGamesClientConfiguration config = builder
                .EnableSavedGames()
                .Build();

            if (!_isInit)
            {
                _isInit = true;

                // Initializing instance with settings
                PlayGamesPlatform.InitializeInstance(config);
                PlayGamesPlatform.DebugLogEnabled = true;
                // Activate makes Play Games the Social.Active implementation, so the
                // Social.localUser, Social.LoadScores and Social.LoadUsers calls in this class go
                // through Google Play.
                PlayGamesPlatform.Activate();
            }

            // GetInt returns 0 when the key is missing, so sign-in starts automatically only on
            // the first launch. The key is set before logging in, so a failed sign-in is not
            // retried automatically on later launches.
            if (PlayerPrefs.GetInt("AskedToSigninGoogle") == 0)
            {
                PlayerPrefs.SetInt("AskedToSigninGoogle", 1);
                GooglePlayLogin();
            }
        }


        /// <summary>
        /// Calls Login when not logged in, then yields each frame until Authenticate succeeds or
        /// fails. If already logged in, the loop is skipped and the coroutine ends in the same
        /// call. GooglePlayLogin and ShowLeaders read _needToLoginRunning to test or wait for it.
        /// </summary>
        public IEnumerator NeedToLogin()
        {
            _needToLoginRunning = true;
            _needToLoginStop = false;
            if (!IsLoggedIn)
            {
                Login();                    
            }

            while (!IsLoggedIn && !_needToLoginStop)
            {
                yield return null;
            }

            _needToLoginRunning = false;
        }

        // Calling this will login and show the Google Play Achievements
        public void GooglePlayAchievements()
        {
            StartCoroutine(NeedToLogin());
            // StartCoroutine runs NeedToLogin only up to its first yield, so the achievements UI
            // is requested in this same frame while authentication may still be pending.
            Social.ShowAchievementsUI();
        }

        // Calls functions above, opening the game
        public IEnumerator OpenGame()
        {
            // Opens the "Default" slot and keeps reopening it until a reply reports Success. For
            // example, a first reply with an error status sets _openSaveCalled, so the loop
            // reopens on the next frame, and a later Success reply ends the loop and sets
            // _openGameDone.
            StartCoroutine(NeedToLogin());

            // Clearing these before the request means a status or metadata left over from an
            // earlier open cannot be taken as this open's result.
            _saveMetadata = null;
            _openStatus = null;
            _openGameDone = false;
            _openSaveCalled = false;

            OpenSavedGame("Default");

            yield return new WaitForEndOfFrame();

            while (_openStatus != SavedGameRequestStatus.Success)
            {
                if (_openSaveCalled)
                {
                    _openSaveCalled = false;
                    OpenSavedGame("Default");
                }

                yield return new WaitForEndOfFrame();
            }

            // SaveGame, LoadGame and DeleteGame poll this flag before using _saveMetadata.
            _openGameDone = true;
        }

        public IEnumerator SaveGame()
        {
            StartCoroutine(NeedToLogin());
                
            _saveStatus = null;
            _saveCalled = false;

            yield return new WaitForEndOfFrame();

            // StartCoroutine runs OpenGame up to its first yield immediately, so _openGameDone has
            // already been reset to false before this loop first checks it.
            StartCoroutine(OpenGame());
            while (!_openGameDone)
            {
                yield return new WaitForEndOfFrame();
            }

            // Getting the data updated from save file and writing it to the cloud
            byte[] mySaveData = File.ReadAllBytes(Application.persistentDataPath + "/Save.critter");
            // Calls the private SaveGame(metadata, bytes) overload, whose reply arrives in
            // OnSavedGameWritten.
            SaveGame(_saveMetadata, mySaveData);

            while (_saveStatus != SavedGameRequestStatus.Success)
            {
                if (_saveCalled)
                {
                    _saveCalled = false;
                    SaveGame(_saveMetadata, mySaveData);
                }

                yield return new WaitForEndOfFrame();
            }
        }
            
        public IEnumerator LoadGame()
        {
            // Unlike the other cloud coroutines, this one starts the login coroutine only when not
            // already logged in.
            if (!IsLoggedIn)
                StartCoroutine(NeedToLogin());
                
            _loadStatus = null;
            _loadCalled = false;

            StartCoroutine(OpenGame());
            while (!_openGameDone)
            {
                yield return null;
            }

            // The bytes read arrive in OnLoadedGameData, which sets _loadCalled and _loadStatus
            // for the retry loop below.
            LoadGameData(_saveMetadata);

            while (_loadStatus != SavedGameRequestStatus.Success)
            {
                if (_loadCalled)
                {
                    _loadCalled = false;
                    LoadGameData(_saveMetadata);
                }

                yield return new WaitForEndOfFrame();
            }
        }

        // Gets called when user clicks the delete cloud button
        public IEnumerator DeleteGame()
        {
            StartCoroutine(NeedToLogin());

            StartCoroutine(OpenGame());
            while (!_openGameDone)
            {
                yield return new WaitForEndOfFrame();
            }

            // Runs only after OpenGame has succeeded, because deletion needs the metadata of an
            // opened slot.
            DeleteSaveGameData(_saveMetadata);
        }

        public void ShowLeaders_Button()
        {
        }

        // Shows Google Play Leaderboard
        IEnumerator ShowLeaders(string leaderboardId, int leadersCount, int totalNumberofLeaderboardSpots, LeaderboardStart startingPosition, LeaderboardCollection collection, LeaderboardTimeSpan timeSpan)
        {
            StartCoroutine(NeedToLogin());
            // NeedToLogin sets _needToLoginRunning synchronously inside StartCoroutine, so this
            // loop sees true while authentication is pending.
            while (_needToLoginRunning)
            {
                yield return null;
            }

            // GameObject.Find returns only active objects, so these three text objects must exist
            // and be active in the loaded scene.
            _leaderboardRank = GameObject.Find("Leaderboard_Rank").GetComponent<TextMeshProUGUI>();
            _leaderboardUsername = GameObject.Find("Leaderboard_Username").GetComponent<TextMeshProUGUI>();
            _leaderboardScore = GameObject.Find("Leaderboard_Score").GetComponent<TextMeshProUGUI>(); 
            _leaderboardRank.text = string.Empty;
            _leaderboardUsername.text = string.Empty;
            _leaderboardScore.text = string.Empty;

            _leaderboardRank.text = _sbRank.ToString();

            // Setting Length to 0 empties each builder while keeping its buffer for reuse.
            _sbRank.Length = 0;
            _sbScore.Length = 0;
            _sbUsername.Length = 0;

            _loadedScoreData = false;
            _loadedUserData = false;
            _isLeaderboardsEmpty = false;

            _leaderboardUserScoreInfo.Clear();
            _leaderboardUserInfo.Clear();

            // The reply goes to LeaderboardCallback, which either ends loading as empty or starts
            // the LoadScore and LoadUser chain.
            PlayGamesPlatform.Instance.LoadScores(leaderboardId, startingPosition, leadersCount, collection, timeSpan, LeaderboardCallback);

            // Both flags are set either one at a time by LoadScore and LoadUser, or together by
            // the error and empty paths.
            while (!_loadedScoreData || !_loadedUserData)
            {
                yield return null;
            }

            DoneLoadingLeaderData = true;
            DisplayLeaders(totalNumberofLeaderboardSpots, startingPosition, _isLeaderboardsEmpty);
        }
            
        // Callback of loading leaderboard data
        void LeaderboardCallback(LeaderboardScoreData data)
        {
            // Only InternalError ends loading early. Every other known status, including
            // NotAuthorized and Timeout, falls through to the data.Valid check, and an
            // unrecognized status throws.
            switch (data.Status)
            {
                case ResponseStatus.Success: break;
                case ResponseStatus.LicenseCheckFailed: break;
                case ResponseStatus.NotAuthorized: break;
                case ResponseStatus.VersionUpdateRequired: break;
                case ResponseStatus.SuccessWithStale: break;
                case ResponseStatus.InternalError:
                    Debug.LogError("Leaderboard callback error" + data.Status);
                    // ShowLeaders then ends with an empty board instead of waiting.
                    _isLeaderboardsEmpty = _loadedScoreData = _loadedUserData = true;
                    return;
                case ResponseStatus.Timeout:
                    Debug.LogWarning("Are you connected to the Internet?");
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Valid data leads to LoadScore fetching the scores again through Social.LoadScores by
            // the leaderboard id; invalid data is shown as an empty board.
            if (data.Valid)
            {
                StartCoroutine(LoadScore(data));
            }
            else
            {
                _isLeaderboardsEmpty = _loadedScoreData = _loadedUserData = true;
            }
        }

        // Loading scores with UnityEngine.Social calls and storing it for display
        IEnumerator LoadScore(LeaderboardScoreData data)
        {
            // The delegate sets this captured local, and the loop below polls it each frame to
            // turn the callback into a coroutine step.
            bool done = false;
            Social.LoadScores(data.Id,
                delegate(IScore[] scores)
                {
                    // This path sets every flag, but the coroutine still continues below and
                    // starts LoadUser with an empty id array.
                    if (scores == null || scores.Length == 0)
                    {
                        _isLeaderboardsEmpty = true;

                        _loadedScoreData = true;
                        _loadedUserData = true;

                        done = true;
                        return;
                    }

                    foreach (IScore score in scores)
                    {
                        _leaderboardUserScoreInfo.Add(score.userID, score);
                    }

                    done = true;
                });

            while (!done)
            {
                yield return null;
            }

            _loadedScoreData = true;

            // LoadUser requests profiles for the ids stored above, so it can only start after the
            // scores are in the dictionary.
            StartCoroutine(LoadUser());
        }

        // Loading user id with UnityEngine.Social calls and storing it for display
        IEnumerator LoadUser()
        {
            bool done = false;
            // Profile lookups use the score ids, so every displayed score can find its name by the
            // same key.
            Social.LoadUsers(_leaderboardUserScoreInfo.Keys.ToArray(),
                delegate(IUserProfile[] users)
                {
                    if (users == null || users.Length == 0)
                    {
                        // With no profiles the board is shown empty.
                        _isLeaderboardsEmpty = true;
                        done = true;
                        return;
                    }

                    foreach (IUserProfile user in users)
                    {
                        _leaderboardUserInfo.Add(user.id, user.userName);
                    }

                    done = true;
                });

            while (!done)
            {
                yield return null;
            }

            // Set on both the empty and non-empty branches, which lets ShowLeaders stop waiting.
            _loadedUserData = true;
        }

        // Displays Google Leaderboard data
        void DisplayLeaders(int totalNumberofLeaderboardSpots, LeaderboardStart startingPosition, bool isLeaderboardsEmpty)
        {
            // The count is taken before the player's row is removed, so the padding below counts
            // that row. For example, 7 scores and 10 spots give 3 "N/A" rows, with the player's
            // row shown first.
            int currentNumberOfLeaders = _leaderboardUserScoreInfo.Keys.Count;

            // If the leaderboards are empty, display it in the panel!
            if (isLeaderboardsEmpty)
            {
                _sbRank.Append("No leaders in leaderboard!\n");
                // Keeps the rank column the same height as a full board. For example, 10 spots
                // give the message line plus 9 blank lines.
                for (int i = 1; i < totalNumberofLeaderboardSpots; i++)
                {
                    _sbRank.Append("\n");
                }

                _leaderboardRank.text = _sbRank.ToString();
            }
            else
            {
                // User id and score data
                string usersID;              
                IScore usersValues;

                // If starting position is player centered, set the player score first
                if (startingPosition == LeaderboardStart.PlayerCentered)
                {
                    // Setting players score
                    usersID = PlayGamesPlatform.Instance.GetUserId();
                    _leaderboardUserScoreInfo.TryGetValue(usersID, out usersValues);

                    if (usersValues != null)
                    {
                        _sbRank.Append("#" + usersValues.rank + "\n");
                        // The indexer throws KeyNotFoundException if no profile came back for this
                        // id.
                        _sbUsername.Append(_leaderboardUserInfo[usersID] + "\n");
                        _sbScore.Append(usersValues.value + "\n");

                        _leaderboardUserScoreInfo.Remove(usersID);
                    }
                }

                // Sorting the leaderboard by rank before displaying
                IOrderedEnumerable<KeyValuePair<string, IScore>> sortedByRank = from key in _leaderboardUserScoreInfo orderby key.Value.rank select key;
                foreach (KeyValuePair<string, IScore> key in sortedByRank)
                {
                    _sbRank.Append("#" + key.Value.rank + "\n");
                    _sbUsername.Append(_leaderboardUserInfo[key.Key] + "\n");
                    _sbScore.Append(key.Value.value + "\n");
                }

                // Fill in the number of scores to equal to totalNumberofLeaderboardSpots
                if (currentNumberOfLeaders < totalNumberofLeaderboardSpots)
                {
                    for (int i = 0; i < totalNumberofLeaderboardSpots - currentNumberOfLeaders; i++)
                    {
                        _sbRank.Append("N/A \n");
                        _sbUsername.Append("\n");
                        _sbScore.Append("\n");
                    }
                }

                _leaderboardRank.text = _sbRank.ToString();
                _leaderboardUsername.text = _sbUsername.ToString();
                _leaderboardScore.text = _sbScore.ToString();

                // Stop the activity
                Handheld.StopActivityIndicator();
            }
        }

        public void GooglePlayLeaderboards()
        {
            StartCoroutine(NeedToLogin());
            // As with achievements, the leaderboard UI is requested in the same frame, without
            // waiting for sign-in to finish.
            Social.ShowLeaderboardUI();
        }

        public void PostScoreToLeaderboard(int score, string leaderboardId)
        {
        }

        // Login function
        void Login()
        {
            // Success sets IsLoggedIn, which ends NeedToLogin's loop, and writes the account name
            // to the GoogleAccountUsername text. Failure sets _needToLoginStop, which also ends
            // the loop.
            Social.localUser.Authenticate(success =>
            {
                if (success)
                {
                    IsLoggedIn = true;
                    GameObject.Find("GoogleAccountUsername").GetComponent<TextMeshProUGUI>().text = "Google Account: " + Social.localUser.userName;
                }
                else
                {
                    _needToLoginStop = true;
                    IsLoggedIn = false;
                }
            });
        }

        public void GooglePlayLogin()
        {
            // Prevents a second NeedToLogin, and with it a second Authenticate, while one is
            // already in progress.
            if (!_needToLoginRunning)
            {
                StartCoroutine(NeedToLogin());
            }
        }

        // Logout function
        public void GooglePlayLogout()
        {
            // IsLoggedIn is cleared unconditionally, but the label changes only when the platform
            // reports that it is no longer authenticated.
            PlayGamesPlatform.Instance.SignOut();

            IsLoggedIn = false;

            // Checking if logged out - then setting text to not logged in
            if (!PlayGamesPlatform.Instance.IsAuthenticated())
            {
                GameObject.Find("GoogleAccountUsername").GetComponent<TextMeshProUGUI>().text = "Google Account: Not signed-in";
            }
        }

        // Used to show the select UI menu - bring up the saved games
        public void ShowSelectUi()
        {
            ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;
            // Shows at most one saved game, with no create or delete options. OpenGame resets
            // _saveMetadata, so a selection made here is replaced by the "Default" slot's metadata
            // the next time a cloud coroutine runs.
            savedGame.ShowSelectSavedGameUI("Select saved game", 1, false, false, OnSavedGameSelected);
        }

        void OnSavedGameSelected(SelectUIStatus status, ISavedGameMetadata game)
        {
            if (status == SelectUIStatus.SavedGameSelected)
            {
                _saveMetadata = game;
            }
        }

        // Function for opening a save
        void OpenSavedGame(string filename)
        {
            // When no saved-game client is available, this logs a warning and returns without
            // issuing a request or invoking the callback.
            ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;

            if (savedGame == null)
            {
                Debug.LogWarning("Could not open saved game from the cloud, ignore this if in editor");
                return;
            }

            // ReadCacheOrNetwork allows a cached copy to be used. When versions conflict, the one
            // with the longest playtime is kept.
            savedGame.OpenWithAutomaticConflictResolution(filename, DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime, OnSavedGameOpened);
        }

        // Function for opening a save - does the actual logic and stuff
        void OnSavedGameOpened(SavedGameRequestStatus status, ISavedGameMetadata game)
        {
            // Set on every reply. On Success the OpenGame loop exits before it checks this flag,
            // so it causes a reopen only after a failure.
            _openSaveCalled = true;
            _openStatus = status;

            if (status == SavedGameRequestStatus.Success)
            {
                _saveMetadata = game;
            }
            else
            {
                Debug.LogError("Google Play Services could not open saved game! " + status);
            }
        }

        // Saves the game to the cloud
        void SaveGame(ISavedGameMetadata game, byte[] savedData)
        {
            ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;

            if (savedGame == null)
            {
                Debug.LogWarning("Could not save to cloud, ignore this if in editor");
                return;
            }

            // A builder with nothing set produces an update that changes no metadata, so only the
            // data bytes are written.
            SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();

            SavedGameMetadataUpdate updatedMetadata = builder.Build();
            // CommitUpdate needs metadata from an opened slot, which is why the SaveGame coroutine
            // waits for OpenGame first.
            savedGame.CommitUpdate(game, updatedMetadata, savedData, OnSavedGameWritten);
        }

        // saving function - dows the actual saving logic and stuff
        void OnSavedGameWritten(SavedGameRequestStatus status, ISavedGameMetadata game)
        {
            // Same reply protocol as OnSavedGameOpened: the flag plus a non-Success status makes
            // the SaveGame loop commit again.
            _saveCalled = true;
            _saveStatus = status;

            if (status == SavedGameRequestStatus.Success)
            {
            }
            else
            {
                Debug.LogError("Cloud save was not successful, try again! " + status);
            }
        }

        // Loads the data and does stuff with it
        void LoadGameData(ISavedGameMetadata game)
        {
            ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;

            if (savedGame == null)
            {
                Debug.LogWarning("Could not load cloud data, ignore this if in editor");
                return;
            }

            // The result arrives in OnLoadedGameData.
            savedGame.ReadBinaryData(game, OnLoadedGameData);
        }

        // Opposite of load, what actually loads
        void OnLoadedGameData(SavedGameRequestStatus status, byte[] data)
        {
            // The flag and status are recorded before the length check, so the LoadGame loop still
            // sees this reply when the slot is empty. An empty slot sets LoadManager's DoneLoading
            // flag and returns before the status check.
            _loadCalled = true;
            _loadStatus = status;

            if (data.Length == 0)
            {
                LoadManager.Instance.DoneLoading = true;
                return;
            }

            if (status == SavedGameRequestStatus.Success)
            {
            }
            else
            {
                Debug.LogError("Could not load cloud save data! " + status);
            }
        }

        // Actually deletes the save game data - call openGame /w id before this
        void DeleteSaveGameData(ISavedGameMetadata game)
        {
            // Check if the PlayGames instance exists
            ISavedGameClient savedGame = PlayGamesPlatform.Instance.SavedGame;

            if (savedGame == null)
            {
                Debug.LogWarning("Could not delete cloud data, ignore this if in editor");
                return;
            }

            // Delete finally :D
            savedGame.Delete(game);

            // Setting things back / RESET
            _saveMetadata = null;
            _saveStatus = null;
            _openSaveCalled = false;
            _openStatus = null;
            _saveCalled = false;
        }
    }
}
