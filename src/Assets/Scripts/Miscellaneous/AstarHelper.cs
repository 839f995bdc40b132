// The static optimisation of TileBase.CreateAstar(true): the current A* graph is scanned now (nothing is written out with the map).
public static class AstarHelper
{
    public static void SerializeCurrent()
    {
        // Requires AstarPath.active to be set, and scans its graphs in place.
        AstarPath.active.Scan();
    }
}
