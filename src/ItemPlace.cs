using UnityEngine;

namespace AntWorld
{
    /// <summary>Where something carried sits on the creature stuck to it.</summary>
    public enum ItemPlace { RightAntenna, LeftAntenna, Jaws }
}
