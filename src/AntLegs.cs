using System;
using UnityEngine;

namespace AntWorld
{
    /// <summary>
    /// One leg: a femur → tibia → tarsus chain, where it rests, which step group it belongs to,
    /// and the state the gait keeps for it while running.
    /// </summary>
    [Serializable]
    public class AntLeg
    {
        public string name;

        [Header("Bones")]
        [Tooltip("Upper bone. Its pivot is the hip joint.")]
        public Transform femur;

        [Tooltip("Lower bone, child of the femur. Its pivot is the knee.")]
        public Transform tibia;

        [Tooltip("Foot, child of the tibia. Its pivot is the ankle.")]
        public Transform tarsus;

        [Header("Stance")]
        [Tooltip("Where the ankle rests when the ant stands still, in the ant's local space (y = 0 is the ground).")]
        public Vector3 restPosition;

        [Header("Gait")]
        [Tooltip("Which of the two groups of three legs this leg belongs to (0 or 1). The groups step in turn.")]
        [Range(0, 1)]
        public int tripod;

        [Tooltip("How much later than its group this leg lifts, as a fraction of one step cycle.")]
        [Range(0f, 0.2f)]
        public float phaseOffset;

        // Runtime state.
        [NonSerialized] public float cycle;
        [NonSerialized] public bool swinging;
        [NonSerialized] public float swingProgress;
        [NonSerialized] public float swingDuration;
        [NonSerialized] public Vector3 swingFrom;
        [NonSerialized] public Vector3 foot;
        [NonSerialized] public Vector3 footNormal;
        [NonSerialized] public Vector3 lastRest;
        [NonSerialized] public bool restKnown;

        /// <summary>How fast the ground passes beneath the rest position as the body moves.</summary>
        [NonSerialized] public Vector3 groundVelocity;

        [NonSerialized] public bool airborne;
        [NonSerialized] public float airBlend;
        [NonSerialized] public Vector3 airFrom;

        public float femurLength = 0.5f;
        public float tibiaLength = 0.6f;
        public float tarsusLength = 0.24f;

        [Tooltip("The side the knee bends towards, in the body's local space. Mostly up.")]
        public Vector3 kneeDirection = Vector3.up;

        public float Reach => femurLength + tibiaLength;
    }

    /// <summary>
    /// An ant's six legs, placed by a tripod gait and solved with IK.
    ///
    /// Each leg is a femur → tibia → tarsus chain. The hip stays where the body carries it; the
    /// foot decides the hip and knee directions, and the knee bends towards the leg's knee direction.
    ///
    /// Two groups of three legs take turns: while one group is swinging through the air the other
    /// is planted. Steps are taken where rays from the hip say the ground is, and each foot learns
    /// which way the ground faces so the tarsus can be laid along it.
    /// </summary>
    [DefaultExecutionOrder(10)]
    public class AntLegs : MonoBehaviour
    {
        public AntController controller;
        public AntLeg[] legs = new AntLeg[0];

        [Tooltip("The part that carries the hips. It bobs and sways with the steps.")]
        public Transform body;

        [Header("Steps")]
        [Tooltip("Seconds a foot spends in the air. Insects keep this nearly constant and shorten the time on the ground to go faster.")]
        public float swingTime = 0.09f;

        [Tooltip("How far the body travels over a planted foot at a slow walk, in units.")]
        public float stepLengthSlow = 0.30f;

        [Tooltip("The same at full run.")]
        public float stepLengthFast = 0.66f;

        [Tooltip("How high a foot lifts at full run.")]
        public float stepHeight = 0.14f;

        [Tooltip("Standing still, a foot further than this from its rest place steps back to it.")]
        public float settleDistance = 0.12f;

        [Tooltip("Step cycles per second while the ant shuffles its feet back into place.")]
        public float settleRate = 3.5f;

        [Header("Body")]
        [Tooltip("Height of the body pivot above the ground.")]
        public float bodyHeight = 0.52f;
        public float bobHeight = 0.012f;
        public float rollAngle = 2f;
        public float yawAngle = 2.5f;

        [Tooltip("Degrees the body tips back per unit/s2 of forward acceleration.")]
        public float leanPerAcceleration = 0.12f;

        [Header("Crouch")]
        [Tooltip("How far the body is lowered when the ant is fully crouched.")]
        public float crouchDepth = 0.18f;

        [Header("Jump")]
        [Tooltip("How far the body sinks while the ant gathers itself before a jump.")]
        public float gatherDepth = 0.16f;

        [Tooltip("Seconds the legs take to fold up after they leave the ground.")]
        public float foldTime = 0.12f;

        [Tooltip("Folded legs: how much closer to the body's centre line the feet are held (0 = not at all).")]
        [Range(0f, 0.6f)]
        public float foldIn = 0.28f;

        [Tooltip("Folded legs: how far the feet are pulled up from where they stand.")]
        public float foldUp = 0.20f;

        [Tooltip("Falling, the legs stretch this far below their standing length to meet the ground.")]
        public float reachDown = 0.20f;

        [Tooltip("Degrees the body tips per unit/s of vertical speed in the air: nose up while rising, down while falling.")]
        public float airPitch = 1f;
        public float maxAirPitch = 12f;

        [Tooltip("Share of the landing speed the body keeps for a moment, before the legs catch it.")]
        [Range(0f, 1f)]
        public float landingGive = 0.6f;

        [Tooltip("The furthest the body may sink, with crouch, wind-up and landing added together.")]
        public float maxDip = 0.21f;

        [Tooltip("How springy the legs are after a landing, in bounces per second.")]
        public float landingBounce = 3f;

        [Tooltip("How quickly the bouncing dies out. 1 = settles without bouncing.")]
        [Range(0.1f, 1f)]
        public float landingDamping = 0.5f;

        [Header("Ground")]
        public LayerMask groundMask = -1;

        [Tooltip("Height of the ankle above the ground while the foot is planted.")]
        public float ankleHeight = 0.06f;

        [Tooltip("A foot steps onto things up to this high. Anything higher in its way is a wall it braces against.")]
        public float stepOver = 0.30f;

        [Tooltip("How far below the body's own ground level a foot still finds something to stand on.")]
        public float stepDown = 0.7f;

        Vector3 _lastVelocity;
        Vector3 _smoothedAcceleration;
        float _gather;
        float _landing;
        float _landingSpeed;
        float _airPitch;
        float _reach;
        float _impact = -1f;

        /// <summary>0 at the start of a step cycle, approaching 1 as it ends.</summary>
        public float Cycle => legs.Length > 0 ? legs[0].cycle : 0f;

        /// <summary>How fast the body is moving over the ground, 0 (still) to 1 (full sprint).</summary>
        public float Speed01 { get; private set; }

        /// <summary>How alive the body is right now: it blends into the step bob while walking and fades out as the ant comes to a stop.</summary>
        public float BodyMotion { get; private set; }

        /// <summary>
        /// How far the body has sunk for the jump: the wind-up plus whatever the landing added.
        /// </summary>
        public float Squash => _gather + _landing;

        public event Action<AntLeg> FootPlanted;

        void OnEnable()
        {
            if (controller != null) controller.Landed += OnLanded;
            PoseAtRest();
        }

        void OnDisable()
        {
            if (controller != null) controller.Landed -= OnLanded;
        }

        void OnLanded(float impact) => _impact = impact;

        /// <summary>
        /// Stands the ant at rest: body level at its stance height, every foot under its rest
        /// position on the ground, legs already solved.
        /// </summary>
        [ContextMenu("Pose At Rest")]
        public void PoseAtRest()
        {
            if (body == null) return;

            _gather = _landing = _landingSpeed = _airPitch = _reach = 0f;
            _impact = -1f;

            body.localPosition = new Vector3(0f, bodyHeight, 0f);
            body.localRotation = Quaternion.identity;
            // Pushes the new body pose into the physics scene so the raycasts below start from the
            // moved hips.
            Physics.SyncTransforms();

            foreach (AntLeg leg in legs)
            {
                // Starts each leg just before its cycle wraps, one group half a cycle behind the
                // other and each leg a little later by its offset. For tripod 1 with offset 0.05
                // that is 0.999 - 0.5 - 0.05 = 0.449.
                leg.cycle = Mathf.Repeat(0.999f - leg.tripod * 0.5f - leg.phaseOffset, 1f);
                leg.swinging = false;
                leg.airborne = false;
                leg.restKnown = false;
                leg.foot = FootPlace(leg, transform.TransformPoint(leg.restPosition), out leg.footNormal);
            }
            // Solved only after every foot is placed, in a loop of its own.
            foreach (AntLeg leg in legs) Solve(leg);
        }

        void LateUpdate()
        {
            float dt = Time.deltaTime;
            if (dt <= 0f || body == null || legs.Length == 0) return;

            Vector3 up = transform.up;
            bool flying = controller != null && controller.Phase == AntController.JumpPhase.Airborne;
            bool gathering = controller != null && controller.Phase == AntController.JumpPhase.Gathering;

            // Work out how fast the ground is passing beneath the body.
            Vector3 velocity = controller != null
                ? Vector3.ProjectOnPlane(controller.Velocity, up) : Vector3.zero;
            // With no controller, 9 units/s stands in as full speed for Speed01.
            float topRunSpeed = controller != null ? controller.runSpeed : 9f;

            float fastest = 0f;
            foreach (AntLeg leg in legs)
            {
                Vector3 rest = transform.TransformPoint(leg.restPosition);
                // The first frame after a reset has no previous rest point, so it reports zero
                // rather than a jump from a stale position.
                leg.groundVelocity = leg.restKnown
                    ? Vector3.ProjectOnPlane((rest - leg.lastRest) / dt, up)
                    : Vector3.zero;
                leg.lastRest = rest;
                leg.restKnown = true;

                // Takes the fastest leg rather than an average, so turning on the spot, where
                // outer legs sweep further, still counts as moving.
                fastest = Mathf.Max(fastest, leg.groundVelocity.magnitude);
            }
            Speed01 = Mathf.Clamp01(fastest / topRunSpeed);

            bool moving = fastest > 0.05f;

            float step = Mathf.Lerp(stepLengthSlow, stepLengthFast, Speed01);
            // The body covers one step while a foot is planted, so planted time is step length
            // over speed. At 3 units/s with a 0.45 step that is 0.15 s.
            float stanceTime = moving ? step / fastest : 0f;
            // The swing is never longer than the stance, so at high speed both shrink together
            // instead of a foot still being in the air when its turn to carry comes.
            float currentSwing = moving ? Mathf.Min(swingTime, stanceTime) : swingTime * 1.4f;

            // One step cycle is a stance plus a swing; the two groups are half a cycle apart.
            float currentRate = moving ? 1f / (stanceTime + currentSwing) : 0f;
            // Standing still, the gait only keeps ticking while some planted foot is off its rest
            // place, so a settled ant stops stepping.
            if (!moving && AnyFootOutOfPlace()) currentRate = settleRate;
            if (flying || gathering) currentRate = 0f;

            if (_impact >= 0f)
            {
                // The share of the cycle taken by the swing puts the groups at the point where one
                // has just landed. Standing still it falls back to half.
                Land(_impact, moving ? currentSwing / (stanceTime + currentSwing) : 0.5f, stanceTime);
                _impact = -1f;
            }

            foreach (AntLeg leg in legs)
            {
                leg.cycle += currentRate * dt;
                if (leg.cycle < 1f) continue;
                // Keeps only the fraction, so a long frame that crosses several cycles still
                // starts at most one step.
                leg.cycle -= Mathf.Floor(leg.cycle);

                // A foot already swinging is not restarted. Standing still, only a foot that is
                // out of place steps.
                if (!leg.swinging && (moving || OutOfPlace(leg)))
                {
                    leg.swinging = true;
                    leg.swingProgress = 0f;
                    leg.swingDuration = currentSwing;
                    leg.swingFrom = leg.foot;
                }
            }

            // Move the body: where it is, hopping up and down over the feet, leaning and yawing.
            MoveBody(velocity, dt, flying, gathering);

            foreach (AntLeg leg in legs)
            {
                // The foot aims at the ground under the place it rests, carried along by the
                // body so it does not drag, and stepping half a stride ahead of it.
                Vector3 rest = transform.TransformPoint(leg.restPosition)
                             + leg.groundVelocity * (stanceTime * 0.5f);

                // Swinging feet fold up at takeoff. Planted feet stay put until they fall out of
                // reach below.
                if (flying && leg.swinging) Release(leg);

                if (leg.airborne)
                {
                    // Tucked up and out of the way, then reaching for the ground as the ant falls.
                    leg.airBlend = Mathf.MoveTowards(leg.airBlend, 1f, dt / Mathf.Max(foldTime, 0.01f));

                    Vector3 folded = new Vector3(
                        leg.restPosition.x * (1f - foldIn),
                        ankleHeight + foldUp,
                        leg.restPosition.z * (1f - foldIn * 0.5f));

                    Vector3 reaching = transform.InverseTransformPoint(rest)
                                     + Vector3.up * (ankleHeight - reachDown);

                    // Blends from where the foot was at release towards the tuck, and from the
                    // tuck towards the reach as the fall speeds up.
                    Vector3 foot = Vector3.Lerp(leg.airFrom, Vector3.Lerp(folded, reaching, _reach), Smooth(leg.airBlend));
                    leg.foot = KeepClear(leg, transform.TransformPoint(foot));
                }
                else if (leg.swinging)
                {
                    Vector3 target = FootPlace(leg, rest, out Vector3 normal);
                    // Steps three times as fast during the wind-up, so feet get planted before
                    // takeoff.
                    leg.swingProgress += dt * (gathering ? 3f : 1f) / Mathf.Max(leg.swingDuration, 0.01f);

                    if (leg.swingProgress >= 1f)
                    {
                        leg.swinging = false;
                        leg.foot = target;
                        leg.footNormal = normal;
                        FootPlanted?.Invoke(leg);
                    }
                    else
                    {
                        float t = leg.swingProgress;
                        // A smoothstep curve, so the foot eases out and in along the ground.
                        float along = t * t * (3f - 2f * t);
                        // Lift peaks at mid-swing. A slow walk raises the foot to 60% of the full
                        // height.
                        float lift = Mathf.Sin(t * Mathf.PI) * stepHeight * Mathf.Lerp(0.6f, 1f, Speed01);
                        leg.foot = Vector3.Lerp(leg.swingFrom, target, along) + up * lift;
                    }
                }
                else if (Vector3.Distance(leg.femur.position, leg.foot) > leg.Reach)
                {
                    // The foot is out of the leg's reach.
                    if (flying || gathering) Release(leg);
                    else leg.foot = FootPlace(leg, rest, out leg.footNormal);
                }

                Solve(leg);
            }
        }

        void MoveBody(Vector3 velocity, float dt, bool flying, bool gathering)
        {
            // Walking moves the body up and down twice a cycle, rocks it side to side and yaws it.
            // None of it is applied while the ant is in the air, and it fades out as the steps slow down.
            float target = Speed01 > 0.02f && !flying ? Mathf.Lerp(0.5f, 1f, Speed01) : 0f;
            BodyMotion = Mathf.MoveTowards(BodyMotion, target, dt * 4f);

            float phase = Cycle * Mathf.PI * 2f;
            float bob = Mathf.Sin(phase * 2f) * bobHeight * BodyMotion;
            float roll = Mathf.Sin(phase) * rollAngle * BodyMotion;
            float yaw = Mathf.Cos(phase) * yawAngle * BodyMotion;
            float breathing = Mathf.Sin(Time.time * 1.7f) * 0.004f;

            // Taken over the ground velocity only, so vertical motion adds no lean.
            Vector3 acceleration = (velocity - _lastVelocity) / dt;
            _lastVelocity = velocity;
            // A frame-rate independent blend. Its time constant is about 0.1 s.
            _smoothedAcceleration = Vector3.Lerp(_smoothedAcceleration, acceleration,
                1f - Mathf.Exp(-10f * dt));

            float lean = Mathf.Clamp(
                -Vector3.Dot(_smoothedAcceleration, transform.forward) * leanPerAcceleration,
                -5f, 5f);

            // Gather: the body sinks as the wind-up builds, and springs back up afterwards.
            if (gathering)
                _gather = gatherDepth * Smooth(controller.GatherProgress) * Mathf.Lerp(1f, 0.6f, Speed01);
            else
                _gather = Mathf.MoveTowards(_gather, 0f, dt * gatherDepth / 0.06f);

            // In the air the body tips with the flight: nose up while rising, nose down while falling,
            // and the legs reach further down as it falls.
            float vertical = flying ? controller.VerticalSpeed : 0f;
            float pitch = Mathf.Clamp(-vertical * airPitch, -maxAirPitch, maxAirPitch);
            _airPitch = Mathf.Lerp(_airPitch, pitch, 1f - Mathf.Exp(-12f * dt));
            // Reaches full stretch once the fall is 60% of the jump takeoff speed.
            _reach = flying ? Smooth(Mathf.Clamp01(-vertical / (0.6f * controller.JumpSpeed))) : 0f;

            // Landing: the legs absorb the touchdown through a second-order spring, so the body
            // gives, rebounds a little, and settles.
            //
            // The spring is stepped in 10 ms pieces so a long frame does not make it unstable.
            float omega = landingBounce * 2f * Mathf.PI;
            // A 35 ms frame is taken in 4 steps of 8.75 ms.
            int substeps = Mathf.Max(1, Mathf.CeilToInt(dt / 0.01f));
            float h = dt / substeps;
            for (int i = 0; i < substeps; i++)
            {
                // A damped spring: omega sets the bounce rate, and a landingDamping of 1 is
                // critical damping.
                _landingSpeed += (-omega * omega * _landing - 2f * landingDamping * omega * _landingSpeed) * h;
                _landing += _landingSpeed * h;

                // At the floor the body stops sinking but may still rebound.
                if (_landing > maxDip)
                {
                    _landing = maxDip;
                    _landingSpeed = Mathf.Min(_landingSpeed, 0f);
                }
            }

            // Crouch, wind-up and landing are added, then capped, so together they never sink the
            // body past maxDip.
            float dip = Mathf.Min(
                (controller != null ? crouchDepth * Smooth(controller.Crouch) : 0f) + _gather + _landing,
                maxDip);

            body.localPosition = new Vector3(0f, bodyHeight + bob + breathing - dip, 0f);
            body.localRotation = Quaternion.Euler(lean + _airPitch, yaw, roll);
        }

        void Land(float impact, float swingShare, float stanceTime)
        {
            foreach (AntLeg leg in legs)
            {
                leg.airborne = false;
                leg.swinging = false;
                // Puts each leg just before the point where the group's swing ends, so after
                // landing the gait carries on as if both groups had just been planted.
                leg.cycle = Mathf.Repeat(swingShare + leg.tripod * 0.5f - leg.phaseOffset - 0.001f, 1f);
                leg.foot = FootPlace(leg, transform.TransformPoint(leg.restPosition)
                                        + leg.groundVelocity * (stanceTime * 0.5f), out leg.footNormal);
            }

            // The impact is taken to be downward positive. A positive speed makes _landing grow,
            // which means the body sinks.
            _landingSpeed = impact * landingGive;
        }

        void Release(AntLeg leg)
        {
            leg.airborne = true;
            leg.swinging = false;
            leg.airBlend = 0f;

            Vector3 hip = leg.femur.position;
            // Pulls the foot just inside reach, so the air blend starts from a pose the solver can
            // meet.
            leg.foot = hip + Vector3.ClampMagnitude(leg.foot - hip, leg.Reach * 0.999f);
            leg.airFrom = transform.InverseTransformPoint(leg.foot);
        }

        void Solve(AntLeg leg)
        {
            Vector3 hip = leg.femur.position;
            Vector3 toFoot = leg.foot - hip;

            float a = leg.femurLength;
            float b = leg.tibiaLength;
            // Keeps the distance strictly inside what the two bones can span, so the law of
            // cosines below stays within -1 to 1. The tarsus is not counted.
            float reach = Mathf.Clamp(toFoot.magnitude,
                Mathf.Abs(a - b) + 0.001f, (a + b) * 0.999f);

            // With the foot at the hip there is no direction, so the leg points straight down.
            Vector3 direction = toFoot.sqrMagnitude > 1e-8f ? toFoot.normalized : -transform.up;

            // Keep the bend of the knee in the plane of the leg and in the direction asked for.
            Vector3 bendSide = Vector3.ProjectOnPlane(body.TransformDirection(leg.kneeDirection), direction);
            // A knee direction parallel to the leg gives no bend plane, so the ant's up is used
            // instead.
            bendSide = bendSide.sqrMagnitude > 1e-8f ? bendSide.normalized : transform.up;

            // The law of cosines gives the hip angle of a triangle with the femur, the tibia and
            // the hip-to-ankle distance.
            float cosHip = (a * a + reach * reach - b * b) / (2f * a * reach);
            float sinHip = Mathf.Sqrt(Mathf.Max(0f, 1f - cosHip * cosHip));

            Vector3 knee = hip + direction * (a * cosHip) + bendSide * (a * sinHip);
            // The ankle is placed on the clamped reach, so it may fall short of the foot target.
            Vector3 ankle = hip + direction * reach;

            leg.femur.rotation = Quaternion.LookRotation(knee - hip, bendSide);
            leg.tibia.rotation = Quaternion.LookRotation(ankle - knee, bendSide);

            if (leg.tarsus == null) return;

            // On the ground the tarsus lies along the surface; while stepping or in the air it is
            // lifted towards the line of the tibia, most of all mid-step.

            Vector3 surface = !leg.swinging && !leg.airborne && leg.footNormal != Vector3.zero
                ? leg.footNormal : transform.up;

            Vector3 ahead = Vector3.ProjectOnPlane(ankle - hip, surface);
            ahead = ahead.sqrMagnitude > 1e-8f ? ahead.normalized : transform.forward;

            // The ankle stands above the ground, so the resting tarsus leans down towards it.
            float lean = Mathf.Asin(Mathf.Clamp01(ankleHeight / Mathf.Max(leg.tarsusLength, 0.01f)));
            Vector3 grounded = ahead * Mathf.Cos(lean) - surface * Mathf.Sin(lean);
            // Sits 60% of the way from lying flat towards the line of the tibia.
            Vector3 lifted = Vector3.Slerp(grounded, (ankle - knee).normalized, 0.6f);

            float lift = 0f;
            // Folded legs lift the foot, but it lays flat again as the legs reach down for the
            // ground.
            if (leg.airborne) lift = Smooth(leg.airBlend) * (1f - _reach);
            else if (leg.swinging) lift = Mathf.Sin(leg.swingProgress * Mathf.PI);

            leg.tarsus.rotation = Quaternion.LookRotation(
                Vector3.Slerp(grounded, lifted, lift), surface);
        }

        /// <summary>True when a planted foot is off its rest place by more than a little.</summary>
        bool OutOfPlace(AntLeg leg)
        {
            if (leg.swinging || leg.airborne) return false;

            // Measured against the ground under the rest place itself, without the stride lead, so
            // a still ant settles onto exact rest places.
            return Vector3.Distance(leg.foot, FootPlace(leg, transform.TransformPoint(leg.restPosition),
                out _)) > settleDistance;
        }

        bool AnyFootOutOfPlace()
        {
            foreach (AntLeg leg in legs) if (OutOfPlace(leg)) return true;
            return false;
        }

        /// <summary>
        /// Where a foot may be planted: the first thing hit on the way from the hip to a point a
        /// step above the given place, then down through it, then back in under the body.
        /// Nothing hit leaves the foot on the body's own ground level.
        /// </summary>
        Vector3 FootPlace(AntLeg leg, Vector3 point, out Vector3 normal)
        {
            Vector3 up = transform.up;

            Vector3 level = transform.InverseTransformPoint(point);
            // Drops the point to the body's own ground plane, so the casts start from the same
            // place whatever height was passed in.
            point = transform.TransformPoint(new Vector3(level.x, 0f, level.z));

            Vector3 from = point + up * stepOver;
            Vector3 to = point - up * stepDown;

            float drop = stepDown * 0.2f;
            // The last cast runs from deep below back in towards the body's centre line, to catch
            // ledge edges the downward ray missed.
            Vector3 brace = transform.TransformPoint(new Vector3(0f, -drop, level.z));

            RaycastHit hit;
            // Order matters. A wall between the hip and the step point is found first, so the foot
            // braces on it rather than stepping through it.
            if (Physics.Linecast(leg.femur.position, from, out hit, groundMask, QueryTriggerInteraction.Ignore)
                || Physics.Linecast(from, to, out hit, groundMask, QueryTriggerInteraction.Ignore)
                || Physics.Linecast(to, brace, out hit, groundMask, QueryTriggerInteraction.Ignore))
            {
                normal = hit.normal;
                // The ankle is lifted off the surface along its normal, so on a wall it stands out
                // from the wall.
                return hit.point + hit.normal * ankleHeight;
            }

            normal = up;
            return point + up * ankleHeight;
        }

        /// <summary>
        /// Anything between the hip and the foot pushes the foot out onto its near side.
        /// </summary>
        Vector3 KeepClear(AntLeg leg, Vector3 foot)
        {
            RaycastHit hit;
            // Also catches ground that has risen into the tucked foot's path.
            if (Physics.Linecast(leg.femur.position, foot, out hit, groundMask, QueryTriggerInteraction.Ignore))
                return hit.point + hit.normal * ankleHeight;
            return foot;
        }

        static float Smooth(float t)
        {
            t = Mathf.Clamp01(t);
            return t * t * (3f - 2f * t);
        }

        void OnDrawGizmosSelected()
        {
            foreach (AntLeg leg in legs)
            {
                Gizmos.color = leg.tripod == 0 ? new Color(0.2f, 0.7f, 1f) : new Color(1f, 0.6f, 0.1f);
                Gizmos.DrawWireSphere(transform.TransformPoint(leg.restPosition), 0.05f);

                if (Application.isPlaying)
                {
                    Gizmos.color = leg.airborne ? Color.cyan : leg.swinging ? Color.yellow : Color.green;
                    Gizmos.DrawSphere(leg.foot, 0.04f);
                }
            }
        }
    }
}
