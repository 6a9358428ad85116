using UnityEngine;
using UnityEngine.UI;

namespace AntWorld
{
    /// <summary>Where bubbles are shown, one at a time: hung over whoever says it and following them about the
    /// screen, or pinned to a place on it (a face on the map). It pops in, hangs a while and fades away.</summary>
    public class BubbleScreen : MonoBehaviour
    {
        [Tooltip("The area the bubble is placed in: it covers the screen.")]
        public RectTransform frame;

        [Header("The bubble")]
        [Tooltip("The cloud, a child of the frame. Its pivot is where it hangs from: the middle of its foot.")]
        public RectTransform panel;
        public CanvasGroup group;

        [Tooltip("The places for its pictures, in reading order. Those past the bubble's last picture are hidden.")]
        public Image[] slots = new Image[0];

        [Tooltip("How much larger the stressed picture is, and how much it beats.")]
        public float stressSize = 1.35f, stressBeat = 0.08f;

        [Header("Timing (seconds)")]
        public float popTime = 0.18f, fadeTime = 0.3f;

        [Tooltip("How long a said bubble hangs: this, and a little more for every picture in it. A pinned one hangs until it is hidden.")]
        public float hangTime = 2f, perPicture = 0.5f;

        /// <summary>The bubble on the screen (also while it fades away), else null; and whom it hangs over.</summary>
        public Bubble Showing { get; private set; }
        public Transform Speaker { get; private set; }

        Camera _camera;
        float _shown; // 0 gone, 1 fully there
        float _until; // when it starts to go, in unscaled time
        float _lift;
        bool _pinned, _seen;
        Vector2 _at; // where it hangs, in the frame
        readonly Vector3[] _corners = new Vector3[4];

        void Awake()
        {
            group.alpha = 0f;
            group.blocksRaycasts = false;
        }

        /// <summary>Hangs the bubble lift units over the speaker, for a while.</summary>
        public void Say(Transform speaker, Bubble bubble, float lift)
        {
            if (bubble == null) return;
            _pinned = false;
            _lift = lift;
            Speaker = speaker;
            Show(bubble, Time.unscaledTime + hangTime + perPicture * bubble.pictures.Length);
            Follow();
        }

        /// <summary>Shows the bubble at that place in the frame, until it is hidden.</summary>
        public void Pin(Vector2 at, Bubble bubble)
        {
            if (bubble == null) return;
            _pinned = _seen = true;
            _at = at;
            Speaker = null;
            Show(bubble, float.PositiveInfinity);
        }

        /// <summary>Lets the bubble go: it fades away.</summary>
        public void Hide()
        {
            _until = float.NegativeInfinity;
        }

        /// <summary>Takes the bubble away at once.</summary>
        public void Clear()
        {
            Showing = null;
            Speaker = null;
            _shown = 0f;
            group.alpha = 0f;
        }

        /// <summary>Whether that point of the world falls on the bubble as shown, or within margin of it.</summary>
        public bool Covers(Vector3 world, float margin)
        {
            Vector2 p;
            if (Showing == null || group.alpha <= 0f || !OnScreen(world, out p)) return false;
            panel.GetWorldCorners(_corners);
            Vector2 min = frame.InverseTransformPoint(_corners[0]);
            Vector2 max = frame.InverseTransformPoint(_corners[2]);
            return p.x >= min.x - margin && p.x <= max.x + margin && p.y >= min.y - margin && p.y <= max.y + margin;
        }

        void Show(Bubble bubble, float until)
        {
            // Another bubble pops in afresh; the same one again only hangs on longer.
            if (bubble != Showing) _shown = 0f;
            Showing = bubble;
            _until = until;
            for (int i = 0; i < slots.Length; i++)
            {
                bool used = i < bubble.pictures.Length && bubble.pictures[i] != null;
                slots[i].gameObject.SetActive(used);
                if (used) slots[i].sprite = bubble.pictures[i];
            }
        }

        void LateUpdate()
        {
            if (Showing == null) return;
            // A speaker that is gone takes its bubble with it, fading where it last was.
            if (!_pinned && Speaker == null) _until = float.NegativeInfinity;
            Follow();

            bool going = Time.unscaledTime >= _until;
            float step = Mathf.Min(Time.unscaledDeltaTime, 0.05f) / Mathf.Max(going ? fadeTime : popTime, 0.01f);
            _shown = Mathf.MoveTowards(_shown, going ? 0f : 1f, step);
            if (going && _shown <= 0f)
            {
                Clear();
                return;
            }

            // Off screen it is hidden, and comes back where the speaker comes back.
            group.alpha = _seen ? Mathf.Clamp01(_shown * 2f) : 0f;
            // anchoredPosition is measured from the point between the anchors, so the place is taken
            // relative to that.
            Vector2 anchor = frame.rect.min + Vector2.Scale(frame.rect.size, (panel.anchorMin + panel.anchorMax) * 0.5f);
            panel.anchoredPosition = _at - anchor;
            // It pops in with an overshoot and shrinks a little as it fades.
            float s = going ? Mathf.Lerp(0.8f, 1f, _shown) : Mathf.LerpUnclamped(0.6f, 1f, Ease.OutBack(_shown, 1.6f));
            panel.localScale = new Vector3(s, s, 1f);

            float beat = stressSize * (1f + stressBeat * Mathf.Sin(Time.unscaledTime * 7f));
            for (int i = 0; i < slots.Length; i++)
            {
                float size = i == Showing.stressed ? beat : 1f;
                slots[i].transform.localScale = new Vector3(size, size, 1f);
            }
        }

        // Keeps a said bubble over its speaker's head.
        void Follow()
        {
            if (_pinned || Speaker == null) return;
            Vector2 at;
            _seen = OnScreen(Speaker.position + Vector3.up * _lift, out at);
            if (_seen) _at = at;
        }

        bool OnScreen(Vector3 world, out Vector2 inFrame)
        {
            inFrame = default;
            if (_camera == null) _camera = Camera.main;
            if (_camera == null) return false;

            Vector3 sp = _camera.WorldToScreenPoint(world);
            if (sp.z <= 0f) return false; // behind the camera
            // The null camera is what a screen-space overlay canvas needs.
            return RectTransformUtility.ScreenPointToLocalPointInRectangle(frame, sp, null, out inFrame);
        }
    }
}
