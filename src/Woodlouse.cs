using System.Collections;
using UnityEngine;

namespace AntWorld
{
    /// <summary>The woodlouse by the door seal. After a drink from a clean swab he lifts the seal,
    /// and with the cork as a wedge he props it open for the player.</summary>
    public class Woodlouse : Creature
    {
        // Stage: how far he has got with the seal
        public const int Resting = 0, Asked = 1, Ready = 2, Holding = 3, WayOpen = 4;

        // What he talks about
        const int Want = 0, Plan = 1, Drop = 2, Duck = 3;

        // Content once the way is open
        public override bool Content { get { return Stage >= WayOpen; } }

        [Tooltip("The plates of his armour, from the head end to the tail.")]
        public Transform[] plates = new Transform[0];
        public Transform[] antennae = new Transform[0];
        [Tooltip("His first pair of legs, which do what arms do: left, right.")]
        public Transform[] arms = new Transform[0];
        [Header("His parts")]
        [Tooltip("Everything above his feet.")]
        public Transform body;
        [Tooltip("The six pairs he walks on. Each foot stands while he passes over it and steps on when its turn comes: he does not slide.")]
        public Gait gait = new Gait();
        public Transform[] eyes = new Transform[0];
        [Tooltip("A puff of cotton fluff that he coughs out. Hidden until then.")]
        public Transform fluff;
        public float bodyHeight = 0.5f;

        [Header("His places")]
        public Vector3 restPlace;
        public Quaternion restTurn = Quaternion.identity;
        [Tooltip("The way from the slipper to the door, point by point; the last is where he stands in front of the seal.")]
        public Vector3[] way = new Vector3[0];
        [Tooltip("Under the loose corner, where he lifts.")]
        public Vector3 underSeal;
        public Quaternion sealTurn = Quaternion.identity;
        [Tooltip("Beside the opening, where he stands once it is propped up.")]
        public Vector3 aside;
        public Quaternion asideTurn = Quaternion.identity;
        public DoorSeal seal;
        public float walkSpeed = 4.6f;

        Quaternion[] _plateRest, _antennaRest, _armRest;
        Quaternion _headRest;
        Vector3[] _eyeRest;

        /// <summary>
        /// With no way set, the seal spot is wherever he stands now, so the walks towards it do not
        /// move him.
        /// </summary>
        Vector3 AtSeal { get { return way.Length == 0 ? transform.position : way[way.Length - 1]; } }

        protected override void Settle()
        {
            // Every pose value goes back to zero, so no gesture carries over from before the
            // reset.
            _stride = _walking = _rear = _strain = _brow = _sip = _stretch = _wave = _nap = _cough = _shake = 0f;
            _asked = 0;
            if (fluff != null) fluff.gameObject.SetActive(false);

            // Holding only lasts while he is under the seal, so after a reset he starts from Ready
            // again, standing in front of it.
            if (Stage == Holding) Stage = Ready;
            // Each stage has one place to stand; below Ready he is back at rest and asleep, so the
            // next meeting has to rouse him first.
            if (Stage >= WayOpen)
                transform.SetPositionAndRotation(aside, asideTurn);
            else if (Stage == Ready)
                transform.SetPositionAndRotation(AtSeal, sealTurn);
            else
            {
                transform.SetPositionAndRotation(restPlace, restTurn);
                _nap = 1f;
            }
        }

        protected override void Idle() { _walking = Mathf.MoveTowards(_walking, 0f, Time.deltaTime * 5f); }

        protected override void Meet(Interactor player, string offered)
        {
            // The stages are checked from the highest down. Once he is holding or has the way
            // open, an offered item only matters for the cork while he holds.
            if (Stage == WayOpen)
            {
                Act(PointTheWay(player));
                return;
            }

            if (Stage == Holding)
            {
                if (offered == "cork") Act(LetDown(player));
                else Say(Plan, 1);
                return;
            }

            if (Stage == Ready)
            {
                Act(Lift());
                return;
            }

            // A clean swab he drinks from, and then he is ready to lift the seal
            if (offered == "swab" && Swab.State == Swab.Wet)
            {
                Act(Drink(player));
                return;
            }

            // Any other swab, the cotton or the fringe he tastes and turns down
            if (offered == "swab" || offered == "cotton" || offered == "fringe")
            {
                // Only a swab in state 2 is shaken off. The cotton, the fringe and a used swab all
                // make him cough up fluff.
                Act(TryIt(player, offered == "swab" && Swab.State == Swab.Dirty));
                return;
            }

            // The first time he shows what he wants; after that he only says it again
            if (Stage == Resting)
                Act(ShowWhatHeWants(player));
            else
                Act(SayAgain(player, offered.Length > 0));
        }

        /// <summary>From the choice at the door: turn around, go back, show what he wants.</summary>
        public void Summon(Interactor player)
        {
            // This does nothing while another act is running, so it cannot start a second walk on
            // top of the first.
            if (!Acting && Stage == Resting && story != null)
                Act(ShowWhatHeWants(player));
        }

        /// <summary>Let the cork be the wedge: he lifts the door and stands it open.</summary>
        public void Wedge(Interactor player) { if (!Acting && Stage == Holding) Act(LetDown(player)); }

        /// <summary>Raise or lower the looking hand, to be there while the door shuts on him.</summary>
        public void WaveGoodbye(bool waving)
        {
            // Waving in goes from 0 to 1 over 0.35 s and waving out goes from 1 to 0. Nothing
            // stops the coroutine, so calling it twice quickly makes both write to _wave.
            StartCoroutine(Over(0.35f, t => _wave = waving ? t : 1f - t));
        }

        // How far he has walked, which drives the plates and antennae
        float _stride, _walking;

        /// <summary>
        /// Stride keeps adding up, so the plates keep rippling in step. _walking jumps to 1 and
        /// Idle lowers it at 5 per second, about 0.2 s to stop.
        /// </summary>
        void Stepped(float distance) { _stride += distance; _walking = 1f; }

        float _rear, _strain, _brow, _sip, _stretch, _wave, _nap, _cough, _shake;
        int _asked;

        IEnumerator Rouse()
        {
            float from = _nap;
            // The starting nap is captured, so a half-closed nap eases out from where it was
            // instead of jumping to 1 first.
            if (from > 0f) yield return Over(0.35f, t => _nap = from * (1f - t));
        }

        IEnumerator WalkWay(bool home)
        {
            if (!home)
                foreach (Vector3 point in way) yield return WalkTo(point, walkSpeed, Stepped);
            else
            {
                // Going home walks the way back from the second-to-last point, since the last
                // point is the one he is standing on, and then goes on to restPlace.
                for (int i = way.Length - 2; i >= 0; i--) yield return WalkTo(way[i], walkSpeed, Stepped);
                yield return WalkTo(restPlace, walkSpeed, Stepped);
            }
        }

        // --- what he wants, and the ways he answers the wrong things

        IEnumerator ShowWhatHeWants(Interactor player)
        {
            Stage = Asked;
            yield return Rouse();
            yield return WalkWay(false);
            yield return TurnTo(sealTurn);
            // He stops 55% of the way from the front of the seal to under it: near enough to lift
            // the corner, but still short of the lifting spot.
            Vector3 nearSeal = Vector3.Lerp(AtSeal, underSeal, 0.55f);
            yield return WalkTo(nearSeal, walkSpeed * 0.5f, Stepped);

            // Lift it a little, to show the space is there
            if (seal != null) seal.LiftTo(seal.tryAngle, 0.7f);
            yield return Over(0.7f, t => { _rear = 0.4f * t; _strain = t; });
            yield return Wait(0.8f);
            if (seal != null) seal.LiftTo(seal.restAngle, 0.3f);
            yield return Over(0.3f, t => { _rear = 0.4f * (1f - t); _strain = 1f - t; });

            yield return WalkTo(AtSeal, walkSpeed * 0.5f, Stepped, true);
            yield return TurnTo(player.Centre);
            yield return Over(0.35f, t => _brow = t);
            yield return Wait(0.9f);
            yield return Over(0.3f, t => _brow = 1f - t);
            Say(Want);
            yield return Wait(4.5f);

            yield return WalkWay(true);
            yield return TurnTo(restTurn);
            yield return Over(0.5f, t => _nap = t);
        }

        IEnumerator SayAgain(Interactor player, bool shake)
        {
            yield return Rouse();

            // Shown something he is not after, he shakes it off first
            if (shake)
            {
                yield return Over(0.5f, t => _shake = Arc(t));
                _shake = 0f;
            }
            _asked++;
            // The first asking uses the default line (-1) and every later one uses line 1. _asked
            // goes back to 0 on Settle.
            Say(Want, _asked > 1 ? 1 : -1);
            yield return Wait(1.2f);
        }

        IEnumerator TryIt(Interactor player, bool dirty)
        {
            yield return Rouse();
            yield return TurnTo(player.Centre);

            // Ducked to his feet for a taste: everything below a woodlouse's shell is feet,
            // so this costs him nothing but dignity. Something dirty he shakes off
            yield return Over(0.4f, t => _sip = Arc(t));
            _sip = 0f;
            if (dirty)
            {
                yield return Over(0.6f, t => _shake = Arc(t));
                _shake = 0f;
            }
            else
            {
                for (int i = 0; i < 2; i++)
                {
                    if (fluff != null) { fluff.gameObject.SetActive(true); fluff.localScale = Vector3.one; }
                    yield return Over(0.45f, t =>
                    {
                        _cough = Arc(t);
                        if (fluff == null) return;
                        fluff.localPosition = new Vector3(0f, 0.25f + 0.5f * Arc(t), 0.5f + 1.4f * t);
                        fluff.localScale = Vector3.one * Mathf.Lerp(0.5f, 1f, t) * (1f - t * t);
                    });
                }
                _cough = 0f;
                if (fluff != null) fluff.gameObject.SetActive(false);
            }

            // Done the same whatever it was: he turns it down
            Say(Drop);

            yield return Wait(1.5f);

            // Still at his rest place, he turns back the way he rests
            if (Stage < Ready && (transform.position - restPlace).sqrMagnitude < 0.5f)
                yield return TurnTo(restTurn);
        }

        IEnumerator Drink(Interactor player)
        {
            // Three sips, and the swab is used up
            yield return Rouse();
            yield return TurnTo(player.Centre);
            for (int i = 0; i < 3; i++)
            {
                yield return Over(0.42f, t => _sip = Arc(t));
            }
            _sip = 0f;
            Swab.State = Swab.Dry;
            yield return Over(0.9f, t => _stretch = Arc(t));
            _stretch = 0f;

            // Already at the seal, he need not walk the way there again
            bool already = (transform.position - AtSeal).sqrMagnitude < 1f;
            Stage = Ready;
            if (!already) yield return WalkWay(false);
            yield return TurnTo(sealTurn);
            yield return Wait(0.3f);
            Say(Plan);
        }

        IEnumerator Lift()
        {
            yield return TurnTo(sealTurn);
            yield return WalkTo(underSeal, walkSpeed * 0.45f, Stepped);

            // He holds it there all the while the player is putting something in the
            // space: if he let it go, it would be shut
            Stage = Holding;
            if (seal != null) seal.LiftTo(seal.liftedAngle, 0.9f);
            yield return Over(0.9f, t => { _rear = Smooth(t); _strain = 0.45f * t; });
            yield return Wait(0.4f);
            Say(Plan, 1);
        }

        IEnumerator LetDown(Interactor player)
        {
            // He says nothing while it goes in
            if (player.motion != null) player.motion.Nod(30f, 0.5f);
            yield return Wait(0.3f);
            if (player.inventory != null) player.inventory.Take("cork");
            if (seal != null) seal.PutWedge(true);
            // WayOpen is set as soon as the wedge is in, before he lowers himself, so Content is
            // true straight away.
            Stage = WayOpen;
            yield return Wait(0.5f);

            // Pushed the rest of the way up and wedged so it stays there
            if (seal != null) seal.LiftTo(seal.proppedAngle, 1f);
            yield return Over(1f, t => { _rear = 1f - Smooth(t); _strain = 0.45f * (1f - t); });

            yield return WalkTo(AtSeal, walkSpeed * 0.4f, Stepped, true);
            yield return WalkTo(aside, walkSpeed, Stepped);
            yield return TurnTo(asideTurn);
            yield return Over(0.35f, t => _wave = t);
            Say(Duck);
            yield return Wait(1.6f);
            yield return Over(0.35f, t => _wave = 1f - t);
        }

        // Once the way is open, he waves the player on through
        IEnumerator PointTheWay(Interactor player)
        {
            yield return Over(0.35f, t => _wave = t);
            Say(Duck);
            yield return Wait(1.2f);
            yield return Over(0.35f, t => _wave = 1f - t);
        }

        /// <summary>Hold a look for acceptance testing: "rest", "drink", "lift", "wave", "brow" or "glad".</summary>
        public void Strike(string look)
        {
            // Every value is cleared first, so each look shows only its own gesture.
            _stride = _walking = _rear = _strain = _brow = _sip = _stretch = _wave = _nap = _cough = _shake = 0f;
            if (look == "rest") _nap = 1f;
            else if (look == "drink") _sip = 0.7f;
            else if (look == "lift") _rear = 1f;
            else if (look == "wave") _wave = 1f;
            else if (look == "brow") _brow = 1f;
            else if (look == "glad") _rear = 0.7f;
            Pose();
        }

        public override void Pose()
        {
            // The rest rotations and eye scales are read once, on the first Pose, and every later
            // frame is built on top of them. If a part is added to plates, antennae, arms or eyes
            // after that, the rest arrays stop matching those lengths.
            if (_plateRest == null)
            {
                _plateRest = RestOf(plates);
                _antennaRest = RestOf(antennae);
                _armRest = RestOf(arms);
                _headRest = head.localRotation;
                _eyeRest = new Vector3[eyes.Length];
                for (int i = 0; i < eyes.Length; i++) _eyeRest[i] = eyes[i].localScale;
            }

            // Shaking while he strains
            float jitter = _strain * Mathf.Sin(Clock * 38f);
            // A slow breath
            float rise = Mathf.Sin(Clock * 1.7f) * 0.012f;

            // The gait's step drives the sway of the body and the swing of the arms
            float phase = gait.Step * Mathf.PI * 2f;
            // Sway, bob and arm swing are multiplied by Going, so they stop when the feet stop.
            float stepping = gait.Going;

            // Walking rocks it as it goes, the way a body rocks on feet that fall and
            // lift in turn; rearing tips it back
            body.localPosition = new Vector3(0f, bodyHeight * (1f - 0.12f * _nap) + rise + Mathf.Sin(phase * 2f) * 0.012f * stepping, 0f);
            body.localRotation = Quaternion.Euler(-_rear * 21f + jitter * 0.6f,
                _shake * Mathf.Sin(Clock * 21f) * 10f + Mathf.Cos(phase) * 1.5f * stepping,
                jitter * 1.4f + Mathf.Sin(phase) * 2.2f * stepping);
            body.localScale = new Vector3(1f, 1f, 1f + 0.16f * _stretch);

            for (int i = 0; i < plates.Length; i++)
            {
                plates[i].localRotation = _plateRest[i] *
                    Quaternion.Euler(Mathf.Sin(_stride * 3.2f - i * 0.8f) * 5f * _walking, 0f, 0f);
            }

            head.localRotation = _headRest *
                Quaternion.Euler(_nap * 12f - _rear * 14f + _sip * 24f - _cough * 30f, 0f, 0f);

            for (int i = 0; i < antennae.Length; i++)
            {
                antennae[i].localRotation = _antennaRest[i] *
                    Quaternion.Euler(
                        Mathf.Sin(Clock * (2.6f + _walking * 7f) + i * 2f) * 11f + _nap * 28f,
                        Mathf.Sin(Clock * 2.1f + i) * 9f, 0f);
            }

            // Left arm: up to the brow, and to wave. The rest: a walk, and a wave
            for (int i = 0; i < arms.Length; i++)
            {
                // Adding π for i > 0 makes the right arm swing opposite to the left.
                float swing = Mathf.Sin(phase + i * Mathf.PI) * 16f * stepping;
                Quaternion gesture = i == 0
                    ? Quaternion.Euler(swing * (1f - _brow) - _brow * (108f + Mathf.Sin(Clock * 13f) * 13f) - _wave * 112f,
                        _wave * Mathf.Sin(Clock * 9f) * 30f, 0f)
                    : Quaternion.Euler(swing - _wave * 112f, _wave * Mathf.Sin(Clock * 9f + 2f) * 30f, 0f);
                arms[i].localRotation = _armRest[i] * gesture;
            }

            // In play mode the feet step on with time. In the editor they are only planted, so
            // Pose can run without time passing.
            if (Application.isPlaying)
                gait.Walk(transform, Time.deltaTime);
            else
                gait.Stand(transform);

            // Full nap shuts the eyes to 32%, and straining widens them by up to 25%.
            float open = Mathf.Lerp(1f, 0.32f, _nap) * Blink() * (1f + 0.25f * _strain);
            for (int i = 0; i < eyes.Length; i++)
                eyes[i].localScale = Vector3.Scale(_eyeRest[i], new Vector3(1f, open, 1f));
        }
    }
}
