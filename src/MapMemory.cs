/*
 * Keeps what the ant has found in the room: a flag for each child of the room, a 128 by 88 grid of
 * how strongly each floor cell has been passed near, and marks in the story for places with
 * something to do. Update calls Look at most once every lookEvery seconds. Look numbers the
 * children once, marks as seen each child close to the ant, paints the grid round the ant and sets
 * story marks for spots within spotReach. Every change raises Changes, so a reader can compare it
 * with the last value it saw and redraw only then. SeenNames and WalkedText turn the state into
 * text for saving, and Restore reads it back and then raises Restored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace AntWorld
{
    public class MapMemory : MonoBehaviour
    {
        [Tooltip("The room. Each of its children is one thing on the map; the map knows them by their order (the first is number 1).")]
        public Transform room;
        [Tooltip("What the map covers, in world units: x and z of its lower left corner, its width and its depth.")]
        public Rect area;
        [Tooltip("The story. It keeps which places with something to do the ant has been near (the marks \"seen.NAME.N\").")]
        public Story story;
        public const int Wide = 128;
        public const int High = 88;
        [Tooltip("The number of the room itself (its floor and walls) among those children.")]
        public int roomNumber = 1;
        public AntController ant;
        [Tooltip("The ant has been to a thing when it comes this close to it, in world units.")]
        public float thingReach = 7.5f;
        [Tooltip("How far round itself the ant takes in the floor and the walls, in world units.")]
        public float floorReach = 12f;
        [Tooltip("The ant has been near a place with something to do when it comes this close to it, in world units (the real distance, as for the things). It is as far as the floor is drawn in round the ant, about three quarters of the reach above: a dot never stands on blank paper.")]
        public float spotReach = 9f;
        [Tooltip("Seconds between two looks around.")]
        public float lookEvery = 0.15f;
        /// <summary>
        /// Display names by child number, with index 0 unused. Repeated names get their count
        /// added: three children named "Leaf" become "Leaf", "Leaf 2" and "Leaf 3".
        /// </summary>
        private string[] _names;
        private bool[] _seen;
        /// <summary>
        /// One byte per cell, row by row, so row i and column j sit at i * Wide + j. 0 is untouched
        /// and 255 is fully drawn. Walk only ever raises a cell; SeeAll and Restore overwrite the
        /// whole grid.
        /// </summary>
        private readonly byte[] _walked = new byte[Wide * High];
        /// <summary>
        /// Shared buffer for the sphere query. At most 256 colliders are reported per look, and any
        /// beyond that are not seen on that look.
        /// </summary>
        private readonly Collider[] _near = new Collider[256];
        /// <summary>
        /// Children with no collider anywhere below them, each with the box round all its
        /// renderers. Look tests these by distance, because the sphere query cannot find them.
        /// </summary>
        private readonly List<(int number, Bounds box)> _untouchable = new List<(int number, Bounds box)>();
        private readonly List<(Interactable thing, int spot, string mark)> _spots = new List<(Interactable thing, int spot, string mark)>();
        /// <summary>
        /// The size of Interactable.All when _spots was last built. -1 makes the first ListSpots
        /// build it.
        /// </summary>
        private int _spotsListedFor = -1;
        private float _nextLook;
        /// <summary>
        /// A running count of changes, not a total of anything. Readers keep the last value they
        /// saw and compare it with this one.
        /// </summary>
        public int Changes { get; private set; }
        public event Action Restored;
        public int Count
        {
            get
            {
                // Children are numbered from 1, so the array is one longer than the count. Before
                // Learn has run, this is 0.
                return _seen == null ? 0 : _seen.Length - 1;
            }
        }
        public byte[] Walked
        {
            get
            {
                return this._walked;
            }
        }
        private void Awake()
        {
            Learn();
        }
        /// <summary>
        /// Runs its body only once, while _seen is still null, so every public entry can call it
        /// safely before Awake has run. A missing room gives empty arrays with only the unused
        /// index 0.
        /// </summary>
        private void Learn()
        {
            if (_seen == null)
            {
                int childCount = this.room != null ? this.room.childCount : 0;
                this._names = new string[childCount + 1];
                this._seen = new bool[childCount + 1];
                Dictionary<string, int> namesakes = new Dictionary<string, int>();
                for (int j = 1; j <= childCount; j++)
                {
                    Transform child = this.room.GetChild(j - 1);
                    int before;
                    // TryGetValue leaves before at 0 for a name not met yet, so the first child of
                    // a name keeps its plain name.
                    namesakes.TryGetValue(child.name, out before);
                    namesakes[child.name] = before + 1;
                    this._names[j] = before != 0 ? child.name + " " + (before + 1) : child.name;
                    if (child.GetComponentInChildren<Collider>() == null)
                    {
                        Renderer[] renderers = child.GetComponentsInChildren<Renderer>();
                        if (renderers.Length != 0)
                        {
                            // Starts from the first renderer's box rather than an empty Bounds. An
                            // empty Bounds sits at the world origin and would stretch the box out
                            // to it.
                            Bounds bounds = renderers[0].bounds;
                            foreach (Renderer renderer in renderers)
                            {
                                bounds.Encapsulate(renderer.bounds);
                            }
                            this._untouchable.Add((j, bounds));
                        }
                    }
                }
            }
        }
        private void Update()
        {
            // With no ant set, nothing is looked at.
            if (this.ant != null && Time.time >= this._nextLook)
            {
                this._nextLook = Time.time + this.lookEvery;
                this.Look();
            }
        }
        public bool HasSeen(int number)
        {
            // Numbers out of range, and any call before Learn has run, give false.
            return this._seen != null && number > 0 && number < this._seen.Length && this._seen[number];
        }
        public void Look()
        {
            this.Learn();
            Vector3 centre = this.ant.Centre;
            int found = Physics.OverlapSphereNonAlloc(centre, this.thingReach, this._near, Physics.AllLayers, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < found; i++)
            {
                Transform thing = this._near[i].transform;
                // Climbs from the collider's object to the room's direct child. Colliders that do
                // not lie under the room climb to null and are skipped.
                while (thing != null && thing.parent != this.room)
                {
                    thing = thing.parent;
                }
                if (thing != null)
                {
                    // A child's sibling index plus one is its number, matching the numbering in
                    // Learn.
                    this.See(thing.GetSiblingIndex() + 1);
                }
            }
            foreach ((int number, Bounds box) in this._untouchable)
            {
                // SqrDistance is 0 inside the box, so standing over a thing counts. Comparing
                // squares avoids a square root: a thingReach of 7.5 compares against 56.25.
                if (box.SqrDistance(centre) < this.thingReach * this.thingReach)
                {
                    this.See(number);
                }
            }
            this.Walk(centre);
            this.SeeSpots(centre);
        }
        /// <summary>
        /// Counts a change only the first time a number is seen.
        /// </summary>
        private void See(int number)
        {
            if (number > 0 && number < this._seen.Length && !this._seen[number])
            {
                this._seen[number] = true;
                this.Changes++;
            }
        }
        private void Walk(Vector3 place)
        {
            // Cells are square and sized from the width alone. With a width of 256, a cell is 2
            // units and the 88 rows cover 176 units of depth. A floorReach of 12 is then 6 cells.
            if (this.area.width > 0f && this.area.height > 0f)
            {
                float cellSize = this.area.width / Wide;
                float column = (place.x - this.area.x) / cellSize;
                float row = (place.z - this.area.y) / cellSize;
                float reach = this.floorReach / cellSize;
                bool changed = false;
                // Both loops are clamped to the grid, so a place near or past the edge paints only
                // the cells that exist.
                for (int i = Mathf.Max(0, Mathf.FloorToInt(row - reach)); i <= Mathf.Min(High - 1, Mathf.CeilToInt(row + reach)); i++)
                {
                    for (int j = Mathf.Max(0, Mathf.FloorToInt(column - reach)); j <= Mathf.Min(Wide - 1, Mathf.CeilToInt(column + reach)); j++)
                    {
                        float away = Mathf.Sqrt((j + 0.5f - column) * (j + 0.5f - column) + (i + 0.5f - row) * (i + 0.5f - row));
                        // The fall-off is stretched by 2.2 and clamped. Cells stay at 255 out to
                        // about 55% of the reach, then fade to 0 at the edge. Example: a cell 4.5
                        // cells away with a reach of 6 gives (1 - 0.75) × 2.2 = 0.55, which is
                        // 140.
                        byte strength = (byte)Mathf.RoundToInt(Mathf.Clamp01((1f - away / reach) * 2.2f) * 255f);
                        int cell = i * Wide + j;
                        // Keeps the strongest pass over each cell, so walking past a place again
                        // never lightens it.
                        if (strength > this._walked[cell])
                        {
                            this._walked[cell] = strength;
                            changed = true;
                        }
                    }
                }
                if (changed)
                {
                    this.Changes++;
                }
            }
        }
        /// <summary>
        /// Marks every child seen, every cell fully walked and, when there is a story, every listed
        /// spot's mark. It counts this as a single change.
        /// </summary>
        public void SeeAll()
        {
            this.Learn();
            for (int i = 1; i < this._seen.Length; i++)
            {
                this._seen[i] = true;
            }
            for (int j = 0; j < this._walked.Length; j++)
            {
                this._walked[j] = byte.MaxValue;
            }
            if (this.story != null)
            {
                this.ListSpots();
                for (int k = 0; k < this._spots.Count; k++)
                {
                    this.story[this._spots[k].mark] = 1;
                }
            }
            this.Changes++;
        }
        private void ListSpots()
        {
            // Rebuilds the list only when the number of interactables differs from the last build.
            if (this._spotsListedFor != Interactable.All.Count)
            {
                this._spotsListedFor = Interactable.All.Count;
                this._spots.Clear();
                foreach (Interactable interactable in Interactable.All)
                {
                    for (int i = 0; i < interactable.Spots; i++)
                    {
                        // One entry per spot of each interactable. The mark is built from the
                        // object's name and the spot's index, for example "seen.Door.0".
                        this._spots.Add((interactable, i, "seen." + interactable.name + "." + i));
                    }
                }
            }
        }
        private void SeeSpots(Vector3 place)
        {
            if (this.story != null)
            {
                this.ListSpots();
                bool changed = false;
                for (int i = 0; i < this._spots.Count; i++)
                {
                    (Interactable thing, int spot, string mark) = this._spots[i];
                    // Destroyed Unity objects compare equal to null, so their entries are skipped
                    // without being removed.
                    if (thing != null)
                    {
                        // Only spots not yet marked are measured. Once a spot is set to 1 here, it
                        // stays set.
                        if (this.story[mark] == 0)
                        {
                            if (thing.SpotAway(spot, place) <= this.spotReach)
                            {
                                this.story[mark] = 1;
                                changed = true;
                            }
                        }
                    }
                }
                if (changed)
                {
                    this.Changes++;
                }
            }
        }
        /// <summary>
        /// Appends to the caller's list and does not clear it. A spot is added only if the ant has
        /// been near it and SpotOpen says true for it.
        /// </summary>
        public void ThingsToDo(List<Vector3> into)
        {
            if (this.story != null)
            {
                this.ListSpots();
                for (int i = 0; i < this._spots.Count; i++)
                {
                    (Interactable thing, int spot, string mark) = this._spots[i];
                    if (thing != null && this.story[mark] != 0 && thing.SpotOpen(spot))
                    {
                        into.Add(thing.Spot(spot));
                    }
                }
            }
        }
        /// <summary>
        /// Gives names rather than numbers. Restore looks each name back up with Array.IndexOf, so
        /// seen flags are matched to children by name.
        /// </summary>
        public string[] SeenNames()
        {
            this.Learn();
            List<string> list = new List<string>();
            for (int i = 1; i < this._seen.Length; i++)
            {
                if (this._seen[i])
                {
                    list.Add(this._names[i]);
                }
            }
            return list.ToArray();
        }
        /// <summary>
        /// All 128 × 88 = 11264 bytes, as Base64.
        /// </summary>
        public string WalkedText()
        {
            return Convert.ToBase64String(this._walked);
        }
        /// <summary>
        /// Clears both kinds of state first, so anything missing from the save stays unseen. A name
        /// not found, or a null entry, is skipped.
        /// </summary>
        public void Restore(string[] names, string walked)
        {
            this.Learn();
            Array.Clear(this._seen, 0, this._seen.Length);
            Array.Clear(this._walked, 0, this._walked.Length);
            if (names != null)
            {
                foreach (string name in names)
                {
                    int number = Array.IndexOf(this._names, name);
                    if (number > 0)
                    {
                        this._seen[number] = true;
                    }
                }
            }
            if (!string.IsNullOrEmpty(walked))
            {
                try
                {
                    byte[] bytes = Convert.FromBase64String(walked);
                    // A grid of the wrong size is ignored and left blank, as is one that is not
                    // valid Base64.
                    if (bytes.Length == this._walked.Length)
                    {
                        Array.Copy(bytes, this._walked, bytes.Length);
                    }
                }
                catch (FormatException)
                {
                    Debug.LogWarning("AntWorld: could not read the walked part of the map from the saved game.");
                }
            }
            // Looks again at once, so the ant's surroundings are marked even before the next
            // Update.
            if (this.ant != null)
            {
                this.Look();
            }
            // Raises Changes before Restored, so a listener reading Changes during the event
            // already sees the new value.
            this.Changes++;
            this.Restored?.Invoke();
        }
    }
}
