/// <summary>
/// The match modes, in the order ModeSelection lists them.
/// </summary>
public enum GameMode
{
    OneVsOne,
    TwoVsTwo,
    FiveVsFive,
    Solo,
}

public static class GameModeExtensions
{
    /// <summary>The name shown to the player.</summary>
    public static string DisplayName(this GameMode mode)
    {
        return mode == GameMode.Solo ? "Solo" : mode.ToModeKey();
    }

    /// <summary>The backend's key for the mode; null for Solo, which has no queue.</summary>
    public static string ToModeKey(this GameMode mode)
    {
        switch (mode)
        {
            case GameMode.OneVsOne: return "1v1";
            case GameMode.TwoVsTwo: return "2v2";
            case GameMode.FiveVsFive: return "5v5";
            default: return null;
        }
    }

    /// <summary>How many players the matchmaker gathers for the mode.</summary>
    public static int PlayerCount(this GameMode mode)
    {
        switch (mode)
        {
            case GameMode.TwoVsTwo: return 4;
            case GameMode.FiveVsFive: return 10;
            default: return 2;
        }
    }
}
