// The room half of the "AntWorld" scene, built in code as the scene file would have it: the bathroom and what is in it,
// the ant, the camera rig, the creatures, the items with their catalogue and recipes, the ending and the map's memory.
// Art is blank: every part that is seen is a renderer with a box round it, every picture a blank Sprite named for what
// it shows. One unit is a centimetre: the ant is about 2 long and walks 3.5 a second.
//
// Where each thing stands, and where the ant starts: the table in README.md.
using System.Collections.Generic;
using AntWorld;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.InputSystem;

namespace AntWorld.Player
{
    public static partial class RoomBuilder
    {
        /// <summary>The room: width (x) and depth (z). The map covers it; its sheet is 128 x 88 cells.</summary>
        public const float Wide = 192f, Deep = 132f, WallHigh = 100f;

        /// <summary>Where the ant starts, and the way it faces.</summary>
        public static readonly Vector3 Start = new Vector3(64f, 0f, 66f);
        public static readonly Quaternion StartTurn = Quaternion.Euler(0f, -90f, 0f);

        /// <summary>The layer of thin things (the cord), which the camera looks past.</summary>
        public const int ThinLayer = 8;

        static readonly Dictionary<string, Sprite> Pictures = new Dictionary<string, Sprite>();

        /// <summary>Makes the room's objects and wires them among themselves; sets the room's fields of the parts.</summary>
        public static void Create(Parts p)
        {
            Pictures.Clear();
            var story = new GameObject("Story").AddComponent<Story>();
            p.story = story;
            p.controls = new GameObject("Controls").AddComponent<Controls>();
            Music(p);
            Sun();

            p.bathroom = new GameObject("Bathroom").transform;
            Shell(p.bathroom);
            Ant(p);
            Things(p);
            Rig(p);
            Memory(p);
            Ending(p);
        }

        /// <summary>Sets the room's fields that point at the screens' parts.</summary>
        public static void Wire(Parts p)
        {
            p.player.hud = p.hud;
            p.player.bubbles = p.bubbles;
            foreach (var creature in p.creatures)
                creature.screen = p.bubbles;
            p.ending.flow = p.flow;
            p.ending.bubbles = p.bubbles;
            p.ending.hud = p.hud;
            p.ending.card = p.endingCard;
        }

        // ---- the room itself ---------------------------------------------------------------------------------------

        /// <summary>Floor and walls (the room's own number on the map), and the hallway beyond the door.</summary>
        static void Shell(Transform bathroom)
        {
            var room = Node("Room", bathroom, Vector3.zero);
            Block("Floor", room, new Vector3(Wide * 0.5f, -1f, Deep * 0.5f), new Vector3(Wide + 8f, 2f, Deep + 8f));
            Block("South wall", room, new Vector3(Wide * 0.5f, WallHigh * 0.5f, -2f), new Vector3(Wide + 8f, WallHigh, 4f));
            Block("North wall", room, new Vector3(Wide * 0.5f, WallHigh * 0.5f, Deep + 2f), new Vector3(Wide + 8f, WallHigh, 4f));
            Block("East wall", room, new Vector3(Wide + 2f, WallHigh * 0.5f, Deep * 0.5f), new Vector3(4f, WallHigh, Deep));
            // The west wall, either side of the door (z 40..100).
            Block("West wall", room, new Vector3(-2f, WallHigh * 0.5f, 20f), new Vector3(4f, WallHigh, 40f));
            Block("West wall", room, new Vector3(-2f, WallHigh * 0.5f, 116f), new Vector3(4f, WallHigh, 32f));
            // The hallway: only as much as the ending and a stray ant need.
            Block("Hall floor", room, new Vector3(-34f, -1f, 70f), new Vector3(60f, 2f, 100f));
            Block("Hall wall", room, new Vector3(-66f, WallHigh * 0.5f, 70f), new Vector3(4f, WallHigh, 100f));
            Block("Hall wall", room, new Vector3(-34f, WallHigh * 0.5f, 18f), new Vector3(60f, WallHigh, 4f));
            Block("Hall wall", room, new Vector3(-34f, WallHigh * 0.5f, 122f), new Vector3(60f, WallHigh, 4f));
        }

        static void Sun()
        {
            var sun = new GameObject("Sun");
            sun.transform.rotation = Quaternion.Euler(50f, -30f, 0f);
            var light = sun.AddComponent<Light>();
            light.shadows = LightShadows.Hard;
            RenderSettings.sun = light;
        }

        static void Music(Parts p)
        {
            var go = new GameObject("Music");
            p.music = go.AddComponent<MusicPlayer>();
            p.music.source = go.AddComponent<AudioSource>();
            // The pieces MusicPlayer loads from its folder; once, however often the scene is loaded.
            foreach (var (name, seconds) in new[] { ("Bathwater", 96f), ("Drip Drop", 84f), ("Under the Door", 72f) })
                if (Resources.Load<AudioClip>(MusicPlayer.Folder + "/" + name) == null)
                    StandIn.AddResource(MusicPlayer.Folder + "/" + name, new AudioClip(name, seconds));
        }

        // ---- the ant -----------------------------------------------------------------------------------------------

        static void Ant(Parts p)
        {
            var root = new GameObject("Ant");
            var ant = root.transform;
            ant.SetPositionAndRotation(Start, StartTurn);

            var controller = root.AddComponent<AntController>();
            controller.moveAction = Action("Move", "2DVector(w,s,a,d)", "<Gamepad>/leftStick");
            controller.lookAction = Action("Look", "<Mouse>/delta/x", "<Gamepad>/rightStick/x");
            controller.sprintAction = Action("Sprint", "<Keyboard>/leftShift", "<Gamepad>/leftTrigger", "<Gamepad>/leftStickPress");
            controller.jumpAction = Action("Jump", "<Keyboard>/space", "<Gamepad>/buttonSouth");
            controller.crouchAction = Action("Crouch", "<Keyboard>/leftCtrl", "<Gamepad>/buttonEast");
            p.ant = controller;

            // The body: thorax, head with eyes, jaws and antennae, abdomen with the zip in its back.
            var body = Shape("Body", ant, new Vector3(0f, 0.52f, 0f), new Vector3(0.35f, 0.3f, 0.6f));
            var head = Shape("Head", body, new Vector3(0f, 0.05f, 0.5f), new Vector3(0.45f, 0.35f, 0.4f));
            var eyes = new[]
            {
                Shape("Left eye", head, new Vector3(-0.18f, 0.06f, 0.1f), new Vector3(0.1f, 0.12f, 0.1f)),
                Shape("Right eye", head, new Vector3(0.18f, 0.06f, 0.1f), new Vector3(0.1f, 0.12f, 0.1f)),
            };
            var jaws = Shape("Jaws", head, new Vector3(0f, -0.12f, 0.25f), new Vector3(0.2f, 0.06f, 0.12f));
            var bases = new Transform[2];
            var elbows = new Transform[2];
            var tips = new Transform[2];
            for (int i = 0; i < 2; i++)
            {
                float side = i == 0 ? -1f : 1f;
                string name = i == 0 ? "Left antenna" : "Right antenna";
                bases[i] = Rod(name, head, new Vector3(0.1f * side, 0.12f, 0.15f), 0.45f, 0.04f);
                bases[i].localRotation = Quaternion.Euler(-35f, 25f * side, 0f);
                elbows[i] = Rod(name + " elbow", bases[i], new Vector3(0f, 0f, 0.45f), 0.5f, 0.035f);
                elbows[i].localRotation = Quaternion.Euler(60f, 0f, 0f);
                tips[i] = Node(name + " tip", elbows[i], new Vector3(0f, 0f, 0.5f));
            }
            var abdomen = Shape("Abdomen", body, new Vector3(0f, 0.05f, -0.35f), new Vector3(0.55f, 0.5f, 0.9f), new Vector3(0f, 0f, -0.45f));

            var legs = root.AddComponent<AntLegs>();
            legs.controller = controller;
            legs.body = body;
            legs.legs = Legs(body);
            p.legs = legs;

            var motion = root.AddComponent<AntSecondaryMotion>();
            motion.controller = controller;
            motion.legs = legs;
            motion.head = head;
            motion.abdomen = abdomen;
            motion.antennaBases = bases;
            motion.antennaElbows = elbows;
            motion.eyes = eyes;
            // Carrying, the far half of the antenna points straight ahead: the elbow undoes the base's lift.
            motion.antennaElbowsCarrying = new[] { Quaternion.Euler(35f, 0f, 0f), Quaternion.Euler(35f, 0f, 0f) };
            p.motion = motion;

            var sounds = root.AddComponent<AntSounds>();
            sounds.controller = controller;
            sounds.legs = legs;
            sounds.stepSource = Node("Steps", ant, new Vector3(0f, 0.3f, 0f)).gameObject.AddComponent<AudioSource>();
            sounds.jumpSource = Node("Jumps", ant, new Vector3(0f, 0.5f, 0f)).gameObject.AddComponent<AudioSource>();
            sounds.stepClip = new AudioClip("ant step", 0.08f);
            sounds.jumpClip = new AudioClip("ant jump", 0.25f);
            sounds.landClip = new AudioClip("ant lands", 0.2f);
            p.sounds = sounds;

            var inventory = root.AddComponent<Inventory>();
            inventory.rightAntenna = tips[1];
            inventory.leftAntenna = tips[0];
            inventory.jaws = jaws;
            inventory.motion = motion;
            inventory.startingItems = new[] { "flashlight" };
            Catalogue(inventory);
            p.inventory = inventory;

            var player = root.AddComponent<Interactor>();
            player.controller = controller;
            player.motion = motion;
            player.inventory = inventory;
            player.story = p.story;
            player.head = head;
            p.player = player;

            // The zip on top of the abdomen: there only while wanted.
            var zipper = root.AddComponent<BackZipper>();
            var zip = Shape("Zip", abdomen, new Vector3(0f, 0.26f, -0.45f), new Vector3(0.07f, 0.02f, 0.5f));
            zipper.zip = zip;
            zipper.pull = Shape("Pull", zip, new Vector3(0f, 0.015f, 0.2f), new Vector3(0.08f, 0.03f, 0.06f));
            zipper.gap = Shape("Gap", zip, new Vector3(0f, 0.01f, 0f), new Vector3(0.12f, 0.01f, 0.4f));
            zipper.mouth = Node("Mouth", zip, new Vector3(0f, 0.03f, 0f));
            p.zipper = zipper;

            // The inventory's camera: over the ant's back, looking at the zip. Switched on by the inventory screen.
            var show = Node("Show camera", ant, new Vector3(0f, 2.2f, -2.9f));
            var showCamera = show.gameObject.AddComponent<CinemachineCamera>();
            showCamera.Priority = 20;
            showCamera.LookAt = zip;
            show.gameObject.SetActive(false);
            p.showCamera = show.gameObject;
        }

        /// <summary>Six legs: femur at the hip, tibia at the knee, tarsus at the ankle; two tripods stepping in turn.</summary>
        static AntLeg[] Legs(Transform body)
        {
            var legs = new AntLeg[6];
            string[] names = { "Left front", "Right front", "Left middle", "Right middle", "Left hind", "Right hind" };
            float[] hipZ = { 0.15f, 0f, -0.15f };
            float[] restX = { 0.55f, 0.75f, 0.6f };
            float[] restZ = { 0.6f, 0.05f, -0.55f };
            for (int i = 0; i < 6; i++)
            {
                int pair = i / 2;
                float side = i % 2 == 0 ? -1f : 1f;
                var leg = new AntLeg { name = names[i] };
                leg.femur = Rod(names[i] + " femur", body, new Vector3(0.13f * side, -0.05f, hipZ[pair]), leg.femurLength, 0.05f);
                leg.tibia = Rod(names[i] + " tibia", leg.femur, new Vector3(0f, 0f, leg.femurLength), leg.tibiaLength, 0.04f);
                leg.tarsus = Rod(names[i] + " tarsus", leg.tibia, new Vector3(0f, 0f, leg.tibiaLength), leg.tarsusLength, 0.03f);
                leg.restPosition = new Vector3(restX[pair] * side, 0f, restZ[pair]);
                // Left front, right middle and left hind are one tripod; each leg lifts a little after the one in front.
                leg.tripod = (pair + (i % 2)) % 2;
                leg.phaseOffset = pair * 0.05f;
                leg.kneeDirection = new Vector3(0.4f * side, 1f, 0f);
                legs[i] = leg;
            }
            return legs;
        }

        // ---- the camera rig ----------------------------------------------------------------------------------------

        static void Rig(Parts p)
        {
            var frame = new GameObject("Camera frame").AddComponent<CameraFrame>();
            frame.ant = p.ant;
            frame.transform.SetPositionAndRotation(Start + Vector3.up * 0.6f, StartTurn);
            p.view = frame;

            var follow = new GameObject("Follow camera");
            var camera = follow.AddComponent<CinemachineCamera>();
            camera.Priority = 10;
            camera.Follow = frame.transform;
            camera.LookAt = frame.transform;
            p.followCamera = camera;
            var orbit = follow.AddComponent<CinemachineOrbitalFollow>();
            orbit.Radius = 4.5f;
            orbit.VerticalAxis = new InputAxis { Value = 17.5f, Center = 17.5f, Range = new Vector2(-5f, 60f) };
            orbit.RadialAxis = new InputAxis { Value = 1f, Center = 1f, Range = new Vector2(0.5f, 2.5f) };
            p.orbit = orbit;
            p.cameraInput = follow.AddComponent<CinemachineInputAxisController>();
            var lift = follow.AddComponent<CameraLift>();
            lift.obstacles = ~(1 << ThinLayer);

            var main = new GameObject("Main Camera");
            main.tag = "MainCamera";
            main.transform.SetPositionAndRotation(Start + StartTurn * new Vector3(0f, 1.9f, -4.3f), StartTurn * Quaternion.Euler(17.5f, 0f, 0f));
            var cam = main.AddComponent<Camera>();
            cam.fieldOfView = 55f;
            cam.nearClipPlane = 0.05f;
            cam.farClipPlane = 600f;
            main.AddComponent<AudioListener>();
            var brain = main.AddComponent<CinemachineBrain>();
            brain.DefaultBlend = new CinemachineBlendDefinition(CinemachineBlendDefinition.Styles.EaseInOut, 0.8f);
            p.mainCamera = cam;
            p.brain = brain;
        }

        // ---- the map's memory and the ending -----------------------------------------------------------------------

        static void Memory(Parts p)
        {
            var memory = new GameObject("Map memory").AddComponent<MapMemory>();
            memory.room = p.bathroom;
            memory.area = new Rect(0f, 0f, Wide, Deep);
            memory.story = p.story;
            memory.ant = p.ant;
            memory.roomNumber = 1;
            p.mapMemory = memory;
        }

        static void Ending(Parts p)
        {
            var ending = new GameObject("Ending").AddComponent<Ending>();
            ending.story = p.story;
            ending.ant = p.ant;
            ending.player = p.player;
            ending.roll = p.roll;
            ending.brain = p.brain;
            // The way under the door: its mouth on the room's side, the far side of the wall, a stop in the hallway.
            ending.mouth = new Vector3(DoorWay.x + 0.5f, 0f, DoorWay.z);
            ending.farSide = new Vector3(DoorWay.x - 6f, 0f, DoorWay.z);
            ending.hallStop = new Vector3(DoorWay.x - 16f, 0f, DoorWay.z - 4f);
            ending.backInside = new Vector3(DoorWay.x + 8f, 0f, DoorWay.z - 4f);
            ending.backTurn = Quaternion.Euler(0f, 90f, 0f);
            ending.home = Says("home", "ant family", "glad");
            ending.roomView = View("Room view", new Vector3(5f, 1.4f, DoorWay.z + 5f), new Vector3(0f, 0.6f, DoorWay.z));
            ending.hallView = View("Hall view", new Vector3(-16f, 2.2f, DoorWay.z + 7f), new Vector3(-6f, 0.6f, DoorWay.z - 1f));
            p.ending = ending;
            p.door.ending = ending;
        }

        /// <summary>A still camera of the ending, off until the ending wants it.</summary>
        static GameObject View(string name, Vector3 at, Vector3 looking)
        {
            var go = new GameObject(name);
            go.transform.SetPositionAndRotation(at, Quaternion.LookRotation(looking - at, Vector3.up));
            go.AddComponent<CinemachineCamera>().Priority = 30;
            go.SetActive(false);
            return go;
        }

        // ---- small makings -----------------------------------------------------------------------------------------

        static InputActionReference Action(string name, params string[] bindings)
            => InputActionReference.Create(new InputAction(name, bindings));

        /// <summary>An empty part, placed in its parent's space.</summary>
        static Transform Node(string name, Transform parent, Vector3 at)
        {
            var t = new GameObject(name).transform;
            if (parent != null) t.SetParent(parent, false);
            t.localPosition = at;
            return t;
        }

        /// <summary>A part that is seen: a blank box of that size round its middle (the renderer's bounds).</summary>
        static Transform Shape(string name, Transform parent, Vector3 at, Vector3 size, Vector3 middle = default)
        {
            var t = Node(name, parent, at);
            t.gameObject.AddComponent<MeshRenderer>().localBounds = new Bounds(middle, size);
            return t;
        }

        /// <summary>A thin part that runs along its own z from its pivot: a bone, a leg, an antenna.</summary>
        static Transform Rod(string name, Transform parent, Vector3 at, float length, float thick)
            => Shape(name, parent, at, new Vector3(thick, thick, length), new Vector3(0f, 0f, length * 0.5f));

        /// <summary>Something solid: a blank box the ant stands on or meets, and the camera with it.</summary>
        static Transform Block(string name, Transform parent, Vector3 at, Vector3 size)
        {
            var t = Shape(name, parent, at, size);
            t.gameObject.AddComponent<BoxCollider>().size = size;
            return t;
        }

        /// <summary>A blank picture named for what it shows; one per name.</summary>
        static Sprite Picture(string name)
        {
            if (!Pictures.TryGetValue(name, out var sprite))
                Pictures[name] = sprite = new Sprite(name);
            return sprite;
        }

        /// <summary>A bubble of pictures, read left to right.</summary>
        static Bubble Says(params string[] pictures)
        {
            var bubble = new Bubble { pictures = new Sprite[pictures.Length] };
            for (int i = 0; i < pictures.Length; i++)
                bubble.pictures[i] = Picture(pictures[i]);
            return bubble;
        }
    }
}
