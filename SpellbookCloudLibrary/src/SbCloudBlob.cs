using System;

namespace Spellbook.Cloud.Library
{
    [Serializable]
    public class SbCloudBlob
    {
        /// <summary>
        /// The id the blob got when it was set; a later fetch names it to skip an unchanged blob.
        /// </summary>
        public int LastId { get; private set; }
        public byte[] Data { get; set; }

        public SbCloudBlob(int lastId, byte[] data)
        {
            LastId = lastId;
            Data = data;
        }
    }
}
