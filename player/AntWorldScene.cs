// The game's scene, built in code: the room half and the screens half, each made, then wired to the other.
namespace AntWorld.Player
{
    public static class AntWorldScene
    {
        public static void Build()
        {
            var p = new Parts();
            RoomBuilder.Create(p);
            ScreensBuilder.Create(p);
            RoomBuilder.Wire(p);
            ScreensBuilder.Wire(p);
        }
    }
}
