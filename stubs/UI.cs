// Stand-in for Unity's UI (Canvas, CanvasGroup, graphics, buttons, UnityEvent); it only holds what the game's scripts call.
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => _calls.Add(call);
        public void Invoke()
        {
            foreach (var call in _calls.ToArray()) call();
        }
    }
}

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    /// <summary>A root canvas in overlay mode covers the screen: its rect is Screen.width x Screen.height with its
    /// lower left corner at world (0, 0), so screen points and world x, y agree.</summary>
    public class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public Camera worldCamera;
        public float planeDistance = 100f;
        public int sortingOrder;

        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;

        void Awake() => Fit();
        void Update() => Fit();

        internal void Fit()
        {
            var rect = transform as RectTransform;
            if (rect == null || renderMode != RenderMode.ScreenSpaceOverlay || !isRootCanvas) return;
            var size = new Vector2(Screen.width, Screen.height);
            if (rect.sizeDelta == size && rect.position == (Vector3)(size * 0.5f)) return;
            rect.anchorMin = rect.anchorMax = rect.pivot = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = size;
            rect.localScale = Vector3.one;
            rect.rotation = Quaternion.identity;
            rect.position = size * 0.5f;
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool blocksRaycasts = true;
        public bool ignoreParentGroups;

        // Whether every enabled group at or above t lets it through (interactable or blocksRaycasts).
        internal static bool Allows(Transform t, bool raycasts)
        {
            for (; t != null; t = t.parent)
            {
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!(raycasts ? g.blocksRaycasts : g.interactable)) return false;
                    if (g.ignoreParentGroups) return true;
                }
            }
            return true;
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>The screen point on the rect's plane, in its local space. Overlay canvases only: the camera is
        /// not used, as screen points are world x, y there.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            Vector3 normal = rect.rotation * Vector3.forward;
            if (Mathf.Abs(normal.z) < 1e-6f) return false;
            // Along world z from the screen point to the rect's plane.
            Vector3 from = new Vector3(screenPoint.x, screenPoint.y, 0f);
            float t = Vector3.Dot(normal, rect.position - from) / normal.z;
            localPoint = rect.InverseTransformPoint(from + new Vector3(0f, 0f, t));
            return true;
        }

        /// <summary>Whether the screen point falls on the rect.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null)
            => ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        Material _material;

        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        public virtual Material material
        {
            get => _material ??= new Material(Shader.Find("UI/Default"));
            set => _material = value;
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;

        /// <summary>Interactable, and so is every CanvasGroup above it.</summary>
        public bool IsInteractable() => interactable && CanvasGroup.Allows(transform, false);
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        // A click or a submit: only on an active, interactable button.
        internal void Press()
        {
            if (isActiveAndEnabled && IsInteractable()) onClick.Invoke();
        }
    }
}
