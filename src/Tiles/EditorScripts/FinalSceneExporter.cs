using UnityEngine;
using UnityEditor;
using Ionic.Zip;

using Settings = FinalExport_Settings;


public class FinalSceneExporter {
    public const string savePathBase = "Assets/TileBaseSave/ExportedScenes/";

}
