using System;

namespace Spellbook.Cloud.Library
{
    [Serializable]
    public abstract class SbCloudRequest
    {
        /// <summary>
        /// Volatile because the receive thread writes status and message while callers poll from
        /// other threads.
        /// </summary>
        private volatile SbCloudRequestStatus _status = SbCloudRequestStatus.Pending;
        private volatile string _errorMessage;

        public int RequestId { get; private set; }
        public string GameName { get; private set; }

        public SbCloudRequestStatus Status
        {
            get { return _status; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        protected SbCloudRequest(int requestId, string gameName)
        {
            RequestId = requestId;
            GameName = gameName;
        }

        public void SetStatus(SbCloudRequestStatus status)
        {
            _status = status;
        }

        public void SetErrorMessage(string errorMessage)
        {
            _errorMessage = errorMessage;
        }

        /// <summary>
        /// The client calls this before it sets Status to Success.
        /// </summary>
        public abstract void SetResult(SbCloudRequestResult result);

        /// <summary>
        /// Hands the request to the server's overload for its own type.
        /// </summary>
        public abstract SbCloudRequestResult Execute(ISbCloudServer server, ISbCloudServerSession session);

        /// <summary>
        /// Throws ArgumentException naming the first bad field. Overrides call the base first, so
        /// GameName is checked before the others.
        /// </summary>
        public virtual void Validate()
        {
            Check(!String.IsNullOrEmpty(GameName), "GameName");
        }

        protected static void Check(bool valid, string field)
        {
            if (!valid)
                throw new ArgumentException(field + " is missing or invalid");
        }

        public override string ToString()
        {
            // For example: "SbCloudRequestBlob #7 Failed (reason)".
            return GetType().Name + " #" + RequestId + " " + Status + (ErrorMessage == null ? "" : " (" + ErrorMessage + ")");
        }
    }

    [Serializable]
    public abstract class SbCloudRequest<TResult> : SbCloudRequest where TResult : SbCloudRequestResult
    {
        public TResult Result { get; private set; }

        protected SbCloudRequest(int requestId, string gameName)
            : base(requestId, gameName)
        {
        }

        public override void SetResult(SbCloudRequestResult result)
        {
            // Throws InvalidCastException if the reply is of another result type.
            Result = (TResult)result;
        }
    }
}
