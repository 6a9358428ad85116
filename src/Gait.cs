using UnityEngine;

namespace AntWorld
{
    /// <summary>
    /// The walk of a creature that stands on something and moves over it: one foot after another,
    /// each taking its turn to lift, reach on and set down.
    ///
    /// A leg has an upper part and a lower part, and the lower part does not hang from the upper
    /// one: both are set to the foot every frame, with the rule of Creature.Reach.
    ///
    /// A foot stays where it is in the world while it stands. When its turn comes it lifts and
    /// travels to a mark half a stride ahead of its resting place, rising over the middle of the
    /// way. A standing foot also steps out of turn when it has fallen too far behind (unless a
    /// neighbour on the same side is in the air) or when the leg cannot reach it any more.
    /// </summary>
    [System.Serializable]
    public class Gait
    {
        [Tooltip("The upper and the lower part of each leg, in pairs from the front: left, right, left, right. A lower part does not hang from its upper part: both are put in place every frame.")]
        public Transform[] uppers = new Transform[0];
        public Transform[] lowers = new Transform[0];
        public float upperLength = .42f;
        public float lowerLength = .5f;
        [Tooltip("Where each foot stands when the creature stands at ease, measured from the creature's own place.")]
        public Vector3[] feet = new Vector3[0];
        [Tooltip("When in a step each leg takes its turn to lift, 0 to 1: the leg with the higher number lifts sooner.")]
        public float[] turns = new float[0];
        [Tooltip("How far the creature travels over a foot that stands, in world units.")]
        public float stride = .8f;
        [Tooltip("The share of a step that a foot spends in the air.")]
        [Range(.1f, .6f)] public float inAir = .4f;
        [Tooltip("How high a foot lifts.")]
        public float lift = .13f;
        [Tooltip("A foot that cannot go by the walk comes down within this many seconds: one that is in the air when the creature stops, and one that was left behind and steps out of turn to catch up.")]
        public float comesDown = .1f;
        [Tooltip("Which way the knees point, in the creature's own directions: x away from its middle line (turned round for the legs of its left side), y up, z ahead.")]
        public Vector3 knees = new Vector3(.35f, 1f, 0f);

        /// <summary>Where in its walk the creature is: how far along the current step, 0 to 1.</summary>
        public float Step { get; private set; }
        /// <summary>1 while it is moving on, down to 0 while it stands still.</summary>
        public float Going { get; private set; }

        Vector3[] _foot;
        Vector3[] _from;
        Vector3[] _rest;
        Vector3[] _way;
        float[] _swing;
        bool[] _hurried;
        int[] _beat;
        float _steps;
        bool _known;

        /// <summary>
        /// Only as many legs as every array covers are walked, so arrays of unequal length cut the
        /// count to the shortest.
        /// </summary>
        int Count => Mathf.Min(Mathf.Min(uppers.Length, lowers.Length), Mathf.Min(feet.Length, turns.Length));

        /// <summary>The legs together for a standing creature: every foot on its mark, nothing walking.</summary>
        public void Stand(Transform creature)
        {
            int count = Count;
            // The buffers are remade only when the leg count changes; otherwise they are reused
            // and reset.
            if (_foot == null || _foot.Length != count)
            {
                _foot = new Vector3[count];
                _from = new Vector3[count];
                _rest = new Vector3[count];
                _way = new Vector3[count];
                _swing = new float[count];
                _hurried = new bool[count];
                _beat = new int[count];
            }
            for (int leg = 0; leg < count; leg++)
            {
                _rest[leg] = _foot[leg] = _from[leg] = creature.TransformPoint(feet[leg]);
                _way[leg] = Vector3.zero;
                _swing[leg] = 1f;
                _hurried[leg] = false;
                // Records the current slot so a leg does not count as fresh on the first Walk
                // after standing.
                _beat[leg] = Mathf.FloorToInt(_steps + turns[leg]);
                Bend(creature, leg);
            }
            Going = 0f;
            _known = true;
        }

        /// <summary>One frame along: the feet that stand stay where they are, and when the time comes a foot steps on to the new mark and the leg is bent to meet it.</summary>
        public void Walk(Transform creature, float dt)
        {
            int count = Count;
            if (count == 0) return;
            // Runs Stand first when the legs were never set or the leg count has changed since.
            if (!_known || _foot.Length != count) { Stand(creature); return; }

            Vector3 up = creature.up;

            // How far each resting place has moved since last frame. A jump of more than a stride
            // is not walked: the legs are put back at their places instead.
            float pace = 0f;
            for (int leg = 0; leg < count; leg++)
            {
                Vector3 rest = creature.TransformPoint(feet[leg]);
                // Movement is kept flat to the creature's own plane, so going up or down does not
                // count as walking.
                _way[leg] = Vector3.ProjectOnPlane(rest - _rest[leg], up);
                _rest[leg] = rest;
                pace = Mathf.Max(pace, _way[leg].magnitude);
            }
            // A teleport or large jump puts every foot back on its resting place instead of
            // dragging it.
            if (pace > stride)
            {
                Stand(creature);
                return;
            }

            // Below this tiny movement the creature counts as standing, and feet in the air come
            // down by time.
            bool moving = pace > .0004f;
            Going = Mathf.MoveTowards(Going, moving ? 1f : 0f, dt * 6f);

            // How far along a step the counting gets.
            float share = pace * (1f - inAir) / Mathf.Max(stride, .01f);
            _steps += share;
            Step = _steps - Mathf.Floor(_steps);

            for (int leg = 0; leg < count; leg++)
            {
                float beat = _steps + turns[leg];
                int slot = Mathf.FloorToInt(beat);
                // A leg gets a fresh turn each time its own count passes a whole number; higher
                // turns values pass it sooner.
                bool fresh = slot != _beat[leg];
                _beat[leg] = slot;

                if (_swing[leg] >= 1f)
                {
                    bool rush = false;
                    if (!fresh)
                    {
                        // How far this foot has fallen behind the creature, and whether a
                        // neighbour on the same side is in the air (if one is, this one waits).
                        Vector3 stray = Vector3.ProjectOnPlane(_foot[leg] - _rest[leg], up);
                        // Lag is measured only along the direction of travel; a foot off to the
                        // side counts only through the overall distance below.
                        float lag = _way[leg].sqrMagnitude > 1e-10f ? -Vector3.Dot(stray, _way[leg].normalized) : 0f;
                        float ahead = 1f - (beat - slot);
                        // The allowed lag shrinks from .75 to .35 of a stride as the foot's next
                        // turn draws near; any foot further than .8 of a stride away also counts.
                        bool behind = lag > stride * (.75f - .4f * ahead) || stray.sqrMagnitude > stride * stride * .64f;
                        // Legs come in left-right pairs, so index ± 2 is the neighbour on the same
                        // side.
                        bool held = (leg >= 2 && _swing[leg - 2] < 1f) || (leg + 2 < count && _swing[leg + 2] < 1f);
                        // A foot cannot stand further away than the leg can stretch.
                        float stretch = uppers[leg].parent != null ? uppers[leg].parent.lossyScale.x : 1f;
                        // Leg reach is scaled by the parent's x scale and allowed to 97 percent,
                        // so the leg steps before it is fully straight.
                        bool stuck = (_foot[leg] - uppers[leg].position).magnitude > (upperLength + lowerLength) * stretch * .97f;
                        rush = (behind && !held) || stuck;
                    }
                    if (fresh || rush)
                    {
                        _swing[leg] = 0f;
                        _from[leg] = _foot[leg];
                        _hurried[leg] = rush;
                    }
                }

                if (_swing[leg] < 1f)
                {
                    Vector3 mark = _rest[leg] + (moving && _way[leg].sqrMagnitude > 1e-10f ? _way[leg].normalized * (stride * .5f) : Vector3.zero);
                    float byTime = dt / Mathf.Max(comesDown, .01f);
                    // A hurried foot goes at least as fast as comesDown allows; a still creature
                    // brings every foot down by time alone.
                    _swing[leg] += moving ? (_hurried[leg] ? Mathf.Max(share / inAir, byTime) : share / inAir) : byTime;
                    // Smoothstep eases the foot in and out while the sine raises it to lift at
                    // mid-step and back to the ground at the end.
                    float t = Mathf.Clamp01(_swing[leg]), ease = t * t * (3f - 2f * t);
                    _foot[leg] = Vector3.Lerp(_from[leg], mark, ease) + up * (Mathf.Sin(t * Mathf.PI) * lift);
                }
                Bend(creature, leg);
            }
        }

        /// <summary>The whole of one leg, from its own place: its upper part and its lower part, set so that the lower part ends at the foot - a lower part does not hang from its upper part.</summary>
        void Bend(Transform creature, int leg)
        {
            // Legs with a negative x rest on the left, so their knee x is turned round.
            float side = feet[leg].x < 0 ? -1f : 1f;
            Vector3 knee = creature.TransformDirection(new Vector3(knees.x * side, knees.y, knees.z));
            Creature.Reach(uppers[leg], lowers[leg], upperLength, lowerLength, _foot[leg], knee);
        }
    }
}
