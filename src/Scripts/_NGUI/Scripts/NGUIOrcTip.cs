/*
 * Shows one short tip at a time in a holder, triggered by player resource changes and capped per
 * tip kind by counters saved through SavedValue. OnPlayerResourceChange picks a tip, DisplayTip
 * puts it into the single tip slot, and TipDisplayRoutine shows it, plays a sound, hides it and
 * frees the slot. Resource listeners are added at Start and removed in OnDisable.
 */
using UnityEngine;
using System.Collections;

public class NGUIOrcTip : ZalvovexUtils.Singleton<NGUIOrcTip>, ResourceManager.Listener
{
	private static SavedValue.Int lowHPDisplayCount = new SavedValue.Int("NGUIOrcTip/lowHPDisplayCount", 0);
	private static SavedValue.Int gemDisplayCount = new SavedValue.Int("NGUIOrcTip/gemDisplayCount", 0);
	private static SavedValue.Int goldDisplayCount = new SavedValue.Int("NGUIOrcTip/goldDisplayCount", 0);
	private static SavedValue.Int grenadeDisplayCount = new SavedValue.Int("NGUIOrcTip/grenadeDisplayCount", 0);
	
	public GameObject holder;
	public UILabel label;
	
	[GameVar(true, "")]
	[Multiline]
	public string lowHPTip;
	[GameVar(true, "")]
	[Multiline]
	public string gemTip;
	[GameVar(true, "")]
	[Multiline]
	public string goldTip;
	
	public Item grenadeItem;
	[GameVar(true, "")]
	[Multiline]
	public string grenadeTip;
	
	[GameVar(true, "")]
	public float tipDisplayTime = 5f;
	[GameVar(true, "")]
	public int tipDisplayCount = 5;
	[GameVar(true, "")]
	public float lowHPLevel = 20f;
	[GameVar(true, "")]
	public int minGemCount = 4;
	[GameVar(true, "")]
	public int minGoldCount = 600;
	
	/// <summary>
	/// The single pending tip; null means the slot is free. DisplayTip sets it and
	/// TipDisplayRoutine clears it.
	/// </summary>
	private string tip;
	
	/// <summary>
	/// Refuses while paused, when there is no TileBase instance, on maps below index 2, or when a
	/// tip is already pending. It returns true only when the tip was queued, which is what callers
	/// count.
	/// </summary>
	public static bool DisplayTip(string tip)
	{
		if(ZalvovexTime.paused || !ZalvovexUtils.Singleton<TileBase>.Instance || ZalvovexUtils.Singleton<MapManager>.Instance.currentMap < 2)
		{
			return false;
		}
		if(ZalvovexUtils.Singleton<NGUIOrcTip>.Instance && ZalvovexUtils.Singleton<NGUIOrcTip>.Instance.tip == null)
		{
			ZalvovexUtils.Singleton<NGUIOrcTip>.Instance.tip = tip;
			return true;
		}
		return false;	
	}
	
	public void OnSaveLoaded()
	{
		lowHPDisplayCount.Load();
		gemDisplayCount.Load();
		goldDisplayCount.Load();
		grenadeDisplayCount.Load();
	}
	
	public static void ResetCounts()
	{
		lowHPDisplayCount.value = 0;
		gemDisplayCount.value = 0;
		goldDisplayCount.value = 0;
		grenadeDisplayCount.value = 0;
	}
	
	void Start()
	{
		ZalvovexUtils.Singleton<ResourceManager>.Instance.RegisterListener(this, ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResourceType("HP").identifier);
		ZalvovexUtils.Singleton<ResourceManager>.Instance.RegisterListener(this, ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResourceType("gem").identifier);
		ZalvovexUtils.Singleton<ResourceManager>.Instance.RegisterListener(this, ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResourceType("gold").identifier);
		
		// The routine runs on the NTDSettings instance, so its lifetime follows that object rather
		// than this one.
		ZalvovexUtils.Singleton<NTDSettings>.Instance.StartCoroutine(TipDisplayRoutine());
	}
	
	void OnDisable()
	{
		if(Application.isPlaying && ZalvovexUtils.Singleton<ResourceManager>.Instance)
		{
			ZalvovexUtils.Singleton<ResourceManager>.Instance.UnRegisterListener(this, ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResourceType("HP").identifier);
			ZalvovexUtils.Singleton<ResourceManager>.Instance.UnRegisterListener(this, ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResourceType("gem").identifier);
			ZalvovexUtils.Singleton<ResourceManager>.Instance.UnRegisterListener(this, ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResourceType("gold").identifier);
		}
	}
	
	private IEnumerator TipDisplayRoutine()
	{
		holder.gameObject.SetActive(false);
		
		yield return null;
		yield return null;
		
		while (true)
		{
			while(tip == null)
			{
				yield return null;
			}
			
			holder.gameObject.SetActive(true);
			
			label.text = tip;
			
			OrcSargeant sarge = OrcSargeant.Instance;
			if(sarge)
			{
				AudioClip clip = sarge.GetSound();
				if(clip)
				{
					NGUITools.PlaySound(clip);
				}
			}
			
			yield return new WaitForSeconds(tipDisplayTime);
			holder.gameObject.SetActive(false);
			// Keeps the slot busy for a second tipDisplayTime after hiding. With the default 5
			// seconds, a new tip can start no sooner than 10 seconds after the last one started.
			yield return new WaitForSeconds(tipDisplayTime);
			tip = null;
		}
	}
	
	public void OnPlayerResourceChange(int name, float delta, float newAmount)
	{
		// The else-if chain runs at most one branch per change. A branch is skipped once its
		// counter reaches its limit, so a later branch for the same resource can take over.
		if(lowHPDisplayCount < tipDisplayCount && name == ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResourceType("HP").identifier)
		{
			// Fires on damage that leaves HP above 0 and at or below lowHPLevel, for example 25
			// dropping to 18 with the default of 20.
			if(delta < 0 && newAmount > 0 && newAmount <= lowHPLevel && DisplayTip(lowHPTip))
			{
				lowHPDisplayCount.value++;
			}
		}
		else if(gemDisplayCount < tipDisplayCount && name == ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResourceType("gem").identifier)
		{
			if(delta > 0 && newAmount > minGemCount && DisplayTip(gemTip))
			{
				gemDisplayCount.value++;
			}
		}
		else if(goldDisplayCount < 1 && name == ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResourceType("gold").identifier)
		{
			if(delta > 0 && newAmount > minGoldCount && DisplayTip(goldTip))
			{
				goldDisplayCount.value++;
			}
		}
		else if(grenadeDisplayCount < 1 && name == ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResourceType("gold").identifier)
		{
			// This branch is also keyed to gold, so it is reached only after the gold tip has been
			// counted. It then fires when gold rises above the grenade item's price.
			if(delta > 0 && newAmount > grenadeItem.price && DisplayTip(grenadeTip))
			{
				grenadeDisplayCount.value++;
			}
		}
	}
}
