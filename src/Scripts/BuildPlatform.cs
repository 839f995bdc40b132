/*
 * Reads the build platform name from a text asset in Resources, or returns "unknown" when the
 * asset is absent.
 */
using System.Xml.Serialization;
using UnityEngine;

public class BuildPlatform {
	const string ResourceFile = "NTDplatform";
	const string ResourceFullPath = "Resources/NTDplatform.txt";

	public static string GetPlatformFromFile() {
		TextAsset asset = Resources.Load(ResourceFile, typeof(TextAsset)) as TextAsset;
		if(asset)
			return asset.text;

		return "unknown";
	}
}
