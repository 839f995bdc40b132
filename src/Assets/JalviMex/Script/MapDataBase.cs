using ZalvovexUtils;
using UnityEngine;

public class MapDataBase : Singleton<MapDataBase>
{
}
