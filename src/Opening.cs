using UnityEngine;

namespace AntWorld
{
    /// <summary>The opening film: a run of cards on the menu's canvas over a dark ground, each fading in and out
    /// in turn, over <see cref="duration"/> seconds. When the last card has gone, GameFlow takes over again.
    /// Esc, Start or B skip it: GameFlow reads those and calls Skip.</summary>
    public class Opening : MonoBehaviour
    {
        public GameFlow flow;

        [Tooltip("The film's whole screen: its dark ground, with the cards on it.")]
        public CanvasGroup screen;

        [Tooltip("The cards, in the order they are shown. Each has an equal share of the film.")]
        public CanvasGroup[] cards = new CanvasGroup[0];

        [Tooltip("Seconds: the whole film.")]
        public float duration = 24f;

        [Tooltip("Seconds: how long a card takes to come and to go, and how long the ground takes to leave once the film is over.")]
        public float fade = 0.8f, leave = 0.5f;

        bool _replay, _held;

        public bool Playing { get; private set; }

        /// <summary>Seconds into the film.</summary>
        public float Elapsed { get; private set; }

        void Awake()
        {
            screen.alpha = 0f;
            screen.blocksRaycasts = false;
            Draw();
        }

        /// <param name="replay">True when watched again from the menu, which it then goes back to.</param>
        public void Play(bool replay)
        {
            _replay = replay;
            _held = false;
            Elapsed = 0f;
            Playing = true;
            screen.alpha = 1f;
            screen.blocksRaycasts = true;
            Draw();
        }

        /// <summary>Ends the film now.</summary>
        public void Skip()
        {
            if (Playing) Finish();
        }

        /// <summary>Holds the film still at that many seconds in, for a picture of it.</summary>
        public void HoldAt(float seconds)
        {
            _held = true;
            Elapsed = Mathf.Clamp(seconds, 0f, duration);
            Draw();
        }

        void Update()
        {
            if (Playing)
            {
                // A step is capped at 0.1 s, so a long frame cannot jump a card.
                if (!_held) Elapsed = Mathf.Min(Elapsed + Mathf.Min(Time.unscaledDeltaTime, 0.1f), duration);
                Draw();
                if (!_held && Elapsed >= duration) Finish();
            }
            else if (screen.alpha > 0f)
            {
                screen.alpha = Mathf.MoveTowards(screen.alpha, 0f, Time.unscaledDeltaTime / Mathf.Max(leave, 0.01f));
            }
        }

        void Draw()
        {
            float span = duration / Mathf.Max(cards.Length, 1);
            float f = Mathf.Max(fade, 0.01f);
            for (int i = 0; i < cards.Length; i++)
            {
                // Seconds into this card's share: it fades in at the start of it and out at the end.
                float t = Elapsed - i * span;
                cards[i].alpha = Mathf.Clamp01(Mathf.Min(t / f, (span - t) / f));
            }
        }

        void Finish()
        {
            Playing = false;
            _held = false;
            // The ground fades away over what comes next.
            screen.blocksRaycasts = false;
            if (flow != null) flow.FinishOpening(_replay);
        }
    }
}
