/*
 * Tests the match-side components one at a time: mode choice, quitting, camera binding, the avatar
 * customizer, goal reporting and ticket admission. Each test builds only the objects and fields
 * its component reads, then calls the public methods or server commands directly. Engine.Frame is
 * used where a component finishes its work in a later frame.
 */
using System.Collections.Generic;
using Mirror;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VelvoDor.Customization;
using Xunit;

public class MatchJobTests : SceneTest
{
    [Fact]
    public void ModeChoiceOpensThatModesPanel()
    {
        var panels = new[] { new GameObject("Matchmaking1v1", false), new GameObject("Matchmaking2v2", false), new GameObject("Matchmaking5v5", false) };
        var home = Add<HomeManager>("Home", "matchmaking1v1Panel", panels[0], "matchmaking2v2Panel", panels[1], "matchmaking5v5Panel", panels[2]);
        var toggles = new[] { Add<Toggle>("Toggle1v1"), Add<Toggle>("Toggle2v2"), Add<Toggle>("Toggle5v5") };
        // The object starts inactive so the fields below are set before the component is enabled,
        // as they would be in a scene file.
        var go = new GameObject("ModeSelection", false);
        var selection = go.AddComponent<ModeSelection>();
        Engine.Set(selection, "homeManager", home);
        Engine.Set(selection, "oneVsOne", toggles[0]);
        Engine.Set(selection, "twoVsTwo", toggles[1]);
        Engine.Set(selection, "fiveVsFive", toggles[2]);
        // Wires the toggles by hand, as the scene would. The stub's isOn setter raises
        // onValueChanged only when the value actually changes.
        toggles[0].onValueChanged.AddListener(_ => selection.OneVsOneToggle());
        toggles[2].onValueChanged.AddListener(_ => selection.FiveVsFiveToggle());
        go.SetActive(true);

        // No toggle has changed yet, so matchmaking opens the 1v1 panel.
        selection.StartMatchmaking();
        Assert.True(panels[0].activeSelf);
        Assert.Equal(GameMode.OneVsOne, GlobalScript.CurrentGameMode);

        toggles[0].isOn = false;
        // Turning 5v5 on calls FiveVsFiveToggle through its listener, so the next call opens that
        // panel and not the 2v2 one.
        toggles[2].isOn = true;
        selection.StartMatchmaking();
        Assert.True(panels[2].activeSelf);
        Assert.False(panels[1].activeSelf);
        Assert.Equal(GameMode.FiveVsFive, GlobalScript.CurrentGameMode);
    }

    [Fact]
    public void QuitGoesHomeSoloWithoutNetworkingAndOtherwiseThroughTheService()
    {
        NetworkManager manager = Rig();
        manager.GetComponent<MirrorTicketAuthenticator>().Ticket = Backend.Ticket("ada", 0);
        manager.StartServer();
        manager.StartClient();
        var quit = Add<MatchQuitButton>("QuitButton");

        // Solo quits to Home without touching networking, so the host's client stays active.
        GlobalScript.CurrentGameMode = GameMode.Solo;
        quit.Quit();
        Assert.Equal("Home", SceneManager.GetActiveScene().name);
        Assert.True(NetworkClient.active);

        // Arena is loaded first so that Home after the next Quit can only come from that Quit.
        SceneManager.LoadScene("Arena");
        GlobalScript.CurrentGameMode = GameMode.OneVsOne;
        quit.Quit();
        Assert.Equal("Home", SceneManager.GetActiveScene().name);
        Assert.False(NetworkClient.active);
        // With the service on the rig, quitting stops only the client and the server keeps
        // running.
        Assert.True(NetworkServer.active);
    }

    [Fact]
    public void QuitWithoutTheServiceStopsTheHost()
    {
        // This is a bare NetworkManager without a MatchmakingService, so Quit stops the whole
        // host.
        var manager = Add<NetworkManager>("NetworkRig");
        manager.StartServer();
        manager.StartClient();
        SceneManager.LoadScene("Arena");
        GlobalScript.CurrentGameMode = GameMode.TwoVsTwo;

        Add<MatchQuitButton>("QuitButton").Quit();

        Assert.False(NetworkClient.active);
        Assert.False(NetworkServer.active);
        Assert.Equal("Home", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void CameraFollowsTheLocalPlayersLookTransformAndLetsGoWhenItIsGone()
    {
        var camera = Add<CinemachineCamera>("GameplayCamera");
        camera.gameObject.AddComponent<LocalPlayerCameraBinder>();
        var player = Add<PlayerController>("Player", "playerCamLookTransform", new GameObject("PlayerLook").transform);

        // OnStartLocalPlayer is called directly, and the assertions wait one frame so the binder
        // has run.
        player.OnStartLocalPlayer();
        Engine.Frame();
        Assert.Same(player.playerCamLookTransform, camera.Follow);
        Assert.Same(player.playerCamLookTransform, camera.LookAt);

        // Once the player is destroyed, one frame later both targets are cleared and no longer
        // point at the gone transform.
        Object.Destroy(player.gameObject);
        Engine.Frame();
        Assert.Null(camera.Follow);
        Assert.Null(camera.LookAt);
    }

    [Fact]
    public void CustomizerSwapsCamerasStopsControlAndUndoesTheSpinOnExit()
    {
        var gameplay = Add<CinemachineCamera>("GameplayCamera");
        var customizer = Add<CinemachineCamera>("CustomizerCamera");
        var player = Add<PlayerController>("Player");
        var ui = new GameObject("CustomizerUI");
        var hud = new GameObject("HUD");
        var mode = Add<AvatarCustomizerMode>("Customizer", "gameplayCamera", gameplay, "customizerCamera", customizer,
            "player", player.transform, "playerController", player, "customizerUIRoot", ui, "gameplayHUD", hud);
        // Runs one frame so the customizer's start-up finishes before the player's facing is
        // captured.
        Engine.Frame();
        Quaternion facing = player.transform.rotation;

        // Outside the customizer, Spin leaves the player unturned.
        mode.Spin(90);
        Assert.Equal(facing, player.transform.rotation);

        mode.Enter();
        Assert.Equal((0, 100), (gameplay.Priority, customizer.Priority));
        Assert.False(player.enabled);
        Assert.True(ui.activeSelf);
        Assert.False(hud.activeSelf);
        mode.Spin(90);
        Assert.NotEqual(facing, player.transform.rotation);

        // Exit restores the facing from before the spin, and puts the priorities, control, UI and
        // HUD back as they were.
        mode.Exit();
        Assert.Equal(facing, player.transform.rotation);
        Assert.Equal((100, 0), (gameplay.Priority, customizer.Priority));
        Assert.True(player.enabled);
        Assert.False(ui.activeSelf);
        Assert.True(hud.activeSelf);
    }

    [Fact]
    public void FirstGoalReportDecidesForTheAuthedTeamAndEndsTheMatch()
    {
        Add<NetworkManager>("NetworkRig").StartServer();
        var arbiter = Add<MatchGoalArbiter>("MatchOverlay");
        // A zero stop delay makes the server stop on the very next frame.
        Add<MatchLifecycle>("MatchLifecycle", "stopDelaySeconds", 0f);
        MirrorTicketAuthenticator.Authed[1] = new MirrorTicketAuthenticator.TicketInfo { Username = "ada", Team = 1 };
        var won = new List<int>();
        GameManager.OnMatchWon += won.Add;

        // Connection 1 is ada on team 1, so OnMatchWon receives 1. The second report comes from a
        // connection with no ticket entry and adds nothing.
        arbiter.CmdReportGoal(new NetworkConnectionToClient(1));
        arbiter.CmdReportGoal(new NetworkConnectionToClient(2));
        GameManager.OnMatchWon -= won.Add;

        Assert.Equal(new[] { 1 }, won);
        // The server is still up right after the win and stops only once a frame has run.
        Assert.True(NetworkServer.active);
        Engine.Frame();
        Assert.False(NetworkServer.active);
    }

    [Fact]
    public void AdmissionRecordsASignedTicketAndRejectsAForgedOne()
    {
        NetworkManager manager = Rig();
        var authenticator = manager.GetComponent<MirrorTicketAuthenticator>();
        int admitted = 0;
        authenticator.OnClientAuthenticated.AddListener(() => admitted++);
        manager.StartServer();
        string ticket = Backend.Ticket("ada", 1);

        // The forged ticket is the first part of ada's team 0 ticket joined to the second part of
        // her team 1 ticket. It leaves no connection, no ticket entry and no admission event.
        authenticator.Ticket = Backend.Ticket("ada", 0).Split('.')[0] + "." + ticket.Split('.')[1];
        manager.StartClient();
        Assert.Empty(NetworkServer.connections);
        Assert.Empty(MirrorTicketAuthenticator.Authed);

        manager.StopClient();
        authenticator.Ticket = ticket;
        manager.StartClient();
        // Entries are keyed by connection id, and the host's own client is the server's local
        // connection.
        var info = MirrorTicketAuthenticator.Authed[NetworkServer.localConnection.connectionId];
        Assert.Equal(("ada", 1), (info.Username, info.Team));
        Assert.Equal(1, admitted);
    }
}
