using Mirror;
using UnityEngine;

/// <summary>
/// The player's own character; <see cref="Local"/> is the one this client controls.
/// </summary>
public class PlayerController : NetworkBehaviour
{
    public static PlayerController Local { get; private set; }

    [Tooltip("What the gameplay camera follows and looks at.")]
    public Transform playerCamLookTransform;

    public override void OnStartLocalPlayer() => Local = this;

    public override void OnStopLocalPlayer() => Release();

    private void OnDestroy() => Release();

    private void Release()
    {
        if (Local == this) Local = null;
    }
}
