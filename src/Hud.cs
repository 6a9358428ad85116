using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace AntWorld
{
    /// <summary>The screen-space head-up display: the sign over what the ant can use, gently bobbing, the
    /// picture of an item it has just got flying into the zip in its back, the item it has on, a line of
    /// advice and the curtain at the end of the chapter.</summary>
    public class Hud : MonoBehaviour
    {
        [Tooltip("The area the signs are placed in: it covers the screen.")]
        public RectTransform frame;

        [Header("The sign over what the ant can use")]
        public RectTransform sign;
        public CanvasGroup signGroup;

        [Tooltip("The picture of what to press: a mouse with its left button lit, or the four buttons of a controller with the left one lit.")]
        public Image signPicture;
        public Sprite signMouse;
        public Sprite signPad;

        [Tooltip("The item the ant would hold out, shown beside the mouse. Hidden when it holds nothing to offer.")]
        public Image signItem;

        [Header("An item the ant has just got")]
        public RectTransform gotCard;
        public Image gotPicture;
        public CanvasGroup gotGroup;

        [Header("Where it goes: the zip in the ant's back")]
        [Tooltip("The zip opens while the picture hangs over the ant, and shuts when the item is in.")]
        public BackZipper zipper;

        [Header("The item the ant has on")]
        public Inventory inventory;
        public RectTransform heldCard;
        public Image heldPicture;
        public CanvasGroup heldGroup;

        [Header("A line of advice")]
        [Tooltip("A few words at the foot of the screen, for the rare thing no picture can say: which key.")]
        public TMP_Text tip;
        public CanvasGroup tipGroup;

        [Header("The end of the chapter")]
        [Tooltip("Black over everything; its strength is set by the ending.")]
        public CanvasGroup curtain;

        Camera _camera;
        float _signShown, _got = -1f;
        Vector3 _signAt;

        public float signTime = 0.14f;

        [Tooltip("How long its picture hangs over the ant, and how far it rises meanwhile.")]
        public float gotSeconds = 0.8f, gotRise = 30f;

        [Tooltip("How long it then takes into the ant's back, how high its way there arches, and how small it is when it goes in.")]
        public float flySeconds = 0.5f, flyArch = 46f, flySize = 0.16f;

        [Tooltip("How long the zip takes to appear, to run open, to run shut again, and to go.")]
        public float zipGrows = 0.24f, zipOpens = 0.42f, zipShuts = 0.34f, zipGoes = 0.22f;

        float _held; // how much of the picture of the ant's item is shown
        float _tipUntil;
        float _zipShown, _zipOpen; // how shut the zip is, and how open, at the moment
        float _keptShown, _keptOpen; // what the zip was at the moment an item was put in, while one is still held out

        Vector2 _gotFrom;
        Transform _gotOver;
        Item _heldKind;

        void Awake()
        {
            signGroup.alpha = 0f;
            gotGroup.alpha = 0f;
            if (heldGroup != null) heldGroup.alpha = 0f;
            if (tipGroup != null) tipGroup.alpha = 0f;
            if (curtain != null) curtain.alpha = 0f;
        }

        // ---- the item the ant has on ---------------------------------------------------------------

        void ShowHeld(bool playing)
        {
            if (heldGroup == null || inventory == null) return;
            Item held = playing ? inventory.EquippedKind : null;

            // Resetting to zero on a change of item replays the pop; the same item held on keeps
            // its scale.
            if (held != null && held != _heldKind) _held = 0f; // a new thing in its hand pops in afresh
            if (held != null)
            {
                _heldKind = held;
                heldPicture.sprite = held.Picture;
            }
            // Takes 0.2 seconds of real time either way; unscaled time keeps it moving while the
            // game is paused.
            _held = Mathf.MoveTowards(_held, held != null ? 1f : 0f, Time.unscaledDeltaTime / 0.2f);

            // Alpha reaches full at half the growth, so the card is opaque while it is still
            // small.
            heldGroup.alpha = Mathf.Clamp01(_held * 2f);
            // The overshoot is used only while growing; shrinking away is linear so the card never
            // bounces as it goes.
            float k = held != null ? Ease.OutBack(_held, 1.4f) : _held;
            heldCard.localScale = new Vector3(k, k, 1f);
        }

        // ---- the sign the ant can use ---------------------------------------------------------------

        public void PointAt(Interactable target, Interactor ant)
        {
            ShowHeld(ant.controller != null && ant.controller.inputEnabled);
            bool hasTarget = target != null;
            if (hasTarget)
            {
                if (signPicture != null && signPad != null)
                    signPicture.sprite = Controls.Pad ? signPad : signMouse;

                // The last target's place is kept in _signAt, so a sign fading out stays where it
                // was after the target is lost.
                _signAt = target.PointNear(ant.Centre) + Vector3.up * target.signHeight;

                // The item it would hold out: shown beside the mouse only when the offer would mean something.
                if (signItem != null)
                {
                    // The item is shown only when there is an offer id as well as an item
                    // equipped.
                    Item offered = ant.inventory != null && ant.Offered.Length > 0 ? ant.inventory.EquippedKind : null;
                    signItem.gameObject.SetActive(offered != null);
                    if (offered != null) signItem.sprite = offered.Picture;
                }
            }

            // signTime is floored at 0.01 so a zero setting does not divide by zero.
            _signShown = Mathf.MoveTowards(_signShown, hasTarget ? 1f : 0f, Time.unscaledDeltaTime / Mathf.Max(signTime, 0.01f));

            Vector2 inFrame;
            bool onScreen = OnScreen(_signAt, out inFrame);
            // Off screen the sign is hidden but _signShown keeps its value, so it returns at the
            // same strength.
            signGroup.alpha = onScreen ? _signShown : 0f;
            if (!onScreen || _signShown <= 0f) return;

            float wobble = Mathf.Sin(Time.unscaledTime * 4.2f) * 5f;
            sign.anchoredPosition = inFrame + new Vector2(0f, 26f + wobble);

            float s = Mathf.Lerp(0.6f, 1f, _signShown);
            sign.localScale = new Vector3(s, s, 1f);
        }

        public void Tip(string words, float seconds = 4.5f)
        {
            if (tip == null || tipGroup == null) return;
            tip.text = words;
            // Seconds are unscaled, so a tip keeps its time through a pause; a new tip replaces
            // the last and restarts its time.
            _tipUntil = Time.unscaledTime + seconds;
        }

        // ---- the card that flies up to where an item goes ------------------------------------------

        public void Got(Sprite picture, Transform over)
        {
            if (picture == null) return;
            gotPicture.sprite = picture;
            _gotOver = over;
            // Read before _got is reset: while a card is still running, the zip keeps its present
            // state so the new card does not make it snap shut and grow again.
            _keptShown = _got >= 0f ? _zipShown : 0f; // a new card may come while there is still the last to go
            _keptOpen = _got >= 0f ? _zipOpen : 0f;
            _got = 0f;
            _gotFrom = new Vector2(0f, 60f);
        }

        void LateUpdate()
        {
            if (tipGroup != null)
            {
                tipGroup.alpha = Mathf.MoveTowards(tipGroup.alpha, Time.unscaledTime < _tipUntil ? 1f : 0f, Time.unscaledDeltaTime * 4f);
            }

            ShowGot();
        }

        void ShowGot()
        {
            if (_got < 0f) return;
            _got += Time.unscaledDeltaTime;

            float fly = gotSeconds + flySeconds;
            // The whole run lasts gotSeconds + flySeconds + zipShuts + zipGoes; with the defaults
            // that is 0.8 + 0.5 + 0.34 + 0.22 = 1.86 seconds, after which _got goes back to -1 and
            // the card and zip rest.
            float total = fly + zipShuts + zipGoes;

            // The zip: appears while the picture hangs over the ant, opens before the fly, shuts again after it, then goes.
            _zipShown = _got < fly + zipShuts
                ? Mathf.Clamp01(_got / Mathf.Max(zipGrows, 0.01f))
                : 1f - Mathf.Clamp01((_got - fly - zipShuts) / Mathf.Max(zipGoes, 0.01f));

            // Opening starts zipOpens before the hang ends, so with the defaults the zip runs open
            // from 0.38 to 0.8 seconds and is fully open as the fly begins.
            _zipOpen = _got < fly
                ? Mathf.Clamp01((_got - (gotSeconds - zipOpens)) / Mathf.Max(zipOpens, 0.01f))
                : 1f - Mathf.Clamp01((_got - fly) / Mathf.Max(zipShuts, 0.01f));

            // A new item may come while the last one is still flying in: the zip stays as it was then.
            if (_got < gotSeconds)
            {
                _zipShown = Mathf.Max(_zipShown, _keptShown);
                _zipOpen = Mathf.Max(_zipOpen, _keptOpen);
            }

            // Ending is checked before the zip is told, so on the last frame the zip receives zero
            // rather than a leftover value.
            if (_got >= total) { _got = -1f; _zipShown = _zipOpen = 0f; }
            if (zipper != null) zipper.ShowForItem(_zipShown, _zipOpen);

            if (_got < 0f || _got >= fly)
            {
                gotGroup.alpha = 0f;
                return;
            }

            if (_got < gotSeconds)
            {
                // The picture of what the ant got, hanging over its head, above it still if it has moved.
                Vector2 above;
                // If the ant is off screen the card stays at the last place it was seen instead of
                // jumping.
                if (_gotOver != null && OnScreen(_gotOver.position + Vector3.up * 0.8f, out above))
                    _gotFrom = above + new Vector2(0f, 60f + gotRise * _got / Mathf.Max(gotSeconds, 0.01f));

                // The pop takes 0.2 seconds and overshoots its full size before settling.
                float pop = Ease.OutBack(Mathf.Clamp01(_got / 0.2f), 1.6f);
                gotCard.anchoredPosition = _gotFrom;
                gotCard.localScale = new Vector3(pop, pop, 1f);
                gotGroup.alpha = 1f;
                return;
            }

            // Carried into the zip: straight at the opening, arching upwards on the way in.
            float t = (_got - gotSeconds) / Mathf.Max(flySeconds, 0.01f);
            // Smoothstep: t of 0.5 gives 0.5, t of 0.25 gives about 0.16, so the card leaves and
            // lands slowly. The arch adds flyArch at mid-flight and nothing at either end.
            float eased = t * t * (3f - 2f * t);

            Vector2 into = _gotFrom + new Vector2(0f, -140f);
            Vector2 opening;
            // Without a visible zip opening the card falls 140 units below where it hung.
            if (zipper != null && OnScreen(zipper.Opening, out opening)) into = opening;
            gotCard.anchoredPosition = Vector2.Lerp(_gotFrom, into, eased) + new Vector2(0f, flyArch * Mathf.Sin(Mathf.PI * t));
            float s = Mathf.Lerp(1f, flySize, eased);
            gotCard.localScale = new Vector3(s, s, 1f);
            // Alpha stays 1 until t passes about 0.86, then fades to 0 as t reaches 1.
            gotGroup.alpha = Mathf.Clamp01((1f - t) * 7f);
        }

        // ---- where a point in the world falls on the frame --------------------------------------------

        public bool OnScreen(Vector3 world, out Vector2 inFrame)
        {
            inFrame = default;
            // Camera.main is looked up once and kept; it is searched again only while it is
            // missing.
            if (_camera == null) _camera = Camera.main;
            if (_camera == null) return false;

            Vector3 sp = _camera.WorldToScreenPoint(world);
            // A point behind the camera still gets screen coordinates, mirrored, so it is refused
            // here.
            if (sp.z <= 0f) return false; // behind the camera

            // The null camera is what a screen-space overlay canvas needs; with another canvas
            // mode the frame would want its own camera.
            return RectTransformUtility.ScreenPointToLocalPointInRectangle(frame, sp, null, out inFrame);
        }
    }
}
