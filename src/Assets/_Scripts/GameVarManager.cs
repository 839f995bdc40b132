/*
 * Overrides tuning fields on scene objects with name/value pairs that are cached in the
 * PlayerPrefsEnc store and delivered by the analytics singleton's DownloadGameVars coroutine.
 * Fields marked GameVar, including those inside fields marked GameVarHolder or of a type marked
 * with it, are found by reflection and get slash-separated paths such as
 * ObjectName/ComponentType/field. Start triggers a download when the last one is older than the
 * interval, and the result is stored with the game version and parsed again. LoadGameVars reads
 * the cache lazily and applies values only when the object's name is the first path segment of
 * some key.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using static DetatchedSerialization;

/// <summary>
/// Marks a field as tunable; the export flag and comment are only stored here and read back through
/// Exported, Comment or description.
/// </summary>
public class GameVar : PropertyAttribute
{
	private bool export;
	private string comment;
	public bool useDefault = true;
	public string description { get { return comment; } set { comment = value; } }
	
	/// <summary>
	/// Put on a field, or on the field's type, to make _CollectGameVars recurse into that field's
	/// value.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
    public class GameVarHolder : Attribute { }

	public GameVar(bool doExport = true, string comment = "")
	{
		this.export = doExport;
		this.comment = comment;
	}

	public GameVar(string comment) : this(true, comment) { }

	public bool Exported()
	{
		return export;
	}
	
	public string Comment()
	{
		return comment;
	}
}

public class GameVarManager : ZalvovexUtils.Singleton<GameVarManager>
{
	public delegate void OnGameVarsDownloaded(Dictionary<string, string> data);
	
	/// <summary>
	/// The cached XML and the game version it was saved under; a cache saved under another version
	/// is ignored.
	/// </summary>
	const string PlayerPrefGameVarKey = "DownloadedGameVars";
	const string PlayerPrefGameVarVersionKey = "DownloadedGameVarVersion";

	#region LOADING
	/// <summary>
	/// Parsed cache keyed by full path; null when nothing matching is cached or parsing threw.
	/// </summary>
	static Dictionary<string, string> gameVars = null;
	/// <summary>
	/// First path segments of the cached keys, used by HasGameVars to filter by object name.
	/// </summary>
	static HashSet<string> modifiedObjects = new HashSet<string>();
	/// <summary>
	/// Set before parsing, so the cache is read at most once until HandleGameVarsDownloaded clears
	/// it; a failed parse is not retried.
	/// </summary>
	static bool loadedGameVars = false;

	/// <summary>
	/// Strips a trailing "(Clone)" and turns spaces into underscores, so "Big Gate(Clone)" becomes
	/// "Big_Gate"; this is the first segment of every full path.
	/// </summary>
	public static string GetName(GameObject obj)
	{
		var name = obj.name;
		if (name.EndsWith("(Clone)"))
		{
			name = name.Substring(0, name.Length - ("(Clone)".Length));	
		}
		return name.Replace(" ", "_");
	}

	public static void SetUpGameVarNames()
	{
	}

	/// <summary>
	/// Clears state first, then parses only when the stored version equals the current game
	/// version; any exception leaves gameVars null, so HasGameVars reports false.
	/// </summary>
	static void LoadSavedGameVars()
	{
		if (loadedGameVars) return;

		loadedGameVars = true;
		
		try
		{
			gameVars = null;
			modifiedObjects.Clear();
			if (PlayerPrefsEnc.Instance.HasKey(PlayerPrefGameVarVersionKey))
			{
				int version = PlayerPrefsEnc.Instance.GetInt(PlayerPrefGameVarVersionKey);
				if (version == NTDSettings.gameVersion)
				{
					if(PlayerPrefsEnc.Instance.HasKey(PlayerPrefGameVarKey))
					{
						string data = PlayerPrefsEnc.Instance.GetString(PlayerPrefGameVarKey);
						gameVars = ZalvovexUtils.XMLToDict(data);
						if(gameVars != null)
						{
							foreach(KeyValuePair<string, string> keyValue in gameVars)
							{
								// Only keys with a slash after at least one character count;
								// "Gate/Gate/hideTime" adds "Gate", while "/x" or "x" adds
								// nothing.
								int idx = keyValue.Key.IndexOf("/");
								if(idx > 0)
								{
									string objectName = keyValue.Key.Substring (0, idx);
									modifiedObjects.Add (objectName);
								}
							}
						}
					}
				}
			}
		}
		catch(Exception e)
		{
			Debug.LogError("Got Exception while loading GameVars! " + e);
			gameVars = null;
		}
	}
	#endregion

	void Start()
	{
		TryDownloadGameVarsPeriodically();
	}

	void OnDestroy()
	{
	}

	#region DOWNLOADING
	[GameVar(false, "")]
	public int periodicGameVarDownloadInterval = 300;
	
	/// <summary>
	/// Persisted time of the last finished download; OnSaveLoaded reloads it from the save.
	/// </summary>
	static SavedValue.Int lastDownloadTime = new SavedValue.Int("GameVarManager/lastDownloadTime", 0);
	
	public void OnSaveLoaded()
	{
		lastDownloadTime.Load();
	}



	void TryDownloadGameVarsPeriodically()
	{
		int time = ZalvovexTime.realWorldUtcTime;
		// Checked only from Start; with the default 300 and a last download at 1000, a new one
		// starts only once the time exceeds 1300.
		if (lastDownloadTime + periodicGameVarDownloadInterval < time)
		{
			StartCoroutine (DownloadGameVars());
		}
	}

	void HandleGameVarsDownloaded(Dictionary < string, string > vars)
	{
		// Stores the new vars with the current version, then clears loadedGameVars so the reparse
		// rebuilds modifiedObjects from what was just saved.
		PlayerPrefsEnc.Instance.SetString(PlayerPrefGameVarKey, ZalvovexUtils.DictToXML(vars, "GameVars"));
		PlayerPrefsEnc.Instance.SetInt(PlayerPrefGameVarVersionKey, NTDSettings.gameVersion);
		PlayerPrefsEnc.Instance.Save (false);
		
		loadedGameVars = false;
		LoadSavedGameVars ();
	}

	/// <summary>
	/// The analytics coroutine receives HandleGameVarsDownloaded as its callback; lastDownloadTime
	/// is set only after that coroutine completes.
	/// </summary>
	public IEnumerator DownloadGameVars()
	{
		yield return StartCoroutine (ZalvovexUtils.Singleton<ZalvovexAnalytics>.Instance.DownloadGameVars (new OnGameVarsDownloaded (HandleGameVarsDownloaded)));
		lastDownloadTime.value = ZalvovexTime.realWorldUtcTime;
	}
	#endregion

	#region INTERFACE
	/// <summary>
	/// Matches by name alone, so every object with that name, clones included, qualifies.
	/// </summary>
	public static bool HasGameVars(GameObject go)
	{
		LoadSavedGameVars();
		if (gameVars == null)
			return false;
		var name = GetName(go);
		return modifiedObjects.Contains(name);
	}
	
	public static void LoadGameVars(GameObject go)
	{
		LoadSavedGameVars();
		
		try
		{
			// Exceptions from reflection or the value setters are logged instead of propagating to
			// the caller.
			if (HasGameVars(go))
			{
				FillInGameVars(go);
			}
		}
		catch(Exception e)
		{
			Debug.LogError ("Got Exception while loading GameVars! " + e);
		}
	}
	
	#endregion


	#region internal-types
	/// <summary>
	/// Tree built by the collectors: one node per object, component or holder field, holding the
	/// GameVar fields found directly on it.
	/// </summary>
	public class GameVarHolderState
	{
		public string name;
		public ZalvovexList<GameVarHolderState> subHolders = new ZalvovexList<GameVarHolderState>();
		public ZalvovexList<GameVarState> vars = new ZalvovexList<GameVarState>();
	}

	/// <summary>
	/// One tunable field; actualField is its value captured at collection time, which picks the
	/// parser and is the target for Detachable values.
	/// </summary>
	public class GameVarState
	{
		public GameVar var;
		public string selfName;
		public string fullName;
		public object actualField;
		public object holdingObject;
		public FieldInfo field;
		
		public string value
		{
			// Detachable values report their default value; other values use ToString with
			// newlines escaped as \n to keep them on one line.
			get
			{
				if (actualField == null)
					return "null";
				
				if (actualField is Detachable)
				{
					var d = actualField as Detachable;
					return d.DefaultValue();
				}
				
				return actualField.ToString().Replace("\n", "\\n");
			}
			// Dispatches on the captured value's runtime type; a null capture sets nothing, and
			// unparsable text is logged and leaves the field unchanged.
			set
			{
				if (actualField != null)
				{
					// Detachable fields are changed in place through SetDefaultValue rather than
					// replaced by reflection.
					if (actualField is Detachable)
					{
						var d = actualField as Detachable;
						d.SetDefaultValue(value);
					}
					else if (actualField is string)
					{
						field.SetValue (holdingObject, value.Replace("\\n", "\n"));
					}
					else if (actualField is int)
					{
						int i;
						if (int.TryParse(value, out i))
						{
							field.SetValue (holdingObject, i);
						}
						else
						{
							Debug.LogError ("int could not be parsed: " + value);
						}
					}
					else if (actualField is float)
					{
						float f;
						// Invariant culture, so "1.5" parses the same on every locale.
						if (float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f))
						{
							field.SetValue (holdingObject, f);
						}
						else
						{
							Debug.LogError ("float could not be parsed: " + value);
						}
					}
					else if (actualField.GetType().IsEnum)
					{
						object x = null;
						try
						{
							// Enum names match case-insensitively, and Enum.Parse also accepts
							// numeric strings.
							x = Enum.Parse(actualField.GetType(), value, true);
						}
						catch (ArgumentException)
						{
							Debug.LogError ("enum could not be parsed: " + value);
						}
						if (x != null)
						{
							field.SetValue (holdingObject, x);
						}
					}
					else if (actualField is bool)
					{
						bool x;
						if (bool.TryParse(value, out x))
						{
							field.SetValue (holdingObject, x);
						}
						else
						{
							int y;
							// Integers are accepted as well: any positive number means true and
							// zero or a negative number means false, so "2" gives true and "-1"
							// gives false.
							if (int.TryParse(value, out y))
							{
								x = (y > 0);
								field.SetValue (holdingObject, x);
							}
							else
								Debug.LogError ("bool could not be parsed: " + value);
						}
					}
					else
					{
						Debug.LogError ("unimplemented gamevar type: " + actualField.GetType());
					}
				}
			}
		}
	}
	#endregion

	#region internal

	/// <summary>
	/// Creates a node named after obj's runtime type. A field with GameVar becomes a leaf, and any
	/// other field whose attributes or declared type carry GameVarHolder is recursed into.
	/// </summary>
	private static GameVarHolderState _CollectGameVars(object obj)
	{
		var state = new GameVarHolderState();
		state.name = obj.GetType().Name;

		// GetFields on the runtime type does not return private fields declared in base classes.
		var typeFields = obj.GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
		foreach (var field in typeFields)
		{
			var custom = field.GetCustomAttributes(typeof(GameVar), true) as GameVar[];

			if (custom.Length > 0)
			{
				var value = field.GetValue(obj);
				var s = new GameVarState();
				s.actualField = value;
				s.selfName = field.Name;
				s.var = custom[0];
				s.field = field;
				s.holdingObject = obj;
				
				state.vars.Add(s);
			}
			else
			{
				var holders = field.GetCustomAttributes(typeof(GameVar.GameVarHolder), true) as GameVar.GameVarHolder[];
				bool isHolder = holders.Length > 0;

				if (!isHolder)
				{
					isHolder = field.FieldType.GetCustomAttributes(typeof(GameVar.GameVarHolder), true).Length > 0;
				}

				if (isHolder)
				{
					state.subHolders.Add(_CollectGameVars(field.GetValue(obj)));
				}
			}
		}

		return state;
	}


	/// <summary>
	/// The root is named by GetName, with one child per MonoBehaviour named by its type, giving
	/// paths like Gate/Gate/hideTime.
	/// </summary>
	public static GameVarHolderState CollectGameVars(GameObject go)
	{
		var state = new GameVarHolderState();
		state.name = GetName(go);
		var behaviours = go.GetComponents<MonoBehaviour>();
		foreach (var b in behaviours)
		{
			// Null component entries, such as missing scripts, are logged and skipped.
			if (!b)
				Debug.LogError("error on " + go.name);
			else
			state.subHolders.Add(_CollectGameVars(b));
		}

		FillInNames (state);

		return state;
	}
	
	/// <summary>
	/// Builds paths top-down: a node's path is the parent path plus "/" plus its name, and each
	/// var's path is the node path plus "/" plus the field name.
	/// </summary>
	static void FillInNames(GameVarHolderState state, string nameSoFar = "")
	{
		if (!string.IsNullOrEmpty(nameSoFar))
		{
			nameSoFar = nameSoFar + "/" + state.name;
		}
		else
		{
			nameSoFar = state.name;
		}
		
		foreach (var r in state.vars)
		{
			r.fullName = nameSoFar + "/" + r.selfName;
		}
		
		foreach (var r in state.subHolders)
		{
			FillInNames (r, nameSoFar);
		}
	}

	/// <summary>
	/// Relies on gameVars being non-null, which HasGameVars checks before this runs; keys with no
	/// matching field are ignored, and fields with no key keep their values.
	/// </summary>
	static void FillInGameVars(GameVarHolderState state)
	{
		for (int i = 0; i < state.vars.Count; ++i)
		{
			var name = state.vars[i].fullName;
			string value;
			if (gameVars.TryGetValue(name, out value))
			{
				state.vars[i].value = value;
			}
		}
		
		for (int i = 0; i < state.subHolders.Count; ++i)
		{
			FillInGameVars(state.subHolders[i]);
		}
	}

	static void FillInGameVars(GameObject go)
	{
		var state = CollectGameVars(go);
		FillInGameVars (state);
	}
	#endregion

}
