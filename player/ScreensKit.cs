// The screens' building blocks: RectTransforms laid out plainly on the canvas (anchored at a point of the parent, or
// stretched over it), and the blank graphics, texts and buttons on them.
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AntWorld.Player
{
    internal static class ScreensKit
    {
        public static readonly Color Ground = new Color(0.06f, 0.05f, 0.04f, 1f);
        public static readonly Color Panel = new Color(0.16f, 0.13f, 0.1f, 0.96f);
        public static readonly Color Face = new Color(0.3f, 0.25f, 0.2f, 1f);
        public static readonly Color Ink = new Color(0.95f, 0.92f, 0.85f, 1f);
        public static readonly Color Dim = new Color(0f, 0f, 0f, 0.6f);

        /// <summary>A RectTransform anchored at the point (ax, ay) of its parent (0..1 each way), at (x, y) from
        /// there, of size w x h, with its pivot in its middle.</summary>
        public static RectTransform At(Transform parent, string name, float ax, float ay, float x, float y, float w, float h)
        {
            var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            if (parent != null)
                rect.SetParent(parent, false);
            rect.anchorMin = rect.anchorMax = new Vector2(ax, ay);
            rect.sizeDelta = new Vector2(w, h);
            rect.anchoredPosition = new Vector2(x, y);
            return rect;
        }

        /// <summary>Anchored at the middle of the parent.</summary>
        public static RectTransform Mid(Transform parent, string name, float x, float y, float w, float h)
            => At(parent, name, 0.5f, 0.5f, x, y, w, h);

        /// <summary>Stretched over the whole parent.</summary>
        public static RectTransform Fill(Transform parent, string name)
        {
            var rect = At(parent, name, 0f, 0f, 0f, 0f, 0f, 0f);
            rect.anchorMax = Vector2.one;
            return rect;
        }

        /// <summary>A graphic on the rect; only what is to be pointed at (or is to stop the pointer) is a raycast target.</summary>
        public static T Paint<T>(RectTransform rect, Color color, bool target = false) where T : Graphic
        {
            var graphic = rect.gameObject.AddComponent<T>();
            graphic.color = color;
            graphic.raycastTarget = target;
            return graphic;
        }

        public static Image Picture(RectTransform rect, Sprite sprite, Color color)
        {
            var image = Paint<Image>(rect, color);
            image.sprite = sprite;
            return image;
        }

        public static CanvasGroup Group(Component on, float alpha = 1f, bool blocks = true)
        {
            var group = on.gameObject.AddComponent<CanvasGroup>();
            group.alpha = alpha;
            group.interactable = group.blocksRaycasts = blocks;
            return group;
        }

        /// <summary>A full-screen layer with its group and, when it is to stop the pointer, a ground behind what is on it.</summary>
        public static CanvasGroup Layer(Transform parent, string name, Color ground, bool stops)
        {
            var rect = Fill(parent, name);
            if (ground.a > 0f)
                Paint<Image>(rect, ground, stops);
            return Group(rect);
        }

        public static TMP_Text Text(Transform parent, string name, string words, float x, float y, float w, float h)
        {
            var text = Paint<TextMeshProUGUI>(Mid(parent, name, x, y, w, h), Ink);
            text.text = words;
            return text;
        }

        /// <summary>A button: a face the pointer finds, with its words over it.</summary>
        public static Button Press(Transform parent, string name, string words, float x, float y, float w = 440f, float h = 72f)
        {
            var rect = Mid(parent, name, x, y, w, h);
            Paint<Image>(rect, Face, true);
            var button = rect.gameObject.AddComponent<Button>();
            var label = Paint<TextMeshProUGUI>(Fill(rect, "Label"), Ink);
            label.text = words;
            return button;
        }

        /// <summary>A drawn key cap with its key's name on it, and the word for what it does beside it.</summary>
        public static TMP_Text Cap(Transform parent, string key, string word, float x, float y)
        {
            var cap = Mid(parent, word + " key", x - 130f, y, 200f, 70f);
            Paint<Image>(cap, Face);
            var name = Paint<TextMeshProUGUI>(Fill(cap, "Key"), Ink);
            name.text = key;
            Text(parent, word, word, x + 130f, y, 280f, 70f);
            return name;
        }

        /// <summary>A blank placeholder picture, known by its name.</summary>
        public static Sprite Art(string name) => new Sprite(name);
    }
}
