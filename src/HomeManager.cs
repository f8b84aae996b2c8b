using UnityEngine;

/// <summary>
/// Home screen: opens the chosen mode's matchmaking panel, which queues when it is enabled.
/// </summary>
public class HomeManager : MonoBehaviour
{
    [Header("Matchmaking panels")]
    [SerializeField] private GameObject matchmaking1v1Panel;
    [SerializeField] private GameObject matchmaking2v2Panel;
    [SerializeField] private GameObject matchmaking5v5Panel;

    public void Play1v1Button() => Open(GameMode.OneVsOne, matchmaking1v1Panel);

    public void Play2v2Button() => Open(GameMode.TwoVsTwo, matchmaking2v2Panel);

    public void Play5v5Button() => Open(GameMode.FiveVsFive, matchmaking5v5Panel);

    private void Open(GameMode mode, GameObject panel)
    {
        GlobalScript.CurrentGameMode = mode;
        if (panel != null) panel.SetActive(true);
    }
}
