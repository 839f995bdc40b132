/*
 * A ScriptableObject asset that stores an ordered list of comic strip entries and declares a
 * completion callback type.
 */
using UnityEngine;
using System.Collections.Generic;

public class Comic : ScriptableObject {
	public List<NGUIComicStrip.ComicStripInfo> strips;
	public delegate void OnComicFinished();
}
