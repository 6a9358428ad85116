using UnityEngine;

namespace AntWorld
{
    /// <summary>One thing the ant may have in a pocket.</summary>
    public abstract class Item : MonoBehaviour
    {
        [Tooltip("The name saved games know this item by. Do not change it once players have it.")]
        public string id;
        [Tooltip("Its name on the inventory screen.")]
        public string title;
        [Tooltip("One line for the inventory screen: what it is and what it may be good for.")]
        public string hint;
        [Tooltip("Its picture on the inventory screen.")]
        public Sprite icon;
        /// <summary>
        /// Where on the ant it is worn.
        /// </summary>
        public ItemPlace place;
        [Tooltip("The ant can have several of it at once (tufts of cotton). The inventory shows how many.")]
        public bool stacks;

        public abstract void Use();
        /// <summary>
        /// Overridable, so an item may change its picture with its state.
        /// </summary>
        public virtual Sprite Picture => icon;

        /// <summary>True when the item has a use of its own.</summary>
        public virtual bool HasOwnUse => false;
    }
}
