/*
 * Labels a menu button Play! or CONTINUE from the last unlocked map. On press it plays that map
 * with its comic, or opens the episodes menu for gate maps and for maps that need the locked full
 * version.
 */
using UnityEngine;

public class NGUIStartOrContinueButton : MonoBehaviour
{
	NGUIButtonChecker checker;
	
	void UpdateName(){
		bool playMode = ((int)MapManager.lastUnlockedMap <= 0);
		checker.GetLabel().text = playMode ? "Play!" : "CONTINUE";
	}
	
	void Start(){
		checker = GetComponent<NGUIButtonChecker>();
		UpdateName();
	}
	
	void Update(){
		UpdateName();
		
		// Clamps to the last list index, so an unlocked value past the end still picks the final
		// map.
		int map = Mathf.Min((int)MapManager.lastUnlockedMap, ShmUtils.Singleton<MapManager>.Instance.maps.Count-1);
		
		if(checker.PressedOnce()){
			MapManager.MapInfo info = ShmUtils.Singleton<MapManager>.Instance.maps[map];
			if(info.isGate || (info.unlocksWithFullVersion && !NTDSettings.fullGameUnlocked)){
				ShmUtils.Singleton<MenuManager>.Instance.ChangeMenu(MenuManager.Menu.Episodes, false, true);
			} else {
				ShmUtils.Singleton<MapManager>.Instance.PlayMapWithComic(map);
			}
		}
	}
}
