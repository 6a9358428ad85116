using System;
using System.IO;
using System.Linq;
using AntWorld.Player;
using UnityEngine;
using Xunit;

namespace AntWorld.Tests
{
    /// <summary>The room: the sign, taking at a Source, the swab at the water spot, the caterpillar, the
    /// silverfish and the spider. Each begins from a restored game, the ant placed beside the thing.</summary>
    public class RoomTests
    {
        // Where the ant stands: beside the thing (the table in README.md), and which way it faces (degrees round y).
        static readonly Vector3 AtCotton = new Vector3(65.5f, 0f, 12.5f); // in reach of two tufts, one nearer
        static readonly Vector3 AtWater = new Vector3(160f, 0f, 42.5f);
        static readonly Vector3 AtCaterpillar = new Vector3(37f, 0f, 26.5f);
        static readonly Vector3 AtSilverfish = new Vector3(112f, 0f, 9.5f);
        static readonly Vector3 AtSpider = new Vector3(148.5f, 0f, 17.5f);

        /// <summary>A saved game continued: the ant in play where the save puts it. The opening thought is marked heard,
        /// so no thought of its own hangs about.</summary>
        static Game Room(Vector3 at, float yaw, string equipped, string[] items, params string[] marks)
        {
            return Play.Continue(Play.Saved(new SaveGame
            {
                world = 2, position = at, rotation = Quaternion.Euler(0f, yaw, 0f), cameraPitch = 17.5f, cameraZoom = 1f,
                items = items, equipped = equipped, story = marks.Append("intro=1").ToArray(),
            }));
        }

        /// <summary>Frames until the screen print shows that (at most the seconds given); the last print.</summary>
        static string Until(Game game, string seen, float seconds)
        {
            string screen = game.Do("screen");
            for (float t = 0f; t < seconds && !screen.Contains(seen); t += 0.1f)
            {
                game.Frames(0.1f);
                screen = game.Do("screen");
            }
            return screen;
        }

        /// <summary>An act whose scene fails half way.</summary>
        static System.Collections.IEnumerator Breaks()
        {
            yield return null;
            yield return Fails();
        }

        static System.Collections.IEnumerator Fails()
        {
            yield return null;
            throw new InvalidOperationException("the act fails");
        }

        static Source SourceNamed(string name) => StandIn.All<Source>().First(s => s.name == name);

        static void Wear(string id)
        {
            var inventory = Play.Find<Inventory>();
            inventory.Equip(inventory.Kind(id));
        }

        // ---- 1. the sign --------------------------------------------------------------------------------------------

        [Fact]
        public void TheSignShowsOverWhatIsNearAndThePressUsesIt()
        {
            var game = Room(AtCotton, 0f, "flashlight", new[] { "flashlight" });
            var player = Play.Find<Interactor>();
            var inventory = Play.Find<Inventory>();
            var lamp = (Flashlight)inventory.Equipped;
            // The lamp has a use of its own, so nothing is offered beside the mouse.
            string screen = game.Do("screen");
            Assert.Contains("sign over Cotton ball (mouse, left button)", screen);

            game.Do("pad west");
            game.Frames(0.2f);
            Assert.True(player.Busy);
            Assert.DoesNotContain("sign over", game.Do("screen"));
            game.Frames(0.8f);
            Assert.Equal(1, inventory.Count("cotton"));
            Assert.False(lamp.IsOn); // the room had the press

            // The other tuft is still in reach: the pad's button drawn, and the cotton put on is offered.
            Wear("cotton");
            game.Frames(0.3f);
            Assert.Contains("sign over Cotton ball (controller, left button, offering cotton)", game.Do("screen"));

            // An act stopped half way, the ant put away and back, or one that throws, leaves the ant free to use things.
            game.Do("pad west");
            game.Frames(0.1f);
            player.gameObject.SetActive(false);
            player.gameObject.SetActive(true);
            game.Frames(0.1f);
            Assert.False(player.Busy);
            player.Do(Breaks());
            game.Frames(0.1f);
            Assert.False(player.Busy);
            Assert.Contains("sign over Cotton ball", game.Do("screen"));

            // Nothing near: the press goes to what the ant has on.
            Wear("flashlight");
            lamp = (Flashlight)inventory.Equipped;
            Play.Find<AntController>().Teleport(new Vector3(90f, 0f, 30f), Quaternion.identity);
            game.Frames(0.5f);
            Assert.Null(player.Target);
            Assert.DoesNotContain("sign over", game.Do("screen"));
            game.Do("pad rightTrigger");
            Assert.True(lamp.IsOn);
        }

        // ---- 2. taking ------------------------------------------------------------------------------------------------

        [Fact]
        public void TakingAtASourceTakesTheNearestPieceForGood()
        {
            var game = Room(AtCotton, 0f, "", new[] { "flashlight" });
            var cotton = SourceNamed("Cotton ball");
            var story = Play.Find<Story>();
            var zipper = Play.Find<BackZipper>();
            Vector3 centre = Play.Find<AntController>().Centre;
            int near = Enumerable.Range(0, cotton.places.Length).OrderBy(i => (cotton.places[i] - centre).sqrMagnitude).First();

            game.Do("click");
            game.Frames(0.5f);
            Assert.Equal(1, Play.Find<Inventory>().Count("cotton"));
            Assert.Equal(1, story["cotton.gone." + near]);
            for (int i = 0; i < cotton.pieces.Length; i++)
                Assert.Equal(i != near, cotton.pieces[i].activeSelf);
            Assert.Contains("hud: got cotton", game.Do("screen"));

            // Its card flies into the zip, open in the ant's back, which then shuts and goes.
            game.Frames(0.8f);
            Assert.True(zipper.zip.gameObject.activeSelf);
            Assert.True(zipper.gap.localScale.x > 0f);
            game.Frames(1f);
            Assert.False(zipper.zip.gameObject.activeSelf);
            Assert.DoesNotContain("got cotton", game.Do("screen"));
            Assert.Contains("cotton.gone." + near + "=1", story.Marks());
        }

        [Fact]
        public void ASourceKeepsToMostAndNotAfterAndPutsASaveWithoutMarksRight()
        {
            // Two tufts carried, the roof waxed, one bed of fringe made; the save has none of the pieces' marks.
            var game = Room(AtCotton, 0f, "", new[] { "flashlight", "cotton", "cotton" }, "silverfish=1", "caterpillar=2");
            var story = Play.Find<Story>();
            var cotton = SourceNamed("Cotton ball");
            var wax = SourceNamed("Candle");
            var fringe = SourceNamed("Bath mat");

            // As many pieces gone as are carried or used up; the first ones are the ones marked.
            Assert.Equal(new[] { false, false, true }, cotton.pieces.Select(p => p.activeSelf));
            Assert.Equal(new[] { false, true }, wax.pieces.Select(p => p.activeSelf));
            Assert.Equal(11, fringe.pieces.Count(p => p.activeSelf));
            Assert.Equal(1, story["fringe.gone.0"]);

            // Two is the most cotton carried: the tuft left in reach is not offered, and a click takes nothing.
            Assert.False(cotton.Open);
            Assert.Null(Play.Find<Interactor>().Target);
            game.Do("click");
            game.Frames(1f);
            Assert.Equal(2, Play.Find<Inventory>().Count("cotton"));
            Assert.True(cotton.pieces[2].activeSelf);

            // The candle keeps its last drop once the roof is waxed; the mat has threads for the taking.
            Assert.False(wax.Open);
            Assert.True(fringe.Open);
        }

        // ---- 3. the swab ----------------------------------------------------------------------------------------------

        [Fact]
        public void TheSwabIsWettedAtTheWaterSpotADirtyOneScrubbedFirst()
        {
            var game = Room(AtWater, 180f, "swab", new[] { "flashlight", "swab" }, "swab=2");
            var player = Play.Find<Interactor>();
            var swab = (Swab)Play.Find<Inventory>().Equipped;
            string screen = game.Do("screen");
            Assert.Contains("sign over Water spot (mouse, left button, offering swab dirty)", screen);
            Assert.Contains("held swab dirty", screen);
            Assert.Equal(new[] { false, false, true }, swab.tips.Select(t => t.activeSelf));

            game.Do("click");
            // Scrubbing the dirt off takes a while before it is wet.
            game.Frames(1f);
            Assert.True(player.Busy);
            Assert.Equal(Swab.Dirty, Swab.State);
            game.Frames(1.2f);
            Assert.False(player.Busy);
            Assert.Equal(Swab.Wet, Swab.State);
            Assert.Equal(new[] { false, true, false }, swab.tips.Select(t => t.activeSelf));
            screen = game.Do("screen");
            Assert.Contains("held swab wet", screen);
            // A wet swab is not wetted again.
            Assert.DoesNotContain("sign over", screen);
        }

        // ---- 4.-6. the creatures --------------------------------------------------------------------------------------

        [Fact]
        public void TheCaterpillarSleepsOnCottonAndGivesTheBristle()
        {
            var game = Room(AtCaterpillar, -135f, "cotton", new[] { "flashlight", "cotton" });
            var caterpillar = Play.Find<Caterpillar>();
            var inventory = Play.Find<Inventory>();
            Assert.Contains("sign over Caterpillar (mouse, left button, offering cotton)", game.Do("screen"));

            // Offered while his idle turn has passed half way round, and he still sleeps with his rings untwisted.
            var rest = caterpillar.rings.Select(r => r.localRotation).ToArray();
            for (float t = 0f; t < 8f && Quaternion.Angle(caterpillar.rings[1].localRotation, rest[1]) < 170f; t += Game.Step)
                game.Frames(Game.Step);
            game.Do("click");
            Assert.Contains("got bristle", Until(game, "got bristle", 8f));
            Assert.Contains("Caterpillar): sleeping", Until(game, "Caterpillar): sleeping", 1f));
            for (int i = 1; i < rest.Length; i++)
                Assert.True(Quaternion.Angle(caterpillar.rings[i].localRotation, rest[i]) < 1f);
            Assert.Equal(Caterpillar.OnCotton, Play.Find<Story>()["caterpillar"]);
            Assert.Equal(1, inventory.Count("bristle"));
            Assert.Equal(0, inventory.Count("cotton"));
            Assert.True(caterpillar.pillows[0].gameObject.activeSelf);
            Assert.False(caterpillar.pillows[1].gameObject.activeSelf);
            Assert.False(caterpillar.bristle.gameObject.activeSelf);
        }

        [Fact]
        public void TheSilverfishWaxesHisRoofAndHandsOverTheThorn()
        {
            var game = Room(AtSilverfish, 180f, "wax", new[] { "flashlight", "wax" });
            var silverfish = Play.Find<Silverfish>();
            var inventory = Play.Find<Inventory>();

            game.Do("click");
            Assert.Contains("got thorn", Until(game, "got thorn", 12f));
            Assert.Contains("Silverfish): thorn, glad", Until(game, "Silverfish): thorn, glad", 1f));
            Assert.Equal(Silverfish.Dry, Play.Find<Story>()["silverfish"]);
            Assert.Equal(1, inventory.Count("thorn"));
            Assert.Equal(0, inventory.Count("wax"));
            Assert.Same(silverfish.waxed, silverfish.roof.sharedMaterial);
        }

        [Fact]
        public void TheWetSwabFreesTheSpiderWhoWindsTheSilk()
        {
            var game = Room(AtSpider, -90f, "swab", new[] { "flashlight", "swab" }, "swab=1");
            var spider = Play.Find<Spider>();
            var inventory = Play.Find<Inventory>();

            game.Do("click");
            Assert.Contains("got silk", Until(game, "got silk", 12f));
            string screen = Until(game, "Spider): silk, glad", 1f);
            Assert.Contains("Spider): silk, glad", screen);
            Assert.Contains("held swab dirty", screen);
            Assert.Equal(Swab.Dirty, Swab.State);
            Assert.Equal(Spider.Free, Play.Find<Story>()["spider"]);
            Assert.Equal(1, inventory.Count("silk"));
            Assert.False(spider.paste.gameObject.activeSelf);
            // She let go of the ant she steered.
            Assert.Null(Play.Find<AntController>().pilot);
        }

        [Fact]
        public void OfferedTheWrongThingOrNothingTheCreaturesSaySo()
        {
            var game = Room(AtCaterpillar, -135f, "flashlight", new[] { "flashlight", "wax", "swab" });
            var story = Play.Find<Story>();
            var inventory = Play.Find<Inventory>();
            var ant = Play.Find<AntController>();

            // The caterpillar, offered nothing, asks; asked again, says which he takes. No sign while he speaks.
            game.Do("click");
            game.Frames(0.3f);
            string screen = game.Do("screen");
            Assert.Contains("bubble (said by Caterpillar): bristle, sore, no sleep", screen);
            Assert.DoesNotContain("sign over", screen);
            game.Do("click");
            Assert.Contains("Caterpillar): cotton, or, fringe, pillow", Until(game, "Caterpillar): cotton", 1f));
            // Offered wax, he turns away and mutters.
            Wear("wax");
            game.Do("click");
            Until(game, "Caterpillar): bristle, sore, no sleep", 3f);
            Assert.Equal(Caterpillar.Awake, story["caterpillar"]);
            Assert.Equal(1, inventory.Count("wax"));

            // The spider, offered a dry swab, winces and wants it wet; she stays stuck.
            ant.Teleport(AtSpider, Quaternion.Euler(0f, -90f, 0f));
            Wear("swab");
            game.Frames(0.3f);
            game.Do("click");
            Assert.Contains("Spider): swab, *water*", Until(game, "Spider): swab", 5f));
            Assert.Equal(Spider.Stuck, story["spider"]);
            Assert.Equal(Swab.Dry, Swab.State);
            Assert.True(Play.Find<Spider>().paste.gameObject.activeSelf);

            // The silverfish, offered a dry swab, frets; a wet one, he shelters under his roof.
            var silverfish = Play.Find<Silverfish>();
            ant.Teleport(AtSilverfish, Quaternion.Euler(0f, 180f, 0f));
            game.Frames(0.3f);
            game.Do("click");
            Until(game, "Silverfish): drop, roof, worried", 3f);
            game.Frames(2.5f);
            Swab.State = Swab.Wet;
            game.Do("click");
            float nearest = float.MaxValue;
            for (int i = 0; i < 30; i++)
            {
                game.Frames(0.1f);
                nearest = Mathf.Min(nearest, (silverfish.transform.position - silverfish.insidePlace).magnitude);
            }
            Assert.True(nearest < 0.01f);
            Assert.Contains("Silverfish): *drop*, roof, worried", Until(game, "Silverfish): *drop*", 4f));
            Assert.Equal(Silverfish.Worried, story["silverfish"]);
            Assert.Equal(Swab.Wet, Swab.State);
        }
    }
}
