using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace AntWorld
{
    /// <summary>
    /// The softly popping-up question: one panel, two answers, with the screen behind it gone
    /// out of reach for the time it's out. Stands in over the whole screen, and there's only
    /// ever one of it, shared by whatever wants to ask.
    /// </summary>
    public class ConfirmScreen : MonoBehaviour
    {
        public CanvasGroup group;

        [Tooltip("The box with the question in it. It pops in.")]
        public RectTransform box;

        [Tooltip("Goes on with what was asked about.")]
        public Button yesButton;

        [Tooltip("Leaves things as they are. The chosen one when the question comes up.")]
        public Button noButton;

        [Tooltip("Seconds the box takes to pop in.")]
        public float popTime = 0.16f;

        public event Action Confirmed;
        public event Action Cancelled;

        public bool IsOpen { get; private set; }

        float _shown;

        void Awake()
        {
            yesButton.onClick.AddListener(Confirm);
            noButton.onClick.AddListener(Cancel);
            // Starts hidden and non-interactive whatever state the scene was saved in.
            Show(false);
        }

        public void Open()
        {
            Show(true);
            // Reset after Show so every opening replays the pop from the start.
            _shown = 0;
            Pop();

            // the chosen one when it comes up — pressing it again also leaves things as they are
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(noButton.gameObject);
        }

        public void Confirm()
        {
            // Closing first lets a handler open the panel again from inside the event.
            if (!IsOpen) return;
            Show(false);
            Confirmed?.Invoke();
        }

        public void Cancel()
        {
            if (!IsOpen) return;
            Show(false);
            Cancelled?.Invoke();
        }

        void Update()
        {
            if (!IsOpen) return;

            if (_shown < 1)
            {
                // Unscaled time lets the pop run while the game is paused; a step is capped at
                // 0.05 s so a frame hitch does not skip the animation, and popTime is kept from
                // being zero.
                _shown = Mathf.MoveTowards(_shown, 1, Mathf.Min(Time.unscaledDeltaTime, 0.05f) / Mathf.Max(popTime, 0.01f));
                Pop();
            }

            KeepOneChosen();
        }

        /// Neither answer stays chosen when the mouse goes off the question — one is always
        /// what a press will mean, and that's the one to leave things alone.
        void KeepOneChosen()
        {
            var system = EventSystem.current;
            if (system == null) return;

            var chosen = system.currentSelectedGameObject;
            if (chosen != yesButton.gameObject && chosen != noButton.gameObject)
                system.SetSelectedGameObject(noButton.gameObject);
        }

        void Pop()
        {
            // Fully opaque once 40% of the way through the pop, while the scale still eases.
            group.alpha = Mathf.Clamp01(_shown * 2.5f);
            // Unclamped so the OutBack overshoot can grow the box past full size before it
            // settles.
            float scale = Mathf.LerpUnclamped(0.86f, 1f, Ease.OutBack(_shown, 1.1f));
            box.localScale = new Vector3(scale, scale, 1);
        }

        void Show(bool visible)
        {
            IsOpen = visible;
            // Alpha is only zeroed on hide; on show Pop fades it in.
            if (!visible) group.alpha = 0;
            group.interactable = visible;
            group.blocksRaycasts = visible;
        }
    }
}
