/*
 * TileBasePlane subclass overriding UpdateEditorValues and RenameTileBase with empty bodies.
 */
using UnityEngine;

public class AutoModulePlane : TileBase.TileBasePlane
{
	public override void UpdateEditorValues ()
	{
	}
	
	public override void RenameTileBase(string newName, string oldName)
	{
	}
}
