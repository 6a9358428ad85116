// The start's scene parts: what the two halves of the AntWorld scene (the room and the screens) hand each other
// while the scene is built, before any script wakes.
using AntWorld;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;

namespace AntWorld.Player
{
    public class Parts
    {
        // Made by the room (RoomBuilder.Create).
        public Transform bathroom;
        public AntController ant;
        public AntLegs legs;
        public AntSecondaryMotion motion;
        public AntSounds sounds;
        public Interactor player;
        public Inventory inventory;
        public BackZipper zipper;
        public Story story;
        public Controls controls;
        public MusicPlayer music;
        public Camera mainCamera;
        public CinemachineBrain brain;
        public CinemachineCamera followCamera;
        public CameraFrame view;
        public CinemachineOrbitalFollow orbit;
        public CinemachineInputAxisController cameraInput;
        public GameObject showCamera;
        public MapMemory mapMemory;
        public Ending ending;
        public DoorSeal door;
        public Woodlouse roll;
        public Creature[] creatures;

        // Made by the screens (ScreensBuilder.Create).
        public Canvas canvas;
        public GameFlow flow;
        public Hud hud;
        public BubbleScreen bubbles;
        public InventoryScreen inventoryScreen;
        public MapScreen mapScreen;
        public CanvasGroup endingCard;
    }
}
