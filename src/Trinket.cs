using UnityEngine;

namespace AntWorld
{
    /// A trinket the ant is given and keeps: it has no use.
    public class Trinket : Item
    {
        /// Nothing: a trinket is not used.
        public override void Use() { }
    }
}
