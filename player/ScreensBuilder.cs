// The screens half of the AntWorld scene, built in code as its scene file would hold it: one overlay canvas with the
// head-up display, the bubbles, the inventory, the map, the curtain and the ending card, the menu with its settings,
// its question and the controls guide, the opening and the title card (drawn in that order, the last on top); the
// game's flow with its input actions; and the event system.
using AntWorld;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using static AntWorld.Player.ScreensKit;

namespace AntWorld.Player
{
    /// <summary>
    /// Builds the screens in two steps: Create makes the canvas, every screen and the game flow,
    /// and Wire later connects them to the room and player parts; Wire reads p.flow, p.hud,
    /// p.inventoryScreen and p.mapScreen, so Create must run first.
    /// </summary>
    public static class ScreensBuilder
    {
        /// <summary>The game's name, on the title card and over the menu.</summary>
        public const string Title = "Ant World";

        /// <summary>
        /// Fixed counts: 11 inventory pockets, 32 map dots, 4 pictures per bubble and 4 opening
        /// cards; the arrays below are sized from them.
        /// </summary>
        const int Pockets = 11, Dots = 32, Pictures = 4, Cards = 4;

        public static void Create(Parts p)
        {
            // The root is 1920 by 1080 with its middle at (960, 540); the overlay canvas goes on
            // that same object.
            var root = Mid(null, "Canvas", 960f, 540f, 1920f, 1080f);
            p.canvas = root.gameObject.AddComponent<Canvas>();
            p.canvas.renderMode = RenderMode.ScreenSpaceOverlay;

            // Sibling order is drawing order: each layer made later draws over the ones before, so
            // moving one of these calls changes what covers what.
            p.hud = MakeHud(root);
            p.bubbles = MakeBubbles(Fill(root, "Bubbles"));
            p.inventoryScreen = MakeInventory(root);
            p.mapScreen = MakeMap(root);
            p.hud.curtain = Layer(root, "Curtain", Color.black, false);
            // With blocksRaycasts off, clicks pass through the curtain to the screens under it
            // even while it is black.
            p.hud.curtain.blocksRaycasts = false;
            p.endingCard = Layer(root, "Ending card", Color.clear, false);
            // The ending card starts fully see-through and takes no input.
            p.endingCard.alpha = 0f;
            p.endingCard.interactable = p.endingCard.blocksRaycasts = false;
            Text(p.endingCard.transform, "Words", "The end of the chapter", 0f, 40f, 1200f, 120f);
            Text(p.endingCard.transform, "Thanks", "Thank you for playing", 0f, -60f, 1200f, 60f);

            // The flow lives on its own object outside the canvas and is stored in p.flow for
            // Wire.
            var flow = p.flow = new GameObject("Game flow").AddComponent<GameFlow>();
            flow.bubbles = p.bubbles;
            flow.inventoryScreen = p.inventoryScreen;
            flow.mapScreen = p.mapScreen;
            // The opening thought uses two of the four bubble slots.
            flow.openingThought = new Bubble { pictures = new[] { Art("home"), Art("the gap under the door") } };
            // Menu, settings, question, guide, opening and title card are made in this order, each
            // above the last, so the title card ends on top.
            MakeMenu(root, flow);
            flow.settings = MakeSettings(root);
            flow.confirmNewGame = MakeConfirm(root);
            flow.controlsGuide = MakeGuide(root);
            flow.opening = MakeOpening(root, flow);
            MakeTitleCard(root, flow);

            // Binding paths use the Input System's control path form: the device in angle
            // brackets, then the control.
            flow.menuAction = Action("Menu", "<Keyboard>/escape", "<Gamepad>/start");
            flow.backAction = Action("Back", "<Gamepad>/buttonEast");
            flow.inventoryAction = Action("Inventory", "<Keyboard>/tab", "<Gamepad>/buttonNorth");
            flow.mapAction = Action("Map", "<Keyboard>/m", "<Gamepad>/select");
            flow.useAction = Action("Use", "<Mouse>/leftButton", "<Gamepad>/buttonWest", "<Gamepad>/rightTrigger");

            // Buttons, selection and navigation on the canvas need an EventSystem in the scene.
            new GameObject("EventSystem").AddComponent<EventSystem>();
        }

        public static void Wire(Parts p)
        {
            // Called once the room and player parts exist; p.creatures may still be null.
            var flow = p.flow;
            flow.ant = p.ant;
            flow.legs = p.legs;
            flow.followCamera = p.followCamera;
            flow.view = p.view;
            flow.orbit = p.orbit;
            flow.cameraInput = p.cameraInput;
            flow.inventory = p.inventory;
            flow.story = p.story;
            flow.player = p.player;
            flow.mapMemory = p.mapMemory;
            flow.ending = p.ending;

            p.hud.inventory = p.inventory;
            p.hud.zipper = p.zipper;
            p.inventoryScreen.inventory = p.inventory;
            p.inventoryScreen.zipper = p.zipper;
            p.inventoryScreen.showCamera = p.showCamera;

            // The map: a face on the paper for each creature, with its tick, under the map's own bubble.
            var map = p.mapScreen;
            map.memory = p.mapMemory;
            map.ant = p.ant;
            // A null creature list becomes an empty array, leaving the faces and ticks empty.
            map.creatures = p.creatures ?? new Creature[0];
            map.faces = new RectTransform[map.creatures.Length];
            map.ticks = new Graphic[map.creatures.Length];
            // Transform.Find with a plain name looks only at direct children, here the empty Faces
            // made in MakeMap; the two names must match.
            var paper = map.drawing.transform.Find("Faces");
            for (int i = 0; i < map.creatures.Length; i++)
            {
                // Each face is 84 square, named after the creature, and left at the middle of the
                // paper; faces and ticks share the creature's index.
                var face = Mid(paper, map.creatures[i].name + " face", 0f, 0f, 84f, 84f);
                // raycastTarget is turned on so the Button added next gets clicks through this
                // picture.
                Picture(face, map.creatures[i].portrait, Color.white).raycastTarget = true;
                face.gameObject.AddComponent<Button>();
                map.faces[i] = face;
                // The tick sits at the face's lower right corner, 32 across.
                map.ticks[i] = Picture(Mid(face, "Tick", 32f, -32f, 32f, 32f), Art("tick"), Color.white);
            }
        }

        static InputActionReference Action(string name, params string[] bindings)
            => InputActionReference.Create(new InputAction(name, bindings));

        // ---- the game's own layers ----------------------------------------------------------------

        static Hud MakeHud(Transform root)
        {
            var frame = Fill(root, "Hud");
            var hud = frame.gameObject.AddComponent<Hud>();
            hud.frame = frame;
            hud.signMouse = Art("mouse, left button");
            // The sign begins on the mouse picture; signPad is the one for a controller.
            hud.signPad = Art("controller, left button");

            hud.sign = Mid(frame, "Sign", 0f, 0f, 120f, 120f);
            hud.signGroup = Group(hud.sign, 0f, false);
            hud.signPicture = Picture(Mid(hud.sign, "Picture", 0f, 0f, 96f, 96f), hud.signMouse, Color.white);
            // The item picture sits 90 to the right of the sign's middle, beside its picture.
            hud.signItem = Picture(Mid(hud.sign, "Item", 90f, 0f, 72f, 72f), null, Color.white);

            hud.gotCard = Mid(frame, "Got", 0f, 0f, 140f, 140f);
            hud.gotGroup = Group(hud.gotCard, 0f, false);
            hud.gotPicture = Picture(Mid(hud.gotCard, "Picture", 0f, 0f, 120f, 120f), null, Color.white);

            hud.heldCard = At(frame, "Held", 0f, 0f, 130f, 130f, 150f, 150f);
            hud.heldGroup = Group(hud.heldCard, 0f, false);
            Paint<Image>(hud.heldCard, Panel);
            hud.heldPicture = Picture(Mid(hud.heldCard, "Picture", 0f, 0f, 120f, 120f), null, Color.white);

            var tip = At(frame, "Tip", 0.5f, 0f, 0f, 90f, 1400f, 60f);
            hud.tipGroup = Group(tip, 0f, false);
            hud.tip = Text(tip, "Words", "", 0f, 0f, 1400f, 60f);
            return hud;
        }

        /// <summary>A bubble screen over the frame: a cloud hung from the middle of its foot, with places for its pictures.</summary>
        static BubbleScreen MakeBubbles(RectTransform frame)
        {
            var screen = frame.gameObject.AddComponent<BubbleScreen>();
            screen.frame = frame;
            // The cloud is 120 per picture plus 40, 520 wide for four; with its pivot at the
            // bottom middle it is placed by its foot and grows upward.
            screen.panel = Mid(frame, "Cloud", 0f, 0f, 120f * Pictures + 40f, 150f);
            screen.panel.pivot = new Vector2(0.5f, 0f);
            screen.group = Group(screen.panel, 0f, false);
            Paint<Image>(screen.panel, Ink);
            screen.slots = new Image[Pictures];
            for (int i = 0; i < Pictures; i++)
                screen.slots[i] = Picture(Mid(screen.panel, "Picture " + (i + 1), 120f * (i - (Pictures - 1) * 0.5f), 0f, 100f, 100f), null, Color.white);
            return screen;
        }

        static InventoryScreen MakeInventory(Transform root)
        {
            var group = Layer(root, "Inventory", Color.clear, false);
            var screen = group.gameObject.AddComponent<InventoryScreen>();
            screen.group = group;
            screen.panel = Mid(group.transform, "Pockets", 0f, 40f, 1160f, 640f);
            Paint<Image>(screen.panel, Panel);
            Text(screen.panel, "Title", "Inventory", 0f, 270f, 600f, 60f);
            screen.slots = new InventorySlot[Pockets];
            for (int i = 0; i < Pockets; i++)
            {
                // Six pockets a row, left to right, then down.
                var rect = Mid(screen.panel, "Pocket " + (i + 1), 180f * (i % 6 - 2.5f), 110f - 200f * (i / 6), 160f, 170f);
                Paint<Image>(rect, Face, true);
                var slot = rect.gameObject.AddComponent<InventorySlot>();
                slot.button = rect.gameObject.AddComponent<Button>();
                slot.icon = Picture(Mid(rect, "Picture", 0f, 12f, 110f, 110f), null, Color.white);
                slot.title = Text(rect, "Name", "", 0f, -65f, 160f, 36f);
                // The count sits at the pocket's top left and the on mark at its top right.
                slot.count = Text(rect, "Count", "", -52f, 64f, 56f, 36f);
                slot.equippedMark = Text(rect, "On", "on", 52f, 64f, 56f, 36f).gameObject;
                screen.slots[i] = slot;
            }
            screen.hint = Text(screen.panel, "Hint", "", 0f, -270f, 1080f, 60f);
            return screen;
        }

        static MapScreen MakeMap(Transform root)
        {
            var group = Layer(root, "Map", Color.clear, false);
            var map = group.gameObject.AddComponent<MapScreen>();
            map.group = group;
            // The veil starts black with alpha 0.
            map.veil = Paint<Image>(Fill(group.transform, "Veil"), new Color(0f, 0f, 0f, 0f));
            map.sheet = Mid(group.transform, "Sheet", 0f, 0f, 1420f, 1000f);
            Paint<Image>(map.sheet, new Color(0.93f, 0.89f, 0.8f, 1f));
            // The paper the room is drawn on, 128 x 88 cells; faces, dots and the mark stand on it from its middle.
            map.drawing = Paint<RawImage>(Mid(map.sheet, "Drawing", 0f, 20f, 1280f, 880f), Color.white);
            map.drawing.material = new Material(Shader.Find("AntWorld/Map"));
            map.dots = new RectTransform[Dots];
            for (int i = 0; i < Dots; i++)
            {
                // All 32 dots start at the drawing's middle, red and 22 across.
                map.dots[i] = Mid(map.drawing.transform, "Dot " + (i + 1), 0f, 0f, 22f, 22f);
                Paint<Image>(map.dots[i], new Color(0.85f, 0.1f, 0.1f, 1f));
            }
            Fill(map.drawing.transform, "Faces"); // filled in Wire, one for each creature
            map.mark = Mid(map.drawing.transform, "Ant", 0f, 0f, 44f, 44f);
            Picture(map.mark, Art("the ant's mark"), Color.white);
            // The map has its own bubble screen, built like the main one but under the drawing, so
            // its cloud works in the drawing's space.
            map.bubbles = MakeBubbles(Fill(map.drawing.transform, "Bubble"));
            map.hint = Paint<TextMeshProUGUI>(At(map.sheet, "Hint", 1f, 0f, -250f, 30f, 460f, 40f), Face);
            return map;
        }

        // ---- the menu and its screens -------------------------------------------------------------

        static void MakeMenu(Transform root, GameFlow flow)
        {
            flow.menu = Layer(root, "Menu", new Color(0f, 0f, 0f, 0.35f), false);
            var column = Fill(flow.menu.transform, "Main menu");
            flow.menuButtons = column.gameObject;
            Text(column, "Title", Title, 0f, 320f, 1200f, 140f);
            // One column, top to bottom; the opening's button stands in it, though outside the buttons the settings hide.
            flow.continueButton = Press(column, "Continue", "Continue", 0f, 160f);
            flow.newGameButton = Press(column, "New Game", "New Game", 0f, 70f);
            flow.settingsButton = Press(column, "Settings", "Settings", 0f, -20f);
            flow.controlsButton = Press(column, "Controls", "Controls", 0f, -110f);
            flow.openingButton = Press(flow.menu.transform, "Opening", "Opening", 0f, -200f);
            flow.exitButton = Press(column, "Exit", "Exit", 0f, -290f);
        }

        static SettingsScreen MakeSettings(Transform root)
        {
            var group = Layer(root, "Settings", Color.clear, false);
            var settings = group.gameObject.AddComponent<SettingsScreen>();
            settings.group = group;
            var box = Mid(group.transform, "Box", 0f, 0f, 760f, 660f);
            Paint<Image>(box, Panel);
            Text(box, "Title", "Settings", 0f, 270f, 600f, 70f);
            // Rows are 80 apart, from 170 down to -150, above the back button at -255.
            settings.fullscreen = Switch(box, "Full screen", 170f);
            settings.vsync = Switch(box, "Vertical sync", 90f);
            settings.shadows = Switch(box, "Shadows", 10f);
            settings.sound = Switch(box, "Sound", -70f);
            settings.music = Switch(box, "Music", -150f);
            settings.backButton = Press(box, "Back", "Back", 0f, -255f, 360f, 72f);
            return settings;
        }

        /// <summary>A row tapped as a whole: its word, the track with the knob in it, and whether it is on.</summary>
        static SwitchRow Switch(Transform box, string word, float y)
        {
            // The whole row is one button; the track takes row.offColor and the knob starts at
            // -knobTravel, the off side, to match the Off label, both values being SwitchRow's own
            // defaults.
            var rect = Mid(box, word, 0f, y, 640f, 64f);
            Paint<Image>(rect, Face, true);
            var row = rect.gameObject.AddComponent<SwitchRow>();
            row.button = rect.gameObject.AddComponent<Button>();
            Text(rect, "Word", word, -150f, 0f, 300f, 64f);
            var track = Mid(rect, "Track", 150f, 0f, 100f, 44f);
            row.track = Paint<Image>(track, row.offColor);
            row.knob = Mid(track, "Knob", -row.knobTravel, 0f, 40f, 40f);
            Paint<Image>(row.knob, Ink);
            row.stateLabel = Text(rect, "State", "Off", 255f, 0f, 90f, 64f);
            return row;
        }

        static ConfirmScreen MakeConfirm(Transform root)
        {
            var group = Layer(root, "Confirm new game", Dim, true);
            var confirm = group.gameObject.AddComponent<ConfirmScreen>();
            confirm.group = group;
            // Beside the menu's column, not over it: else the arrows and the d-pad find its buttons before Yes.
            confirm.box = Mid(group.transform, "Box", 520f, 0f, 860f, 380f);
            Paint<Image>(confirm.box, Panel);
            Text(confirm.box, "Question", "Start a new game?", 0f, 110f, 800f, 70f);
            Text(confirm.box, "Warning", "The game you have played will be lost.", 0f, 30f, 800f, 50f);
            confirm.yesButton = Press(confirm.box, "Yes", "Start over", -200f, -110f, 340f, 72f);
            confirm.noButton = Press(confirm.box, "No", "Cancel", 200f, -110f, 340f, 72f);
            return confirm;
        }

        /// <summary>The controls guide: a page for the keyboard and mouse, one for a controller, and the menu key under both.</summary>
        static ControlsScreen MakeGuide(Transform root)
        {
            var group = Layer(root, "Controls guide", new Color(0f, 0f, 0f, 0.7f), true);
            var guide = group.gameObject.AddComponent<ControlsScreen>();
            guide.group = group;
            var box = guide.box = Mid(group.transform, "Box", 0f, 0f, 1240f, 840f);
            Paint<Image>(box, Panel);
            guide.title = Text(box, "Title", "Your first steps", 0f, 360f, 1000f, 80f);

            // Both pages take the same rect, so their caps share places: two columns at x -290 and
            // 290 with rows at 180, 60, -60 and -180.
            var keys = Mid(box, "Keyboard and mouse", 0f, 40f, 1160f, 520f);
            guide.keyboardPage = keys.gameObject;
            Cap(keys, "W A S D", "Move", -290f, 180f);
            Cap(keys, "Mouse", "Look around", -290f, 60f);
            Cap(keys, "Space", "Jump", -290f, -60f);
            Cap(keys, "Shift", "Run", -290f, -180f);
            Cap(keys, "Ctrl", "Crouch", 290f, 180f);
            Cap(keys, "Left click", "Use", 290f, 60f);
            Cap(keys, "Tab", "Inventory", 290f, -60f);
            Cap(keys, "M", "Map", 290f, -180f);

            var pad = Mid(box, "Controller", 0f, 40f, 1160f, 520f);
            guide.controllerPage = pad.gameObject;
            Cap(pad, "Left stick", "Move", -290f, 180f);
            Cap(pad, "Right stick", "Look around", -290f, 60f);
            // Only the controller's caps are kept in fields, with the run hint just under the run
            // cap.
            guide.jumpKey = Cap(pad, "A", "Jump", -290f, -60f);
            guide.runKey = Cap(pad, "LT / LS", "Run", -290f, -180f);
            guide.runHint = Text(pad, "Run hint", "", -160f, -225f, 280f, 36f);
            guide.crouchKey = Cap(pad, "B", "Crouch", 290f, 180f);
            guide.useKey = Cap(pad, "X / RT", "Use", 290f, 60f);
            guide.inventoryKey = Cap(pad, "Y", "Inventory", 290f, -60f);
            guide.mapKey = Cap(pad, "View", "Map", 290f, -180f);

            // The menu cap hangs from the box, not from a page, so it stays whichever page is
            // shown.
            guide.menuKey = Cap(box, "Esc", "Menu", 0f, -255f);
            guide.hint = Text(box, "Hint", ControlsScreen.KeysHint, 0f, -320f, 1000f, 40f);
            guide.beginButton = Press(box, "Begin", "Let's explore!", 0f, -375f, 400f, 64f);
            // The label is the first TMP_Text found on the button or under it.
            guide.beginLabel = guide.beginButton.GetComponentInChildren<TMP_Text>();
            return guide;
        }

        /// <summary>The opening film: cards of blank pictures over a dark ground.</summary>
        static Opening MakeOpening(Transform root, GameFlow flow)
        {
            // The opening is drawn over the dark Ground colour; flow is passed so the opening can
            // reach the game flow.
            var screen = Layer(root, "Opening", Ground, true);
            var opening = screen.gameObject.AddComponent<Opening>();
            opening.flow = flow;
            opening.screen = screen;
            opening.cards = new CanvasGroup[Cards];
            for (int i = 0; i < Cards; i++)
            {
                // Each card fills the screen and holds one 1280 by 720 picture, named opening 1 to
                // opening 4.
                var card = Fill(screen.transform, "Card " + (i + 1));
                opening.cards[i] = Group(card, 0f, false);
                Picture(Mid(card, "Picture", 0f, 0f, 1280f, 720f), Art("opening " + (i + 1)), Color.white);
            }
            return opening;
        }

        static void MakeTitleCard(Transform root, GameFlow flow)
        {
            // Made last, the title card draws over everything else on the canvas.
            flow.splash = Layer(root, "Title card", Ground, true);
            flow.splashTitle = Text(flow.splash.transform, "Title", Title, 0f, 0f, 1400f, 200f);
        }
    }
}
