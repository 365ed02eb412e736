using System;

namespace Spellbook.Cloud.Library
{
    [Serializable]
    public class SbCloudPlayer
    {
        /// <summary>
        /// Score and scoreboard requests send this id in place of the player object.
        /// </summary>
        public int Id { get; private set; }
        public string Name { get; private set; }

        public SbCloudPlayer(int id, string name)
        {
            Id = id;
            Name = name;
        }
    }
}
