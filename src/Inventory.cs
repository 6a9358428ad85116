using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace AntWorld
{
    /// <summary>
    /// What the ant is carrying, and what it is wearing.
    ///
    /// The items themselves are in the inspector, each one entry in the
    /// <see cref="catalogue"/> - an item that is not listed there cannot
    /// be found or loaded. The numbers on them are seconds, never frames,
    /// so the game keeps its length at any frame rate.
    /// </summary>
    public class Inventory : MonoBehaviour
    {
        /// <summary>
        /// Every item there is in the game, as prefabs. An item that is
        /// not listed here cannot be found or loaded.
        /// </summary>
        [Tooltip("Every item there is in the game, as prefabs. An item that is not listed here cannot be found or loaded.")]
        public Item[] catalogue = Array.Empty<Item>();

        /// <summary>The ids of the items a new game starts with.</summary>
        [Tooltip("The ids of the items a new game starts with.")]
        public string[] startingItems = Array.Empty<string>();


        private void Awake()
        {
            // Starting items are given only to an inventory that nothing has filled yet.
            if (_items.Count == 0) Restore(null, null);
        }

        /// <summary>
        /// Whether this item is the one worn right now.
        /// </summary>
        public bool IsEquipped(Item kind) => _equipped != null && _equippedKind == kind;
        
        /// <summary>
        /// What this item makes when joined with the worn one, or null if
        /// no recipe joins them.
        /// </summary>
        public Item JoinsWith(Item kind)
        {
            // An item never joins with itself, even when another copy of it is stacked.
            if (kind == null || _equippedKind == null || kind == _equippedKind) return null;
            foreach (var recipe in recipes)
            {
                // A recipe matches in either order, and the first match wins. If its result is not
                // in the catalogue, this returns null without trying later recipes.
                if (recipe.first == kind.id && recipe.second == _equippedKind.id
                    || recipe.first == _equippedKind.id && recipe.second == kind.id)
                    return Kind(recipe.makes);
            }

            return null;
        }
        
        /// <summary>
        /// Told whenever what is carried or worn changes.
        /// </summary>
        public event Action Changed;
        
        
        public IReadOnlyList<Item> Items => _items;
        public Item Equipped => _equipped;
        public Item EquippedKind => _equippedKind;

        /// <summary>
        /// The id of what is worn, so the save can name it; empty when
        /// nothing is worn.
        /// </summary>
        public string EquippedId => _equipped != null ? _equippedKind.id : "";

        /// <summary>
        /// What a handover passes on: the worn item, unless it has a use
        /// of its own.
        /// </summary>
        public string OfferedId => _equipped != null && !_equippedKind.HasOwnUse
            ? _equippedKind.id
            : "";

        /// <summary>How many of an item are stacked together.</summary>
        public int Count(string id)
        {
            var kind = Kind(id);
            return kind != null ? Count(kind) : 0;
        }

        /// <summary>How many of this item are in the inventory.</summary>
        public int Count(Item kind)
        {
            // A null item counts as zero.
            return kind != null && _counts.TryGetValue(kind, out var n) ? n : 0;
        }

        /// <summary>Whether any of an item is in the inventory right now.</summary>
        public bool Has(string id)
        {
            return Count(id) > 0;
        }
        

        /// <summary>
        /// The ids of everything carried, one entry per copy - the form
        /// the save keeps them in, so a stack of three stays a stack of
        /// three through a save and a load.
        /// </summary>
        public string[] ItemIds()
        {
            // Order follows when each item was first added, with copies side by side. Two seeds
            // and a leaf give seed, seed, leaf.
            var ids = new List<string>();
            foreach (var kind in _items)
            for (var i = 0; i < Count(kind); i++)
                ids.Add(kind.id);
            return ids.ToArray();
        }

        /// <summary>
        /// Everything as a save names it: what is carried, and which of
        /// it is worn. With no ids given, the starting items are used.
        /// </summary>
        public void Restore(string[] ids, string equippedId)
        {
            // The worn visual goes at once, with no shrinking, so nothing worn outlives the lists
            // cleared below.
            Remove();
            _items.Clear();
            _counts.Clear();
            // An empty array counts as no save. Unknown ids are skipped, and a repeated id of an
            // item that does not stack keeps one copy.
            foreach (var id in ids != null && ids.Length > 0 ? ids : startingItems)
                Add(Kind(id));
            var worn = string.IsNullOrEmpty(equippedId) ? null : Kind(equippedId);
            // The saved worn item is put back only if it is carried after the load.
            if (worn != null && _items.Contains(worn)) PutOn(worn);
            // Changed fires once for the whole rebuild, because Add never raises it.
            Changed?.Invoke();
        }

        /// <summary>
        /// Puts one of an item into the inventory. Returns whether there
        /// was room - stackable items always fit; only a one-of-a-kind
        /// item already carried can fail.
        /// </summary>
        public bool Give(string id)
        {
            // An id missing from the catalogue also returns false.
            if (!Add(Kind(id))) return false;
            Changed?.Invoke();
            return true;
        }

        /// <summary>
        /// Takes one copy. If that was the last worn copy, its visual is removed at once.
        /// </summary>
        public bool Take(string id)
        {
            var kind = Kind(id);
            if (Count(kind) == 0) return false;
            Drop(kind);
            Changed?.Invoke();
            return true;
        }

        /// <summary>
        /// Puts an item on. It must already be carried. The one put on
        /// before comes off first, so at most one item is worn.
        /// </summary>
        public void Equip(Item kind)
        {
            if (kind == null || !_items.Contains(kind) || IsEquipped(kind)) return;
            // The previous worn item vanishes instantly, while the new one grows in.
            Remove();
            PutOn(kind);
            _growing = StartCoroutine(Resize(_equipped.transform, 0f, 1f, appearTime));
            Changed?.Invoke();
        }

        /// <summary>
        /// Takes the worn item off. Nothing carried is lost; the worn
        /// visual shrinks away and is destroyed.
        /// </summary>
        public void Unequip()
        {
            if (_equipped == null) return;
            // Kept here because the fields are cleared before the shrink finishes.
            var worn = _equipped;
            Carry(_equippedKind.place, false);
            _equipped = null;
            _equippedKind = null;
            // Stops the shrinking copy's own updates while it vanishes, and its growing in: it
            // shrinks from the size it has got to.
            worn.enabled = false;
            if (_growing != null) StopCoroutine(_growing);
            StartCoroutine(Resize(worn.transform, worn.transform.localScale.x, 0f, vanishTime, thenRemove: true));
            Changed?.Invoke();
        }

        /// <summary>
        /// One press on this item - worn, it is taken off; joinable with
        /// the worn one, it joins with it; otherwise it is put on.
        /// </summary>
        public void Click(Item kind)
        {
            if (kind == null || !_items.Contains(kind)) return;
            // The worn check comes first, so clicking the worn item never joins. A join is tried
            // before a plain equip.
            if (IsEquipped(kind)) Unequip();
            else if (JoinsWith(kind) != null) Join(kind);
            else Equip(kind);
        }

        private void Join(Item with)
        {
            var made = JoinsWith(with);
            // Read before Remove clears it.
            var worn = _equippedKind;
            if (made == null) return;
            // Removed before the drops, so Drop does not remove the worn item a second time. One
            // copy of each part is used up: two seeds worn with one leaf leave one seed and no
            // leaf.
            Remove();
            Drop(worn);
            Drop(with);
            Add(made);
            PutOn(made);
            _growing = StartCoroutine(Resize(_equipped.transform, 0f, 1f, appearTime));
            Changed?.Invoke();
            // Raised after Changed, so listeners see the updated lists.
            Made?.Invoke(made);
        }
        
        /// <summary>
        /// Told when, by joining, two things become another.
        /// </summary>
        public event Action<Item> Made;

        /// <summary>
        /// Uses the worn item by asking the item to <see cref="Item.Use"/>
        /// itself. What a use does belongs to the item.
        /// </summary>
        public void Use()
        {
            if (_equipped != null) _equipped.Use();
        }

        /// <summary>The item with this id, by stable identity rather than name.</summary>
        /// <remarks>
        /// A null entry in the catalogue is skipped, not compared to.
        /// </remarks>
        public Item Kind(string id)
        {
            foreach (var kind in catalogue)
                if (kind != null && kind.id == id) return kind;
            return null;
        }

        /// <summary>
        /// Puts one away, by its catalogue identity. An item that stacks
        /// goes on top of the copies already carried.
        /// </summary>
        private bool Add(Item kind)
        {
            if (kind == null) return false;
            int held = Count(kind);
            // An item that does not stack is held at most once.
            if (held > 0 && !kind.stacks) return false;
            if (held == 0) _items.Add(kind);
            _counts[kind] = held + 1;
            return true;
        }

        /// <summary>Takes one away, forgetting it entirely at the last copy.</summary>
        private void Drop(Item kind)
        {
            int held = Count(kind);
            if (held == 0) return;
            if (held > 1)
            {
                _counts[kind] = held - 1;
                return;
            }

            // At the last copy, the worn visual goes first, so nothing stays worn without a
            // carried copy.
            if (IsEquipped(kind)) Remove();
            _counts.Remove(kind);
            _items.Remove(kind);
        }

        /// <summary>
        /// Instantiates the item in the place it is worn.
        /// </summary>
        private void PutOn(Item kind)
        {
            _equipped = UnityEngine.Object.Instantiate(kind, PlaceOf(kind.place));

            // Instantiate would otherwise add "(Clone)" to the name.
            _equipped.name = kind.name;
            _equippedKind = kind;
            Carry(kind.place, true);
        }

        /// <summary>Takes the worn item off at once, without animating.</summary>
        private void Remove()
        {
            if (_equipped == null) return;
            Carry(_equippedKind.place, false);
            // Destroy waits for the end of the frame, so the item is hidden now.
            _equipped.gameObject.SetActive(false);
            UnityEngine.Object.Destroy(_equipped.gameObject);
            _equipped = null;
            _equippedKind = null;
        }

        /// <summary>
        /// The Transform an item is worn under. If the matching Transform
        /// isn't assigned we fall back to the inventory itself.
        /// </summary>
        private Transform PlaceOf(ItemPlace place)
        {
            // Any place other than the jaws or the left antenna goes to the right antenna.
            var holder = place == ItemPlace.Jaws
                  ? jaws
                  : place == ItemPlace.LeftAntenna
                  ? leftAntenna
                  : rightAntenna;
            return holder != null ? holder : transform;
        }

        /// <summary>
        /// Tells the motion script what is in each antenna's hand, so that
        /// antenna holds the pose only while something is actually carried.
        /// </summary>
        private void Carry(ItemPlace place, bool carrying)
        {
            // The jaws have no pose. Left is index 0, and everything else is 1.
            if (motion != null && place != ItemPlace.Jaws)
                motion.SetCarrying(place == ItemPlace.LeftAntenna ? 0 : 1, carrying);
        }

        /// <param name="item">What to scale.</param>
        /// <param name="from">Scale to start at.</param>
        /// <param name="to">Scale to end at.</param>
        /// <param name="seconds">How long the whole thing takes, unscaled.</param>
        /// <param name="thenRemove">
        /// Destroy the item once it has finished - for taking things off.
        /// </param>
        private IEnumerator Resize(Transform item, float from, float to,
            float seconds, bool thenRemove = false)
        {
            // Unscaled time keeps this running while the game is paused. The 0.01 floor avoids
            // dividing by zero. At 0.22 s and 60 fps, each frame adds about 0.076, so the resize
            // takes about 14 frames. The loop stops if the item is destroyed.
            for (var t = 0f; t < 1f && item != null; t += Time.unscaledDeltaTime
                / Mathf.Max(seconds, 0.01f))
            {
                // Out-back on the way in, quadratic on the way out.
                var eased = to > from ? Ease.OutBack(t, 1.4f) : t * t;
                // Unclamped, so the out-back ease can overshoot full size before settling.
                item.localScale = Vector3.one * Mathf.LerpUnclamped(from, to, eased);
                yield return null;
            }

            if (item == null) yield break;
            // Snaps to the exact end scale, since the last step falls short of t = 1.
            item.localScale = Vector3.one * to;
            if (thenRemove) Destroy(item.gameObject);
        }

        /// <summary>One way joining turns two things into a third.</summary>
        [Serializable]
        public struct Recipe
        {
            public string first, second, makes;
        }

        /// <summary>
        /// Entries name items by Item.id, and either order of first and second matches.
        /// </summary>
        public Recipe[] recipes = Array.Empty<Recipe>();

        [Header("Where items are worn")]
        public Transform rightAntenna;

        public Transform leftAntenna;
        public Transform jaws;


        [Header("Putting on and taking off (seconds)")]
        public float appearTime = 0.22f;

        public float vanishTime = 0.12f;

        /// <summary>Where the antennas go while something is being carried.</summary>
        [Tooltip("Told when an antenna carries something, so that it holds still.")]
        public AntSecondaryMotion motion;

        private readonly List<Item> _items = new();

        /// <summary>
        /// Holds the same items as _items, and every count stored here is at least 1.
        /// </summary>
        private readonly Dictionary<Item, int> _counts = new();
        private Item _equipped;
        private Item _equippedKind;

        /// <summary>The worn item growing in, stopped if it comes off before it is full size.</summary>
        private Coroutine _growing;
    }
}
