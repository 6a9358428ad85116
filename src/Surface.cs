using UnityEngine;

namespace AntWorld
{
    /// A thing the ant may walk up.
    public class Surface : MonoBehaviour
    {
        /// Whether the ant can walk up this.
        public bool climbable = true;
    }
}
