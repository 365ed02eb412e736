namespace CritterCatch.Managers
{
    /// <summary>
    /// Consumable ids as ConsumableManager's catalogue numbers them; None is an empty equip slot.
    /// </summary>
    public enum Consumables
    {
        None = 0,
        Stun3 = 1,
        Stun2 = 2,
        Stun1 = 3,
        Gravity3 = 4,
        Gravity2 = 5,
        Gravity1 = 6,
        Speed3 = 7,
        Speed2 = 8,
        Speed1 = 9,
        Time = 10,
        Heal = 11,
        Teleport = 12
    }
}
