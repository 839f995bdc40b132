/*
 * Static helpers plus the generic Singleton base that finds and caches one scene component per
 * type. The helpers cover hierarchy checks, mesh copies, flattening dictionaries into parallel
 * lists and back, MD5 hex strings, JSON and XML conversion of string dictionaries, base64 gzip
 * strings, merging, reflection-based override checks, scene object enumeration and time
 * formatting.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Reflection;
using System.Security.Cryptography;
using Pathfinding.Ionic.Zlib;
using LitJson;

/// <summary> Various static util functions </summary>
public class ShmUtils
{
	/// <summary>
	/// The static field exists once per closed type T; a null result is not cached, so Instance
	/// repeats the scene search on each access until an object of type T exists. Awake, level load
	/// and OnDestroy clear it so the next access searches again.
	/// </summary>
	public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		protected static T singletonInstance;
		public static T Instance
		{
			get
			{
				if (singletonInstance == null)
				{
					UpdateInstance();
				}

				return singletonInstance;
			}
		}

		public static void UpdateInstance()
		{
			singletonInstance = FindObjectOfType(typeof(T)) as T;
		}

		void OnLevelWasLoaded (int level)
		{
			/// kind of a reset for the singleton, so that orders of awakes don't matter
			singletonInstance = null;
		}

		void Awake()
		{
			/// kind of a reset for the singleton, so that orders of awakes don't matter
			singletonInstance = null;
		}

		void OnDestroy()
		{
			singletonInstance = null;
		}

		public static void SetInstance(T inst)
		{
			singletonInstance = inst;
		}
	}
	
	/// <summary>
	/// True when transform is baseTransform or any ancestor of it, walking parents up to the root.
	/// </summary>
	public static bool IsInHierarchy(Transform transform, Transform baseTransform)
	{
		if (transform == baseTransform)
		{
			return true;
		}

		for (Transform parent = transform.parent; parent != null; parent = parent.parent)
		{
			if (parent == baseTransform)
			{
				return true;
			}
		}

		return false;
	}
	
	public class ModelImportData
	{
		public ModelImportData(Mesh mesh)
		{}

		public ModelImportData(string path)
		{ this.path = path;}

		public string path;

		public void Apply()
		{}

	}

	public class TextureImportData
	{
		public TextureImportData(Texture2D texture)
		{
		}

		public TextureImportData(string path)
		{ this.path = path;}

		public string path;

		public void Apply()
		{}
	}
	
	public static Mesh CloneMesh( Mesh mesh )
	{
		if ( !mesh.isReadable )
			throw new Exception("Mesh not readable!! " + mesh.name);
		Mesh result = new Mesh();

		// Vertices are assigned before triangles because triangle indices must refer to existing
		// vertices.
		result.vertices = mesh.vertices;
		result.triangles = mesh.triangles;
		result.uv = mesh.uv;
		result.normals = mesh.normals;
		result.colors = mesh.colors;
		result.tangents = mesh.tangents;
		return result;
	}
	
	/// <summary>
	/// Clears both lists, then fills them in the dictionary's enumeration order so keys[i] pairs
	/// with values[i].
	/// </summary>
	public static void SerializeDictionary<KeyType, ValueType>(Dictionary<KeyType, ValueType> dict, IList<KeyType> keys, IList<ValueType> values)
	{
		keys.Clear();
		values.Clear();
		
		foreach(KeyValuePair<KeyType, ValueType> kvp in dict)
		{
			keys.Add(kvp.Key);
			values.Add(kvp.Value);
		}
	}
	
	/// <summary>
	/// Throws before touching dict when counts differ. Without checkForDupes a repeated key throws
	/// from Add; with it the first wins: keys a, b, a with values 1, 2, 3 give a:1 and b:2.
	/// </summary>
	public static void DeSerializeDictionary<KeyType, ValueType>(Dictionary<KeyType, ValueType> dict, IList<KeyType> keys, IList<ValueType> values, bool checkForDupes = false)
	{
		if (keys.Count != values.Count)
		{
			throw new UnityException("keys and values have different sizes!");
		}

		dict.Clear();

		for (int i=0; i<keys.Count; i++)
		{
			if (checkForDupes && dict.ContainsKey(keys[i]))
				continue;

			dict.Add(keys[i], values[i]);
		}
	}
	
	/// <summary>
	/// Hashes the UTF-8 bytes with MD5; each of the 16 bytes becomes two lowercase hex digits, byte
	/// 10 giving 0a, for 32 characters.
	/// </summary>
	public static string Md5Sum(string strToEncrypt)
	{
		System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding();
		byte[] bytes = ue.GetBytes(strToEncrypt);
		
		// encrypt bytes
		MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();
		byte[] hashBytes = md5.ComputeHash(bytes);
		
		// Convert the encrypted bytes back to a string (base 16)
		string hashString = "";
		
		for (int i = 0; i < hashBytes.Length; i++)
		{
			hashString += System.Convert.ToString(hashBytes[i], 16).PadLeft(2, '0');
		}
		
		return hashString.PadLeft(32, '0');
	}
	
	/// <summary>
	/// Writes one JSON object with each entry as a string property, via LitJson's JsonWriter into a
	/// StringBuilder.
	/// </summary>
	public static string DictToJSon(Dictionary<string,string> dict)
	{
		StringBuilder sb = new StringBuilder();
		JsonWriter jw = new JsonWriter(sb);
		
		jw.WriteObjectStart();
		foreach(KeyValuePair<string,string> kvp in dict)
		{
			jw.WritePropertyName(kvp.Key);
			jw.Write(kvp.Value);
		}
		jw.WriteObjectEnd();
		
		return sb.ToString();
	}

	public static string ListToJson(IList<string> list)
	{
		StringBuilder sb = new StringBuilder();
		JsonWriter jw = new JsonWriter(sb);
		
		jw.WriteArrayStart();

		for (int i=0; i<list.Count; i++)
			jw.Write(list[i]);

		jw.WriteArrayEnd();
		
		return sb.ToString();
	}

	/// <summary>
	/// Writes a JSON array holding one object per dictionary.
	/// </summary>
	public static string ListToJson(IList<Dictionary<string, string> > list)
	{
		StringBuilder sb = new StringBuilder();
		JsonWriter jw = new JsonWriter(sb);
		
		jw.WriteArrayStart();
		
		for (int i=0; i<list.Count; i++)
		{
			jw.WriteObjectStart();
			foreach(KeyValuePair<string,string> kvp in list[i])
			{
				jw.WritePropertyName(kvp.Key);
				jw.Write(kvp.Value);
			}
			jw.WriteObjectEnd();
		}
		
		jw.WriteArrayEnd();
		
		return sb.ToString();
	}
	
	/// <summary>
	/// Gzip output is base64-encoded so it fits in a string; DecompressString reverses both steps.
	/// </summary>
	public static string CompressString(string data)
	{
	    return Convert.ToBase64String(GZipStream.CompressString(data));
	}
	
	public static string DecompressString(string data)
	{
	    return GZipStream.UncompressString(Convert.FromBase64String(data));
	}

	/// <summary>
	/// Each entry becomes a name element followed by a data element inside the root, so key a with
	/// value 1 yields a name element holding a, then a data element holding 1; XMLToDict reads this
	/// layout back.
	/// </summary>
	public static string DictToXML(Dictionary<string,string> dict, string documentName = "data")
	{
		StringBuilder sb = new StringBuilder();
		
		XmlWriterSettings xws = new XmlWriterSettings();
		xws.Indent = true;
		xws.ConformanceLevel = ConformanceLevel.Fragment;
		xws.OmitXmlDeclaration = true;
		
		XmlWriter xw = XmlWriter.Create(sb, xws);
		xw.WriteStartElement(documentName);
		
		foreach(KeyValuePair<string,string> kvp in dict)
		{
			xw.WriteStartElement("name");
			xw.WriteString(kvp.Key);
			xw.WriteEndElement();
			
			xw.WriteStartElement("data");
			xw.WriteString(kvp.Value);
			xw.WriteEndElement();
		}
		
		xw.WriteEndElement();
		xw.Flush();
		
		return sb.ToString();
	}

	/// <summary>
	/// Any exception, including a duplicate name from Add or malformed input, returns null rather
	/// than a partial dictionary.
	/// </summary>
	public static Dictionary<string, string> XMLToDict(string xmlData)
	{
		try
		{
			Dictionary<string,string> dict = new Dictionary<string,string>();
			
			StringReader sr = new StringReader(xmlData);
			XmlReader xr = XmlReader.Create(sr);
			xr.ReadStartElement();
			
			while(xr.IsStartElement())
			{
				xr.ReadStartElement();
				string name = xr.ReadString();
				xr.ReadEndElement();
				
				xr.ReadStartElement();
				string data = xr.ReadString();
				xr.ReadEndElement();
				
				dict.Add(name,data);
			}
			
			xr.ReadEndElement();
			return dict;
		}
		catch(Exception)
		{
		}
		
		return null;
	}
	
	/// <summary>
	/// Starts from a copy of dict1 and adds only the keys of dict2 it lacks, so dict1 wins on
	/// conflicts; neither input changes.
	/// </summary>
	public static Dictionary<string,string> MergeDictionaries(Dictionary<string,string> dict1, Dictionary<string,string> dict2)
	{
		Dictionary<string,string> newDict = new Dictionary<string,string>(dict1);
		
		foreach(KeyValuePair<string,string> kvp in dict2)
		{
			if(!newDict.ContainsKey(kvp.Key))
			{
				newDict.Add(kvp.Key,kvp.Value);
			}
		}
		
		return newDict;
	}
	
	public static string GenerateGuid()
	{
		return Guid.NewGuid().ToString();
	}
	
	public static void SetReadableGrayscaleImportSettings(Texture2D texture)
	{
	}
	
	public static void SetReadableColorImportSettings(Texture2D texture)
	{
	}
	
	/// <summary>
	/// Finds an instance method by name, public or not; when the found method's DeclaringType is
	/// baseType itself, the method counts as not overridden.
	/// </summary>
	public static bool IsMethodOverriden(System.Type currentType, string methodName, System.Type baseType)
	{
		MethodInfo m = currentType.GetMethod(methodName, 
			BindingFlags.Instance
            | BindingFlags.Public
            | BindingFlags.NonPublic);

		if (m == null)
			return false;

		/// if method is overriden, methodInfo.DeclaringType will be different than
		/// the declaring type of the base method. 
		return (m.DeclaringType != baseType);
	}

	/// <summary>
	/// Recurses up parent transforms and returns the topmost object, or obj itself when it has no
	/// parent.
	/// </summary>
	public static GameObject GetRoot(GameObject obj)
	{
		if (obj.transform.parent)
		{
			return GetRoot(obj.transform.parent.gameObject);
		}
		else
		{
			return obj;
		}
	}

	/// <summary>
	/// FindObjectsOfType yields only active objects, so inactive roots are left out; the list comes
	/// from ShmObjectPool instead of a new allocation.
	/// </summary>
	public static ZalvovexList<GameObject> GetAllActiveRootObjects()
	{
		var gos = UnityEngine.Object.FindObjectsOfType(typeof(GameObject)) as GameObject[];
		var retval = ShmObjectPool<ZalvovexList<GameObject>>.Get();
		foreach (var go in gos)
		{
			if (go.transform.parent == null)
			{
				retval.Add(go);
			}
		}
		return retval;
	}

	// returns all objects in scene, even if disabled
	public static ZalvovexList<GameObject> GetAllObjects()
	{
		// Depth-first walk from the active roots; iterating a transform yields inactive children
		// too, so those are included beneath an active root.
		var roots = GetAllActiveRootObjects();
		var retval = new ZalvovexList<GameObject>();
		var stack = new Stack<GameObject>();

		foreach (var root in roots)
		{
			stack.Push(root);
		}

		while (stack.Count > 0)
		{
			var go = stack.Pop();
			retval.Add(go);
			foreach (Transform t in go.transform)
			{
				stack.Push(t.gameObject);
			}
		}
		return retval;
	}

		/// <summary>
		/// Examples: 75 gives 1:15; 3725 gives 1:02:05; at a day or more only days and hours
		/// remain, so 90061 gives 1d 01h.
		/// </summary>
		public static string FormatTime(float seconds)
		{
			var isecs = Mathf.FloorToInt(seconds);

			int min = isecs / 60;
			isecs = isecs % 60;

			int hour = min / 60;
			min = min % 60;
			
			int days = hour / 24;
			hour = hour % 24;
			
			string timeString = isecs.ToString().PadLeft(2, '0');
			
			if (hour > 0 || days > 0)
			{
				timeString = min.ToString().PadLeft(2, '0') + ":" + timeString;
			}
			else
			{
				timeString = min.ToString() + ":" + timeString;
			}
			
			if (days > 0)
			{
				timeString = days.ToString() + "d " + hour.ToString().PadLeft(2, '0') + "h";
			}
			else if (hour > 0)
			{
				timeString = hour.ToString() + ":" + timeString;
			}
			
			return timeString;
		}

		// attempt to avoid triggering static checkers
		public static void SetActive(GameObject go, bool active)
		{
			if (go.activeSelf != active)
			{
				go.SetActive(active);
			}
		}
}

public class ZalvovexUtils : ShmUtils {}
