using System.Collections;
using UnityEngine;

namespace AntWorld
{
    /// <summary>
    /// The first friend: a little black caterpillar, and lying on him a bristle.
    /// 
    /// Give him cotton or a fringe and he settles down to sleep at the ant's feet, and the bristle
    /// comes loose for the ant to keep. Offered anything else, he turns away and mutters.
    /// </summary>
    public class Caterpillar : Creature
    {
        /// <summary>
        /// Stage values; pillows[Stage - 1] is the pillow for each bed stage, so pillows must be
        /// ordered cotton, then fringe.
        /// </summary>
        public const int Awake = 0, OnCotton = 1, OnFringe = 2;

        [Header("His parts")]
        [Tooltip("The rings of his body, his head first. Each stands by itself, they are not hung one from the other.")]
        public Transform[] rings = new Transform[0];

        public Transform[] eyes = new Transform[0];

        [Tooltip("The bristle he lies on. It goes to the ant.")]
        public Transform bristle;

        [Tooltip("His pillow: of cotton, and of the mat's fibres. Hidden until he has one.")]
        public Transform[] pillows = new Transform[0];

        [Tooltip("A little burst at the place where the bristle pricks him. It pops up at the moment it does, facing whoever looks, and is gone again. Hidden otherwise.")]
        public Transform prick;

        /// <summary>
        /// Line indices passed to Say.
        /// </summary>
        const int Tired = 0, Fluff = 1, Asleep = 2;
        /// <summary>
        /// Length in seconds of one loop of the idle fidget.
        /// </summary>
        const float Round = 7.6f;

        float _settle, _startle, _grumble, _turn, _knead, _sleep, _habit, _pop;
        int _asked;

        Vector3[] _ringRest, _ringSize, _eyeRest;
        Quaternion[] _ringTurn;
        Vector3 _bristleRest, _pillowRest;

        public override bool Content { get { return Stage != Awake; } }

        protected override void Settle()
        {
            // Rest poses must be captured before any field is reset or any part is moved.
            Learn();

            _startle = _pop = _grumble = _turn = _knead = _habit = 0;
            _asked = 0;
            bool asleep = Stage != Awake;
            _settle = _sleep = asleep ? 1 : 0;

            bristle.gameObject.SetActive(!asleep);
            bristle.localPosition = _bristleRest; // where it is before the ant has it, wherever it was
            for (int i = 0; i < pillows.Length; i++)
            {
                // Shows only the pillow that matches the stage; with Awake (0) every pillow is
                // hidden.
                pillows[i].gameObject.SetActive(Stage == i + 1);
                pillows[i].localPosition = _pillowRest; // back in its place, at its own size
                pillows[i].localScale = Vector3.one;
            }
        }

        protected override void Idle()
        {
            if (Acting || Stage != Awake) return;
            _habit += Time.deltaTime;

            // His getting comfortable, over and over: roll down, prick himself on the bristle with
            // a shiver, turn about once, get comfortable again, turn the other way — and over.
            float p = (_habit % Round) / Round;

            // Loop phases: 0–0.28 roll down, 0.28–0.32 jolt up, 0.36–0.52 grumble, 0.52–0.68 turn,
            // 0.68–0.9 roll down, 0.9–0.94 jolt up. In 0.32–0.36 and after 0.94 Smooth is expected
            // to clamp to 1, leaving settle at 0.
            _settle = p < 0.28f ? Smooth(p / 0.28f)
                    : p < 0.36f ? 1f - Smooth((p - 0.28f) / 0.04f)
                    : p < 0.68f ? 0
                    : p < 0.9f ? Smooth((p - 0.68f) / 0.22f)
                    : 1f - Smooth((p - 0.9f) / 0.04f);

            // the bristle, from before it touches him and until he's settled
            float bristlePhase = p >= 0.28f && p < 0.36f ? (p - 0.28f) / 0.08f
                               : p >= 0.9f ? (p - 0.9f) / 0.1f : -1f;

            // The bristle phase runs 0 to 1 over each of the two prick windows, and is -1 outside
            // them.
            _startle = bristlePhase < 0 ? 0 : Arc(bristlePhase);

            // and the little burst, which pops up on the prick and clears again a moment later
            _pop = bristlePhase < 0 ? 0 : Ease.OutBack(bristlePhase * 7f, 1.4f) * (1f - Smooth((bristlePhase - 0.35f) / 0.5f));
            _grumble = p >= 0.36f && p < 0.52f ? Arc((p - 0.36f) / 0.16f) : 0;
            _turn = p >= 0.52f && p < 0.68f ? 360f * Smooth((p - 0.52f) / 0.16f) : 0;
        }

        protected override void Meet(Interactor player, string offered)
        {
            if (Stage != Awake) { Act(Stir()); return; } // he heard the ant too, but only half-asleep

            if (offered == "cotton") { Act(MakeBed(player, OnCotton)); return; }
            if (offered == "fringe") { Act(MakeBed(player, OnFringe)); return; }
            // Any item other than cotton or fringe counts as refused; an empty string means
            // nothing was offered.
            if (offered.Length > 0) { Act(TurnAway()); return; }

            _asked++;
            // the first time only asks; after that he says which he takes, thank you
            Say(_asked > 1 ? Fluff : Tired);
        }

        IEnumerator MakeBed(Interactor player, int stage)
        {
            if (player.inventory != null)
            {
                // Inventory changes are skipped when the player has none, but the bed is still
                // made and the bristle still shown.
                player.inventory.Take(stage == OnCotton ? "cotton" : "fringe");
                player.inventory.Give("bristle");
            }

            // Stage is set before the animation, so Content is true and Meet goes to Stir for the
            // whole sequence.
            Stage = stage;

            float settle = _settle;
            float turn = _turn;
            // Stage must be OnCotton or OnFringe here; any other value would index outside the
            // pillows array.
            Transform pillow = pillows[stage - 1];
            pillow.gameObject.SetActive(true);
            pillow.localPosition = _pillowRest + new Vector3(0, 0.1f, 0.75f); // a flake in front of him, not a boulder

            // getting it where he wants it, and a composed look about it
            yield return Over(0.3f, t => { _settle = settle * (1 - t); _turn = Mathf.LerpAngle(turn, 0, t); _startle = _pop = _grumble = 0; pillow.localScale = Vector3.one * Ease.OutBack(t, 1.4f); });
            // The shortest way back from past half a turn ends at a full 360, which Pose would apply
            // to every ring.
            _turn = 0;

            // and how he kneads it depends on what it's made of
            if (stage == OnCotton)
                yield return Over(1.7f, t => { _knead = Arc(t); pillow.localScale = new Vector3(1 + 0.12f * Mathf.Sin(Clock * 11), 1 - 0.12f * Mathf.Sin(Clock * 11), 1); });
            else
            {
                // the mat's fibres aren't like cotton — he eyes it, prods it, gets at it, turns with
                // it and stretches it up in front of him, taking his time about being pleased with it
                yield return Over(2.8f, t =>
                {
                    _knead = Arc(t);
                    _grumble = 0.7f * Arc(t);
                    _turn = 360f * Smooth(Mathf.Clamp01(t * 1.6f - 0.3f));
                    pillow.localScale = new Vector3(1 + 0.3f * Mathf.Sin(Clock * 7) * (1 - t),
                                                    1 + 0.5f * Mathf.Abs(Mathf.Sin(Clock * 5)) * (1 - t),
                                                    1 + 0.3f * Mathf.Cos(Clock * 6) * (1 - t));
                });
                // Reset after the fringe knead so the last turn frame does not stay as a full 360
                // that Pose would apply to every ring.
                _turn = 0;
            }
            _knead = _grumble = 0;
            pillow.localScale = Vector3.one;

            // where the pillow belongs, not where it was left
            Vector3 from = pillow.localPosition;
            yield return Over(0.5f, t => pillow.localPosition = Vector3.Lerp(from, _pillowRest, Smooth(t)));

            // and his head goes down into it
            yield return Over(0.9f, t => _settle = Smooth(t));
            yield return Over(0.8f, t => _sleep = t);

            // and, once things are comfortable, the bristle works loose and goes to the ant. He
            // doesn't snatch — he lifts and lets go, and it drifts off the few inches it has to go.
            yield return Over(0.6f, t => bristle.localPosition = _bristleRest + new Vector3(0, 0, 1.1f * Smooth(t)));
            // Hidden before player.Show, so the bristle is never on the caterpillar and shown to
            // the player at once.
            bristle.gameObject.SetActive(false);
            player.Show("bristle");

            Say(Asleep);
        }

        IEnumerator TurnAway()
        {
            float settle = _settle, startle = _startle;
            _pop = 0;
            yield return Over(0.3f, t => { _settle = settle * (1 - t); _startle = startle * (1 - t); });
            yield return Over(0.8f, t => { _grumble = Arc(t); _turn = 360f * Smooth(t); }); // turning about in his mat

            _turn = _grumble = 0;
            Say(Tired);

            // after a moment he takes up his fidgeting again, just where he lies back down
            // onto the bristle
            yield return Wait(0.6f);
            // 5.168 / Round = 0.68, the start of the second roll-down, so he picks up the loop
            // just before the second prick.
            _habit = 5.168f;
        }

        IEnumerator Stir()
        {
            yield return Over(0.4f, t => _sleep = 1 - 0.6f * t);
            Say(Asleep);
            yield return Wait(1.1f);
            yield return Over(0.6f, t => _sleep = 0.4f + 0.6f * t);
        }

        /// Holds him still in one of his named looks.
        public void Strike(string look)
        {
            Learn();
            // Clears every driver so only the named look shows; an unknown name gives the neutral
            // pose.
            _settle = _startle = _pop = _grumble = _turn = _knead = _sleep = 0;
            if (look == "poked") _startle = 1;
            else if (look == "down") _settle = 1;
            else if (look == "asleep") _settle = _sleep = 1; // curled down and out: asleep

            Pose();
        }

        void Learn()
        {
            // Rest values are captured only once, the first time; later calls keep them even after
            // the parts have been animated.
            if (_ringRest != null) return;

            _ringRest = new Vector3[rings.Length];
            _ringSize = new Vector3[rings.Length];
            _ringTurn = RestOf(rings);
            for (int i = 0; i < rings.Length; i++)
            {
                _ringRest[i] = rings[i].localPosition;
                _ringSize[i] = rings[i].localScale;
            }

            _eyeRest = new Vector3[eyes.Length];
            for (int i = 0; i < eyes.Length; i++) _eyeRest[i] = eyes[i].localScale;

            _bristleRest = bristle.localPosition;
            // All pillows share the rest position of the first one.
            _pillowRest = pillows.Length > 0 ? pillows[0].localPosition : Vector3.zero;
        }

        public override void Pose()
        {
            Learn();

            for (int i = 0; i < rings.Length; i++)
            {
                // the rings nearest his head move the most, the ones further back less and less
                float curl = Mathf.Clamp01(1 - i / 3.2f);
                float reach = (1 - _settle) * 0.34f * curl + _startle * 0.3f * curl + _knead * Mathf.Abs(Mathf.Sin(Clock * 11 + i)) * 0.16f * curl;
                float breath = Mathf.Sin(Clock * (1.9f - 0.7f * _sleep) - i * 0.5f) * (0.012f + 0.03f * _sleep);

                rings[i].localPosition = _ringRest[i] + new Vector3(0, reach + breath * 0.5f, 0);
                rings[i].localScale = _ringSize[i] * (1 + breath);
                // Pitch and yaw apply to the head ring only; the roll of each later ring lags the
                // turn by 22 degrees and is clamped to 0–360.
                var extra = Quaternion.Euler(i == 0 ? -30f * (1 - _settle) - 28f * _startle + _knead * Mathf.Sin(Clock * 11) * 12 : 0,
                         i == 0 ? _grumble * Mathf.Sin(Clock * 17) * 15 : 0,
                         Mathf.Clamp(_turn - i * 22, 0, 360));
                rings[i].localRotation = _ringTurn[i] * extra;
            }
            
            // The burst only shows in play mode, and only while the bristle is still on him.
            bool popping = Application.isPlaying && _pop > 0.01f && bristle.gameObject.activeSelf;
            bristle.localScale = new Vector3(1 + 0.45f * _pop, 1 + 0.45f * _pop, 1);

            if (prick != null)
            {
                // the rest of the time there is no burst at all, not one too small to see
                if (prick.gameObject.activeSelf != popping) prick.gameObject.SetActive(popping);
                if (popping)
                {
                    prick.localScale = Vector3.one * _pop;
                    if (Camera.main != null) prick.rotation = Camera.main.transform.rotation; // always towards whoever looks
                }
            }

            // The startle term is added after sleep, so a prick can open the eyes wider than rest;
            // the clamp keeps at least a sliver open.
            float open = Mathf.Lerp(1f, 0.22f, _settle * 0.8f) * (1 - _sleep) * Blink() + 0.35f * _startle;
            for (int i = 0; i < eyes.Length; i++)
                eyes[i].localScale = Vector3.Scale(_eyeRest[i], new Vector3(1, Mathf.Clamp(open, 0.06f, 1.25f), 1));
        }
    }
}
