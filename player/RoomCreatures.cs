// The five creatures, each with the parts its script moves, its places and ways, and its bubbles (pictures named for
// what they show). Each stands on the floor (the springtail on his deck); a box round its body keeps the ant off it.
using AntWorld;
using UnityEngine;

namespace AntWorld.Player
{
    public static partial class RoomBuilder
    {
        /// <summary>A creature's root in the room, solid where its body is, and what every creature is told.</summary>
        static T Inhabitant<T>(Parts p, string name, string id, Vector3 at, Quaternion turn, Vector3 middle, Vector3 size) where T : Creature
        {
            // The root hangs under the bathroom with worldPositionStays false, and only then gets
            // its pose; because SetPositionAndRotation sets the world pose, at and turn are world
            // values whatever the bathroom's own transform is.
            var go = new GameObject(name);
            go.transform.SetParent(p.bathroom, false);
            go.transform.SetPositionAndRotation(at, turn);
            // The box is in the creature's own space, so it turns with it; middle and size are set
            // per creature to wrap the body, e.g. the caterpillar's 0.7 by 0.5 by 2.7 raised 0.25
            // so its foot rests at y 0.
            var solid = go.AddComponent<BoxCollider>();
            solid.center = middle;
            solid.size = size;
            // The script goes on after the collider, and the T : Creature constraint lets every
            // kind take the same shared fields here; the portrait is looked up by id, so the
            // woodlouse, whose id is roll, gets roll face, and all five share a reach of 3.5.
            var creature = go.AddComponent<T>();
            creature.id = id;
            creature.story = p.story;
            creature.ant = p.ant;
            creature.portrait = Picture(id + " face");
            creature.reach = 3.5f;
            return creature;
        }

        /// <summary>A pair of eyes on a head.</summary>
        static Transform[] Eyes(Transform head, float apart, float up, float ahead, float size)
        {
            // Mirrored in x about the head's middle; index 0 is always the left eye, at -apart,
            // and index 1 the right.
            return new[]
            {
                Shape("Left eye", head, new Vector3(-apart, up, ahead), Vector3.one * size),
                Shape("Right eye", head, new Vector3(apart, up, ahead), Vector3.one * size),
            };
        }

        /// <summary>A pair of thin parts either side, turned out by yaw and tipped by pitch (the left one mirrored).</summary>
        static Transform[] Pair(string name, Transform parent, Vector3 at, float pitch, float yaw, float length, float thick)
        {
            // Index 0 is the left part: side -1 negates both at.x and the yaw, so pitch is shared
            // and yaw mirrors, e.g. yaw 20 turns the left part by -20 and the right by 20.
            var pair = new Transform[2];
            for (int i = 0; i < 2; i++)
            {
                float side = i == 0 ? -1f : 1f;
                pair[i] = Rod((i == 0 ? "Left " : "Right ") + name, parent, new Vector3(at.x * side, at.y, at.z), length, thick);
                pair[i].localRotation = Quaternion.Euler(pitch, yaw * side, 0f);
            }
            return pair;
        }

        /// <summary>A walk of legs in left-right pairs from the front, the two tripods stepping in turn.</summary>
        static Gait Steps(Transform root, int pairs, float hipY, float hipX, float footX, float front, float spacing,
            float upper, float lower, float stride, float lift)
        {
            // All four arrays are pairs times two long and share one index: even legs are left,
            // odd legs right, and i / 2 counts pairs from the front.
            var gait = new Gait
            {
                uppers = new Transform[pairs * 2], lowers = new Transform[pairs * 2], feet = new Vector3[pairs * 2],
                turns = new float[pairs * 2], upperLength = upper, lowerLength = lower, stride = stride, lift = lift,
            };
            for (int i = 0; i < pairs * 2; i++)
            {
                int pair = i / 2;
                float side = i % 2 == 0 ? -1f : 1f;
                // Pairs step back from front by spacing; for the silverfish (front 0.3, spacing
                // 0.3, three pairs) hips and feet sit at z 0.3, 0 and -0.3.
                float z = front - pair * spacing;
                var hip = new Vector3(hipX * side, hipY, z);
                // Both segments start at the hip; the foot is a separate point on the ground, y 0,
                // further out at footX on the same side and at the same z.
                gait.uppers[i] = Rod("Leg " + (i + 1) + " upper", root, hip, upper, 0.04f);
                gait.lowers[i] = Rod("Leg " + (i + 1) + " lower", root, hip, lower, 0.03f);
                gait.feet[i] = new Vector3(footX * side, 0f, z);
                // The phase, 0 or 0.5, alternates along each side and across each pair: with three
                // pairs, legs at i 0, 3 and 4 (left front, right middle, left hind) get 0 and the
                // other three 0.5, which makes the two tripods.
                gait.turns[i] = (pair + i % 2) % 2 * 0.5f;
            }
            return gait;
        }

        // ---- the caterpillar, by the south-west corner -------------------------------------------------------------

        static Caterpillar Caterpillar(Parts p)
        {
            // He lies turned 60 degrees about y; the box runs along his local z, the line his
            // rings are laid on.
            var cat = Inhabitant<Caterpillar>(p, "Caterpillar", "caterpillar", new Vector3(34f, 0f, 24f), Quaternion.Euler(0f, 60f, 0f),
                new Vector3(0f, 0.25f, -0.05f), new Vector3(0.7f, 0.5f, 2.7f));
            var t = cat.transform;
            cat.rings = new Transform[6];
            // Rings run from z 1.05 back in 0.42 steps to -1.05, so ring 1 is the front one and
            // serves as the head; it is sized 0.5 against the others' 0.46.
            for (int i = 0; i < 6; i++)
                cat.rings[i] = Shape("Ring " + (i + 1), t, new Vector3(0f, 0.25f, 1.05f - i * 0.42f), Vector3.one * (i == 0 ? 0.5f : 0.46f));
            cat.head = cat.rings[0];
            cat.eyes = Eyes(cat.rings[0], 0.12f, 0.1f, 0.2f, 0.08f);
            // The bristle he lies on, across under him and poking out on his left.
            cat.bristle = Rod("Bristle", t, new Vector3(-0.9f, 0.03f, 0.1f), 1.8f, 0.05f);
            // The 80 degree yaw lays the rod nearly across his length.
            cat.bristle.localRotation = Quaternion.Euler(0f, 80f, 0f);
            // Both pillows take one spot under his front rings and start hidden.
            cat.pillows = new[]
            {
                Shape("Pillow of cotton", t, new Vector3(0f, 0.12f, 0.55f), new Vector3(1f, 0.25f, 0.9f)),
                Shape("Pillow of fringe", t, new Vector3(0f, 0.12f, 0.55f), new Vector3(1f, 0.2f, 0.9f)),
            };
            foreach (var pillow in cat.pillows) pillow.gameObject.SetActive(false);
            // The prick is a thin flat shape, 0.02 deep, beside his middle, hidden at the start.
            cat.prick = Shape("Prick", t, new Vector3(-0.25f, 0.3f, 0.1f), new Vector3(0.3f, 0.3f, 0.02f));
            cat.prick.gameObject.SetActive(false);
            // Each bubble's place in the array is set here: 0 tired, 1 the choice of pillow, 2
            // asleep.
            cat.bubbles = new[]
            {
                Says("bristle", "sore", "no sleep"),        // tired
                Says("cotton", "or", "fringe", "pillow"),   // what he would sleep on
                Says("sleeping"),                           // asleep
            };
            return cat;
        }

        // ---- the silverfish, under his paper roof by the south wall ------------------------------------------------

        static Silverfish Silverfish(Parts p)
        {
            // Every part of his home hangs from this node at (112, 0, 4), so the papers, magazine
            // and roof are placed relative to it.
            var home = Node("Silverfish's roof", p.bathroom, new Vector3(112f, 0f, 4f));
            // The papers behind, and the wet magazine over them that drips on his roof.
            Block("Papers", home, new Vector3(0f, 1.1f, -2.8f), new Vector3(5f, 2.2f, 2.2f));
            Block("Magazine", home, new Vector3(0f, 2.4f, -0.6f), new Vector3(5f, 0.4f, 4.6f));
            // The roof: a sheet leaning on the papers, low towards his door (north). Its frame: x down the slope,
            // y out of the paper, z along the roof.
            var paper = Node("Paper", home, new Vector3(0f, 1.1f, 0f));
            // The world rotation is set, not the local one: forward is world -x and the up given
            // is tipped 30 degrees from vertical towards +z; being already square to forward it is
            // kept, so the sheet lies 30 degrees from level and falls towards +z, where his door
            // is.
            paper.rotation = Quaternion.LookRotation(Vector3.left, new Vector3(0f, Mathf.Cos(30f * Mathf.Deg2Rad), Mathf.Sin(30f * Mathf.Deg2Rad)));
            // The sheet is thin on its local y and 2.1 by 2.8 across; roofHalf below uses 1.4,
            // half of 2.8, and 0.9, a little under half of 2.1.
            var roof = Block("Roof", paper, Vector3.zero, new Vector3(2.1f, 0.05f, 2.8f)).GetComponent<MeshRenderer>();
            roof.sharedMaterial = Paint("Paper", new Color(0.9f, 0.88f, 0.8f));
            // Drop and wet are given Vector3.one as size and then their real scale: the drop a
            // small lump 0.25 down the slope and 0.04 off the paper, the wet a flat patch just
            // under it.
            var drop = Shape("Drop", paper, new Vector3(0.25f, 0.04f, 0f), Vector3.one);
            drop.localScale = new Vector3(0.16f, 0.12f, 0.16f);
            drop.gameObject.SetActive(false);
            var wet = Shape("Wet", paper, new Vector3(0.25f, 0.03f, 0f), Vector3.one);
            wet.localScale = new Vector3(0.8f, 0.01f, 1f);
            // Three stars spread along the roof from z -0.8 to 0.9, all hidden at the start.
            var glints = new[]
            {
                Shape("Star 1", paper, new Vector3(-0.4f, 0.06f, -0.8f), new Vector3(0.25f, 0.25f, 0.02f)),
                Shape("Star 2", paper, new Vector3(0.2f, 0.06f, 0.3f), new Vector3(0.25f, 0.25f, 0.02f)),
                Shape("Star 3", paper, new Vector3(0.6f, 0.06f, 0.9f), new Vector3(0.25f, 0.25f, 0.02f)),
            };
            foreach (var glint in glints) glint.gameObject.SetActive(false);

            // The door is 2.4 north of the home node; he begins there facing +z, and his inside
            // place, (111.5, 0, 4.1) turned to face -x, is under the roof.
            var door = new Vector3(112f, 0f, 6.4f);
            var fish = Inhabitant<Silverfish>(p, "Silverfish", "silverfish", door, Quaternion.identity,
                new Vector3(0f, 0.15f, -0.2f), new Vector3(0.55f, 0.3f, 1.5f));
            var t = fish.transform;
            fish.doorPlace = door;
            fish.doorTurn = Quaternion.identity;
            fish.insidePlace = new Vector3(111.5f, 0f, 4.1f);
            fish.insideTurn = Quaternion.Euler(0f, -90f, 0f);
            fish.roof = roof;
            fish.waxed = Paint("Waxed paper", new Color(0.95f, 0.92f, 0.75f));
            fish.roofHalf = new Vector2(0.9f, 1.4f);
            fish.drop = drop;
            fish.wet = wet;
            fish.glints = glints;
            fish.dripRoom = 1.1f;
            fish.dripSlope = 0.8f;

            // The head is 0.5 forward of the root, in front of the rings.
            fish.head = Shape("Head", t, new Vector3(0f, 0.16f, 0.5f), new Vector3(0.3f, 0.16f, 0.25f));
            fish.eyes = Eyes(fish.head, 0.1f, 0.05f, 0.06f, 0.06f);
            fish.antennae = Pair("antenna", fish.head, new Vector3(0.06f, 0.03f, 0.12f), -10f, 20f, 0.9f, 0.02f);
            // His back: each ring hangs from the one before.
            fish.spine = new Transform[5];
            // Each ring is the next one's parent, so turning one ring carries every ring behind
            // it: ring 1 sits 0.16 up and 0.25 forward of the root, each later one 0.28 back of
            // the one before, narrowing by 0.06 from 0.4 to 0.16. After the loop ring is the
            // fifth, so the tails hang from it.
            var ring = t;
            for (int i = 0; i < 5; i++)
            {
                ring = Shape("Ring " + (i + 1), ring, new Vector3(0f, i == 0 ? 0.16f : 0f, i == 0 ? 0.25f : -0.28f),
                    new Vector3(0.4f - i * 0.06f, 0.16f, 0.3f));
                fish.spine[i] = ring;
            }
            fish.tails = new[]
            {
                Rod("Tail 1", ring, new Vector3(-0.05f, 0f, -0.15f), 0.7f, 0.02f),
                Rod("Tail 2", ring, new Vector3(0f, 0f, -0.15f), 0.7f, 0.02f),
                Rod("Tail 3", ring, new Vector3(0.05f, 0f, -0.15f), 0.7f, 0.02f),
            };
            // Yaws of 165, 180 and 195 degrees point the three tails back, fanned 15 degrees
            // apart.
            for (int i = 0; i < 3; i++) fish.tails[i].localRotation = Quaternion.Euler(0f, 180f + (i - 1) * 15f, 0f);
            // The scrap, the wax and the thorn all take the same spot under the front of the head.
            fish.scrap = Shape("Scrap of paper", fish.head, new Vector3(0f, -0.03f, 0.22f), new Vector3(0.3f, 0.02f, 0.25f)).gameObject;
            fish.flake = Shape("Lump of wax", fish.head, new Vector3(0f, -0.03f, 0.22f), new Vector3(0.25f, 0.15f, 0.25f)).gameObject;
            fish.thorn = Shape("Thorn", fish.head, new Vector3(0f, -0.03f, 0.22f), new Vector3(0.06f, 0.25f, 0.15f)).gameObject;
            // Three pairs with hips 0.12 out and 0.16 up and feet 0.5 out on the floor: hip to
            // foot is about 0.41, well inside the 0.66 of leg (upper 0.3 plus lower 0.36).
            fish.gait = Steps(t, 3, 0.16f, 0.12f, 0.5f, 0.3f, 0.3f, 0.3f, 0.36f, 0.45f, 0.1f);
            fish.bubbles = new[]
            {
                Says("drop", "roof", "worried"),   // the drips on his roof
                Says("wax", "roof", "dry"),        // what would keep it dry
                Says("thorn", "glad"),             // thanks
            };
            return fish;
        }

        // ---- the spider, stuck by the basin ------------------------------------------------------------------------

        static Spider Spider(Parts p)
        {
            // She stands at (146, 0, 16) facing +z; her box reaches from 0.05 to 0.85 up and back
            // past the abdomen.
            var spider = Inhabitant<Spider>(p, "Spider", "spider", new Vector3(146f, 0f, 16f), Quaternion.identity,
                new Vector3(0f, 0.45f, -0.15f), new Vector3(0.9f, 0.8f, 1.6f));
            var t = spider.transform;
            spider.body = Shape("Body", t, new Vector3(0f, 0.55f, 0f), new Vector3(0.7f, 0.5f, 0.8f));
            // Abdomen and head hang from the body, so moving the body carries both.
            Shape("Abdomen", spider.body, new Vector3(0f, 0.1f, -0.6f), new Vector3(0.9f, 0.8f, 1f));
            spider.head = Shape("Head", spider.body, new Vector3(0f, 0f, 0.45f), new Vector3(0.45f, 0.35f, 0.35f));
            // The front pair is close set, 0.08 apart, and larger; the side pair wider, 0.16, and
            // smaller. eyes keeps them as front left, front right, side left, side right.
            var front = Eyes(spider.head, 0.08f, 0.1f, 0.16f, 0.07f);
            var side = Eyes(spider.head, 0.16f, 0.12f, 0.1f, 0.05f);
            spider.eyes = new[] { front[0], front[1], side[0], side[1] };
            // Eight legs, left and right in pairs from the front; legs 1 and 3 (her right front pair) are in the dab.
            spider.uppers = new Transform[8];
            spider.lowers = new Transform[8];
            spider.feet = new Vector3[8];
            // Foot spread per pair, front to back: the middle two reach furthest out, 1.05, and z
            // runs from 0.75 to -0.65, far wider than the hips at z 0.25 to -0.2.
            float[] footX = { 0.85f, 1.05f, 1.05f, 0.85f };
            float[] footZ = { 0.75f, 0.3f, -0.2f, -0.65f };
            for (int i = 0; i < 8; i++)
            {
                int pair = i / 2;
                float s = i % 2 == 0 ? -1f : 1f;
                var hip = new Vector3(0.2f * s, -0.05f, 0.25f - pair * 0.15f);
                // Leg lengths are read from the Spider's own fields rather than passed in as Steps
                // takes them.
                spider.uppers[i] = Rod("Leg " + (i + 1) + " upper", spider.body, hip, spider.upperLength, 0.05f);
                spider.lowers[i] = Rod("Leg " + (i + 1) + " lower", spider.body, hip, spider.lowerLength, 0.04f);
                spider.feet[i] = new Vector3(footX[pair] * s, 0f, footZ[pair]);
            }
            // Indices 1 and 3 are odd, so right side, from pairs 0 and 1; their objects are named
            // Leg 2 and Leg 4. Their feet, (0.85, 0, 0.75) and (1.05, 0, 0.3), bracket the paste
            // at (1, 0.06, 0.5).
            spider.caught = new[] { 1, 3 };
            spider.paste = Shape("Toothpaste", t, new Vector3(1f, 0.06f, 0.5f), Vector3.one);
            spider.paste.localScale = new Vector3(0.35f, 0.12f, 0.3f);
            // The coil sits above her head and starts hidden.
            spider.coil = Shape("Coil of silk", t, new Vector3(0f, 1.15f, 0.55f), new Vector3(0.3f, 0.31f, 0.3f));
            spider.coil.gameObject.SetActive(false);
            spider.bubbles = new[]
            {
                Says("toothpaste", "stuck", "help"),   // what holds her
                Says("silk", "glad"),                  // thanks
                Says("swab", "water"),                 // the swab must be wet
            };
            return spider;
        }

        // ---- the springtail, on his deck by the bath ---------------------------------------------------------------

        static Springtail Springtail(Parts p, Transform cork)
        {
            // He stands on the deck 4 up; his floor place is 13 further south at floor level, and
            // both keep the same 180 degree facing.
            var deckPlace = new Vector3(158f, 4f, 93f);
            var facing = Quaternion.Euler(0f, 180f, 0f);
            var tail = Inhabitant<Springtail>(p, "Springtail", "springtail", deckPlace, facing,
                new Vector3(0f, 0.3f, 0f), new Vector3(0.6f, 0.55f, 0.9f));
            var t = tail.transform;
            tail.deckPlace = deckPlace;
            tail.deckTurn = facing;
            tail.floorPlace = new Vector3(158f, 0f, 80f);
            tail.floorTurn = facing;
            tail.cork = cork;
            // The cork's landing point is 0.4 off the floor, 5 east and 2 north of his floor
            // place.
            tail.corkLands = new Vector3(163f, 0.4f, 82f);
            tail.comesDown = 6f;
            tail.goesUp = 16f;

            tail.body = Shape("Body", t, new Vector3(0f, 0.3f, 0f), new Vector3(0.4f, 0.35f, 0.7f));
            tail.head = Shape("Head", tail.body, new Vector3(0f, 0.08f, 0.42f), new Vector3(0.32f, 0.28f, 0.25f));
            tail.eyes = Eyes(tail.head, 0.1f, 0.06f, 0.1f, 0.06f);
            // His antennae tip 40 degrees, steeper than the silverfish's 10.
            tail.antennae = Pair("antenna", tail.head, new Vector3(0.07f, 0.1f, 0.1f), -40f, 20f, 0.5f, 0.02f);
            tail.spring = Rod("Spring", tail.body, new Vector3(0f, -0.12f, -0.3f), 0.35f, 0.03f);
            tail.spring.localRotation = Quaternion.Euler(160f, 0f, 0f);
            tail.arms = Pair("arm", tail.body, new Vector3(0.14f, -0.08f, 0.25f), 60f, 20f, 0.3f, 0.03f);
            // Fore legs are yawed 60 and hind legs 100, so the two pairs splay apart; legs holds
            // left fore, right fore, left hind, right hind.
            var fore = Pair("leg", tail.body, new Vector3(0.15f, -0.1f, 0.05f), 70f, 60f, 0.3f, 0.03f);
            var hind = Pair("hind leg", tail.body, new Vector3(0.15f, -0.1f, -0.15f), 70f, 100f, 0.3f, 0.03f);
            tail.legs = new[] { fore[0], fore[1], hind[0], hind[1] };
            // Badge and moustache both start hidden.
            tail.badge = Shape("Badge", tail.body, new Vector3(0f, 0.02f, 0.36f), new Vector3(0.15f, 0.15f, 0.03f)).gameObject;
            tail.badge.SetActive(false);
            tail.moustache = Shape("Moustache", tail.head, new Vector3(0f, -0.06f, 0.14f), new Vector3(0.3f, 0.06f, 0.06f)).gameObject;
            tail.moustache.SetActive(false);
            tail.bubbles = new[]
            {
                Says("badge", "lost", "sad"),         // what he misses
                Says("badge", "strainer", "sad"),     // where it went
                Says("salute", "glad"),               // thanks, and hello again
            };
            return tail;
        }

        // ---- the woodlouse, by the slipper near the door -----------------------------------------------------------

        static Woodlouse Woodlouse(Parts p)
        {
            var rest = new Vector3(27f, 0f, 106f);
            var restTurn = Quaternion.Euler(0f, 200f, 0f);
            // He rests at (27, 0, 106) turned 200 degrees, and restPlace and restTurn keep that
            // same pose.
            var roll = Inhabitant<Woodlouse>(p, "Woodlouse", "roll", rest, restTurn,
                new Vector3(0f, 0.3f, 0f), new Vector3(1f, 0.55f, 1.7f));
            var t = roll.transform;
            roll.restPlace = rest;
            roll.restTurn = restTurn;
            // From the slipper to the front of the seal; under its loose flap; and aside of the way once it is open.
            roll.way = new[] { new Vector3(20f, 0f, 99f), new Vector3(9f, 0f, 93f), DoorWay + new Vector3(3.5f, 0f, 0f) };
            roll.underSeal = DoorWay + new Vector3(1.2f, 0f, 0f);
            roll.sealTurn = Quaternion.Euler(0f, -90f, 0f);
            roll.aside = DoorWay + new Vector3(4f, 0f, 4.8f);
            roll.asideTurn = Quaternion.Euler(0f, 90f, 0f);
            roll.seal = p.door;
            // bodyHeight is the same 0.35 the body shape is raised below.
            roll.bodyHeight = 0.35f;

            roll.body = Shape("Body", t, new Vector3(0f, 0.35f, 0f), new Vector3(0.9f, 0.4f, 1.6f));
            roll.plates = new Transform[7];
            // Seven plates run from z 0.6 back in 0.2 steps to -0.6, each 0.22 deep, so neighbours
            // overlap by 0.02.
            for (int i = 0; i < 7; i++)
                roll.plates[i] = Shape("Plate " + (i + 1), roll.body, new Vector3(0f, 0.1f, 0.6f - i * 0.2f), new Vector3(0.95f, 0.12f, 0.22f));
            roll.head = Shape("Head", roll.body, new Vector3(0f, -0.05f, 0.85f), new Vector3(0.5f, 0.25f, 0.25f));
            roll.eyes = Eyes(roll.head, 0.18f, 0.04f, 0.06f, 0.06f);
            roll.antennae = Pair("antenna", roll.head, new Vector3(0.15f, 0f, 0.1f), -10f, 35f, 0.7f, 0.03f);
            roll.arms = Pair("arm", roll.body, new Vector3(0.3f, -0.15f, 0.65f), 40f, 30f, 0.3f, 0.03f);
            roll.fluff = Shape("Fluff", t, new Vector3(0f, 0.25f, 0.5f), Vector3.one * 0.3f);
            roll.fluff.gameObject.SetActive(false);
            // Six pairs close together: hips 0.18 apart from z 0.45 back to -0.45, 0.35 out, feet
            // 0.6 out.
            roll.gait = Steps(t, 6, 0.25f, 0.35f, 0.6f, 0.45f, 0.18f, 0.22f, 0.3f, 0.35f, 0.06f);
            // He has four bubbles where the others have three.
            roll.bubbles = new[]
            {
                Says("wet swab", "drink", "please"),    // what he wants
                Says("cork", "under", "flap"),          // the plan: a wedge under the flap
                Says("fluff", "no"),                    // not that
                Says("ant ducking", "door", "way out"), // duck, and out you go
            };
            return roll;
        }
    }
}
