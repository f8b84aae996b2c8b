/*
 * Puts this player in the matchmaker queue for a mode over the shared Nakama socket and, when the
 * backend assigns a match, points the NetworkManager at that host and port and starts the Mirror
 * client with the signed ticket for the authenticator. Socket notifications are queued on the
 * socket's thread and handled in Update on the main thread, which turns roster, assignment and
 * cancellation notices into the static events the panels listen to. _ticket marks a pending queue
 * entry: Cancel leaves the queue while one exists and otherwise stops the client.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Mirror;
using Nakama;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Queues this player on the Nakama matchmaker and joins the match server it is assigned to.
/// Lives on the NetworkManager's object; the panels listen to its events.
/// </summary>
public class MatchmakingService : MonoBehaviour
{
    [SerializeField] private OnlineConfig config = new OnlineConfig();
    [SerializeField] private string homeSceneName = "Home";

    public OnlineConfig Config => config;

    public static event Action<string> OnStatus;
    public static event Action<string> OnError;
    public static event Action<int> OnPlayerCount;
    public static event Action<MatchRoster> OnRosterChanged;
    public static event Action OnLobbyClosed;

    /// <summary>Socket notifications arrive off the main thread; Update handles them.</summary>
    private readonly ConcurrentQueue<IApiNotification> _notifications = new ConcurrentQueue<IApiNotification>();
    private ISocket _socket;
    private IMatchmakerTicket _ticket;

    public async void Queue(GameMode mode)
    {
        ISocket socket = NakamaConnection.Instance.Socket;
        if (socket == null || !socket.IsConnected)
        {
            OnError?.Invoke("Not connected to the matchmaker. Please log in again.");
            return;
        }
        // The notification handler is attached once per socket, so calling Queue again on the same
        // socket adds no second handler, while a new socket after logging in again gets its own.
        if (socket != _socket)
        {
            socket.ReceivedNotification += _notifications.Enqueue;
            _socket = socket;
        }

        // Minimum and maximum are both the mode's player count, so a 5v5 ticket matches exactly 10
        // players.
        int count = mode.PlayerCount();
        try
        {
            _ticket = await socket.AddMatchmakerAsync("*", count, count,
                new Dictionary<string, string> { { "mode", mode.ToModeKey() } });
        }
        catch (Exception e)
        {
            OnError?.Invoke($"Matchmaking failed: {e.Message}");
        }
    }

    /// <summary>Leaves the queue, or the match server once joined, and closes the panel.</summary>
    public void Cancel()
    {
        if (!LeaveQueue()) GetComponent<NetworkManager>().StopClient();
        OnLobbyClosed?.Invoke();
    }

    public void QuitToHome()
    {
        LeaveQueue();
        GetComponent<NetworkManager>().StopClient();
        SceneManager.LoadScene(homeSceneName);
    }

    private bool LeaveQueue()
    {
        if (_ticket == null) return false;
        // The removal is not awaited; the ticket is dropped at once so a second call finds nothing
        // to leave.
        _socket.RemoveMatchmakerAsync(_ticket);
        _ticket = null;
        return true;
    }

    private void Update()
    {
        while (_notifications.TryDequeue(out IApiNotification notification))
        {
            switch (notification.Subject)
            {
                case "match_roster":
                    MatchRoster roster = JsonConvert.DeserializeObject<MatchRoster>(notification.Content);
                    OnRosterChanged?.Invoke(roster);
                    // Count is taken from the same roster the panels were just given.
                    OnPlayerCount?.Invoke(roster.Count);
                    break;
                case "match_assignment":
                    Join(JsonConvert.DeserializeObject<MatchAssignment>(notification.Content));
                    break;
                case "match_cancelled":
                    // A cancelled match leaves no queue entry, so a later Cancel stops the client
                    // instead.
                    _ticket = null;
                    OnError?.Invoke(JsonConvert.DeserializeObject<MatchCancelled>(notification.Content).reason);
                    break;
            }
        }
    }

    private void Join(MatchAssignment assignment)
    {
        // An invalid assignment is ignored and the queue ticket is kept.
        if (!assignment.IsValid) return;
        _ticket = null;
        // The ticket must be set before StartClient, since OnClientAuthenticate sends whatever
        // Ticket holds.
        GetComponent<MirrorTicketAuthenticator>().Ticket = assignment.ticket;
        NetworkManager manager = GetComponent<NetworkManager>();
        manager.networkAddress = assignment.host;
        // The port is only changed when the active transport exposes one; otherwise the transport
        // keeps its own.
        if (Transport.active is PortTransport transport) transport.Port = (ushort)assignment.port;
        manager.StartClient();
        OnStatus?.Invoke($"Joining {assignment}");
        OnLobbyClosed?.Invoke();
    }
}
