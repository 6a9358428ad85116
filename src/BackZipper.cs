using UnityEngine;

namespace AntWorld
{
    /// <summary>The zip in the ant's back, through which its things go in and come out. It is not there until
    /// wanted: it grows out of the back, then its pull runs along it and the gap opens, and back again to shut.
    /// The inventory screen and an item flying in each say how far; the zip shows the larger of each.</summary>
    public class BackZipper : MonoBehaviour
    {
        [Tooltip("The whole zip, a child of the ant. It grows out of the back while shown and is switched off while not.")]
        public Transform zip;

        [Tooltip("The pull. It runs from where it sits in the scene, by pullTravel (in the zip's space), as the zip opens.")]
        public Transform pull;
        public Vector3 pullTravel = new Vector3(0f, 0f, -0.2f);

        [Tooltip("The gap between the teeth: widened across from nothing as the zip opens.")]
        public Transform gap;

        [Tooltip("The mouth of the gap, where things go in and come out.")]
        public Transform mouth;

        float _screenShown, _screenOpen, _itemShown, _itemOpen;
        Vector3 _zipSize = Vector3.one, _gapSize = Vector3.one, _pullHome;

        /// <summary>Where the zip opens, in the world.</summary>
        public Vector3 Opening => mouth != null ? mouth.position : zip != null ? zip.position : transform.position;

        void Awake()
        {
            // The scene's sizes and places are the zip fully there and shut.
            if (zip != null) _zipSize = zip.localScale;
            if (gap != null) _gapSize = gap.localScale;
            if (pull != null) _pullHome = pull.localPosition;
            Draw();
        }

        /// <summary>For the inventory screen: how far the zip is there, and how far open, each 0 to 1.</summary>
        public void Show(float shown, float open)
        {
            _screenShown = Mathf.Clamp01(shown);
            _screenOpen = Mathf.Clamp01(open);
            Draw();
        }

        /// <summary>The same, for an item flying in.</summary>
        public void ShowForItem(float shown, float open)
        {
            _itemShown = Mathf.Clamp01(shown);
            _itemOpen = Mathf.Clamp01(open);
            Draw();
        }

        void Draw()
        {
            float shown = Mathf.Max(_screenShown, _itemShown);
            float open = Mathf.Max(_screenOpen, _itemOpen);
            if (zip != null)
            {
                // Never the ant itself, which must stay on.
                if (zip != transform) zip.gameObject.SetActive(shown > 0f);
                zip.localScale = _zipSize * Ease.OutBack(shown, 1.2f);
            }
            if (pull != null) pull.localPosition = _pullHome + pullTravel * Ease.InOut(open);
            if (gap != null) gap.localScale = new Vector3(_gapSize.x * open, _gapSize.y, _gapSize.z);
        }
    }
}
