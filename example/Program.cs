// The start: does the engine's part for the game's scenes. It builds the objects the scenes hold,
// sets their serialized fields, registers the stand-in sign-in providers, keeps the match server
// of this process running, spawns the local player once its client is admitted, runs frames and
// turns each typed command into the UI input it stands for (see README).
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Mirror;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;
using VelvoDor.Customization;

// Console lines are read on a background thread into a blocking queue so the frame loop can poll
// it with TryTake without stalling; CompleteAdding at end of input lets the loop end once the
// queue is drained.
var commands = new BlockingCollection<string>();
new Thread(() => { string line; while ((line = Console.ReadLine()) != null) commands.Add(line); commands.CompleteAdding(); }) { IsBackground = true }.Start();
// Index i of modes pairs with panels[i], toggles[i] and the 1v1, 2v2 and 5v5 fields set below;
// Solo is left out as it has no mode key.
var modes = new[] { GameMode.OneVsOne, GameMode.TwoVsTwo, GameMode.FiveVsFive };
// The fields alternate a serialized field name and the value to set on it.
T Place<T>(string name, params object[] fields) where T : Component, new() => Engine.Place<T>(name, true, fields);
TMP_Text Text(string name) => Place<TMP_Text>(name);

// Network rig
var rig = new GameObject("NetworkRig", false);
// The rig is made inactive and activated only once the transport, authenticator and matchmaking
// service are attached and wired to the manager.
NetworkManager manager = rig.AddComponent<NetworkManager>();
manager.transport = rig.AddComponent<TelepathyTransport>();
var authenticator = rig.AddComponent<MirrorTicketAuthenticator>();
manager.authenticator = authenticator;
// MatchmakingService finds the NetworkManager and the authenticator with GetComponent, so it has
// to live on this same object.
rig.AddComponent<MatchmakingService>();
rig.SetActive(true);

// Login
var providers = new[] { "google_play", "apple", "facebook" }.Select(key => new StandInLoginProvider(key, "player")).ToArray();
foreach (var provider in providers) LoginProviders.Register(provider);
// The buttons follow the providers' order, so the social command can click the button at its
// provider's index.
Button[] socialButtons = { Place<Button>("GooglePlayButton"), Place<Button>("AppleButton"), Place<Button>("FacebookButton") };
Button guestButton = Place<Button>("GuestButton");
LoginScreen login = Place<LoginScreen>("LoginPanel", "googlePlayButton", socialButtons[0], "appleButton", socialButtons[1],
    "facebookButton", socialButtons[2], "socialSeparator", new GameObject("SocialSeparator"), "guestButton", guestButton,
    "statusText", Text("LoginStatus"));

// Home: one matchmaking panel per mode, with a slot a player on each team
var panels = modes.Select(mode =>
{
    string key = mode.ToModeKey();
    // Each team gets PlayerCount / 2 slots: 2v2 gives 4 / 2 = 2, named 2v2SlotA1, 2v2SlotA2,
    // 2v2SlotB1 and 2v2SlotB2.
    MatchmakingScreen.MatchmakingPlayerScreenReferences[] Slots(string team) => Enumerable.Range(1, mode.PlayerCount() / 2)
        .Select(i => new MatchmakingScreen.MatchmakingPlayerScreenReferences { name = Text($"{key}Slot{team}{i}") }).ToArray();
    return Engine.Place<MatchmakingScreen>($"Matchmaking{key}Panel", false, "mode", mode, "playersTeamA", Slots("A"),
        "playersTeamB", Slots("B"), "statusText", Text($"{key}Status"), "entryFeeText", Text($"{key}EntryFee"));
}).ToArray();
var home = Place<HomeManager>("Home", "matchmaking1v1Panel", panels[0].gameObject,
    "matchmaking2v2Panel", panels[1].gameObject, "matchmaking5v5Panel", panels[2].gameObject);
Toggle[] toggles = modes.Select(m => Place<Toggle>($"Toggle{m.ToModeKey()}")).ToArray();
var selection = Engine.Place<ModeSelection>("ModeSelection", false, "homeManager", home,
    "oneVsOne", toggles[0], "twoVsTwo", toggles[1], "fiveVsFive", toggles[2]);
// Each toggle calls its own handler on any change, on or off; the new value is ignored.
toggles[0].onValueChanged.AddListener(_ => selection.OneVsOneToggle());
toggles[1].onValueChanged.AddListener(_ => selection.TwoVsTwoToggle());
toggles[2].onValueChanged.AddListener(_ => selection.FiveVsFiveToggle());
selection.gameObject.SetActive(true);
// The lobby stays inactive until the lobby command has set its mode.
var lobby = Engine.Place<LobbyManager>("LobbyPanel", false, "player1", new GameObject("LobbyPlayer1", false),
    "player2", new GameObject("LobbyPlayer2", false), "statusText", Place<TextMeshProUGUI>("LobbyStatus"), "entryFeeText", Place<TextMeshProUGUI>("LobbyEntryFee"));

// Cameras and customizer
var gameplayCamera = Place<CinemachineCamera>("GameplayCamera");
gameplayCamera.gameObject.AddComponent<LocalPlayerCameraBinder>();
var customizerCamera = Place<CinemachineCamera>("CustomizerCamera");
var customizer = Place<AvatarCustomizerMode>("Customizer", "gameplayCamera", gameplayCamera, "customizerCamera", customizerCamera,
    "customizerUIRoot", new GameObject("CustomizerUI"), "gameplayHUD", new GameObject("GameplayHUD"));

// The local player, spawned when admitted, as NetworkManager does
authenticator.OnClientAuthenticated.AddListener(() =>
{
    var player = new GameObject("Player");
    player.AddComponent<NetworkIdentity>();
    var controller = player.AddComponent<PlayerController>();
    controller.playerCamLookTransform = new GameObject("PlayerLook").transform;
    // Traced through AvatarLoadout.Unpack, 0x010203 gives skin 0x03, head variant 0x02 and next
    // variant 0x01.
    player.AddComponent<PlayerAvatarSync>().PackedLoadout = 0x010203;
    // The customizer's player fields can only be filled once the player exists, so they are set
    // here at spawn.
    Engine.Set(customizer, "player", player.transform);
    Engine.Set(customizer, "playerController", controller);
    // The player is added for the local connection, the same one Run passes as sender for chat and
    // goal commands.
    NetworkServer.AddPlayerForConnection(NetworkServer.localConnection, player);
});
LoginScreen.OnAuthCompleted += () => Console.WriteLine($"[OnAuthCompleted] {LaravelSession.Username}, {Wallet.Coins} coins");
GameManager.OnMatchWon += team => Console.WriteLine($"[OnMatchWon] team {team}");

// Match overlay, made again for each match the server of this process runs
GameObject[] overlay = { };
// These hold the current match's controls, so Run always drives the overlay made by the latest
// StartMatchServer.
TMP_InputField input = null;
Toggle teamOnly = null;
Button send = null;
MatchQuitButton quit = null;
void StartMatchServer()
{
    // The previous match's objects are destroyed before new ones are made; on the first call the
    // array is empty.
    foreach (GameObject go in overlay) UnityEngine.Object.Destroy(go);
    input = Place<TMP_InputField>("ChatInput");
    teamOnly = Place<Toggle>("ChatTeamOnly");
    send = Place<Button>("ChatSend");
    var chatUI = Place<MatchChatUI>("MatchChatUI", "logText", Text("ChatLog"), "input", input, "sendButton", send,
        "teamOnlyToggle", teamOnly, "panel", new GameObject("ChatPanel"), "unreadBadge", new GameObject("ChatUnreadBadge", false),
        "unreadText", Text("ChatUnreadCount"));
    chatUI.MessageWithAvatar += (name, team, head, skin, message, toTeam) =>
        Console.WriteLine($"[MessageWithAvatar] {name} team {team} head {head} skin {skin}: {message}{(toTeam ? " (team)" : "")}");
    // MatchLifecycle stops the server after a match ends, which lets the frame loop see the server
    // inactive and build a fresh overlay.
    var match = new GameObject("MatchOverlay");
    match.AddComponent<NetworkIdentity>();
    match.AddComponent<MatchChat>();
    match.AddComponent<MatchGoalArbiter>();
    match.AddComponent<MatchLifecycle>();
    quit = Place<MatchQuitButton>("MatchQuitButton");
    overlay = new[] { input.gameObject, teamOnly.gameObject, send.gameObject, chatUI.gameObject, match, quit.gameObject };
    manager.StartServer();
}

void Run(string[] words)
{
    // With RemoveEmptyEntries upstream, "chat hello   there" gives rest "hello there".
    string rest = string.Join(" ", words.Skip(1));
    switch (words[0])
    {
        case "guest": Click(guestButton); break;
        case "social":
            // An unknown provider key gives index -1, so the next line throws and the loop prints
            // the error.
            int index = Array.FindIndex(providers, p => p.ProviderKey == words[1]);
            providers[index].Account = words[2];
            Click(socialButtons[index]);
            break;
        case "mode":
            // Only a toggle whose key matches is turned on; an unknown key turns all three off.
            for (int i = 0; i < modes.Length; i++) toggles[i].isOn = modes[i].ToModeKey() == words[1];
            break;
        case "play": selection.StartMatchmaking(); break;
        case "lobby":
            // First throws for an unknown mode key; the loop's catch reports it.
            Engine.Set(lobby, "mode", modes.First(m => m.ToModeKey() == words[1]));
            lobby.gameObject.SetActive(true);
            break;
        case "cancel":
            // Only the panel that is open is quit; with none open nothing happens here.
            panels.FirstOrDefault(p => p.gameObject.activeSelf)?.QuitButton();
            if (lobby.gameObject.activeSelf) lobby.QuitButton();
            break;
        case "chat": case "team":
            teamOnly.isOn = words[0] == "team";
            input.text = rest;
            // Text still equal to rest after the click is taken as not sent, and no server command
            // follows.
            send.onClick.Invoke();
            // The client's call went out; Mirror runs the command on the server with its sender.
            if (input.text != rest) MatchChat.Instance.CmdSend(rest, teamOnly.isOn, NetworkServer.localConnection);
            break;
        case "goal": MatchGoalArbiter.Instance.CmdReportGoal(NetworkServer.localConnection); break;
        case "quit": quit.Quit(); break;
        case "customize": customizer.Enter(); break;
        // A value that is not a number throws in float.Parse and is reported by the loop.
        case "spin": customizer.Spin(float.Parse(rest)); break;
        case "done": customizer.Exit(); break;
        // Return, not break, so an unknown command skips the customizer report below.
        default: Console.WriteLine($"unknown command: {words[0]}"); return;
    }
    // After each customizer command the camera priorities and the local controller's state are
    // printed to show the switch.
    if (words[0] == "customize" || words[0] == "spin" || words[0] == "done")
        Console.WriteLine($"[Customizer] gameplay camera {gameplayCamera.Priority}, customizer camera {customizerCamera.Priority}, " +
            $"controller {(PlayerController.Local != null && PlayerController.Local.enabled ? "on" : "off")}, facing {PlayerController.Local?.transform.rotation}");
}

// Logging in again opens the login panel first, as logging out would.
void Click(Button button)
{
    login.gameObject.SetActive(true);
    // A hidden button is reported rather than clicked, as a player could not press it.
    if (button.gameObject.activeSelf) button.onClick.Invoke();
    else Console.WriteLine($"[{button.gameObject.name}] is hidden");
}

// Holds the last followed target so a change is printed once, not every frame.
Transform followed = null;
// Set by wait N: frames keep running but no command is taken until N seconds have passed.
DateTime waitUntil = DateTime.MinValue;
while (true)
{
    // Starts the match server on the first pass and again whenever it has stopped after a match.
    if (!NetworkServer.active) StartMatchServer();
    Engine.Frame();
    if (gameplayCamera.Follow != followed)
    {
        followed = gameplayCamera.Follow;
        Console.WriteLine($"[GameplayCamera] follows {followed?.gameObject.name ?? "nothing"}");
    }
    Thread.Sleep(10);
    if (DateTime.UtcNow < waitUntil) continue;
    // IsCompleted is true only once input has closed and every queued command has been taken, so
    // the loop ends after the last one.
    if (commands.IsCompleted) break;
    if (!commands.TryTake(out string command)) continue;
    Console.WriteLine($"> {command}");
    string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0) continue;
    if (words[0] == "wait") waitUntil = DateTime.UtcNow.AddSeconds(double.Parse(words[1]));
    else
    {
        // A failing command is printed and the loop goes on with the next one.
        try { Run(words); }
        catch (Exception e) { Console.WriteLine($"{words[0]}: {e.Message}"); }
    }
}
