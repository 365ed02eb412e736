using UnityEngine;

namespace CritterCatch.Player
{
    /// <summary>
    /// Holds the gravity field object that the gravity consumable places at the player, sizes,
    /// shows and hides again.
    /// </summary>
    public class PlayerGravity : UnitySingleton<PlayerGravity>
    {
        public GameObject GravityObj;
    }
}
