using Mirror;
using UnityEngine;

/// <summary>
/// Decides who won a match on the server, so a player's own device is not the
/// thing that decides the game is over.
///
/// A client reports that it reached the goal; the winning team is the one the
/// server authenticated that connection as, never a team the client claims.
/// </summary>
[RequireComponent(typeof(NetworkIdentity))]
public class MatchGoalArbiter : NetworkBehaviour
{
    public static MatchGoalArbiter Instance { get; private set; }

    /// <summary>
    /// A match has one outcome. Once it is decided, a further goal report is ignored.
    ///
    /// <c>SyncVar</c>, so clients also know the match already has an outcome.
    /// </summary>
    [SyncVar]
    private bool _decided;

    public bool Decided => _decided;

    private void Awake() => Instance = this;

    /// <summary>
    /// A player's device says it reached the enemy summit.
    ///
    /// Ignored once the match is decided, so a second report cannot change the outcome.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CmdReportGoal(NetworkConnectionToClient sender = null)
    {
        // Only the first report counts. Every later one, from any connection, returns here.
        if (_decided || sender == null) return;

        // The connection, not the payload. Whatever team this device claims for
        // itself, the team that wins is the one the server authenticated this
        // connection as.
        int winningTeam = 0;
        // A connection without an entry is reported as team 0, which makes team 0 the winner.
        if (MirrorTicketAuthenticator.Authed.TryGetValue(sender.connectionId, out var info))
        {
            winningTeam = info.Team;
        }
        else
        {
            Debug.LogWarning($"MatchGoalArbiter: connection {sender.connectionId} reached the goal " +
                "but has no authenticated ticket; reporting team 0.");
        }

        // Set before the RPC and EndMatch, so a report arriving meanwhile is ignored. The SyncVar
        // also carries the decision to clients.
        _decided = true;

        Debug.Log($"MatchGoalArbiter: team {winningTeam} reached the summit; ending match.");
        RpcMatchWon(winningTeam);

        // Without a MatchLifecycle the match is still marked decided and clients are still told
        // the winner.
        if (MatchLifecycle.Instance != null) MatchLifecycle.Instance.EndMatch(winningTeam);
    }

    /// <summary>
    /// Tells every client which team won.
    /// </summary>
    [ClientRpc]
    private void RpcMatchWon(int winningTeam)
    {
        GameManager.RaiseMatchWon(winningTeam);
    }
}
