/// <summary>
/// State kept across scenes.
/// </summary>
public static class GlobalScript
{
    /// <summary>The mode the player last chose on the home screen.</summary>
    public static GameMode CurrentGameMode;
}
