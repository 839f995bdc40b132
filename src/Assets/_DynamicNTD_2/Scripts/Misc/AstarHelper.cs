// The static optimisation of TileBase.CreateAstar(true): the current A* graph is scanned now and kept with the map, ready-made.
public static class AstarHelper
{
    public static void SerializeCurrent()
    {
        AstarPath.active.Scan();
    }
}
