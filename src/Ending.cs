/*
 * Plays the game's ending as one coroutine and then hands play back to the room. Play starts Run
 * once; Run locks out the ant, cuts between the room and hallway cameras while Creep leads the ant
 * along its way, shows the home thought and then the card, and waits for a press or nine seconds.
 * It then puts the ant back at backInside, tells the flow the ending is finished, and fades the
 * card and curtain away. Playing is true for the whole run, so a second Play meanwhile does
 * nothing.
 */
using System.Collections;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;

namespace AntWorld
{
    /// <summary>
    /// The way out: the ant creeps under the door into the hallway, thinks of home,
    /// and a card is shown before the game goes on in the room.
    /// </summary>
    public class Ending : MonoBehaviour
    {
        public GameFlow flow;
        public Story story;
        public AntController ant;
        public Interactor player;
        public Woodlouse roll;
        public BubbleScreen bubbles;
        public Hud hud;
        public CinemachineBrain brain;

        [Header("The two views")]
        [Tooltip("In the room, low, beside the door: the ant goes under.")]
        public GameObject roomView;
        [Tooltip("In the hallway, looking back at the door: the ant comes out.")]
        public GameObject hallView;

        [Header("The ant's way, in world space")]
        [Tooltip("The mouth of the way under the door, the far side of the door, and where the ant stops in the hallway.")]
        public Vector3 mouth;
        public Vector3 farSide;
        public Vector3 hallStop;

        [Header("What it thinks, and the card")]
        [Tooltip("The ant's thought in the hallway: its home.")]
        public Bubble home = new Bubble();

        public float creepSpeed = 1.5f;

        [Tooltip("Where it stands in the room afterwards, when the game is continued, and the way it faces.")]
        public Vector3 backInside;
        public Quaternion backTurn = Quaternion.identity;

        public CanvasGroup card;

        public bool Playing { get; private set; }

        public void Play()
        {
            if (!Playing) StartCoroutine(Run());
        }

        IEnumerator Run()
        {
            // Set before anything yields, so a call to Play on the next frame sees it and starts
            // no second run.
            Playing = true;
            flow.BeginEnding();
            story["done"] = 1;
            bubbles.Clear();

            // The ant is led under the door and along the far side: first seen from
            // the room, then from the hallway. The views are cut between rather than
            // blended, so the ant does not drift off the screen in between.
            ant.enabled = false;
            // The brain's blend is kept here and put back only after the ant is home again, so
            // every view change in between is a cut.
            var blend = brain.DefaultBlend;
            brain.DefaultBlend =
                new CinemachineBlendDefinition(CinemachineBlendDefinition.Styles.Cut, 0f);

            roomView.SetActive(true);
            if (roll != null) roll.WaveGoodbye(true);

            // Flattened onto the ground, so the ant turns about the up axis only and does not tip
            // towards the door's height.
            Quaternion facing = Quaternion.LookRotation(
                Vector3.ProjectOnPlane(farSide - mouth, Vector3.up).normalized, Vector3.up);

            yield return Creep(mouth, facing, 1f);
            // Stops 45% of the way to the far side, where the room view hands over to the hallway
            // view.
            yield return Creep(Vector3.Lerp(mouth, farSide, 0.45f), facing, 1f);

            roomView.SetActive(false);
            hallView.SetActive(true);
            yield return Creep(farSide, facing, 1f);

            Quaternion horizontal = Quaternion.LookRotation(
                Vector3.ProjectOnPlane(hallStop - farSide, Vector3.up).normalized, Vector3.up);
            // Ducking 0 here: out in the hallway the ant walks the last stretch upright.
            yield return Creep(hallStop, horizontal, 0f);

            // The walk is over, and the idle motion carries the ant from here.
            ant.Led(Vector3.zero, 0f);

            yield return Hold(0.7f);
            player.Think(home);
            yield return Hold(4.2f);

            yield return Fade(hud.curtain, 0f, 1f, 1.1f);
            bubbles.Clear();
            yield return Fade(card, 0f, 1f, 0.6f);

            yield return Hold(1f);
            // Ends on whichever comes first, a press or nine seconds of unscaled time; the hold
            // before it keeps the card up at least a second.
            for (float waited = 0f; waited < 9f && !Pressed(); waited += Time.unscaledDeltaTime) yield return null;

            hallView.SetActive(false);
            if (roll != null) roll.WaveGoodbye(false);
            ant.enabled = true;
            ant.Teleport(backInside, backTurn);
            flow.FinishEnding();

            // One frame passes with the cut still set, so leaving the hallway view is taken as a
            // cut before the saved blend returns.
            yield return null;

            brain.DefaultBlend = blend;
            yield return Fade(card, 1f, 0f, 0.4f);
            yield return Fade(hud.curtain, 1f, 0f, 0.6f);

            Playing = false;
        }

        /// <summary>
        /// Moves the ant by hand at creepSpeed, turning it at up to 220 degrees a second, and tells
        /// it its speed and ducking through Led each frame; on arrival it snaps to the point and
        /// reports no speed.
        /// </summary>
        IEnumerator Creep(Vector3 to, Quaternion facing, float ducking)
        {
            Transform body = ant.transform;

            while (true)
            {
                Vector3 toGo = to - body.position;
                float left = toGo.magnitude;
                float step = creepSpeed * Time.deltaTime;

                body.rotation = Quaternion.RotateTowards(body.rotation, facing, 220f * Time.deltaTime);

                // The ant is told how fast it is being moved, and how far it ducks.
                if (left <= step)
                {
                    body.position = to;
                    ant.Led(Vector3.zero, ducking);
                    yield break;
                }

                Vector3 delta = toGo / left * step;
                body.position += delta;
                // The step is turned back into a speed: at creepSpeed 1.5 and a frame of 0.02 s
                // the step is 0.03 and the ant is told 1.5 a second.
                ant.Led(delta / Mathf.Max(Time.deltaTime, 0.0001f), ducking);
                yield return null;
            }
        }

        /// <summary>
        /// Counts scaled time, unlike Fade and the wait for a press.
        /// </summary>
        static IEnumerator Hold(float seconds)
        {
            for (float t = 0f; t < seconds; t += Time.deltaTime) yield return null;
        }

        static IEnumerator Fade(CanvasGroup what, float from, float to, float seconds)
        {
            if (what == null) yield break;

            float t = 0f;
            while (t < 1f)
            {
                what.alpha = Mathf.Lerp(from, to, t);
                yield return null;
                // Time is counted unscaled and the length floored at 0.01 s; the alpha is set
                // exactly to its end value after the loop.
                t += Time.unscaledDeltaTime / Mathf.Max(seconds, 0.01f);
            }
            what.alpha = to;
        }

        /// <summary>
        /// True for any keyboard key, the left mouse button, or any button Controls reports this
        /// frame.
        /// </summary>
        static bool Pressed()
        {
            var kb = Keyboard.current;
            var mouse = Mouse.current;

            return (kb != null && kb.anyKey.wasPressedThisFrame)
                || (mouse != null && mouse.leftButton.wasPressedThisFrame)
                || Controls.AnyButtonDown;
        }
    }
}
