using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AntWorld
{
    /// <summary>
    /// How the game is played, shown once at the very start, before the ant moves.
    /// The drawn key caps matter as much as the words: a key that is named and seen
    /// at once is how every other game teaches you to play.
    ///
    /// The menu holds this page too. It is the same screen, the same keys and the
    /// same button to close it, only told to say that nothing has begun yet.
    /// </summary>
    public class ControlsScreen : MonoBehaviour
    {
        public CanvasGroup group;
        public RectTransform box;
        public float popTime = 0.22f;

        public Button beginButton;
        public TMP_Text hint;

        public TMP_Text title;
        public TMP_Text beginLabel;

        /// <summary>What has to be pressed to begin, said where it is to be pressed.</summary>
        public const string KeysHint = "Click the button or press Enter";

        /// <summary>
        /// The screen that belongs to how the player is holding the game, one or the
        /// other, never both: an instruction for a button the player is not holding
        /// is a mistake made out loud.
        /// </summary>
        public GameObject keyboardPage;
        public GameObject controllerPage;

        public TMP_Text jumpKey;
        public TMP_Text runKey;
        /// <summary>The word for the same key, next to the key cap.</summary>
        public TMP_Text runHint;
        public TMP_Text crouchKey;
        public TMP_Text useKey;
        public TMP_Text inventoryKey;
        public TMP_Text mapKey;
        public TMP_Text menuKey;

        float _shown;
        float _canCloseAfter;
        bool _fromMenu;

        /// <summary>What the screen was last written for, so a button change can rewrite it.</summary>
        string _choose;

        /// <summary>Fires when the player dismisses the screen.</summary>
        public event System.Action Dismissed;

        public bool IsOpen { get; private set; }

        void Awake()
        {
            beginButton.onClick.AddListener(Close);
            // Starts hidden whatever the scene saved, and writes the keys once so the page is
            // right before its first Open.
            Show(false);
            UpdateControls();
        }

        void OnEnable() => Controls.Changed += UpdateControls;
        void OnDisable() => Controls.Changed -= UpdateControls;

        /// <param name="fromMenu">
        /// True when opened from the pause menu, where nothing has begun and closing
        /// it must return there rather than move the ant.
        /// </param>
        public void Open(bool fromMenu = false)
        {
            _fromMenu = fromMenu;
            Show(true);
            _shown = 0f;
            // Opening and closing can share one key press; for 0.3 unscaled seconds Close ignores
            // the button, so that press cannot shut the screen it just opened.
            _canCloseAfter = Time.unscaledTime + 0.3f; // do not swallow the key to start it
            Pop();
            UpdateControls();
            ChooseButton();
        }

        /// <summary>Shuts the screen, if it has been open long enough to have been read.</summary>
        public void Close()
        {
            // A press before _canCloseAfter is dropped rather than queued, so Dismissed fires only
            // once per real close.
            if (!IsOpen || Time.unscaledTime < _canCloseAfter) return;
            Show(false);
            Dismissed?.Invoke();
        }

        void Update()
        {
            if (!IsOpen) return;
            // The frame step is capped at 0.05 s, so a long first frame after a pause or a load
            // still shows the pop instead of skipping it; popTime is floored at 0.01 to avoid
            // dividing by zero.
            _shown = Mathf.MoveTowards(_shown, 1f, Mathf.Min(Time.unscaledDeltaTime, 0.05f) / Mathf.Max(popTime, 0.01f));
            Pop();

            // A controller can be picked up or put down while it is up, and the
            // words are not what the game is being played with.
            if (Controls.Pad && _choose != Controls.Choose) UpdateControls();

            // The controller has nothing to point at with: it picks from the
            // screen, and must always have something chosen to say which.
            if (EventSystem.current != null
                && EventSystem.current.currentSelectedGameObject != beginButton.gameObject)
            {
                ChooseButton();
            }
        }

        /// <summary>Always something selected, so the controller has a place to begin from.</summary>
        void ChooseButton()
        {
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(beginButton.gameObject);
        }

        void UpdateControls()
        {
            // Remembered so Update can tell when the controller's button names change and rewrite
            // the page only then.
            _choose = Controls.Choose;

            if (keyboardPage != null) keyboardPage.SetActive(!Controls.Pad);
            if (controllerPage != null) controllerPage.SetActive(Controls.Pad);

            if (title != null) title.text = _fromMenu ? "How to play" : "Your first steps";
            if (beginLabel != null) beginLabel.text = _fromMenu ? "Back to menu" : "Let's explore!";
            if (hint != null)
                hint.text = Controls.Pad
                    ? "Press " + Controls.Choose + (_fromMenu ? " to go back" : " to begin")
                    : KeysHint;

            if (jumpKey != null) jumpKey.text = Controls.Choose;
            if (runKey != null) runKey.text = Controls.RunTrigger + " / " + Controls.StickPress;
            if (runHint != null) runHint.text = Controls.RunTrigger + " or press left stick";
            if (crouchKey != null) crouchKey.text = Controls.Back;
            if (useKey != null) useKey.text = Controls.UseButton + " / " + Controls.UseTrigger;
            if (inventoryKey != null) inventoryKey.text = Controls.InventoryButton;
            if (mapKey != null) mapKey.text = Controls.MapButton;
            if (menuKey != null) menuKey.text = Controls.Pad ? Controls.MenuButton : "Esc";
        }

        void Pop()
        {
            Rect area = (group.transform as RectTransform).rect;
            // Fits the box inside the canvas with 32 units of margin each side and never grows it
            // past 1. For example, a 1000 wide box in a 732 wide area scales to 0.668.
            float full = Mathf.Clamp(Mathf.Min((area.width - 64f) / box.sizeDelta.x,
                (area.height - 64f) / box.sizeDelta.y), 0.01f, 1f);
            // Cubic ease out from 94% to full size: _shown 0.5 gives 1 - 0.125 = 0.875, so the
            // scale factor is about 0.9925.
            float p = Mathf.Lerp(0.94f, 1f, 1f - Mathf.Pow(1f - _shown, 3f));
            box.localScale = new Vector3(full * p, full * p, 1f);
            // The box is fully opaque by a third of the way through the pop, well before the scale
            // settles.
            group.alpha = Mathf.Clamp01(_shown * 3f);
        }

        void Show(bool visible)
        {
            IsOpen = visible;
            // On show the alpha is left as it is for Pop to raise from zero; on hide it is zeroed
            // at once, with no fade out.
            group.alpha = visible ? group.alpha : 0f;
            group.interactable = visible;
            group.blocksRaycasts = visible;
        }
    }
}
