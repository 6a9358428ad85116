using System;
using System.Collections.Generic;
using UnityEngine;

namespace AntWorld
{
    /// <summary>
    /// The player: an ant. Walks forwards, backwards and sideways, runs, jumps, crouches, and turns to the left
    /// and right with the mouse or a gamepad's stick.
    ///
    /// The rigidbody's physics is not used. The controller reads the surfaces around the ant with rays spread
    /// over a sphere around the middle of its body. It keeps the body at its ride height above the nearest
    /// surface it may stand on, and pushes the body, head and abdomen out of everything else. It leans the body
    /// towards the surfaces it stands on, and onto one it walks straight into. Whether the ant may stand on
    /// something depends on the surface: most things only count as ground if they are roughly level, but
    /// anything marked with Surface.climbable counts whichever way it is pointed. Living things never count as
    /// ground.
    ///
    /// On its own the ant steers along a thin thing it grips, like a cord, and straight up or down a steep
    /// climb. In the air, gravity pulls it down in the world. It keeps off living things, slides along what it
    /// hits and lands on what it may stand on. If it is held in place in the air it jumps itself free.
    ///
    /// Set autoWalk to leave the player out: the ant wanders, jumps and crouches by itself, to watch it move.
    /// </summary>
    [DefaultExecutionOrder(-10)] // place the body before other things read it this frame
    public class AntController : MonoBehaviour
    {
        [Header("Input")]
        public UnityEngine.InputSystem.InputActionReference moveAction;
        [Tooltip("The mouse, or a gamepad's right stick. Only left and right are read here: they turn the ant.")]
        public UnityEngine.InputSystem.InputActionReference lookAction;
        public UnityEngine.InputSystem.InputActionReference sprintAction;
        public UnityEngine.InputSystem.InputActionReference jumpAction;
        public UnityEngine.InputSystem.InputActionReference crouchAction;

        [Tooltip("Off while a menu is open: the ant ignores keys and mouse and comes to a stop.")]
        public bool inputEnabled = true;

        [Header("Speed (units per second)")]
        public float walkSpeed = 3.5f;
        public float runSpeed = 9f;
        [Tooltip("Sideways the ant goes at this share of its speed."), Range(0.1f, 1f)]
        public float sideSpeed = 0.8f;
        [Tooltip("Backwards it goes at this share of its speed."), Range(0.1f, 1f)]
        public float backSpeed = 0.6f;
        public float acceleration = 25f;
        public float deceleration = 40f;

        [Header("Turning by the player")]
        [Tooltip("Degrees the ant turns for each step the mouse reports.")]
        public float mouseTurn = 0.1f;
        [Tooltip("Degrees per second the ant turns with a gamepad's stick pushed all the way.")]
        public float stickTurn = 100f;
        [Tooltip("Seconds until a movement of the mouse has come through almost fully. 0 = at once.")]
        public float turnSmoothing = 0.2f;

        [Header("Turning by itself (degrees)")]
        [Tooltip("The fastest the ant turns itself, to follow a cord or to go straight up a towel, per second.")]
        public float maxTurnRate = 360f;
        public float turnAcceleration = 2500f;
        [Tooltip("How hard the ant steers itself. Turn rate = remaining angle x this.")]
        public float turnSharpness = 6f;
        [Tooltip("The ant starts to slow down when it still has to turn itself more than this.")]
        public float slowDownAngle = 35f;
        [Tooltip("Beyond this angle the ant stops walking until it has turned.")]
        public float pivotAngle = 110f;

        [Header("Jump")]
        [Tooltip("How high a jump lifts the ant, in units.")]
        public float jumpHeight = 1.6f;
        [Tooltip("Pull towards the ground, in units per second squared. Higher makes jumps shorter and snappier.")]
        public float gravity = 28f;
        [Tooltip("Seconds the ant gathers itself before it leaves the ground. Less when it is running.")]
        public float gatherTime = 0.08f;
        [Tooltip("Share of its normal acceleration the ant keeps while in the air (0 = none)."), Range(0f, 1f)]
        public float airControl = 0.2f;
        [Tooltip("A jump asked for this many seconds before landing still happens on landing.")]
        public float jumpBuffer = 0.12f;
        [Tooltip("Jumping off a wall, how much of the push goes upwards instead of straight away from the wall.")]
        public float wallJumpLift = 0.8f;
        [Tooltip("The fastest the ant falls, in units per second. An ant is light: the air holds it back.")]
        public float maxFallSpeed = 30f;

        [Header("Crouch")]
        [Tooltip("Top speed while crouched, in units per second.")]
        public float crouchSpeed = 1.6f;
        [Tooltip("Seconds to get all the way down, or back up.")]
        public float crouchTime = 0.15f;

        [Header("Surfaces")]
        public LayerMask groundMask = ~0;
        [Tooltip("Height of the middle of the body above the surface the ant stands on.")]
        public float rideHeight = 0.5f;
        [Tooltip("How far around itself the ant feels for surfaces, from the middle of its body.")]
        public float senseRange = 1.6f;
        [Tooltip("The steepest smooth surface the ant can stand on, in degrees from level. Things it can grip have no limit."), Range(0f, 89f)]
        public float maxSlope = 50f;
        [Tooltip("The ant lets go when the surface is further than this beyond its feet.")]
        public float gripRange = 0.3f;
        [Tooltip("How quickly the body follows a change of slope.")]
        public float slopeFollowSpeed = 12f;
        [Tooltip("How eagerly the ant turns its body onto a surface it walks straight into (a towel hanging in its way). 0 = it only ever leans by what is nearest.")]
        public float climbEagerness = 2f;
        [Tooltip("How thin a thing the ant grips must be for the ant to follow it like a cord: how much what the ant feels of it is spread across it, as a share of the spread along it. Lower = only really thin things."), Range(0.05f, 0.6f)]
        public float cordThinness = 0.35f;
        [Tooltip("How far in front of the middle of the body the head is. Keeps the head out of walls.")]
        public float noseLength = 0.5f;
        public float noseRadius = 0.4f;
        [Tooltip("How far behind the middle of the body the abdomen is. Keeps it out of walls.")]
        public float tailLength = 0.95f;
        public float tailRadius = 0.42f;

        [Header("Demo")]
        [Tooltip("Ignore the player and let the ant wander, jump and crouch by itself, to watch it move.")]
        public bool autoWalk;
        /// <summary>
        /// Set this to drive the ant from code. It takes priority over autoWalk.
        /// </summary>
        public Func<(Vector2 move, float turn, bool sprint, bool jump, bool crouch)> pilot;

        public enum JumpPhase { Grounded, Gathering, Airborne }

        const int RayCount = 128;
        const float MaxStep = 0.12f;
        const float Skin = 0.02f;
        const float FlightRadius = 0.45f;
        const float CordWidth = 0.36f;
        const float CordReach = 0.6f;
        const float CordLead = 0.25f;
        const float SteepUp = 0.75f;
        const float TurningRate = 10f;
        const float HeldSpeed = 0.25f;
        const float FreesItself = 0.5f;

        // Spaced evenly over the sphere by the golden spiral.
        static readonly Vector3[] Rays = BuildRays(RayCount);
        /// <summary>
        /// Shared by all instances, because only one overlap query is in use at a time. More than
        /// 16 creatures near an end are not seen.
        /// </summary>
        static readonly Collider[] Near = new Collider[16];
        readonly Vector3[] _points = new Vector3[RayCount + 1];
        readonly Vector3[] _normals = new Vector3[RayCount + 1];
        readonly bool[] _footing = new bool[RayCount + 1];
        readonly bool[] _gripped = new bool[RayCount + 1];
        readonly Dictionary<Collider, bool> _grip = new Dictionary<Collider, bool>();
        readonly Dictionary<Collider, bool> _alive = new Dictionary<Collider, bool>();

        int _count;
        float _level;
        Vector3 _centre;
        Vector3 _up = Vector3.up;
        Vector3 _forward = Vector3.forward;
        Vector2 _drive;
        Vector3 _velocity;
        float _turn;
        float _selfTurn;
        float _jumpWantedUntil = -1f;
        Vector2 _lastKeys;
        Vector3 _cord;
        float _ledFor;
        bool _steep;
        Vector2 _line;
        bool _lineKnown;
        bool _jumpHeld;
        float _gatherDuration;

        // How long the ant has been held against something in the air without getting anywhere.
        float _stuckFor;
        // The sum of the directions the things holding the ant in the air push it.
        Vector3 _heldBy;
        // Whether the last failed settle had already moved the body out of something.
        bool _squeezedOut;
        // How long the ant has been walking without making headway.
        float _blockedFor;

        // Until then, just after touching down, the body leans onto what it stands on whichever way that faces.
        float _alignFreelyUntil = -1f;

        public event Action JumpStarted;
        // The speed into the surface at touch-down.
        public event Action<float> Landed;

        // Velocity of the body through the world, recomputed each frame.
        public Vector3 Velocity { get; private set; }

        // How fast the body is turning about its own up, in degrees per second: the player's turn plus the ant's own steering.
        public float YawRate { get; private set; }

        // The player's turn of this frame on its own, in degrees.
        public float Turned { get; private set; }

        // Which way the ant's feet stand: the up of the surface under it, or in the air whatever it is leaning towards.
        public Vector3 Up => _up;
        // The middle of the body, ride height above the feet.
        public Vector3 Centre => _centre;
        public JumpPhase Phase { get; private set; }
        public bool IsAirborne => Phase == JumpPhase.Airborne;
        // How crouched the body is, from 0 standing up to 1 crouched all the way. It eases towards the crouch key,
        // and the ant stands up while in the air.
        public float Crouch { get; private set; }
        // 0..1 while taking off, reaching 1 at the moment of the leap.
        public float GatherProgress { get; private set; }

        // The body's upward speed in the world while in the air; 0 on the ground.
        public float VerticalSpeed => Phase == JumpPhase.Airborne ? _velocity.y : 0f;

        // The take-off speed that lifts the ant to jumpHeight.
        public float JumpSpeed => Mathf.Sqrt(2f * gravity * jumpHeight);

        void OnEnable()
        {
            if (moveAction != null) moveAction.action.Enable();
            if (lookAction != null) lookAction.action.Enable();
            if (sprintAction != null) sprintAction.action.Enable();
            if (jumpAction != null) jumpAction.action.Enable();
            if (crouchAction != null) crouchAction.action.Enable();
            // Takes the transform as the pose without resetting speed.
            Adopt(transform.position, transform.rotation);
        }

        // Put the ant somewhere and stop it.
        public void Teleport(Vector3 position, Quaternion rotation)
        {
            Adopt(position, rotation);
            _drive = Vector2.zero;
            _velocity = Vector3.zero;
            _turn = 0f;
            _selfTurn = 0f;
            _jumpWantedUntil = -1f;
            _stuckFor = 0f;
            _blockedFor = 0f;
            GatherProgress = 0f;
            Crouch = 0f;
            YawRate = 0f;
            Turned = 0f;
            Velocity = Vector3.zero;
            // On the ground if there is something to stand on there.
            Phase = Settle(0f, Vector3.zero, 0f) ? JumpPhase.Grounded : JumpPhase.Airborne;
            Place();
        }

        // While something else moves the body: take up where it is, and report the given velocity and crouch.
        public void Led(Vector3 velocity, float crouch)
        {
            Adopt(transform.position, transform.rotation);
            Velocity = velocity;
            Crouch = Mathf.Clamp01(crouch);
            YawRate = 0f;
            Turned = 0f;
            GatherProgress = 0f;
            Phase = JumpPhase.Grounded;
        }

        // Read where the body is and which way is up from the position of its feet and its rotation.
        void Adopt(Vector3 position, Quaternion rotation)
        {
            _up = rotation * Vector3.up;
            _forward = rotation * Vector3.forward;
            _centre = position + _up * rideHeight;
            _lastKeys = Vector2.zero;
            _ledFor = 0f;
            _steep = false;
            _lineKnown = false;
        }

        // Put the body down with its feet ride height below its middle, facing along its own forwards.
        void Place()
        {
            transform.SetPositionAndRotation(_centre - _up * rideHeight, Quaternion.LookRotation(_forward, _up));
        }

        void Update()
        {
            float dt = Time.deltaTime;
            // A zero dt would divide by zero in the Velocity and mouse rates.
            if (dt <= 0f) { Turned = 0f; return; } // paused: no clock to walk by

            Vector2 keys = ReadInput(dt, out float turn, out bool sprint, out bool pressedJump, out bool crouchHeld);
            if (pressedJump) _jumpWantedUntil = Time.time + jumpBuffer;

            bool inAir = Phase == JumpPhase.Airborne;

            // Crouching is only for walking about: a body in the air stands up.
            Crouch = Mathf.MoveTowards(Crouch, (crouchHeld && !inAir) ? 1f : 0f, dt / Mathf.Max(crouchTime, 0.01f));

            Turned = turn * dt;
            // The player's turn is applied before moving, so the movement uses this frame's
            // heading.
            _forward = Quaternion.AngleAxis(Turned, _up) * _forward;

            Vector3 before = _centre;
            float fell = -1f;

            if (inAir)
                fell = Fly(keys, sprint, dt);
            else
                Walk(keys, Mathf.Abs(turn) > TurningRate, sprint, dt);

            _lastKeys = keys;
            YawRate = turn + _selfTurn;

            Place();
            // Velocity is measured from the real displacement, so it includes pushes and stepping
            // back.
            Velocity = (_centre - before) / dt;

            if (fell >= 0f) Landed?.Invoke(fell);
        }

        // On the ground: steer, speed up or slow down, and move in small steps, settling onto the surface after each.
        // Losing the ground takes the ant into the air.
        void Walk(Vector2 keys, bool turning, bool sprint, float dt)
        {
            Vector2 want = Pace(keys);

            // By itself the ant turns its own body towards a cord or along a climb, unless the player is turning it.
            float wanted = SteerItself(want, keys, turning, dt);
            float aim = Mathf.Clamp(wanted * turnSharpness, -maxTurnRate, maxTurnRate);
            _selfTurn = Mathf.MoveTowards(_selfTurn, aim, turnAcceleration * dt);
            _forward = Quaternion.AngleAxis(_selfTurn * dt, _up) * _forward;

            // The sharper the turn still to be made, the slower the ant goes while it brings itself round; it stops
            // entirely beyond the pivot angle.
            float pace = 1f - Mathf.InverseLerp(slowDownAngle, pivotAngle, Mathf.Abs(wanted));

            float top = sprint ? runSpeed : walkSpeed;
            // Crouching blends the top speed down to crouchSpeed, never raising it.
            if (Crouch > 0f) top = Mathf.Lerp(top, Mathf.Min(top, crouchSpeed), Crouch);
            Vector2 goal = want * (top * pace);
            // Deceleration is used whenever the goal is slower, including when changing direction
            // at the same speed.
            bool speedingUp = goal.sqrMagnitude > _drive.sqrMagnitude;
            _drive = Vector2.MoveTowards(_drive, goal, (speedingUp ? acceleration : deceleration) * dt);

            float speed = _drive.magnitude;
            float distance = speed * dt;
            float share = Mathf.Clamp01(speed / Mathf.Max(walkSpeed, 0.01f));
            // Steps of at most MaxStep, 1 to 8 of them. For example, 9 units per second at 60 fps
            // is 0.15 units, which makes 2 steps. Above 8 steps each one is longer.
            int steps = Mathf.Clamp(Mathf.CeilToInt(distance / MaxStep), 1, 8);
            Vector3 was = _centre;
            for (int i = 0; i < steps; i++)
            {
                Vector3 going = Along(_drive);
                Vector3 stepStart = _centre;
                _centre += going * (dt / steps);
                if (!Settle(dt / steps, speed > 0.001f ? going / speed : Vector3.zero, share))
                {
                    // Pushed out of something and then lost the ground: go back to where this step began.
                    if (_squeezedOut) { _centre = stepStart; break; }
                    // Nothing underfoot any more: walk off into the air.
                    TakeOff(going);
                    return;
                }
            }

            // Getting much less far than the ant meant to walk counts as blocked, which makes it lean more eagerly
            // onto what it is walking into.
            bool stuck = distance > 0.001f && (_centre - was).magnitude < distance * 0.3f;
            _blockedFor = stuck ? Mathf.Min(_blockedFor + dt, 1f) : Mathf.Max(0f, _blockedFor - dt * 3f);

            UpdateJump(dt);
        }

        // The speed the player asks for in the body's own directions: sideways and backwards a share of going on.
        Vector2 Pace(Vector2 keys)
        {
            return new Vector2(keys.x * sideSpeed, keys.y * (keys.y < 0f ? backSpeed : 1f));
        }

        // A speed in the body's own directions as one in the world: forwards along where the body points, sideways
        // across that on the surface it stands on.
        Vector3 Along(Vector2 own)
        {
            return Vector3.Cross(_up, _forward) * own.x + _forward * own.y;
        }

        // How far the body should turn itself, in degrees about its up: towards a cord lying along the way it is going,
        // or along the line it holds on a steep climb. Nothing while it stands still or the player is turning it.
        float SteerItself(Vector2 wanted, Vector2 keys, bool turning, float dt)
        {
            // Which way is uphill along the surface, and whether the surface is steep enough to count as a climb.
            Vector3 along = Vector3.ProjectOnPlane(Vector3.up, _up);
            bool steep = _up.y < SteepUp && along.sqrMagnitude >= 0.05f;
            bool wasSteep = _steep;
            _steep = steep;

            if (wanted.sqrMagnitude < 0.0001f)
            {
                _ledFor = 0f;
                _lineKnown = false;
                return 0f;
            }

            Vector3 goTowards = Along(wanted).normalized;

            // The keys point about where they pointed a frame ago.
            bool sameKeys = _lastKeys != Vector2.zero && Vector2.Angle(_lastKeys, keys) <= 25f;

            // Keep the line held on a climb where it was while the player turns the body.
            if (_lineKnown)
            {
                float turnedBy = Turned * Mathf.Deg2Rad;
                float sin = Mathf.Sin(turnedBy), cos = Mathf.Cos(turnedBy);
                // Rotates the held line by the player's turn, so it stays fixed on the surface
                // while the body turns.
                _line = new Vector2(_line.x * cos + _line.y * sin, _line.y * cos - _line.x * sin);
            }

            // A cord lying roughly along the way the ant is going, pointed the same way.
            Vector3 cord = Vector3.zero;
            Vector3 ahead = Vector3.ProjectOnPlane(_cord, _up);
            // A cord more than 60° out of the surface plane is ignored.
            if (ahead.sqrMagnitude > 0.25f)
            {
                float toward = Vector3.Dot(goTowards, ahead.normalized);
                // Only a cord within 60° of the way the ant is going, either end, is followed.
                if (Mathf.Abs(toward) >= 0.5f)
                    cord = ahead.normalized * Mathf.Sign(toward);
            }

            if (cord != Vector3.zero)
            {
                _ledFor += dt;
                // For the first 0.25 s on a cord the steep-climb state is kept, so briefly
                // touching a cord does not reset the line.
                if (_ledFor > CordLead)
                {
                    _steep = false;
                    _lineKnown = false;
                }
                else _steep = wasSteep;
            }
            else
            {
                if (steep)
                {
                    _ledFor = 0f;

                    // The way up the climb, and the way across it.
                    along.Normalize();
                    Vector3 side = Vector3.Cross(_up, along);
                    Vector2 want = new Vector2(Vector3.Dot(goTowards, side), Vector3.Dot(goTowards, along));

                    // Just come onto the climb with the keys held: go straight up it, or straight down. Otherwise hold
                    // the line the keys set until they change.
                    if (!wasSteep && sameKeys)
                        _line = new Vector2(0f, want.y < -0.3f ? -1f : 1f);
                    else if (!_lineKnown || !sameKeys)
                        _line = want;
                    _lineKnown = true;

                    return Vector3.SignedAngle(goTowards, side * _line.x + along * _line.y, _up);
                }

                _ledFor = 0f;
                _lineKnown = false;
            }

            if (turning || cord == Vector3.zero)
                return 0f;
            return Vector3.SignedAngle(goTowards, cord, _up);
        }

        // Start a jump asked for, gather, and leave the ground once gathered: the speed along the surface is kept, and
        // a push along the ant's own up direction takes it into the air. Off a wall part of the push goes upwards.
        void UpdateJump(float dt)
        {
            if (Phase == JumpPhase.Grounded && Time.time <= _jumpWantedUntil)
            {
                Phase = JumpPhase.Gathering;
                GatherProgress = 0f;
                // Clear the buffer so that one press starts at most one jump.
                _jumpWantedUntil = -1f;
                // A running ant gathers faster. At runSpeed the gather time is 0.4 x gatherTime
                // (0.032 s with the defaults); standing still it is the full 0.08 s. The Max keeps
                // a zero runSpeed from dividing by zero.
                _gatherDuration = gatherTime * Mathf.Lerp(1f, 0.4f, Mathf.Clamp01(_drive.magnitude / Mathf.Max(runSpeed, 0.01f)));
                JumpStarted?.Invoke();
            }

            if (Phase != JumpPhase.Gathering) return;
            // A zero gather time leaps on the same frame.
            GatherProgress = _gatherDuration > 0f ? Mathf.Clamp01(GatherProgress + dt / _gatherDuration) : 1f;
            if (GatherProgress < 1f) return;

            // When _up points down (a ceiling), Max(0, _up.y) is 0, so the lift is the same as on
            // a wall. The sum is normalized, so the take-off speed along it is always JumpSpeed.
            Vector3 away = (_up + Vector3.up * (wallJumpLift * (1f - Mathf.Max(0f, _up.y)))).normalized;
            TakeOff(Along(_drive) + away * JumpSpeed);
        }

        // Go into the air with this velocity.
        void TakeOff(Vector3 velocity)
        {
            Phase = JumpPhase.Airborne;
            GatherProgress = 0f;
            _velocity = velocity;
            _stuckFor = 0f;
            _selfTurn = 0f;
            _ledFor = 0f;
            _steep = false;
            _lineKnown = false;
        }

        // Find the ground under the body and follow it: hold the body at ride height above the nearest surface it may
        // stand on, push it out of everything, and lean it towards what it stands on. Returns false once the ant has
        // nothing within grip and should go airborne.
        bool Settle(float dt, Vector3 going, float pace)
        {
            Sense();
            float reach = rideHeight + gripRange;

            for (int pass = 0; pass < 4; pass++)
            {
                // The nearest surface the ant may stand on. A smooth one only counts from above.
                int nearest = -1;
                float best = float.MaxValue;
                for (int i = 0; i < _count; i++)
                {
                    if (!_footing[i]) continue;
                    Vector3 off = _centre - _points[i];
                    float distanceSq = off.sqrMagnitude;
                    if (distanceSq >= best) continue;
                    // A smooth surface counts only when the middle of the body lies above it
                    // within maxSlope of world up. _level is the cosine of maxSlope, so off.y must
                    // be at least _level x the distance. Gripped surfaces have no such limit.
                    if (!_gripped[i] && off.y < _level * Mathf.Sqrt(distanceSq)) continue;
                    best = distanceSq;
                    nearest = i;
                }

                // Any pass after the first means the body was moved out of something. Walk reads
                // this on failure to decide whether to step back or take off.
                _squeezedOut = pass > 0;
                if (nearest < 0) return false;
                best = Mathf.Sqrt(best);
                // Beyond ride height plus grip range the ant lets go. With the defaults that is
                // 0.5 + 0.3 = 0.8.
                if (best > reach) return false;

                bool moved = false;
                // The body is only pulled in, never pushed out, here. Pushing out is left to
                // PushOut below. The small margin stops the body jittering on float error.
                if (best > rideHeight + 0.0005f)
                {
                    _centre += PullIn(_centre, _points[nearest], _normals[nearest], rideHeight);
                    moved = true;
                }

                // Keep the body off everything, and the head and abdomen off what it may not stand on.
                Vector3 nose = _centre + _forward * noseLength;
                Vector3 tail = _centre - _forward * tailLength;
                for (int i = 0; i < _count; i++)
                {
                    Vector3 push = PushOut(_centre, _points[i], _normals[i], rideHeight);
                    if (!_footing[i])
                    {
                        // The head and abdomen are tested after the body's own push, so the pushes
                        // add up and nothing is pushed twice for the same overlap.
                        push += PushOut(nose + push, _points[i], _normals[i], noseRadius);
                        push += PushOut(tail + push, _points[i], _normals[i], tailRadius);
                    }
                    if (push == Vector3.zero) continue;
                    _centre += push;
                    nose += push;
                    tail += push;
                    moved = true;
                }

                // Up to 4 passes, because a push out of one surface can bring the body into
                // another or out of grip. The loop stops early once nothing moves.
                if (!moved) break;
            }

            // Lean towards the surfaces underfoot, nearer ones more, and onto ones walked straight into the more
            // eagerly the longer the ant has been blocked.
            bool free = Time.time < _alignFreelyUntil;
            float eager = climbEagerness * pace * (1f + 10f * _blockedFor);
            Vector3 target = Vector3.zero;
            for (int i = 0; i < _count; i++)
            {
                if (!_footing[i]) continue;
                // Weight falls from 1 at the middle to 0 at senseRange, then is squared, so near
                // surfaces dominate.
                float weight = 1f - (_points[i] - _centre).magnitude / senseRange;
                if (weight <= 0f) continue;
                // A surface facing opposite to the body's up gets no weight, except during the
                // free window after landing. For example, a dot of -0.35 gives 0 and a dot of 1
                // gives 1.
                float facing = free ? 1f : Mathf.Clamp01((Vector3.Dot(_normals[i], _up) + 0.35f) / 1.35f);
                // Walking straight into a surface (normal against the direction of travel) adds
                // weight. This is scaled by pace and by how long the ant has been blocked, up to
                // 11 times after one second of being blocked.
                float into = Mathf.Max(0f, -Vector3.Dot(_normals[i], going));
                target += _normals[i] * (weight * weight * (facing + eager * into));
            }
            if (target.sqrMagnitude > 1e-8f)
                Lean(target.normalized, slopeFollowSpeed * dt);

            // The cord is found from this frame's rays, after the body has settled.
            FindCord();
            return true;
        }

        // Cast the rays and note, for each surface found, where it is, which way it faces, whether the ant grips it,
        // and whether the ant may stand on it: something it grips, or something roughly level that is not alive.
        // The last ray looks straight down under the body.
        void Sense()
        {
            _count = 0;

            // The least upward a smooth surface may face to be stood on.
            _level = Mathf.Cos(maxSlope * Mathf.Deg2Rad);

            for (int i = 0; i <= RayCount; i++)
            {
                // The extra last ray looks along the body's own down, so the surface under the
                // feet is found even on a wall. The arrays have RayCount + 1 slots for it.
                Vector3 dir = i < RayCount ? Rays[i] : -_up;

                if (!Physics.Raycast(_centre, dir, out RaycastHit hit, senseRange, groundMask, QueryTriggerInteraction.Ignore))
                    continue;

                _points[_count] = hit.point;
                _normals[_count] = hit.normal;
                _gripped[_count] = Grips(hit.collider);
                // Being gripped overrides both the slope limit and the check for living things.
                _footing[_count] = _gripped[_count] || (hit.normal.y >= _level && !Alive(hit.collider));
                _count++;
            }
        }

        bool IsFooting(RaycastHit hit)
        {
            return Grips(hit.collider) || (hit.normal.y >= Mathf.Cos(maxSlope * Mathf.Deg2Rad) && !Alive(hit.collider));
        }

        // Whether a collider belongs to a living thing.
        bool Alive(Collider collider)
        {
            // Results are cached for each collider for the life of the component. A component
            // added or removed later is not seen for a collider that was already checked.
            if (_alive.TryGetValue(collider, out bool alive)) return alive;
            alive = collider.GetComponentInParent<Creature>() != null;
            _alive[collider] = alive;
            return alive;
        }

        // Whether a collider belongs to a surface marked climbable.
        bool Grips(Collider collider)
        {
            if (_grip.TryGetValue(collider, out bool grips)) return grips;
            Surface surface = collider.GetComponentInParent<Surface>();
            grips = surface != null && surface.climbable;
            _grip[collider] = grips;
            return grips;
        }

        // Turn the body's up part of the way towards a target, carrying its forwards round with it.
        void Lean(Vector3 target, float amount)
        {
            // 1 - exp(-amount) makes the lean independent of the frame rate, and it never
            // overshoots the target.
            Vector3 up = Vector3.Slerp(_up, target, 1f - Mathf.Exp(-amount)).normalized;
            // Turn forwards by the same rotation as up, so the heading survives the lean.
            _forward = Quaternion.FromToRotation(_up, up) * _forward;
            _up = up;
            _forward = Vector3.ProjectOnPlane(_forward, _up);
            if (_forward.sqrMagnitude < 1e-8f)
                _forward = Vector3.Cross(_up, Mathf.Abs(_up.y) < 0.9f ? Vector3.up : Vector3.right);
            _forward.Normalize();
        }

        // Find the cord the ant is gripping this frame, if there is one: what it grips near it bunched along a line
        // rather than spread over a sheet, lying across the body's up and passing close enough by the body.
        void FindCord()
        {
            _cord = Vector3.zero;

            // The weighted middle of what the ant grips, nearer points counting more.
            Vector3 middle = Vector3.zero;
            float total = 0f;
            int counted = 0;
            for (int i = 0; i < _count; i++)
            {
                float weight = CordWeight(i);
                if (weight <= 0f) continue;
                middle += _points[i] * weight;
                total += weight;
                counted++;
            }
            // At least 6 gripped points are needed before any spread is trusted.
            if (counted < 6) return;
            middle /= total;

            // How the points spread out about that middle.
            float xx = 0f, xy = 0f, xz = 0f, yy = 0f, yz = 0f, zz = 0f;
            for (int i = 0; i < _count; i++)
            {
                float weight = CordWeight(i);
                if (weight <= 0f) continue;
                Vector3 p = _points[i] - middle;
                xx += weight * p.x * p.x; xy += weight * p.x * p.y; xz += weight * p.x * p.z;
                                           yy += weight * p.y * p.y; yz += weight * p.y * p.z; zz += weight * p.z * p.z;
            }

            Vector3 along = WidestSpread(xx, xy, xz, yy, yz, zz, out float lengthway);

            // Take the spread along the widest direction away: what is left is how wide the thing is across.
            xx -= lengthway * along.x * along.x; xy -= lengthway * along.x * along.y; xz -= lengthway * along.x * along.z;
                                                  yy -= lengthway * along.y * along.y; yz -= lengthway * along.y * along.z;
                                                                                       zz -= lengthway * along.z * along.z;

            WidestSpread(xx, xy, xz, yy, yz, zz, out float acrossways);

            // The points must be thin across compared with their length (cordThinness) and narrow
            // in absolute terms. total scales the width limit because the spread sums are weighted
            // and not divided by total.
            if (acrossways > lengthway * cordThinness || acrossways > total * CordWidth * CordWidth) return;

            // A cord running mostly along the body's up is not one the ant can turn towards.
            along = Vector3.ProjectOnPlane(along, _up);
            // A cord tilted within 60° of the body's up leaves less than 0.5 length in the plane
            // of the surface, and is ignored.
            if (along.sqrMagnitude <= 0.25f) return;
            along.Normalize();

            // Too far off to one side of the body to be followed.
            if (Mathf.Abs(Vector3.Dot(middle - _centre, Vector3.Cross(_up, along))) > CordReach) return;

            _cord = along;
        }

        // How much a point counts towards a cord: only what the ant grips, nearer points far more.
        float CordWeight(int i)
        {
            if (!_gripped[i]) return 0f;
            float weight = 1f - (_points[i] - _centre).magnitude / senseRange;
            return weight > 0f ? weight * weight : 0f;
        }

        // The direction of widest spread of a symmetric spread matrix, found by repeated multiplication, and how
        // wide the spread is along it.
        static Vector3 WidestSpread(float xx, float xy, float xz, float yy, float yz, float zz, out float spread)
        {
            // The start direction is not along any axis, so the repeated multiplication does not
            // begin orthogonal to a spread that lies on an axis.
            Vector3 dir = new Vector3(1f, 0.7f, 0.4f);
            for (int iter = 0; iter < 16; iter++)
            {
                dir = new Vector3(xx * dir.x + xy * dir.y + xz * dir.z,
                                  xy * dir.x + yy * dir.y + yz * dir.z,
                                  xz * dir.x + yz * dir.y + zz * dir.z);
                float len = dir.magnitude;
                // No spread at all. The spread is reported as 0 and the direction returned is
                // arbitrary.
                if (len < 1e-12f) { spread = 0f; return Vector3.up; }
                dir /= len;
            }
            spread = dir.x * (xx * dir.x + xy * dir.y + xz * dir.z)
                   + dir.y * (xy * dir.x + yy * dir.y + yz * dir.z)
                   + dir.z * (xz * dir.x + yz * dir.y + zz * dir.z);
            return dir;
        }

        // How far to move a sphere along a surface's facing so it no longer reaches into the surface at a point.
        static Vector3 PushOut(Vector3 centre, Vector3 point, Vector3 facing, float radius)
        {
            Vector3 off = centre - point;
            float distanceSq = off.sqrMagnitude;
            float inner = radius - 0.0005f;
            if (distanceSq >= inner * inner) return Vector3.zero;
            float height = Vector3.Dot(off, facing);
            // Moves along the facing until the sphere's surface passes through the point. The
            // square root solves |off + t*facing| = radius for t.
            return facing * (-height + Mathf.Sqrt(Mathf.Max(0f, height * height - distanceSq + radius * radius)));
        }

        // How far to move a sphere so it just touches a surface at a point: along the surface's facing where that
        // works, else straight towards the point.
        static Vector3 PullIn(Vector3 centre, Vector3 point, Vector3 facing, float radius)
        {
            Vector3 off = centre - point;
            float distanceSq = off.sqrMagnitude;
            float height = Vector3.Dot(off, facing);
            float room = height * height - distanceSq + radius * radius;
            // When the point is behind the sphere's facing, or the line never meets the point,
            // fall back to moving straight towards the point.
            if (height > 0f && room >= 0f)
                return -facing * (height - Mathf.Sqrt(room));
            float distance = Mathf.Sqrt(distanceSq);
            // Never reached with distance 0 from Settle, because the nearest point is further than
            // rideHeight there.
            return -off * ((distance - radius) / distance);
        }

        // In the air: steer a little, fall under gravity, slide along what is hit and land on what may be stood on.
        // Returns the speed into the surface on landing, or -1 while still in the air.
        float Fly(Vector2 keys, bool sprint, float dt)
        {
            _selfTurn = 0f;
            Vector2 want = Pace(keys);
            Vector3 facing = Quaternion.FromToRotation(_up, Vector3.up) * _forward;
            Vector3 steer = Vector3.Cross(Vector3.up, facing) * want.x + facing * want.y;
            Vector3 flat = new Vector3(_velocity.x, 0f, _velocity.z);
            if (steer.sqrMagnitude > 0.0001f)
            {
                float top = sprint ? runSpeed : walkSpeed;
                flat = Vector3.MoveTowards(flat, steer * top, acceleration * airControl * dt);
            }

            float rise = _velocity.y;
            float nextRise = Mathf.Max(rise - gravity * dt, -maxFallSpeed);
            _velocity = new Vector3(flat.x, nextRise, flat.z);
            // The fall uses the average of the old and new vertical speeds, which is exact for
            // constant gravity within a frame.
            Vector3 step = new Vector3(flat.x * dt, (rise + nextRise) * 0.5f * dt, flat.z * dt);

            // Held in place for a while: jump free when asked, or by itself after a little longer.
            if (_stuckFor > 0.25f && (Time.time <= _jumpWantedUntil || _stuckFor > FreesItself))
            {
                Vector3 away = new Vector3(_heldBy.x, 0f, _heldBy.z);
                Vector3 push = steer.sqrMagnitude > 0.0001f ? steer : away.sqrMagnitude > 0.01f ? away.normalized : Vector3.zero;
                _jumpWantedUntil = -1f;
                _stuckFor = 0f;
                _velocity = Vector3.up * JumpSpeed + push * walkSpeed;
                JumpStarted?.Invoke();
                return -1f;
            }

            Vector3 start = _centre;
            _heldBy = Vector3.zero;
            bool held = false;
            for (int pass = 0; pass < 3 && step.sqrMagnitude > 1e-10f; pass++)
            {
                float length = step.magnitude;
                Vector3 dir = step / length;
                // The Skin margin keeps the sphere just short of the surface, so the next cast
                // does not start inside it.
                if (!Physics.SphereCast(_centre, FlightRadius, dir, out RaycastHit hit, length + Skin, groundMask, QueryTriggerInteraction.Ignore))
                {
                    _centre += step;
                    break;
                }

                float travel = Mathf.Max(0f, hit.distance - Skin);
                _centre += dir * travel;
                float impact = -Vector3.Dot(_velocity, hit.normal);
                // Land only when moving into a surface the ant may stand on and settling there
                // works. Otherwise it slides.
                if (impact > 0f && IsFooting(hit) && TouchDown(hit.normal, dt))
                    return impact;

                held = true;
                _heldBy += hit.normal;
                // The velocity and the rest of the step are slid along the surface. There are at
                // most 3 passes for corners.
                _velocity = Vector3.ProjectOnPlane(_velocity, hit.normal);
                step = Vector3.ProjectOnPlane(dir * (length - travel), hit.normal);
            }

            if (KeepOffCreatures()) held = true;

            // Held means it touched something and covered less than 0.25 units per second.
            _stuckFor = held && (_centre - start).magnitude < HeldSpeed * dt ? _stuckFor + dt : 0f;

            // Lean back upright, or quicker towards something ahead to land on.
            Vector3 target = Vector3.up;
            float rate = 5f;
            float speed = _velocity.magnitude;
            // Looks ahead about a quarter of a second of travel, plus ride height, for a place to
            // land, and leans towards it faster.
            if (speed > 1f
                && Physics.SphereCast(_centre, FlightRadius, _velocity / speed, out RaycastHit ahead, speed * 0.25f + rideHeight, groundMask, QueryTriggerInteraction.Ignore)
                && IsFooting(ahead))
            {
                target = ahead.normal;
                rate = 14f;
            }
            Lean(target, rate * dt);
            return -1f;
        }

        // Push the head and abdomen out of living things, without pushing the body into anything else. Returns
        // whether anything was pushed.
        bool KeepOffCreatures()
        {
            bool pushed = false;
            for (int end = 0; end < 2; end++)
            {
                float radius = end == 0 ? noseRadius : tailRadius;
                Vector3 offset = _forward * (end == 0 ? noseLength : -tailLength);
                int found = Physics.OverlapSphereNonAlloc(_centre + offset, radius, Near, groundMask, QueryTriggerInteraction.Ignore);
                for (int i = 0; i < found; i++)
                {
                    if (!Alive(Near[i])) continue;

                    Vector3 part = _centre + offset;
                    Vector3 away = part - Near[i].ClosestPoint(part);
                    float gap = away.magnitude;
                    if (gap >= radius) continue;

                    if (gap > 0.001f)
                        away /= gap;
                    else
                    {
                        // The part's centre is inside the creature, so it moves away from the
                        // creature's middle on the level, or backwards if it is right on that
                        // middle.
                        away = Vector3.ProjectOnPlane(part - Near[i].bounds.center, Vector3.up);
                        away = away.sqrMagnitude > 0.0001f ? away.normalized : -_forward;
                    }

                    float depth = radius - gap;
                    // The push is shortened so the body does not go into other geometry.
                    if (Physics.SphereCast(_centre, FlightRadius, away, out RaycastHit hit, depth + Skin, groundMask, QueryTriggerInteraction.Ignore))
                        depth = Mathf.Min(depth, Mathf.Max(0f, hit.distance - Skin));

                    _centre += away * depth;
                    float into = -Vector3.Dot(_velocity, away);
                    // Only the speed into the creature is removed.
                    if (into > 0f) _velocity += away * into;
                    _heldBy += away;
                    pushed = true;
                }
            }
            return pushed;
        }

        // Land on a surface: keep the speed along it as walking speed and settle onto it. Returns false if there is
        // nothing to stand on after all.
        bool TouchDown(Vector3 normal, float dt)
        {
            Vector3 slide = Vector3.ProjectOnPlane(_velocity, normal);
            // Speed along the landing surface becomes drive in the body's own axes, capped at
            // runSpeed.
            Vector2 keep = Vector2.ClampMagnitude(
                new Vector2(Vector3.Dot(slide, Vector3.Cross(_up, _forward)), Vector3.Dot(slide, _forward)), runSpeed);
            // For 0.3 s the lean accepts any facing, so a landing on a wall or ceiling can take.
            _alignFreelyUntil = Time.time + 0.3f;

            float speed = _velocity.magnitude;
            Vector3 going = speed > 0.001f ? _velocity / speed : Vector3.zero;
            if (!Settle(dt, going, Mathf.Clamp01(speed / Mathf.Max(walkSpeed, 0.01f))))
                return false;

            Phase = JumpPhase.Grounded;
            _drive = keep;
            _velocity = Vector3.zero;
            _stuckFor = 0f;
            return true;
        }

        // The movement keys, with the turn in degrees per second, sprint, a jump press and crouch, from the player,
        // the pilot or the demo walk.
        Vector2 ReadInput(float dt, out float turn, out bool sprint, out bool jump, out bool crouch)
        {
            turn = 0f;
            sprint = false;
            jump = false;
            crouch = false;

            bool jumpDown = jumpAction != null && jumpAction.action.IsPressed();
            // Jump input is read and _jumpHeld updated even while input is off. Otherwise a key
            // held since a menu closed would count as a fresh press. Going from up to down also
            // counts as a press, in case the action reports the press late.
            bool jumpPressed = jumpAction != null && (jumpAction.action.WasPressedThisFrame() || (jumpDown && !_jumpHeld));
            _jumpHeld = jumpDown;

            if (!inputEnabled)
            {
                // Drop any eased turn, so the turn does not carry on once input comes back.
                _turn = 0f;
                return Vector2.zero;
            }

            if (pilot != null)
            {
                var (move, pilotTurn, pilotSprint, pilotJump, pilotCrouch) = pilot();
                turn = pilotTurn;
                sprint = pilotSprint;
                jump = pilotJump;
                crouch = pilotCrouch;
                // A pilot replaces both the player and the demo walk. Its move is clamped to
                // length 1, like the keys.
                return Vector2.ClampMagnitude(move, 1f);
            }

            if (autoWalk)
                return AutoWalk(out turn, out sprint, out jump, out crouch);

            jump = jumpPressed;
            crouch = crouchAction != null && crouchAction.action.IsPressed();
            sprint = sprintAction != null && sprintAction.action.IsPressed();

            // Ease the turn in: the average of the smoothed turn over this frame.
            float raw = ReadTurn(dt);
            if (turnSmoothing > 0.001f)
            {
                float rate = 4.6f / turnSmoothing;
                float decay = Mathf.Exp(-rate * dt);
                // This is the average over the frame of an exponential ease from _turn towards
                // raw, so the turn rate comes out the same whatever the frame rate. A rate of 4.6
                // per smoothing time means the ease is about 99% done (e^-4.6 ≈ 0.01) after
                // turnSmoothing seconds.
                turn = raw + (_turn - raw) * (1f - decay) / (rate * dt);
                // Where the ease has reached at the end of this frame. The next frame carries on
                // from here.
                _turn = raw + (_turn - raw) * decay;
            }
            else
            {
                turn = _turn = raw;
            }

            Vector2 keys = moveAction != null ? moveAction.action.ReadValue<Vector2>() : Vector2.zero;
            // Tiny stick drift reads as no keys at all. This keeps the steering in SteerItself
            // from waking up.
            return keys.sqrMagnitude < 0.0001f ? Vector2.zero : Vector2.ClampMagnitude(keys, 1f);
        }

        // The player's turn in degrees per second: from the mouse by how far it moved this frame, from a stick by how
        // far it is pushed.
        float ReadTurn(float dt)
        {
            if (lookAction == null) return 0f;
            UnityEngine.InputSystem.InputAction action = lookAction.action;
            float x = action.ReadValue<Vector2>().x;
            if (x == 0f) return 0f;
            var control = action.activeControl;
            bool stick = control != null && !(control.device is UnityEngine.InputSystem.Pointer);
            // Mouse input is movement per frame, so dividing by dt gives degrees per second. A
            // stick is already a rate. A look action with no active control is taken to be a
            // stick.
            return stick ? x * stickTurn : x * mouseTurn / dt;
        }

        // The demo: wander in a slowly bending circle on a 16 second cycle, running, turning back, crouching and
        // pausing in turn, with a jump every 3.7 seconds.
        Vector2 AutoWalk(out float turn, out bool sprint, out bool jump, out bool crouch)
        {
            float time = Time.time;
            float cycle = Mathf.Repeat(time, 16f);
            sprint = cycle > 6f && cycle < 10f;
            crouch = cycle > 12f && cycle < 14f;
            // A jump fires on the one frame where time crosses a multiple of 3.7 s, but not while
            // crouched.
            jump = !crouch && Mathf.Floor(time / 3.7f) != Mathf.Floor((time - Time.deltaTime) / 3.7f);
            turn = 0f;
            if (cycle > 14f) return Vector2.zero;

            float heading = time * 28f + Mathf.Sin(time * 0.9f) * 50f;
            if (cycle > 10f && cycle < 12f) heading += 180f;
            Vector3 towards = Quaternion.Euler(0f, heading, 0f) * Vector3.forward;
            float off = Vector3.SignedAngle(Vector3.ProjectOnPlane(_forward, Vector3.up), towards, Vector3.up);
            // The demo turns itself with the same sharpness and limit as self-steering. It stops
            // walking beyond pivotAngle until it has turned round.
            turn = Mathf.Clamp(off * turnSharpness, -maxTurnRate, maxTurnRate);
            return Mathf.Abs(off) < pivotAngle ? Vector2.up : Vector2.zero;
        }

        static Vector3[] BuildRays(int count)
        {
            Vector3[] rays = new Vector3[count];
            float goldenAngle = Mathf.PI * (3f - Mathf.Sqrt(5f));
            for (int i = 0; i < count; i++)
            {
                // Heights are evenly spaced from near +1 to near -1, with the golden angle round
                // the ring, which gives a roughly even cover of the sphere.
                float y = 1f - 2f * (i + 0.5f) / count;
                float ring = Mathf.Sqrt(1f - y * y);
                rays[i] = new Vector3(Mathf.Cos(goldenAngle * i) * ring, y, Mathf.Sin(goldenAngle * i) * ring);
            }
            return rays;
        }
    }
}
