/*
 * Every LateUpdate takes the controller's turn rate and airborne vertical speed, and the legs'
 * speed, squash and step cycle. It turns them into rotations of the head, abdomen and antennae,
 * and squashes the eyes' height to blink. Each pose is built afresh on the rest rotations and
 * scales read in Awake, so nothing adds up from frame to frame. Nod, Scrub, Dip and SetCarrying
 * only store requests that LateUpdate then acts on. A missing controller or legs makes their
 * inputs zero.
 */
using UnityEngine;

namespace AntWorld {
    /// <summary>
    /// Movement that follows the legs instead of driving them: antennae feeling around, a head and an
    /// abdomen turning and trailing as the body changes direction, and blinking. It runs after everything
    /// else and doesn't touch a single leg.
    ///
    /// The antennae sweep and lift with a slowly changing rhythm (a Perlin noise per antenna): that
    /// antenna living on its own is what makes the ant look alive.
    /// </summary>
    [DefaultExecutionOrder(20)]
    public class AntSecondaryMotion : MonoBehaviour {
        public AntController controller;
        public AntLegs legs;

        [Header("Parts")]
        public Transform head;
        public Transform abdomen;
        [Tooltip("Left and right antenna, at the joint with the head.")]
        public Transform[] antennaBases = new Transform[0];
        [Tooltip("Left and right antenna, at the elbow.")]
        public Transform[] antennaElbows = new Transform[0];
        public Transform[] eyes = new Transform[0];

        [Header("Antennae (degrees)")]
        public float antennaSweep = 22f;
        public float antennaLift = 16f;
        public float antennaElbowFlex = 14f;
        [Tooltip("How fast the antennae move while standing. They speed up when the ant walks.")]
        public float antennaSpeed = 1.4f;
        [Tooltip("How far the antennae dip towards the ground, in turn, while walking.")]
        public float antennaTap = 10f;

        [Header("An antenna that carries something")]
        [Tooltip("Left and right elbow, as they are held while that antenna carries something: the far half of the antenna points straight ahead.")]
        public Quaternion[] antennaElbowsCarrying = new Quaternion[0];
        [Tooltip("How much of its feeling around a carrying antenna gives up (1 = it holds quite still).")]
        [Range(0f, 1f)] public float carrySteadiness = 0.8f;
        [Tooltip("Seconds an antenna takes to go into the carrying pose, or out of it.")]
        public float carryTime = 0.25f;
        /// <summary>
        /// _carrying holds what was asked, and _carry holds how far each antenna has eased into
        /// that pose, from 0 to 1. Both fit only antennae 0 and 1.
        /// </summary>
        readonly bool[] _carrying = new bool[2];
        readonly float[] _carry = new float[2];

        /// <summary>
        /// Whether an antenna is holding something, so that it stops feeling around and keeps the object still.
        /// </summary>
        public void SetCarrying(int antenna, bool carrying) {
            if (antenna >= 0 && antenna < _carrying.Length) _carrying[antenna] = carrying;
        }

        [Header("Head")]
        [Tooltip("Degrees the head turns per degree/second of body turn rate.")]
        public float headTurn = 0.06f;
        public float maxHeadTurn = 25f;
        [Header("Abdomen")]
        [Tooltip("Degrees the abdomen trails behind per degree/second of body turn rate.")]
        public float abdomenSwing = 0.05f;
        public float maxAbdomenSwing = 18f;
        public float abdomenBounce = 3f;

        [Header("Jump (degrees)")]
        [Tooltip("How far the air bends the antennae per unit/s of vertical speed: back while rising, up while falling.")]
        public float antennaAirBend = 2.2f;
        [Tooltip("How far the abdomen lags behind per unit/s of vertical speed.")]
        public float abdomenAirLag = 1.2f;
        [Tooltip("How far head and abdomen droop per unit the body is pressed down before a jump or by a landing.")]
        public float droopPerSquash = 35f;

        [Header("Eyes")]
        public float blinkTime = 0.12f;
        public Vector2 blinkEvery = new Vector2(2f, 6f);

        Quaternion _headRest;
        Quaternion _abdomenRest;
        Quaternion[] _baseRest;
        Quaternion[] _elbowRest;
        Vector3[] _eyeRest;

        float _headYaw, _headYawVelocity;
        float _abdomenYaw, _abdomenYawVelocity;
        float _antennaClock;
        float _airSpeed, _airSpeedVelocity;
        float _blink = -1f, _nextBlink;

        // A nod, and an antenna scrubbing or dipping: something else can ask for those while it passes.
        float _nodFrom = -1f, _nodSeconds, _nodAngle;
        readonly float[] _scrubUntil = new float[2], _dip = new float[2], _dipNow = new float[2];

        void Awake() {
            if (head != null) _headRest = head.localRotation;
            if (abdomen != null) _abdomenRest = abdomen.localRotation;
            _baseRest = RestRotations(antennaBases);
            _elbowRest = RestRotations(antennaElbows);
            _eyeRest = new Vector3[eyes.Length];
            for (var i = 0; i < eyes.Length; i++) _eyeRest[i] = eyes[i].localScale;
            // The first blink comes between blinkEvery.x and blinkEvery.y seconds after start, 2
            // to 6 by default.
            _nextBlink = Time.time + Random.Range(blinkEvery.x, blinkEvery.y);
        }

        static Quaternion[] RestRotations(Transform[] parts) {
            var rotations = new Quaternion[parts.Length];
            for (var i = 0; i < parts.Length; i++) rotations[i] = parts[i].localRotation;
            return rotations;
        }

        /// <summary>Nods the head, starting now. Degrees forward, seconds down and back.</summary>
        public void Nod(float degrees = 26f, float seconds = 0.4f) {
            _nodFrom = Time.time;
            // The floor keeps the division by _nodSeconds in LateUpdate away from zero.
            _nodSeconds = Mathf.Max(seconds, 0.05f);
            _nodAngle = degrees;
        }

        /// <summary>Keeps an antenna scrubbing against what it touched, for a while.</summary>
        public void Scrub(int antenna, float seconds) {
            // A later call replaces the end time, so it can also shorten a scrub.
            if (antenna >= 0 && antenna < _scrubUntil.Length)
                _scrubUntil[antenna] = Time.time + seconds;
        }

        /// <summary>Dips an antenna towards the ground, in degrees. Stays where it is put until you dip it again.</summary>
        public void Dip(int antenna, float degrees) {
            // The angle is a target, not an addition: dipping 0 lifts the antenna back, easing at
            // 150 degrees a second.
            if (antenna >= 0 && antenna < _dip.Length) _dip[antenna] = degrees;
        }

        void LateUpdate() {
            float dt = Time.deltaTime;
            // While time is paused nothing moves, and every part keeps its last pose.
            if (dt <= 0f) return;

            float speed = legs != null ? legs.Speed01 : 0f;
            float turn = controller != null ? controller.YawRate : 0f;
            float vertical = controller != null && controller.IsAirborne ? controller.VerticalSpeed : 0f;
            // Smoothed over about 0.06 s so lift-off and landing ease in instead of snapping. On
            // the ground the target is 0.
            _airSpeed = Mathf.SmoothDamp(_airSpeed, vertical, ref _airSpeedVelocity, 0.06f);
            float droop = legs != null ? legs.Squash * droopPerSquash : 0f;

            if (head != null) {
                // Turning at 200 degrees a second gives 12 degrees of head turn. 500 would give
                // 30, capped at 25.
                float wanted = Mathf.Clamp(turn * headTurn, -maxHeadTurn, maxHeadTurn);
                _headYaw = Mathf.SmoothDamp(_headYaw, wanted, ref _headYawVelocity, 0.12f);
                // Slow noise gives an idle bob of about 3 degrees either way.
                float nod = (Mathf.PerlinNoise(Time.time * 0.7f, 3.1f) - 0.5f) * 6f;
                // Over the nod, t runs from 0 to 1 and sin(t·π) rises and falls. With the defaults
                // the head is about 26 degrees down at 0.2 s and back at 0.4 s. A new Nod restarts
                // it.
                if (_nodFrom >= 0f) {
                    float t = (Time.time - _nodFrom) / _nodSeconds;
                    if (t >= 1f) _nodFrom = -1f;
                    else nod += Mathf.Sin(t * Mathf.PI) * _nodAngle;
                }
                head.localRotation = _headRest * Quaternion.Euler(nod + droop * 0.6f, _headYaw, 0f);
            }
            if (abdomen != null) {
                // The minus sign swings the abdomen away from the turn, so it trails: 200 degrees
                // a second gives 10 degrees the other way.
                float wanted = Mathf.Clamp(-turn * abdomenSwing, -maxAbdomenSwing, maxAbdomenSwing);
                _abdomenYaw = Mathf.SmoothDamp(_abdomenYaw, wanted, ref _abdomenYawVelocity, 0.18f);
                float bounce = legs != null ? Mathf.Sin(legs.Cycle * Mathf.PI * 4f - 1f) * abdomenBounce * legs.BodyMotion : 0f;
                // Rising gives a negative lag and falling a positive one, capped at 14 degrees
                // before the droop is taken off.
                float lag = Mathf.Clamp(-_airSpeed * abdomenAirLag, -14f, 14f) - droop;
                abdomen.localRotation = _abdomenRest * Quaternion.Euler(bounce + lag, _abdomenYaw, 0f);
            }

            // Adding up its own clock keeps the noise continuous when walking speed changes. It
            // runs at 1.4 a second standing and 3.5 at full speed.
            _antennaClock += dt * Mathf.Lerp(antennaSpeed, antennaSpeed * 2.5f, speed);
            for (var i = 0; i < antennaBases.Length; i++) {
                // How far on is the carrying pose: that antenna stops feeling around, and keeps the object still.
                float carrying = 0f;
                if (i < _carry.Length) {
                    // With carryTime 0.25 the progress moves 4 a second, so it takes a quarter
                    // second each way. The floor guards against a zero time.
                    _carry[i] = Mathf.MoveTowards(_carry[i], _carrying[i] ? 1f : 0f, dt / Mathf.Max(carryTime, 0.01f));
                    carrying = Mathf.SmoothStep(0f, 1f, _carry[i]);
                }
                // Fully carrying with steadiness 0.8 leaves a fifth of the feeling around: a 22
                // degree sweep shrinks to 4.4.
                float steady = 1f - carrying * carrySteadiness;

                // A different phase for each antenna, or they'd wave together.
                float phase = 11.7f + i * 17.3f;
                float sweep = (Mathf.PerlinNoise(_antennaClock, phase) - 0.5f) * 2f * antennaSweep * steady;
                // Swapping the noise axes and the 1.3 factor keep lift from moving in step with
                // sweep.
                float lift = (Mathf.PerlinNoise(phase, _antennaClock * 1.3f) - 0.5f) * 2f * antennaLift * steady;
                // Only the positive half of the sine counts, and the shift of π puts the second
                // antenna half a beat behind, so they dip in turn. There is no tap while standing
                // still or carrying.
                float tap = Mathf.Max(0f, Mathf.Sin(_antennaClock * 5f + i * Mathf.PI)) * antennaTap * speed * (1f - carrying);
                float air = Mathf.Clamp(_airSpeed * antennaAirBend, -28f, 28f) * steady;
                if (i < _dip.Length) {
                    // A 30 degree dip takes 0.2 s to arrive.
                    _dipNow[i] = Mathf.MoveTowards(_dipNow[i], _dip[i], dt * 150f);
                    lift += _dipNow[i];
                    // Scrubbing runs on Time.time rather than the antenna clock, so it shakes at
                    // the same fast rate whatever the walking speed.
                    if (Time.time < _scrubUntil[i]) {
                        lift += Mathf.Sin(Time.time * 26f) * 7f;
                        sweep += Mathf.Sin(Time.time * 19f) * 12f;
                    }
                }
                // Built on the rest rotation every frame, so this overwrites whatever rotation the
                // base had.
                antennaBases[i].localRotation = _baseRest[i] * Quaternion.Euler(lift + tap + air, sweep, 0f);

                if (i < antennaElbows.Length) {
                    float flex = (Mathf.PerlinNoise(_antennaClock * 1.7f, phase + 5f) - 0.5f) * 2f * antennaElbowFlex * steady;
                    // While carrying, the elbow blends from its rest pose to the carrying pose at
                    // the eased progress.
                    var bent = carrying > 0f && i < antennaElbowsCarrying.Length
                        ? Quaternion.Slerp(_elbowRest[i], antennaElbowsCarrying[i], carrying)
                        : _elbowRest[i];
                    antennaElbows[i].localRotation = bent * Quaternion.Euler(flex + tap * 0.5f, 0f, 0f);
                }
            }

            Blink(dt);
        }

        void Blink(float dt) {
            // A new blink is scheduled only once the last one has ended.
            if (_blink < 0f && Time.time >= _nextBlink) {
                _blink = 0f;
                _nextBlink = Time.time + Random.Range(blinkEvery.x, blinkEvery.y);
            }
            if (_blink < 0f) return;

            // _blink goes from 0 to 1 over blinkTime. At 0.5 the cosine is 0, held at 0.08 so the
            // eye keeps 8% of its height. Past 1 the eye is back to full height.
            _blink += dt / Mathf.Max(blinkTime, 0.01f);
            // Shut halfway through the blink, open again at its end.
            float s = _blink >= 1f ? 1f : Mathf.Max(0.08f, Mathf.Abs(Mathf.Cos(_blink * Mathf.PI)));
            // Only the height changes, always from the rest scale.
            for (var i = 0; i < eyes.Length; i++)
                eyes[i].localScale = Vector3.Scale(_eyeRest[i], new Vector3(1f, s, 1f));
            if (_blink >= 1f) _blink = -1f;
        }
    }
}
