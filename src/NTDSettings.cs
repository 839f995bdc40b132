using System.Collections;
using System.Collections.Generic;
using System;
using static ShmUtils;
using UnityEngine;

public class NTDSettings : Singleton<NTDSettings> {

	private const float capsuleCastOffset = 26f;

	public static readonly bool fullGameUnlocked;
	public const int hitableMask = Hitable.AllTeams;

	private static int _gameVersion = -1;
	public static int gameVersion {
		get {
			if (_gameVersion < 0) {
				_gameVersion = SvnRevision.GetRevision();
			}
			return _gameVersion;
		}
	}

	private static string _buildPlatform = null;
	public static string buildPlatform {
		get {
			if (_buildPlatform == null) {
				_buildPlatform = BuildPlatform.GetPlatformFromFile();
			}
			return _buildPlatform;
		}
	}

	public struct RenderValues {
		static float effectDiff;
		public const float MaxEffectDiff = 0.001f;
		public const float HeightDiffIncrement = 0.000050f;
		public const float EffectStartHeight = 1 * MaxEffectDiff;

		static float crosshairDiff = 0;
		public const float CrosshairStartHeight = 2 * MaxEffectDiff;

		public static float GetCrosshairHeight() {
			crosshairDiff += HeightDiffIncrement;
			if (crosshairDiff >= MaxEffectDiff) {
				crosshairDiff = 0;
			}
			return crosshairDiff + CrosshairStartHeight;
		}

		public static float GetEffectHeight() {
			effectDiff += HeightDiffIncrement;
			if (effectDiff >= MaxEffectDiff) {
				effectDiff = 0;
			}
			return effectDiff + EffectStartHeight;
		}
	}
	
	public struct PhysicsValues {
		public const int DefaultBit = 0;
		public const int HitableBit = 8;
		public const int CollidesWithPlayerBit = 9;
		public const int TerrainBit = 10;
		public const int GUIBit = 11;
		public const int TemporaryBit = 31;

		public const int DefaultLayer = (1 << DefaultBit);
		public const int HitableLayer = (1 << HitableBit);
		public const int CollidesWithPlayerLayer = (1 << CollidesWithPlayerBit);
		public const int TerrainLayer = (1 << TerrainBit);
		public const int GUILayer = (1 << GUIBit);
		public const int TemporaryLayer = (1 << TemporaryBit);
	}

	// used by pathfinder
	public struct AstarValues {
		public const int GroundBit = 0;
		public const int DynamicObstacleBit = 1;

		public const int AllLayers = -1;
		public const int GroundLayer = (1 << GroundBit);
		public const int DynamicObstacleLayer = (1 << DynamicObstacleBit);
	}

	#region Helper methods
	public static bool IsTileGraphWalkable(Vector2 position) {
		var act = AstarPath.active;
		if (act == null) {
			return false;
		}
		var info = act.GetNearest(new Vector3(position.x, 0, position.y));
		if (info.node == null) {
			return false;
		}
		if (!info.node.Walkable) {
			return false;
		}
		if (info.node.Tag == 1) {
			return false;
		}
		return true;
	}
	#endregion

	#region idk lol
	public void UnlockFullGameDialog() {
		NGUIPopupMenu.ShowPopup(new NGUIPopupMenu.PopUpDescriptor {
			title = "End of demo",
			mainText = "Thanks for playing our demo! Visit our website to learn how you can get the full version.",
			yesButton = "OK",
			yesHandler = () => {
				MenuManager.Instance.Back();
				MenuManager.Instance.ChangeMenu(MenuManager.Menu.MainMenu, true, true);
				Application.OpenURL(playerSettings.gamewebsite);
			}
		});
	}
	#endregion

	#region Walkability and collisions

	/// <summary>
	/// DEPRECATED: returns true
	/// </summary>
	public static bool IsHeightDiffWalkable(Vector2 pos1, Vector2 pos2, bool allowDownSlopes, bool slowCheck = false) {
		return true;
	}

	/// <summary>
	/// Gets the terrain height at the given position.
	/// </summary>
	public static float GetTerrainHeight(Vector2 local, bool includeDefaultLayer = false) {
		float terrainHeight = 0;
		return Mathf.Max(terrainHeight, PerfectSquareCollider.GetHeightAt(local));
	}

	public static Vector3 GetTerrainNormal(Vector2 position) {
		return Vector3.up;
	}

	/// <summary>
	/// DEPRECATED: Always returns true.
	/// </summary>
	public static bool IsTerrainSteepnessWalkable(Vector2 position) {
		return true;
	}

	/// <summary>
	/// Determines whether a point local to the map is free of colliders.
	/// </summary>
	public static bool IsPointWalkable(Vector2 position, float radius, bool checkPlayerColliders = true) {
		return !PerfectSquareCollider.CheckCollider(position, radius)
			&& !Physics.CheckSphere(TileBase.LocalToWorld(position, 0f), radius, NTDSettings.PhysicsValues.DefaultLayer | (checkPlayerColliders ? PhysicsValues.CollidesWithPlayerLayer : 0));
	}

	/// <summary>
	/// Determines whether a point local to the map is inside the map and free of static colliders.
	/// </summary>
	public static bool IsPointWalkableStaticSlow(Vector2 position, float radius) {
		if (!TileBase.Instance.bounds.Contains(position)) {
			return false;
		}
		if (PerfectSquareCollider.CheckCollider(position, radius)) {
			return false;
		}
		var cols = Physics.OverlapSphere(TileBase.LocalToWorld(position, 0f), radius, NTDSettings.PhysicsValues.DefaultLayer);
		foreach (var col in cols) {
			if (col.gameObject.isStatic) {
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Returns all walkable points from the player start.
	/// </summary>
	public static HashSet<Vector2> FloodFillWalkabilityFromPlayerStartSlow(bool findMapLoaders = true, bool findTargetFollowers = true) {
		var ret = new HashSet<Vector2>();
		var visited = new HashSet<Vector2>();
		var stack = new Stack<Vector2>();
		var start = (Vector2)TileBase.Instance.bounds.center;
		if (PlayerStart.Instance) {
			start = PlayerStart.Instance.GetPosition();
		}
		start.x = Mathf.Floor(start.x) + 0.5f;
		start.y = Mathf.Floor(start.y) + 0.5f;
		stack.Push(start);
		var startUnitList = new ZalvovexList<MonoBehaviour>();
		if (findTargetFollowers) {
			startUnitList.AddRange(GameObject.FindObjectsOfType(typeof(TargetFollower)) as TargetFollower[]);
			startUnitList.AddRange(GameObject.FindObjectsOfType(typeof(OrcSpawner)) as OrcSpawner[]);
		}
		foreach (var tf in startUnitList) {
			Vector2 local = TileBase.WorldToLocal(tf.transform.position);
			local.x = Mathf.Floor(local.x) + 0.5f;
			local.y = Mathf.Floor(local.y) + 0.5f;
			stack.Push(local);
		}
		var markers = GameObject.FindObjectsOfType<TargetMarker>();
		foreach (var marker in markers) {
			foreach (var t in marker.targets) {
				stack.Push(marker.RelativeToAbsolutePos(t));
			}
		}
		var mapLoaders = GameObject.FindObjectsOfType(typeof(EndOfMap)) as EndOfMap[];

		while (stack.Count > 0) {
			var current = stack.Pop();
			if (!visited.Contains(current)) {
				visited.Add(current);
				bool walkable = IsPointWalkableStaticSlow(current, 0.3f);
				if (walkable && findMapLoaders) {
					foreach (var loader in mapLoaders) {
						if (loader.IsInRadius(current)) {
							walkable = false;
							break;
						}
					}
				}
				if (walkable) {
					ret.Add(current);
					Vector2 d = current + new Vector2(0, -1);
					Vector2 u = current + new Vector2(0, 1);
					Vector2 l = current + new Vector2(-1, 0);
					Vector2 r = current + new Vector2(1, 0);
					stack.Push(d);
					stack.Push(u);
					stack.Push(l);
					stack.Push(r);
				}
			}
		}
		return ret;
	}

	/// <summary>
	/// Gets a random point in a (minRadius..maxRadius) distance from the position.
	/// </summary>
	/// <remarks>
	/// Tries 100 times to get a walkable position in the given radius. Gives up at the 100th try.
	/// </remarks>
	/// <param name="position">The origin of the random walkable point</param>
	/// <param name="minRadius">Minimum radius of the random point</param>
	/// <param name="maxRadius">Maximum radius of the random point</param>
	public static Vector2 GetRandomWalkablePointInRadius(Vector2 position, float minRadius, float maxRadius) {
		for (int i = 0; i < 100; i++) {
			var offs = UnityEngine.Random.insideUnitCircle * (maxRadius - minRadius);
			offs += offs.normalized * minRadius;
			var newPos = position + offs;
			if (NTDSettings.IsPointWalkable(newPos, NTDSettings.Instance.playerSettings.playerRadius) && NTDSettings.IsInLineOfSightNoCollider(position, newPos, false, true)) {
				return newPos;
			}
		}
		return position;
	}

	/// <summary>
	/// Casts a sphere downwards at the given position and reports the first collider hit.
	/// </summary>
	public static bool GetPointCollision(Vector2 position, float radius, out RaycastHit hit, bool checkPlayerColliders = true) {
		var start = TileBase.LocalToWorld(position, capsuleCastOffset);
		float dist = capsuleCastOffset * 2;
		return Physics.SphereCast(start, radius, Vector3.down, out hit, dist, NTDSettings.PhysicsValues.DefaultLayer | (checkPlayerColliders ? PhysicsValues.CollidesWithPlayerLayer : 0));
	}

	public static bool AreTilesNeighborsOrSame(Vector2 position1, Vector2 position2) {
		position1.x = Mathf.Floor(position1.x);
		position1.y = Mathf.Floor(position1.y);
		position2.x = Mathf.Floor(position2.x);
		position2.y = Mathf.Floor(position2.y);
		return (position1 - position2).sqrMagnitude <= 1;
	}

	/// <summary>
	/// Determines whether a point is in line of sight to another (no static colliders between them)
	/// </summary>
	public static bool IsInLineOfSightNoCollider(Vector2 start, Vector2 end, bool allowTargetColliderAtEnd = true, bool checkForPlayerColliders = false) {
		var startPos = TileBase.LocalToWorld(start, 0.01f);
		var endPos = TileBase.LocalToWorld(end, 0.01f);
		var dir = endPos - startPos;
		var hit = ZalvovexObjectPool<RaycastHit>.Get();
		if (!PerfectSquareCollider.InLineOfSight(start, end)) {
			return false;
		}
		bool ret = false;
		if (Physics.Raycast(startPos, dir, out hit, dir.magnitude, NTDSettings.PhysicsValues.DefaultLayer | (checkForPlayerColliders ? PhysicsValues.CollidesWithPlayerLayer : 0))) {
			if (allowTargetColliderAtEnd) {
				if (Vector2.Distance(TileBase.WorldToLocal(hit.collider.gameObject.transform.position), end) < 0.01f) {
					ret = true;
				} else {
					var hitable = hit.collider.gameObject.GetComponent<Hitable>();
					if (hitable && Vector2.Distance(hitable.lastPos, end) < 0.01f) {
						ret = true;
					}
				}
			}
		} else {
			ret = true;
		}
		ZalvovexObjectPool<RaycastHit>.Put(hit);
		return ret;
	}

	/// <summary>
	/// Finds closest position of an object if there would be an object between the two points
	/// </summary>
	/// <returns>The closest walkable point.</returns>
	/// <param name="from">Local position the object is trying to travel from.</param>
	/// <param name="to">Local position the object is trying to travel towards.</param>
	/// <param name="distance">Distance between objects.</param>
	public static Vector2 FindClosestWalkablePoint(Vector2 from, Vector2 to, float distance) {
		Vector3 fromPos = TileBase.LocalToWorld(from, 0f);
		Vector3 toPos = TileBase.LocalToWorld(to, 0f);
		Vector3 dir = (toPos - fromPos).normalized;
		RaycastHit hit;
		if (Physics.Raycast(fromPos, dir, out hit, Vector3.Distance(fromPos, toPos), NTDSettings.PhysicsValues.DefaultLayer | NTDSettings.PhysicsValues.CollidesWithPlayerLayer)) {
			Vector3 current = hit.point;
			var distancePoint = current - fromPos;
			if (distancePoint.sqrMagnitude < ZalvovexMath.Sqr(distance)) {
				return from;
			} else {
				return TileBase.WorldToLocal(fromPos + (distancePoint.magnitude - distance) * distancePoint.normalized);
			}
		}
		return to;
	}
	#endregion

	protected void Awake() {
		if (Persistence.Instance == null) {
			GameObject.Instantiate(persistentObj);
		}
	}

	public bool drawUI {
		get {
			return false;
		}
		set {
			// do nothing
		}
	}

	public Persistence persistentObj;

	public AudioClip buttonSound;

	[GameVar(true, "")] public float buttonSoundVolume;

	[GameVar(true, "")] public float bgMusicVolume;

	public PlayerSettings playerSettings;
	public TowerSettings towerSettings;
	public SeekerSettings seekerSettings;
	public ExportSettings exportSettings;

	public GameObject dynamicGUIElementsBack;
	public GameObject dynamicGUIElementsFront;
	public NGUISpeechBubble speechBubble;
	public NGUISpeechBubble tutorialBubble;
	public GameObject shadow;
	public UIFont font;
	public GameObject buttonKey;

	[GameVar(true, "")] public int gemsOnFacebookShare;

	[GameVar(true, "")] public float activeButtonTweenScale = 1.05f;

	[GameVar(true, "")] public int facebookShareInterval = 43200;

	protected void Start() {
		// init map name for game analytics
		if (TileBase.Instance) {
			#if (UNITY_ANDROID || UNITY_IPHONE)
			var savename = "MarvinTutorial";
			var idx = ZalvovexUtils.Singleton<DataLocal>.Instance.lastSelectedMap;
			if (idx >= 0 && idx < ZalvovexUtils.Singleton<DataLocal>.Instance.mapsInfo.Length) {
				savename = ZalvovexUtils.Singleton<DataLocal>.Instance.mapsInfo[idx].savename;
			}
			AnalyticsTweak.StartSessionWithArea(SvnRevision.GetRevision(), savename);
			#endif
		}
		GA.SettingsGA.Build = gameVersion.ToString();
		if (TileBase.Instance) {
			GA.SettingsGA.SetCustomArea(TileBase.Instance.saveName);
			AdManager.Instance.TryShowMapStartAd();
		}
		if (!seekerSettings.localAvoidanceEnabled) {
			var rvo = GameObject.FindObjectOfType(typeof(RVOSimulator)) as RVOSimulator;
			if (rvo) {
				rvo.enabled = false;
			}
		}
	}

	public static void ButtonPressFeedback(bool vibrate = true, bool sound = true) {
		if (vibrate) {
			ZalvovexInput.Instance.ForceFeedback(NTDSettings.Instance.playerSettings.buttonVibrateTime);
		}
		if (sound) {
			NGUITools.PlaySound(NTDSettings.Instance.buttonSound, NTDSettings.Instance.buttonSoundVolume);
		}
	}

	[System.Serializable]
	[GameVar.GameVarHolder]
	public class PlayerSettings {
		[GameVar(true, "Player move speed (m/s)")]	public float playerSpeed;

		[GameVar(true, "Player collider radius (m)")] public float playerRadius;

		[GameVar(false, "")] public float maxMovementSlope;

		[GameVar(false, "")] public float playerSlopeSlideSpeed;

		[GameVar(true, "Radius for collecting items (m)\nThis is the base value, without the 2x multiplier of magnet!")]	public float collectionRadius = 0.5f;

		[GameVar(false, "")] public float continueCostMultiplier = 40f;

		[GameVar(true, "Time when the player is invulnerable after continuing")] public float continueInvulnerabilityTime = 1f;

		[GameVar(true, "How many seconds after the player's death for the next life")] public float continueTimer = 5f;

		[GameVar(true, "")] public float orcHealRadius = 4f;

		[GameVar(true, "")] public float scoreDisplayCountdownTime = 2;

		[GameVar(true, "Vibrate time for each button press in menu screens (s)")] public float buttonVibrateTime = 0.05f;

		[GameVar(true, "")] public float musicFadeTimeOnSound = 0.2f;

		// the minimum value the damage can multiply with
		[GameVar(true, "")] public float minDamageMultiplier = 0.75f;

		// the maximum value the damage can multiply with
		[GameVar(true, "")] public float maxDamageMultiplier = 1.5f;

		//Whether or not to save data on ending a level, or to wait until the mission is complete
		[GameVar(true, "")] public bool saveEverythingOnPickup = true;

		[GameVar(true, "")] public bool storeAlwaysAvailable = true;

		[GameVar(true, "")] public float tutorialSpriteBlinkTime = 0.3f;

		[GameVar(true, "")] public string gamewebsite = "http://game-website.example";
	}

	[System.Serializable]
	[GameVar.GameVarHolder]
	public class TowerSettings {
		// not used for now
		[GameVar(false, "")] public int trajectorySegmentsCount;

		[GameVar(false, "")] public float oneTimeTrajectorySpeed = 3;

		// a lerped value between 0 and 1
		[GameVar(true, "If a flyng object goes from a small size to a bigger one, how many times bigger should it be at its final size")] public float scaleWithTrajectoryStartScale = 0.1f;
	}

	[System.Serializable]
	[GameVar.GameVarHolder]
	public class SeekerSettings {
		[GameVar(false, "")] public bool localAvoidanceStaticObstacles;
		
		[GameVar(false, "")] public bool optimizeIfInLOS;

		public bool scanCutCorners = true;

		[GameVar(false, "")] public float pickNextWaypointDist = 2;

		[GameVar(false, "")] public float endReachedDistance = 0.2f;

		[GameVar(false, "")] public bool useFunnelModifier = true;

		[GameVar(false, "")] public float simpleSmoothModifierOffset = 0.2f;

		[GameVar(false, "")] public int simpleSmoothModifierIterations = 4;

		[GameVar(false, "")] public bool useNTDSmoother = true;

		[GameVar(false, "")] public float randomWallOffset = 0.5f;

		[GameVar(false, "")] public float addWallOffset = 0.2f;

		[GameVar(false, "")] public float randomTurnOffset = 1;

		[GameVar(false, "")] public float cornerSmoothingDistance = 0.2f;

		[GameVar(false, "")] public int cornerSegments = 10;

		[GameVar(false, "")] public bool randomPathModifier = true;

		[GameVar(false, "")] public float randomPathAddDistance = 0.05f;

		[GameVar(true, "Enable automatic local avoidance for orc units")] public bool localAvoidanceEnabled = true;

		[GameVar(false, "")] public float localAvoidanceTimeHorizon = 0.5f;

		[GameVar(false, "")] public float localAvoidanceNeighborDist = 1.0f;

		[GameVar(false, "")] public int localAvoidanceMaxNeighbors = 10;

		[GameVar(false, "")] public float localAvoidanceRadius = 2;

		[GameVar(true, "Disables local avoidance if the velocity drops below this value (m/s)")] public float disableLocalAvoidanceAtVelocity = 0.3f;

		[GameVar(false, "")]
		public float disableLocalAvoidanceAtVelocityTime = 0.5f;
	}

	[System.Serializable]
	public class ExportSettings {
	}
}
