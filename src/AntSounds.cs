using UnityEngine;

namespace AntWorld {
    /// <summary>
    /// The steps, the jump and the landing. The steps are asked of the legs one by one as their feet
    /// plant, and the jump and the landing are asked of the controller, the landing louder the harder
    /// it is. Each sound gets a slightly random pitch.
    /// </summary>
    public class AntSounds : MonoBehaviour {
        public AntController controller;
        public AntLegs legs;

        [Tooltip("Plays the footsteps.")]
        public AudioSource stepSource;
        [Tooltip("Plays the jump and the landing.")]
        public AudioSource jumpSource;

        [Header("Clips")]
        public AudioClip stepClip;
        public AudioClip jumpClip;
        public AudioClip landClip;

        [Header("Loudness (0..1)")]
        [Range(0f, 1f)] public float stepVolume = 0.3f;
        [Range(0f, 1f)] public float jumpVolume = 0.5f;
        [Range(0f, 1f)] public float landVolume = 0.4f;
        [Tooltip("How loud the steps are while crouched, compared to normal: sneaking is quiet.")]
        [Range(0f, 1f)] public float crouchedSteps = 0.45f;

        [Header("Pitch")]
        [Tooltip("Random change of pitch from one sound to the next, as a share (0.05 = 5% up or down). Keeps the taps from sounding like a machine.")]
        [Range(0f, 0.3f)] public float pitchVariation = 0.05f;

        /// <summary>
        /// Starting at -1 lets the very first step play.
        /// </summary>
        float _lastStep = -1f;

        void OnEnable() {
            // Subscribing in OnEnable and removing in OnDisable keeps a disabled component from
            // playing sounds and from being subscribed twice.
            if (legs != null) legs.FootPlanted += OnFootPlanted;
            if (controller != null) {
                controller.JumpStarted += OnJumpStarted;
                controller.Landed += OnLanded;
            }
        }

        void OnDisable() {
            if (legs != null) legs.FootPlanted -= OnFootPlanted;
            if (controller != null) {
                controller.JumpStarted -= OnJumpStarted;
                controller.Landed -= OnLanded;
            }
        }

        void OnFootPlanted(AntLeg leg) {
            // Feet planting within 0.04 seconds of each other make a single sound, so legs landing
            // together don't stack into a loud click.
            if (stepSource == null || stepClip == null || Time.time - _lastStep < 0.04f) return;
            _lastStep = Time.time;

            // Weaker steps the slower the ant goes.
            float force = Mathf.Lerp(0.55f, 1f, legs.Speed01);
            // At full crouch the steps are scaled by crouchedSteps, so 0.45 of the force.
            if (controller != null) force *= Mathf.Lerp(1f, crouchedSteps, controller.Crouch);

            // The pitch is set on the source before it plays, so it applies to every one-shot that
            // is still playing on that source too.
            stepSource.pitch = Vary();
            stepSource.PlayOneShot(stepClip, stepVolume * force);
        }

        void OnJumpStarted() {
            if (jumpSource == null || jumpClip == null) return;
            jumpSource.pitch = Vary();
            jumpSource.PlayOneShot(jumpClip, jumpVolume);
        }

        void OnLanded(float impact) {
            if (jumpSource == null || landClip == null) return;
            // A soft landing, such as stepping down from something low, makes no sound.
            float force = Mathf.Clamp01(impact / Mathf.Max(controller.JumpSpeed, 0.01f));
            if (force < 0.15f) return;
            jumpSource.pitch = Vary();
            // Even the softest landing that is heard plays at 40% of landVolume.
            jumpSource.PlayOneShot(landClip, landVolume * Mathf.Lerp(0.4f, 1f, force));
        }

        float Vary() {
            return 1f + Random.Range(-pitchVariation, pitchVariation);
        }
    }
}
