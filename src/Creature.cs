using System;
using System.Collections;
using UnityEngine;

namespace AntWorld
{
    /// <summary>
    /// The rest of the inhabitants: something the ant can stop and talk to, that
    /// has things to do while it is not being talked to, and that a map shows.
    /// </summary>
    public abstract class Creature : Interactable
    {
        [Header("Who it is")]
        [Tooltip("The name of its mark in the story, and of everything saved about it.")]
        public string id;
        [Tooltip("Its face, for the map.")]
        public Sprite portrait;

        [Tooltip("Where its bubbles hang: its head.")]
        public Transform head;
        [Tooltip("What it can say. Which bubble is which is written in the creature's own script.")]
        public Bubble[] bubbles = new Bubble[0];
        public float bubbleLift = 0.8f;

        [Header("The game")]
        public Story story;
        public BubbleScreen screen;
        public AntController ant;

        /// <summary>The ant has met it once it has been this near, in world units. From then on it is on the map.</summary>
        [Tooltip("The ant has met it once it has been this near, in world units. From then on it is on the map.")]
        public float meetAt = 8f;

        Coroutine _act;

        // What it is made of, so its steps can be kept out of the ant.
        Collider[] _solid;
        Vector3 _stoodAt;
        Quaternion _faced;

        /// <summary>Whether it has something to do right now.</summary>
        public abstract bool Content { get; }

        /// <summary>Makes it match the state it was left in, before it does anything.</summary>
        protected abstract void Settle();
        public abstract void Pose();

        /// <summary>It is spoken to, with what the player offers it.</summary>
        protected abstract void Meet(Interactor player, string offered);

        public bool Met => story != null && story[id + ".met"] != 0;

        /// <summary>The bubble it last said, whatever it is saying now.</summary>
        public Bubble LastBubble
        {
            get
            {
                // "says" stores the bubble index plus one, so zero, and so an unset value, means
                // nothing said yet and gives null.
                int n = story != null ? story[id + ".says"] - 1 : -1;
                return n >= 0 && n < bubbles.Length ? bubbles[n] : null;
            }
        }

        public override Vector3 Point => head != null ? head.position : transform.position;

        /// <summary>It can be spoken to while it is not in the middle of a scene.</summary>
        public override bool Open => !Acting;

        protected int Stage
        {
            get => story != null ? story[id] : 0;
            set { if (story != null) story[id] = value; }
        }

        protected bool Acting => _act != null;

        /// <summary>Seconds it has been running, for what repeats, such as blinking.</summary>
        protected float Clock { get; private set; }

        protected virtual void Start()
        {
            if (story != null) story.Restored += OnRestored;
            Settle();
        }

        protected virtual void OnDestroy()
        {
            if (story != null) story.Restored -= OnRestored;
        }

        void OnRestored()
        {
            // A restore can land partway through a scene. The scene is stopped before Settle so it
            // cannot carry on from a state that no longer exists.
            if (_act != null) StopCoroutine(_act);
            _act = null;
            Settle();
        }

        void LateUpdate()
        {
            // Scaled time, so blinking and anything else on Clock stops while the game is paused.
            Clock += Time.deltaTime;

            // The ant comes near, and it is not as an interaction to bring up. It is
            // how the world knows who is out there: the map shows what has been met.
            if (!Met && ant != null && story != null
                && (ant.Centre - Point).sqrMagnitude < meetAt * meetAt)
            {
                story[id + ".met"] = 1;
            }

            Idle();
            Pose();

            // What the pose moved is what the ant stands on, and it comes to rest
            // between frames; the walk and the turn decide where to stop by it.
            if (transform.position != _stoodAt || transform.rotation != _faced)
            {
                _stoodAt = transform.position;
                _faced = transform.rotation;
                // Colliders only take a transform move at the next physics step. Syncing here lets
                // the ant's move and turn that frame hit the creature where it now stands, and it
                // only runs when something actually moved.
                Physics.SyncTransforms();
            }
        }

        public override void Use(Interactor player)
        {
            // Speaking to it during a scene is ignored. Being spoken to marks it met even when the
            // ant never came within meetAt.
            if (Acting || story == null) return;
            story[id + ".met"] = 1;
            Meet(player, player.Offered);
        }

        protected virtual void Idle() { }

        protected void Say(int number, int stress = -1)
        {
            if (number < 0 || number >= bubbles.Length) return;
            // Written before the screen check, so the story keeps the line even when no bubble can
            // be shown.
            if (story != null) story[id + ".says"] = number + 1;
            if (screen == null) return;
            var b = bubbles[number];
            screen.Say(head != null ? head : transform, stress < 0 ? b : b.Stressing(stress), bubbleLift);
        }

        protected void Hush()
        {
            // Only hides the bubble when it hangs from this creature's anchor, so it never
            // silences someone else.
            if (screen != null && screen.Showing != null && screen.Speaker == (head != null ? head : transform))
                screen.Hide();
        }

        /// <summary>
        /// Runs a scene on its own, so what the creature is doing and what the world
        /// says about it can go on without waiting for it.
        /// </summary>
        protected void Act(IEnumerator scene)
        {
            if (_act != null) StopCoroutine(_act);
            // Starting a scene drops the one running, and _act clears only when a scene ends on
            // its own.
            _act = StartCoroutine(Run(scene));
        }

        IEnumerator Run(IEnumerator scene)
        {
            yield return scene;
            _act = null;
        }

        // --- Small things scenes are made of -------------------------------

        protected static IEnumerator Over(float seconds, Action<float> set)
        {
            float t = 0f;
            while (t < 1f)
            {
                set(t);
                yield return null;
                // The first frame always shows 0 and the last always exactly 1, however large the
                // final time step. seconds is floored at 0.01.
                t += Time.deltaTime / Mathf.Max(seconds, 0.01f);
            }
            set(1f);
        }

        protected static IEnumerator Wait(float seconds)
        {
            for (float t = 0f; t < seconds; t += Time.deltaTime) yield return null;
        }

        /// <summary>
        /// Whether the ant is touching it, or close enough that moving closer would
        /// tuck them inside it.
        ///
        /// The movement is cut back where it meets this one rather than pushed apart
        /// afterwards: pushed, the creature ends up on the ant, and what it does is
        /// done to a model the creature is already in.
        /// </summary>
        protected bool AntInTheWay(Vector3 step)
        {
            if (ant == null || step.sqrMagnitude < 1e-10f) return false;
            if (_solid == null) _solid = GetComponentsInChildren<Collider>();

            Vector3 at = ant.Centre;
            Vector3 from = at - step;
            // The test radius is the ant's ride height less twice the step, but at least 0.1 less.
            // A longer step stops the creature farther out, so it cannot end up inside the ant.
            float wide = ant.rideHeight - Mathf.Max(0.1f, 2f * step.magnitude);

            foreach (var c in _solid)
            {
                if ((c.ClosestPoint(from) - from).sqrMagnitude >= wide * wide) continue;
                // A collider blocks only when the step heads toward the ant's side of that
                // collider; stepping away is always allowed.
                if (Vector3.Dot(step, at - c.ClosestPoint(at)) > 0f) return true;
            }
            return false;
        }

        protected IEnumerator WalkTo(Vector3 to, float speed, Action<float> stepped = null, bool backwards = false)
        {
            while (true)
            {
                Vector3 toGo = to - transform.position;
                float left = toGo.magnitude;
                float stride = speed * Time.deltaTime;

                Vector3 heading = Vector3.ProjectOnPlane(backwards ? -toGo : toGo, Vector3.up);
                // Below 0.02 units of flat distance the heading is left alone, since LookRotation
                // on a near-zero vector would spin it.
                if (heading.sqrMagnitude > 0.0004f)
                    transform.rotation = Quaternion.RotateTowards(transform.rotation,
                        Quaternion.LookRotation(heading.normalized, Vector3.up), 420f * Time.deltaTime);

                bool arriving = left <= stride;
                Vector3 step = arriving ? toGo : toGo / left * stride;

                // While the ant is in the way the walk waits where it is, with no timeout, until
                // the ant moves.
                if (AntInTheWay(step)) { yield return null; continue; }

                if (arriving) { transform.position = to; stepped?.Invoke(left); yield break; }
                transform.position += step;
                stepped?.Invoke(stride);
                yield return null;
            }
        }

        protected IEnumerator TurnTo(Quaternion facing, float degreesPerSecond = 300f)
        {
            while (Quaternion.Angle(transform.rotation, facing) > 0.5f)
            {
                transform.rotation = Quaternion.RotateTowards(transform.rotation, facing, degreesPerSecond * Time.deltaTime);
                yield return null;
            }
            transform.rotation = facing;
        }

        protected IEnumerator TurnTo(Vector3 point, float degreesPerSecond = 300f)
        {
            Vector3 toward = Vector3.ProjectOnPlane(point - transform.position, Vector3.up);
            // The point is directly above or below, with nothing to face, so the turn is skipped.
            if (toward.sqrMagnitude < 1e-4f) yield break;
            yield return TurnTo(Quaternion.LookRotation(toward.normalized, Vector3.up), degreesPerSecond);
        }

        protected static Quaternion[] RestOf(Transform[] parts)
        {
            var rest = new Quaternion[parts.Length];
            for (int i = 0; i < parts.Length; i++) rest[i] = parts[i].localRotation;
            return rest;
        }

        protected float Blink()
        {
            // One blink every 4.3 s, lasting 0.14 s; the lid dips to cos(PI/2) = 0 midway and is
            // floored at 0.08.
            float t = Clock % 4.3f;
            if (t >= 0.14f) return 1f;
            return Mathf.Max(0.08f, Mathf.Abs(Mathf.Cos(t / 0.14f * Mathf.PI)));
        }

        /// <summary>
        /// Two parts meeting at a foot, whatever the reach.
        ///
        /// What has to meet the floor is the foot: when it is out of reach the parts
        /// either side of the joint are stretched instead, both of them by the same
        /// amount.
        ///
        /// <paramref name="bend"/> is what the joint's line is pulled towards; the
        /// chain is drawn in the plane that holds it, standing in for the twist.
        /// </summary>
        public static void Reach(Transform upper, Transform lower, float upperLength, float lowerLength,
            Vector3 foot, Vector3 bend)
        {
            Vector3 shoulder = upper.position;
            Vector3 reach = foot - shoulder;
            float far = Mathf.Max(reach.magnitude, 1e-4f);

            // The amount a part is stretched is lossy, so the reach is nudged just
            // short of where it would run out.
            float scale = upper.parent != null ? upper.parent.lossyScale.x : 1f;
            // Stretching only starts at 99.5% of full reach. For example, lengths 1 + 1 at scale 1
            // with the foot 2.2 away give a stretch of 2.2 / 1.99, about 1.106.
            float stretch = Mathf.Max(1f, far / ((upperLength + lowerLength) * scale * 0.995f));
            float upLength = upperLength * scale * stretch;
            float loLength = lowerLength * scale * stretch;

            // This is the law of cosines for the angle at the shoulder, clamped so rounding cannot
            // make it leave the range Acos allows.
            float along = Mathf.Clamp((upLength * upLength + far * far - loLength * loLength) / (2f * upLength * far), -1f, 1f);
            Vector3 outwards = reach / far;
            Vector3 sideways = bend - outwards * Vector3.Dot(bend, outwards);
            // When bend lies along the reach there is no plane to bend in, so world up is used.
            sideways = sideways.sqrMagnitude > 1e-4f ? sideways.normalized : Vector3.up;

            Vector3 elbow = shoulder + (outwards * along + sideways * Mathf.Sqrt(1f - along * along)) * upLength;

            upper.rotation = Quaternion.LookRotation(elbow - shoulder, sideways);
            upper.localScale = new Vector3(1f, 1f, stretch);

            lower.position = elbow;
            lower.rotation = Quaternion.LookRotation(foot - elbow, sideways);
            lower.localScale = new Vector3(1f, 1f, stretch);
        }

        protected static float Smooth(float t)
        {
            t = Mathf.Clamp01(t);
            return t * t * (3f - 2f * t);
        }

        protected static float Arc(float t) => Mathf.Sin(Mathf.Clamp01(t) * Mathf.PI);
    }
}
