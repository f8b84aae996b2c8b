using System;

/// <summary>
/// Match events the client's scene listens to.
/// </summary>
public static class GameManager
{
    /// <summary>Raised on every client with the team the server decided has won.</summary>
    public static event Action<int> OnMatchWon;

    public static void RaiseMatchWon(int winningTeam) => OnMatchWon?.Invoke(winningTeam);
}
