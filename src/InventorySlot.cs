/*
 * One pocket button. Show fills its picture, name, worn mark and count from an item, and lets the
 * button be pressed only when there is one. A click on a filled pocket raises Clicked. Pointer
 * enter and exit and controller select and deselect all raise Pointed, so the screen handles mouse
 * and controller alike. Pop starts a short bulge of the picture that Update plays out.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace AntWorld
{
    /// <summary>One pocket on the inventory screen: what it holds and a way to put it on.</summary>
    public class InventorySlot : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        public Button button;
        public Image icon;
        public TMP_Text title;
        [Tooltip("Shown while the ant has this pocket's item on.")]
        public GameObject equippedMark;
        [Tooltip("How many of the item the ant has. Shown from two up.")]
        public TMP_Text count;

        public event System.Action<InventorySlot> Clicked;
        public event System.Action<InventorySlot, bool> Pointed;

        public Item Item { get; private set; }

        void Awake()
        {
            // A click on an empty pocket raises nothing.
            button.onClick.AddListener(() => { if (Item != null) Clicked?.Invoke(this); });
        }

        public void Show(Item item, bool equipped, int howMany = 1)
        {
            Item = item;
            button.interactable = item != null;
            var picture = item != null ? item.Picture : null;
            icon.enabled = picture != null;
            icon.sprite = picture;
            title.text = item != null ? item.title : "";
            equippedMark.SetActive(item != null && equipped);
            if (count != null)
            {
                count.gameObject.SetActive(item != null && howMany > 1);
                // Set even while hidden; three of the item give "x3".
                count.text = "x" + howMany;
            }
        }

        /// <summary>
        /// -1 means no bulge is running; 0 to 1 is how far one has come.
        /// </summary>
        float _pop = -1f;

        /// <summary>Bulges the picture once, over 0.45 seconds.</summary>
        public void Pop()
        {
            _pop = 0f;
        }

        void Update()
        {
            if (_pop < 0f)
                return;
            _pop += Time.unscaledDeltaTime / 0.45f;
            // Example: at 0.25 the scale is 1 + 0.4 × 0.707 × 0.75 ≈ 1.21; at 0.5 it is 1.2. It
            // always ends at exactly 1.
            float s = _pop >= 1f ? 1f : 1f + 0.4f * Mathf.Sin(_pop * Mathf.PI) * (1f - _pop);
            icon.rectTransform.localScale = new Vector3(s, s, 1f);
            if (_pop >= 1f)
                _pop = -1f;
        }

        public void OnPointerEnter(PointerEventData eventData) { Pointed?.Invoke(this, true); }
        public void OnPointerExit(PointerEventData eventData) { Pointed?.Invoke(this, false); }
        /// <summary>
        /// Being chosen counts as being pointed at, so the hint follows the controller.
        /// </summary>
        public void OnSelect(BaseEventData eventData) { Pointed?.Invoke(this, true); }
        public void OnDeselect(BaseEventData eventData) { Pointed?.Invoke(this, false); }
    }
}
