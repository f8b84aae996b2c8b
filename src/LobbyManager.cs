/*
 * Drives a matchmaking panel that checks the entry fee, joins the queue for its serialized mode,
 * and then mirrors static MatchmakingService events onto a status label and two player-slot
 * objects. OnEnable subscribes, resets the view to one player and starts the asynchronous queue
 * attempt. OnDisable removes the same four handlers. Status and error events share one label, and
 * a lobby-closed event hides the panel.
 */
using System.Threading.Tasks;
using Mirror;
using TMPro;
using UnityEngine;

/// <summary>
/// Matchmaking panel: shows this client's queue status and switches the
/// player-slot objects on as the player count arrives.
/// </summary>
public class LobbyManager : MonoBehaviour
{
    [Header("Mode")]
    [SerializeField] private GameMode mode = GameMode.OneVsOne;

    [Header("Player slots")]
    public GameObject player1;
    public GameObject player2;

    [Header("UI")]
    public TextMeshProUGUI statusText;
    [Tooltip("Optional: shows this mode's entry fee while queueing.")]
    public TextMeshProUGUI entryFeeText;

    private void OnEnable()
    {
        MatchmakingService.OnStatus += HandleStatus;
        MatchmakingService.OnPlayerCount += HandlePlayerCount;
        MatchmakingService.OnLobbyClosed += HandleClosed;
        MatchmakingService.OnError += HandleStatus;

        // Starts with only the local slot shown; a later count of 2 turns on player2 as well.
        HandlePlayerCount(1);
        HandleStatus($"Searching for a {mode.DisplayName()} match...");
        if (entryFeeText != null) entryFeeText.text = string.Empty;
        BeginQueueAsync();
    }

    // Checks the wallet first; seeding the server this player cannot pay for
    // would only hand opponents a wait that ends in a cancellation.
    private async Task BeginQueueAsync()
    {
        MatchFees.EntryCheck entry = await MatchFees.CheckAsync(mode);
        // The await can finish after the panel was disabled or destroyed; Unity's overloaded null
        // check on this catches destruction, and a closed panel does not queue.
        if (this == null || !isActiveAndEnabled) return;

        if (entryFeeText != null)
            entryFeeText.text = entry.Fee > 0 ? $"Entry costs {entry.Fee:N0} coins" : string.Empty;

        if (!entry.CanQueue)
        {
            HandleStatus(entry.Message);
            return;
        }

        MatchmakingService service = Matchmaker;
        if (service != null) service.Queue(mode);
        else HandleStatus("Matchmaking is unavailable (network rig missing).");
    }

    private void OnDisable()
    {
        MatchmakingService.OnStatus -= HandleStatus;
        MatchmakingService.OnPlayerCount -= HandlePlayerCount;
        MatchmakingService.OnLobbyClosed -= HandleClosed;
        MatchmakingService.OnError -= HandleStatus;
    }

    /// <summary>Wired to the back/quit button on this panel.</summary>
    public void QuitButton()
    {
        // Without a matchmaking service there is nothing to cancel, so the panel hides itself
        // directly.
        MatchmakingService service = Matchmaker;
        if (service != null) service.Cancel();
        else gameObject.SetActive(false);
    }

    private static MatchmakingService Matchmaker
    {
        get => NetworkManager.singleton != null ? NetworkManager.singleton.GetComponent<MatchmakingService>() : null;
    }

    private void HandleStatus(string s)
    {
        if (statusText != null) statusText.text = s;
    }

    /// <summary>
    /// Slots show cumulatively: n=0 hides both, n=1 shows player1, and any n of 2 or more shows
    /// both.
    /// </summary>
    private void HandlePlayerCount(int n)
    {
        if (player1 != null) player1.SetActive(n >= 1);
        if (player2 != null) player2.SetActive(n >= 2);
    }

    private void HandleClosed()
    {
        gameObject.SetActive(false);
    }
}
