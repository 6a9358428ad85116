// The renderer's stand-in: what the screen would show, as text. Screens (canvas groups that show) with their texts
// and buttons, the head-up display, the bubbles, the open map, the ant (its light, the zip in its back), the camera, and
// the sounds heard since the last print.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using AntWorld;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;

namespace AntWorld.Player
{
    public class ScreenPrint
    {
        static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
        StringBuilder _out;

        public string Print()
        {
            _out = new StringBuilder();
            _out.AppendLine(string.Format(Inv, "== screen at {0:0.00} s ==", Time.realtimeSinceStartup));
            // What other parts of the print tell in their own words is left out of the screens.
            var told = new HashSet<CanvasGroup>();
            var hud = Live<Hud>().FirstOrDefault(h => h.isActiveAndEnabled);
            if (hud != null)
                told.UnionWith(new[] { hud.signGroup, hud.gotGroup, hud.heldGroup, hud.tipGroup, hud.curtain });
            var bubbles = Live<BubbleScreen>().ToArray();
            foreach (var b in bubbles)
                told.Add(b.group);
            Screens(told);
            if (hud != null)
                Hud(hud);
            foreach (var b in bubbles)
                Bubble(b);
            foreach (var map in Live<MapScreen>())
                Map(map);
            var ant = Live<AntController>().FirstOrDefault();
            if (ant != null)
                Ant(ant);
            if (AudioListener.Heard.Count > 0)
            {
                // A sound played again and again is told once, with how often.
                var heard = AudioListener.Heard.GroupBy(s => s).Select(g => g.Count() > 1 ? g.Key + " x" + g.Count() : g.Key);
                _out.AppendLine("heard: " + string.Join(", ", heard));
                AudioListener.Heard.Clear();
            }
            return _out.ToString();
        }

        // ---- screens ----------------------------------------------------------------------------------

        /// <summary>The canvases from the front (highest sorting order, then the last made) to the back, and in each
        /// the groups that show from the front (the last sibling) to the back, each before the groups inside it.</summary>
        void Screens(HashSet<CanvasGroup> told)
        {
            var selected = EventSystem.current != null ? EventSystem.current.currentSelectedGameObject : null;
            var canvases = Live<Canvas>().Where(c => c.isRootCanvas && c.enabled && c.gameObject.activeInHierarchy)
                .Select((c, made) => (c, made)).OrderByDescending(x => x.c.sortingOrder).ThenByDescending(x => x.made);
            foreach (var (canvas, _) in canvases)
            {
                // What lies on the canvas under no group at all.
                Contents(canvas.transform, null, selected, "", canvas.name);
                Visit(canvas.transform, told, selected, 0);
            }
        }

        void Visit(Transform t, HashSet<CanvasGroup> told, GameObject selected, int depth)
        {
            if (!t.gameObject.activeInHierarchy)
                return;
            var group = t.GetComponent<CanvasGroup>();
            if (group != null && group.enabled)
            {
                // Nothing under a group that does not show shows.
                if (!Shows(group))
                    return;
                if (!told.Contains(group))
                {
                    string title = group.name;
                    if (group.alpha < 0.995f)
                        title += string.Format(Inv, " (alpha {0:0.00})", group.alpha);
                    Contents(t, group, selected, new string(' ', depth * 2), title);
                    depth++;
                }
            }
            for (int i = t.childCount - 1; i >= 0; i--)
                Visit(t.GetChild(i), told, selected, depth);
        }

        /// <summary>The texts, buttons and films whose nearest group is this one (none: on the canvas itself), under a
        /// title; a canvas with nothing of its own is not named.</summary>
        void Contents(Transform at, CanvasGroup group, GameObject selected, string pad, string title)
        {
            var lines = new List<string>();
            // Words and buttons are named in the order they lie in; a button's own words and pictures go with it.
            Wrap(lines, at.GetComponentsInChildren<TMP_Text>()
                .Where(t => Own(group, t) && t.GetComponentInParent<Selectable>() == null && Reads(t)).Select(t => "\"" + Line(t.text) + "\""));
            var buttons = at.GetComponentsInChildren<Selectable>().Where(s => Own(group, s) && s.isActiveAndEnabled).ToArray();
            Wrap(lines, buttons.Select(s => Button(s, s.gameObject == selected)));
            var pictures = at.GetComponentsInChildren<Image>()
                .Where(i => Own(group, i) && i.GetComponentInParent<Selectable>() == null && i.enabled && i.sprite != null && i.color.a > 0f)
                .Select(i => i.sprite.name).ToArray();
            if (pictures.Length > 0)
                Wrap(lines, new[] { "pictures:" }.Concat(pictures.Select((n, k) => k < pictures.Length - 1 ? n + "," : n)));
            var shown = at.GetComponentsInChildren<RawImage>().Where(r => Own(group, r) && r.enabled && r.texture != null).ToArray();
            foreach (var film in Live<VideoPlayer>())
            {
                var on = shown.Where(r => film.targetTexture == r.texture).Select(r => r.name).ToArray();
                if (on.Length == 0 || film.clip == null)
                    continue;
                string state = film.isPlaying ? "playing, at" : film.isPaused ? "held at" : "stopped at";
                lines.Add(string.Format(Inv, "film \"{0}\" {1} {2:0.00} of {3:0.00} s (on {4})",
                    film.clip.name, state, film.time, film.length, string.Join(", ", on)));
            }
            if (group == null && lines.Count == 0)
                return;
            // Whether it can be used is told only of a group with something to use in it.
            if (buttons.Length > 0 && !Usable(group))
                title += " (not usable)";
            _out.Append(pad).AppendLine(title);
            foreach (var line in lines)
                _out.Append(pad).Append("  ").AppendLine(line);
        }

        /// <summary>Adds the words to the lines, a space between two, a new line before one would pass 100 columns.</summary>
        static void Wrap(List<string> lines, IEnumerable<string> words)
        {
            var line = new StringBuilder();
            foreach (var word in words)
            {
                if (line.Length > 0 && line.Length + 1 + word.Length > 100)
                {
                    lines.Add(line.ToString());
                    line.Clear();
                }
                line.Append(line.Length > 0 ? " " : "").Append(word);
            }
            if (line.Length > 0)
                lines.Add(line.ToString());
        }

        static string Button(Selectable button, bool selected)
        {
            // Named by its words, else by its picture, else by its object.
            var words = button.GetComponentsInChildren<TMP_Text>().Where(Reads).Select(t => Line(t.text)).ToArray();
            string name = words.Length > 0 ? string.Join(" ", words) : null;
            if (name == null)
            {
                // A picture inside it before its own background.
                var image = button.GetComponentsInChildren<Image>().Where(i => i.enabled && i.sprite != null)
                    .OrderBy(i => i.gameObject == button.gameObject ? 1 : 0).FirstOrDefault();
                name = image != null ? image.sprite.name : button.name;
            }
            if (!button.interactable)
                name += " (off)";
            return selected ? "[> " + name + " <]" : "[" + name + "]";
        }

        // ---- the head-up display ----------------------------------------------------------------------

        void Hud(Hud hud)
        {
            var parts = new List<string>();
            if (Shows(hud.signGroup))
            {
                var player = Live<Interactor>().FirstOrDefault();
                // With nothing to point at, the sign is fading where it last stood.
                string sign = (player != null && player.Target != null ? "sign over " + player.Target.name : "sign going")
                    + " (" + Picture(hud.signPicture);
                if (hud.signItem != null && hud.signItem.gameObject.activeInHierarchy)
                    sign += ", offering " + Picture(hud.signItem);
                parts.Add(sign + ")");
            }
            if (Shows(hud.tipGroup) && hud.tip != null)
                parts.Add("tip \"" + Line(hud.tip.text) + "\"");
            if (Shows(hud.heldGroup))
                parts.Add("held " + Picture(hud.heldPicture));
            if (Shows(hud.gotGroup))
                parts.Add("got " + Picture(hud.gotPicture));
            if (Shows(hud.curtain))
                parts.Add(string.Format(Inv, "curtain {0:0.00}", Alpha(hud.curtain)));
            if (parts.Count > 0)
                _out.AppendLine("hud: " + string.Join("; ", parts));
        }

        // ---- a bubble ---------------------------------------------------------------------------------

        void Bubble(BubbleScreen screen)
        {
            if (screen.Showing == null || !Shows(screen.group))
                return;
            // Who says it: the creature or the ant it hangs over; none when it is pinned to a place.
            string by = "pinned";
            if (screen.Speaker != null)
            {
                var creature = screen.Speaker.GetComponentInParent<Creature>();
                by = "said by " + (creature != null ? creature.name
                    : screen.Speaker.GetComponentInParent<AntController>() != null ? "the ant" : screen.Speaker.name);
            }
            // Its pictures in reading order; the stressed one between stars.
            var pictures = new List<string>();
            for (int i = 0; i < screen.slots.Length; i++)
                if (screen.slots[i] != null && screen.slots[i].gameObject.activeInHierarchy)
                {
                    string picture = Picture(screen.slots[i]);
                    pictures.Add(i == screen.Showing.stressed ? "*" + picture + "*" : picture);
                }
            _out.AppendLine(string.Format(Inv, "bubble ({0}{1}): {2}", by,
                Alpha(screen.group) < 0.995f ? string.Format(Inv, ", alpha {0:0.00}", Alpha(screen.group)) : "", string.Join(", ", pictures)));
        }

        // ---- the map ----------------------------------------------------------------------------------

        void Map(MapScreen map)
        {
            if (!Shows(map.group))
                return;
            var lines = new List<string>();
            if (map.memory != null)
            {
                var walked = map.memory.Walked;
                lines.Add(string.Format(Inv, "drawn: {0}; floor walked {1:0}%", string.Join(", ", map.memory.SeenNames()),
                    100f * walked.Count(b => b > 0) / walked.Length));
            }
            var faces = new List<string>();
            for (int i = 0; i < map.faces.Length; i++)
                if (map.faces[i] != null && map.faces[i].gameObject.activeInHierarchy)
                {
                    string who = i < map.creatures.Length && map.creatures[i] != null ? map.creatures[i].name : map.faces[i].name;
                    bool ticked = i < map.ticks.Length && map.ticks[i] != null && map.ticks[i].enabled;
                    faces.Add(ticked ? who + " (ticked)" : who);
                }
            lines.Add("faces: " + (faces.Count > 0 ? string.Join(", ", faces) : "none"));
            lines.Add("dots: " + map.dots.Count(d => d != null && d.gameObject.activeInHierarchy));
            if (map.mark != null && map.mark.gameObject.activeInHierarchy)
                lines.Add(string.Format(Inv, "the ant's mark at ({0:0}, {1:0})", map.mark.anchoredPosition.x, map.mark.anchoredPosition.y));
            _out.AppendLine("map: " + string.Join("; ", lines));
        }

        // ---- the ant ----------------------------------------------------------------------------------

        void Ant(AntController ant)
        {
            Vector3 at = ant.transform.position, forward = ant.transform.forward;
            float heading = Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;
            string pose = ant.Phase == AntController.JumpPhase.Airborne ? "in the air"
                : ant.Phase == AntController.JumpPhase.Gathering ? "gathering to jump" : "on the ground";
            float tilt = Vector3.Angle(ant.Up, Vector3.up);
            if (tilt > 20f)
                pose += string.Format(Inv, ", tilted {0:0}° (climbing)", tilt);
            if (ant.Crouch > 0.5f)
                pose += ", crouched";
            if (!ant.inputEnabled)
                pose += ", not steered";
            if (Live<Flashlight>().Any(f => f.isActiveAndEnabled && f.IsOn))
                pose += ", its light on";
            // The scene's zip is built at scale one, so the gap's scale across is how far it is open.
            var zipper = ant.GetComponent<BackZipper>();
            if (zipper != null && zipper.zip.gameObject.activeInHierarchy)
                pose += string.Format(Inv, ", the zip in its back {0:0}% open", 100f * zipper.gap.localScale.x);
            _out.AppendLine(string.Format(Inv, "ant: at ({0:0.00}, {1:0.00}, {2:0.00}) facing {3:0}°, {4}", at.x, at.y, at.z, heading, pose));
            // Where the camera stands: how far from the middle of the ant, and how many degrees above it.
            var camera = Camera.main;
            if (camera != null)
            {
                Vector3 line = camera.transform.position - ant.Centre;
                _out.AppendLine(string.Format(Inv, "camera: {0:0.00} from the ant, {1:0}° above it", line.magnitude,
                    Mathf.Atan2(line.y, new Vector2(line.x, line.z).magnitude) * Mathf.Rad2Deg));
            }
        }

        // ---- seeing -----------------------------------------------------------------------------------

        /// <summary>The live objects of a kind, in the order they were made.</summary>
        static IEnumerable<T> Live<T>() where T : Object => StandIn.All<T>().Where(o => o != null);

        /// <summary>Whether it shows: active, its canvas on, and no group above it (itself too) faded out.</summary>
        static bool Shows(Component c)
        {
            if (c == null || !c.gameObject.activeInHierarchy)
                return false;
            for (var t = c.transform; t != null; t = t.parent)
            {
                var canvas = t.GetComponent<Canvas>();
                if (canvas != null && !canvas.enabled)
                    return false;
            }
            return Alpha(c) > 0f;
        }

        /// <summary>How strongly it shows: the groups above it (itself too) multiplied.</summary>
        static float Alpha(Component c)
        {
            float alpha = 1f;
            for (var t = c.transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                    if (g.enabled)
                        alpha *= g.alpha;
            return alpha;
        }

        /// <summary>Whether the groups above it (itself too) let it be used.</summary>
        static bool Usable(CanvasGroup group)
        {
            if (group == null)
                return true;
            for (var t = group.transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                    if (g.enabled && !g.interactable)
                        return false;
            return true;
        }

        /// <summary>Whether the group is the nearest one above the thing.</summary>
        static bool Own(CanvasGroup group, Component c) => c.GetComponentInParent<CanvasGroup>() == (object)group;

        /// <summary>A text that can be read: on, not see-through, with words.</summary>
        static bool Reads(TMP_Text text) => text.enabled && text.gameObject.activeInHierarchy && text.alpha > 0f && text.color.a > 0f
            && !string.IsNullOrWhiteSpace(text.text);

        static string Line(string text) => text.Replace("\r", "").Replace("\n", " / ");

        static string Picture(Image image) => image == null || !image.enabled ? "no picture" : image.sprite != null ? image.sprite.name : "blank";
    }
}
