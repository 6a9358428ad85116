using System;
using UnityEngine;

namespace AntWorld
{
    /// <summary>
    /// What a thought or a saying shows: a few pictures in a row, read from left to right. The game
    /// speaks in pictures; words are kept for the keys.
    /// </summary>
    [Serializable]
    public class Bubble
    {
        [Tooltip("The pictures, in the order they are read.")]
        public Sprite[] pictures = new Sprite[0];

        [Tooltip("The picture said with weight: shown larger, and beating. -1 = none.")]
        public int stressed = -1;

        /// <summary>The same bubble with that picture stressed. The pictures are shared, not copied.</summary>
        public Bubble Stressing(int picture)
        {
            return new Bubble { pictures = pictures, stressed = picture };
        }
    }
}
