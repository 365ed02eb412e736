/*
 * Server-side network session that sends request results back over its connection.
 */
using System;
using NUtility.Shared.Network;

namespace Spellbook.Cloud.Library
{
    public interface ISbCloudServerSession : INetSession, IDisposable
    {
        void Send(SbCloudRequestResult result);
    }
}
