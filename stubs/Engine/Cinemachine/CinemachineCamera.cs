// Stand-in for Unity.Cinemachine's CinemachineCamera: the follow and look-at targets and the
// priority that the brain picks the live camera by.
using UnityEngine;

namespace Unity.Cinemachine
{
    public class CinemachineCamera : MonoBehaviour
    {
        public Transform Follow { get; set; }
        public Transform LookAt { get; set; }
        public int Priority { get; set; }
    }
}
