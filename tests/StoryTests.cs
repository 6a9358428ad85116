/*
 * Plays the room's later story from saved games: each test writes a save for world 2 with a given
 * place, items, worn item and story marks, continues it from the menu, then clicks, holds keys and
 * lets frames pass. Results are checked through the Story marks, the Inventory, the scene objects'
 * state and the screen text that Game.Do("screen") returns. Story and Inventory look up the
 * current game on every use, so they follow each new Resume. Several tests pick up where another
 * ends by starting from that stage's marks, such as swab=1 before the seal or roll=4 before the
 * door.
 */
using System;
using System.IO;
using AntWorld.Player;
using UnityEngine;
using Xunit;

namespace AntWorld.Tests
{
    /// <summary>The room's story from the strainer on: the springtail, the woodlouse and the seal, the door and the
    /// ending, the bubbles, and who has been met. Each begins from a saved game, continued from the menu.</summary>
    public class StoryTests
    {
        /// <summary>A game saved with the ant at (x, z) facing yaw, carrying and wearing these, with these story
        /// marks; continued from the menu.</summary>
        static Game Resume(float x, float z, float yaw, string worn, string items, string marks)
        {
            // items is split on single spaces with empty entries kept, so it always needs at least
            // one name. marks drops empty entries, so "" gives no marks at all, which the
            // opening-thought test relies on to leave intro unset.
            return Play.Continue(Play.Saved(new SaveGame
            {
                world = 2, position = new Vector3(x, 0f, z), rotation = Quaternion.Euler(0f, yaw, 0f), cameraPitch = 17.5f,
                cameraZoom = 1f, items = items.Split(' '), equipped = worn,
                story = marks.Split(' ', StringSplitOptions.RemoveEmptyEntries),
            }));
        }

        /// <summary>
        /// Looked up again on every use rather than kept, so it never points at a previous test's
        /// game.
        /// </summary>
        static Story Story => Play.Find<Story>();
        static Inventory Inventory => Play.Find<Interactor>().inventory;

        [Fact]
        public void StrainerLooksDownWithoutTheHookFishesTheBadgeUpWithIt()
        {
            var game = Resume(98.5f, 56f, -90f, "", "flashlight hook", "intro=1");
            var strainer = Play.Find<Strainer>();
            game.Do("click");
            game.Frames(0.5f);
            // Without the hook equipped, clicking only makes the ant remark on the badge being too
            // deep, and nothing is fished up.
            Assert.Contains("bubble (said by the ant): badge, bars, too deep", game.Do("screen"));

            Inventory.Equip(Inventory.Kind("hook"));
            game.Frames(0.5f);
            game.Do("click");
            game.Frames(1.6f);
            var hook = (HookLine)Inventory.Equipped;
            // 1.6 s after the click the hook has come down to within 0.2 of the sequin, and the
            // badge is landed within the next 3 s.
            Assert.True(Vector3.Distance(hook.hook.position, strainer.sequin.position) < 0.2f, "the hook is down on the badge");
            game.Frames(3f);
            Assert.Equal(1, Story["badge"]);
            Assert.True(Inventory.Has("badge"));
            Assert.False(strainer.sequin.gameObject.activeSelf);
            Assert.Contains("got badge", game.Do("screen"));
        }

        [Fact]
        public void SpringtailTriesTheCottonOnWearsTheBadgeGivesTheCork()
        {
            var game = Resume(158f, 77f, 0f, "cotton", "flashlight cotton badge", "intro=1");
            var tail = Play.Find<Springtail>();
            game.Frames(2f); // he hops down to the ant
            game.Do("click");
            game.Frames(1f);
            Assert.True(tail.moustache.activeSelf);
            game.Frames(3f);
            Assert.False(tail.moustache.activeSelf);
            // Trying the cotton on only shows the moustache for a while and leaves the springtail
            // mark at 0.
            Assert.Equal(0, Story["springtail"]);

            Inventory.Equip(Inventory.Kind("badge"));
            game.Frames(0.5f);
            game.Do("click");
            // Nine seconds cover the whole exchange: he puts on the badge and hands over the cork,
            // so the badge leaves the inventory and the cork enters it.
            game.Frames(9f);
            Assert.Equal(1, Story["springtail"]);
            Assert.True(tail.badge.activeSelf);
            Assert.False(tail.cork.gameObject.activeSelf);
            Assert.True(Inventory.Has("cork"));
            Assert.False(Inventory.Has("badge"));
        }

        [Fact]
        public void SealCallsTheWoodlouseWhoDrinksTheWetSwab()
        {
            // swab=1 is the mark this story starts from; the wet-swab request comes from clicking
            // the seal, not from the woodlouse himself.
            var game = Resume(4.5f, 90f, -90f, "", "flashlight swab", "intro=1 swab=1");
            var roll = Play.Find<Woodlouse>();
            game.Do("click"); // the seal
            game.Frames(12f);
            Assert.Equal(Woodlouse.Asked, Story["roll"]);
            Assert.Contains("bubble (said by Woodlouse): wet swab, drink, please", game.Do("screen"));

            // Back at his rest by the slipper, he is given the wet swab.
            game.Frames(14f);
            Play.Find<AntController>().Teleport(new Vector3(27f, 0f, 103f), Quaternion.identity);
            Inventory.Equip(Inventory.Kind("swab"));
            game.Frames(0.5f);
            game.Do("click");
            game.Frames(14f);
            Assert.Equal(Woodlouse.Ready, Story["roll"]);
            // Giving the wet swab sets its state to dry and moves him to Ready, standing at the
            // last point of his way.
            Assert.Equal(Swab.Dry, Swab.State);
            Assert.True(Vector3.Distance(roll.transform.position, roll.way[roll.way.Length - 1]) < 0.1f);
        }

        [Fact]
        public void WoodlouseLiftsTheSealAndTheCorkPropsIt()
        {
            // Starting at roll=2 with the cork worn, the first click sends him under the seal to
            // hold it, and the second wedges the cork.
            var game = Resume(3.5f, 92.5f, 180f, "cork", "flashlight cork", "intro=1 roll=2");
            var seal = Play.Find<DoorSeal>();
            game.Do("click");
            game.Frames(3f);
            Assert.Equal(Woodlouse.Holding, Story["roll"]);
            Assert.Contains("bubble (said by Woodlouse): cork, *under*, flap", game.Do("screen"));
            game.Do("click");
            game.Frames(5f);
            Assert.Equal(Woodlouse.WayOpen, Story["roll"]);
            Assert.True(seal.wedge.activeSelf);
            Assert.False(Inventory.Has("cork"));
            // Once the cork is in, the hinge stays at its propped angle, checked to one decimal
            // place.
            Assert.Equal(seal.proppedAngle, seal.hinge.localEulerAngles.x, 1);
        }

        [Fact]
        public void WoodlouseTastesAndDropsWhatIsNotAWetSwab()
        {
            var game = Resume(27f, 103f, 0f, "cotton", "flashlight cotton swab", "intro=1 swab=2");
            game.Do("click");
            game.Frames(3f);
            Assert.Contains("bubble (said by Woodlouse): fluff, no", game.Do("screen"));
            Inventory.Equip(Inventory.Kind("swab"));
            game.Frames(2f);
            game.Do("click");
            game.Frames(3f);
            // A swab that is not wet is tasted and dropped: his mark stays 0, the swab stays
            // dirty, and the cotton returns to the inventory.
            Assert.Equal(0, Story["roll"]);
            Assert.Equal(Swab.Dirty, Swab.State);
            Assert.True(Inventory.Has("cotton"));
            Assert.Equal(3, Story["roll.says"]); // Drop
        }

        [Fact]
        public void RestoredEachStandsAsTheStorySays()
        {
            // No frames are played, so everything is checked as it stands just after loading the
            // saved marks.
            Resume(64f, 66f, -90f, "", "flashlight", "intro=1 badge=1 springtail=1 roll=3");
            var strainer = Play.Find<Strainer>();
            Assert.False(strainer.Open);
            Assert.False(strainer.sequin.gameObject.activeSelf);
            var tail = Play.Find<Springtail>();
            Assert.True(tail.badge.activeSelf);
            Assert.False(tail.cork.gameObject.activeSelf);
            // Holding lasts only while he is under the seal: restored, he stands ready before it, the flap down.
            var roll = Play.Find<Woodlouse>();
            // Whatever roll mark was saved, he comes back as Ready at the end of his way and the
            // flap is at its rest angle with no wedge.
            Assert.Equal(Woodlouse.Ready, Story["roll"]);
            Assert.True(Vector3.Distance(roll.transform.position, roll.way[roll.way.Length - 1]) < 0.01f);
            var seal = Play.Find<DoorSeal>();
            Assert.False(seal.wedge.activeSelf);
            Assert.Equal(seal.restAngle, seal.hinge.localEulerAngles.x, 1);
        }

        [Fact]
        public void DoorTellsAnUprightAntToDuckTheDuckingAntPlaysTheEnding()
        {
            var game = Resume(4f, 90f, -90f, "", "flashlight", "intro=1 roll=4");
            // Walking forward from (4, 90) facing -90 brings the upright ant to the door within 2
            // s.
            game.Do("hold w");
            game.Frames(2f);
            var screen = game.Do("screen");
            Assert.Contains("tip \"Hold Ctrl to duck\"", screen);
            Assert.Contains("bubble (said by the ant): ant ducking, door", screen);

            var ending = Play.Find<Ending>();
            game.Do("hold leftCtrl");
            game.Frames(1.5f);
            Assert.True(ending.Playing);
            // While the ending plays the camera sits at the room view, and it later moves to the
            // hall view as the ant walks to x < -10.
            Assert.Equal(ending.roomView.transform.position, Camera.main.transform.position);
            game.Do("release w");
            game.Do("release leftCtrl");
            game.Frames(12f);
            Assert.True(Play.Find<AntController>().transform.position.x < -10f, "along the hallway");
            Assert.Equal(ending.hallView.transform.position, Camera.main.transform.position);
            Assert.Contains("bubble (said by the ant): home, ant family, glad", game.Do("screen"));
            game.Frames(10f);
            Assert.Contains("\"The end of the chapter\"", game.Do("screen"));
            // Space on the end card returns to the menu, where Continue is offered and done=1 is
            // marked.
            game.Do("press space");
            game.Frames(1.5f);
            screen = game.Do("screen");
            Assert.Contains("[> Continue <]", screen);
            Assert.Contains("ant: at (8.00, 0.00, 86.00) facing 90°", screen);
            Assert.False(ending.Playing);
            Assert.Equal(1, Story["done"]);
        }

        [Fact]
        public void DoorTellsAPadPlayerItsButtonEverySevenSecondsAndASaveInTheEndingHoldsBackInside()
        {
            var game = Resume(4f, 90f, -90f, "", "flashlight", "intro=1 roll=4");
            game.Do("hold w");
            game.Frames(0.3f);
            // A pad input switches the tip to the pad's button; after that the door's bubble is
            // shown again only every seven seconds.
            game.Do("pad up");
            game.Frames(1.5f);
            Assert.Contains("tip \"Hold B to duck\"", game.Do("screen"));
            game.Frames(4.5f);
            // At 6.3 s the first bubble has gone and the next is not yet due; by 9.3 s it is shown
            // again.
            Assert.DoesNotContain("bubble", game.Do("screen"));
            game.Frames(3f);
            Assert.Contains("bubble (said by the ant): ant ducking, door", game.Do("screen"));

            game.Do("hold leftCtrl");
            game.Frames(3f);
            Assert.True(Play.Find<Ending>().Playing);
            // Quitting in the middle of the ending saves the ant at backInside rather than where
            // it is in the hallway.
            game.Quit();
            var saved = SaveGame.Load();
            Assert.Equal(Play.Find<Ending>().backInside, saved.position);
        }

        [Fact]
        public void BubblesTheOpeningThoughtHangsOverTheAntAndGoes()
        {
            // Empty marks leave intro unset, so the opening thought plays and then sets intro to
            // 1.
            var game = Resume(64f, 66f, -90f, "", "flashlight", "");
            var bubbles = Play.Find<Interactor>().bubbles;
            Assert.Null(bubbles.Showing);
            game.Frames(1.5f);
            Assert.Contains("bubble (said by the ant): home, the gap under the door", game.Do("screen"));
            Assert.Equal(1, Story["intro"]);
            // Its foot over the ant's head.
            var head = Play.Find<Interactor>().head;
            // The bubble's foot must land within 2 pixels of the screen point 0.9 above the ant's
            // head.
            Vector3 over = Camera.main.WorldToScreenPoint(head.position + Vector3.up * 0.9f);
            Vector3 foot = bubbles.panel.position;
            Assert.True(Mathf.Abs(foot.x - over.x) < 2f && Mathf.Abs(foot.y - over.y) < 2f, $"foot {foot}, head {over}");
            // Four more seconds and the thought has gone from both the bubbles and the screen.
            game.Frames(4f);
            Assert.Null(bubbles.Showing);
            Assert.DoesNotContain("bubble", game.Do("screen"));
        }

        [Fact]
        public void MetByComingNear()
        {
            // Walking forward for 2.5 s from (34, 36) facing 180 takes the ant near the
            // caterpillar, which is marked met by nearness alone, while the woodlouse stays unmet.
            var game = Resume(34f, 36f, 180f, "", "flashlight", "intro=1");
            var caterpillar = Play.Find<Caterpillar>();
            Assert.False(caterpillar.Met);
            game.Do("hold w");
            game.Frames(2.5f);
            game.Do("release w");
            game.Frames(0.1f);
            Assert.True(caterpillar.Met);
            Assert.False(Play.Find<Woodlouse>().Met);
        }
    }
}
