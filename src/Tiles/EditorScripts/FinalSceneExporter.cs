/*
 * Holds only a constant project-relative asset folder path string and has no behaviour of its own.
 */
using UnityEngine;



public class FinalSceneExporter {
    public const string savePathBase = "Assets/TileBaseSave/ExportedScenes/";

}
