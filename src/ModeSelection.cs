/*
 * Records which of three team-size toggles is on and, on request, asks HomeManager to start that
 * mode's matchmaking.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ModeSelection : MonoBehaviour
{
    [SerializeField] private HomeManager homeManager;
    [SerializeField] private Toggle oneVsOne;
    [SerializeField] private Toggle twoVsTwo;
    [SerializeField] private Toggle fiveVsFive;
    
    private GameMode _mode;

    private void OnEnable()
    {
        // Turns 1v1 on each time the panel opens; the Toggle setter does nothing when the value is
        // already on.
        oneVsOne.isOn = true;
    }

    public void OneVsOneToggle()
    {
        // Each handler writes only when its toggle is on, so a toggle switching off cannot
        // overwrite the newly chosen mode.
        if (oneVsOne.isOn) _mode = GameMode.OneVsOne;
    }

    public void TwoVsTwoToggle()
    {
        if (twoVsTwo.isOn) _mode = GameMode.TwoVsTwo;
    }

    public void FiveVsFiveToggle()
    {
        if (fiveVsFive.isOn) _mode = GameMode.FiveVsFive;
    }

    public void StartMatchmaking()
    {
        switch (_mode)
        {
            case GameMode.OneVsOne:
                homeManager.Play1v1Button();
                break;
            case GameMode.TwoVsTwo:
                homeManager.Play2v2Button();
                break;
            case GameMode.FiveVsFive:
                homeManager.Play5v5Button();
                break;
            // Solo starts no matchmaking; any other value throws.
            case GameMode.Solo:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
