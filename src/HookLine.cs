using UnityEngine;

namespace AntWorld
{
    /// <summary>
    /// The antenna hook: a line that hangs from the tip of the antenna, with a thorn at its end.
    /// At rest it hangs straight down; it can be lowered to a point and held there, and is released again.
    /// The thorn is turned towards wherever the ant is facing.
    /// </summary>
    [DefaultExecutionOrder(40)]
    public class HookLine : Item
    {
        [Tooltip("Where the line is tied on: the tip of the antenna.")]
        public Transform tie;

        [Tooltip("The line: a thin rod one unit long that runs from its own origin along +z. It is " +
                 "turned and stretched to reach from the antenna to the hook.")]
        public Transform line;

        [Tooltip("The thorn at the end of the line.")]
        public Transform hook;

        [Tooltip("How much line hangs out when the hook is not in use, in world units.")]
        public float restLength = 0.42f;

        [Tooltip("Where something the hook has caught hangs: a point in the bend of the thorn.")]
        public Transform caught;

        // Where the hook is lowered to, in world space, while _lowered is set.
        private bool _lowered;
        private Vector3 _target;

        /// <summary>Where the tip of the hook hangs when the hook is not in use.</summary>
        public Vector3 Resting => From + Vector3.down * restLength * transform.lossyScale.y;

        private Vector3 From => tie != null ? tie.position : transform.position;

        /// <summary>Lower the hook to a point, in world space, and hold it there.</summary>
        public void Lower(Vector3 to)
        {
            _lowered = true;
            _target = to;
        }

        public void Release()
        {
            _lowered = false;
        }

        /// <summary>
        /// LateUpdate with execution order 40, so the hook follows the antenna after it has moved
        /// this frame.
        /// </summary>
        private void LateUpdate()
        {
            Hang(_lowered ? _target : Resting);
        }

        /// <summary>Hang the hook from the antenna's tip to a point, in world space: the line between
        /// the two and the tip of the thorn at the point.</summary>
        public void Hang(Vector3 hookAt)
        {
            if (line == null || hook == null) return;

            Vector3 from = From;
            Vector3 span = hookAt - from;
            float length = span.magnitude;
            // A point on the tie itself gives no direction, so the hook keeps its last pose.
            if (length < 0.0001f) return;

            // Up is +up, unless the span is (almost) vertical: then +forward, so the rotation stays defined.
            float antennaScale = Mathf.Max(transform.lossyScale.y, 0.0001f);
            line.position = from;
            // Above 0.99 of the length is almost straight up or down, where an up of +up would
            // give no defined rotation.
            line.rotation = Quaternion.LookRotation(span / length, Mathf.Abs(span.y) > 0.99f * length ? Vector3.forward : Vector3.up);
            // The rod's z length is divided by the world scale it inherits. Example: 0.3 units at
            // scale 0.5 gives a local z of 0.6.
            line.localScale = new Vector3(1f, 1f, length / antennaScale);

            // The thorn turns to the direction the ant is facing.
            Vector3 ahead = Vector3.ProjectOnPlane(transform.forward, Vector3.up);
            hook.position = hookAt;
            // Flattened to the ground plane so the thorn never tips; if the ant faces straight up
            // or down, it falls back to world forward.
            hook.rotation = Quaternion.LookRotation(ahead.sqrMagnitude > 0.001f ? ahead.normalized : Vector3.forward, Vector3.up);
        }

        public override void Use()
        {
            // Using the hook does nothing by itself.
        }
    }
}
