/// <summary>
/// Marks the leaderboard panel's button handlers.
/// </summary>
public interface ISbCloudButtons
{
}
