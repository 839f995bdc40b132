/*
 * Detects the player reaching the level exit and runs the finish sequence once per loaded level.
 * The exit area is a corridor of tiles found by scanning sideways from the exit. When no enclosed
 * corridor exists, the area is instead a circle of the radius game var with line of sight. On a
 * hit it saves progress, sends analytics, registers the star rating, advances the map, shows the
 * end popup and plays the end music.
 */
using UnityEngine;

public class EndOfMap : RareUpdateable
{
	/// <summary>
	/// Filled on the first IsInRadius call; null means the circle test is used.
	/// </summary>
	ZalvovexList<Vector2> collisionTiles;
	bool gotCollisionTiles = false;
	
	[GameVar(doExport: true, comment: "Milyen k�zel kell hogy legyen a j�t�kos a p�lya befejez�s�hez (m)")]
	public DetatchedSerialization.DetachableFloat radius = 2f;
	
	public bool IsInRadius(Vector2 pos)
	{
		Vector2 p = TileBase.WorldToLocal(transform.position);
		
		// Scanned once and cached, so later changes to walkability are not picked up.
		if(!gotCollisionTiles)
		{
			collisionTiles = GetCollisionTiles(p);
			gotCollisionTiles = true;
		}
		
		if(collisionTiles == null)
		{
			return ZalvovexMath.CircleContainsPoint(p, radius, pos) && NTDSettings.IsInLineOfSightNoCollider(p, pos, false, false);
		}
		else
		{
			for(int i=0; i<collisionTiles.Count; i++)
			{
				// Each corridor tile is tested with a square of size 1.5 centred on it.
				if(ZalvovexMath.SquareContainsPointCentered(collisionTiles[i], 1.5f, pos))
				{
					return true;
				}
			}
			return false;
		}
	}
	
	/// <summary>
	/// Static and shared by every EndOfMap, so the first one to fire blocks the others until
	/// OnLevelWasLoaded resets it.
	/// </summary>
	static bool handled = false;
	
	public void OnLevelWasLoaded()
	{
		handled = false;
	}
	
	protected override void RareUpdate ()
	{
		if(handled)
		{
			return;
		}
		
		if(PlayerMover.GetPlayerHitable() != null)
		{
			Vector2 p = PlayerMover.GetPlayerHitable().GetPosition();
			if(IsInRadius(p))
			{
				handled = true;
				
				HandleMapFinish();
			}
		}
	}
	
	public AudioClip endOfMapMusic;
	
	void HandleMapFinish()
	{
		ZalvovexUtils.Singleton<ResourceManager>.Instance.SaveValues();
		ZalvovexUtils.Singleton<ResourceManager>.Instance.SaveGold();
		CollectableReplace.SaveAll();
		Item.SaveAll();
		
		// The reported time and star flags are read before the rating is registered and the map
		// advanced.
		float time = ZalvovexUtils.Singleton<RewardManager>.Instance.CurrentTime();
		bool gem = ZalvovexUtils.Singleton<RewardManager>.Instance.StarForGemZone();
		bool notDead = ZalvovexUtils.Singleton<RewardManager>.Instance.StarForNotDying();
		
		ZalvovexUtils.Singleton<ZalvovexAnalytics>.Instance.ForceAction("mapFinish", "time", time, "gem", gem, "notdead", notDead);
		ZalvovexAnalytics.GAAction("mapFinish:" + ZalvovexUtils.Singleton<TileBase>.Instance.saveName);
		ZalvovexAnalytics.GAAction("mapFinishTime:" + ZalvovexUtils.Singleton<TileBase>.Instance.saveName, time);
		ZalvovexAnalytics.GAAction("mapFinishGem:" + ZalvovexUtils.Singleton<TileBase>.Instance.saveName, gem ? 1 : 0);
		ZalvovexAnalytics.GAAction("mapFinishNotDead:" + ZalvovexUtils.Singleton<TileBase>.Instance.saveName, notDead ? 1 : 0);
		
		ZalvovexUtils.Singleton<RewardManager>.Instance.RegisterCurrentStarRating();
		
		ZalvovexUtils.Singleton<MapManager>.Instance.TryAdvanceMap();
		
		NGUIEndOfMapPopup.Trigger();
		
		MusicManager.Instance.PlaySoundInsteadOfMusic(endOfMapMusic);
	}
	
	public void OnDrawGizmos()
	{
		// Recomputed on every gizmo draw; corridor tiles are drawn as cubes, or the radius as a
		// sphere when no corridor is found.
		ZalvovexList<Vector2> collisionTiles = GetCollisionTiles(TileBase.WorldToLocal(transform.position));
		if(collisionTiles != null)
		{
			foreach(var tile in collisionTiles)
			{
				Gizmos.DrawWireCube(TileBase.LocalToWorld(tile, 0), Vector3.one);
			}
			Gizmos.DrawCube(transform.position, Vector3.one);
		}
		else
		{
			Gizmos.DrawWireSphere (transform.position, radius);
		}
	}
	
	/// <summary>
	/// Snaps pos to its tile centre, so (3.7, 8.2) becomes (3.5, 8.5), then walks up to 99 tiles
	/// left and right until an unwalkable point, and likewise down and up. An axis counts only if
	/// it is blocked on both sides within that range; otherwise its list becomes null.
	/// </summary>
	public static ZalvovexList<Vector2> GetCollisionTiles(Vector2 pos)
	{
		pos.x = Mathf.Floor(pos.x) + 0.5f;
		pos.y = Mathf.Floor(pos.y) + 0.5f;
		
		
		ZalvovexList<Vector2> v = new ZalvovexList<Vector2>();
		bool foundMinusX = false;
		bool foundPlusX = false;
		
		v.Add(pos);
		for(int i=1; i < 100; i++)
		{
			var newP = new Vector2(pos.x - i, pos.y);
			
			if(!NTDSettings.IsPointWalkable(newP, 0.1f, false))
			{
				foundMinusX = true;
				break;
			}
			else
			{
				v.Add(newP);
			}
		}
		
		for(int i=1; i < 100; i++)
		{
			var newP = new Vector2(pos.x + i, pos.y);
			
			if(!NTDSettings.IsPointWalkable(newP, 0.1f, false))
			{
				foundPlusX = true;
				break;
			}
			else
			{
				v.Add(newP);
			}
		}
		
		if(!foundMinusX || !foundPlusX)
		{
			v = null;
		}
		
		
		ZalvovexList<Vector2> v2 = new ZalvovexList<Vector2>();
		bool foundMinusY = false;
		bool foundPlusY = false;
		
		v2.Add(pos);
		for(int i=1; i < 100; i++)
		{
			var newP = new Vector2(pos.x, pos.y - i);
			
			if(!NTDSettings.IsPointWalkable(newP, 0.1f, false))
			{
				foundMinusY = true;
				break;
			}
			else
			{
				v2.Add(newP);
			}
		}
		
		for(int i=1; i < 100; i++)
		{
			var newP = new Vector2(pos.x, pos.y + i);
			
			if(!NTDSettings.IsPointWalkable(newP, 0.1f, false))
			{
				foundPlusY = true;
				break;
			}
			else
			{
				v2.Add(newP);
			}
		}
		
		if(!foundMinusY || !foundPlusY)
		{
			v2 = null;
		}
		
		
		// With both axes enclosed the shorter span wins, and a tie goes to the horizontal one; so
		// 3 tiles across against 7 along picks the 3, and with neither enclosed the result is
		// null.
		if(v == null)
		{
			return v2;
		}
		else if(v2 == null)
		{
			return v;
		}
		else
		{
			if(v2.Count < v.Count)
			{
				return v2;
			}
			else
			{
				return v;
			}
		}
	}
}
