/*
 * Declares the client API for the cloud service: connection state, Init to connect with the
 * player's key, name and secret, and one call per kind of query or write. Each call returns its
 * request object. In SbCloudClient that object is returned at once and gets its status, error
 * message and result set later, when the server replies.
 */
using System;
using System.Net;

namespace Spellbook.Cloud.Library
{
    public interface ISbCloudClient : IDisposable
    {
        bool IsConnected { get; }
        bool IsConnecting { get; }
        bool IsInitialized { get; }

        SbCloudPlayer MyPlayer { get; }

        void Disconnect();
        void Disconnect(string reason);
        SbCloudRequestInit Init(IPAddress ip, int port, string myCloudKey, string myPlayerName, string mySecret);

        SbCloudRequestPlayerByCloudKey GetPlayer(string cloudKey);

        SbCloudRequestScoresByCloudKey GetAllScores(string cloudKey);
        SbCloudRequestScoresByPlayer GetAllScores(SbCloudPlayer player);

        SbCloudRequestScoreboardByPage GetScoreboard(string scoreName, int index, int count, CloudTimeFilter filter);
        SbCloudRequestScoreboardByCloudKeys GetScoreboard(string scoreName, string[] cloudKeys);
        SbCloudRequestScoreboardByPlayers GetScoreboard(string scoreName, SbCloudPlayer[] players);

        SbCloudRequestScoreByCloudKey GetScore(string scoreName, string cloudKey);
        SbCloudRequestScoreByPlayer GetScore(string scoreName, SbCloudPlayer player);
        SbCloudRequestScoreByPlayer GetScore(string scoreName);

        SbCloudRequestAddCloudKey AddCloudKey(string newCloudKey);

        SbCloudRequestSetScore SetScore(string scoreName, int value);

        /// <summary>
        /// In SbCloudClient the blob is compressed before sending. If it matches the last blob the
        /// server accepted for that index, it is not sent and comes back with status Ignored.
        /// </summary>
        SbCloudRequestSetBlob SetBlob(int blobIndex, byte[] blob);
        SbCloudRequestBlob TryGetBlob(int blobIndex, int lastKnownBlobId);
    }
}
