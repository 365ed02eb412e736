namespace CritterCatch.Player
{
    /// <summary>
    /// Something that walks along two axes.
    /// </summary>
    public interface IWalkable<T>
    {
        void Walk(T x, T z);
    }
}
