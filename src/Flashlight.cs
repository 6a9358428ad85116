/*
 * A carried item whose Use toggles a light. While on, LateUpdate writes the lens position, its
 * forward direction, the colour and the cone sizes into three global shader vectors every frame.
 * Switching off zeroes the position vector. Enabling or disabling the component always switches it
 * off, and each press starts a short scale pulse on the model.
 */
using UnityEngine;

namespace AntWorld
{
    /// <summary>
    /// A light the raider carries. While it is on, it sends its position, direction and colour to
    /// the shaders every frame; turning it off clears that light again.
    /// </summary>
    [DefaultExecutionOrder(30)]
    public class Flashlight : Item
    {
        [Header("Parts")]
        [Tooltip("Where the light leaves the flashlight. It shines along this object's forward (blue) axis.")]
        public Transform lens;
        [Tooltip("The glass in front. It changes material when the light goes on.")]
        public Renderer glass;
        public Material glassOff;
        public Material glassOn;
        [Tooltip("The cone of light seen in the air.")]
        public Renderer beam;
        [Tooltip("The part that gives a little jump when the switch is pressed.")]
        public Transform model;

        [Header("Light")]
        public Color color = new Color(1f, 0.93f, 0.68f);
        [Tooltip("How much brighter things get in the middle of the light. 1 = as bright again as in daylight.")]
        public float strength = 0.75f;
        [Tooltip("How far the light reaches, in units. It fades out over the second half of that.")]
        public float range = 30f;
        [Tooltip("The angle of the cone of light, in degrees.")]
        [Range(5f, 90f)] public float angle = 34f;
        [Tooltip("The angle of the brighter middle of the cone, in degrees.")]
        [Range(1f, 90f)] public float middleAngle = 16f;

        public bool IsOn { get; private set; }
        public override bool HasOwnUse => true;

        const float JumpTime = .14f;
        /// <summary>
        /// Starts at JumpTime so the pulse stays idle until Use sets it to zero.
        /// </summary>
        float _sincePress = JumpTime;

        /// <summary>
        /// These are global properties: every Flashlight writes the same three vectors, so the last
        /// one to write in a frame wins.
        /// </summary>
        static readonly int LampPosition = Shader.PropertyToID("_AntLampPosition");
        static readonly int LampDirection = Shader.PropertyToID("_AntLampDirection");
        static readonly int LampColor = Shader.PropertyToID("_AntLampColor");

        public override void Use()
        {
            Switch(!IsOn);
            _sincePress = 0f;
        }

        public void Switch(bool on)
        {
            IsOn = on;
            if (glass != null) glass.sharedMaterial = on ? glassOn : glassOff;
            if (beam != null) beam.enabled = on;
            if (on) Shine(); else Dark();
        }

        void OnEnable() { Switch(false); }
        void OnDisable() { Switch(false); }

        void LateUpdate()
        {
            if (IsOn) Shine();
            if (_sincePress < JumpTime && model != null)
            {
                // Unscaled time lets the pulse run even when the time scale is zero. The clamp
                // ends it at exactly JumpTime, where the sine is back to zero and the scale back
                // to one; halfway, at .07 s, the scale peaks at 1.14.
                _sincePress = Mathf.Min(JumpTime, _sincePress + Time.unscaledDeltaTime);
                model.localScale = Vector3.one * (1f + JumpTime * Mathf.Sin(_sincePress / JumpTime * Mathf.PI));
            }
        }

        void Shine()
        {
            Vector3 position = lens.position;
            Vector3 direction = lens.forward;
            // The colour is converted to linear when the project renders in linear space, then
            // scaled by strength.
            Color light = (QualitySettings.activeColorSpace == ColorSpace.Linear ? color.linear : color) * strength;
            Shader.SetGlobalVector(LampPosition, new Vector4(position.x, position.y, position.z, Mathf.Max(range, .01f)));
            // The w part holds the cosine of half the cone angle: 34 degrees gives cos 17° ≈
            // 0.956.
            Shader.SetGlobalVector(LampDirection, new Vector4(direction.x, direction.y, direction.z, Mathf.Cos(angle * .5f * Mathf.Deg2Rad)));
            Shader.SetGlobalVector(LampColor, new Vector4(light.r, light.g, light.b, Mathf.Cos(middleAngle * .5f * Mathf.Deg2Rad)));
        }

        /// <summary>Taking the lamp away clears its light in the shaders.</summary>
        static void Dark()
        {
            // Only the position vector is zeroed, its range included; direction and colour keep
            // their last values.
            Shader.SetGlobalVector(LampPosition, Vector4.zero);
        }
    }
}
