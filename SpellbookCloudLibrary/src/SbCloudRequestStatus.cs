/*
 * Request states: Error is set locally, Failed comes from a server reply.
 */
namespace Spellbook.Cloud.Library
{
    public enum SbCloudRequestStatus
    {
        Error,
        Pending,
        Success,
        Ignored,
        Failed,
    }
}
