using TMPro;
using UnityEngine;

namespace AntWorld
{
    /// <summary>
    /// The rubber flap at the foot of the door.
    ///
    /// Until it is propped open on the wedge, pushing at it calls the woodlouse to
    /// deal with it. Once it is propped, an ant that ducks and walks through the
    /// mouth of the way plays the ending; one that walks in upright is told to duck.
    /// </summary>
    public class DoorSeal : Interactable
    {
        public Story story;
        public AntController ant;
        public Interactor player;

        public Woodlouse roll;
        public Ending ending;

        [Tooltip("What the ant thinks when it bumps its head: itself, ducking under the rubber.")]
        public Bubble duck = new Bubble();

        /// <summary>And the words that go with it at the foot of the screen: the key is the one thing a picture cannot say.</summary>
        [Tooltip("And the words that go with it at the foot of the screen: the key is the one thing a picture cannot say.")]
        public string duckTip = "Hold Ctrl to duck";

        /// <summary>
        /// The same for a player with a game controller. {0} is what the controller
        /// calls that button.
        /// </summary>
        [Tooltip("The same for a player with a game controller. {0} is what the controller calls that button.")]
        public string duckTipPad = "Hold {0} to duck";

        [Header("The flap")]
        [Tooltip("What turns to lift the flap: it hangs from this object's x axis.")]
        public Transform hinge;
        [Tooltip("The cork wedge in its place under the flap. Hidden until the ant puts it there.")]
        public GameObject wedge;
        [Tooltip("What keeps an upright ant out of the opening. It is in the way whenever the ant does not duck.")]
        public Collider headroom;

        [Tooltip("How far it hangs out when left alone, when the woodlouse tries it, when he holds it up, and when it rests on the wedge: degrees from straight down.")]
        public float restAngle = 9f;
        public float tryAngle = 26f;
        public float liftedAngle = 76f;
        public float proppedAngle = 67f;

        [Header("The way through")]
        [Tooltip("Where the ant pushes at the flap, and where the sign shows. World space.")]
        public Vector3 pushPoint;
        [Tooltip("The mouth of the way through, on the room's side, and the way it leads. World space.")]
        public Vector3 mouth;
        public Vector3 through = Vector3.left;

        float _angle, _target;
        float _speed = 200f;

        float _flexed = -1f;
        float _bumping;
        float _nextThought;

        public override Vector3 Point => pushPoint;

        public override int Spots => 1;

        /// <summary>
        /// The push spot is offered only before the woodlouse has been called ("roll" 0).
        /// </summary>
        public override bool SpotOpen(int index) => story != null && story["roll"] == Woodlouse.Resting;

        string DuckTip => Controls.Pad ? string.Format(duckTipPad, Controls.Back) : duckTip;

        bool IsOpen => story != null && story["roll"] >= Woodlouse.WayOpen;

        void Start()
        {
            if (story != null) story.Restored += Settle;
            Settle();
        }

        void OnDestroy()
        {
            if (story != null) story.Restored -= Settle;
        }

        void Settle()
        {
            _angle = _target = IsOpen ? proppedAngle : restAngle;
            _flexed = -1f;
            PutWedge(IsOpen);
            Turn();
        }

        /// <summary>Swings the flap to an angle over the given seconds.</summary>
        public void LiftTo(float angle, float seconds)
        {
            _target = angle;
            // The speed is set so the swing from the current angle takes the given seconds;
            // seconds is floored at 0.01.
            _speed = Mathf.Abs(angle - _angle) / Mathf.Max(seconds, 0.01f);
        }

        /// <summary>The wedge is part of the way and not of the flap, so it is still there when the flap is shut again.</summary>
        public void PutWedge(bool there)
        {
            if (wedge != null) wedge.SetActive(there);
        }

        public override void Use(Interactor who)
        {
            int stage = story != null ? story["roll"] : 0;

            // Stage 4 and up means propped. Pushing then only gives the reminder to duck, with the
            // key for the device in use.
            if (stage >= Woodlouse.WayOpen)
            {
                who.Think(duck);
                if (who.hud != null) who.hud.Tip(DuckTip, 4.5f);
                return;
            }

            // The woodlouse being asked of is the woodlouse answering it.
            if (stage == Woodlouse.Holding)
            {
                if (roll != null) roll.Use(who);
                return;
            }

            if (who.motion != null) who.motion.Nod(24f, 0.35f);
            // Starts the 0.7 s wobble of the flap under the push; -1 means no wobble.
            _flexed = 0f;
            if (roll != null) roll.Summon(who);
        }

        void Update()
        {
            _angle = Mathf.MoveTowards(_angle, _target, _speed * Time.deltaTime);

            if (_flexed >= 0f)
            {
                _flexed += Time.deltaTime / 0.7f;
                if (_flexed >= 1f) _flexed = -1f;
            }

            Turn();
            WatchTheWay();
        }

        void Turn()
        {
            float flap = _flexed < 0f
                ? 0f
                : 9f * Mathf.Exp(-4f * _flexed) * Mathf.Abs(Mathf.Cos(_flexed * 11f));

            if (hinge != null) hinge.localRotation = Quaternion.Euler(_angle + flap, 0f, 0f);
        }

        void WatchTheWay()
        {
            if (ant == null) return;

            bool ducking = ant.Crouch > 0.6f;

            // The blocker drops only while the flap is propped and the ant ducks more than 0.6, so
            // an upright ant always meets it.
            if (headroom != null) headroom.enabled = !(IsOpen && ducking);

            // The ending starts only while the player steers, and never twice.
            if (!IsOpen || ending == null || ending.Playing || !ant.inputEnabled) return;

            Vector3 along = ant.Centre - mouth;
            along.y = 0f;

            bool inTheMouth = along.magnitude < 1.5f;
            // The ant has to be moving through at more than 0.15 along the way out, not just
            // standing in the mouth.
            bool going = Vector3.Dot(ant.Velocity, through) > 0.15f;

            if (inTheMouth && ducking && going) { ending.Play(); return; }

            // Walking into the mouth upright gets the ant reminded to duck, no more
            // often than every few seconds.
            bool walkedIn = inTheMouth && !ducking && Vector3.Dot(ant.transform.forward, through) > 0.5f;
            // The bump time resets the moment the ant leaves or ducks, so only 0.8 s of steady
            // upright pushing sets off the reminder.
            _bumping = walkedIn ? _bumping + Time.deltaTime : 0f;

            if (_bumping > 0.8f && Time.time > _nextThought && player != null)
            {
                player.Think(duck);
                if (player.hud != null) player.hud.Tip(DuckTip, 4.5f);
                // Seven seconds of game time pass before the next reminder.
                _nextThought = Time.time + 7f;
            }
        }
    }
}
