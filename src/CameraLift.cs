using UnityEngine;
using Unity.Cinemachine;

namespace AntWorld
{
    /// <summary>
    /// Lifts the camera out of the way. Lying right against the ground, it has the floor across
    /// the ant's jaws, and with something standing between the camera and the ant, the ant can't
    /// be seen. Then it rises just enough over the ant, tilting the view with it, and comes down
    /// again afterwards.
    ///
    /// Cords and hairs it leaves out.
    /// </summary>
    [AddComponentMenu("AntWorld/Camera Lift")]
    public class CameraLift : CinemachineExtension
    {
        [Tooltip("What can block the view. Thin things like cords are left out.")]
        public LayerMask obstacles = ~0;

        [Tooltip("How much room the camera wants around its line of sight, in units.")]
        public float room = 0.28f;

        [Tooltip("This close to the ant nothing counts as in the way, and the camera never comes closer, in units.")]
        public float nearest = 0.75f;

        [Tooltip("The highest the camera rises over the ant's back, in degrees from level with it. 90 = straight above its back.")]
        [Range(30f, 90f)]
        public float highest = 90f;

        [Tooltip("Degrees per second the camera rises when its view is blocked.")]
        public float riseSpeed = 600f;

        [Tooltip("How quickly the camera comes back down, and back out after it had to move in (higher = quicker).")]
        public float easeBack = 4f;

        const float Step = 6f;

        float _rise;
        float _share = 1f;
        bool _tight;

        protected override void PostPipelineStageCallback(
            CinemachineVirtualCameraBase vcam,
            CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
        {
            if (stage != CinemachineCore.Stage.Body || vcam.Follow == null) return;

            var from = vcam.Follow.position;
            var line = state.RawPosition - from;
            float distance = line.magnitude;
            if (distance < 0.01f) return;

            var direction = line / distance;
            var up = state.ReferenceUp;
            var flat = Vector3.ProjectOnPlane(direction, up);

            if (flat.sqrMagnitude < 1e-6f) return; // straight up or straight down
            flat.Normalize();

            // Elevation of the current line of sight above the plane normal to ReferenceUp, in
            // degrees: -90 below, 0 level, 90 straight above.
            float tilt = Mathf.Asin(Mathf.Clamp(Vector3.Dot(direction, up), -1f, 1f)) * Mathf.Rad2Deg;

            // Unity passes a negative deltaTime on a camera cut, so there is no previous frame to
            // ease from.
            if (deltaTime < 0f) _tight = false; // a cut — don't carry one attempt into the next

            // Once the camera is lifted by more than a degree it asks for half as much room again,
            // so it does not drop and rise again as soon as the view is just barely clear.
            float margin = _rise > 1f ? 1.5f : 1f;
            bool found;
            float wanted = Rise(from, flat, up, tilt, distance, margin, _tight, out found);

            // it's pressed close to the ground, flat against the wall — then it comes in a little,
            // and keeps like that while it has to, and goes back out to place as soon as it may
            if (!_tight && !found)
            {
                // Only when the normal wide test finds no clear angle is the finer, tight test
                // tried.
                bool atTight;
                float again = Rise(from, flat, up, tilt, distance, margin, true, out atTight);
                if (atTight) { _tight = true; wanted = again; found = true; }
            }
            else if (_tight)
            {
                // While tight, each frame checks whether the current lifted angle is clear again
                // under the wide test; as soon as it is, tight mode ends.
                var back = Tipped(flat, up, Mathf.Min(tilt + _rise, highest));
                if (Reach(from, back, distance, margin, false) >= distance)
                {
                    _tight = false;
                    wanted = Rise(from, flat, up, tilt, distance, margin, false, out found);
                }
            }

            if (deltaTime < 0f)
            {
                // After a cut the lift jumps straight to its target instead of easing.
                _rise = wanted;
            }
            else
            {
                // up at once when it has to, but lets itself down gently — and hands any of the
                // move-in back the same way, without giving the new view away before it can be had,
                // and without waiting for the old one to be done with first
                var fast = Mathf.MoveTowards(_rise, wanted, riseSpeed * deltaTime);
                // Frame-rate independent exponential ease: with easeBack 4 at 60 fps each frame
                // covers about 6.4% of the remaining gap.
                var eased = Mathf.Lerp(_rise, wanted, 1f - Mathf.Exp(-easeBack * deltaTime));

                // Lowering happens at the fast rise speed only when the eased angle would still be
                // blocked, so the camera never eases down into a blocked view.
                bool handing = wanted < _rise && found && Reach(from, Tipped(flat, up,
                    Mathf.Min(tilt + eased, highest)), distance, 1f, _tight) < distance;

                _rise = (wanted > _rise || handing) ? fast : eased;
            }

            // While the lift is still moving towards a clear angle, the distance is not pulled in;
            // the camera only moves in once the angle has settled.
            bool needRoom = found && Mathf.Abs(wanted - _rise) > 0.01f;

            tilt = Mathf.Min(tilt + _rise, highest);
            var raised = Tipped(flat, up, tilt);

            // Fraction of the full distance that is reachable along the raised line, between
            // nearest/distance and 1.
            float wantedShare = needRoom ? 1f : Reach(from, raised, distance, 1f, _tight) / distance;

            // Moving in happens at once, and moving back out is eased, so the camera never sits
            // inside geometry while it waits.
            if (deltaTime < 0f || wantedShare < _share) _share = wantedShare;
            else _share = Mathf.Lerp(_share, wantedShare, 1f - Mathf.Exp(-easeBack * deltaTime));

            // when it's only sitting a little up there, moving it in a whole unit for a doubt is
            // worse than the doubt — 0.05 of a unit is nothing at all
            if (_rise >= 0.05f || _share < 0.999f)
                state.RawPosition = from + raised * (distance * _share);

            // The up vector is tilted by the same angle so the view leans along with the rise; at
            // tilt 0 it equals the original up.
            state.ReferenceUp = Tipped(up, -flat, tilt);
        }

        /// <summary>
        /// Unit vector in the plane of level and up at the given angle from level, if both are unit
        /// length and perpendicular: 0 gives level, 90 gives up.
        /// </summary>
        static Vector3 Tipped(Vector3 level, Vector3 up, float degrees)
        {
            float angle = degrees * Mathf.Deg2Rad;
            return level * Mathf.Cos(angle) + up * Mathf.Sin(angle);
        }

        /// The lowest angle up the camera can get to place by, measured over the ant's back.
        /// When there's no such angle up to "highest" it says so and keeps the rise it had.
        float Rise(Vector3 target, Vector3 level, Vector3 up,
                   float tilt, float distance, float margin, bool tight, out bool found)
        {
            found = true;
            // Already at or above the ceiling: no extra lift is possible.
            if (tilt >= highest) return 0f;

            float low = tilt;
            float high = tilt;

            if (Reach(target, Tipped(level, up, tilt), distance, margin, tight) < distance)
            {
                low = tilt;
                high = highest;
                found = false;

                // Coarse search upward in 6 degree steps; the last step is clipped to highest, so
                // the loop always ends.
                var probe = Mathf.Min(tilt + Step, highest);
                while (true)
                {
                    if (Reach(target, Tipped(level, up, probe), distance, margin, tight) >= distance)
                    {
                        high = probe;
                        found = true;
                        break;
                    }

                    low = probe;
                    if (probe >= highest) break;
                    probe = Mathf.Min(probe + Step, highest);
                }

                // Returns the current lift rather than 0, so an angle with no clear view does not
                // throw the camera back down.
                if (!found) return _rise; // nothing comes clear — keep going the way we were

                // how much there's no point in continuing to work out
                const int Tries = 4;

                // Bisection between the last blocked and first clear angle: four halvings narrow a
                // 6 degree gap to 0.375 degrees; high always stays on the clear side.
                for (int i = 0; i < Tries; i++)
                {
                    float middle = (low + high) * 0.5f;
                    if (Reach(target, Tipped(level, up, middle), distance, margin, tight) < distance) low = middle;
                    else high = middle;
                }
            }

            // when it's only just got to see clear, it hasn't got — not yet
            if (tight)
            {
                // In tight mode the lift takes up to 8 more degrees when that is still clear, so
                // the result is not right on the edge of being blocked.
                float more = Mathf.Min(high + 8f, highest);
                if (Reach(target, Tipped(level, up, more), distance, margin, true) >= distance) high = more;
            }

            return high - tilt;
        }

        /// How far along the line the camera gets before something solid — capped at the distance.
        float Reach(Vector3 from, Vector3 direction, float distance, float margin, bool tight)
        {
            // Inside the nearest radius nothing counts as an obstacle.
            if (distance <= nearest) return distance;

            // Casts start from the nearest point, so anything closer to the target than that, such
            // as the ant itself, is never hit.
            var anchor = from + direction * nearest;
            float wide = room * margin;
            if (!tight)
            {
                // Already overlapping at the start point: the camera can come no further out than
                // nearest.
                if (Physics.CheckSphere(anchor, wide, obstacles, QueryTriggerInteraction.Ignore))
                    return nearest;

                return Physics.SphereCast(anchor, wide, direction, out var hit, distance - nearest,
                    obstacles, QueryTriggerInteraction.Ignore)
                    ? nearest + hit.distance
                    : distance;
            }

            // it's pressed close, so there's nothing to be got into:
            // it asks whether it can move in at all, and how far, with a fine ruler
            float fine = wide * 0.2f;
            // Tight mode sweeps with a probe one fifth as wide to find the first hit along the
            // line.
            float closest = distance;
            if (Physics.CheckSphere(anchor, fine, obstacles, QueryTriggerInteraction.Ignore)) return nearest;
            if (Physics.SphereCast(anchor, fine, direction, out var cast, distance - nearest,
                    obstacles, QueryTriggerInteraction.Ignore))
                closest = nearest + cast.distance;

            // and takes the view back: the greatest distance out where the whole camera
            // (with all the room it wants) is in the clear — and slides out to it,
            // so the handing back is as smooth as the move in was
            float take = closest;
            // Walks back from the hit in steps of the full probe width until a sphere of full
            // width fits, so the result keeps the usual room around the camera; if none fits, it
            // falls back to nearest.
            while (take > nearest)
            {
                if (!Physics.CheckSphere(from + direction * take, wide,
                        obstacles, QueryTriggerInteraction.Ignore))
                    return take;
                take -= wide;
            }

            return nearest;
        }
    }
}
