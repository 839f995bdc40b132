using static ShmUtils;
using UnityEngine;
using ZalvovexSystem.Core;
using ZalvovexSystem.ProceduralGeneration;

public class MapDataBase : Singleton<MapDataBase>
{
}
