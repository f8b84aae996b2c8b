using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Mirror;
using Nakama;
using TMPro;
using UnityEngine;
using Xunit;

public class MatchmakingTests : SceneTest
{
    private readonly NetworkManager _manager;
    private readonly TMP_Text _slotA, _slotB, _status;
    private readonly ConcurrentQueue<IApiNotification> _otherHeard = new ConcurrentQueue<IApiNotification>();

    public MatchmakingTests()
    {
        _manager = Rig();
        (_slotA, _slotB, _status) = (Add<TMP_Text>("SlotA1"), Add<TMP_Text>("SlotB1"), Add<TMP_Text>("MatchmakingStatus"));
    }

    private MatchmakingScreen Panel(GameMode mode)
    {
        Assert.True(Click(LoginPanel(), "guestButton"));
        return Add<MatchmakingScreen>("MatchmakingPanel", "mode", mode, "statusText", _status,
            "playersTeamA", new[] { new MatchmakingScreen.MatchmakingPlayerScreenReferences { name = _slotA } },
            "playersTeamB", new[] { new MatchmakingScreen.MatchmakingPlayerScreenReferences { name = _slotB } });
    }

    /// <summary>Another player, queued straight through its own Nakama client.</summary>
    private ISocket QueueOther(string deviceId, GameMode mode)
    {
        // QueueOther runs on the thread pool so the test thread can keep running frames for the
        // screen while this player signs in.
        Task<ISocket> queued = Task.Run(async () =>
        {
            HttpResponseMessage response = await new HttpClient().PostAsJsonAsync($"http://127.0.0.1:{Backend.ApiPort}/api/auth/guest", new { device_id = deviceId });
            JsonNode auth = JsonNode.Parse(await response.Content.ReadAsStringAsync());
            var client = new Client("http", "127.0.0.1", Backend.NakamaPort, "defaultkey");
            ISession session = await client.AuthenticateCustomAsync((string)auth["nakama_custom_id"], (string)auth["user"]["username"]);
            ISocket socket = Socket.From(client);
            socket.ReceivedNotification += _otherHeard.Enqueue;
            await socket.ConnectAsync(session);
            // Minimum and maximum are both the mode's player count, and the mode key is added as a
            // property.
            await socket.AddMatchmakerAsync("*", mode.PlayerCount(), mode.PlayerCount(), new Dictionary<string, string> { ["mode"] = mode.ToModeKey() });
            return socket;
        });
        Assert.True(Engine.RunUntil(() => queued.IsCompleted));
        return queued.Result;
    }

    [Fact]
    public void TwoQueuedPlayersFormA1v1AndTheAssignedOneIsAdmitted()
    {
        _manager.StartServer();
        MatchmakingScreen panel = Panel(GameMode.OneVsOne);
        string me = LaravelSession.Username;
        // The local player's slot fills first, while the other team's slot shows "Searching...".
        Assert.True(Engine.RunUntil(() => _slotA.text == me));
        Assert.Equal("Searching...", _slotB.text);

        ISocket other = QueueOther("other-1v1", GameMode.OneVsOne);
        // Waits until the panel has closed and the other player has been sent its match
        // assignment.
        Assert.True(Engine.RunUntil(() => !panel.gameObject.activeSelf && _otherHeard.Any(n => n.Subject == "match_assignment")));
        other.CloseAsync();

        Assert.Equal("Guest-other-", _slotB.text);
        Assert.True(NetworkClient.isConnected);
        var info = MirrorTicketAuthenticator.Authed[NetworkServer.localConnection.connectionId];
        // The local player is admitted on team 0, and the other player's last notification gives
        // it team 1.
        Assert.Equal((me, 0), (info.Username, info.Team));
        Assert.Contains("\"team\":1", _otherHeard.Last().Content);
    }

    [Fact]
    public void CancelLeavesTheQueueAndClosesThePanel()
    {
        MatchmakingScreen panel = Panel(GameMode.TwoVsTwo);
        Assert.True(Engine.RunUntil(() => _slotA.text == LaravelSession.Username));

        // After the cancel, the next 2v2 player finds no one to match. Its roster holds a single
        // player, one object with no "},{" between two.
        panel.QuitButton();
        Assert.False(panel.gameObject.activeSelf);

        ISocket other = QueueOther("other-2v2", GameMode.TwoVsTwo);
        Assert.True(Engine.RunUntil(() => _otherHeard.Any(n => n.Subject == "match_roster")));
        other.CloseAsync();
        Assert.Contains("\"players\":[{", _otherHeard.First().Content);
        Assert.DoesNotContain("},{", _otherHeard.First().Content);
    }

    [Fact]
    public void AMatchCancelledForAnUnpaidFeeShowsItsReasonAndKeepsThePanel()
    {
        MatchmakingScreen panel = Panel(GameMode.OneVsOne);
        // The other guest is created while coins are 10, so it cannot pay. Coins are set back to
        // 200 afterwards.
        Backend.Coins = 10;
        ISocket other = QueueOther("broke", GameMode.OneVsOne);
        Backend.Coins = 200;

        // The unpaid fee cancels the match: the reason is shown, the panel stays open and no
        // client starts.
        Assert.True(Engine.RunUntil(() => _status.text == "Guest-broke cannot pay the 50 coin entry fee."));
        other.CloseAsync();
        Assert.True(panel.gameObject.activeSelf);
        Assert.False(NetworkClient.active);
    }

    [Fact]
    public void QueueWithoutANakamaConnectionShowsAnError()
    {
        // The session is cleared and there is no login, so queueing ends in the not-connected
        // message.
        NakamaConnection.Instance.ClearSession();
        Add<MatchmakingScreen>("MatchmakingPanel", "statusText", _status);

        Assert.True(Engine.RunUntil(() => _status.text.StartsWith("Not connected")));
    }
}
