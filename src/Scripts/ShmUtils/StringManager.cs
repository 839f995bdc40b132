/*
 * Looks up display text by key from an inspector-filled list that Awake copies into a dictionary;
 * a missing key logs an error and returns NOTFOUND. The nested String holds a key and resolves it
 * on first ToString, turning literal backslash-n pairs into newlines and caching the result, even
 * NOTFOUND; implicit conversions let it stand in for a plain string.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class StringManager : ShmUtils.Singleton<StringManager>
{
	[Serializable]
	public class StringData
	{
		public string name = "INVALID";
		public string text = "UNKNOWN";
	}

	private Dictionary<string, StringData> textDictionary = new Dictionary<string, StringData>();
	public List<StringData> stringDatas;

	void Awake()
	{
		// Dictionary.Add throws on a duplicate name, which stops the copy at that entry.
		foreach (var sd in stringDatas)
		{
			textDictionary.Add(sd.name, sd);
		}
	}

	public string GetText(string name)
	{
		StringData sd;
		if (textDictionary.TryGetValue(name, out sd))
		{
			return sd.text;
		}
		else
		{
			Debug.LogError("text for key " + name + " not found");
			return "NOTFOUND";
		}
	}

	[Serializable]
	public class String
	{
		public string ID = "unknown";
		private string cached;

		public String(string id)
		{
			ID = id;
		}

		public void LookUpString()
		{
			if (cached == null)
			{
				cached = ShmUtils.Singleton<StringManager>.Instance.GetText(ID).Replace("\\n","\n");
			}
		}

		public override string ToString()
		{
			LookUpString();
			return cached;
		}

		public static implicit operator string(String sm)
		{
			return sm.ToString();
		}

		public static implicit operator String(string id)
		{
			return new String(id);
		}
	}
}
