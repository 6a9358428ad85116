using System.Collections.Generic;
using UnityEngine;

namespace AntWorld
{
    /// <summary>
    /// A thing in the world that the ant can do something with.
    /// </summary>
    public abstract class Interactable : MonoBehaviour
    {
        /// <summary>How near the ant has to be, in world units, from the middle of the ant to the point below.</summary>
        [Tooltip("How near the ant has to be, in world units, from the middle of the ant to the point below.")]
        public float reach = 3f;

        /// <summary>How far above its point the sign for the player floats, in world units.</summary>
        [Tooltip("How far above its point the sign for the player floats, in world units.")]
        public float signHeight = 1f;

        /// <summary>Told when the ant uses this thing.</summary>
        public abstract void Use(Interactor ant);


        /// <summary>
        /// Every interactable that is currently enabled in the world.
        /// Kept by the interactables themselves as they are enabled and
        /// disabled.
        /// </summary>
        public static readonly List<Interactable> All = new();

        /// <summary>
        /// Overrides must call this base, or the interactable never appears in All.
        /// </summary>
        protected virtual void OnEnable()
        {
            All.Add(this);
        }
        
        /// <summary>
        /// Overrides must call this base, or a disabled or destroyed interactable stays in All.
        /// </summary>
        protected virtual void OnDisable()
        {
            All.Remove(this);
        }

        /// <summary>
        /// The point the ant is told to go to.
        /// </summary>
        public virtual Vector3 Point => transform.position;

        /// <summary>
        /// The point to go to, asked from the ant's own position. By
        /// default the same wherever the ant is.
        /// </summary>
        public virtual Vector3 PointNear(Vector3 ant)
        {
            // The ant's position is ignored here, so every ant is sent to the same point.
            return Point;
        }

        /// <summary>
        /// Whether the thing can be used at all.
        /// </summary>
        public virtual bool Open => true;
        
        /// <summary>
        /// How many places on it an ant can stand. None by default.
        /// </summary>
        public virtual int Spots => 0;

        /// <summary>
        /// Where one of the spots is.
        /// </summary>
        public virtual Vector3 Spot(int index)
        {
            return Point;
        }

        /// <summary>Whether someone could stand in this spot.</summary>
        public virtual bool SpotOpen(int index)
        {
            // No spot is open by default, which fits Spots being zero.
            return false;
        }

        /// <summary>
        /// How far a spot is from the given position.
        /// </summary>
        public virtual float SpotAway(int index, Vector3 from)
        {
            // Straight-line distance. A spot at (3, 0, 4) seen from the origin is 5 away.
            return (Spot(index) - from).magnitude;
        }
    }
}
