/*
 * Opens and closes the pocket panel and keeps its hint line up to date. One progress value runs
 * toward 1 while the screen is open and toward 0 while it is closed, and each step redraws the
 * zipper and the panel's fade, size and flight out of the opening on the ant's back. Open and
 * Close only set the state, input blocking and camera; Update does the movement. The slots report
 * clicks, which go to the inventory, and pointing, which picks the item the hint speaks of. The
 * inventory's Changed event refills the slots and its Made event makes a slot bulge.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace AntWorld
{
    /// <summary>The ant's pockets, on the screen. The panel comes out of the zipper on the ant's back, shows what each pocket holds and tells what a click on the item
    /// under the pointer does.</summary>
    public class InventoryScreen : MonoBehaviour
    {
        /// <summary>
        /// Slot i shows the inventory's item i; slots past the number of items show empty.
        /// </summary>
        public InventorySlot[] slots = new InventorySlot[0];
        public Inventory inventory;
        public BackZipper zipper;
        [Tooltip("The camera that looks at the ant's back while the screen is open. It is only switched on and off here; Cinemachine glides between it and the game's own camera.")]
        public GameObject showCamera;
        [Header("The panel")]
        public CanvasGroup group;
        public RectTransform panel;
        [Tooltip("The line under the pockets: what the item under the mouse is for.")]
        public TMP_Text hint;

        public string plainHint = "Click an item to put it on. With one on, a click on another may join the two. Tab closes.";
        public string putOnHint = "Click to put it on.";
        public string takeOffHint = "Click to take it off.";
        [Tooltip("For an item that makes something together with the one the ant has on. {0} is that one's name.")] public string joinHint = "Click to join it with the {0}.";
        [Tooltip("The same lines for a player with a game controller. {0} is the button that goes back, or the one that chooses; in the last line {1} is the name of the item the ant has on.")]
        public string plainHintPad = "Choose an item to put it on. With one on, another may join the two. {0} closes.";
        public string putOnHintPad = "{0} puts it on.";
        public string takeOffHintPad = "{0} takes it off.";
        public string joinHintPad = "{0} joins it with the {1}.";

        [Header("Timing (seconds)")]
        public float openTime = 0.9f;
        public float closeTime = 0.6f;

        // Points in the progress from closed to open: where the zipper starts, where it is there, where it is open, and where the panel starts to come out.
        const float ZipStarts = 0.1f, ZipThere = 0.3f, ZipOpen = 0.76f, PanelStarts = 0.72f;

        float _progress; // 0 closed, 1 open
        Vector2 _home;
        Camera _camera;
        /// <summary>
        /// The slot under the mouse or chosen with a controller; the hint line describes its item.
        /// </summary>
        InventorySlot _pointed;

        public bool IsOpen { get; private set; }

        void Awake()
        {
            // Read before Draw below moves the panel, so it is the resting place the panel flies
            // back to.
            _home = panel.anchoredPosition;
            foreach (var slot in slots)
            {
                slot.Clicked += OnClicked;
                slot.Pointed += OnPointed;
            }
            if (inventory != null)
            {
                inventory.Changed += Refresh;
                inventory.Made += OnMade;
            }
            // The screen starts closed, so the panel takes no clicks and lets them through.
            group.interactable = group.blocksRaycasts = false;
            // Switching between mouse and controller rewrites the hint, since the two have
            // different lines.
            Controls.Changed += Tell;
            // With progress at 0 this draws the closed state: zipper shut and panel at scale 0 and
            // fully transparent.
            Draw();
        }

        void Start()
        {
            // Fills the slots once at start; after that they are filled by Open and by the
            // inventory's Changed event.
            Refresh();
        }

        void OnDestroy()
        {
            Controls.Changed -= Tell;
            if (inventory == null)
                return;
            inventory.Changed -= Refresh;
            inventory.Made -= OnMade;
        }

        public void Open()
        {
            if (IsOpen)
                return;
            IsOpen = true;
            // The hint starts from the plain line until a slot is pointed at or chosen.
            _pointed = null;
            Refresh();
            group.interactable = group.blocksRaycasts = true;
            if (showCamera != null)
                showCamera.SetActive(true);
        }

        public void Close()
        {
            if (!IsOpen)
                return;
            IsOpen = false;
            group.interactable = group.blocksRaycasts = false;
            if (showCamera != null)
                showCamera.SetActive(false);
            // Drops the chosen pocket, so no slot stays chosen while the screen is closed.
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);
        }

        void Update()
        {
            // With a controller a pocket that holds an item is always chosen, so that its buttons answer to it.
            if (IsOpen)
                KeepOneChosen();

            float wanted = IsOpen ? 1f : 0f;
            // Once the progress has reached its target nothing is redrawn; MoveTowards lands on
            // the target exactly.
            if (Mathf.Approximately(_progress, wanted))
                return;
            // Unscaled time keeps the panel moving when Time.timeScale is 0. Example: openTime 0.9
            // and a 1/60 s frame give a step of about 0.0185, so opening takes about 54 frames; a
            // 0.2 s hitch counts as 0.05 s and moves only about 0.056.
            float speed = Mathf.Min(Time.unscaledDeltaTime, 0.05f) / Mathf.Max(IsOpen ? openTime : closeTime, 0.01f);
            _progress = Mathf.MoveTowards(_progress, wanted, speed);
            Draw();
        }

        void KeepOneChosen()
        {
            var events = EventSystem.current;
            if (events == null || !Controls.Pad)
                return;
            var current = events.currentSelectedGameObject;
            // If a pocket that holds an item is already chosen it stays chosen; otherwise the
            // first one that holds an item is chosen, and if no pocket holds one nothing changes.
            foreach (var slot in slots)
                if (slot.Item != null && slot.gameObject == current)
                    return;
            foreach (var slot in slots)
                if (slot.Item != null)
                {
                    events.SetSelectedGameObject(slot.gameObject);
                    return;
                }
        }

        void Draw()
        {
            // The zipper gets two stages. Example: at progress 0.5 the first stage is full (0.1 to
            // 0.3) and the second is (0.5 − 0.3) / 0.46 ≈ 0.43.
            if (zipper != null)
                zipper.Show(Mathf.InverseLerp(ZipStarts, ZipThere, _progress), Mathf.InverseLerp(ZipThere, ZipOpen, _progress));

            // Stays 0 until progress 0.72, so the panel starts coming out just before the zipper
            // is fully open at 0.76.
            float shown = Mathf.InverseLerp(PanelStarts, 1f, _progress);
            // The panel comes out of where the opening is on the screen at that moment, and flies to where it rests.
            float scale = shown <= 0f ? 0f : Ease.OutBack(shown, 1.1f);
            // Fully opaque a third of the way out: shown 0.2 gives alpha 0.6.
            group.alpha = Mathf.Clamp01(shown * 3f);
            panel.localScale = new Vector3(scale, scale, 1f);
            // The position uses the scale as its share, unclamped, so a scale above 1 would carry
            // it past home; once fully shown the home position is set exactly.
            panel.anchoredPosition = shown >= 1f ? _home : Vector2.LerpUnclamped(OpeningOnScreen(), _home, scale);
        }

        /// <summary>Where the zipper's opening is on the screen, in the panel's anchored coordinates; the panel's home place when that cannot be told.</summary>
        Vector2 OpeningOnScreen()
        {
            // Camera.main is looked up only while no camera is kept.
            if (_camera == null)
                _camera = Camera.main;
            var area = panel.parent as RectTransform;
            if (_camera == null || zipper == null || area == null)
                return _home;
            var screen = _camera.WorldToScreenPoint(zipper.Opening);
            // A z of 0 or less means the opening is behind the camera. The null camera suits an
            // overlay canvas.
            if (screen.z <= 0f || !RectTransformUtility.ScreenPointToLocalPointInRectangle(area, screen, null, out var local))
                return _home;
            // Anchored positions count from the anchors' middle in the parent's rect. Example:
            // centred anchors in a 1920 by 1080 rect whose pivot is its centre give (-960, -540) +
            // (960, 540) = (0, 0).
            Vector2 pivot = area.rect.min + Vector2.Scale(area.rect.size, (panel.anchorMin + panel.anchorMax) * 0.5f);
            return local - pivot;
        }

        void Refresh()
        {
            for (int i = 0; i < slots.Length; i++)
            {
                var item = inventory != null && i < inventory.Items.Count ? inventory.Items[i] : null;
                // The count is asked only when there is an item, which also means an inventory is
                // set.
                slots[i].Show(item, item != null && inventory.IsEquipped(item), item != null ? inventory.Count(item) : 0);
            }
            // The pointed slot's item may have changed, so the hint is rewritten.
            Tell();
        }

        void OnMade(Item made)
        {
            foreach (var slot in slots)
                if (slot.Item == made)
                    slot.Pop();
        }

        void OnClicked(InventorySlot slot)
        {
            // A click while closed or without an inventory does nothing.
            if (!IsOpen || inventory == null)
                return;
            inventory.Click(slot.Item);
            // With a mouse the selection is cleared, so that a key pressed afterwards does not click the same pocket again; with a controller the chosen pocket stays chosen.
            if (EventSystem.current != null && !Controls.Pad)
                EventSystem.current.SetSelectedGameObject(null);
        }

        void OnPointed(InventorySlot slot, bool onIt)
        {
            // Leaving clears the pointed slot only if it is that slot, so a late exit from the old
            // slot does not clear the new one.
            if (onIt) _pointed = slot;
            else if (_pointed == slot) _pointed = null;
            Tell();
        }

        void Tell()
        {
            if (hint == null)
                return;
            var item = _pointed != null ? _pointed.Item : null;
            bool pad = Controls.Pad;
            if (item == null)
            {
                hint.text = pad ? string.Format(plainHintPad, Controls.Back) : plainHint;
                return;
            }
            if (inventory == null)
            {
                hint.text = item.hint;
                return;
            }
            // Worn comes first, so a worn item never shows the join line; otherwise join,
            // otherwise put on.
            if (inventory.IsEquipped(item))
                hint.text = item.hint + "  " + (pad ? string.Format(takeOffHintPad, Controls.Choose) : takeOffHint);
            else if (inventory.JoinsWith(item) != null)
            {
                // Lower-cased, it fills {0} of joinHint or {1} of joinHintPad.
                string worn = inventory.EquippedKind.title.ToLowerInvariant();
                hint.text = item.hint + "  " + (pad ? string.Format(joinHintPad, Controls.Choose, worn) : string.Format(joinHint, worn));
            }
            else
                hint.text = item.hint + "  " + (pad ? string.Format(putOnHintPad, Controls.Choose) : putOnHint);
        }
    }
}
