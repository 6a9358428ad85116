using UnityEngine;

namespace AntWorld
{
    /// <summary>
    /// What the follow camera is tied to: it keeps to the middle of the ant and turns with the way
    /// the ant faces, a little behind it, so the camera swings round behind the ant when it turns.
    /// </summary>
    [DefaultExecutionOrder(-5)] // after the ant has moved, before the camera is placed
    public class CameraFrame : MonoBehaviour
    {
        public AntController ant;

        [Tooltip("How far over the middle of the ant the camera looks, in units.")]
        public float height = 0.1f;

        [Tooltip("How quickly it catches up with the ant's place, and with its turn (higher = quicker).")]
        public float follow = 20f, turn = 4f;

        float _yaw;

        Vector3 Target => ant.Centre + Vector3.up * height;

        void Start()
        {
            Snap();
        }

        void LateUpdate()
        {
            if (ant == null) return;
            // Eased by the time passed, so it catches up the same share a second at any frame rate.
            transform.position = Vector3.Lerp(transform.position, Target, 1f - Mathf.Exp(-follow * Time.deltaTime));
            _yaw = Mathf.LerpAngle(_yaw, Yaw(), 1f - Mathf.Exp(-turn * Time.deltaTime));
            transform.rotation = Quaternion.Euler(0f, _yaw, 0f);
        }

        /// <summary>Puts it where it belongs at once, after the ant is teleported.</summary>
        public void Snap()
        {
            if (ant == null) return;
            _yaw = Yaw();
            transform.position = Target;
            transform.rotation = Quaternion.Euler(0f, _yaw, 0f);
        }

        float Yaw()
        {
            Vector3 forward = ant.transform.forward;
            // Facing nearly straight up or down the heading is unsteady, so the last one is kept.
            if (forward.x * forward.x + forward.z * forward.z < 0.04f) return _yaw;
            return Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;
        }
    }
}
