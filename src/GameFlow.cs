/*
 * Drives the game from launch to quitting as one state machine. Start captures the scene's
 * starting state as the new-game template, loads any save and runs the title coroutine, which ends
 * by opening the menu. Each frame, Update turns the menu, back, inventory, map and use buttons
 * into single presses and acts on them according to the current state. Buttons and screen events
 * (settings closed, new game confirmed or cancelled, guide dismissed, opening and ending finished)
 * move the state on, and each move calls SetPlaying to hand input, camera control and the pointer
 * between the ant and the screens. Saving goes through Capture; Apply puts a save back into the
 * scene.
 */
using System.Collections;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace AntWorld
{
    /// <summary>
    /// Runs the game's screens: a title card, then the main menu (Continue, New Game, Settings, Controls,
    /// the opening, Exit), the opening film, the controls guide, the inventory and the map.
    /// The game is saved when the menu opens, when the game is quit, and while playing, every few seconds.
    /// Escape (or Start on a controller) opens the menu while playing.
    /// </summary>
    public class GameFlow : MonoBehaviour
    {
        [Header("Game")] public AntController ant;
        public AntLegs legs;
        public CinemachineCamera followCamera;

        [Tooltip("What the camera is tied to: it keeps the camera behind the ant.")]
        public CameraFrame view;

        public CinemachineOrbitalFollow orbit;
        public CinemachineInputAxisController cameraInput;

        [Header("Inventory")] public Inventory inventory;
        public InventoryScreen inventoryScreen;
        [Tooltip("Tab: opens and closes the inventory.")] public InputActionReference inventoryAction;
        [Tooltip("The mouse button: uses the item the ant has on.")] public InputActionReference useAction;

        [Header("Story")]
        [Tooltip("How far the story has got. It is saved with the game.")] public Story story;
        [Tooltip("The ant's dealings with the room: the mouse button goes there first.")] public Interactor player;
        public BubbleScreen bubbles;
        public Ending ending;
        public Opening opening;
        public Button openingButton;

        [Header("Map")]
        [Tooltip("What the ant has seen of the room. It is saved with the game.")] public MapMemory mapMemory;
        public MapScreen mapScreen;
        [Tooltip("M: opens and closes the map.")] public InputActionReference mapAction;

        [Header("Screens")]
        [Tooltip("Esc, or Start on a controller: the menu, and out of any other screen.")]
        public InputActionReference menuAction;
        [Tooltip("B on a controller: out of the inventory, the map or the settings.")]
        public InputActionReference backAction;

        [Header("Title card (seconds)")]
        public float titleFadeIn = 0.35f;
        public float titleHold = 1.4f;
        public float titleFadeOut = 0.45f;

        public CanvasGroup splash;
        public TMP_Text splashTitle;

        public CanvasGroup menu;
        [Tooltip("The title and buttons of the main menu. Hidden while the settings screen is open.")]
        public GameObject menuButtons;
        public Button continueButton;
        public Button newGameButton;
        public Button settingsButton;
        public Button controlsButton;
        public Button exitButton;

        public SettingsScreen settings;

        [Tooltip("\"Are you sure?\": asked before a new game takes the place of a game that has been played.")]
        public ConfirmScreen confirmNewGame;

        [Tooltip("The illustrated controls guide: at the start of a new game, or from the menu.")]
        public ControlsScreen controlsGuide;

        [Header("Saving")]
        [Tooltip("While playing, the game is saved this often. 0 = only when the menu opens and on exit.")]
        public float autosaveSeconds = 10f;

        [Tooltip("What the ant thinks when a game begins: its home, and the gap under the door.")]
        public Bubble openingThought = new Bubble();

        /// <summary>
        /// Counted in scaled game time, not unscaled time like the title card and the autosave.
        /// </summary>
        public float openingThoughtAfter = 1.3f;

        /// <summary>
        /// The screen that has input right now. Update reads it to decide what each press does, and
        /// the confirm and guide handlers check it so an event from a screen that is no longer open
        /// is ignored.
        /// </summary>
        private enum State { Title, Menu, Settings, Confirm, Guide, Playing, Inventory, Map, Opening, Ending }

        private State _state;
        /// <summary>
        /// Set when a save was found or a new game was begun; it turns Continue on and decides
        /// whether New Game asks first.
        /// </summary>
        private bool _hasGame;
        /// <summary>
        /// Set the first time Play runs since launch. Until then, quitting does not save and the
        /// menu key does nothing in the menu, since there is no game to go back to.
        /// </summary>
        private bool _playedThisRun;
        /// <summary>
        /// Set by any key or click during the title card. The fade-in and hold loops stop at once,
        /// but the fade-out still runs.
        /// </summary>
        private bool _skipTitle;
        /// <summary>
        /// Whether the current screen wants the pointer. ShowPointer also weighs the controller, so
        /// this is kept apart from the cursor's real state.
        /// </summary>
        private bool _pointer;
        private bool _escapeDown = true; // so the key that was pressed to start the game doesn't also open the menu
        /// <summary>
        /// The other press trackers start as held too, for the same reason. WentDown reports a
        /// press only once a button has been seen up, or when a press lands in that frame.
        /// </summary>
        private bool _anyKeyDown = true;
        private bool _mouseDown = true;
        private bool _inventoryDown = true;
        private bool _useDown = true;
        private bool _mapDown = true;
        private bool _menuDown = true;
        private bool _backDown = true;
        /// <summary>
        /// Where the guide returns when dismissed: to the menu when it was opened from there, into
        /// play when it was shown at the start of a new game.
        /// </summary>
        private bool _guideFromMenu;
        /// <summary>
        /// Unscaled time of the next autosave. It is pushed forward each time play resumes, so
        /// coming back from a screen does not save at once.
        /// </summary>
        private float _nextAutosave;
        /// <summary>
        /// The scene's own starting state, captured in Start before any save is applied. New Game,
        /// and a save from another world, both go back to it.
        /// </summary>
        private SaveGame _newGame;

        /// <summary>
        /// Wires the buttons and screen events once. The controls, opening and confirm screens are
        /// optional: without them their buttons stay unwired and the flow skips them, so New Game
        /// starts without asking and the guide step goes straight to play.
        /// </summary>
        private void Awake()
        {
            continueButton.onClick.AddListener(ContinueGame);
            newGameButton.onClick.AddListener(StartNewGame);
            settingsButton.onClick.AddListener(OpenSettings);
            if (controlsButton != null) controlsButton.onClick.AddListener(OpenControls);
            if (openingButton != null) openingButton.onClick.AddListener(WatchOpening);
            exitButton.onClick.AddListener(ExitGame);
            settings.Closed += OnSettingsClosed;
            if (confirmNewGame != null)
            {
                confirmNewGame.Confirmed += OnNewGameConfirmed;
                confirmNewGame.Cancelled += OnNewGameCancelled;
            }
            if (controlsGuide != null) controlsGuide.Dismissed += OnGuideDismissed;
        }

        /// <summary>
        /// The actions are enabled here so Update can poll them. The pointer is worked out again
        /// whenever Controls raises Changed, because ShowPointer depends on Controls.Pad.
        /// </summary>
        private void OnEnable()
        {
            if (inventoryAction != null) inventoryAction.action.Enable();
            if (useAction != null) useAction.action.Enable();
            if (mapAction != null) mapAction.action.Enable();
            if (menuAction != null) menuAction.action.Enable();
            if (backAction != null) backAction.action.Enable();
            Controls.Changed += ShowPointer;
        }

        private void OnDisable()
        {
            Controls.Changed -= ShowPointer;
        }

        private void Start()
        {
            _newGame = Capture(); // what a new game begins with

            // Load gives null when there is no save. Then nothing is applied, the scene stays as
            // it stands, and Continue stays off.
            SaveGame saved = SaveGame.Load();
            if (saved != null)
            {
                Apply(saved.world == 2 ? saved : _newGame); // from a world this one does not have, start the world again
                _hasGame = true;
            }

            // The menu is shown behind the title card but is not usable, so it is already in place
            // when the card fades.
            SetPlaying(false);
            ShowMenu(false);
            StartCoroutine(ShowTitle());
        }

        /// <summary>
        /// Every input is polled each frame before the state is looked at, so the held flags stay
        /// current even in states that ignore a button. Otherwise a key held through a change of
        /// screen would count as a fresh press in the next state. The Ending state has no case
        /// here, so no press does anything during it.
        /// </summary>
        private void Update()
        {
            Keyboard keyboard = Keyboard.current;
            Mouse mouse = Mouse.current;

            // The menu key: Escape, or Start on a gamepad (action bindings, so a rebinding takes effect).
            bool menuNow = menuAction != null
                ? WentDown(menuAction, ref _menuDown)
                : WentDown(keyboard?.escapeKey, ref _escapeDown);
            bool backNow = WentDown(backAction, ref _backDown);
            // Any keyboard key or any controller button; only the title card uses it.
            bool anything = WentDown(keyboard?.anyKey, ref _anyKeyDown) || Controls.AnyButtonDown;
            bool clicked = WentDown(mouse?.leftButton, ref _mouseDown);
            bool inventoryNow = WentDown(inventoryAction, ref _inventoryDown);
            bool useNow = WentDown(useAction, ref _useDown);
            bool mapNow = WentDown(mapAction, ref _mapDown);

            switch (_state)
            {
                case State.Title:
                    if (anything || clicked) _skipTitle = true;
                    break;

                case State.Menu:
                    // Before any play this run there is no game to go back to, so the key does
                    // nothing here.
                    if (menuNow && _playedThisRun) ContinueGame();
                    break;

                case State.Settings:
                    if (menuNow || backNow) settings.Close();
                    break;

                case State.Confirm:
                    if (menuNow || backNow) confirmNewGame.Cancel();
                    break;

                case State.Guide:
                    if (menuNow || backNow) controlsGuide.Close();
                    break;

                case State.Opening:
                    if (menuNow || backNow) opening.Skip();
                    break;

                case State.Playing:
                    if (menuNow)
                    {
                        Save();
                        OpenMenu();
                    }
                    else
                    {
                        // While the ant is busy with something in the room, input is taken off it,
                        // so a second click cannot move it again.
                        bool acting = player != null && player.Busy;
                        ant.inputEnabled = !acting;
                        if (!acting)
                        {
                            if (inventoryNow) OpenInventory();
                            else if (mapNow) OpenMap();
                            else if (useNow && (player == null || !player.Use()))
                            {
                                if (inventory != null) inventory.Use(); // the click goes to the room first, then to what the ant has on
                            }
                        }
                        // Unscaled time, so the interval holds whatever Time.timeScale is. With
                        // the default of 10, a save is written at most once every 10 seconds of
                        // play, counted from when play last resumed.
                        if (autosaveSeconds > 0f && Time.unscaledTime >= _nextAutosave)
                        {
                            Save();
                            _nextAutosave = Time.unscaledTime + autosaveSeconds;
                        }
                    }
                    break;

                case State.Inventory:
                    if (inventoryNow || menuNow || backNow) CloseInventory();
                    else if (mapNow)
                    {
                        // Going from the inventory straight to the map: CloseInventory hands input
                        // back to the ant, and OpenMap takes it away again in the same frame.
                        CloseInventory();
                        OpenMap();
                    }
                    break;

                case State.Map:
                    if (mapNow || menuNow || backNow) CloseMap();
                    else if (inventoryNow)
                    {
                        CloseMap();
                        OpenInventory();
                    }
                    break;
            }
        }

        /// <summary>
        /// A press is either one the input system reports for this frame, or a change from up to
        /// down since the last call. wasDown carries the state between calls, which is why each
        /// control has its own flag. Example: with a key held since launch, wasDown and isDown are
        /// both true, so nothing is reported until the key is released and pressed again.
        /// </summary>
        private static bool WentDown(ButtonControl control, ref bool wasDown)
        {
            bool isDown = control != null && control.isPressed;
            bool now = control != null && (control.wasPressedThisFrame || (isDown && !wasDown));
            wasDown = isDown;
            return now;
        }

        /// <summary>
        /// The same check for an action, so rebound and controller bindings count too. A missing
        /// reference or action reads as never pressed.
        /// </summary>
        private static bool WentDown(InputActionReference reference, ref bool wasDown)
        {
            InputAction action = reference != null ? reference.action : null;
            bool isDown = action != null && action.IsPressed();
            bool now = action != null && (action.WasPressedThisFrame() || (isDown && !wasDown));
            wasDown = isDown;
            return now;
        }

        private void OnApplicationQuit()
        {
            // Only a game played this run is saved, so launching and quitting from the menu leaves
            // the save file as it was.
            if (_playedThisRun) Save();
        }

        // --- Buttons -------------------------------------------------------------

        public void ContinueGame()
        {
            // Button clicks and the menu key count only in the menu state, and only when there is
            // a game to continue.
            if (_state != State.Menu || !_hasGame) return;
            Play();
        }

        public void StartNewGame()
        {
            if (_state != State.Menu) return;

            // It is asked about only when there is a game to lose.
            if (_hasGame && confirmNewGame != null)
            {
                // The state changes before Open, so Update sends the menu and back keys to Cancel
                // while the question is up.
                _state = State.Confirm;
                confirmNewGame.Open();
            }
            else
            {
                BeginNewGame();
            }
        }

        private void OnNewGameConfirmed()
        {
            // This handler and OnNewGameCancelled both require Confirm and leave it at once, so
            // only the first answer counts.
            if (_state != State.Confirm) return;
            _state = State.Menu;
            BeginNewGame();
        }

        private void OnNewGameCancelled()
        {
            if (_state != State.Confirm) return;
            _state = State.Menu;
            // The selection goes back to New Game, so a controller keeps its place in the menu.
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(newGameButton.gameObject);
        }

        private void BeginNewGame()
        {
            // Apply and then Save: the new game takes the place of the one on disk at once, before
            // the opening or the guide is shown, so quitting during them still leaves the new game
            // saved.
            Apply(_newGame);
            _hasGame = true;
            Save();
            // The opening comes first when there is one, and FinishOpening then leads on to the
            // guide.
            if (opening != null) BeginOpening(false);
            else ShowNewGameGuide();
        }

        // At the start of a new game: the controls guide, or straight into play when there is none.
        private void ShowNewGameGuide()
        {
            if (controlsGuide == null)
            {
                Play();
                return;
            }
            HideMenu();
            // Dismissing this guide goes into play, not back to the menu.
            _guideFromMenu = false;
            _state = State.Guide;
            SetPlaying(false);
            controlsGuide.Open(false);
        }

        // --- The opening of the film -----------------------------------------------

        public void WatchOpening()
        {
            if (_state != State.Menu || opening == null) return;
            BeginOpening(true);
        }

        private void BeginOpening(bool replay)
        {
            HideMenu();
            SetPlaying(false);
            _state = State.Opening;
            _pointer = false; // no pointer over the film
            ShowPointer();
            opening.Play(replay);
        }

        // Called by the Opening when its last card goes: back to the menu when it was being watched again,
        // on to the start of the game when it was not.
        public void FinishOpening(bool replay)
        {
            if (replay)
            {
                OpenMenu();
                if (EventSystem.current != null && openingButton != null) EventSystem.current.SetSelectedGameObject(openingButton.gameObject);
            }
            else
            {
                if (story != null) story["intro"] = 1; // the opening stands in for the thought on waking
                // Saved with the mark already set, so reloading does not bring the waking thought
                // back.
                Save();
                ShowNewGameGuide();
            }
        }

        // --- The controls guide -------------------------------------------------------

        public void OpenControls()
        {
            if (_state != State.Menu || controlsGuide == null) return;
            HideMenu();
            _guideFromMenu = true;
            _state = State.Guide;
            SetPlaying(false);
            controlsGuide.Open(true);
        }

        private void OnGuideDismissed()
        {
            if (_state != State.Guide) return;
            if (_guideFromMenu)
            {
                OpenMenu();
                if (EventSystem.current != null && controlsButton != null) EventSystem.current.SetSelectedGameObject(controlsButton.gameObject);
            }
            else
            {
                Play(); // at the start of a new game, straight into it
            }
        }

        public void OpenSettings()
        {
            if (_state != State.Menu) return;
            _state = State.Settings;
            // While in this state, Update sends the menu and back keys to settings.Close, and the
            // Closed event then brings the buttons back.
            menuButtons.SetActive(false);
            if (openingButton != null) openingButton.gameObject.SetActive(false);
            settings.Open();
        }

        private void OnSettingsClosed()
        {
            // The state is set to Menu without a check, so a Closed event always lands back in the
            // menu.
            _state = State.Menu;
            menuButtons.SetActive(true);
            if (openingButton != null) openingButton.gameObject.SetActive(true);
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(settingsButton.gameObject);
        }

        public void ExitGame()
        {
            if (_playedThisRun) Save();
            Application.Quit();
        }

        // --- The title card -------------------------------------------------------

        private IEnumerator ShowTitle()
        {
            _state = State.Title;
            splash.gameObject.SetActive(true);
            // The card starts fully opaque and blocks clicks on the menu underneath.
            splash.alpha = 1f;
            splash.blocksRaycasts = true;

            // running in, eased so it settles gently
            for (float t = 0f; t < 1f && !_skipTitle; t += Step(titleFadeIn))
            {
                // Ease-out, k = 1 - (1 - t)², quick at first and slowing at the end. At t = 0.5, k
                // = 0.75, so the title is at three-quarter alpha and at a scale of 0.85 + 0.15 ×
                // 0.75 ≈ 0.96.
                float k = 1f - (1f - t) * (1f - t);
                splashTitle.alpha = k;
                splashTitle.rectTransform.localScale = Vector3.one * Mathf.Lerp(0.85f, 1f, k);
                yield return null;
            }
            // The loop can stop early on a skip, or just short of 1, so the final look is set
            // outright.
            splashTitle.alpha = 1f;
            splashTitle.rectTransform.localScale = Vector3.one;

            // held
            for (float t = 0f; t < 1f && !_skipTitle; t += Step(titleHold)) yield return null;

            // away
            for (float t = 0f; t < 1f; t += Step(titleFadeOut))
            {
                // The fade-out ignores _skipTitle, so a skip still ends in a fade of titleFadeOut
                // seconds rather than a cut.
                splash.alpha = 1f - t;
                yield return null;
            }
            splash.gameObject.SetActive(false);

            OpenMenu();
        }

        /// <summary>
        /// The share of a fade that one frame covers: the unscaled frame time, capped at 0.1 s so a
        /// long stall does not jump the fade, divided by the duration, which is held to at least
        /// 0.01 s. Example: at 60 fps with titleHold 1.4, each frame adds about 0.0167 / 1.4 ≈
        /// 0.012, so the hold lasts about 84 frames.
        /// </summary>
        private static float Step(float duration)
        {
            return Mathf.Min(Time.unscaledDeltaTime, 0.1f) / Mathf.Max(duration, 0.01f);
        }

        // --- Screens and flow -----------------------------------------------------

        private void OpenMenu()
        {
            _state = State.Menu;
            SetPlaying(false);
            ShowMenu(true);
        }

        private void ShowMenu(bool usable)
        {
            // The menu stays visible even when it is not usable; usable only decides whether it
            // takes clicks and focus.
            menu.alpha = 1f;
            menu.interactable = usable;
            menu.blocksRaycasts = usable;
            if (openingButton != null) openingButton.interactable = usable;
            // Continue depends only on _hasGame, and its label is dimmed to 0.4 alpha when there
            // is nothing to continue.
            continueButton.interactable = _hasGame;
            TMP_Text label = continueButton.GetComponentInChildren<TMP_Text>();
            if (label != null) label.alpha = _hasGame ? 1f : 0.4f;
            // A selected button gives a controller somewhere to start: Continue when there is a
            // game, otherwise New Game.
            if (usable && EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject((_hasGame ? continueButton : newGameButton).gameObject);
        }

        private void HideMenu()
        {
            menu.alpha = 0f;
            menu.interactable = false;
            menu.blocksRaycasts = false;
            // Clearing the selection leaves no button on the hidden menu focused.
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);
        }

        private void Play()
        {
            HideMenu();
            _state = State.Playing;
            _playedThisRun = true;
            // The autosave clock starts over, so the first autosave comes autosaveSeconds into
            // play.
            _nextAutosave = Time.unscaledTime + autosaveSeconds;
            SetPlaying(true);

            // A game that has not yet heard its opening thought gets it, a moment in. A game that
            // has already heard it never hears it again.
            if (story != null && story["intro"] == 0) StartCoroutine(OpeningThought());
        }

        /// <summary>
        /// Waits, then checks again, since a screen may have been opened in the meantime. If play
        /// was left, intro stays 0 and the next Play starts the wait over. The mark is set before
        /// Think, so the thought is heard only once.
        /// </summary>
        private IEnumerator OpeningThought()
        {
            for (float waited = 0f; waited < openingThoughtAfter; waited += Time.deltaTime) yield return null;
            if (_state != State.Playing || story == null || story["intro"] != 0) yield break;
            story["intro"] = 1;
            if (player != null) player.Think(openingThought);
        }

        // The ending: the ant is frozen and the pointer hidden; FinishEnding goes back to the menu.
        public void BeginEnding()
        {
            _state = State.Ending;
            // SetPlaying turns the pointer on, as for any screen, and the next lines turn it off
            // again.
            SetPlaying(false);
            _pointer = false; // no cursor over the film
            ShowPointer();
        }

        public void FinishEnding()
        {
            // If the ending still reports Playing here, Capture saves its return point rather than
            // where the ant stands.
            Save();
            OpenMenu();
        }

        private void OpenInventory()
        {
            // With no inventory screen the key does nothing and the game stays in play.
            if (inventoryScreen == null) return;
            _state = State.Inventory;
            SetPlaying(false);
            inventoryScreen.Open();
        }

        private void CloseInventory()
        {
            inventoryScreen.Close();
            // Play resumes without going through Play, so the opening thought is not checked
            // again; only the autosave clock restarts.
            _state = State.Playing;
            _nextAutosave = Time.unscaledTime + autosaveSeconds;
            SetPlaying(true);
        }

        private void OpenMap()
        {
            if (mapScreen == null) return;
            _state = State.Map;
            SetPlaying(false);
            mapScreen.Open();
        }

        private void CloseMap()
        {
            mapScreen.Close();
            _state = State.Playing;
            _nextAutosave = Time.unscaledTime + autosaveSeconds;
            SetPlaying(true);
        }

        /// <summary>
        /// The one switch between play and the screens: the ant's controls and the camera's orbit
        /// input follow playing, and the pointer does the opposite.
        /// </summary>
        private void SetPlaying(bool playing)
        {
            ant.inputEnabled = playing;
            cameraInput.enabled = playing;
            _pointer = !playing; // the pointer while a screen is open, none while playing
            ShowPointer();
        }

        // No pointer at all on a controller.
        private void ShowPointer()
        {
            bool pointerFree = _pointer && !Controls.Pad;
            // Locked and hidden whenever a controller is in use or no screen wants the pointer;
            // free and visible otherwise.
            Cursor.lockState = pointerFree ? CursorLockMode.None : CursorLockMode.Locked;
            Cursor.visible = pointerFree;
        }

        // --- Saving ----------------------------------------------------------------

        private SaveGame Capture()
        {
            // While the ending plays, the place it puts the ant back to is saved, not where the ant stands now.
            bool ended = ending != null && ending.Playing;
            // World 2 is the number Start checks for; a save with any other number is replaced by
            // the new game. Missing components save empty lists and an empty equipped id.
            return new SaveGame
            {
                world = 2,
                position = ended ? ending.backInside : ant.transform.position,
                rotation = ended ? ending.backTurn : ant.transform.rotation,
                cameraPitch = orbit.VerticalAxis.Value,
                cameraZoom = orbit.RadialAxis.Value,
                items = inventory != null ? inventory.ItemIds() : new string[0],
                equipped = inventory != null ? inventory.EquippedId : "",
                story = story != null ? story.Marks() : new string[0],
                found = mapMemory != null ? mapMemory.SeenNames() : new string[0],
                walked = mapMemory != null ? mapMemory.WalkedText() : ""
            };
        }

        private void Save()
        {
            Capture().Write();
        }

        private void Apply(SaveGame game)
        {
            // The ant is moved first, then its legs and the camera frame are snapped to it, so
            // nothing swings over from the old spot.
            ant.Teleport(game.position, game.rotation);
            legs.PoseAtRest();
            view.Snap();

            orbit.VerticalAxis.Value = game.cameraPitch;
            orbit.RadialAxis.Value = game.cameraZoom;
            // Tells Cinemachine that the camera has cut, so it does not damp in from where it was
            // before the move.
            followCamera.PreviousStateIsValid = false;

            // Each part restores from its own fields, and a part that is not set skips its fields.
            if (inventory != null) inventory.Restore(game.items, game.equipped);
            if (bubbles != null) bubbles.Clear(); // a thought from another game is not this one's
            if (story != null) story.Restore(game.story);
            if (mapMemory != null) mapMemory.Restore(game.found, game.walked);
        }
    }
}
