// The room's things: the items (prefab assets, the catalogue, the recipes), the door with its seal, the places where
// something is to be had, the strainer, the water spot and the furniture. Places are in the table in RoomBuilder.cs.
using System.Collections.Generic;
using AntWorld;
using UnityEngine;

namespace AntWorld.Player
{
    public static partial class RoomBuilder
    {
        /// <summary>The way under the door: where the loose part of the seal hangs, in the west wall.</summary>
        static readonly Vector3 DoorWay = new Vector3(0f, 0f, 90f);

        /// <summary>The gap under the door, and how wide the way under the loose flap is.</summary>
        const float Gap = 2f, WayWide = 5f;

        // ---- the items -----------------------------------------------------------------------------------------------

        /// <summary>Every item as a prefab asset in the catalogue; the recipes that join them.</summary>
        static void Catalogue(Inventory inventory)
        {
            var items = new List<Item>
            {
                Trinket("cotton", "Cotton", "A tuft of cotton: soft enough to sleep on. On a bristle it would make a swab.",
                    ItemPlace.RightAntenna, new Vector3(0.45f, 0.4f, 0.45f), true),
                Trinket("fringe", "Fringe", "Threads pulled from the bath mat's fringe. Soft, and rough.",
                    ItemPlace.RightAntenna, new Vector3(0.1f, 0.1f, 0.8f)),
                Trinket("bristle", "Bristle", "A stiff bristle from a toothbrush. Something could go on its end.",
                    ItemPlace.LeftAntenna, new Vector3(0.05f, 0.05f, 1.6f)),
                Swab(),
                Trinket("wax", "Wax", "A drop of candle wax. Water runs off what is waxed.",
                    ItemPlace.Jaws, new Vector3(0.35f, 0.2f, 0.35f)),
                Trinket("thorn", "Thorn", "A curved thorn, sharp as a hook. Tied to a line it could fish.",
                    ItemPlace.LeftAntenna, new Vector3(0.06f, 0.25f, 0.15f)),
                Trinket("silk", "Silk", "A coil of spider's silk: a strong line.",
                    ItemPlace.LeftAntenna, new Vector3(0.3f, 0.3f, 0.3f)),
                Hook(),
                Trinket("badge", "Badge", "A shiny sequin, like a medal. Someone has lost it.",
                    ItemPlace.Jaws, new Vector3(0.5f, 0.05f, 0.5f)),
                Trinket("cork", "Cork", "A chip of cork: it would hold something open.",
                    ItemPlace.Jaws, new Vector3(0.5f, 0.4f, 0.5f)),
                Flashlight(),
            };
            inventory.catalogue = items.ToArray();
            inventory.recipes = new[]
            {
                new Inventory.Recipe { first = "cotton", second = "bristle", makes = "swab" },
                new Inventory.Recipe { first = "silk", second = "thorn", makes = "hook" },
            };
        }

        /// <summary>An item's prefab: its root, with the item, where it is worn.</summary>
        static T Prefab<T>(string id, string title, string hint, ItemPlace place) where T : Item
        {
            var item = new GameObject(title).AddComponent<T>();
            item.id = id;
            item.title = title;
            item.hint = hint;
            item.icon = Picture(id);
            item.place = place;
            return item;
        }

        /// <summary>A plain item: held out in front of where it is worn.</summary>
        static Item Trinket(string id, string title, string hint, ItemPlace place, Vector3 size, bool stacks = false)
        {
            var item = Prefab<Trinket>(id, title, hint, place);
            item.stacks = stacks;
            Shape("Look", item.transform, new Vector3(0f, 0f, size.z * 0.5f), size);
            StandIn.MakeAsset(item.gameObject);
            return item;
        }

        /// <summary>The swab: a bristle with a tuft of cotton on its end, dry, wet or dirty.</summary>
        static Item Swab()
        {
            var swab = Prefab<Swab>("swab", "Swab", "A bristle with cotton on its end: it soaks up water, and wipes.",
                ItemPlace.RightAntenna);
            Rod("Stick", swab.transform, Vector3.zero, 1.6f, 0.05f);
            string[] states = { "dry", "wet", "dirty" };
            swab.tips = new GameObject[3];
            swab.pictures = new Sprite[3];
            for (int i = 0; i < 3; i++)
            {
                swab.tips[i] = Shape("Tip " + states[i], swab.transform, new Vector3(0f, 0f, 1.65f), new Vector3(0.22f, 0.22f, 0.32f)).gameObject;
                swab.tips[i].SetActive(i == 0);
                swab.pictures[i] = Picture("swab " + states[i]);
            }
            swab.icon = swab.pictures[0];
            StandIn.MakeAsset(swab.gameObject);
            return swab;
        }

        /// <summary>The hook-line: silk tied to the antenna's tip, the thorn at its end.</summary>
        static Item Hook()
        {
            var hook = Prefab<HookLine>("hook", "Hook-line", "A line of silk with a thorn on its end: it reaches down where the ant cannot.",
                ItemPlace.LeftAntenna);
            hook.tie = Node("Tie", hook.transform, Vector3.zero);
            hook.line = Rod("Line", hook.transform, Vector3.zero, 1f, 0.015f);
            hook.hook = Shape("Thorn", hook.transform, new Vector3(0f, -0.42f, 0f), new Vector3(0.05f, 0.2f, 0.12f), new Vector3(0f, 0.08f, 0.03f));
            hook.caught = Node("Caught", hook.hook, new Vector3(0f, 0.02f, 0.05f));
            StandIn.MakeAsset(hook.gameObject);
            return hook;
        }

        /// <summary>The flashlight, held in the jaws: the one item with a use of its own.</summary>
        static Item Flashlight()
        {
            var lamp = Prefab<Flashlight>("flashlight", "Flashlight", "A tiny light. Use it to see into the dark.", ItemPlace.Jaws);
            lamp.model = Shape("Body", lamp.transform, new Vector3(0f, 0f, 0.2f), new Vector3(0.16f, 0.16f, 0.4f));
            lamp.lens = Node("Lens", lamp.model, new Vector3(0f, 0f, 0.21f));
            lamp.glass = Shape("Glass", lamp.model, new Vector3(0f, 0f, 0.2f), new Vector3(0.15f, 0.15f, 0.02f)).GetComponent<MeshRenderer>();
            lamp.glassOff = Paint("Glass, off", new Color(0.5f, 0.5f, 0.45f));
            lamp.glassOn = Paint("Glass, lit", new Color(1f, 0.95f, 0.7f));
            lamp.glass.sharedMaterial = lamp.glassOff;
            lamp.beam = Shape("Beam", lamp.lens, Vector3.zero, new Vector3(8f, 8f, 30f), new Vector3(0f, 0f, 15f)).GetComponent<MeshRenderer>();
            lamp.beam.enabled = false;
            StandIn.MakeAsset(lamp.gameObject);
            return lamp;
        }

        static Material Paint(string name, Color color)
            => new Material(Shader.Find("AntWorld/Blank")) { name = name, color = color };

        // ---- the things in the room, in the map's order -----------------------------------------------------------

        static void Things(Parts p)
        {
            Door(p);
            Block("Slipper", p.bathroom, new Vector3(18f, 2f, 118f), new Vector3(9f, 4f, 24f));
            p.roll = Woodlouse(p);
            p.door.roll = p.roll;
            var caterpillar = Caterpillar(p);
            Candle(p);
            CottonBall(p);
            Strainer(p);
            var silverfish = Silverfish(p);
            var spider = Spider(p);
            Water(p);
            Block("Basin", p.bathroom, new Vector3(181f, 40f, 35f), new Vector3(22f, 80f, 50f));
            Cord(p);
            Block("Bath", p.bathroom, new Vector3(126f, 27.5f, 116f), new Vector3(132f, 55f, 32f));
            Towel(p);
            BathMat(p);
            var deck = Block("Deck", p.bathroom, new Vector3(160f, 2f, 93f), new Vector3(24f, 4f, 14f));
            var springtail = Springtail(p, Shape("Cork", deck, new Vector3(4f, 2.4f, 1.5f), new Vector3(1.4f, 0.8f, 1.4f)));
            p.creatures = new Creature[] { caterpillar, silverfish, spider, springtail, p.roll };
        }

        /// <summary>The door in the west wall and the rubber seal at its foot; its loose flap hangs over the way through.</summary>
        static void Door(Parts p)
        {
            var door = Node("Door", p.bathroom, DoorWay);
            // The leaf (z 40..100) stands over the gap; its sweep reaches the floor but where the flap is loose.
            float low = 40f - DoorWay.z, high = 100f - DoorWay.z, half = WayWide * 0.5f;
            Block("Door leaf", door, new Vector3(-2f, (Gap + WallHigh) * 0.5f, (low + high) * 0.5f), new Vector3(4f, WallHigh - Gap, high - low));
            Block("Sweep", door, new Vector3(-2f, Gap * 0.5f, (low - half) * 0.5f), new Vector3(4f, Gap, -half - low));
            Block("Sweep", door, new Vector3(-2f, Gap * 0.5f, (high + half) * 0.5f), new Vector3(4f, Gap, high - half));

            // The hinge's x runs along the door; turning it lifts the flap into the room.
            var mount = Node("Hinge mount", door, new Vector3(0.06f, Gap, 0f));
            mount.localRotation = Quaternion.Euler(0f, -90f, 0f);
            var hinge = Node("Hinge", mount, Vector3.zero);
            Block("Flap", hinge, new Vector3(0f, -Gap * 0.5f, 0f), new Vector3(WayWide, Gap, 0.12f));

            var seal = door.gameObject.AddComponent<DoorSeal>();
            seal.story = p.story;
            seal.ant = p.ant;
            seal.player = p.player;
            seal.hinge = hinge;
            seal.wedge = Shape("Wedge", door, new Vector3(1.3f, 0.45f, 0f), new Vector3(1.2f, 0.9f, 1.4f)).gameObject;
            seal.wedge.SetActive(false);
            var headroom = Node("Headroom", door, new Vector3(-2f, Gap * 0.5f, 0f)).gameObject.AddComponent<BoxCollider>();
            headroom.size = new Vector3(4f, Gap, WayWide);
            seal.headroom = headroom;
            seal.duck = Says("ant ducking", "door");
            seal.pushPoint = DoorWay + new Vector3(2f, 0.5f, 0f);
            seal.mouth = DoorWay + new Vector3(0.5f, 0.5f, 0f);
            seal.through = Vector3.left;
            p.door = seal;
        }

        /// <summary>A place where something is to be had: pieces lying at their places (world space).</summary>
        static Source Source(Parts p, Transform at, string gives, string piece, Vector3 size, params Vector3[] places)
        {
            var source = at.gameObject.AddComponent<Source>();
            source.gives = gives;
            source.story = p.story;
            source.inventory = p.inventory;
            source.places = places;
            source.pieces = new GameObject[places.Length];
            for (int i = 0; i < places.Length; i++)
                source.pieces[i] = Shape(piece + " " + (i + 1), at, places[i] - at.position, size).gameObject;
            return source;
        }

        static void Candle(Parts p)
        {
            var candle = Node("Candle", p.bathroom, new Vector3(36f, 0f, 64f));
            Block("Stub", candle, new Vector3(0f, 2.5f, 0f), new Vector3(3f, 5f, 3f));
            Shape("Wick", candle, new Vector3(0f, 5.4f, 0f), new Vector3(0.15f, 0.8f, 0.15f));
            var wax = Source(p, candle, "wax", "Drop of wax", new Vector3(0.7f, 0.2f, 0.7f),
                new Vector3(38.4f, 0.1f, 64.6f), new Vector3(35f, 0.1f, 66.4f));
            // Once the silverfish's roof is waxed there is no more to be had.
            wax.notAfter = "silverfish";
            wax.usedUp = new[] { "silverfish=1" };
        }

        static void CottonBall(Parts p)
        {
            var ball = Node("Cotton ball", p.bathroom, new Vector3(62f, 0f, 12f));
            Block("Ball", ball, new Vector3(0f, 2f, 0f), new Vector3(4f, 4f, 4f));
            var cotton = Source(p, ball, "cotton", "Tuft", new Vector3(0.8f, 0.5f, 0.8f),
                new Vector3(59f, 0.25f, 15.2f), new Vector3(64.8f, 0.25f, 15f), new Vector3(66f, 0.25f, 10.5f));
            cotton.most = 2;
            // A tuft is gone into the swab, or under the caterpillar as his pillow.
            cotton.usedUp = new[] { "has:swab", "caterpillar=1" };
        }

        static void BathMat(Parts p)
        {
            var mat = Node("Bath mat", p.bathroom, new Vector3(108f, 0f, 91f));
            // Soft pile: the ant grips its edge and walks up onto it.
            mat.gameObject.AddComponent<Surface>();
            Block("Mat", mat, new Vector3(0f, 0.1f, 0f), new Vector3(44f, 0.2f, 14f));
            // The fringe: a row of threads at either end of the mat.
            var places = new Vector3[12];
            for (int i = 0; i < 6; i++)
            {
                places[i] = new Vector3(85f, 0.05f, 85.5f + i * 2.2f);
                places[i + 6] = new Vector3(131f, 0.05f, 85.5f + i * 2.2f);
            }
            var fringe = Source(p, mat, "fringe", "Thread", new Vector3(1.6f, 0.1f, 0.15f), places);
            fringe.dots = new[] { new Vector3(85f, 0f, 91f), new Vector3(131f, 0f, 91f) };
            fringe.usedUp = new[] { "caterpillar=2" };
        }

        /// <summary>The drain: bars in the floor, and under them on a ledge the badge.</summary>
        static void Strainer(Parts p)
        {
            var drain = Node("Strainer", p.bathroom, new Vector3(96f, 0f, 56f));
            Block("Bars", drain, new Vector3(0f, -0.1f, 0f), new Vector3(4f, 0.2f, 4f));
            var strainer = drain.gameObject.AddComponent<Strainer>();
            strainer.story = p.story;
            strainer.sight = Says("badge", "bars", "too deep");
            strainer.barsAbove = 1.2f;
            strainer.sequin = Shape("Badge", drain, new Vector3(0.5f, -1.2f, -0.4f), new Vector3(0.55f, 0.06f, 0.55f));
            strainer.glint = Shape("Glint", drain, new Vector3(0.5f, -0.9f, -0.4f), new Vector3(0.4f, 0.4f, 0.02f));
            strainer.glint.gameObject.SetActive(false);
        }

        static void Water(Parts p)
        {
            var spot = Node("Water spot", p.bathroom, new Vector3(160f, 0f, 40f));
            Shape("Puddle", spot, new Vector3(0f, 0.02f, 0f), new Vector3(3f, 0.04f, 2.4f));
            spot.gameObject.AddComponent<WaterSpot>().inventory = p.inventory;
        }

        /// <summary>A hair dryer's cord down from the basin and along the floor: thin, and the ant may climb it.</summary>
        static void Cord(Parts p)
        {
            var cord = Node("Cord", p.bathroom, new Vector3(150f, 0f, 54f));
            cord.gameObject.AddComponent<Surface>();
            cord.gameObject.layer = ThinLayer;
            Strand(cord, new Vector3(170f, 80f, 50f), new Vector3(150f, 0.2f, 54f));
            Strand(cord, new Vector3(150f, 0.2f, 54f), new Vector3(132f, 0.2f, 58f));
        }

        /// <summary>A straight piece of cord between two points (world space).</summary>
        static void Strand(Transform cord, Vector3 from, Vector3 to)
        {
            float length = (to - from).magnitude;
            var piece = Block("Strand", cord, (from + to) * 0.5f - cord.position, new Vector3(0.4f, 0.4f, length + 0.4f));
            piece.rotation = Quaternion.LookRotation(to - from, Vector3.up);
            piece.gameObject.layer = ThinLayer;
        }

        /// <summary>A towel over the side of the bath, down to the floor: the ant may climb it.</summary>
        static void Towel(Parts p)
        {
            var towel = Node("Towel", p.bathroom, new Vector3(69f, 0f, 99.4f));
            towel.gameObject.AddComponent<Surface>();
            Block("Hanging", towel, new Vector3(0f, 27.7f, 0f), new Vector3(14f, 55.4f, 1.2f));
            Block("Over the rim", towel, new Vector3(0f, 55.3f, 4.6f), new Vector3(14f, 0.6f, 8f));
        }
    }
}
