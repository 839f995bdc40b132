// The comics the start ships under Resources/Comics (a Comic asset per name, its strips' images as PNG text assets).
using System.Collections.Generic;
using UnityEngine;

public static class Comics
{
	public static void Add()
	{
		Add("intro", new[] { "intro1", "intro2" }, new[] { "The orcs lost their towers.", "Lead them back home!" });
		Add("end", new[] { "end1" }, new[] { "The orcs are home. Thanks for playing!" });
	}

	static void Add(string name, string[] textures, string[] texts)
	{
		Comic comic = new Comic { name = name, strips = new List<NGUIComicStrip.ComicStripInfo>() };
		for (int i = 0; i < textures.Length; i++)
		{
			comic.strips.Add(new NGUIComicStrip.ComicStripInfo { texture = textures[i], text = texts[i] });
			Resources.Add("Comics/textures/" + textures[i], new TextAsset { name = textures[i], bytes = Png(1920, 948) });
		}
		Resources.Add("Comics/" + name, comic);
	}

	// A PNG's signature and IHDR chunk: the image's size.
	static byte[] Png(int width, int height)
	{
		byte[] png = { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R',
			(byte)(width >> 24), (byte)(width >> 16), (byte)(width >> 8), (byte)width,
			(byte)(height >> 24), (byte)(height >> 16), (byte)(height >> 8), (byte)height, 8, 2, 0, 0, 0 };
		return png;
	}
}
