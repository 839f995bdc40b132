/*
 * Implements a gate that the player toggles once by standing near it while holding enough of a key
 * resource. RareUpdate tests nearness to the gate square or to any TargetMarker target, shows
 * floating hints and calls ToggleOnce when the keys suffice. ToggleOnce opens a gate that starts
 * closed or closes one that starts open. Open and Close switch the collider, refresh pathfinding
 * over its bounds, set the animator flag and run HideRenderer to fade a material copy and move
 * moveObject.
 */
using UnityEngine;
using System.Collections;
using static DetatchedSerialization;

[RequireComponent(typeof(TargetMarker))]
public class Gate : RareUpdateable
{
	public Collider gateCollider;
	public GameObject model;
	
	[ResourcePopup.PopUp]
	public string keyResource;
	
	public DetachedFloat requiredKeys = 0f;
	public DetachedBool eatKeys = false;
	public float toggleRadius = 3f;
	/// <summary>
	/// Resource identifier resolved from keyResource in Awake; every key query uses it.
	/// </summary>
	int keyCode;
	/// <summary>
	/// Set only in Start and ToggleOnce, so the gate toggles at most once per life.
	/// </summary>
	bool toggled = false;
	bool open = false;
	
	[System.NonSerialized]
	public bool playerClose = false;
	
	Vector2 pos2;
	TargetMarker marker;
	
	public DetachedBool startsClosed = true;
	
	const string AnimatorOpen = "open";
	public Animator gateAnimator;

	public MeshRenderer rendererToHide;

	[GameVar(doExport: false)]
	public float hideTime = 1;

	public GameObject moveObject;
	/// <summary>
	/// Set in Awake; the fully hidden height is moveObjectStartY minus the world-space top of the
	/// renderer bounds.
	/// </summary>
	float moveObjectStartY = 0;
	float moveObjectHeight = 1;

	Material hideMaterial;

	[GameVar(doExport: false)]
	public bool showMissingKeys = true;
	
	public AudioClip toggleSound;
	
	public GameObject closedSprite;
	public GameObject openSprite;
	
	[GameVar(false, "")]
	public float playerScorePerKey = 100;
	
	protected override void RareUpdate ()
	{
		if(currentUpdateMode == UpdateMode.Normal)
		{
			UpdateSprite();
			
			bool closeByX = false;
			bool closeByTag = false;
			
			bool gotKeys = GotKeys();
			
			if(ZalvovexMath.SquareContainsPointCentered(PlayerMover.GetPlayerHitable().lastPos, toggleRadius, pos2))
			{
				closeByX = true;
			}
			
			for(int i=0; i<marker.targets.Count; i++)
			{
				if(ZalvovexMath.SquareContainsPointCentered(PlayerMover.GetPlayerHitable().lastPos, 1, marker.targets[i]))
				{
					closeByTag = true;
					break;
				}
			}
			
			if(closeByX || closeByTag)
			{
				// With targets present, hints and toggling need the player within one unit of a
				// target, and being near the gate square only sets playerClose; with no targets,
				// being near the gate is enough.
				bool goodTag = marker.targets.Count == 0 || closeByTag;
				
				// Not enough keys: the "Need" text shows the missing count rounded, so 2.6 missing
				// shows 3.
				if(!gotKeys && !toggled)
				{
					if(!playerClose && goodTag && !toggled)
					{
						int missingKeys = Mathf.RoundToInt(MissingKeys());
						ZalvovexUtils.Singleton<NGUIFloatingTextManager>.Instance.CreateFloatingText("Need " + missingKeys + "x #key");
					}
				}
				else
				{
					// Toggled but not open happens only for a gate that started open and was
					// closed, which then shows "Sealed".
					if (!open && toggled)
					{
						if(!playerClose)
						{
							ZalvovexUtils.Singleton<NGUIFloatingTextManager>.Instance.CreateFloatingText("Sealed");
						}
					}
					else
					{
						if(!toggled && gotKeys && goodTag)
						{
							ToggleOnce();
						}
					}
				}
				
				playerClose = true;
			}
			else
			{
				playerClose = false;
			}
		}
	}
	
	
	public void OnDrawGizmosSelected()
	{
		TargetMarker marker = GetComponent<TargetMarker>();
		if(marker.targets.Count == 0)
		{
			Gizmos.DrawWireSphere(transform.position, toggleRadius);
		}
	}

	void Awake()
	{
		keyCode = ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResourceType(keyResource).identifier;
		marker = GetComponent<TargetMarker>();
		
		if (rendererToHide)
		{
			// Material copy, so alpha fades affect only this gate and not other renderers sharing
			// the asset.
			hideMaterial = new Material(rendererToHide.sharedMaterial);
			rendererToHide.sharedMaterial = hideMaterial;
		}

		if (moveObject)
		{
			moveObjectStartY = moveObject.transform.position.y;
			moveObjectHeight = moveObject.renderer.bounds.max.y;
		}
	}

	void Start() 
	{
		toggled = false;
		open = false;
		if (gateAnimator)
			gateAnimator.SetBool(AnimatorOpen, open);
		// pos2 is fixed here, so moving the gate later does not move its trigger area.
		pos2 = TileBase.WorldToLocal(transform.position);
		if (!startsClosed)
		{
			// Starting open is applied instantly, so no fade plays at load.
			Open (true);
		}
		UpdateSprite();
	}
	
	void UpdateGraph()
	{
		// Rescans the pathfinding graphs over the collider bounds, so callers switch the collider
		// before calling this.
		AstarPath.active.UpdateGraphs(gateCollider.bounds);
	}

	/// <summary>
	/// Does nothing when already open; Close likewise does nothing when already closed.
	/// </summary>
	public void Open(bool instant = false)
	{
		if (!open)
		{
			open = true;
			gateCollider.enabled = false;
			UpdateGraph();
			if (gateAnimator)
				gateAnimator.SetBool(AnimatorOpen, open);
			StartCoroutine(HideRenderer(true, instant));
		}
	}
	
	public void Close()
	{
		if (open)
		{
			open = false;
			gateCollider.enabled = true;
			UpdateGraph();
			if (gateAnimator)
				gateAnimator.SetBool(AnimatorOpen, open);
			StartCoroutine(HideRenderer(false));
		}
	}

	public IEnumerator HideRenderer(bool reverse, bool instant = false)
	{
		if (rendererToHide || moveObject)
		{
			if (rendererToHide)
				rendererToHide.enabled = true;
			if (moveObject)
				moveObject.SetActive(true);
			// Instant mode moves start back by hideTime, so the loop is skipped and only the final
			// values below are applied.
			var start = ZalvovexTime.time;
			if (instant)
				start = ZalvovexTime.time - hideTime;
			while(ZalvovexTime.time < start + hideTime)
			{
				// The ratio runs from 0 to 1 over hideTime and is flipped when opening, so alpha
				// falls to 0 and moveObject sinks; halfway gives alpha 0.5 and half the drop.
				float ratio = ZalvovexMath.GetTimeRatio(start, hideTime);
				ratio = Mathf.Clamp01(ratio);
				if (reverse)
					ratio = 1 - ratio;
				if (rendererToHide)
					hideMaterial.color = new Color(hideMaterial.color.r, hideMaterial.color.g, hideMaterial.color.b, ratio);
				if (moveObject)
					moveObject.transform.position = TileBase.WorldToWorld(moveObject.transform.position, Mathf.Lerp(moveObjectStartY, moveObjectStartY - moveObjectHeight, 1-ratio));
				yield return null;
			}

			float end = reverse ? 0 : 1;
			if (rendererToHide)
				hideMaterial.color = new Color(hideMaterial.color.r, hideMaterial.color.g, hideMaterial.color.b, end);
			if (moveObject)
				moveObject.transform.position = TileBase.WorldToWorld(moveObject.transform.position, Mathf.Lerp(moveObjectStartY, moveObjectStartY - moveObjectHeight, 1-end));

			// After opening, the renderer and moveObject are switched off; closing switches them
			// on again before its fade.
			if (reverse)
			{
				if (rendererToHide)
					rendererToHide.enabled = false;
				if (moveObject)
					moveObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Clamped at zero, so 3 required and 5 held gives 0; GotKeys compares this float exactly with
	/// zero.
	/// </summary>
	public float MissingKeys()
	{
		float current = ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResource(keyCode);
		
		return Mathf.Max(requiredKeys - current, 0);
	}
	
	public bool GotKeys()
	{
		return MissingKeys() == 0;
	}
	
	public void ToggleOnce()
	{
		if(toggled)
		{
			return;
		}
		
		if(!GotKeys())
		{
			return;
		}
		
		// Keys are consumed only with eatKeys, but the reward is always playerScorePerKey times
		// requiredKeys, for example 100 × 3 = 300.
		if(eatKeys)
		{
			ZalvovexUtils.Singleton<ResourceManager>.Instance.UseResource(keyCode, requiredKeys);
		}
		
		toggled = true;

		ZalvovexUtils.Singleton<RewardManager>.Instance.AddReward(playerScorePerKey * requiredKeys, RewardManager.ScoreType.pickupScore);		
		
		// Inverts the starting state; opening here uses the timed fade.
		if(startsClosed)
		{
			Open (false);
		}
		else
		{
			Close();
		}
		
		GetComponent<AudioController>().PlayOnce (toggleSound);
	}
	
	void UpdateSprite()
	{
		// Both sprites hide once the gate is toggled or open; otherwise the closed sprite shows
		// while keys are missing and the open sprite shows once they suffice.
		if(toggled || open)
		{
			ZalvovexUtils.SetActive(closedSprite.gameObject, false);
			ZalvovexUtils.SetActive(openSprite.gameObject, false);
		}
		else
		{
			bool gotKeys = GotKeys();
			ZalvovexUtils.SetActive(closedSprite.gameObject, !gotKeys);
			ZalvovexUtils.SetActive(openSprite.gameObject, gotKeys);
		}
	}

}
