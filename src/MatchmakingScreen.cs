/*
 * Runs a team matchmaking panel. On enable it resets every slot, checks the entry fee for its
 * serialized mode, and only then queues through MatchmakingService. Static service events drive
 * the panel afterwards: status and error text share one label, roster updates fill team A from
 * team 0 and team B from team 1, and a lobby-closed event hides the panel. OnDisable removes
 * exactly the four handlers OnEnable added, so a hidden panel stops reacting.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Mirror;
using TMPro;
using UnityEngine;

/// <summary>
/// Matchmaking panel: shows this client's queue status and fills the team
/// slots as the server's roster message arrives.
/// </summary>
public class MatchmakingScreen : MonoBehaviour
{
    [Header("Mode")]
    [Tooltip("Which queue this panel joins when it opens.")]
    [SerializeField] private GameMode mode = GameMode.OneVsOne;

    [Header("Team slots")]
    [SerializeField] private MatchmakingPlayerScreenReferences[] playersTeamA;
    [SerializeField] private MatchmakingPlayerScreenReferences[] playersTeamB;
    public TMP_Text teamAName;
    public TMP_Text teamBName;

    [Tooltip("Placeholder shown in a slot with no player yet.")]
    [SerializeField] private string emptySlotLabel = "Searching...";

    [Header("Status")]
    [SerializeField] private TMP_Text statusText;
    [Tooltip("Optional: shows this mode's entry fee while queueing.")]
    [SerializeField] private TMP_Text entryFeeText;

    /// <summary>
    /// Widgets for one slot; each field may be left empty and is then skipped.
    /// </summary>
    [Serializable]
    public class MatchmakingPlayerScreenReferences
    {
        public TMP_Text name;

        [Tooltip("Optional: shown while this slot is still empty.")]
        public GameObject emptyState;

        [Tooltip("Optional: shown once a real player fills this slot.")]
        public GameObject filledState;
    }

    private void OnEnable()
    {
        MatchmakingService.OnStatus += HandleStatus;
        MatchmakingService.OnRosterChanged += HandleRoster;
        MatchmakingService.OnError += HandleError;
        MatchmakingService.OnLobbyClosed += HandleClosed;

        ClearSlots();
        HandleStatus($"Searching for a {mode.DisplayName()} match...");
        if (entryFeeText != null) entryFeeText.text = string.Empty;

        // Nothing is seeded until the wallet says the entry fee can be paid.
        BeginQueueAsync();
    }

    // Checks the wallet first; seeding the server this player cannot pay for
    // would only hand opponents a wait that ends in a cancellation.
    private async Task BeginQueueAsync()
    {
        MatchFees.EntryCheck entry = await MatchFees.CheckAsync(mode);
        // The fee check is awaited, so the panel may be disabled or destroyed by now; Unity's
        // overloaded null test covers destruction, and a closed panel does not queue.
        if (this == null || !isActiveAndEnabled) return;

        if (entryFeeText != null)
            entryFeeText.text = entry.Fee > 0 ? $"Entry costs {entry.Fee:N0} coins" : string.Empty;

        if (!entry.CanQueue)
        {
            HandleError(entry.Message);
            return;
        }

        // Queueing goes through the NetworkManager singleton's MatchmakingService; if the rig has
        // none, the message lands in the status label instead.
        MatchmakingService service = Matchmaker;
        if (service != null) service.Queue(mode);
        else HandleError("Matchmaking is unavailable (network rig missing).");
    }

    private void OnDisable()
    {
        MatchmakingService.OnStatus -= HandleStatus;
        MatchmakingService.OnRosterChanged -= HandleRoster;
        MatchmakingService.OnError -= HandleError;
        MatchmakingService.OnLobbyClosed -= HandleClosed;
    }

    /// <summary>Wired to the back/quit button on this panel.</summary>
    public void QuitButton()
    {
        MatchmakingService service = Matchmaker;
        // Without a service there is nothing to cancel, so the panel just hides.
        if (service != null) service.Cancel();
        else gameObject.SetActive(false);
    }

    private static MatchmakingService Matchmaker
    {
        get => NetworkManager.singleton != null ? NetworkManager.singleton.GetComponent<MatchmakingService>() : null;
    }

    private void HandleStatus(string status)
    {
        if (statusText != null) statusText.text = status;
    }

    private void HandleError(string message)
    {
        if (statusText != null) statusText.text = message;
    }

    private void HandleClosed()
    {
        gameObject.SetActive(false);
    }

    private void HandleRoster(MatchRoster roster)
    {
        if (roster == null) return;
        FillTeam(playersTeamA, roster.Team(0));
        FillTeam(playersTeamB, roster.Team(1));
    }

    private void FillTeam(MatchmakingPlayerScreenReferences[] slots, List<RosterPlayer> players)
    {
        if (slots == null) return;
        for (int i = 0; i < slots.Length; i++)
        {
            MatchmakingPlayerScreenReferences slot = slots[i];
            if (slot == null) continue;
            // A slot is filled when a player exists at its index. With three slots and two
            // players, slots 0 and 1 show usernames and slot 2 shows emptySlotLabel. Players
            // beyond the slot count are not shown.
            bool filled = players != null && i < players.Count;

            if (slot.name != null) slot.name.text = filled ? players[i].username : emptySlotLabel;
            if (slot.emptyState != null) slot.emptyState.SetActive(!filled);
            if (slot.filledState != null) slot.filledState.SetActive(filled);
        }
    }

    private void ClearSlots()
    {
        // A null list marks every slot empty, which is the state shown before any roster arrives.
        FillTeam(playersTeamA, null);
        FillTeam(playersTeamB, null);
    }
}
