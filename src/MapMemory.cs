using System;
using System.Collections.Generic;
using UnityEngine;

namespace AntWorld
{
    /// <summary>
    /// Remembers, per child of the room, whether the ant has come near it, how strongly each floor
    /// cell has been covered, and which task places it has been near; every change bumps Changes so
    /// a viewer can tell when to redraw.
    /// </summary>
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
        private string[] _names;
        private bool[] _seen;
        /// <summary>
        /// One byte per floor cell, Wide times High (128 × 88 = 11264), row by row from the map's
        /// lower edge; 0 is unwalked and 255 fully walked.
        /// </summary>
        private readonly byte[] _walked = new byte[11264];
        private readonly Collider[] _near = new Collider[256];
        /// <summary>
        /// Children with no collider at all, kept with the box round their renderers, so they can
        /// still be seen by distance.
        /// </summary>
        private readonly List<ValueTuple<int, Bounds>> _untouchable = new List<ValueTuple<int, Bounds>>();
        /// <summary>
        /// Each task place: its interactable, its index there, and the story mark it is kept under.
        /// </summary>
        private readonly List<ValueTuple<Interactable, int, string>> _spots = new List<ValueTuple<Interactable, int, string>>();
        /// <summary>
        /// The Interactable.All count the spot list was built for; -1 forces a first build.
        /// </summary>
        private int _spotsListedFor = -1;
        private float _nextLook;
        public int Changes { get; private set; }
        public event Action Restored;
        /// <summary>
        /// Number of things in the room; slot 0 of the arrays is never used, so this is one less
        /// than their length.
        /// </summary>
        public int Count
        {
            get
            {
                bool flag = _seen == null;
                int result;
                if (flag)
                {
                    result = 0;
                }
                else
                {
                    result = _seen.Length - 1;
                }
                return result;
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
        /// Builds the name and seen tables once; every public entry calls it, so it is harmless to
        /// call again.
        /// </summary>
        private void Learn()
        {
            bool flag = _seen != null;
            if (!flag)
            {
                int childCount = this.room != null ? this.room.childCount : 0;
                this._names = new string[childCount + 1];
                this._seen = new bool[childCount + 1];
                Dictionary<string, int> dictionary = new Dictionary<string, int>();
                for (int j = 1; j <= childCount; j++)
                {
                    Transform child = this.room.GetChild(j - 1);
                    int num;
                    dictionary.TryGetValue(child.name, out num);
                    dictionary[child.name] = num + 1;
                    // A repeated name gets its place among its namesakes added, e.g. a third
                    // "Leaf" becomes "Leaf 3", so that saved names stay unique.
                    this._names[j] = ((num != 0) ? (child.name + " " + (num + 1).ToString()) : child.name);
                    bool flag3 = child.GetComponentInChildren<Collider>() != null;
                    if (!flag3)
                    {
                        Renderer[] componentsInChildren = child.GetComponentsInChildren<Renderer>();
                        bool flag4 = componentsInChildren.Length == 0;
                        if (!flag4)
                        {
                            // Starts from the first renderer's box rather than an empty one, which
                            // would keep the world origin inside.
                            Bounds bounds = componentsInChildren[0].bounds;
                            foreach (Renderer renderer in componentsInChildren)
                            {
                                bounds.Encapsulate(renderer.bounds);
                            }
                            this._untouchable.Add(new ValueTuple<int, Bounds>(j, bounds));
                        }
                    }
                }
            }
        }
        private void Update()
        {
            bool flag = this.ant == null || Time.time < this._nextLook;
            if (!flag)
            {
                this._nextLook = Time.time + this.lookEvery;
                this.Look();
            }
        }
        public bool HasSeen(int number)
        {
            return this._seen != null && number > 0 && number < this._seen.Length && this._seen[number];
        }
        /// <summary>
        /// Requires ant to be set; Update only calls it then.
        /// </summary>
        public void Look()
        {
            this.Learn();
            Vector3 centre = this.ant.Centre;
            // Fills at most 256 colliders; more than that in reach are left for a later look.
            int num = Physics.OverlapSphereNonAlloc(centre, this.thingReach, this._near, -1, QueryTriggerInteraction.Ignore);
            for (int i = 0; i < num; i++)
            {
                Transform parent = this._near[i].transform;
                // Climbs to the direct child of the room; a collider outside the room climbs to
                // null and is skipped.
                while (parent != null && parent.parent != this.room)
                {
                    parent = parent.parent;
                }
                bool flag = parent != null;
                if (flag)
                {
                    this.See(parent.GetSiblingIndex() + 1);
                }
            }
            foreach (ValueTuple<int, Bounds> valueTuple in this._untouchable)
            {
                int item = valueTuple.Item1;
                Bounds item2 = valueTuple.Item2;
                bool flag2 = item2.SqrDistance(centre) < this.thingReach * this.thingReach;
                if (flag2)
                {
                    this.See(item);
                }
            }
            this.Walk(centre);
            this.SeeSpots(centre);
        }
        private void See(int number)
        {
            bool flag = number <= 0 || number >= this._seen.Length || this._seen[number];
            if (!flag)
            {
                this._seen[number] = true;
                int changes = this.Changes;
                this.Changes = changes + 1;
            }
        }
        private void Walk(Vector3 place)
        {
            bool flag = this.area.width <= 0f || this.area.height <= 0f;
            if (!flag)
            {
                // Cells are square, sized by the width alone: a 256 wide area gives 2 units per
                // cell and a floorReach of 12 covers 6 cells.
                float meters = this.area.width / 128f;
                float sell = (place.x - this.area.x) / meters;
                float cell = (place.z - this.area.y) / meters;
                float num = this.floorReach / meters;
                bool flag2 = false;
                for (int i = Mathf.Max(0, Mathf.FloorToInt(cell - num)); i <= Mathf.Min(87, Mathf.CeilToInt(cell + num)); i++)
                {
                    for (int j = Mathf.Max(0, Mathf.FloorToInt(sell - num)); j <= Mathf.Min(127, Mathf.CeilToInt(sell + num)); j++)
                    {
                        float num2 = Mathf.Sqrt(((float)j + 0.5f - sell) * ((float)j + 0.5f - sell) + ((float)i + 0.5f - cell) * ((float)i + 0.5f - cell));
                        // Full strength out to about 55% of the reach and fading to 0 at its edge;
                        // at half the reach, (1 − 0.5) × 2.2 = 1.1 clamps to 255.
                        byte b = (byte)Mathf.RoundToInt(Mathf.Clamp01((1f - num2 / num) * 2.2f) * 255f);
                        int num3 = i * 128 + j;
                        // Cells only ever grow brighter, so walking past the rim of a covered area
                        // never dims it.
                        bool flag3 = b > this._walked[num3];
                        if (flag3)
                        {
                            this._walked[num3] = b;
                            flag2 = true;
                        }
                    }
                }
                bool flag4 = flag2;
                if (flag4)
                {
                    int changes = this.Changes;
                    this.Changes = changes + 1;
                }
            }
        }
        /// <summary>
        /// Marks everything found, walked and visited at once, including every task place in the
        /// story.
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
            bool flag = this.story != null;
            if (flag)
            {
                this.ListSpots();
                for (int k = 0; k < this._spots.Count; k++)
                {
                    this.story[this._spots[k].Item3] = 1;
                }
            }
            int changes = this.Changes;
            this.Changes = changes + 1;
        }
        private void ListSpots()
        {
            // Rebuilt only when the number of interactables changes; a swap that keeps the count
            // keeps the old list.
            bool flag = this._spotsListedFor == Interactable.All.Count;
            if (!flag)
            {
                this._spotsListedFor = Interactable.All.Count;
                this._spots.Clear();
                foreach (Interactable interactable in Interactable.All)
                {
                    for (int i = 0; i < interactable.Spots; i++)
                    {
                        this._spots.Add(new ValueTuple<Interactable, int, string>(interactable, i, "seen." + interactable.name + "." + i.ToString()));
                    }
                }
            }
        }
        private void SeeSpots(Vector3 place)
        {
            bool flag = this.story == null;
            if (!flag)
            {
                this.ListSpots();
                bool changed = false;
                for (int i = 0; i < this._spots.Count; i++)
                {
                    ValueTuple<Interactable, int, string> valueTuple = this._spots[i];
                    Interactable item = valueTuple.Item1;
                    int item2 = valueTuple.Item2;
                    string item3 = valueTuple.Item3;
                    bool flag2 = item == null;
                    if (!flag2)
                    {
                        // A place already marked is not measured again.
                        bool flag3 = this.story[item3] != 0;
                        if (!flag3)
                        {
                            bool flag4 = item.SpotAway(item2, place) > this.spotReach;
                            if (!flag4)
                            {
                                this.story[item3] = 1;
                                changed = true;
                            }
                        }
                    }
                }
                bool flag5 = changed;
                if (flag5)
                {
                    int changes = this.Changes;
                    this.Changes = changes + 1;
                }
            }
        }
        /// <summary>
        /// Adds the positions of places the ant has been near that are still open; the list is not
        /// cleared first.
        /// </summary>
        public void ThingsToDo(List<Vector3> into)
        {
            bool flag = this.story == null;
            if (!flag)
            {
                this.ListSpots();
                for (int i = 0; i < this._spots.Count; i++)
                {
                    ValueTuple<Interactable, int, string> valueTuple = this._spots[i];
                    Interactable item = valueTuple.Item1;
                    int item2 = valueTuple.Item2;
                    string item3 = valueTuple.Item3;
                    bool flag2 = item != null && this.story[item3] != 0 && item.SpotOpen(item2);
                    if (flag2)
                    {
                        into.Add(item.Spot(item2));
                    }
                }
            }
        }
        public string[] SeenNames()
        {
            this.Learn();
            List<string> list = new List<string>();
            for (int i = 1; i < this._seen.Length; i++)
            {
                bool flag = this._seen[i];
                if (flag)
                {
                    list.Add(this._names[i]);
                }
            }
            return list.ToArray();
        }
        public string WalkedText()
        {
            return Convert.ToBase64String(this._walked);
        }
        /// <summary>
        /// Replaces all memory with a saved one; names no longer in the room are dropped, and a
        /// walked text of the wrong length or bad base64 leaves the floor blank.
        /// </summary>
        public void Restore(string[] names, string walked)
        {
            this.Learn();
            Array.Clear(this._seen, 0, this._seen.Length);
            Array.Clear(this._walked, 0, this._walked.Length);
            bool flag = names != null;
            if (flag)
            {
                foreach (string value in names)
                {
                    int num = Array.IndexOf<string>(this._names, value);
                    bool flag2 = num > 0;
                    if (flag2)
                    {
                        this._seen[num] = true;
                    }
                }
            }
            bool flag3 = !string.IsNullOrEmpty(walked);
            if (flag3)
            {
                try
                {
                    byte[] array = Convert.FromBase64String(walked);
                    bool flag4 = array.Length == this._walked.Length;
                    if (flag4)
                    {
                        Array.Copy(array, this._walked, array.Length);
                    }
                }
                catch (FormatException)
                {
                    Debug.LogWarning("AntWorld: could not read the walked part of the map from the saved game.");
                }
            }
            bool flag5 = this.ant != null;
            if (flag5)
            {
                // Looks once at once, so the ant's current surroundings count straight after
                // loading.
                this.Look();
            }
            int changes = this.Changes;
            this.Changes = changes + 1;
            Action restored = this.Restored;
            if (restored != null)
            {
                restored();
            }
        }
    }
}
