/*
 * Declares an empty singleton component with no members of its own.
 */
using static ShmUtils;
using UnityEngine;

public class MapDataBase : Singleton<MapDataBase>
{
}
