/// <summary>
/// Marks the leaderboard display.
/// </summary>
public interface ISbCloudDisplay
{
}
