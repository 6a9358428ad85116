// Stand-in for Unity's EventSystem with its input module's part; it only holds what the game's scripts call.
// Each Update: navigation (arrows, WASD, d-pad, left stick) moves the selection, submit (Enter, Space, pad south)
// presses the selected button, and the mouse points (enter/exit on the topmost raycast target, a click on
// release over the button it was pressed on). While the cursor is locked there is no pointer.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface ISelectHandler : IEventSystemHandler { void OnSelect(BaseEventData eventData); }
    public interface IDeselectHandler : IEventSystemHandler { void OnDeselect(BaseEventData eventData); }

    public class BaseEventData
    {
        public EventSystem eventSystem { get; }
        public BaseEventData(EventSystem eventSystem) => this.eventSystem = eventSystem;
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position;
        public GameObject pointerEnter;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class EventSystem : MonoBehaviour
    {
        static EventSystem _current;
        GameObject _selected;
        readonly List<GameObject> _hovered = new List<GameObject>();
        GameObject _pressed;
        int _move; // the direction last moved in (0 none, 1..4 up, down, left, right)
        float _nextMove;

        /// <summary>The enabled event system (the last one enabled).</summary>
        public static EventSystem current
        {
            get => _current != null && _current.isActiveAndEnabled ? _current : null;
            set => _current = value;
        }

        public GameObject currentSelectedGameObject => _selected;

        void OnEnable() => _current = this;

        void OnDisable()
        {
            if (_current == this) _current = null;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            if (selected == _selected) return;
            var data = new BaseEventData(this);
            Send<IDeselectHandler>(_selected, h => h.OnDeselect(data));
            _selected = selected;
            Send<ISelectHandler>(_selected, h => h.OnSelect(data));
        }

        // Calls every active, enabled component of go that handles T.
        static void Send<T>(GameObject go, Action<T> call)
        {
            if (go == null) return;
            foreach (var c in go.GetComponents<Component>())
                if (c is T handler && (!(c is Behaviour b) || b.isActiveAndEnabled)) call(handler);
        }

        // The first object from go upwards with an active, enabled component of type T.
        static T Up<T>(GameObject go) where T : Behaviour
        {
            for (var t = go != null ? go.transform : null; t != null; t = t.parent)
                foreach (var c in t.GetComponents<T>())
                    if (c.isActiveAndEnabled) return c;
            return null;
        }

        void Update()
        {
            Navigate();
            var kb = Keyboard.current;
            var pad = Gamepad.current;
            if (kb[Key.Enter].wasPressedThisFrame || kb[Key.NumpadEnter].wasPressedThisFrame || kb[Key.Space].wasPressedThisFrame
                || (pad != null && pad.buttonSouth.wasPressedThisFrame))
            {
                var button = _selected != null ? _selected.GetComponent<Button>() : null;
                if (button != null) button.Press();
            }
            Point();
        }

        void Navigate()
        {
            var kb = Keyboard.current;
            var pad = Gamepad.current;
            float Held(Key a, Key b) => kb[a].isPressed || kb[b].isPressed ? 1f : 0f;
            var v = new Vector2(Held(Key.D, Key.RightArrow) - Held(Key.A, Key.LeftArrow), Held(Key.W, Key.UpArrow) - Held(Key.S, Key.DownArrow));
            if (pad != null) v += pad.dpad.ReadValue() + pad.leftStick.ReadValue();
            int move = v.magnitude < 0.5f ? 0 : Mathf.Abs(v.y) >= Mathf.Abs(v.x) ? (v.y > 0f ? 1 : 2) : (v.x < 0f ? 3 : 4);
            if (move == 0 || (move == _move && Time.unscaledTime < _nextMove))
            {
                _move = move;
                return;
            }
            // A new direction moves at once, then again after half a second, then every tenth of one.
            _nextMove = Time.unscaledTime + (move == _move ? 0.1f : 0.5f);
            _move = move;
            var from = _selected != null ? _selected.GetComponent<Selectable>() : null;
            if (from == null || !from.isActiveAndEnabled) return;
            var dir = move == 1 ? Vector2.up : move == 2 ? Vector2.down : move == 3 ? Vector2.left : Vector2.right;
            // From the edge of the selected one that way, the best scores dot / distance squared.
            Bounds(from, out var min, out var max);
            Vector2 edge = (min + max) * 0.5f + Vector2.Scale(dir, (max - min) * 0.5f);
            Selectable best = null;
            float bestScore = 0f;
            foreach (var s in StandIn.All<Selectable>())
            {
                if (s == null || s == from || !s.isActiveAndEnabled || !s.IsInteractable()) continue;
                Bounds(s, out var smin, out var smax);
                Vector2 to = (smin + smax) * 0.5f - edge;
                float dot = Vector2.Dot(dir, to);
                if (dot <= 0f) continue;
                float score = dot / Mathf.Max(to.sqrMagnitude, 1e-6f);
                if (score > bestScore)
                {
                    bestScore = score;
                    best = s;
                }
            }
            if (best != null) SetSelectedGameObject(best.gameObject);
        }

        // The screen box of a selectable (world x, y on an overlay canvas).
        static void Bounds(Component c, out Vector2 min, out Vector2 max)
        {
            var corners = new Vector3[4];
            if (c.transform is RectTransform rect) rect.GetWorldCorners(corners);
            else corners[0] = corners[1] = corners[2] = corners[3] = c.transform.position;
            min = max = corners[0];
            foreach (Vector2 p in corners)
            {
                min = new Vector2(Mathf.Min(min.x, p.x), Mathf.Min(min.y, p.y));
                max = new Vector2(Mathf.Max(max.x, p.x), Mathf.Max(max.y, p.y));
            }
        }

        void Point()
        {
            var mouse = Mouse.current;
            bool free = Cursor.lockState != CursorLockMode.Locked;
            var data = new PointerEventData(this) { position = mouse.position.ReadValue() };
            GameObject hit = free ? Raycast(data.position) : null;
            data.pointerEnter = hit;

            // Enter and exit along the chain of objects from the hit upwards.
            var chain = new List<GameObject>();
            for (var t = hit != null ? hit.transform : null; t != null; t = t.parent) chain.Add(t.gameObject);
            foreach (var go in _hovered.ToArray())
                if (!chain.Contains(go)) Send<IPointerExitHandler>(go, h => h.OnPointerExit(data));
            foreach (var go in chain)
                if (!_hovered.Contains(go)) Send<IPointerEnterHandler>(go, h => h.OnPointerEnter(data));
            _hovered.Clear();
            _hovered.AddRange(chain);

            if (free && mouse.leftButton.wasPressedThisFrame)
            {
                // A press away from the selection clears it; a press on a usable selectable selects it.
                GameObject selectable = null;
                for (var t = hit != null ? hit.transform : null; t != null && selectable == null; t = t.parent)
                    foreach (var c in t.GetComponents<Component>())
                        if ((c is Selectable || c is ISelectHandler) && c is Behaviour b && b.isActiveAndEnabled) selectable = t.gameObject;
                if (selectable != _selected) SetSelectedGameObject(null);
                var down = Up<Selectable>(hit);
                if (down != null && down.IsInteractable()) SetSelectedGameObject(down.gameObject);
                var button = Up<Button>(hit);
                _pressed = button != null ? button.gameObject : null;
            }
            if (mouse.leftButton.wasReleasedThisFrame)
            {
                var button = Up<Button>(hit);
                if (button != null && button.gameObject == _pressed) button.Press();
                _pressed = null;
            }
        }

        // The topmost raycast target under the screen point: the last drawn (canvas sorting order, then hierarchy order).
        static GameObject Raycast(Vector2 point)
        {
            Graphic top = null;
            int topOrder = 0;
            List<int> topPath = null;
            foreach (var g in StandIn.All<Graphic>())
            {
                if (g == null || !g.raycastTarget || !g.isActiveAndEnabled || g.rectTransform == null) continue;
                var canvas = g.canvas;
                if (canvas == null || !canvas.isActiveAndEnabled || !CanvasGroup.Allows(g.transform, true)) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, point)) continue;
                var path = new List<int>();
                for (var t = g.transform; t != null; t = t.parent) path.Insert(0, t.GetSiblingIndex());
                int order = canvas.sortingOrder;
                if (top == null || order > topOrder || (order == topOrder && Later(path, topPath)))
                {
                    top = g;
                    topOrder = order;
                    topPath = path;
                }
            }
            return top != null ? top.gameObject : null;
        }

        // Whether a comes after b in a depth-first walk of the hierarchy (roots by creation, then sibling order).
        static bool Later(List<int> a, List<int> b)
        {
            for (int i = 0; i < a.Count && i < b.Count; i++)
                if (a[i] != b[i]) return a[i] > b[i];
            return a.Count > b.Count;
        }
    }
}
