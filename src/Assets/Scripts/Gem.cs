/*
 * Stores each map's gem as the time it was collected, and counts it as collected only while that
 * time is later than the global reset time, so ResetGems clears every map at once without touching
 * per-map keys. A gem whose map already counts as collected replaces itself and despawns in Start;
 * otherwise its OnDeath records the collection.
 */
using UnityEngine;

public class Gem: MonoBehaviour {
	public GameObject replacement;
	private bool ownDeath;
	public GameObject gemZone;

	private static SavedValue.Int lastGemResetTime = new SavedValue.Int("Gem/lastGemResetTime", 0);
	public static void ResetGems() {
		// Adding 1 puts the reset strictly after any collection stored at the current time,
		// because the check below uses a strict greater-than.
		lastGemResetTime.value = ShmTime.realWorldUtcTime+1;
	}

	public static string SaveKeyForMap(string mapName) {
		return "Gem+" + mapName;
	}

	public static bool IsGemCollected(string mapName) {
		string saveKey = SaveKeyForMap(mapName);
		if(PlayerPrefsEnc.Instance.HasKey(saveKey)) {
			int value = PlayerPrefsEnc.Instance.GetInt(saveKey, 0);
			// A stored 1 with no reset yet is rewritten to the current time, so it stays collected
			// now but a later reset can clear it.
			if(value == 1 && lastGemResetTime == 0) { // legacy migration
				PlayerPrefsEnc.Instance.SetInt(saveKey, ShmTime.realWorldUtcTime);
				PlayerPrefsEnc.Instance.Save();
				return true;
			} else {
				return value > lastGemResetTime;
			}
		} else {
			return false;
		}
	}

	public static void MarkGemCollected(string mapName) {
		string saveKey = SaveKeyForMap(mapName);
		PlayerPrefsEnc.Instance.SetInt(saveKey, ShmTime.realWorldUtcTime);
		PlayerPrefsEnc.Instance.Save();
	}

	void Start() {
		ShmPool.Spawn(gemZone, transform.position, Quaternion.identity);
		string currentMap = ShmUtils.Singleton<MapManager>.Instance.currentMapName;
		if(IsGemCollected(currentMap)) {
			if(replacement) {
				ShmPool.Spawn(replacement, transform.position, transform.rotation);
			}
			// Stays true during the death broadcast so OnDeath does not record this removal as a
			// collection.
			ownDeath = true;

			SoundOnDeath[] sounds = GetComponents<SoundOnDeath>();
			foreach(SoundOnDeath sound in sounds) {
				DestroyImmediate(sound);
			}

			BroadcastedFunctions.OnDeath(gameObject);
			ShmPool.Despawn(gameObject);
			ownDeath = false;
		} else {
			ownDeath = false;
		}
	}

	void OnDeath() {
		if(!ownDeath) {
			string currentMap = ShmUtils.Singleton<MapManager>.Instance.currentMapName;
			MarkGemCollected(currentMap);
		}
	}
}
