/*
 * Drives the inventory and map screens through real input, using `Game.Do` commands for keys,
 * mouse moves and pad buttons, and `Game.Frames` to let animations run. `PointAt` and `Click` turn
 * a pocket or on-screen thing into relative pointer moves, so later clicks land where the UI
 * really draws it. The tests set the scene up through `Inventory.Give` and `Take`, or through an
 * edited save file followed by `Play.Continue`. They then check the component fields and the text
 * of the "screen" dump. `Pixels` reads a map texture back by parsing its PNG by hand, so whole
 * drawings can be compared byte for byte.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text.Json.Nodes;
using AntWorld.Player;
using UnityEngine;
using Xunit;

namespace AntWorld.Tests
{
    /// <summary>The inventory (Tab) and the map (M), played through the start.</summary>
    public class InventoryMapTests
    {
        /// <summary>The mouse pointer moved onto the inventory's pocket (0-based), or onto a thing on the screen.</summary>
        static void PointAtPocket(Game game, int pocket) => PointAt(game, Play.Find<InventoryScreen>().slots[pocket].transform);

        /// <summary>
        /// The overlay canvas maps world space onto screen pixels, so the target's position can be
        /// compared with the mouse's pixel position directly.
        /// </summary>
        static void PointAt(Game game, Transform thing)
        {
            Vector2 at = thing.position; // on the overlay canvas, the world is the screen
            var mouse = UnityEngine.InputSystem.Mouse.current.position.ReadValue();
            // "turn" and "look" move the pointer by an offset from where it already is, so the
            // current mouse position is subtracted first. Invariant formatting keeps the decimal
            // point a dot whatever the machine's culture.
            game.Do(FormattableString.Invariant($"turn {at.x - mouse.x}"));
            game.Do(FormattableString.Invariant($"look {at.y - mouse.y}"));
        }

        /// <summary>
        /// Points, clicks and then waits half a second, so that any grow-in or swap animation has
        /// finished before the next assertion.
        /// </summary>
        static void Click(Game game, int pocket)
        {
            PointAtPocket(game, pocket);
            game.Do("click");
            game.Frames(0.5f);
        }

        [Fact]
        public void TabOpensTheInventoryOutOfTheZipAndEscapeClosesIt()
        {
            var game = Play.NewGame();
            var inventory = Play.Find<Inventory>();
            inventory.Give("cotton");
            inventory.Give("cotton");
            var screen = Play.Find<InventoryScreen>();
            var zipper = Play.Find<BackZipper>();
            // The zip stays hidden until Tab; 0.4 s later it has to be showing and its gap already
            // opening.
            Assert.False(zipper.zip.gameObject.activeSelf);
            game.Do("press tab");
            game.Frames(0.4f);
            Assert.True(zipper.zip.gameObject.activeSelf);
            Assert.True(zipper.gap.localScale.x > 0f);
            // The panel, not out yet, waits where the zip's mouth is on the screen.
            Assert.Equal(0f, screen.panel.localScale.x);
            // The panel's anchored position is measured from the screen centre, taken here as 960,
            // 540, so the zip mouth's pixel point minus that centre is where the panel should
            // wait, within one unit.
            var mouth = Camera.main.WorldToScreenPoint(zipper.Opening);
            Assert.Equal(mouth.x - 960f, screen.panel.anchoredPosition.x, 1f);
            Assert.Equal(mouth.y - 540f, screen.panel.anchoredPosition.y, 1f);
            game.Frames(1f);
            // After another second the panel has reached its resting place, 40 up from the centre,
            // at full scale.
            Assert.Equal(new Vector2(0f, 40f), screen.panel.anchoredPosition);
            Assert.Equal(1f, screen.panel.localScale.x);
            string shown = game.Do("screen");
            Assert.Contains("Inventory", shown);
            Assert.Contains("[Flashlight] [Cotton x2]", shown);
            Assert.Contains("not steered", shown);
            // The single flashlight shows its icon but no count, while the two cottons share one
            // pocket shown as "x2".
            Assert.Equal("flashlight", screen.slots[0].icon.sprite.name);
            Assert.True(screen.slots[0].icon.enabled);
            Assert.False(screen.slots[0].count.gameObject.activeSelf);

            // Escape closes the inventory straight back into play; the menu must not open on the
            // same press.
            game.Do("press escape");
            game.Frames(1f);
            shown = game.Do("screen");
            Assert.DoesNotContain("Inventory", shown);
            Assert.DoesNotContain("not steered", shown);
            Assert.DoesNotContain("Menu", shown);
            Assert.False(zipper.zip.gameObject.activeSelf);
        }

        [Fact]
        public void AClickPutsOnTakesOffAndJoins()
        {
            var game = Play.NewGame();
            var inventory = Play.Find<Inventory>();
            inventory.Give("bristle");
            inventory.Give("cotton");
            inventory.Give("cotton");
            // Pockets here are 0 flashlight (a starting item), 1 bristle and 2 cotton, with the
            // two cottons sharing one pocket.
            game.Do("press tab");
            game.Frames(1.2f);

            // The flashlight goes on in the jaws, growing in.
            PointAtPocket(game, 0);
            game.Do("click");
            // The id changes on the click itself, while the model's scale is still below 1 and
            // reaches 1 only after the half-second grow-in.
            Assert.Equal("flashlight", inventory.EquippedId);
            Assert.Same(inventory.jaws, inventory.Equipped.transform.parent);
            Assert.True(inventory.Equipped.transform.localScale.x < 1f);
            game.Frames(0.5f);
            Assert.Equal(1f, inventory.Equipped.transform.localScale.x);
            Assert.Contains("[Flashlight on]", game.Do("screen"));
            // Worn, a click takes it off.
            Click(game, 0);
            // Taking the flashlight off leaves the empty string, not null, as the equipped id.
            Assert.Equal("", inventory.EquippedId);

            // The cotton on the right antenna, then the bristle joins it into a swab.
            Click(game, 2);
            Assert.Equal("cotton", inventory.EquippedId);
            Assert.Same(inventory.rightAntenna, inventory.Equipped.transform.parent);
            // That antenna holds the carrying pose, nearly still.
            var elbow = inventory.motion.antennaElbows[1].localRotation;
            // The angle is compared with the stored carrying rotation for the right elbow (index
            // 1). The actual rotation is printed if the check fails.
            Assert.True(Quaternion.Angle(elbow, inventory.motion.antennaElbowsCarrying[1]) < 5f, elbow.ToString());
            PointAtPocket(game, 1);
            game.Do("click");
            game.Frames(0.1f);
            // The swab comes in after the cotton, and pops.
            Assert.True(Play.Find<InventoryScreen>().slots[2].icon.rectTransform.localScale.x > 1.05f);
            // Joining uses up one cotton (2 to 1) and the bristle (1 to 0). The screen then lists
            // the swab worn in the third place.
            Assert.Equal("swab", inventory.EquippedId);
            Assert.Equal(1, inventory.Count("cotton"));
            Assert.Equal(0, inventory.Count("bristle"));
            Assert.Contains("[Flashlight] [Cotton] [Swab on]", game.Do("screen"));
        }

        [Fact]
        public void TheHintTellsWhatAClickWouldDoInTheControllersWords()
        {
            // Items go in as flashlight, cotton, bristle, so pocket 1 is the cotton and pocket 2
            // the bristle.
            var game = Play.NewGame();
            var inventory = Play.Find<Inventory>();
            inventory.Give("cotton");
            inventory.Give("bristle");
            game.Do("press tab");
            game.Frames(1.2f);
            PointAtPocket(game, 1);
            Assert.Contains("\"A tuft of cotton: soft enough to sleep on. On a bristle it would make a swab.  Click to put it on.\"", game.Do("screen"));
            game.Do("click");
            PointAtPocket(game, 2);
            Assert.Contains("Click to join it with the cotton.", game.Do("screen"));
            PointAtPocket(game, 1);
            Assert.Contains("Click to take it off.", game.Do("screen"));
            // Pocket 5 is empty, so the hint falls back to how to close.
            PointAtPocket(game, 5);
            Assert.Contains("Tab closes.", game.Do("screen"));

            // A controller's button: its words, and the pocket chosen with it.
            game.Do("pad left");
            game.Frames(0.5f);
            string shown = game.Do("screen");
            Assert.Contains("[> Flashlight <]", shown);
            Assert.Contains("A puts it on.", shown);
            game.Do("pad right");
            game.Do("pad right");
            Assert.Contains("A joins it with the cotton.", game.Do("screen"));
            // Pad east (B) closes the inventory as Escape does.
            game.Do("pad east");
            game.Frames(1f);
            Assert.DoesNotContain("Inventory", game.Do("screen"));
        }

        [Fact]
        public void TheMouseButtonSwitchesTheWornFlashlightInPlay()
        {
            var game = Play.NewGame();
            var inventory = Play.Find<Inventory>();
            // The shader global read back below holds the lamp's position in xyz and its range in
            // w while the light is on, and is all zeros while it is off.
            int lamp = Shader.PropertyToID("_AntLampPosition");
            game.Do("press tab");
            game.Frames(1.2f);
            // Put on in pocket 0, then Tab goes back to play, where a click is no longer a click
            // on a pocket.
            Click(game, 0);
            game.Do("press tab");
            game.Frames(1f);
            var light = (Flashlight)inventory.Equipped;
            Assert.False(light.IsOn);

            // In play a click flips the light: glass material, beam and shader global all change
            // on the same frame.
            game.Do("click");
            Assert.True(light.IsOn);
            Assert.Same(light.glassOn, light.glass.sharedMaterial);
            Assert.True(light.beam.enabled);
            Vector3 lens = light.lens.position;
            Vector4 shone = Shader.GetGlobalVector(lamp);
            Assert.True(Vector3.Distance(lens, shone) < 0.1f && shone.w == light.range);
            game.Do("click");
            Assert.False(light.IsOn);
            Assert.Same(light.glassOff, light.glass.sharedMaterial);
            Assert.False(light.beam.enabled);
            Assert.Equal(Vector4.zero, Shader.GetGlobalVector(lamp));

            // On again, then taken off in the inventory: its light goes with it.
            game.Do("click");
            Assert.NotEqual(Vector4.zero, Shader.GetGlobalVector(lamp));
            game.Do("press tab");
            game.Frames(1.2f);
            // Taking the lit flashlight off must clear the shader global at once, or the scene
            // would go on being lit by a light no longer worn.
            Click(game, 0);
            Assert.Equal(Vector4.zero, Shader.GetGlobalVector(lamp));

            // Worn again: at the candle the click goes to the room (the wax), not to the light.
            Click(game, 0);
            game.Do("press tab");
            game.Frames(1f);
            // At the candle the click takes the wax instead, and the worn light stays off. It
            // takes a few seconds before the wax is counted.
            RunToTheCandle(game);
            // Fetched again because the equipped object is the one to check after the run.
            light = (Flashlight)inventory.Equipped;
            game.Do("click");
            Assert.False(light.IsOn);
            game.Frames(3f);
            Assert.Equal(1, inventory.Count("wax"));
        }

        [Fact]
        public void WhatIsCarriedAndWornComesBackAfterASaveAndALoad()
        {
            string data = Play.Folder();
            var game = Play.NewGame(data);
            var inventory = Play.Find<Inventory>();
            inventory.Give("bristle");
            // Three cottons make pocket 2 the cotton, which is then worn on the right antenna.
            for (int i = 0; i < 3; i++)
                inventory.Give("cotton");
            game.Do("press tab");
            game.Frames(1.2f);
            Click(game, 2);
            game.Do("press tab");
            game.Frames(1f);
            game.Do("press escape"); // saves, and shows the menu
            game.Frames(1f);
            game.Quit();

            // `ItemIds` lists every copy in order, while the inventory screen groups them into
            // pockets.
            game = Play.Continue(data);
            inventory = Play.Find<Inventory>();
            Assert.Equal(new[] { "flashlight", "bristle", "cotton", "cotton", "cotton" }, inventory.ItemIds());
            Assert.Equal("cotton", inventory.EquippedId);
            Assert.Same(inventory.rightAntenna, inventory.Equipped.transform.parent);
            Assert.Contains("hud: held cotton", game.Do("screen"));

            // A new game instead starts with the starting items, nothing worn.
            game.Do("press escape");
            game.Frames(1f);
            game.Do("press downArrow");
            game.Do("press enter");
            game.Frames(1f);
            PointAt(game, Play.Find<ConfirmScreen>().yesButton.transform); // "Start over"
            game.Do("click");
            game.Frames(1f);
            // The same Inventory found after loading is checked again, so starting over is
            // expected to reset it in place rather than replace it.
            Assert.Equal(new[] { "flashlight" }, inventory.ItemIds());
            Assert.Equal("", inventory.EquippedId);
        }

        /// <summary>Runs west from the start to the candle.</summary>
        static void RunToTheCandle(Game game)
        {
            // Running with Shift held for 3.2 s, then half a second to come to a stop, is what
            // reaches the candle from the start.
            foreach (var line in new[] { "hold leftShift", "hold w", "wait 3.2", "release w", "release leftShift", "wait 0.5" })
                game.Do(line);
        }

        /// <summary>A one-channel texture of the map's drawing, row by row from the bottom, read back from its PNG.</summary>
        static byte[] Pixels(MapScreen map, string name)
        {
            // The texture is read through its PNG encoding; only one 8-bit channel per pixel is
            // expected.
            var texture = (Texture2D)map.drawing.material.GetTexture(Shader.PropertyToID(name));
            byte[] png = texture.EncodeToPNG();
            var packed = new MemoryStream();
            // Chunks start after the 8-byte PNG signature. Each has a 4-byte big-endian length, a
            // 4-byte type, the data and a 4-byte CRC, hence the step of 12 plus the length. Only
            // IDAT data is gathered, in order.
            for (int at = 8; at < png.Length; )
            {
                int length = png[at] << 24 | png[at + 1] << 16 | png[at + 2] << 8 | png[at + 3];
                if (System.Text.Encoding.ASCII.GetString(png, at + 4, 4) == "IDAT")
                    packed.Write(png, at + 8, length);
                at += 12 + length;
            }
            packed.Position = 0;
            var rows = new MemoryStream();
            // The joined IDAT data is one zlib stream holding the filtered rows.
            new ZLibStream(packed, CompressionMode.Decompress).CopyTo(rows);
            byte[] raw = rows.ToArray();
            int w = texture.width, h = texture.height;
            var pixels = new byte[w * h];
            for (int y = 0; y < h; y++)
                Array.Copy(raw, (h - 1 - y) * (w + 1) + 1, pixels, y * w, w);
            return pixels;
        }

        [Fact]
        public void MOpensTheMapWhereWhatWasFoundIsDrawnIn()
        {
            var game = Play.NewGame();
            var map = Play.Find<MapScreen>();
            var memory = map.memory;
            // The _Known drawing is read at the candle's sibling index plus one, which is where
            // the assertions below expect the candle's value.
            int candle = memory.room.Find("Candle").GetSiblingIndex() + 1;
            RunToTheCandle(game);
            game.Do("press m");
            game.Frames(0.1f);
            // At 0.1 s the sheet is still sliding in and the candle not yet inked; by 1.6 s it is
            // fully drawn at 255.
            Assert.True(map.sheet.anchoredPosition.y > 100f);
            Assert.Equal(0, Pixels(map, "_Known")[candle]);
            game.Frames(1.5f);
            Assert.Equal(255, Pixels(map, "_Known")[candle]);
            // The _Walked texture is the memory's Walked bytes as they are, and the run to the
            // candle has marked at least one cell fully walked.
            Assert.Equal(memory.Walked, Pixels(map, "_Walked"));
            Assert.Contains(memory.Walked, b => b == 255);
            string shown = game.Do("screen");
            Assert.Contains("map: drawn: Room, Candle", shown);
            // The ant's mark where it stands on the paper (1280 wide for the 192 of the room), pointing west.
            var ant = Play.Find<AntController>();
            // The room's 192 units span 1280 on the paper, centred on 0. An ant at x = 64 would
            // have its mark at (64 / 192 − 0.5) × 1280 ≈ −213.3. A z rotation of 90 is the mark
            // pointing west.
            Assert.Equal((ant.Centre.x / 192f - 0.5f) * 1280f, map.mark.anchoredPosition.x, 0.5f);
            Assert.Equal(90f, map.mark.localRotation.eulerAngles.z, 0.5f);

            // Tab goes over to the inventory, M back to the map; M, Escape and B put it away.
            game.Do("press tab");
            game.Frames(1f);
            Assert.False(map.IsOpen);
            Assert.Contains("Inventory", game.Do("screen"));
            game.Do("press m");
            game.Frames(1f);
            shown = game.Do("screen");
            Assert.True(map.IsOpen);
            Assert.DoesNotContain("Inventory", shown);
            // Each closer is tried from an open map: if the previous one closed it, M reopens it
            // first. Every closer must leave play with no menu and no map text.
            foreach (string away in new[] { "press m", "press escape", "pad east" })
            {
                if (!map.IsOpen)
                {
                    game.Do("press m");
                    game.Frames(0.5f);
                }
                game.Do(away);
                game.Frames(0.5f);
                shown = game.Do("screen");
                Assert.False(map.IsOpen, away);
                Assert.DoesNotContain("map:", shown);
                Assert.DoesNotContain("Menu", shown);
                Assert.DoesNotContain("not steered", shown);
            }
        }

        [Fact]
        public void TheFacesOfCreaturesMetShowAndPinTheirLastSaying()
        {
            string data = Play.Folder();
            var game = Play.NewGame(data);
            game.Do("press escape");
            game.Frames(1f);
            game.Quit();
            // The caterpillar met, spoken to and helped; the spider only met.
            string file = Path.Combine(data, "save.json");
            // The save's story list is widened by replacing its "intro=1" entry with a longer list
            // of entries, so the loaded story has the caterpillar met, spoken to and helped and
            // the spider only met.
            File.WriteAllText(file, File.ReadAllText(file).Replace("\"intro=1\"",
                "\"caterpillar=1\", \"caterpillar.met=1\", \"caterpillar.says=1\", \"intro=1\", \"spider.met=1\""));
            game = Play.Continue(data);
            game.Do("press m");
            game.Frames(1f);
            var map = Play.Find<MapScreen>();
            Assert.Contains("faces: Caterpillar (ticked), Spider;", game.Do("screen"));
            var face = map.faces[Array.FindIndex(map.creatures, c => c.name == "Caterpillar")];
            // The caterpillar's face sits at x = 34 in the room, so on the paper it is at (34 /
            // 192 − 0.5) × 1280 ≈ −413.3.
            Assert.Equal((34f / 192f - 0.5f) * 1280f, face.anchoredPosition.x, 1f);

            PointAt(game, face);
            game.Do("click");
            game.Frames(0.5f);
            // A click on the face pins its bubble, and a second click removes it.
            Assert.Contains("bubble (pinned", game.Do("screen"));
            game.Do("click");
            game.Frames(0.5f);
            Assert.DoesNotContain("bubble (", game.Do("screen"));
        }

        [Fact]
        public void RedDotsMarkWhatIsStillToBeDoneNearby()
        {
            var game = Play.NewGame();
            var map = Play.Find<MapScreen>();
            RunToTheCandle(game);
            game.Do("press m");
            game.Frames(1f);
            // Two dots are still to be done near the candle; the first lies well left of centre on
            // the paper, between −560 and −300.
            Assert.Contains("dots: 2;", game.Do("screen"));
            var dot = map.dots[0].anchoredPosition;
            Assert.True(dot.x > -560f && dot.x < -300f, dot.ToString());
            // M closes the map again, so the next click goes to the candle and takes its wax.
            game.Do("press m");
            game.Frames(1f);
            // The wax taken, nothing is left to do at the candle.
            game.Do("click");
            game.Frames(3f);
            Assert.Equal(1, Play.Find<Inventory>().Count("wax"));
            game.Do("press m");
            game.Frames(1f);
            Assert.Contains("dots: 0;", game.Do("screen"));
        }

        [Fact]
        public void WhatTheMapKnowsComesBackAfterASaveAndALoad()
        {
            string data = Play.Folder();
            var game = Play.NewGame(data);
            RunToTheCandle(game);
            // Cloned so that later changes to the live array cannot alter the snapshot.
            var walked = (byte[])Play.Find<MapMemory>().Walked.Clone();
            game.Do("press escape");
            game.Frames(1f);
            game.Quit();

            game = Play.Continue(data);
            var memory = Play.Find<MapMemory>();
            Assert.Equal(new[] { "Room", "Candle" }, memory.SeenNames());
            Assert.Equal(walked, memory.Walked);
            // What was found before shows in full at once.
            game.Do("press m");
            game.Frames(0.1f);
            // Unlike a first find, which inks in over time, a loaded find is at 255 after only 0.1
            // s.
            Assert.Equal(255, Pixels(Play.Find<MapScreen>(), "_Known")[memory.room.Find("Candle").GetSiblingIndex() + 1]);
        }

        [Fact]
        public void JoiningWorksEitherWayAndAnotherItemReplacesTheWornOne()
        {
            var game = Play.NewGame();
            var inventory = Play.Find<Inventory>();
            inventory.Give("bristle");
            // A second bristle is refused, and Give returns false.
            Assert.False(inventory.Give("bristle")); // one of a kind
            inventory.Give("cotton");
            game.Do("press tab");
            game.Frames(1.2f);
            // Pockets are 0 flashlight, 1 bristle, 2 cotton; the flashlight is worn first.
            Click(game, 0);
            var lamp = inventory.Equipped;
            // The bristle replaces the flashlight, which goes at once; then the cotton joins with it.
            PointAtPocket(game, 1);
            game.Do("click");
            Assert.Equal("bristle", inventory.EquippedId);
            // The replaced flashlight is hidden on the same click, without waiting for any
            // animation.
            Assert.False(lamp.gameObject.activeSelf);
            Assert.Same(inventory.leftAntenna, inventory.Equipped.transform.parent);
            game.Frames(0.5f);
            // The cotton joins with the worn bristle, just as bristle onto cotton did, leaving
            // only flashlight and swab.
            Click(game, 2);
            Assert.Equal(new[] { "flashlight", "swab" }, inventory.ItemIds());
            Assert.Equal("swab", inventory.EquippedId);
            // Giving away the last worn copy takes it off the ant.
            var swab = inventory.Equipped;
            Assert.True(inventory.Take("swab"));
            Assert.Equal("", inventory.EquippedId);
            Assert.False(swab.gameObject.activeSelf);
        }

        [Fact]
        public void ABrokenOrForeignSaveLoadsWhatItCan()
        {
            string data = Play.Folder();
            var game = Play.NewGame(data);
            RunToTheCandle(game);
            game.Do("press escape");
            game.Frames(1f);
            game.Quit();
            string file = Path.Combine(data, "save.json");
            var saved = JsonNode.Parse(File.ReadAllText(file));

            // Unknown and worn items not carried, found things the room lacks, a floor not in base64.
            saved["items"] = new JsonArray("cotton", "nonsense");
            saved["equipped"] = "bristle";
            saved["found"] = new JsonArray("Candle", "Chandelier");
            saved["walked"] = "not base64!";
            File.WriteAllText(file, saved.ToJsonString());
            game = Play.Continue(data);
            var inventory = Play.Find<Inventory>();
            var memory = Play.Find<MapMemory>();
            Assert.Equal(new[] { "cotton" }, inventory.ItemIds());
            Assert.Equal("", inventory.EquippedId);
            Assert.Contains("Candle", memory.SeenNames());
            Assert.DoesNotContain("Chandelier", memory.SeenNames());
            // Only the floor round the ant, looked at on loading, is walked.
            Assert.Equal(0, memory.Walked[66 * 128 / 192 * 128 + 64 * 128 / 192]);
            game.Quit();

            // An empty list of items is no list: the starting items. A save of another world starts this one again.
            saved["items"] = new JsonArray();
            File.WriteAllText(file, saved.ToJsonString());
            game = Play.Continue(data);
            Assert.Equal(new[] { "flashlight" }, Play.Find<Inventory>().ItemIds());
            game.Quit();
            saved["items"] = new JsonArray("cotton");
            // Changing only the world number throws away the whole save: starting items, and only
            // the room itself found.
            saved["world"] = 1;
            File.WriteAllText(file, saved.ToJsonString());
            game = Play.Continue(data);
            Assert.Equal(new[] { "flashlight" }, Play.Find<Inventory>().ItemIds());
            Assert.Equal(new[] { "Room" }, Play.Find<MapMemory>().SeenNames());
        }
    }
}
