using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// In-match chat, carried on the match server itself.
///
/// The server is used only as a relay: a client sends one command, the server
/// labels the sender with <i>its own</i> record of who holds that connection
/// (what <see cref="MirrorTicketAuthenticator"/> records for admission), and fans
/// the message back out — to everyone, or to the sender's team only.
///
/// Nothing about the message is interpreted as a command. The server reads it as an
/// opaque string and replays it.
/// </summary>
[RequireComponent(typeof(NetworkIdentity))]
public class MatchChat : NetworkBehaviour
{
    /// <summary>
    /// Longest message accepted; longer messages are cut to this length.
    /// </summary>
    public const int MaxLength = 200;

    /// <summary>
    /// Minimum gap between one connection's messages. Without it a script can flood
    /// every client in the match from a single connection.
    /// </summary>
    private const float RateLimitSeconds = 1f;

    private const string UnknownSender = "Player";

    /// <summary>The avatar sent when the sender's packed loadout is not known.</summary>
    public const int UnknownAvatar = -1;

    public static MatchChat Instance { get; private set; }

    /// <summary>
    /// Raised on every client when a chat line arrives: sender name, sender team,
    /// the sender's packed loadout (<see cref="UnknownAvatar"/> when it is not known),
    /// the message, and whether it was sent to the team only.
    /// </summary>
    public static event Action<string, int, int, string, bool> OnMessage;

    /// <summary>
    /// The last instance to wake becomes Instance. OnDestroy clears it only if it still points
    /// here.
    /// </summary>
    private void Awake() => Instance = this;
    private void OnDestroy() { if (Instance == this) Instance = null; }

    /// <summary>
    /// Send times from an earlier server run are dropped, so they cannot block the first messages
    /// of a new one.
    /// </summary>
    public override void OnStartServer() => _lastSend.Clear();
    public override void OnStopServer() => _lastSend.Clear();

    /// <summary>The time each connection last sent a message. Server-side.</summary>
    private readonly Dictionary<int, float> _lastSend = new Dictionary<int, float>();

    /// <summary>Send a message to the match. A no-op outside a match.</summary>
    public static bool Send(string message, bool teamOnly)
    {
        // True only means the command was issued. The server may still drop the message through
        // sanitizing or the rate limit.
        if (Instance == null || !NetworkClient.active) return false;
        if (string.IsNullOrWhiteSpace(message)) return false;
        Instance.CmdSend(message, teamOnly);
        return true;
    }

    // -- server ------------------------------------------------------------

    [Command(requiresAuthority = false)]
    public void CmdSend(string message, bool teamOnly, NetworkConnectionToClient sender = null)
    {
        // Mirror supplies the sender on the server. Without it there is no connection to attribute
        // or rate-limit.
        if (sender == null) return;

        message = Sanitize(message);
        // The message is cleaned before the rate check, so an empty or whitespace message does not
        // use up the sender's slot.
        if (message.Length == 0) return;
        if (!AllowedToSend(sender.connectionId)) return;

        // Who the line is spoken by, and how the sender's ball is drawn. Both are
        // the server's record, never the client's claim.
        int avatar = UnknownAvatar;
        // The player object may not exist yet, and then the avatar stays UnknownAvatar.
        if (sender.identity != null)
        {
            var sync = sender.identity.GetComponent<PlayerAvatarSync>();
            if (sync != null) avatar = sync.PackedLoadout;
        }

        string senderName = UnknownSender;
        int senderTeam = 0;
        // A connection without an entry speaks as team 0, so its team-only messages reach team 0's
        // players.
        if (MirrorTicketAuthenticator.Authed.TryGetValue(sender.connectionId, out var info))
        {
            senderName = string.IsNullOrWhiteSpace(info.Username) ? UnknownSender : info.Username;
            senderTeam = info.Team;
        }
        else
        {
            Debug.LogWarning($"MatchChat: connection {sender.connectionId} sent a message with no " +
                "authenticated ticket; attributing it to team 0.");
        }

        // The name goes through the same cleaning as the message.
        senderName = Sanitize(senderName);

        if (teamOnly) SendToTeam(senderName, senderTeam, avatar, message);
        else          RpcReceive(senderName, senderTeam, avatar, message, false);
    }

    [Server]
    private void SendToTeam(string senderName, int senderTeam, int avatar, string message)
    {
        // The sender is on its own team, so it receives its own team message too.
        foreach (var conn in NetworkServer.connections.Values)
        {
            // Only connections that are ready receive the message.
            if (conn == null || !conn.isReady) continue;

            int team = 0;
            // Connections without an entry count as team 0 and receive team 0's messages.
            if (MirrorTicketAuthenticator.Authed.TryGetValue(conn.connectionId, out var info))
            {
                team = info.Team;
            }

            if (team != senderTeam) continue;

            TargetReceive(conn, senderName, senderTeam, avatar, message, true);
        }
    }

    [Server]
    private bool AllowedToSend(int connectionId)
    {
        // Unscaled time, so a changed time scale does not stretch or shrink the limit. Sends at
        // 10.0 and 10.6 leave the second rejected; a send at 11.0 passes. A rejected send does not
        // reset the timer.
        float now = Time.unscaledTime;
        if (_lastSend.TryGetValue(connectionId, out float last) && now - last < RateLimitSeconds)
            return false;

        // Entries are only cleared when the server starts or stops, not when a connection leaves.
        _lastSend[connectionId] = now;
        return true;
    }

    /// <summary>
    /// Reduce a raw message to the plain text that is displayed: trimmed, one line
    /// only, without any closing noparse tag, and bounded. Runs on the server before
    /// anything is sent on.
    /// </summary>
    private static string Sanitize(string raw)
    {
        // Null or blank input becomes empty, and CmdSend drops it.
        if (string.IsNullOrWhiteSpace(raw)) return string.Empty;

        // Closing tags are removed so nothing the client renders can close a
        // <noparse> it opened; everything else the player typed stays as typed.
        var text = raw.Trim();
        // Each character is replaced one for one, with no collapsing: "a\r\nb" becomes "a  b".
        text = text.Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');
        text = StripClosingNoparse(text);

        // The cut applies to the cleaned text. The final Trim can leave it shorter than MaxLength
        // when the cut ends on a space.
        if (text.Length > MaxLength) text = text.Substring(0, MaxLength);
        return text.Trim();
    }

    /// <summary>
    /// Remove every <c>&lt;/noparse&gt;</c> from <paramref name="text"/>, ignoring case. The text is searched again
    /// after each removal, so a closing tag formed by a removal is removed as well.
    /// </summary>
    private static string StripClosingNoparse(string text)
    {
        int index;
        // "</no</noparse>parse>" loses its inner tag, leaving "</noparse>", which the next pass
        // removes. Each pass shortens the text, so the loop ends.
        while ((index = text.IndexOf("</noparse>", StringComparison.OrdinalIgnoreCase)) >= 0)
            text = text.Remove(index, "</noparse>".Length);

        return text;
    }

    // -- client ------------------------------------------------------------

    [ClientRpc]
    private void RpcReceive(string senderName, int senderTeam, int avatar, string message, bool teamOnly)
    {
        // Runs on every client, so teamOnly is always false here.
        OnMessage?.Invoke(senderName, senderTeam, avatar, message, teamOnly);
    }

    [TargetRpc]
    private void TargetReceive(NetworkConnection target, string senderName, int senderTeam, int avatar, string message, bool teamOnly)
    {
        OnMessage?.Invoke(senderName, senderTeam, avatar, message, teamOnly);
    }
}
