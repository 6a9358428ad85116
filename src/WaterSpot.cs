using System.Collections;
using UnityEngine;

namespace AntWorld
{
    /// The water spot where the cotton-tip swab is wetted. It offers itself only when the swab is what the ant
    /// offers and it is not wet already; a dirty swab is scrubbed first.
    public class WaterSpot : Interactable
    {
        /// <summary>
        /// A wet swab is not offered again; a dry or dirty one is.
        /// </summary>
        public override bool Open => inventory != null && inventory.OfferedId == "swab" && Swab.State != Swab.Wet;
        public Inventory inventory;

        public override void Use(Interactor ant)
        {
            if (!Open) return;
            ant.Do(Soak(ant));
        }

        private IEnumerator Soak(Interactor ant)
        {
            if (ant.motion != null) ant.motion.Dip(1, 34f);
            yield return new WaitForSeconds(0.4f);
            // A dirty tip is scrubbed first.
            if (Swab.State == Swab.Dirty && ant.motion != null)
            {
                ant.motion.Scrub(1, 0.7f);
                yield return new WaitForSeconds(0.7f);
            }
            Swab.State = Swab.Wet;
            yield return new WaitForSeconds(0.35f);
            if (ant.motion != null) ant.motion.Dip(1, 0f);
            yield return new WaitForSeconds(0.2f);
        }
    }
}
