using System.IO;
using System.IO.Compression;
using AntWorld.Player;
using UnityEngine;
using Xunit;

namespace AntWorld.Tests
{
    /// <summary>The inventory (Tab) and the map (M), played through the start.</summary>
    public class InventoryMapTests
    {
        /// <summary>A new game in play: the film played out, the menu's New Game, the opening skipped, the guide closed.</summary>
        static Game InPlay(string data = null)
        {
            var game = Play.Start(data);
            game.Frames(4.5f);
            foreach (var key in new[] { "enter", "enter", "escape", "enter" })
            {
                game.Do("press " + key);
                game.Frames(1f);
            }
            return game;
        }

        /// <summary>The game in the save folder continued from the menu.</summary>
        static Game Continued(string data)
        {
            var game = Play.Start(data);
            game.Frames(4.5f);
            game.Do("press enter");
            game.Frames(1f);
            game.Do("press upArrow");
            game.Do("press enter");
            game.Frames(1f);
            return game;
        }

        /// <summary>The mouse pointer, from the middle of the screen, moved onto the inventory's pocket (0-based).</summary>
        static void PointAtPocket(Game game, int pocket)
        {
            Vector2 at = Play.Find<InventoryScreen>().slots[pocket].transform.position; // an overlay canvas: world is screen
            var mouse = UnityEngine.InputSystem.Mouse.current.position.ReadValue();
            game.Do("turn " + (at.x - mouse.x).ToString(System.Globalization.CultureInfo.InvariantCulture));
            game.Do("look " + (at.y - mouse.y).ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        static void Click(Game game, int pocket)
        {
            PointAtPocket(game, pocket);
            game.Do("click");
            game.Frames(0.5f);
        }

        [Fact]
        public void TabOpensTheInventoryOutOfTheZipAndEscapeClosesIt()
        {
            var game = InPlay();
            var inventory = Play.Find<Inventory>();
            inventory.Give("cotton");
            inventory.Give("cotton");
            var screen = Play.Find<InventoryScreen>();
            var zipper = Play.Find<BackZipper>();
            Assert.False(zipper.zip.gameObject.activeSelf);
            game.Do("press tab");
            game.Frames(0.4f);
            Assert.True(zipper.zip.gameObject.activeSelf);
            Assert.True(zipper.gap.localScale.x > 0f);
            Assert.True(screen.panel.localScale.x < 0.5f);
            game.Frames(1f);
            Assert.Equal(new Vector2(0f, 40f), screen.panel.anchoredPosition);
            Assert.Equal(1f, screen.panel.localScale.x);
            string shown = game.Do("screen");
            Assert.Contains("Inventory", shown);
            Assert.Contains("[Flashlight] [Cotton x2]", shown);
            Assert.Contains("not steered", shown);
            Assert.Equal("flashlight", screen.slots[0].icon.sprite.name);
            Assert.True(screen.slots[0].icon.enabled);
            Assert.False(screen.slots[0].count.gameObject.activeSelf);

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
            var game = InPlay();
            var inventory = Play.Find<Inventory>();
            inventory.Give("bristle");
            inventory.Give("cotton");
            inventory.Give("cotton");
            game.Do("press tab");
            game.Frames(1.2f);

            // The flashlight goes on in the jaws, growing in.
            PointAtPocket(game, 0);
            game.Do("click");
            Assert.Equal("flashlight", inventory.EquippedId);
            Assert.Same(inventory.jaws, inventory.Equipped.transform.parent);
            Assert.True(inventory.Equipped.transform.localScale.x < 1f);
            game.Frames(0.5f);
            Assert.Equal(1f, inventory.Equipped.transform.localScale.x);
            Assert.Contains("[Flashlight on]", game.Do("screen"));
            // Worn, a click takes it off.
            Click(game, 0);
            Assert.Equal("", inventory.EquippedId);

            // The cotton on the right antenna, then the bristle joins it into a swab.
            Click(game, 2);
            Assert.Equal("cotton", inventory.EquippedId);
            Assert.Same(inventory.rightAntenna, inventory.Equipped.transform.parent);
            PointAtPocket(game, 1);
            game.Do("click");
            game.Frames(0.1f);
            // The swab comes in after the cotton, and pops.
            Assert.True(Play.Find<InventoryScreen>().slots[2].icon.rectTransform.localScale.x > 1.05f);
            Assert.Equal("swab", inventory.EquippedId);
            Assert.Equal(1, inventory.Count("cotton"));
            Assert.Equal(0, inventory.Count("bristle"));
            Assert.Contains("[Flashlight] [Cotton] [Swab on]", game.Do("screen"));
        }

        [Fact]
        public void TheHintTellsWhatAClickWouldDoInTheControllersWords()
        {
            var game = InPlay();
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
            game.Do("pad east");
            game.Frames(1f);
            Assert.DoesNotContain("Inventory", game.Do("screen"));
        }
    }
}
