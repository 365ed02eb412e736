using CritterCatch.Managers;

namespace CritterCatch.Player
{
    /// <summary>
    /// The player's three hearts; heart slot i shows its face while i is below playerHealth.
    /// </summary>
    public class PlayerHealth : UnitySingleton<PlayerHealth>
    {
        public int playerHealth = 3;
        public bool playerHasBeenHit;

        /// <summary>
        /// Marks the round as hit and takes one heart, turning its face off; at no hearts the
        /// count stays at 0.
        /// </summary>
        public void LoseHealth()
        {
            playerHasBeenHit = true;
            if (playerHealth <= 0)
                return;
            playerHealth--;
            UIManager.Instance.HealthUI(playerHealth, false);
        }
    }
}
