/*
 * Calls MatchChat's server command directly with hand-made connections, then checks what it relays
 * and what MatchChatUI shows. Connection registers a ready connection and, given a name, a ticket
 * entry with that name and team. Hear flattens each OnMessage event to
 * "name|team|avatar|message|teamOnly", so a whole run compares as one array.
 */
using System;
using System.Collections.Generic;
using Mirror;
using TMPro;
using UnityEngine;
using Xunit;

public class ChatTests : SceneTest
{
    private readonly List<string> _heard = new List<string>();
    private readonly MatchChat _chat;

    public ChatTests() => _chat = Add<MatchChat>("MatchOverlay");

    private void Hear(string name, int team, int avatar, string message, bool teamOnly) =>
        _heard.Add($"{name}|{team}|{avatar}|{message}|{teamOnly}");

    private static NetworkConnectionToClient Connection(int id, string name, int team)
    {
        var conn = new NetworkConnectionToClient(id) { isReady = true };
        NetworkServer.connections[id] = conn;
        if (name != null) MirrorTicketAuthenticator.Authed[id] = new MirrorTicketAuthenticator.TicketInfo { Username = name, Team = team };
        return conn;
    }

    [Fact]
    public void RelayCleansTheTextNamesTheAuthedSenderAndLimitsTheRate()
    {
        NetworkConnectionToClient ada = Connection(1, "ada", 1);
        MatchChat.OnMessage += Hear;

        // Expected "hi there": the text is trimmed, the newline becomes a space, and the nested
        // close tag is removed completely, because deleting the inner "</noparse>" once would
        // leave another.
        _chat.CmdSend("  hi\nthere</no</noparse>parse>  ", false, ada);
        // This comes straight after the first message from the same connection, so the rate limit
        // drops it.
        _chat.CmdSend("again", false, ada);
        // This connection has no ticket entry, so the expected line shows "Player" on team 0, and
        // the 300 characters are cut to 200.
        _chat.CmdSend(new string('x', 300), false, Connection(2, null, 0));
        // A message of only whitespace relays nothing.
        _chat.CmdSend(" \n ", false, Connection(3, "bo", 0));
        MatchChat.OnMessage -= Hear;

        Assert.Equal(new[] { "ada|1|-1|hi there|False", $"Player|0|-1|{new string('x', 200)}|False" }, _heard);
    }

    [Fact]
    public void TeamChatReachesOnlyTheReadyConnectionsOfTheSendersTeam()
    {
        NetworkConnectionToClient ada = Connection(1, "ada", 0);
        Connection(2, "bo", 1);
        Connection(3, "cy", 0).isReady = false;
        Connection(4, null, 0);
        MatchChat.OnMessage += Hear;

        _chat.CmdSend("push left", true, ada);
        MatchChat.OnMessage -= Hear;

        // Team chat adds one entry per connection it reaches, so two entries means bo on team 1
        // and the not-ready cy are left out.
        Assert.Equal(new[] { "ada|0|-1|push left|True", "ada|0|-1|push left|True" }, _heard);
    }

    [Fact]
    public void PanelLogsATeamColouredLineCountsUnreadAndUnpacksTheAvatar()
    {
        var panel = new GameObject("ChatPanel");
        var badge = new GameObject("UnreadBadge", false);
        var log = Add<TMP_Text>("ChatLog");
        var ui = Add<MatchChatUI>("MatchChatUI", "logText", log, "panel", panel, "unreadBadge", badge, "unreadText", Add<TMP_Text>("UnreadCount"));
        var avatars = new List<(int, int)>();
        ui.MessageWithAvatar += (name, team, head, skin, message, teamOnly) => avatars.Add((head, skin));
        NetworkConnectionToClient ada = Connection(1, "ada", 1);
        var player = new GameObject("Player");
        player.AddComponent<NetworkIdentity>();
        // The expected avatar (3, 5) matches the middle and low bytes of this packed value.
        player.AddComponent<PlayerAvatarSync>().PackedLoadout = 0x020305;
        NetworkServer.AddPlayerForConnection(ada, player);

        // The panel starts closed, so an incoming message counts as unread and shows the badge,
        // and TogglePanel hides the badge again.
        Assert.False(panel.activeSelf);
        _chat.CmdSend("<b>gg</b>", true, ada);

        // The noparse tags keep "<b>gg</b>" as literal text rather than markup.
        Assert.Equal("[TEAM] <color=#5999F2><noparse>ada</noparse></color>: <noparse><b>gg</b></noparse>", log.text);
        Assert.Equal(new[] { (3, 5) }, avatars);
        Assert.True(badge.activeSelf);
        ui.TogglePanel();
        Assert.False(badge.activeSelf);
    }
}
