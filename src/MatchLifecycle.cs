using Mirror;
using UnityEngine;

/// <summary>
/// Ends the match on the server once it is decided.
/// </summary>
public class MatchLifecycle : MonoBehaviour
{
    public static MatchLifecycle Instance { get; private set; }

    [Tooltip("Seconds between the result and the server stopping, so clients get the result first.")]
    [SerializeField] private float stopDelaySeconds = 3f;

    private bool _ended;

    private void Awake() => Instance = this;
    private void OnDestroy() { if (Instance == this) Instance = null; }

    /// <summary>Ends the match once; a later call is ignored.</summary>
    public void EndMatch(int winningTeam)
    {
        if (_ended) return;
        _ended = true;
        Debug.Log($"MatchLifecycle: match over, team {winningTeam} won; stopping the server in {stopDelaySeconds}s.");
        Invoke(nameof(StopServer), stopDelaySeconds);
    }

    private void StopServer()
    {
        if (NetworkManager.singleton != null) NetworkManager.singleton.StopServer();
    }
}
