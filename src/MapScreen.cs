/*
 * Shows the map sheet, which slides down over the game. The drawing's copied material reads two
 * textures built from MapMemory. _Known is 256 by 1, one pixel per room child number, and its
 * value is how far that thing has been drawn in. _Walked is a copy of the walked grid. While the
 * sheet is open, Update compares MapMemory.Changes with the last value it saw, re-sends the grid
 * and queues newly seen things; DrawIn then fades these in one after another. Update also places
 * the ant's mark, the met creatures' faces and the red dots through OnPaper. Open and Close only
 * flip IsOpen, and Update moves _progress towards it to slide the sheet. After Awake or a restore,
 * everything already seen is shown at once, without drawing in.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace AntWorld
{
    public class MapScreen : MonoBehaviour
    {
        public MapMemory memory;
        public AntController ant;
        [Header("The sheet")]
        public CanvasGroup group;
        [Tooltip("What darkens the game behind the sheet a little, so that the pencil is easy to read.")]
        public Graphic veil;
        [Tooltip("The paper with everything on it. It slides down from above the screen.")]
        public RectTransform sheet;
        [Tooltip("The pencil lines. Its material is the map's shader.")]
        public RawImage drawing;
        [Tooltip("The mark for where the ant is. It points up when the ant faces the top of the map.")]
        public RectTransform mark;
        [Tooltip("The map's own bubble: it brings back what a creature said last.")]
        public BubbleScreen bubbles;
        [Header("The line in the sheet's corner")]
        public TMP_Text hint;
        [Tooltip("How dark the game behind the sheet gets (0 = not at all).")]
        [Range(0f, 1f)]
        public float veilStrength = 0.4f;
        [Header("The creatures")]
        [Tooltip("The creatures that can be on the map, and for each its face on the sheet (a button) and the tick on it.")]
        public Creature[] creatures = new Creature[0];
        public RectTransform[] faces = new RectTransform[0];
        public Graphic[] ticks = new Graphic[0];
        [Header("Things still to be done")]
        [Tooltip("Red dots. As many of them show as there are places the ant has been near and has not yet done anything at.")]
        public RectTransform[] dots = new RectTransform[0];
        public string keysHint = "M puts the map away";
        [Tooltip("For a player with a game controller. {0} is the button that goes back.")]
        public string padHint = "{0} puts the map away";
        /// <summary>
        /// How far above its open position the closed sheet sits, in the sheet's anchored units.
        /// </summary>
        private const float Away = 1150f;
        [Header("Timing (seconds)")]
        public float openTime = 0.35f;
        public float closeTime = 0.22f;
        [Tooltip("How long a newly found thing takes to be drawn in.")]
        public float drawInTime = 0.7f;
        [Tooltip("The pause before the next newly found thing starts. Many at once come quicker, so that all are there within a few seconds.")]
        public float drawInGap = 0.14f;
        private static readonly int KnownPicture = Shader.PropertyToID("_Known");
        private static readonly int WalkedPicture = Shader.PropertyToID("_Walked");
        /// <summary>
        /// 0 when fully put away, 1 when fully open.
        /// </summary>
        private float _progress;
        private Vector2 _home;
        private Material _material;
        private Texture2D _known;
        private Texture2D _walked;
        /// <summary>
        /// One shade per thing number, and index 0 is unused. Things numbered 256 or more have no
        /// pixel and are never drawn.
        /// </summary>
        private readonly byte[] _shown = new byte[256];
        /// <summary>
        /// _waiting and _started are kept side by side: a thing number and the unscaled time at
        /// which its drawing-in starts.
        /// </summary>
        private readonly List<int> _waiting = new List<int>();
        private readonly List<float> _started = new List<float>();
        private readonly List<Vector3> _toDo = new List<Vector3>();
        private float _gap;
        private float _drawFrom = -1f;
        /// <summary>
        /// Kept between frames, so the mark keeps its last heading while the ant faces almost
        /// straight up or down.
        /// </summary>
        private float _heading;
        /// <summary>
        /// Starts at -1 so that the first comparison with Changes always differs.
        /// </summary>
        private int _changesSeen = -1;
        /// <summary>
        /// The creature whose bubble is pinned, or -1 when none is.
        /// </summary>
        private int _asked = -1;
        public bool IsOpen { get; private set; }

        private void Awake()
        {
            // Read before Place moves the sheet, so it is the open position.
            this._home = this.sheet.anchoredPosition;
            // A copy, so the textures set below stay on this drawing and do not touch the shared
            // material.
            this._material = new Material(this.drawing.material);
            this.drawing.material = this._material;
            // R8, linear and point-filtered, so each thing's shade is read exactly, without
            // blending with its neighbours. The walked grid is filtered bilinearly, so its cells
            // blend smoothly.
            this._known = new Texture2D(256, 1, TextureFormat.R8, false, linear: true)
            {
                filterMode = FilterMode.Point,
                wrapMode = TextureWrapMode.Clamp
            };
            this._walked = new Texture2D(MapMemory.Wide, MapMemory.High, TextureFormat.R8, false, linear: true)
            {
                filterMode = FilterMode.Bilinear,
                wrapMode = TextureWrapMode.Clamp
            };
            this._material.SetTexture(MapScreen.KnownPicture, this._known);
            this._material.SetTexture(MapScreen.WalkedPicture, this._walked);
            if (this.memory != null)
            {
                this.memory.Restored += this.OnRestored;
            }
            Controls.Changed += this.Tell;
            this.Tell();
            // Starts closed and not clickable. The Place call below then puts the sheet up at
            // progress 0.
            this.group.interactable = this.group.blocksRaycasts = false;
            for (int i = 0; i < this.faces.Length; i++)
            {
                // A copy of i for the lambda. Capturing the loop variable itself would give every
                // button the final value of i.
                int number = i;
                Button button = this.faces[i].GetComponent<Button>();
                if (button != null)
                {
                    button.onClick.AddListener(() => this.Ask(number));
                }
                this.faces[i].gameObject.SetActive(false);
            }
            foreach (RectTransform dot in this.dots)
            {
                dot.gameObject.SetActive(false);
            }
            this.ShowAllSeen();
            this.Place();
        }

        private void OnDestroy()
        {
            Controls.Changed -= this.Tell;
            if (this.memory != null)
            {
                this.memory.Restored -= this.OnRestored;
            }
            if (this._material != null)
            {
                UnityEngine.Object.Destroy(this._material);
            }
            if (this._known != null)
            {
                UnityEngine.Object.Destroy(this._known);
            }
            if (this._walked != null)
            {
                UnityEngine.Object.Destroy(this._walked);
            }
        }

        private void Tell()
        {
            if (this.hint != null)
            {
                // Controls.Back fills {0} in padHint when a controller is in use.
                this.hint.text = (Controls.Pad ? string.Format(this.padHint, Controls.Back) : this.keysHint);
            }
        }

        /// <summary>
        /// Only with a controller: keeps the current selection if it is a visible face, and
        /// otherwise chooses the first visible face.
        /// </summary>
        private void KeepOneChosen()
        {
            EventSystem events = EventSystem.current;
            if (events != null && Controls.Pad)
            {
                GameObject chosen = events.currentSelectedGameObject;
                foreach (RectTransform face in this.faces)
                {
                    if (face.gameObject.activeSelf && face.gameObject == chosen)
                    {
                        return;
                    }
                }
                foreach (RectTransform face in this.faces)
                {
                    if (face.gameObject.activeSelf)
                    {
                        events.SetSelectedGameObject(face.gameObject);
                        return;
                    }
                }
            }
        }

        private void OnRestored()
        {
            this.ShowAllSeen();
        }

        private void ShowAllSeen()
        {
            this._waiting.Clear();
            this._started.Clear();
            for (int i = 0; i < this._shown.Length; i++)
            {
                // Things already seen are shown at full shade straight away, not drawn in.
                this._shown[i] = (((this.memory != null) && this.memory.HasSeen(i)) ? byte.MaxValue : (byte)0);
            }
            this.SendKnown();
            this.SendWalked();
        }

        public void Open()
        {
            if (!this.IsOpen)
            {
                this.IsOpen = true;
                this.group.interactable = this.group.blocksRaycasts = true;
                // Each opening starts with no bubble pinned. The walked grid and the finds are
                // sent before the first frame, so the sheet never slides in out of date.
                this._asked = -1;
                this.SendWalked();
                this.QueueNewFinds();
                this.ShowFaces();
                this.ShowDots();
            }
        }

        public void Close()
        {
            if (this.IsOpen)
            {
                this.IsOpen = false;
                this.group.interactable = this.group.blocksRaycasts = false;
                if (this.bubbles != null)
                {
                    this.bubbles.Hide();
                }
                if (EventSystem.current != null)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
                // Pending draw-ins finish at once, so they are not replayed on the next opening.
                foreach (int number in this._waiting)
                {
                    this._shown[number] = byte.MaxValue;
                }
                this._waiting.Clear();
                this._started.Clear();
                this.SendKnown();
            }
        }

        private void Update()
        {
            // Only moves while _progress has not reached its target.
            if (!Mathf.Approximately(this._progress, this.IsOpen ? 1f : 0f))
            {
                // Unscaled time, so the sheet still moves while the game's time scale is 0. A
                // frame counts for at most 0.05 s, so one long frame cannot jump the slide.
                // Example: with openTime 0.35 and frames of 0.016 s, each step is about 0.046,
                // which is about 22 frames.
                float step = Mathf.Min(Time.unscaledDeltaTime, 0.05f) / Mathf.Max(this.IsOpen ? this.openTime : this.closeTime, 0.01f);
                this._progress = Mathf.MoveTowards(this._progress, this.IsOpen ? 1f : 0f, step);
                this.Place();
            }
            if (this.IsOpen)
            {
                if (this.memory != null && this.memory.Changes != this._changesSeen)
                {
                    this.SendWalked();
                    this.QueueNewFinds();
                }
                this.DrawIn();
                this.MoveMark();
                this.ShowFaces();
                this.ShowDots();
                this.KeepOneChosen();
                EventSystem events = EventSystem.current;
                GameObject chosen = (Controls.Pad && events != null) ? events.currentSelectedGameObject : null;
                foreach (RectTransform face in this.faces)
                {
                    float scale = (face.gameObject == chosen) ? 1.25f : 1f;
                    face.localScale = new Vector3(scale, scale, 1f);
                }
            }
        }

        private void Place()
        {
            // Closing uses progress squared. At progress 0.5, t is 0.25 and the sheet is 1150 ×
            // 0.75 = 862.5 units above its open position.
            float t = this.IsOpen ? Ease.OutBack(this._progress, 0.6f) : (this._progress * this._progress);
            this.sheet.anchoredPosition = this._home + Vector2.up * (Away * (1f - t));
            // Fully visible whenever it is even slightly open, so the sheet slides rather than
            // fades.
            this.group.alpha = ((this._progress > 0f) ? 1f : 0f);
            if (this.veil != null)
            {
                Color color = this.veil.color;
                // The veil follows the slide: with a strength of 0.4 at progress 0.5, its alpha is
                // 0.2.
                color.a = this.veilStrength * this._progress;
                this.veil.color = color;
            }
        }

        private void QueueNewFinds()
        {
            if (this.memory != null)
            {
                this._changesSeen = this.memory.Changes;
                int waitingBefore = this._waiting.Count;
                for (int i = 1; i <= this.memory.Count; i++)
                {
                    // Numbers from 256 up have no pixel in _known.
                    if (i >= this._shown.Length)
                    {
                        break;
                    }
                    if (this.memory.HasSeen(i) && this._shown[i] == 0 && !this._waiting.Contains(i))
                    {
                        this._waiting.Add(i);
                    }
                }
                if (this._waiting.Count != waitingBefore)
                {
                    // A new batch waits for the sheet to finish opening. At progress 0.4 with
                    // openTime 0.35, the first thing starts 0.21 s from now; when the sheet is
                    // fully open, it starts at once.
                    if (waitingBefore == 0)
                    {
                        this._drawFrom = Time.unscaledTime + Mathf.Max(0f, (1f - this._progress) * this.openTime);
                    }
                    // The gap shrinks so that even a large batch has started within 2.5 s: 40
                    // waiting gives 0.0625 s instead of 0.14.
                    this._gap = Mathf.Min(this.drawInGap, 2.5f / this._waiting.Count);
                    // Only the newly added entries get start times, each one gap after the one
                    // before. Things already waiting keep their times.
                    while (this._started.Count < this._waiting.Count)
                    {
                        this._started.Add((this._started.Count == 0) ? this._drawFrom : (this._started[this._started.Count - 1] + this._gap));
                    }
                }
            }
        }

        private void DrawIn()
        {
            if (this._waiting.Count != 0)
            {
                bool changed = false;
                // Goes backwards so that RemoveAt does not skip the next entry.
                for (int i = this._waiting.Count - 1; i >= 0; i--)
                {
                    // Before its start time the value is negative and clamps to 0, so a queued
                    // thing stays blank until its turn.
                    float drawn = Mathf.Clamp01((Time.unscaledTime - this._started[i]) / Mathf.Max(this.drawInTime, 0.01f));
                    byte shade = (byte)Mathf.RoundToInt(drawn * 255f);
                    if (shade != this._shown[this._waiting[i]])
                    {
                        this._shown[this._waiting[i]] = shade;
                        changed = true;
                    }
                    if (drawn >= 1f)
                    {
                        this._waiting.RemoveAt(i);
                        this._started.RemoveAt(i);
                    }
                }
                if (changed)
                {
                    this.SendKnown();
                }
            }
        }

        private void SendKnown()
        {
            if (this._known != null)
            {
                // Copies the whole array into the texture, then uploads it. No mipmaps are made,
                // and the pixels stay readable.
                this._known.SetPixelData(this._shown, 0, 0);
                this._known.Apply(false, false);
            }
        }

        private void SendWalked()
        {
            if (this._walked != null && this.memory != null)
            {
                // Records Changes here too, so a grid sent while closed is not sent again for the
                // same change.
                this._changesSeen = this.memory.Changes;
                this._walked.SetPixelData(this.memory.Walked, 0, 0);
                this._walked.Apply(false, false);
            }
        }

        private void ShowFaces()
        {
            if (this.memory != null && this.memory.area.width > 0f)
            {
                // Creatures and faces are paired by index. Any entries past the shorter array are
                // ignored.
                for (int i = 0; i < this.creatures.Length && i < this.faces.Length; i++)
                {
                    Creature creature = this.creatures[i];
                    bool met = creature != null && creature.Met;
                    if (this.faces[i].gameObject.activeSelf != met)
                    {
                        this.faces[i].gameObject.SetActive(met);
                    }
                    if (met)
                    {
                        this.faces[i].anchoredPosition = this.OnPaper(creature.transform.position);
                        if (i < this.ticks.Length && this.ticks[i] != null)
                        {
                            // A face's tick shows when its creature reports Content.
                            this.ticks[i].enabled = creature.Content;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first dots mark the first to-dos in order. To-dos beyond the number of dots are not
        /// shown.
        /// </summary>
        private void ShowDots()
        {
            this._toDo.Clear();
            if (this.memory != null && this.memory.area.width > 0f)
            {
                this.memory.ThingsToDo(this._toDo);
            }
            for (int i = 0; i < this.dots.Length; i++)
            {
                bool toDo = i < this._toDo.Count;
                if (this.dots[i].gameObject.activeSelf != toDo)
                {
                    this.dots[i].gameObject.SetActive(toDo);
                }
                if (toDo)
                {
                    this.dots[i].anchoredPosition = this.OnPaper(this._toDo[i]);
                }
            }
        }

        public void Ask(int number)
        {
            if (this.IsOpen && this.bubbles != null && number >= 0 && number < this.creatures.Length && this.creatures[number] != null)
            {
                // With mouse or keys, a click leaves nothing selected. With a controller, the
                // selection stays so that KeepOneChosen has a face to keep.
                if (EventSystem.current != null && !Controls.Pad)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
                Bubble lastBubble = this.creatures[number].LastBubble;
                // Asking the same creature again while a bubble is showing hides it. A creature
                // with no last bubble also just hides the bubble.
                if (lastBubble == null || (this._asked == number && this.bubbles.Showing != null))
                {
                    this.bubbles.Hide();
                    this._asked = -1;
                }
                else
                {
                    this._asked = number;
                    // Converts the face's position into the bubble frame's local space and pins
                    // the bubble 26 units above it.
                    Vector2 face = this.bubbles.frame.InverseTransformPoint(this.faces[number].position);
                    this.bubbles.Pin(face + new Vector2(0f, 26f), lastBubble);
                }
            }
        }

        /// <summary>
        /// Maps world x and z to the drawing's size, with 0 at the middle of the area. Example:
        /// area x 0, width 256, drawing width 1024, place x 64 gives (0.25 − 0.5) × 1024 = −256.
        /// </summary>
        private Vector2 OnPaper(Vector3 place)
        {
            Rect area = this.memory.area;
            Rect rect = this.drawing.rectTransform.rect;
            return new Vector2(((place.x - area.x) / area.width - 0.5f) * rect.width, ((place.z - area.y) / area.height - 0.5f) * rect.height);
        }

        private void MoveMark()
        {
            if (this.mark != null && this.ant != null && this.memory != null && this.memory.area.width > 0f)
            {
                this.mark.anchoredPosition = this.OnPaper(this.ant.Centre);
                Vector3 forward = this.ant.transform.forward;
                // The heading only changes when the flat part of forward is longer than 0.2 (0.04
                // squared).
                if (forward.x * forward.x + forward.z * forward.z > 0.04f)
                {
                    // The heading is 0 when the ant faces +z, the top of the map, and 90 when it
                    // faces +x. It is negated so that facing +x turns the mark clockwise to point
                    // right.
                    this._heading = Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg;
                }
                this.mark.localRotation = Quaternion.Euler(0f, 0f, -this._heading);
            }
        }
    }
}
