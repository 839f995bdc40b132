/*
 * Keeps the ordered list of map and gate entries, tracks the player's progress through it, and
 * loads maps. The saved lastUnlockedMap index is the unlock frontier: PlayNextMapWithComic passes
 * over gates below it, and only the gate at it can be unlocked. TryAdvanceMap moves the frontier
 * past the current map, and UnlockGate moves it past a gate once stars or gems allow. currentMap
 * is resolved lazily from the loaded TileBase's saveName. Playing a map runs through
 * PlayMapWithComic, PlayMap and LoadMap, ending in a coroutine that shows a loading popup before
 * replacing the scene.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;

using static ShmUtils;

[ExecuteInEditMode]
public class MapManager : Singleton<MapManager>
{
	[Serializable]
	public class StarToGem
	{
		/// <summary>
		/// Total star count that triggers the award; CheckStarCountGems grants gemCount gems when a
		/// star gain crosses it.
		/// </summary>
		public int starCount;
		public int gemCount;
	}

	[Serializable]
	public class MapInfo
	{
		public MapInfo(string name) { mapName = name; }

		public string mapName;

		public int gateGemCount;
		public int gateStarCount;

		public bool unlocksWithFullVersion;

		public string comicName;

		/// <summary>
		/// True for any entry that names a map or has a gem or star cost. An entry with both a name
		/// and a cost logs a message but still counts as valid.
		/// </summary>
		public bool isValid { get {
				if (!string.IsNullOrEmpty(mapName))
				{
					if (gateGemCount > 0 || gateStarCount > 0)
					{
						Debug.Log("map: " + mapName + " invalid!");
					}
				}
				// either a map or a gate
				return !string.IsNullOrEmpty(mapName) || (gateGemCount > 0 || gateStarCount > 0);
		} }
		public bool isMap { get { return !string.IsNullOrEmpty(mapName); } }
		/// <summary>
		/// Any entry without a map name is treated as a gate.
		/// </summary>
		public bool isGate { get { return !isMap; } }

		public bool hasComic { get { return !string.IsNullOrEmpty(comicName); } }
	}

	public List<string> EmptyScenes;
	public string MapEditorName = "MapEditor";

	public List<StarToGem> starsToGems;

	public List<MapInfo> maps;

	/// <summary>
	/// Index into maps of the unlock frontier, persisted under this key; it is clamped to at most
	/// maps.Count.
	/// </summary>
	public static SavedValue.Int lastUnlockedMap = new SavedValue.Int("MapManager/lastUnlockedMap");
	/// <summary>
	/// Counts loads of the frontier map and is reset to zero whenever the frontier moves.
	/// </summary>
	public static SavedValue.Int lastUnlockedMapPlayCount = new SavedValue.Int("MapManager/lastUnlockedMapPlayCount");

	/// <summary>
	/// Recomputed on every read by checking each map entry's gem; gates are skipped.
	/// </summary>
	public int collectedGemCount { get {
			int collectedGems = 0;
			for(int i = 0; i < maps.Count; ++i)
			{
					if(maps[i].isMap && Gem.IsGemCollected(maps[i].mapName))
						++collectedGems;
			}	
			return collectedGems;
		} }

	/// <summary>
	/// Counts only map entries, e.g. 8 maps and 2 gates with MaxStarCount 3 gives 24.
	/// </summary>
	public int collectableStarCount { get { return maps.FindAll((MapInfo o) => o.isMap).Count * RewardManager.MaxStarCount; } }

	public int collectedStarCount { get {
			int collectedStars = 0;
			for(int i = 0; i < maps.Count; ++i)
			{
				if(maps[i].isMap)
					collectedStars += RewardManager.GetStarCount(maps[i].mapName);
			}
			return collectedStars;
		} }

	[GameVar(true, "")]
	public float minLoadTime = 3;
	[GameVar(true, "")]
	public string endComic = "end";

	private bool loading = false;

	void Awake()
	{
		// Invalid entries are dropped first, so every index used later (currentMap,
		// lastUnlockedMap, PlayMap) refers to the filtered list. The cached index is cleared so it
		// is looked up again.
		maps.RemoveAll ((MapInfo o) => !o.isValid);
		_currentMap = -1;		
		// Loading the frontier map again increments its play count.
		if(TileBase.Instance && currentMap == lastUnlockedMap)
		{			
			++lastUnlockedMapPlayCount.value;
		}
			
	}

	/// <summary>
	/// Awards gems for each threshold crossed by a gain of starDiff stars, using the new total. For
	/// example, with a new total of 12 and starDiff 3, the window is (9, 12]: a threshold of 10
	/// pays out, while 9 was already reached before.
	/// </summary>
	public void CheckStarCountGems(string map, int starDiff)
	{
		// if not a map, exit.
		if (null == maps.Find((MapInfo o) => o.isMap && o.mapName == map))
		{
			return;
		}

		// Zero or negative gains cross no thresholds and award nothing.
		if (starDiff <= 0) return;

		int diffStarCount = collectedStarCount;
		for (int i = 0; i < starsToGems.Count; ++i)
		{
			var star2Gem = starsToGems[i];

			if (star2Gem.starCount <= diffStarCount
			    && star2Gem.starCount > (diffStarCount - starDiff))
			{
				int gemId = ResourceManager.Instance.GetResourceType("gem").identifier;

				ResourceManager.Instance.AddResource(gemId, star2Gem.gemCount, ResourceManager.AdditionSource.extra);
				ResourceManager.Instance.SaveResource(gemId);
			}
		}
	}

	private void AdvanceUnlockedMap()
	{
		++lastUnlockedMap.value;
		lastUnlockedMapPlayCount.value = 0;
	}

	/// <summary>
	/// Reloads only the frontier index; the play count is not reloaded here.
	/// </summary>
	void OnSaveLoaded()
	{		
		lastUnlockedMap.Load();
	}

	private int _currentMap = -1;
	/// <summary>
	/// Looked up once and cached; if no map entry matches the loaded TileBase, it stays -1 and the
	/// lookup repeats on every read.
	/// </summary>
	public int currentMap { get {			
				if(_currentMap < 0)
				{
					if(TileBase.Instance)
					{
						_currentMap = maps.FindIndex((MapInfo o) => o.isMap && o.mapName == TileBase.Instance.saveName);
					}
					if (_currentMap < 0)
					{
						Debug.LogError("couldn't find next map for " + (TileBase.Instance ? TileBase.Instance.saveName : null));
					}
				}
				return _currentMap;
			} }

	public string currentMapName { get {
			if (maps[currentMap].isMap)			
				return maps[currentMap].mapName;
			else
			{
				Debug.LogError("lastPlayedMap is not map! " + currentMap);
				return maps[0].mapName;
			}
		}}

	/// <summary>
	/// Both checks use positions in the filtered list, so a gate can be first or last.
	/// </summary>
	public bool IsFirstMap()
	{
		return currentMap == 0;
	}

	public bool IsLastMap()
	{
		return currentMap == (maps.Count - 1);
	}
	
	// Differs to LoadMap!
	public void PlayMap(int map)
	{
		if (maps.Count > map && map >= 0)
		{
			MapInfo curMap = maps[map];
			
			if (curMap.unlocksWithFullVersion && !NTDSettings.fullGameUnlocked)
			{
				NTDSettings.Instance.UnlockFullGameDialog();
			}
			else if (curMap.isMap)
			{
				LoadMap(curMap.mapName);
			}
			else if (curMap.isGate)
			{
				Debug.LogError("trying to play map but is gate: " + map);
			}
		}
		else
		{
			Debug.LogError("trying to play invalid map: " + map);
		}
	}

	public void RestartCurrentMap()
	{
		ZalvovexAnalytics.Instance.Action("RestartMap");
		ZalvovexAnalytics.GAAction("RestartMap:"+TileBase.Instance.saveName);
		LoadMap(TileBase.Instance.saveName);
	}

	public void PlayMapWithComic(int map)
	{
		if (maps.Count > map && map >= 0)
		{
			MapInfo curMap = maps[map];
			
			if (curMap.hasComic)
			{
				// The comic's callback goes back from the comic menu and only then plays the map,
				// through the singleton.
				NGUIComicStrip.StartComic(curMap.comicName, delegate() {
					MenuManager.Instance.Back();
					MapManager.Instance.PlayMap(map);});
			}
			else
			{
				PlayMap(map);
			}
		}
		else
		{
			Debug.LogError("trying to play invalid map: " + map);
		}
	}

	public void PlayNextMapWithComic()
	{
		if (IsLastMap())
		{
			Debug.LogError("playNextMap but last");
			return;
		}

		// Steps over gates that are already unlocked. For example, with currentMap 2, maps[3] a
		// gate and lastUnlockedMap 5, play moves to 4; with lastUnlockedMap 3, it stops at the
		// gate.
		int nextMap = currentMap+1;
		while (nextMap < (int)lastUnlockedMap 
		       && maps[nextMap].isGate) ++nextMap;		

		// Reached when trailing gates run past the end of the list.
		if (nextMap>= maps.Count)
		{
			Debug.LogError("no more maps");
			return;
		}

		// The gate at the frontier is still locked, so the player is sent to the episodes menu to
		// unlock it.
		if (maps[nextMap].isGate) {
			NGUIPopupMenu.ShowPopup(
				new NGUIPopupMenu.PopUpDescriptor{ 			
					title="Gate", 
					mainText="You just hit a Gate! You need to unlock it.",
					yesButton="OK", yesHandler=delegate {	
									MenuManager.Instance.Back();
									MenuManager.Instance.ChangeMenu(MenuManager.Menu.Episodes);
								}	
				}	
			);
		}
		else
		{
			PlayMapWithComic(nextMap);
		}
	}

	public void TryAdvanceMap()
	{
		// The frontier becomes at least one past the current map, but never exceeds maps.Count.
		// For example, currentMap 4 with a frontier of 3 gives 5, and in a 5-entry list that is
		// clamped to 5.
		lastUnlockedMap.value = Mathf.Max(lastUnlockedMap, currentMap+1);
		lastUnlockedMap.value = Mathf.Min(lastUnlockedMap, maps.Count);
		lastUnlockedMapPlayCount.value = 0;
	}

	public void UnlockGate(int map)
	{
		// Only the gate exactly at the frontier can be unlocked.
		if (lastUnlockedMap == map)
		{
			MapInfo info = maps[map];
			if (info.isGate)
			{
				// Star gates unlock free once enough stars are collected; otherwise they offer a
				// gem purchase if a gem price exists, or just report the shortfall.
				if (info.gateStarCount > 0)
				{
					if (collectedStarCount >= info.gateStarCount)
					{
						AdvanceUnlockedMap();
						ZalvovexAnalytics.GAAction("UnlockGateStar:" + map);

						NGUIMapButtons.Instance.AssignButtons();
					}
					else if(info.gateGemCount > 0)
					{
						NGUIPopupMenu.ShowPopup(
							new NGUIPopupMenu.PopUpDescriptor{ 			
								title="Unlock Gate", 
								mainText="You need to get " + (info.gateStarCount - collectedStarCount).ToString() + " more #star to unlock this Gate.", 
								cancelButton="Back",
								yesButton="Buy: " + info.gateGemCount + " #gem", yesHandler=delegate {	
									// The frontier advances only when spending the gems succeeds.
									NGUIItemSelectArea.TryBuy(info.gateGemCount, Item.Currency.Gem, delegate {                        
										if (ResourceManager.Instance.UseResource("gem",info.gateGemCount))
										{
											ZalvovexAnalytics.GAAction("UnlockGateGem:" + map);
											AdvanceUnlockedMap();
											
											MenuManager.Instance.ChangeMenu(MenuManager.Menu.Episodes);																						
										}
									});								
								}	
							}	
						);
					}
					else
					{
						NGUIPopupMenu.ShowPopup(
							new NGUIPopupMenu.PopUpDescriptor{ 			
								title="Unlock Gate", 
								mainText="You need to get " + (info.gateStarCount - collectedStarCount).ToString() + " more #star to unlock this Gate.", 
								yesButton="Back",
							}				
						);
					}
				}
				else
				{
					// Gem-only gates ask for confirmation and advance only if the gems are spent.
					NGUIItemSelectArea.ConfirmGemBuy(info.gateGemCount, delegate {                        
						if (ResourceManager.Instance.UseResource("gem",info.gateGemCount))
						{
							ZalvovexAnalytics.GAAction("UnlockGateGem:" + map);
							AdvanceUnlockedMap();
							NGUIMapButtons.Instance.AssignButtons();
						}
					}, "Unlock this Gate for " + info.gateGemCount + " #gem?");
				}
			}
			else
			{
				Debug.LogError("trying to unlock " + map + " but it's not a gate!");
			}
		}
		else
		{
			Debug.LogError("trying to unlock " + map + " but last unlocked is " + lastUnlockedMap);
		}
	}

	private void LoadMap(string map)
	{				
		// Once set, further calls on this instance return immediately, so repeated taps start only
		// one load.
		if (loading) {
			return;
		}

		loading = true;

		StartCoroutine(LoadCoroutine(map));
	}

	IEnumerator LoadCoroutine(string map)
	{
		NGUIPopupMenu.PopUpDescriptor desc = new NGUIPopupMenu.PopUpDescriptor();
		int totalMaps = maps.Count;
		// The index counts gates too, so the map at index 4 of 10 entries shows "Loading 5/10"; a
		// name not found gives "Loading 0/10".
		int mapId = maps.FindIndex((MapInfo o) => o.isMap && o.mapName == map);
		
		desc.title = "Loading " + (mapId+1).ToString() + "/" + (totalMaps).ToString();
		
		desc.mainText = AboutAndHelpManager.Instance.GetRandomTip();
		
		NGUIPopupMenu.ShowPopup(desc);
		
		// Polls each frame until the scene's data is available, then waits at least minLoadTime
		// before replacing the scene.
		while (!Application.CanStreamedLevelBeLoaded(map))
		{
			yield return null;
		}		

		PreciseTimer pt = new PreciseTimer(this, true);
		yield return pt.WaitForSeconds(minLoadTime);
		
		Application.LoadLevel(map);
	}

	public void DrawCheatGUI()
	{
		GUILayout.BeginHorizontal();
		GUILayout.BeginVertical();
		for (int i = 0; i < maps.Count; ++i)
		{
			if (maps[i].isMap)
			{
				string map = maps[i].mapName;

				GUILayout.BeginHorizontal();
				if (GUILayout.Button(map)) {								
					PlayMap(i);
				}

				int starCount = RewardManager.GetStarCount(map);

				// Each click adds one star to that map through RewardManager.
				if (GUILayout.Button(starCount.ToString())) {
					RewardManager.ApplyStarCount(map, starCount+1);
				}
				GUILayout.EndHorizontal();
			}
			else
			{
				GUILayout.Label("Gate: " + maps[i].gateGemCount);				
			}
		}
		GUILayout.EndVertical();

		if (GUILayout.Button("Last unlocked: " + lastUnlockedMap))
		{
			// Moves the frontier up by one, clamped to maps.Count, and refreshes the map buttons
			// if they exist.
			lastUnlockedMap.value = Mathf.Min((int)lastUnlockedMap + 1, maps.Count);
			lastUnlockedMapPlayCount.value = 0;
			if(NGUIMapButtons.Instance)
				NGUIMapButtons.Instance.AssignButtons();
		}

		GUILayout.EndHorizontal();
	}
}
