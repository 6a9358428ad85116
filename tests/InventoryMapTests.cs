using System;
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
            game.Do("press enter");
            game.Frames(1f);
            return game;
        }

        /// <summary>The mouse pointer moved onto the inventory's pocket (0-based), or onto a thing on the screen.</summary>
        static void PointAtPocket(Game game, int pocket) => PointAt(game, Play.Find<InventoryScreen>().slots[pocket].transform);

        static void PointAt(Game game, Transform thing)
        {
            Vector2 at = thing.position; // on the overlay canvas, the world is the screen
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

        [Fact]
        public void TheMouseButtonSwitchesTheWornFlashlightInPlay()
        {
            var game = InPlay();
            var inventory = Play.Find<Inventory>();
            int lamp = Shader.PropertyToID("_AntLampPosition");
            game.Do("press tab");
            game.Frames(1.2f);
            Click(game, 0);
            game.Do("press tab");
            game.Frames(1f);
            var light = (Flashlight)inventory.Equipped;
            Assert.False(light.IsOn);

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
            Click(game, 0);
            Assert.Equal(Vector4.zero, Shader.GetGlobalVector(lamp));
        }

        [Fact]
        public void WhatIsCarriedAndWornComesBackAfterASaveAndALoad()
        {
            string data = Path.Combine(Path.GetTempPath(), "antworld-test-" + System.Guid.NewGuid().ToString("N"));
            var game = InPlay(data);
            var inventory = Play.Find<Inventory>();
            inventory.Give("bristle");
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
            // An id this world does not know is dropped on loading.
            string file = Path.Combine(data, "save.json");
            File.WriteAllText(file, File.ReadAllText(file).Replace("\"items\": [", "\"items\": [ \"nonsense\","));

            game = Continued(data);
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
            Assert.Equal(new[] { "flashlight" }, inventory.ItemIds());
            Assert.Equal("", inventory.EquippedId);
        }
    }
}
