/*
 * Animates a worried silverfish and the drip that falls on his paper roof, and plays out what he
 * does when the player offers him something. Idle advances the current drop and the wet patch
 * under the roof. While he is Worried and no action is running, Idle also drives a 9.4-second
 * pacing loop between his door and his inside place. Meet picks a coroutine from the Stage and the
 * offered item; the wax coroutine sets Stage to Dry, blends the roof to the waxed material, and
 * then lets one drop bead and run off the wax. Pose turns shared weights such as _lookUp, _quiver,
 * _flat, _rub, _startle, _duck and _perk into bone rotations and scales, using rest values that
 * Learn captures once.
 */
namespace AntWorld {

    using System.Collections;
    using UnityEngine;

    public class Silverfish : Creature {

        [Header("His parts")]

        [Tooltip("His back, from behind the head to the tail: each ring hangs from the one before, so a wave runs down him as he scurries.")]
        public Transform[] spine = new Transform[0];
        public Transform[] antennae = new Transform[0];
        public Transform[] tails = new Transform[0];

        [Tooltip("His three pairs of legs. Each foot stands while he passes over it and steps on when its turn comes: he does not slide.")]
        public Gait gait = new Gait();
        public Transform[] eyes = new Transform[0];

        [Tooltip("What he carries in his jaws: a scrap of paper, the lump of wax, the thorn. Hidden when he carries nothing.")]
        public GameObject scrap, flake, thorn;

        [Header("His home")]

        [Tooltip("Where he stands at his door, and the place inside, by his papers.")]
        public Vector3 doorPlace;
        public Vector3 insidePlace;
        public Quaternion doorTurn = Quaternion.identity, insideTurn = Quaternion.identity;

        [Tooltip("The paper roof, and the look it has once it is waxed.")]
        public Renderer roof;
        public Material waxed;

        [Tooltip("Half the roof's width and half its length, on the floor.")]
        public Vector2 roofHalf = new(0.9f, 1.4f);

        public float scurry = 5.5f;

        [Tooltip("Little stars on the roof, which pop up one after the other while it is waxed.")]
        public Transform[] glints = new Transform[0];

        [Header("The drip")]

        [Tooltip("The drop that falls on his roof from the magazine above, as it lies where it lands: on the slope that faces his door. What it hangs from says where that is: its x runs down the slope, its y stands out of the paper, its z runs along the roof.")]
        public Transform drop;

        [Tooltip("The wet a drop leaves in bare paper, at its full size. It spreads from nothing and half dries again.")]
        public Transform wet;

        [Tooltip("How far above the place where it lands a drop starts.")]
        public float dripRoom = 1.1f;

        [Tooltip("How far it is from there down the slope to the roof's edge.")]
        public float dripSlope = 0.8f;

        [Tooltip("Seconds from one drop to the next.")]
        public float dripEvery = 4.2f;

        /// <summary>
        /// Stage values: any stage other than Worried counts as Content.
        /// </summary>
        public const int Worried = 0, Dry = 1;

        /// <summary>
        /// Line keys passed to Say.
        /// </summary>
        const int Damp = 0, Candle = 1, Safe = 2;

        public override bool Content => Stage != Worried;

        public override Vector3 PointNear(Vector3 ant) {
            // Picks whichever is nearer to the ant: a point 0.3 above his door, or Point. Squared
            // lengths are enough to compare, so no square root is taken.
            Vector3 door = doorPlace + Vector3.up * 0.3f, low = Point;
            return (door - ant).sqrMagnitude < (low - ant).sqrMagnitude ? door : low;
        }

        /// <summary>
        /// _stride adds up distance walked and sets the phase of his back's wave. _habit is time
        /// into the pacing loop. Most of the rest are 0..1 weights that Pose reads.
        /// </summary>
        float _stride, _walking, _lookUp, _quiver, _flat, _rub, _habit, _startle, _duck, _perk;
        /// <summary>
        /// Counts visits where he frets, so that from the second one on he speaks the Candle line.
        /// </summary>
        int _asked;
        /// <summary>
        /// _plain is the roof's own material, taken by Learn. _turning is a copy used only while
        /// the roof is being waxed.
        /// </summary>
        Material _plain, _turning;
        Quaternion[] _spineRest, _antennaRest, _tailRest;
        Quaternion _headRest;
        Vector3[] _eyeRest;
        Vector3 _chestRest;
        Vector3 _flakeSize;

        /// <summary>
        /// The size the wet patch dries back to while he is Worried, and keeps between drops.
        /// </summary>
        const float DampRest = 0.45f;       // his room at home, damp even between drops.
        const float Gathers = 0.50f;
        /// <summary>
        /// Used as the acceleration in fall time = sqrt(2 * dripRoom / Falling). With the defaults
        /// that is sqrt(2.2 / 28), about 0.28 s.
        /// </summary>
        const float Falling = 28f;          // The fall speed of a drop.

        float _dripWait;
        /// <summary>
        /// _dripHeld stops new drops and the drying of the patch. _landed makes the landing step
        /// run once per drop.
        /// </summary>
        bool _landed, _onWax, _dripHeld;
        float _wetSize;                     // The patch under his roof at this moment, from nothing to full: shown by ShowWet.
        float _soak;                        // How long a drop that has landed on bare paper goes on spreading the wet.
        Vector3 _dropRest, _dropSize;
        Vector3 _wetScale;
        /// <summary>
        /// Below zero means no drop is in the air.
        /// </summary>
        float _dropAge = -1f;

        /// <summary>
        /// Puts him back at his door with everything at rest, matching the Stage. Worried gives a
        /// plain roof and a patch at DampRest; any other stage gives a waxed roof and no patch. The
        /// first drop comes after 1.2 s.
        /// </summary>
        protected override void Settle() {
            Learn();
            _stride = _walking = _lookUp = _quiver = _flat = _rub = _habit = 0f; _startle = _perk = 0f;
            _asked = 0;
            transform.SetPositionAndRotation(doorPlace, doorTurn);
            Carry(null);
            if (flake) flake.transform.localScale = _flakeSize;
            // Throws away a blend material left behind if the waxing was cut off.
            if (_turning) Destroy(_turning);
            _turning = null;
            if (roof) roof.sharedMaterial = Stage == Worried ? _plain : waxed;
            foreach (var dot in glints) if (dot) dot.gameObject.SetActive(false);
            EndDrop();
            _dripHeld = false; _dripWait = 1.2f;
            _soak = 0f; _wetSize = Stage == Worried ? DampRest : 0f;
            ShowWet();
        }

        /// <summary>
        /// Advances one drop's whole life and the wet patch each frame. _startle decays
        /// from 1 to 0 over 0.55 s.
        /// </summary>
        void Drip(float dt) {
            if (!drop) return;
            _startle = Mathf.MoveTowards(_startle, 0f, dt / 0.55f);
            // The wait only counts down when no drop is in the air and drips are not held. LetDrop
            // sets it back to dripEvery, so drops come dripEvery apart, counted from each release.
            if (_dropAge < 0f && !_dripHeld) {
                _dripWait -= dt;
                if (_dripWait <= 0f) LetDrop();
            }
            if (_dropAge >= 0f) MoveDrop(dt);
            // While a soak runs, the patch grows at 7 per second, from 0.45 to full in under 0.08
            // s. After that it dries at 0.17 per second: 1 down to DampRest takes about 3.2 s,
            // inside the 4.2 s between drops.
            if (_soak > 0f) { _soak -= dt; _wetSize = Mathf.MoveTowards(_wetSize, 1f, dt * 7f); }
            else if (!_dripHeld) _wetSize = Mathf.MoveTowards(_wetSize, Stage == Worried ? DampRest : 0f, dt * 0.17f);
            ShowWet();
        }

        void LetDrop() {
            _dropAge = 0f; _landed = false; _dripWait = dripEvery;
            drop.gameObject.SetActive(true);
        }

        void EndDrop() {
            _dropAge = -1f;
            if (drop) drop.gameObject.SetActive(false);
        }

        /// <summary>
        /// Plays the drop's life in phases. Each phase takes its length off age and returns early,
        /// so a later phase only sees the time past the earlier ones: 0.5 s forming, then the fall,
        /// then either a 0.14 s splash or 0.2 s beading, 0.6 s running and 0.4 s falling off the
        /// edge. start is the landing point in world space; end is dripRoom above it.
        /// </summary>
        void MoveDrop(float dt) {
            _dropAge += dt;
            var paper = drop.parent;
            Vector3 start = paper.TransformPoint(_dropRest), end = start + Vector3.up * dripRoom;
            float width = _dropSize.x;

            float age = _dropAge;

            // -- It forms above the roof.
            if (age < 0.5f) {
                float grow = Smooth(age / 0.5f);
                // Hangs it half its height below end, so its top stays at end while it grows.
                drop.SetPositionAndRotation(end - Vector3.up * (width * 0.5f * grow), Quaternion.identity);
                drop.localScale = new Vector3(width * 0.8f, width, width * 0.8f) * grow;
                return;
            }
            age -= 0.5f;

            // -- Then it falls, tall and thin, to where it lands.
            float fall = Mathf.Sqrt(2f * dripRoom / Falling);
            if (age < fall) {
                float through = age / fall;
                // Squaring the fraction makes it speed up as it falls.
                drop.SetPositionAndRotation(Vector3.Lerp(end - Vector3.up * (width * 0.5f), start, through * through),
                    Quaternion.identity);
                drop.localScale = new Vector3(width * 0.8f, width * 1.1f, width * 0.8f);
                return;
            }
            age -= fall;

            // -- And it lands. On bare paper it soaks in and startles him; on waxed paper it beads and runs.
            if (!_landed) { _landed = true; _onWax = Stage != Worried; if (!_onWax) { _soak = 0.2f; _startle = 1f; } }

            // From here the drop takes the paper's turn, so its local axes lie along the slope.
            drop.rotation = paper.rotation;

            if (!_onWax) {
                // Over 0.14 s the splash flattens to nothing in height while spreading to 1.9
                // times in width, then the drop ends.
                float burst = Mathf.Clamp01(age / 0.14f);
                drop.position = start;
                drop.localScale = new Vector3(_dropSize.x * (1f + 0.9f * burst), _dropSize.y * (1f - burst),
                    _dropSize.z * (1f + 0.9f * burst));
                if (burst >= 1f) EndDrop();
                return;
            }

            // -- On the wax: it beads where it has landed, then runs down the slope from that beaded place.
            if (age < 0.2f) {
                float swell = Arc(age / 0.2f);
                drop.position = start;
                drop.localScale = new Vector3(_dropSize.x * (1f + 0.25f * swell), _dropSize.y * (1f - 0.3f * swell),
                    _dropSize.z * (1f + 0.25f * swell));
                return;
            }
            age -= 0.2f;
            drop.localScale = _dropSize;
            if (age < 0.6f) {
                float runtime = age / 0.6f;
                // Runs along the paper's x, down the slope. The squared time makes it speed up,
                // reaching dripSlope at 0.6 s.
                drop.position = paper.TransformPoint(_dropRest + Vector3.right * (dripSlope * runtime * runtime));
                return;
            }
            age -= 0.6f;

            // -- And falls from the roof's edge to the floor, spreading as it goes.
            float lose = Mathf.Clamp01(age / 0.4f);
            // The slope's direction flattened to level ground, so the drop moves outward from the
            // roof's edge: 0.12 out at first, 0.42 at the end.
            Vector3 onSlope = paper.TransformPoint(_dropRest + Vector3.right * dripSlope), outward = Vector3.ProjectOnPlane(paper.right, Vector3.up).normalized;
            // Sets the height from doorPlace, taken as the floor, so the drop sits on the floor
            // and sinks as it shrinks.
            onSlope.y = doorPlace.y + _dropSize.y * 0.5f * (1f - lose);
            drop.SetPositionAndRotation(onSlope + outward * (0.12f + 0.3f * lose), Quaternion.LookRotation(paper.forward, Vector3.up));
            drop.localScale = new Vector3(_dropSize.x * (1f + 0.6f * lose), _dropSize.y * (1f - lose), _dropSize.z * (1f + 0.6f * lose));
            if (lose >= 1f) EndDrop();
        }

        void ShowWet() {
            if (!wet) return;
            // A patch under 0.02 is hidden. SetActive is only called when the shown state changes,
            // and the y scale never changes.
            var shown = _wetSize > 0.02f;
            if (wet.gameObject.activeSelf != shown) wet.gameObject.SetActive(shown);
            if (shown) wet.localScale = new Vector3(_wetScale.x * _wetSize, _wetScale.y, _wetScale.z * _wetSize);
        }

        protected override void Idle() {
            Drip(Time.deltaTime);
            // Eases to 1 when his head is under the roof and back to 0 when it is not, a full
            // swing taking 0.2 s.
            _duck = Mathf.MoveTowards(_duck, UnderRoof(head.position) ? 1f : 0f, Time.deltaTime * 5f);
            _walking = Mathf.MoveTowards(_walking, 0f, Time.deltaTime * 6f);
            if (Acting) return;
            // Once he is not Worried he stops pacing, quivering and looking up.
            if (Stage != Worried) { _quiver = 0f; _lookUp = 0f; return; }

            _habit += Time.deltaTime;
            const float Cycle = 9.4f;
            // The loop: stand at the door until 2.4, run in until 3.6, stand inside looking up
            // until 5.2, run out until 6.4, then stand at the door. There the look-up follows
            // sin((t - 6.4) * 1.1), peaking near 7.8 and clamped to 0 from about 9.26.
            float t = _habit % Cycle;
            Vector3 was = transform.position;
            if (t < 2.4f) Stand(doorPlace, doorTurn, 0f, 1f);
            else if (t < 3.6f) Run(doorPlace, insidePlace, (t - 2.4f) / 1.2f);
            else if (t < 5.2f) Stand(insidePlace, insideTurn, 1f, 0.6f);
            else if (t < 6.4f) Run(insidePlace, doorPlace, (t - 5.2f) / 1.2f);
            else Stand(doorPlace, doorTurn, Mathf.Clamp01(Mathf.Sin((t - 6.4f) * 1.1f)), 0.8f);
            // He picks up the scrap at 2.2, just before leaving the door, and puts it down at 3.9,
            // just after arriving inside.
            Carry(t >= 2.2f && t < 3.9f ? scrap : null);

            // Distance moved this frame feeds his stride, the same way Stepped does.
            float moved = (transform.position - was).magnitude;
            if (moved > 0.0001f) { _stride += moved; _walking = 1f; }
        }

        void Stand(Vector3 place, Quaternion turn, float lookUp, float quiver) {
            transform.position = place;
            // Stand snaps his position but turns him at most 500 degrees per second.
            transform.rotation = Quaternion.RotateTowards(transform.rotation, turn, 500f * Time.deltaTime);
            _lookUp = Mathf.MoveTowards(_lookUp, lookUp, Time.deltaTime * 4f);
            _quiver = quiver;
        }

        void Run(Vector3 from, Vector3 to, float done) {
            var step = Vector3.Lerp(from, to, Smooth(done));
            // Taking this frame's time back off _habit pauses the loop, so he goes on from the
            // same point once the way is clear.
            if (AntInTheWay(step - transform.position)) { _habit -= Time.deltaTime; return; }    // Held by where she is.
            transform.position = step;
            // Faces him along his level direction of travel. The turn is skipped when from and to
            // coincide.
            var want = Vector3.ProjectOnPlane(to - from, Vector3.up);
            if (want.sqrMagnitude > 1e-4f)
                transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(want.normalized, Vector3.up), 700f * Time.deltaTime);
            _lookUp = Mathf.MoveTowards(_lookUp, 0f, Time.deltaTime * 4f);
            _quiver = 0.3f;
        }

        /// <summary>
        /// Shows at most the one object given; null hides all three. Any that are not set are
        /// skipped.
        /// </summary>
        void Carry(GameObject what) {
            if (scrap) scrap.SetActive(what == scrap);
            if (flake) flake.SetActive(what == flake);
            if (thorn) thorn.SetActive(what == thorn);
        }

        // How far he has walked, which is what sets his stride and his back going.
        void Stepped(float distance) { _stride += distance; _walking = 1f; }

        /// <summary>
        /// Measures from the roof's bounds centre, along and across the roof. The drop's parent
        /// gives the direction along the roof, and its cross with up gives the direction across.
        /// Along is allowed 0.35 past the half length; across must stay 0.06 inside the half width.
        /// </summary>
        bool UnderRoof(Vector3 point) {
            if (!roof || !drop) return false;
            Vector3 slope = drop.parent.forward;
            Vector3 offset = point - roof.bounds.center;
            float along = Vector3.Dot(offset, slope);
            float across = Vector3.Dot(offset, Vector3.Cross(Vector3.up, slope));
            return Mathf.Abs(along) < roofHalf.y + 0.35f && Mathf.Abs(across) < roofHalf.x - 0.06f;
        }

        /// <summary>
        /// Once he is not Worried, every offer gets thanks. While Worried, wax starts the waxing, a
        /// Wet swab sends him to shelter, and anything else makes him fret.
        /// </summary>
        protected override void Meet(Interactor player, string offered) {
            if (Stage != Worried) Act(Thank());
            else if (offered == "wax") Act(WaxTheRoof(player));
            else if (offered == "swab" && Swab.State == Swab.Wet) Act(Shelter());
            else Act(Fret(player));
        }

        /// <summary>
        /// He runs inside at 1.7 times scurry, presses flat over 0.2 s, trembles for 1.5 s, rises
        /// over 0.3 s, then walks back to his door.
        /// </summary>
        IEnumerator Shelter() {
            Carry(null);
            yield return WalkTo(insidePlace, scurry * 1.7f, Stepped);
            yield return Over(0.2f, t => _flat = t);
            _quiver = 1f; yield return Wait(1.5f);
            yield return Over(0.3f, t => _flat = 1f - t);
            yield return WalkTo(doorPlace, scurry, Stepped);
            yield return TurnTo(doorTurn);
            Say(Damp, 0);
            _habit = 0f;     // and his anxious pacing starts again from the door.
        }

        IEnumerator Fret(Interactor player) {
            yield return ComeToTheDoor();
            yield return TurnTo(player.Centre);
            _asked++; Say(_asked > 1 ? Candle : Damp);
            _quiver = 1f;
            yield return Wait(1.6f);
            yield return TurnTo(doorTurn);
            _habit = 0f;                                // and he goes back to his pacing, as he was.
        }

        IEnumerator ComeToTheDoor() {
            Carry(null);
            _lookUp = 0f;
            yield return WalkTo(doorPlace, scurry, Stepped);
        }

        /// <summary>
        /// Stage is set to Dry before any of the animation, and the current drop is ended with
        /// drips held and the soak stopped. That way no drop lands or spreads on the roof while it
        /// turns.
        /// </summary>
        IEnumerator WaxTheRoof(Interactor player) {
            yield return ComeToTheDoor();
            yield return TurnTo(player.Centre);
            // If the player has no inventory nothing is traded, but the roof is still waxed.
            if (player.inventory) { player.inventory.Take("wax"); player.inventory.Give("thorn"); }
            Stage = Dry;
            _dripHeld = true; EndDrop();
            _soak = 0f;
            Carry(flake);
            yield return Wait(0.4f);
            yield return TurnTo(drop ? drop.parent.position : roof.bounds.center);
            // The blend runs on a copy, so the shared material is left as it was.
            if (roof && _plain) { _turning = new Material(_plain); roof.sharedMaterial = _turning; }
            float wetWas = _wetSize;
            yield return Over(2.2f, t => {
                _perk = Smooth(t * 6f); _rub = Arc(Mathf.Clamp01(t * 1.1f));
                _lookUp = 0.3f + 0.5f * (0.5f - 0.5f * Mathf.Cos(t * Mathf.PI * 6f));
                // The roof's blend and the shrinking of the patch share one value. It starts at t
                // = 0.1, the glints begin at t = 0.45, and the flake goes down to 0.4 of its size.
                var change = Smooth((t - 0.1f) / 0.8f);
                if (_turning) _turning.Lerp(_plain, waxed, change);
                _wetSize = wetWas * (1f - change);   // The wax comes where the wet was.
                if (flake) flake.transform.localScale = _flakeSize * Mathf.Lerp(1f, 0.4f, t);
                Glint((t - 0.45f) / 0.55f);
            });
            _rub = 0f; _wetSize = 0f; Carry(null);
            if (flake) flake.transform.localScale = _flakeSize;
            if (roof) roof.sharedMaterial = waxed;
            if (_turning) Destroy(_turning);
            _turning = null;
            Glint(-1f);
            _lookUp = 0.6f;
            // Drops one drop by hand while drips are still held, so Drip moves it but starts no
            // other. The loop waits until MoveDrop ends it, which on the now-waxed roof means
            // beading, running and falling off the edge.
            if (drop) { LetDrop(); while (_dropAge >= 0f) yield return null; }
            // The countdown starts again from the dripEvery that LetDrop set.
            _dripHeld = false;
            yield return Over(0.7f, t => { _lookUp = 0.6f * (1f - t); _rub = 0.6f * Arc(t); });
            _rub = _lookUp = 0f;
            yield return WalkTo(insidePlace, scurry, Stepped);
            Carry(thorn);
            yield return WalkTo(doorPlace, scurry * 0.8f, Stepped);
            yield return TurnTo(player.Centre);
            yield return Wait(0.3f);
            Carry(null);
            player.Show("thorn");
            Say(Safe);
            yield return Wait(1.5f);
            yield return Over(0.3f, t => _perk = 1f - t);
            _perk = 0f;
            yield return TurnTo(doorTurn);
        }

        // Little stars on the roof while it is waxed, one after another; below zero they are all off.
        void Glint(float done) {
            for (int i = 0; i < glints.Length; i++) {
                if (!glints[i]) continue;
                // Glint i shows while done is between i/(n+1) and (i+2)/(n+1), where n is the
                // number of glints. With three: 0 to 0.5, 0.25 to 0.75, and 0.5 to 1, so each one
                // overlaps the next by half.
                float life = done * (glints.Length + 1) * 0.5f - i * 0.5f;
                bool shown = done >= 0f && life > 0f && life < 1f;
                if (glints[i].gameObject.activeSelf != shown) glints[i].gameObject.SetActive(shown);
                if (shown) {
                    glints[i].localScale = Vector3.one * Arc(life);
                    // Faces the camera, turning 70 degrees over its life.
                    if (Camera.main) glints[i].rotation = Camera.main.transform.rotation * Quaternion.Euler(0, 0, 70f * life);
                }
            }
        }

        IEnumerator Thank() {
            yield return Over(0.7f, t => { _rub = 0.5f * Arc(t); _perk = Arc(t); });
            _rub = _perk = 0f;
            Say(Safe);
            yield return Wait(0.5f);
        }

        /// <summary>
        /// Sets a still look by name for a posed shot: every weight is zeroed first, so an unknown
        /// name gives the plain pose.
        /// </summary>
        public void Strike(string look) {
            Learn();
            _stride = _walking = _lookUp = _quiver = _flat = _rub = _startle = _duck = _perk = 0f;
            if (look == "worried") { _lookUp = 0.5f; _quiver = 1f; _duck = 1f; }
            else if (look == "flat") _flat = 1f;
            else if (look == "glad") { _lookUp = 0.3f; _perk = 1f; }
            Pose();
        }

        void Learn() {
            // Runs only once, so the rest poses come from the first call. head must be set by
            // then.
            if (_spineRest != null) return;
            _spineRest = RestOf(spine);
            _antennaRest = RestOf(antennae);
            _tailRest = RestOf(tails);
            _headRest = head.localRotation;
            _eyeRest = new Vector3[eyes.Length];
            for (var i = 0; i < eyes.Length; i++) _eyeRest[i] = eyes[i].localScale;
            if (spine.Length > 0) _chestRest = spine[0].localPosition;
            if (flake) _flakeSize = flake.transform.localScale;
            if (roof) _plain = roof.sharedMaterial;
            if (drop) { _dropRest = drop.localPosition; _dropSize = drop.localScale; }
            if (wet) _wetScale = wet.localScale;
        }

        public override void Pose() {                   // A file of segments, each hanging from the one in front
            Learn();
            for (var i = 0; i < spine.Length; i++) {     // so one wave runs down him.
                // Each segment lags the one in front by 0.75 radians, so as _stride grows the
                // crest of the wave travels back along him. The walking sway is up to 9 degrees,
                // plus a 1.5-degree idle sway on the clock.
                float wave = Mathf.Sin(_stride * 6f - i * 0.75f) * 9f * _walking + Mathf.Sin(Clock * 1.3f - i * 0.6f) * 1.5f;
                // Only the first segment pitches. For example, full look-up and full startle give
                // -7 - 8 = -15 degrees.
                spine[i].localRotation = _spineRest[i] * Quaternion.Euler(i == 0 ? -7f * _lookUp + 5f * _flat - 8f * _startle : 0f, wave, 0f);
            }
            if (spine.Length > 0) {
                spine[0].localScale = new Vector3(1f + 0.22f * _flat, 1f - 0.3f * _flat, 1f);   // He flattens himself against the paper.
                spine[0].localPosition = _chestRest + Vector3.up * (0.13f * Arc(_startle));       // and humps up when startled.
            }
            head.localRotation = _headRest * Quaternion.Euler(
                -34f * _lookUp - 14f * _startle + 16f * _rub * Mathf.Sin(Clock * 15f), 12f * _rub * Mathf.Cos(Clock * 15f), 0f);
            for (var i = 0; i < antennae.Length; i++) {
                float side = i == 0 ? -1f : 1f;
                float flutter = Mathf.Sin(Clock * 31f + i * 1.7f) * 7f * Mathf.Max(_quiver, _startle);
                // The antennae only swing forward while he ducks under the roof, and perking
                // cancels this. The first is mirrored to the other side.
                var forward = (24f + 38f * _lookUp) * _duck * (1f - _perk);
                var aside = 46f * _perk + 18f * _startle * (1f - _duck);
                var swing = Quaternion.Euler(forward - aside, side * (14f * _perk - 12f * _duck * (1f - _perk)), 0f);
                antennae[i].localRotation = swing * _antennaRest[i] * Quaternion.Euler(
                    Mathf.Sin(Clock * 2.4f + i * 2f) * 8f + flutter, Mathf.Sin(Clock * 1.9f + i) * 10f + flutter, 0f);
            }
            for (var i = 0; i < tails.Length; i++)       // His tail trails behind, swaying a little on its own.
                tails[i].localRotation = _tailRest[i] * Quaternion.Euler(
                    Mathf.Sin(Clock * 2.2f + i) * 5f, Mathf.Sin(_stride * 6f - 5f) * 12f * _walking + Mathf.Sin(Clock * 1.7f + i * 2f) * 4f, 0f);
            // Outside play mode the feet are only stood in place.
            if (Application.isPlaying) gait.Walk(transform, Time.deltaTime);
            else gait.Stand(transform);

            // Eye height is Blink() scaled up by his state: full quiver, startle and perk together
            // make 1.8 times.
            var blinks = Blink() * (1f + 0.3f * _quiver + 0.35f * _startle + 0.15f * _perk);
            for (var i = 0; i < eyes.Length; i++) eyes[i].localScale = Vector3.Scale(_eyeRest[i], new Vector3(1f, blinks, 1f));
        }
    }
}
