using System;
using System.Collections;

using UnityEngine;

namespace AntWorld
{
    /// <summary>
    /// A spider held fast by a dab of toothpaste. With the swab the ant wipes the dab off;
    /// she is free, and winds a coil of silk for the ant.
    /// </summary>
    public class Spider : Creature
    {
        public const int Stuck = 0;

        public const int Free = 1;

        const int Paste = 0;
        const int Glad = 1;
        const int Water = 2;

        [Header("Her parts")]
        [Tooltip("Her body: what her legs hang from.")]
        public Transform body;

        [Tooltip("The upper and the lower part of each of her eight legs. A lower part does not hang " +
                 "from its upper part: both are put in place every frame.")]
        public Transform[] uppers = new Transform[0];
        public Transform[] lowers = new Transform[0];
        public float upperLength = 0.5f;
        public float lowerLength = 0.62f;

        [Tooltip("Where each foot stands when she stands at ease, measured from her own place.")]
        public Vector3[] feet = new Vector3[0];

        public Transform[] eyes = new Transform[0];

        [Tooltip("Which of her legs are in it.")]
        public int[] caught = { 1, 3 };

        [Tooltip("The coil of silk she winds at the end, for the ant. Her script puts it where " +
                 "it is to be, by its foot; hidden until then.")]
        public Transform coil;

        [Header("Her trouble")]
        [Tooltip("The dab of toothpaste.")]
        public Transform paste;

        float _tug;

        // 0 standing, 1 sitting on her heels
        float _sit;

        // how far her caught legs are held at the dab
        float _held;

        // the dance, for the ant
        float _dance;
        float _hop;
        float _spin;

        // the little habit, when she has idled
        float _habit;

        // the wince, when the swab is no use
        float _wince;

        // where she is facing, turned towards the ant
        float _face;

        // the wind, as its own working (not the rest of the dance): arms held up, a little bow,
        // the coil winding in towards the ant
        float _cheer;
        float _wind;
        Vector3 _coilAt;

        // how many times the ant has come to her without the swab
        int _asked;

        Vector3 _bodyRest;
        Vector3 _pasteSize;
        Vector3[] _eyeRest;
        Quaternion _homeTurn;
        bool _learned;

        // bringing her the swab
        Interactor _washer;
        Func<(Vector2, float, bool, bool, bool)> _steer;
        Renderer _tip;
        Vector3 _tipAt;
        float _steerUntil;
        bool _atPaste;

        public override bool Content
        {
            get { return Stage != Stuck; }
        }

        /// <summary>Puts her back as she is for her stage, whatever was happening.</summary>
        protected override void Settle()
        {
            Learn();
            LetGo();
            _tug = _sit = _dance = _hop = _spin = _habit = _wince = _face = _cheer = _wind = 0f;
            _asked = 0;
            // Stuck means the caught legs start fully held at the dab.
            _held = Stage == Stuck ? 1f : 0f;
            transform.rotation = _homeTurn;
            paste.gameObject.SetActive(Stage == Stuck);
            paste.localScale = _pasteSize;
            if (coil != null) coil.gameObject.SetActive(false);
        }

        protected override void Idle()
        {
            if (Acting || Stage != Stuck) return;

            _habit += Time.deltaTime;
            // now and then she gives a little tug at the dab, and sits down a moment after
            float t = (_habit % 5.4f) / 5.4f;
            // The cycle repeats every 5.4 s. She pulls over the first 34% (about 1.8 s), and the
            // release overshoots to -0.25 at 0.40 (1 - 1.25). It returns to 0 at 0.46, so the
            // curve has no jumps.
            _tug = t < 0.34f ? Smooth(t / 0.34f)
                : t < 0.40f ? 1f - (t - 0.34f) / 0.06f * 1.25f
                : t < 0.46f ? -0.25f * (1f - (t - 0.40f) / 0.06f)
                : 0f;
            // She sits just as the tug ends, stays seated until 0.78 of the cycle, then eases back
            // up over the rest.
            _sit = t < 0.36f ? 0f
                : t < 0.42f ? (t - 0.36f) / 0.06f
                : t < 0.78f ? 1f
                : 1f - Smooth((t - 0.78f) / 0.22f);
        }

        /// <summary>
        /// Free: a little dance for the ant. Stuck: the swab in the right state washes the dab off,
        /// otherwise she winces at it; without the swab she asks.
        /// </summary>
        protected override void Meet(Interactor player, string offered)
        {
            // once free, she dances for the ant
            if (Stage != Stuck)
            {
                Act(Jig(() => player.Centre, 1.6f, true));
                return;
            }

            // Only swab state 1 washes the dab. Any other state gets the wince instead.
            if (offered == "swab" && Swab.State == Swab.Wet)
            {
                Act(Wash(player));
                return;
            }
            if (offered == "swab")
            {
                Act(DryRub(player));
                return;
            }

            // without the swab: the first time one line, after that another
            _asked++;
            // The first request uses line 0, and every later one uses line 2.
            Say(_asked > 1 ? Water : Paste);
        }

        /// <summary>The swab, not fit for it: she winces and waves it off.</summary>
        IEnumerator DryRub(Interactor player)
        {
            yield return BringSwab(player);

            // The starting values are captured so the tug and sit ease back to rest from wherever
            // the idle cycle left them.
            float tug = _tug, sit = _sit;
            if (player.motion != null) player.motion.Scrub(1, 0.8f);

            yield return Over(0.8f, t =>
            {
                _tug = Mathf.Lerp(tug, 0f, t);
                _sit = Mathf.Lerp(sit, 0f, t);
                _wince = Arc(t);
            });

            _wince = 0f;
            LetGo();
            Say(Water, 1);
            yield return Wait(0.8f);
        }

        /// <summary>
        /// The swab, fit for it: the dab is wiped off and she is free. She turns to the ant,
        /// dances, winds a coil of silk for it, and cheers.
        /// </summary>
        IEnumerator Wash(Interactor player)
        {
            yield return BringSwab(player);

            float tug = _tug, sit = _sit;
            if (player.motion != null) player.motion.Scrub(1, 1.7f);

            yield return Over(1.7f, t =>
            {
                _tug = Mathf.Lerp(tug, 0f, t);
                _sit = Mathf.Lerp(sit, 0f, t);
                // The dab shrinks to nothing with a wobble of ±8%, about six wobbles across the
                // wash.
                paste.localScale = _pasteSize * (1f - Smooth(t)) * (1f + 0.08f * Mathf.Sin(t * 40f));
            });
            paste.gameObject.SetActive(false);
            LetGo();

            // This moves the swab out of state 1, so it cannot wash again.
            Swab.State = Swab.Dirty;
            if (player.inventory != null) player.inventory.Give("silk");
            // Her stage is now no longer Stuck. From here on Content is true, Idle does nothing,
            // and Meet gives the dance.
            Stage = Free;

            // her legs come free of the dab, and a little dance towards the ant
            yield return Over(0.35f, t => _held = 1f - t);
            yield return Jig(() => player.Centre, 2.6f, false);

            // the silk: she winds the coil in towards the ant
            yield return Wind(player);

            player.Show("silk");
            Say(Glad);

            // and the thanks
            yield return Over(0.8f, t =>
            {
                // Cheer starts from the 1 left by Wind and falls away over the last 45%.
                _cheer = 1f - Smooth((t - 0.55f) / 0.45f);
                // One hop over the first half, then none.
                _hop = 0.2f * Arc(Mathf.Clamp01(t * 2f));
            });
            _cheer = _hop = 0f;
        }

        /// <summary>
        /// A little dance, where she is, turning to face the given point; then, if asked, she speaks.
        /// </summary>
        IEnumerator Jig(Func<Vector3> facing, float seconds, bool thenSay)
        {
            float from = _face;
            yield return Over(seconds, t =>
            {
                _dance = Arc(Mathf.Clamp01(t * 1.15f));
                // Two full turns end at the same heading, so zeroing _spin afterwards causes no
                // visible jump.
                _spin = 720f * Smooth(t);
                // DeltaAngle takes the shorter way round. The target is re-read every frame, so
                // she follows an ant that moves.
                _face = from + Mathf.DeltaAngle(from, Towards(facing())) * Smooth(t);
                _hop = Mathf.Abs(Mathf.Sin(t * Mathf.PI * 5f)) * 0.3f * _dance;
            });
            _dance = _spin = _hop = 0f;
            if (thenSay) Say(Glad);
        }

        /// <summary>
        /// She winds the coil: turning on the spot towards the ant, the coil growing and spinning
        /// in front of her, then going over to the ant.
        /// </summary>
        IEnumerator Wind(Interactor player)
        {
            if (coil == null) yield break;

            // The hold point turns with the way she faces, so the coil stays in front of her.
            _coilAt = Quaternion.Euler(0f, _face, 0f) * HeldUp;
            coil.localScale = Vector3.zero;
            coil.gameObject.SetActive(true);

            // she turns towards the ant as she winds: arms come to the coil, and the coil
            // grows and spins
            yield return Over(1.3f, t =>
            {
                _face = Mathf.MoveTowardsAngle(_face, Towards(player.Centre), 120f * Time.deltaTime);
                _coilAt = Quaternion.Euler(0f, _face, 0f) * HeldUp;
                _wind = Smooth(t * 5f);
                float f = Mathf.Lerp(0.25f, 1f, Smooth(t * 1.4f));
                coil.localScale = new Vector3(f, Mathf.Lerp(0.3f, 1f, t), f);
                // The spin slows to a stop: 900·t·(2-t) reaches 900 degrees at t = 1 with zero
                // speed there.
                coil.localRotation = Quaternion.Euler(0f, 900f * t * (2f - t), 0f);
            });

            // the coil goes over to the ant in an arc, shrinking and still spinning, while her
            // arms leave it and go up
            Vector3 from = _coilAt;
            // The current angle is read back so the second spin carries on without a jump.
            float turned = coil.localEulerAngles.y;
            yield return Over(0.45f, t =>
            {
                // This is recomputed each frame so the coil lands on the ant even if it moves.
                Vector3 hands = transform.InverseTransformPoint(player.Centre + Vector3.up * 0.3f);
                _coilAt = Vector3.Lerp(from, hands, t) + Vector3.up * (Arc(t) * 0.5f);
                coil.localScale = Vector3.one * Mathf.Lerp(1f, 0.55f, t * t);
                coil.localRotation = Quaternion.Euler(0f, turned + 540f * t, 0f);
                _wind = 1f - Smooth(t * 3f);
                _cheer = Smooth(t * 2.5f);
            });
            _wind = 0f;
            // The arms are left up, and Wash's thanks eases _cheer back down from here.
            _cheer = 1f;
            coil.gameObject.SetActive(false);
        }

        /// <summary>The way from where she is to a point: degrees, y round, in her own space.</summary>
        float Towards(Vector3 point)
        {
            Vector3 local = transform.InverseTransformPoint(point);
            return Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
        }

        /// <summary>
        /// The ant brings the swab: its controller is steered so that the swab tip comes to the dab.
        /// Done when the tip is there, when the ant has stood still a moment, or when time runs out.
        /// </summary>
        IEnumerator BringSwab(Interactor player)
        {
            // Releases any ant still being steered from an earlier swab run before taking this
            // one.
            LetGo();
            _washer = player;

            // the ant holds the swab out
            if (player.motion != null) player.motion.Dip(1, 30f);

            AntController walker = player.controller;
            Swab carried = player.inventory != null ? player.inventory.Equipped as Swab : null;
            GameObject tip = carried != null && Swab.State >= 0 && Swab.State < carried.tips.Length
                ? carried.tips[Swab.State] : null;
            _tip = tip != null ? tip.GetComponentInChildren<Renderer>() : null;
            if (walker == null || _tip == null || paste == null) yield break;

            // where the swab tip is, in the ant's own space
            _tipAt = walker.transform.InverseTransformPoint(_tip.bounds.center);
            _atPaste = false;
            _steerUntil = Time.time + 8f;

            // The delegate is kept in a field so LetGo can tell whether the controller's pilot is
            // still this one.
            _steer = Steer;
            walker.pilot = _steer;

            // three ways of leaving: the tip at the dab, the ant standing still for a moment,
            // and the time running out
            Vector3 was = walker.Centre;
            float comeUntil = Time.time + 2.4f;
            float held = 0f;

            // The loop also ends if LetGo has run meanwhile, for instance from Steer on timeout,
            // because LetGo clears _washer.
            while (!_atPaste && _washer == player && held < 0.4f && Time.time < comeUntil)
            {
                yield return null;

                _tug = Mathf.MoveTowards(_tug, 0f, 3f * Time.deltaTime);
                _sit = Mathf.MoveTowards(_sit, 0f, 3f * Time.deltaTime);

                // 0.000004 is 0.002 squared: she counts the ant still when its centre moves under
                // 0.002 units in a frame and it turns under 15 degrees a second. It must stay
                // still for 0.4 s in a row, since any movement resets held to 0.
                bool still = (walker.Centre - was).sqrMagnitude < 0.000004f
                    && Mathf.Abs(walker.YawRate) < 15f;
                held = still ? held + Time.deltaTime : 0f;
                was = walker.Centre;
            }
            // Forces the flag on however the loop ended (stillness, time, another caller), so
            // Steer returns default from then on and no longer drives the ant.
            _atPaste = true;
        }

        /// <summary>
        /// Steers the ant so the swab tip comes to the dab, in the ant's horizontal plane: a turn
        /// for how far round the tip is from it, and a move for how near. At the dab: done.
        /// </summary>
        (Vector2, float, bool, bool, bool) Steer()
        {
            AntController walker = _washer != null ? _washer.controller : null;
            if (walker == null || _tip == null || paste == null
                || !isActiveAndEnabled || Time.time > _steerUntil)
            {
                LetGo();
                return default;
            }
            if (_atPaste) return default;

            Transform ant = walker.transform;
            // Frame-rate independent easing of the tip position. At 60 fps the step is 1 -
            // e^(-0.2), about 0.18 of the gap per frame.
            _tipAt = Vector3.Lerp(_tipAt, ant.InverseTransformPoint(_tip.bounds.center),
                1f - Mathf.Exp(-12f * Time.deltaTime));

            Vector3 up = walker.Up, at = walker.Centre;
            Vector3 near = Vector3.ProjectOnPlane(ant.TransformPoint(_tipAt) - at, up);
            Vector3 toward = Vector3.ProjectOnPlane(paste.position - at, up);

            // The sign of the angle tells which way to turn. The distance difference is positive
            // when the dab lies further out than the tip.
            float round = Vector3.SignedAngle(near, toward, up);
            float inch = toward.magnitude - near.magnitude;

            // the tip is at the dab once both the angle and the distance are small
            _atPaste = Mathf.Abs(round) < 4f && Mathf.Abs(inch) < 0.08f;

            // There is no forward or back motion until the tip is within 35 degrees of the dab, so
            // the ant turns first and then closes in. For example, inch 0.3 gives 0.48 along;
            // anything past 0.625 is clamped to 1.
            float along = Mathf.Abs(round) < 35f ? Mathf.Clamp(inch * 1.6f, -1f, 1f) : 0f;
            // The turn rate is proportional to the angle left. For example, 20 degrees gives 140,
            // and the rate is capped at ±260. The three flags are always false here.
            return (new Vector2(0f, along), Mathf.Clamp(round * 7f, -260f, 260f), false, false, false);
        }

        /// <summary>Stops steering the ant, and puts its leg back.</summary>
        void LetGo()
        {
            // Safe to call repeatedly: after the first call there is no washer and nothing
            // happens.
            if (_washer == null) return;
            if (_washer.motion != null) _washer.motion.Dip(1, 0f);
            // She only clears the pilot if it is still hers, so a pilot set by something else is
            // left alone.
            if (_washer.controller != null && _washer.controller.pilot == _steer)
                _washer.controller.pilot = null;
            _washer = null;
            _tip = null;
        }

        /// <summary>Puts her at once in a named pose.</summary>
        public void Strike(string look)
        {
            Learn();
            _tug = _sit = _dance = _hop = _spin = _wince = _face = _cheer = _wind = 0f;

            if (look == "stuck" || look == "pull") _held = 1f;
            else _held = 0f;

            if (look == "pull") _tug = 1f;
            else if (look == "dance") { _dance = 1f; _hop = 0.25f; }
            else if (look == "cheer") { _cheer = 1f; _hop = 0.2f; }

            Pose();
        }

        void Learn()
        {
            if (_learned) return;
            _learned = true;

            // The rest values are read only once. Settle and Strike rely on them, so later changes
            // to the parts are not picked up.
            _bodyRest = body.localPosition;
            _pasteSize = paste != null ? paste.localScale : Vector3.one;
            _homeTurn = transform.rotation;

            _eyeRest = new Vector3[eyes.Length];
            for (int i = 0; i < eyes.Length; i++) _eyeRest[i] = eyes[i].localScale;
        }

        // where the coil is held, in front of her, while she winds
        static readonly Vector3 HeldUp = new Vector3(0f, 1.15f, 0.55f);

        // half the coil's height at its end, in its own parts
        const float CoilHalf = 0.155f;

        public override void Pose()
        {
            Learn();

            // Without a dab she leans toward local -x. If the dab sits right under her, she also
            // falls back to a fixed direction.
            Vector3 forward = paste != null ? transform.InverseTransformPoint(paste.position) : Vector3.right;
            forward.y = 0f;
            Vector3 away = forward.sqrMagnitude > 0.0001f ? -forward.normalized : Vector3.left;

            // the tug: her body leans away from the dab, with a shiver
            float pull = Mathf.Max(_tug, 0f) * Mathf.Sin(Clock * 34f) * 0.012f;

            float spin = _spin + _face;
            Quaternion turn = Quaternion.Euler(0f, spin, 0f);
            body.localPosition = _bodyRest + away * (_tug * 0.36f + pull)
                + Vector3.up * (_hop - 0.17f * _sit + Mathf.Sin(Clock * 2.1f) * 0.012f);
            body.localRotation = Quaternion.Euler(
                -9f * _sit + 6f * _wince - 6f * Mathf.Max(_wind, _cheer),
                spin,
                Mathf.Sin(Clock * 9f) * 9f * _dance);

            // Only as many legs as both uppers and feet cover are posed. lowers must be at least
            // that long.
            for (int i = 0; i < uppers.Length && i < feet.Length; i++)
            {
                // the dance: her legs lift in turn, outwards and up; sitting spreads them
                Vector3 foot = feet[i];
                float lift = Mathf.Max(0f, Mathf.Sin(Clock * 10f + i * Mathf.PI * 0.75f)) * _dance;
                foot += new Vector3(foot.x * 0.25f, 0.5f, foot.z * 0.25f) * lift;
                foot += new Vector3(foot.x, 0f, foot.z) * (0.16f * _sit);
                // Legs 0 and 1 are the front legs. Leg 0 circles on the left of the coil, leg 1 on
                // the right, half a turn apart.
                if (i < 2)
                {
                    // the two front legs: held up above her head when she cheers
                    foot = Vector3.Lerp(foot, new Vector3(feet[i].x * 0.72f, 1.45f, feet[i].z * 0.62f), _cheer);

                    // winding in: they come down to the coil and circle with it, alternating
                    float hand = Clock * 13f + i * Mathf.PI;
                    // The coil point is taken out of the body's turn, because turn is applied
                    // again when the foot goes to world space.
                    Vector3 at = Quaternion.Inverse(turn) * _coilAt
                        + new Vector3((i == 0 ? -0.25f : 0.25f) + Mathf.Sin(hand) * 0.07f,
                            0.09f * Mathf.Cos(hand), Mathf.Cos(hand) * 0.1f);
                    foot = Vector3.Lerp(foot, at, _wind);
                }
                Vector3 to = transform.TransformPoint(turn * foot);

                // the caught legs are held at the dab, one either side
                if (_held > 0f && Array.IndexOf(caught, i) >= 0 && paste != null)
                {
                    Vector3 hang = paste.position + Vector3.up * 0.04f
                        + transform.forward * (i == caught[0] ? 0.09f : -0.09f);
                    to = Vector3.Lerp(to, hang, _held);
                }

                // The knee is aimed up and out along the leg's rest direction, so it bends
                // outward.
                Vector3 knee = Vector3.up * 1.6f + transform.TransformDirection(turn * new Vector3(feet[i].x, 0f, feet[i].z).normalized);

                // every foot is put in place here. A lower part does not hang from its upper part:
                // the whole of a leg goes up to the foot, so where the two sit together is part of
                // the leg's shape, not something to be got right by hanging it down from the top.
                Reach(uppers[i], lowers[i], upperLength, lowerLength, to, knee);
            }

            // the coil, while she winds it: placed by its foot, half its height below its middle
            if (coil != null && coil.gameObject.activeSelf)
                coil.localPosition = _coilAt - Vector3.up * CoilHalf * coil.localScale.y;

            // Tugging, wincing and cheering widen the eyes on top of the blink.
            float open = Blink() * (1f + 0.3f * Mathf.Max(_tug, 0f) + 0.3f * _wince + 0.25f * _cheer);
            for (int i = 0; i < eyes.Length; i++)
                eyes[i].localScale = Vector3.Scale(_eyeRest[i], new Vector3(1f, open, 1f));
        }
    }
}
