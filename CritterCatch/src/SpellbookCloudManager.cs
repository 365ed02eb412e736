/*
 * Runs username entry, save blobs and leaderboards against a cloud client as coroutines on this
 * singleton. Each network coroutine first yields to TryConnect. TryConnect waits for any connect
 * already running, checks internet access, resolves the server, builds a client and waits for its
 * init. When any step fails it leaves the shared _client null, so callers check
 * _isConnectedToInternet and _client before sending a request. Requests are polled once per frame
 * until they leave Pending. GetLeaderboard fills the player data that GetAllScores and
 * GetAllMyScores read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using CritterCatch.Managers;
using JetBrains.Annotations;
using NUtility.Shared.Logging;
using NUtility.Shared.Network;
using Spellbook.Cloud.Library;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// ReSharper disable once CheckNamespace
public class SpellbookCloudManager : UnitySingleton<SpellbookCloudManager>
{

    /// <summary>
    /// This is null whenever no connection is up. TryConnect creates it, and Disconnect or a failed
    /// init clears it.
    /// </summary>
    private SbCloudClient _client;
    /// <summary>
    /// Guards TryConnect against overlapping runs; every exit path that follows the set must clear
    /// it, or later callers wait forever.
    /// </summary>
    private bool _tryConnectRunning;
    /// <summary>
    /// Only TryConnect's internet check writes this. It keeps its last value when TryConnect
    /// returns early for a client that is already connected.
    /// </summary>
    private bool _isConnectedToInternet;

	/// <summary>
	/// This is the local player from the last successful GetLeaderboard; GetAllMyScores does
	/// nothing until it is set.
	/// </summary>
	private SbCloudPlayer _clientPlayerObject;
	/// <summary>
	/// These are the players of the last leaderboard page fetched, in result order; GetAllScores
	/// picks one of them by index.
	/// </summary>
	private readonly List<SbCloudPlayer> _leaderboardPlayers= new List<SbCloudPlayer> ();

    /// <summary>
    /// Shows the username panel and yields until the player submits or cancels. A submit stores the
    /// name, saves, and then disconnects so that the next TryConnect sends the new name at init.
    /// </summary>
    public IEnumerator AskForUsername()
    {
        // Username can only consist of letters and numbers
        Regex regex = new Regex(@"^[a-zA-Z0-9]*$");

        GameObject usernamePanel = PanelManager.Instance.PanelsDictionary["UsernamePanel"];

        // The panel's children are looked up by index, so reordering the panel hierarchy breaks
        // these lookups.
        Button submitButton = usernamePanel.transform.GetChild(2).GetComponent<Button>();
        Button cancelButton = usernamePanel.transform.GetChild(3).GetComponent<Button>();

        InputField inputField = usernamePanel.transform.GetChild(0).GetChild(2).GetComponent<InputField>();
        string username = string.Empty;

        bool isDone = false;

        // Listeners left from earlier runs are removed so that a reopened panel does not fire
        // closures over locals of earlier coroutines.
        usernamePanel.transform.GetChild(0).GetChild(2).GetComponent<InputField>().onValueChange.RemoveAllListeners();
        submitButton.onClick.RemoveAllListeners();
        cancelButton.onClick.RemoveAllListeners();

        if (!string.IsNullOrEmpty(GameDataManager.SbCloudUsername))
        {
            inputField.text = GameDataManager.SbCloudUsername;
            submitButton.interactable = true;
        }

        if (!usernamePanel.activeSelf)
        {
            usernamePanel.SetActive(true);
        }

        submitButton.interactable = false;

        inputField.onValueChange.AddListener(
            delegate (string enteredText)
            {
                // Because of the *, the regex also matches an empty string, so the length check is
                // what rejects empty input. For example, "Bob42" enables submit and "Bob 42"
                // disables it.
                if (enteredText.Length == 0 || !regex.IsMatch(enteredText))
                {
                    submitButton.interactable = false;
                }
                else
                {
                    // Only text that passes the check is kept, so submit stores the last valid
                    // entry.
                    username = enteredText.ToString();
                    submitButton.interactable = true;
                }
            });

        bool submitted = false;

        submitButton.onClick.AddListener(
            delegate
            {
                GameDataManager.SbCloudUsername = username;
                submitted = true;
                isDone = true;
            });

        cancelButton.onClick.AddListener(
        delegate
        {
            isDone = true;
        });

        // The button callbacks are the only thing that sets isDone and ends this per-frame wait.
        while (!isDone)
        {
            yield return null;
        }

        if (submitted)
        {
            // The save finishes before the connection is dropped.
            yield return StartCoroutine(SaveManager.Instance.Save(CritterCatchConstants.SaveIndex.MainSave, true));
            Disconnect();
        }

        if (usernamePanel.activeSelf)
        {
            usernamePanel.SetActive(false);
        }
    }

    /// <summary>
    /// Runs the same flow as AskForUsername, but the panel has no cancel button. It is shown only
    /// when the device is online and no username is stored, and once shown it returns only after a
    /// valid name is submitted.
    /// </summary>
    public IEnumerator ForceAskForUsername()
    {
        bool isConnected = false;
        yield return StartCoroutine(NetworkConnectivityManager.Instance.CheckInternetConnection( 
            delegate (bool connected)
            {
                isConnected = connected;
            }));

        // When offline or when a name already exists, it returns without showing the panel, so the
        // caller has to check the username again.
        if (!isConnected)
        {
            yield break;
        }

        if (!string.IsNullOrEmpty(GameDataManager.SbCloudUsername))
        {
            yield break;
        }

        // Username can only consist of letters and numbers
        Regex regex = new Regex(@"^[a-zA-Z0-9]*$");

        GameObject usernamePanel = PanelManager.Instance.PanelsDictionary["ForceUsername"];

        Button submitButton = usernamePanel.transform.GetChild(1).GetComponent<Button>();

        InputField inputField = usernamePanel.transform.GetChild(0).GetChild(2).GetComponent<InputField>();
        string username = string.Empty;

        bool isDone = false;

        usernamePanel.transform.GetChild(0).GetChild(2).GetComponent<InputField>().onValueChange.RemoveAllListeners();
        submitButton.onClick.RemoveAllListeners();

        if (!usernamePanel.activeSelf)
        {
            usernamePanel.SetActive(true);
        }

        submitButton.interactable = false;

        inputField.onValueChange.AddListener(
            delegate (string enteredText)
            {
                if (enteredText.Length == 0 || !regex.IsMatch(enteredText))
                {
                    submitButton.interactable = false;
                }
                else
                {
                    username = enteredText.ToString();
                    submitButton.interactable = true;
                }
            });

        bool submitted = false;

        submitButton.onClick.AddListener(
            delegate
            {
                GameDataManager.SbCloudUsername = username;
                submitted = true;
                isDone = true;
            });

        while (!isDone)
        {
            yield return null;
        }

        if (submitted)
        {
            yield return StartCoroutine(SaveManager.Instance.Save(CritterCatchConstants.SaveIndex.MainSave, true));
            Disconnect();
        }

        if (usernamePanel.activeSelf)
        {
            usernamePanel.SetActive(false);
        }
    }

    /// <summary>
    /// Registers a cloud key with the connected client. If no key is given, the device identifier
    /// is used instead.
    /// </summary>
    public IEnumerator AddCloudKey(string cloudKey)
    {
        if (string.IsNullOrEmpty(cloudKey))
        {
            cloudKey = SystemInfo.deviceUniqueIdentifier;
        }

        yield return StartCoroutine(TryConnect());

        if (!_isConnectedToInternet)
        {
            yield break;
        }

        if(_client == null || !_client.IsConnected)
        {
            yield break;
        }

        SbCloudRequestAddCloudKey addKeyRequest = _client.AddCloudKey(cloudKey);

        while (addKeyRequest.Status == SbCloudRequestStatus.Pending)
        {
            yield return null;
        }

        // Only errors are reported to the player; failures end silently.
        switch (addKeyRequest.Status)
        {
            case SbCloudRequestStatus.Error:
                MessageManager.Instance.DisplayMessage("Error: " + addKeyRequest.Status + " " + addKeyRequest.ErrorMessage);
                break;
            case SbCloudRequestStatus.Pending:
                break;
            case SbCloudRequestStatus.Success:
                break;
            case SbCloudRequestStatus.Failed:
                break;
        }

    }

    /// <summary>
    /// Brings _client to a connected state or leaves it null. Callers read _client and
    /// _isConnectedToInternet afterwards instead of getting a return value.
    /// </summary>
    IEnumerator TryConnect()
    {
        // A second caller waits for the first one's connect to end, then finds its client.
        while (_tryConnectRunning)
        {
            yield return null;
        }

        // The flag is set before the next yield, so a caller arriving on a later frame waits in
        // the loop above.
        _tryConnectRunning = true;

        // A connect that is still in progress on the current client is waited out before that
        // client's state is judged.
        while (_client != null && _client.IsConnecting)
        {
            yield return null;
        }

        // An existing connection is reused without checking internet access again.
        if (_client != null && _client.IsConnected)
        {
            _tryConnectRunning = false;
            yield break;
        }

        bool isConnected = false;
        // When offline, any existing client is dropped, so the callers' client checks fail as
        // well.
        yield return StartCoroutine(NetworkConnectivityManager.Instance.NetworkInternetCheckWithMessage(
            delegate (bool connected)
            {
                if (connected)
                {
                    _isConnectedToInternet = true;
                }
                else
                {
                    _isConnectedToInternet = false;
                    Disconnect();
                }

                isConnected = connected;
            }));

        if (!isConnected)
        {
            _tryConnectRunning = false;
            yield break;
        }

        SpellbookNullLogger logger = new SpellbookNullLogger();
        IPAddress serverIp = null;
        bool resolved = false;
        DnsResolver.Resolve(null, "cloud.spellbook.com", true, delegate (string address, IPAddress ipAddress)
        {
            serverIp = ipAddress;
            resolved = true;
        });

        // Spins per frame until DNS answers; a name it can't resolve ends the connect.
        while (!resolved)
        {
            yield return null;
        }

        // If DNS returned no address, the connect ends here with _client unchanged.
        if (serverIp == null)
        {
            _tryConnectRunning = false;
            yield break;
        }

        string deviceId = SystemInfo.deviceUniqueIdentifier;
        string myCloudKey = deviceId;
        // Editor builds and player builds connect under different app names.
        if (Application.isEditor)
        {
            _client = new SbCloudClient(new UnityGZipCompression(), "CritterCatchEditor", logger);
        }
        else
        {
            _client = new SbCloudClient(new UnityGZipCompression(), "CritterCatchLive", logger);
        }
		//Check if we have a username, use it instead, if not just use "NoPlayerName"
        string playerName = GameDataManager.SbCloudUsername;
        if (string.IsNullOrEmpty(playerName))
        {
            playerName = "NoPlayerName";
        }

        // The cloud key sent here is always the device identifier, whatever was passed to
        // AddCloudKey.
        SbCloudRequestInit init = _client.Init(serverIp, 26393, myCloudKey, playerName, "CLOUD_SECRET_PLACEHOLDER");

        // A Disconnect meanwhile (a pause) clears the client and leaves the init unanswered.
        while (_client != null && init.Status == SbCloudRequestStatus.Pending)
        {
            yield return null;
        }

        // On any failure, _client is left null, which is the state every caller checks for.
        if (_client == null || !_client.IsConnected || init.Status != SbCloudRequestStatus.Success)
        {
            _client = null;
        }

        // The flag is cleared on this normal exit just as on each early exit above.
        _tryConnectRunning = false;
    }

    [UsedImplicitly]
    void OnDisable()
    {
        // Each lifecycle hook drops the client. Disconnect returns at once when there is no
        // client, so repeated calls after the first do nothing.
        Disconnect();
    }

    [UsedImplicitly]
    void OnDestroy()
    {
        Disconnect();
    }

    [UsedImplicitly]
    void OnApplicationQuit()
    {
        Disconnect();
    }

    [UsedImplicitly]
    void OnApplicationPause()
    {
        Disconnect();
    }

    /// <summary>
    /// Disconnects and then nulls the client, so that TryConnect builds a new client on its next
    /// run.
    /// </summary>
    public void Disconnect()
    {
        if (_client == null)
        {
            return;
        }

        _client.Disconnect();
        _client = null;
    }

    /// <summary>
    /// Uploads a blob to the given slot. On success it stores the returned blob id as
    /// LastKnownSaveId, which SpellbookCloudSaveFetch later passes to the server.
    /// </summary>
    public IEnumerator SpellbookCloudSave(int index, byte[] blob)
    {
        yield return StartCoroutine(TryConnect());

        if (!_isConnectedToInternet)
        {
            yield break;
        }

        if (_client == null || !_client.IsConnected)
        {
            yield break;
        }

        SbCloudRequestSetBlob setBlobRequest = _client.SetBlob(index, blob);

        while (setBlobRequest.Status == SbCloudRequestStatus.Pending)
        {
            yield return null;
        }

        // Only Error shows a message; a Failed upload ends silently and leaves LastKnownSaveId
        // unchanged.
        switch (setBlobRequest.Status)
        {
            case SbCloudRequestStatus.Error:
                MessageManager.Instance.DisplayMessage("Error: " + setBlobRequest.Status + " " + setBlobRequest.ErrorMessage);
                break;
            case SbCloudRequestStatus.Success:
                GameDataManager.LastKnownSaveId = setBlobRequest.Result.BlobId;
                break;
            case SbCloudRequestStatus.Pending:
                break;
            case SbCloudRequestStatus.Failed:
                break;
        }
    }

    /// <summary>
    /// Downloads the blob at index, passing the last known save id. The status callback runs for
    /// every request that completes, and binaryData runs only when a blob comes back.
    /// </summary>
    public IEnumerator SpellbookCloudSaveFetch(int index, Action<SbCloudRequestStatus> status, Action<byte[]> binaryData)
    {
        yield return StartCoroutine(TryConnect());

        if (!_isConnectedToInternet)
        {
            yield break;
        }

        if (_client == null || !_client.IsConnected)
        {
            yield break;
        }

        SbCloudRequestBlob getBlobRequest;

        // If starting the request throws, the coroutine ends without calling either callback, the
        // same as the early exits above.
        try
        {
            getBlobRequest = _client.TryGetBlob(index, GameDataManager.LastKnownSaveId);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            yield break;
        }

        while (getBlobRequest.Status == SbCloudRequestStatus.Pending)
        {
            yield return null;
        }

        // The status callback runs before the result is inspected, so a caller can see Success
        // even when no blob follows.
        status(getBlobRequest.Status);

        SbCloudResultGotBlob getBlobResult = getBlobRequest.Result;

        switch (getBlobRequest.Status)
        {
            case SbCloudRequestStatus.Error:
                break;
            case SbCloudRequestStatus.Success:
                if (getBlobResult != null && getBlobResult.Blob != null)
                {
                    // The fetched blob's LastId becomes the id passed on the next fetch.
                    GameDataManager.LastKnownSaveId = getBlobResult.Blob.LastId;
                    binaryData(getBlobResult.Blob.Data);
                }
                break;
            case SbCloudRequestStatus.Pending:
                break;
            case SbCloudRequestStatus.Failed:
                break;
        }
    }

    /// <summary>
    /// Submits a score only when it is within range and not worse than the stored score, and asks
    /// for a username first if none is set.
    /// </summary>
    public IEnumerator SetScore(string leaderboardName, int score, int minScore, int maxScore, bool higherScoreIsBetter)
    {

        if (string.IsNullOrEmpty(GameDataManager.SbCloudUsername))
        {
            yield return StartCoroutine(ForceAskForUsername());

            if (string.IsNullOrEmpty(GameDataManager.SbCloudUsername))
            {
                yield break;
            }

            // Closes any client still open under the old name, so that TryConnect can init again
            // with the new one.
            if (_client != null)
            {
                _client.Disconnect();
            }
        }


        yield return StartCoroutine(TryConnect());

        if (!_isConnectedToInternet)
        {
            yield break;
        }

        if (_client == null || !_client.IsConnected)
        {
            yield break;
        }

        // Scores outside the range are dropped silently. The bounds are inclusive, so a score
        // equal to minScore or maxScore is accepted.
        if (score < minScore)
        {
            yield break;
        }

        if (score > maxScore)
        {
            yield break;
        }

        // Stays null when no score could be read, so a first score is always submitted.
        int? previousScore = null;

        // GetScore also calls back on Failed, but only a Success result sets previousScore.
        yield return StartCoroutine(
            GetScore(
                leaderboardName,
                delegate (SbCloudRequestScoreByPlayer previousScoreFromLeaderboard)
                {
                    if (previousScoreFromLeaderboard.Status == SbCloudRequestStatus.Success)
                    {
                        previousScore = previousScoreFromLeaderboard.Result.Score.Value;
                    }
                }));

        // When previousScore is null, the lifted comparisons are false and nothing is skipped.
        // Equal scores are submitted again: with higher-is-better, a previous 100 and a score of
        // 100, 100 > 100 is false, so the submit goes ahead.
        if (higherScoreIsBetter)
        {
            if (previousScore > score)
            {
                yield break;
            }
        }
        else
        {
            if (previousScore < score)
            {
                yield break;
            }
        }

        SbCloudRequestSetScore setScoreRequest = _client.SetScore(leaderboardName, score);

        // The wait text appears only when the request has not already completed at creation.
        if (setScoreRequest.Status == SbCloudRequestStatus.Pending)
        {
            PanelManager.Instance.PanelsDictionary["WinPanel"].transform.FindChild("HighScore").GetComponent<TextMeshProUGUI>().text = "Please wait, submitting high score!";
            PanelManager.Instance.PanelsDictionary["WinPanel"].transform.FindChild("HighScore").gameObject.SetActive(true);
        }

        while (setScoreRequest.Status == SbCloudRequestStatus.Pending)
        {
            yield return null;
        }

        // The loop above has already moved past Pending, so Pending has no case here.
        switch (setScoreRequest.Status)
        {
            case SbCloudRequestStatus.Error:
                MessageManager.Instance.DisplayMessage("Error: " + setScoreRequest.Status + " " + setScoreRequest.ErrorMessage);
                break;
            case SbCloudRequestStatus.Success:
                PanelManager.Instance.PanelsDictionary["WinPanel"].transform.FindChild("HighScore").GetComponent<TextMeshProUGUI>().text = "High score submitted!";
                PanelManager.Instance.PanelsDictionary["WinPanel"].transform.FindChild("HighScore").gameObject.SetActive(true);
                break;
            case SbCloudRequestStatus.Failed:
                PanelManager.Instance.PanelsDictionary["WinPanel"].transform.FindChild("HighScore").GetComponent<TextMeshProUGUI>().text = "High score submit failed";
                PanelManager.Instance.PanelsDictionary["WinPanel"].transform.FindChild("HighScore").gameObject.SetActive(true);
                MessageManager.Instance.DisplayMessage("High score submit failed: " + setScoreRequest.ErrorMessage);
                break;
        }
    }

    /// <summary>
    /// The callback is not called on error, so callers keep their own default.
    /// </summary>
    public IEnumerator GetScore(string leaderboardName, Action<SbCloudRequestScoreByPlayer> result)
    {
		// Without a username there is nothing to look up; this exit and the ones below skip the
		// callback.
		if (string.IsNullOrEmpty(GameDataManager.SbCloudUsername))
        {
            yield break;
        }

        yield return StartCoroutine(TryConnect());

        if (!_isConnectedToInternet)
        {
            yield break;
        }

        if (_client == null || !_client.IsConnected)
        {
            yield break;
        }

        SbCloudRequestScoreByPlayer getScoreRequest = _client.GetScore(leaderboardName);

        while (getScoreRequest.Status == SbCloudRequestStatus.Pending)
        {
            yield return null;
        }

        switch (getScoreRequest.Status)
        {
            case SbCloudRequestStatus.Error:
                break;
            case SbCloudRequestStatus.Pending:
                break;
            case SbCloudRequestStatus.Success:
                result(getScoreRequest);
                break;
            case SbCloudRequestStatus.Failed:
                // Failed also invokes the callback, so callers have to check Status before reading
                // Result.
                result(getScoreRequest);
                break;
        }
    }

    /// <summary>
    /// Fetches one page of a leaderboard and records its players and the local player for the
    /// score-detail calls. It then opens the leaderboard panel.
    /// </summary>
    public IEnumerator GetLeaderboard(string leaderboardName, int index, int count, CloudTimeFilter time,  Action<SbCloudResultGotScoreboard> result)
    {
		// The list is cleared before connecting, so after a failed fetch GetAllScores has no
		// players to index.
		_leaderboardPlayers.Clear ();

		yield return StartCoroutine(TryConnect());

        if (!_isConnectedToInternet)
        {
            yield break;
        }

        // The loading panel is started without waiting for it, so the request below runs while the
        // panel shows.
        StartCoroutine( LoadingDisplay.Instance.ShowLoadingPanel());

        if (_client == null || !_client.IsConnected)
        {
            yield break;
        }

        SbCloudRequestScoreboardByPage getScoreRequest = _client.GetScoreboard(leaderboardName, index, count, time);

        while (getScoreRequest.Status == SbCloudRequestStatus.Pending)
        {
            yield return null;
        }

	    if (getScoreRequest.Status == SbCloudRequestStatus.Success)
        {
			foreach (SbCloudPlayerScore player in getScoreRequest.Result.Scores) {
				_leaderboardPlayers.Add (player.Player);
            }
			_clientPlayerObject = _client.MyPlayer;
			result(getScoreRequest.Result);
		}

        // These steps run whether or not the fetch succeeded, so the panel opens even when the
        // result callback never ran.
        LoadingDisplay.Instance.StopLoadingPanel();

        PanelManager.Instance.PanelsDictionary["Leaderboard"].SetActive(true);
    }

		/// <summary>
		/// Fetches every board's score for one player from the last leaderboard page; playerIndex
		/// must be an index into that page's player list.
		/// </summary>
		public IEnumerator GetAllScores(int playerIndex, Action<string[]> leaderboardName, Action<SbCloudPlayerScore[]> scoreInfo) {
			if (_leaderboardPlayers.Count < 1 || _leaderboardPlayers == null) {
				yield break;
			}

			yield return StartCoroutine (TryConnect ());

			if (_client == null) {
				yield break;
			}

			SbCloudRequestScoresByPlayer playerScores = _client.GetAllScores (_leaderboardPlayers [playerIndex]);

			while (playerScores.Status == SbCloudRequestStatus.Pending) {
				yield return null;
			}

			switch (playerScores.Status) {
			case SbCloudRequestStatus.Failed:
				MessageManager.Instance.DisplayMessage ("Request Failed, please try again!");
				Debug.LogError ("Get all player scores failed: " + playerScores.Status);
				break;
			case SbCloudRequestStatus.Error:
				MessageManager.Instance.DisplayMessage ("Request Failed, please try again!");
				Debug.LogException (new Exception("Get all player scores error: " + playerScores.Status));
				break;
			case SbCloudRequestStatus.Success:
				// Both callbacks run only on Success, the names first and then the scores.
				leaderboardName (playerScores.Result.ScoreNames.ToArray ());
				scoreInfo (playerScores.Result.Scores.ToArray ());
				break;
			}
		}

		/// <summary>
		/// Makes the same request for the local player, who is known only after a successful
		/// GetLeaderboard.
		/// </summary>
		public IEnumerator GetAllMyScores(Action<string[]> leaderboardName, Action<SbCloudPlayerScore[]> scoreInfo) {
			if (_clientPlayerObject == null) {
				yield break;
			}
				
			yield return StartCoroutine (TryConnect());

			if (_client == null) {
				yield break;
			}

			SbCloudRequestScoresByPlayer clientScores = _client.GetAllScores (_clientPlayerObject);

			while (clientScores.Status == SbCloudRequestStatus.Pending) {
				yield return null;
			}

			switch (clientScores.Status) {
			case SbCloudRequestStatus.Failed:
				MessageManager.Instance.DisplayMessage ("Request Failed, please try again!");
				Debug.LogError ("Get all player scores failed: " + clientScores.Status);
				break;
			case SbCloudRequestStatus.Error:
				MessageManager.Instance.DisplayMessage ("Request Failed, please try again!");
				Debug.LogException(new Exception("Get all client scores error: " + clientScores.Status));
				break;
			case SbCloudRequestStatus.Success:
				leaderboardName (clientScores.Result.ScoreNames.ToArray ());
				scoreInfo (clientScores.Result.Scores.ToArray ());
				break;
			}
		}
}
