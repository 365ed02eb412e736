using CritterCatch.Managers;
using UnityEngine;

namespace CritterCatch.Map
{

    /// <summary>
    /// Goal is a singleton used to count the total amount of
    /// critters that are located inside of all the goals for this game board.
    /// </summary>
    public class Goal : UnitySingleton<Goal>
    {
        /// <summary>
        /// GoalCount is the sum of every goal's LocalGoalCount.
        /// </summary>
        public int TotalPickupCount;
        public int GoalCount;
        public int CoinCount;
    }
}
