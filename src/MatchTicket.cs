using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The connection details a matched client needs to reach its server.
/// </summary>
[Serializable]
public class MatchAssignment
{
    public string host;
    public int    port;
    /// <summary>Proof of matchmaking; the server checks it before admitting.</summary>
    public string ticket;
    /// <summary>0 or 1 — which arena half this client plays in.</summary>
    public int    team;
    /// <summary>0 or 1 — which of the team's two slots this client holds.</summary>
    public int    slot;
    public string mode;
    /// <summary>Arena path to load once everyone is here.</summary>
    public string scene;
    public string matchId;

    /// <summary>
    /// Only host, port and ticket are checked. Team, slot, mode and scene may still be unset.
    /// </summary>
    public bool IsValid => !string.IsNullOrEmpty(host) && port > 0 && !string.IsNullOrEmpty(ticket);

    /// <summary>
    /// Includes host, port and match id but never the ticket.
    /// </summary>
    public override string ToString() => $"{mode} on {host}:{port} as team {team} slot {slot} (match {matchId})";
}

/// <summary>
/// Sent when a forming match is cancelled before it started.
/// </summary>
[Serializable]
public class MatchCancelled
{
    public string reason;
}

/// <summary>
/// The lobby, as a player sees it: the players already in a match that is still
/// forming, grouped by team and slot. It exists only to tell the players in the
/// lobby who they are waiting with.
/// </summary>
[Serializable]
public class RosterPlayer
{
    public string userId;
    public string username;
    public int    team;
    public int    slot;
    /// <summary>False while this player is still travelling to the server.</summary>
    public bool   joined;
}

[Serializable]
public class MatchRoster
{
    public string               mode;
    /// <summary>
    /// A new roster starts empty, yet Count and Team still tolerate a null list.
    /// </summary>
    public List<RosterPlayer> players = new List<RosterPlayer>();

    public int Count => players?.Count ?? 0;

    /// <summary>
    /// Always returns a new list, empty when nobody is on that team. Slots 1,0 come back as 0,1,
    /// and duplicate slots have no defined order.
    /// </summary>
    public List<RosterPlayer> Team(int team)
    {
        var result = new List<RosterPlayer>();
        if (players == null) return result;
        foreach (var p in players) if (p.team == team) result.Add(p);
        result.Sort((a, b) => a.slot.CompareTo(b.slot));
        return result;
    }
}
