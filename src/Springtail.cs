using System.Collections;
using UnityEngine;

namespace AntWorld
{
    /// A springtail who lives up on the deck and hops down to meet the ant when it comes near his landing place.
    /// He is a small creature with two antennae, six legs and a fork under his tail, which he springs with.
    ///
    /// Stage 0 is him as he was met, bare: now and then he looks himself over, he tries the cotton on as a
    /// moustache when the ant holds it up, and otherwise he tells the ant his trouble. Stage 1 is him after the
    /// ant has given him the badge: he wears it, pushes his chip of cork off the deck for the ant, and from then
    /// on he salutes whenever they meet.
    public class Springtail : Creature
    {
        /// His stages: as met, and with the badge on.
        public const int Bare = 0;
        public const int Decorated = 1;

        // His lines: the badge lost, its glint in the strainer, and the proud salute.
        private const int Lost = 0;
        private const int Glint = 1;
        private const int Proud = 2;
        private const float HopTurn = 0.4f;
        private const float LandingRoom = 2.2f;

        [Header("His parts")]
        public Transform body;
        /// The fork under his tail that he springs with.
        [Tooltip("The fork under his tail that he springs with.")] public Transform spring;
        [Tooltip("His front legs, which do what arms do: left, right.")]
        public Transform[] arms = new Transform[0];
        public Transform[] legs = new Transform[0];
        public Transform[] antennae = new Transform[0];
        public Transform[] eyes = new Transform[0];
        /// The badge on his chest, and the tuft of cotton he tries on as a moustache. Hidden until then.
        [Tooltip("The badge on his chest, and the tuft of cotton he tries on as a moustache. Hidden until then.")]
        public GameObject badge;
        [Tooltip("The badge on his chest, and the tuft of cotton he tries on as a moustache. Hidden until then.")]
        public GameObject moustache;

        [Header("His places")]
        public Quaternion deckTurn = Quaternion.identity;
        public Quaternion floorTurn = Quaternion.identity;
        public Vector3 deckPlace;
        public Vector3 floorPlace;
        /// His seat on the deck, the chip of cork; where he stands to push it off, and where it lands.
        [Tooltip("His seat on the deck, the chip of cork; where he stands to push it off, and where it lands.")]
        public Transform cork;
        public Vector3 corkLands;
        /// He comes down to meet an ant that is this near his landing place, and goes back up when it is this far off.
        /// World units. Near enough that the ant's player sees who has come down: he is small.
        [Tooltip("He comes down to meet an ant that is this near his landing place, and goes back up when it is this far off. World units. Near enough that the ant's player sees who has come down: he is small.")]
        public float comesDown = 6f;
        public float goesUp = 16f;
        /// Down with the ant, he turns to it once it has gone this many degrees round him.
        [Tooltip("Down with the ant, he turns to it once it has gone this many degrees round him.")]
        public float turnsAt = 35f;

        /// <summary>
        /// Stage holds Decorated once the badge is pinned on, so he counts as content from then on,
        /// through every later restore.
        /// </summary>
        public override bool Content => Stage != Bare;
        public override bool Open => !Acting && down;
        protected override void Settle()
        {
            Learn();
            // Every mood is cleared so a restore never leaves him frozen mid-salute or mid-squat;
            // spin at -1 means no hop under way.
            squat = salute = chest = proud = air = habit = 0f;
            spin = -1f;
            stand = floorPlace;
            asked = 0;
            down = false;
            // Sad only while nothing has been done for him yet; once given the badge he starts out
            // neutral.
            sad = Stage == Bare ? 1f : 0f;
            // His home, whatever he was last doing.
            transform.SetPositionAndRotation(deckPlace, deckTurn);
            if (badge != null)     badge.SetActive(Stage != Bare);
            if (moustache != null) moustache.SetActive(false);
            // The chip is always on the deck, until the ant has bargained for it.
            if (cork != null)
            {
                // The cork goes back under its own parent at its learned world place, since
                // pushing it off moved it in world space.
                cork.SetParent(_corkHome, true);
                cork.SetPositionAndRotation(_corkPlace, _corkTurn);
                // The cork shows only while he is still bare; once traded it stays hidden.
                cork.gameObject.SetActive(Stage == Bare);
            }
        }

        /// He comes down from the deck when the ant is near his landing place, faces it once it has gone far
        /// enough round him, goes back up when it is far off again, and looks himself over now and then.
        protected override void Idle()
        {
            // In the middle of something else?
            if (Acting || ant == null) return;
            habit += Time.deltaTime;
            float distance = (ant.Centre - floorPlace).magnitude;
            // Comes down at comesDown but goes up only past goesUp, so an ant that lingers near
            // one edge does not make him hop up and down every frame.
            if (!down && distance < comesDown) { Act(ComeDown()); return; }
            // A turn-hop in progress is finished at once, so the hop up starts from a standing
            // pose.
            if (down && distance > goesUp)     { Land(); Act(GoUp()); return; }
            // Now and then on his own he looks himself over.
            if (down) Follow();
            // Sin times 3 minus 2 is above zero only when the sine tops two thirds, so he looks
            // himself over for short spells of each 7-second cycle, only while bare and not
            // turning.
            float looking = Stage == Bare && spin < 0f ? Mathf.Clamp01(Mathf.Sin(habit * 0.9f) * 3f - 2f) : 0f;
            chest = Mathf.MoveTowards(chest, looking, Time.deltaTime * 4f);
        }

        /// He meets the ant: the carried thing, or nothing.
        protected override void Meet(Interactor player, string offered)
        {
            // Any turn-hop is snapped to its end first, so the reply starts from a settled pose.
            Land();
            // The matter is settled between them now.
            if (Stage != Bare) { Act(SaluteAgain()); return; }
            // Off with it: the badge his, the cotton put on.
            if (offered == "badge")  { Act(PinItOn(player)); return; }
            if (offered == "cotton") { Act(TryMoustache()); return; }
            // Empty-handed, twice over: the second time he tells it again at length.
            asked++;
            // The first empty-handed meeting gives line 0; every later one gives line 1.
            Act(Lament(asked > 1 ? Glint : Lost));
        }

        private int asked;
        private bool down;
        private float squat, salute, sad, chest, proud, air;

        /// After the ant and facing it while it stays near.
        private void Follow()
        {
            // With no turn under way, he checks whether a turn is worth starting; once started it
            // runs to the end even if the ant moves on.
            if (spin < 0f)
            {
                // Aiming where the ant is now, and turning only when that means anything.
                Vector3 toAnt = Vector3.ProjectOnPlane(ant.Centre - stand, Vector3.up);
                // Under 0.2 units flat distance, the direction to the ant is too unsteady to aim
                // at.
                if (toAnt.sqrMagnitude < 0.04f) return;
                Quaternion face = Quaternion.LookRotation(toAnt.normalized, Vector3.up);
                if (Quaternion.Angle(transform.rotation, face) < turnsAt) return;
                spin = 0f;
                spinFrom = transform.rotation;
                spinTo = face;
            }
            // One turn-hop lasts HopTurn seconds: spin runs from 0 to 1, with crouch in the first
            // quarter, the arc over the middle half, and settling in the last quarter.
            spin += Time.deltaTime / HopTurn;
            float flip = Mathf.Clamp01((spin - 0.25f) / 0.5f);
            float settle = Mathf.Clamp01((spin - 0.75f) / 0.25f);
            squat = spin < 0.25f ? spin / 0.25f
                  : spin < 0.75f ? 1f - Mathf.Clamp01(flip * 4f)
                  : 0.6f * Arc(settle);
            air = spin < 0.75f ? Arc(flip) : 0f;
            transform.SetPositionAndRotation(stand + Vector3.up * (0.34f * Arc(flip)), Quaternion.Slerp(spinFrom, spinTo, Smooth(flip)));
            if (spin >= 1f) Land();
        }
        /// Down on all fours, and not mid-hop.
        private void Land()
        {
            // Only a turn-hop in progress is finished here; with none under way nothing moves.
            if (spin < 0f) return;
            spin = -1f;
            squat = air = 0f;
            transform.SetPositionAndRotation(stand, spinTo);
        }

        /// Where he lands: the given place, or, if the ant stands too near it, the point that far from the ant
        /// on the same side.
        private Vector3 Beside(Vector3 place, float room)
        {
            if (ant == null) return place;
            Vector3 from = Vector3.ProjectOnPlane(place - ant.Centre, Vector3.up);
            // Room is measured flat, so height differences between the place and the ant do not
            // count.
            if (from.magnitude >= room) return place;
            Vector3 away = Vector3.ProjectOnPlane(floorPlace - deckPlace, Vector3.up);
            // If the ant stands right on the place, he goes out the way from the deck to the
            // floor, and failing that along world forward.
            Vector3 direction = from.sqrMagnitude > 0.01f ? from.normalized : away.sqrMagnitude > 0.01f ? away.normalized : Vector3.forward;
            Vector3 beside = ant.Centre + direction * room;
            beside.y = place.y;
            return beside;
        }

        /// The way he would turn to face `point` from where he stands, in the plane of his place.
        private static Quaternion Towards(Vector3 point, Vector3 from, Quaternion otherwise)
        {
            Vector3 toward = Vector3.ProjectOnPlane(point - from, Vector3.up);
            return toward.sqrMagnitude > 0.01f ? Quaternion.LookRotation(toward.normalized, Vector3.up) : otherwise;
        }

        private Quaternion spinFrom, spinTo;
        private Vector3 stand;
        private float spin = -1f;

        /// He hops to a place: a crouch, up in an arc while his body twists the way, and down on all fours once
        /// he has landed.
        private IEnumerator HopTo(Vector3 to, Quaternion turn, float height = 1.2f + 0.4f, float seconds = 0.5f)
        {
            yield return Over(0.14f, t => squat = t);
            Vector3 from = transform.position;
            Quaternion fromTurn = transform.rotation;
            // The arc tops out height above the higher end, so a hop up to the deck still clears
            // it.
            float top = Mathf.Max(from.y, to.y) + height;
            yield return Over(seconds, t =>
            {
                squat = 1f - Mathf.Clamp01(t * 6f);
                air = Arc(t);
                Vector3 place = Vector3.Lerp(from, to, t);
                // Two nested lerps give a quadratic curve that passes from, top, and to: half way
                // through it is a quarter of each end plus half of top.
                place.y = Mathf.Lerp(Mathf.Lerp(from.y, top, t), Mathf.Lerp(top, to.y, t), t);
                transform.SetPositionAndRotation(place, Quaternion.Slerp(fromTurn, turn, Smooth(t)));
            });
            air = 0f;
            yield return Over(0.2f, t => squat = 0.8f * Arc(t));
            squat = 0f;
        }

        /// He turns where he sits towards a point, with a quick hop if it is far round.
        private IEnumerator Face(Vector3 point)
        {
            Quaternion turn = Towards(point, transform.position, transform.rotation);
            // Small turns are done on the spot; larger ones get a short hop in place, 0.5 high
            // over 0.24 seconds.
            if (Quaternion.Angle(transform.rotation, turn) < 12f) yield return TurnTo(turn);
            else yield return HopTo(transform.position, turn, 0.5f, 0.24f);
        }

        /// He comes down beside the ant and salutes, and while he is bare he looks himself over.
        private IEnumerator ComeDown()
        {
            chest = 0f;
            stand = Beside(floorPlace, LandingRoom);
            // He lands facing the ant, or with floorTurn if the ant is right on his landing point.
            yield return HopTo(stand, Towards(ant.Centre, stand, floorTurn));
            down = true;
            yield return Over(0.25f, t => salute = t);
            yield return Wait(0.8f);
            yield return Over(0.25f, t => salute = 1f - t);
            if (Stage != Bare) yield break;
            // Habit: looking himself over.
            yield return Over(0.3f, t => chest = t);
            yield return Wait(0.9f);
            yield return Over(0.3f, t => chest = 1f - t);
        }

        /// He goes back up to the deck once the ant has gone away.
        private IEnumerator GoUp()
        {
            // He is marked not down before the hop, so Open stays false and Idle does not send him
            // down again mid-hop.
            down = false;
            yield return HopTo(deckPlace, deckTurn);
        }

        /// He turns to the ant, arms folded, and says his piece: the short one, or at length the second time.
        private IEnumerator Lament(int words)
        {
            yield return Face(ant.Centre);
            yield return Over(0.3f, t => chest = Mathf.Max(chest, t));
            Say(words); yield return Wait(1.1f);
            yield return Over(0.3f, t => chest = 1f - t);
        }

        /// He puts the cotton up to his mouth, where the moustache goes, and salutes while it is there.
        /// And one word for it.
        private IEnumerator TryMoustache()
        {
            Hush();
            yield return Face(ant.Centre);
            if (moustache != null) moustache.SetActive(true);
            yield return Over(0.3f, t => { proud = t; sad = 1 - t; });
            yield return Over(0.25f, t => salute = t);
            yield return Wait(1.5f);
            yield return Over(0.25f, t => salute = 1 - t);
            yield return Over(0.3f, t => { proud = 1 - t; sad = t; });
            if (moustache != null) moustache.SetActive(false);
            Say(Lost); yield return Wait(0.6f);
        }

        /// He is given the badge: puts it on, salutes, pushes his cork off the deck to the ant, and comes down
        /// to it.
        private IEnumerator PinItOn(Interactor player)
        {
            Hush();
            yield return Face(ant.Centre);
            if (player.inventory != null)
            {
                player.inventory.Take("badge");
                player.inventory.Give("cork");
            }
            // Stage is set before any waiting, so a restore during the scene already has him
            // decorated.
            Stage = Decorated;
            if (badge != null) badge.SetActive(true);
            yield return Over(HopTurn, t => { chest = Arc(t); sad = 1 - t; proud = t; });
            chest = 0f;
            yield return Over(0.2f, t => salute = t);
            yield return Wait(1.0f);
            yield return Over(0.2f, t => salute = 1 - t);
            // A hop in place, LandingRoom high, takes him back up to the deck before he sees to
            // the cork.
            yield return HopTo(transform.position, transform.rotation, LandingRoom, 0.55f);
            // Off with his cork.
            if (cork != null)
            {
                // He stands behind the cork, facing the way it is to go.
                Vector3 way = Vector3.ProjectOnPlane(corkLands - cork.position, Vector3.up).normalized;
                // He stands one unit behind the cork, on the far side from where it will land.
                Vector3 stands = cork.position - way;
                stands.y = deckPlace.y;
                yield return HopTo(stands, Quaternion.LookRotation(way, Vector3.up));
                // Off and across in an arc, turning over on the way.
                Vector3 corkFrom = cork.position;
                // The cork lands at least 1.7 units from the ant, so it does not come down on it.
                Vector3 lands = Beside(corkLands, 1.7f);
                Quaternion fromTurn = cork.rotation;
                float top = corkFrom.y + 0.7f;
                yield return Over(0.2f, t => squat = Arc(t));
                yield return Over(0.75f, t =>
                {
                    Vector3 place = Vector3.Lerp(corkFrom, lands, t);
                    place.y = Mathf.Lerp(Mathf.Lerp(corkFrom.y, top, t), Mathf.Lerp(top, lands.y, t), t);
                    // Over the flight it turns once fully about x and 140 degrees about z.
                    cork.SetPositionAndRotation(place, fromTurn * Quaternion.Euler(360f * t, 0f, 140f * t));
                });
                yield return Wait(0.25f);
            }
            // Down to meet it where it stands now.
            stand = Beside(floorPlace, LandingRoom);
            yield return HopTo(stand, Towards(ant.Centre, stand, floorTurn));
            down = true;
            // The cork on the floor is hidden the moment he lands, as the ant now holds it in its
            // inventory.
            if (cork != null) cork.gameObject.SetActive(false);
            player.Show("cork");
            yield return Over(0.2f, t => salute = t);
            Say(Proud); yield return Wait(1.2f);
            yield return Over(0.2f, t => salute = 1 - t);
        }

        /// He was honoured one day and is found again: a salute and a word.
        private IEnumerator SaluteAgain()
        {
            yield return Face(ant.Centre);
            yield return Over(0.2f, t => salute = t);
            Say(Proud); yield return Wait(1f);
            yield return Over(0.2f, t => salute = 1 - t);
        }

        /// Stands him still in a look: "proud" with the badge on and saluting, "bare" downcast, anything else
        /// plain.
        public void Strike(string look)
        {
            // Every mood is cleared before the look is set, so nothing carries over from before.
            Learn(); squat = salute = sad = chest = proud = air = 0;
            if (badge != null) badge.SetActive(look == "proud");
            if (look == "proud") { proud = salute = 1; }
            else if (look == "bare") sad = 0.75f;
            Pose();
        }

        private float habit;                                         // for looking himself over on the deck
        private Quaternion[] _armRest, _legRest, _antennaRest;
        private Quaternion _headRest, _springRest, _bodyTurn;
        private Vector3 _bodyRest;

        private Vector3 _corkPlace;                                  // and his seat on the deck, so he can start again
        private Quaternion _corkTurn;
        private Vector3[] _eyeRest;
        private Transform _corkHome;

        private void Learn()
        {
            // Rest poses are learned once, the first time, so later calls never take a posed limb
            // as its rest.
            if (_armRest != null) return;
            _armRest = RestOf(arms);
            _legRest = RestOf(legs);
            _antennaRest = RestOf(antennae);
            _headRest = head.localRotation;
            _springRest = spring != null ? spring.localRotation : Quaternion.identity;
            _bodyRest = body.localPosition;
            _bodyTurn = body.localRotation;
            _eyeRest = new Vector3[eyes.Length];
            for (int i = 0; i < eyes.Length; i++) _eyeRest[i] = eyes[i].localScale;
            // The cork's world place is kept for Settle, which puts it back there after it was
            // pushed off.
            if (cork != null) { _corkHome = cork.parent; _corkPlace = cork.position; _corkTurn = cork.rotation; }
        }

        /// His pose from his moods: squatting, in the air, saluting, sad, proud and looking himself over, with
        /// breathing and blinking.
        public override void Pose()
        {
            Learn();
            float breath = Mathf.Sin(Clock * 2.2f) * 0.012f;
            body.localPosition = _bodyRest + Vector3.up * (breath - 0.14f * squat - 0.05f * sad + 0.04f * proud);
            body.localRotation = _bodyTurn * Quaternion.Euler(16f * sad - 12 * proud + 14 * squat - 18 * air, 0, 0);
            body.localScale = new Vector3(1 + 0.12f * squat, 1 - 0.18f * squat + 0.1f * air, 1 + 0.12f * squat);
            head.localRotation = _headRest * Quaternion.Euler(22 * sad - 12 * proud, Mathf.Sin(Clock * 0.8f) * 8f * (1 - salute), 0);
            for (int i = 0; i < arms.Length; i++)
            {
                // Only the second front leg salutes; the chest mood folds both, and fades as the
                // salute rises.
                float side = i == 0 ? -1 : 1, raised = i == 1 ? salute : 0;
                arms[i].localRotation = _armRest[i] * Quaternion.Euler(-130f * raised - 62 * chest * (1f - raised) + 20 * air, -side * (38f * raised + 46 * chest * (1f - raised)), 0);
            }
            for (int i = 0; i < legs.Length; i++) legs[i].localRotation = _legRest[i] * Quaternion.Euler(22 * squat - 30 * air, 0, 0);
            for (int i = 0; i < antennae.Length; i++) antennae[i].localRotation = _antennaRest[i] * Quaternion.Euler(Mathf.Sin(Clock * 2.3f + i * 2) * 8f + 34 * sad - 14 * proud, Mathf.Sin(Clock * 1.7f + i) * 8f, 0);
            if (spring != null) spring.localRotation = _springRest * Quaternion.Euler(-70 * air + 16 * squat, 0, 0);
            // Sad narrows the eyes by up to 35 percent and proud widens them by 15.
            float open = Blink() * (1f - 0.35f * sad + 0.15f * proud);
            for (int i = 0; i < eyes.Length; i++) eyes[i].localScale = Vector3.Scale(_eyeRest[i], new Vector3(1, open, 1));
        }
    }
}
