/*
 * Switches the scene between gameplay and a customizing mode by flipping Cinemachine camera
 * priorities, disabling the player controller, and showing the customizer UI in place of the HUD.
 * Start puts everything into the gameplay state, then optionally enters customizing at once.
 * Toggle, Enter and Exit all route through SetActive, where every state change happens. While
 * active, Spin turns the player about world up, and leaving restores the rotation saved on entry.
 */
using Unity.Cinemachine;
using UnityEngine;

namespace VelvoDor.Customization {
    /// <summary>
    /// Swaps the gameplay camera for a dedicated customizer camera and switches off player
    /// movement, so the wardrobe UI can show the character.
    /// 
    /// The CinemachineBrain picks the live camera by highest priority. Both cameras get a
    /// priority, and Enter/Exit swap which one wins.
    /// </summary>
    public class AvatarCustomizerMode : MonoBehaviour {
        [Header("Cameras")]
        [SerializeField] private CinemachineCamera gameplayCamera;
        [SerializeField] private CinemachineCamera customizerCamera;

        /// <summary>
        /// The brain shows whichever camera has the higher value, so activePriority must stay above
        /// inactivePriority (default 0) for the swap to change views.
        /// </summary>
        [SerializeField] private int activePriority = 100;
        [SerializeField] private int inactivePriority;

        [Header("Player")]
        [SerializeField] private Transform player;

        [SerializeField] private MonoBehaviour playerController;

        [SerializeField] private Animator playerAnimator;

        /// <summary>
        /// Left empty, SetActive plays no animator state on entry.
        /// </summary>
        [SerializeField] private string idleStateName = "";

        [Header("Turntable")]
        [SerializeField] private bool faceCameraOnEnter = true;

        [SerializeField] private float turnSpeed = 8f;

        [Header("UI")]
        [SerializeField] private GameObject customizerUIRoot;

        [SerializeField] private GameObject gameplayHUD;

        private bool active;
        /// <summary>
        /// Player rotation saved when entering and written back on exit, which undoes any Spin.
        /// </summary>
        private Quaternion enterRotation;

        public bool IsActive => active;

        /// <summary>
        /// Enters customizing when the scene starts.
        /// </summary>
        [SerializeField] private bool enterOnStart;

        private void Start() {
            if (customizerCamera != null)
                customizerCamera.Priority = inactivePriority;

            if (gameplayCamera != null)
                gameplayCamera.Priority = activePriority;

            if (customizerUIRoot != null)
                customizerUIRoot.SetActive(false);

            active = false;

            if (enterOnStart)
                Enter();
        }

        public void Toggle()
            => SetActive(!active);

        public void Enter()
            => SetActive(true);

        public void Exit()
            => SetActive(false);

        public void SetActive(bool value) {
            // Kept so rotation is restored only when leaving an active state; Exit while already
            // inactive leaves the player untouched.
            bool wasActive = active;
            active = value;

            if (customizerCamera != null)
                customizerCamera.Priority = value ? activePriority : inactivePriority;

            if (gameplayCamera != null)
                gameplayCamera.Priority = value ? inactivePriority : activePriority;

            if (playerController != null)
                playerController.enabled = !value;

            if (customizerUIRoot != null)
                customizerUIRoot.SetActive(value);

            if (gameplayHUD != null)
                gameplayHUD.SetActive(!value);

            if (value) {
                // Entering again while already active re-saves the current, possibly spun,
                // rotation as the restore point.
                enterRotation = player != null ? player.rotation : Quaternion.identity;

                if (playerAnimator != null && !string.IsNullOrEmpty(idleStateName))
                    playerAnimator.Play(idleStateName);
            }
            else if (wasActive && player != null) {
                player.rotation = enterRotation;
            }
        }

        /// <summary>
        /// Yaw from the customizer UI's drag.
        /// </summary>
        public void Spin(float degrees) {
            // Drags outside customizing are ignored, so the saved entry rotation stays the only
            // pose restored.
            if (!active || player == null)
                return;

            player.Rotate(Vector3.up, degrees, Space.World);
        }
    }
}
