/*
 * Server counterpart to the client calls, with one Execute overload per request type. Each
 * overload receives the session the request arrived on and returns a result. Overloads are picked
 * by the static type of the request argument, so a caller must hold the concrete request type to
 * reach the right one. SbCloudClient matches each result to a pending request by RequestId.
 */
using NUtility.Shared.Network;

namespace Spellbook.Cloud.Library
{
    public interface ISbCloudServer
    {
        SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestPlayerByCloudKey request);

        /// <summary>
        /// SbCloudClient builds its Init, AddCloudKey, SetScore, SetBlob and Blob requests with the
        /// player's secret, taken from the init data.
        /// </summary>
        SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestInit request);
        SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestAddCloudKey request);

        SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestScoreboardByPage request);
        SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestScoreboardByPlayers request);
        SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestScoreboardByCloudKeys request);

        SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestSetScore request);

        SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestSetBlob request);
        SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestBlob request);

        SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestScoresByPlayer request);
        SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestScoresByCloudKey request);

        SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestScoreByCloudKey request);
        SbCloudRequestResult Execute(ISbCloudServerSession session, SbCloudRequestScoreByPlayer request);
    }
}
