/*
 * Runs a scripted sequence of cloud calls through one SbCloudClient. Begin starts a coroutine that
 * first waits for TryConnect, then adds a cloud key, sets a blob twice, fetches a blob twice, sets
 * a score, reads it back and lists a scoreboard. After each call the coroutine yields once per
 * frame until the returned request leaves Pending. _client is the state the steps share:
 * TryConnect creates it, and Disconnect releases it and sets it back to null. Disabling,
 * destroying or quitting the object all lead to Disconnect.
 */
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using NUtility.Shared.Network;
using NUtility.Shared.RNG;
using Spellbook.Cloud.Library;
using UnityEngine;

public class ExampleSpellbookCloudManager : MonoBehaviour
{
    /// <summary>
    /// Null until TryConnect builds a client, and null again after Disconnect.
    /// </summary>
    private SbCloudClient _client;

    private void OnDisable()
    {
        Disconnect();
    }

    private void OnDestroy()
    {
        Disconnect();
    }

    private void OnApplicationQuit()
    {
        Disconnect();
    }

    /// <summary>
    /// Setting the field to null after disconnecting makes repeated calls harmless. OnDisable,
    /// OnDestroy and OnApplicationQuit can all fire for one object, and only the first one
    /// disconnects.
    /// </summary>
    public void Disconnect()
    {
        if (_client != null)
        {
            _client.Disconnect();
            _client = null;
        }
    }

    public void Begin()
    {
        // Each call starts a separate coroutine; concurrent runs share the same _client.
        StartCoroutine(Example());
    }

    /// <summary>
    /// Each request is polled once per frame until it leaves Pending. Only then are its Status,
    /// Result and ErrorMessage read.
    /// </summary>
    IEnumerator Example()
    {
        // Waiting on the nested coroutine resumes here once TryConnect ends, whether or not it
        // connected.
        yield return StartCoroutine(TryConnect());

        // newCloudKey is kept so the score set below can be looked up again by this key.
        string newCloudKey = "someNewKey" + R.Next(9999999);
        SbCloudRequestAddCloudKey addKeyRequest = _client.AddCloudKey(newCloudKey);
        while (addKeyRequest.Status == SbCloudRequestStatus.Pending)
        {
            yield return null;
        }
        if (addKeyRequest.Status == SbCloudRequestStatus.Success)
        {
            Debug.Log("Add key request success!");
        }
        else
        {
            Debug.Log("Add key request failed.. Why? " + addKeyRequest.Status + " - " + addKeyRequest.ErrorMessage);
        }

        // Stays 0 if the first SetBlob fails, so the unchanged check below then runs with 0 as the
        // known id.
        int lastKnownBlobId = 0;
        byte[] myBlob = new byte[1800];
        R.NextBytes(myBlob);

        SbCloudRequestSetBlob setBlobRequest = _client.SetBlob(0, myBlob);
        while (setBlobRequest.Status == SbCloudRequestStatus.Pending)
        {
            yield return null;
        }
        if (setBlobRequest.Status == SbCloudRequestStatus.Success)
        {
            Debug.Log("Set my blob success!");
            lastKnownBlobId = setBlobRequest.Result.BlobId;
        }
        else
        {
            Debug.Log("Set my blob failed.. Why? " + setBlobRequest.Status + " - " + setBlobRequest.ErrorMessage);
        }

        // The same bytes are sent a second time. The check below treats any status other than
        // Ignored as unexpected.
        setBlobRequest = _client.SetBlob(0, myBlob);
        while (setBlobRequest.Status == SbCloudRequestStatus.Pending)
        {
            yield return null;
        }
        if (setBlobRequest.Status != SbCloudRequestStatus.Ignored)
        {
            Debug.Log("Weird problem with my blob set. I was expecting an Ignored");
        }

        // Passes the id returned by the set. The expected status is Failed.
        SbCloudRequestBlob getBlobRequest = _client.TryGetBlob(0, lastKnownBlobId);
        while (getBlobRequest.Status == SbCloudRequestStatus.Pending)
        {
            yield return null;
        }
        if (getBlobRequest.Status != SbCloudRequestStatus.Failed)
        {
            Debug.Log("Weird problem with my blob fetch. I was expecting a fail");
        }

        // This fetch passes 0 as the known id, and the code expects a blob back.
        getBlobRequest = _client.TryGetBlob(0, 0);
        while (getBlobRequest.Status == SbCloudRequestStatus.Pending)
        {
            yield return null;
        }
        // Success is judged here by a non-null Result rather than by Status. LastId from the
        // returned blob becomes the new known id.
        SbCloudResultGotBlob getBlobResult = getBlobRequest.Result;
        if (getBlobResult != null)
        {
            Debug.Log("Got blob back: " + getBlobResult.Blob.Data.Length + " bytes");
            lastKnownBlobId = getBlobResult.Blob.LastId;
        }
        else
        {
            Debug.Log("Didn't get my blob.. Why? " + getBlobRequest.Status + " - " + getBlobRequest.ErrorMessage);
        }

        // The score name must match the string used by GetScore and GetScoreboard below, or those
        // calls read a different board.
        SbCloudRequestSetScore setScoreRequest = _client.SetScore("Lifetime Kills", 1);
        while (setScoreRequest.Status == SbCloudRequestStatus.Pending)
        {
            yield return null;
        }
        if (setScoreRequest.Status == SbCloudRequestStatus.Success)
        {
            Debug.Log("Set my score success!");
        }
        else
        {
            Debug.Log("Set my score failed.. Why? " + setScoreRequest.Status + " - " + setScoreRequest.ErrorMessage);
        }

        SbCloudRequestScoreByCloudKey getScoreRequest = _client.GetScore("Lifetime Kills", newCloudKey);
        while (getScoreRequest.Status == SbCloudRequestStatus.Pending)
        {
            yield return null;
        }
        if (getScoreRequest.Status == SbCloudRequestStatus.Success)
        {
            Debug.Log("Get my score success!");
            SbCloudResultGotScore result = getScoreRequest.Result;
            SbCloudPlayerScore score = result.Score;
            Debug.Log(result.ScoreName + ": #" + score.Rank + " - " + score.Player.Name + " - Score: " + score.Value);
        }
        else
        {
            Debug.Log("Get my score failed.. Why? " + getScoreRequest.Status + " - " + getScoreRequest.ErrorMessage);
        }

        SbCloudRequestScoreboardByPage getScoreboardRequest = _client.GetScoreboard("Lifetime Kills", 0, 100, CloudTimeFilter.All);
        while (getScoreboardRequest.Status == SbCloudRequestStatus.Pending)
        {
            yield return null;
        }
        if (getScoreboardRequest.Status == SbCloudRequestStatus.Success)
        {
            Debug.Log("Get scoreboard success!");
            SbCloudResultGotScoreboard scoreboard = getScoreboardRequest.Result;
            Debug.Log("Scoreboard: " + scoreboard.ScoreName);
            foreach (var score in scoreboard.Scores)
            {
                Debug.Log("#" + score.Rank + " - " + score.Player.Name + " - Score: " + score.Value);
            }
        }
        else
        {
            Debug.Log("Get my score failed.. Why? " + getScoreboardRequest.Status + " - " + getScoreboardRequest.ErrorMessage);
        }
    }

    IEnumerator TryConnect()
    {
        // If another run is already connecting, this waits for it instead of opening a second
        // connection.
        while (_client != null && _client.IsConnecting)
        {
            yield return null;
        }
        // An existing live connection is reused, and no new client is made.
        if (_client != null && _client.IsConnected)
        {
            yield break;
        }

        var logger = new NUtility.Shared.Logging.SpellbookNullLogger();
        IPAddress serverIp = null;
        bool resolved = false;
        // The callback sets both locals. resolved tells the loop below to stop, and serverIp stays
        // null when no address was found.
        DnsResolver.Resolve(logger, "cloud.gameservice.example", true, (address, ipAddress) => { serverIp = ipAddress; resolved = true; });
        // Ends once the DNS callback has answered; a name it can't resolve ends the connect.
        while (!resolved)
        {
            yield return null;
        }
        if (serverIp == null)
        {
            Debug.Log("Connection Failed: cloud.gameservice.example not resolved");
            yield break;
        }

        // The device identifier serves as this player's cloud key, so it stays the same across
        // runs on one device.
        string myCloudKey = SystemInfo.deviceUniqueIdentifier;
        string myPlayerName = "TestGai";
        // A random secret made once and kept on the device, so the public cloud key does not give it away.
        string mySecret = PlayerPrefs.GetString("ExampleCloudSecret");
        if (string.IsNullOrEmpty(mySecret))
        {
            // 16 random bytes encode to a 24-character Base64 string, and that string is stored as
            // the secret.
            byte[] secretBytes = new byte[16];
            using (RandomNumberGenerator random = RandomNumberGenerator.Create())
            {
                random.GetBytes(secretBytes);
            }
            mySecret = System.Convert.ToBase64String(secretBytes);
            PlayerPrefs.SetString("ExampleCloudSecret", mySecret);
        }

        var compression = new UnityGZipCompression();
        // An earlier client that failed to connect is let go before a new one is made.
        Disconnect();
        _client = new SbCloudClient(compression, "Example Game", logger);
        // The connection goes to the resolved address on port 26393, with the key, name and secret
        // from above.
        SbCloudRequestInit init = _client.Init(serverIp, 26393, myCloudKey, myPlayerName, mySecret);
        while (init.Status == SbCloudRequestStatus.Pending)
        {
            yield return null;
        }
        // Both checks must pass: the request has to report Success and the client has to report a
        // live connection.
        if (!_client.IsConnected || init.Status != SbCloudRequestStatus.Success)
        {
            Debug.Log("Connection Failed: " + init.ErrorMessage);
            yield break;
        }

        Debug.Log("Connection Success!");
    }
}
