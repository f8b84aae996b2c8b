/*
 * Points this Cinemachine camera at the local player's look transform once PlayerController.Local
 * exists, and clears both targets when that player goes away.
 */
using Unity.Cinemachine;
using UnityEngine;

[RequireComponent(typeof(CinemachineCamera))]
public class LocalPlayerCameraBinder : MonoBehaviour
{
    [Tooltip("Optional. Defaults to the CinemachineCamera on this GameObject.")]
    [SerializeField] CinemachineCamera cinemachineCamera;

    void Awake()
    {
        if (cinemachineCamera == null)
            cinemachineCamera = GetComponent<CinemachineCamera>();
    }

    void Update()
    {
        PlayerController local = PlayerController.Local;

        // Skips work when Follow already holds the local player's root transform.
        if (local != null && cinemachineCamera.Follow == local.transform)
            return;

        if (local != null)
        {
            // Both targets use the same look point, so the camera tracks and aims at one
            // transform.
            cinemachineCamera.Follow = local.playerCamLookTransform;
            cinemachineCamera.LookAt = local.playerCamLookTransform;
        }
        else if (cinemachineCamera.Follow != null)
        {
            // The local player is gone: stop following a destroyed transform.
            cinemachineCamera.Follow = null;
            cinemachineCamera.LookAt = null;
        }
    }
}
