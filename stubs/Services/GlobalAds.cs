// Stand-in for the ad plugin (GlobalInterstitialManager, GlobalBannerManager, BannerAdPlacement): keeps what it is asked to cache, show or hide, shows nothing.
using System.Collections.Generic;

public enum BannerAdPlacement
{
	TopLeft
}

public class GlobalInterstitialManager : ShmUtils.Singleton<GlobalInterstitialManager>
{
	public List<string> cached = new List<string>();
	public List<string> shown = new List<string>();

	public void Enable()
	{
	}

	public void Cache(string name)
	{
		cached.Add(name);
	}

	public void Show(string name)
	{
		shown.Add(name);
	}
}

public class GlobalBannerManager : ShmUtils.Singleton<GlobalBannerManager>
{
	public BannerAdPlacement placement;
	public bool bannerActive;

	public void ActivateBanner()
	{
		bannerActive = true;
	}

	public void DisableBanner()
	{
		bannerActive = false;
	}

	public bool IsAdDisplayed()
	{
		return false;
	}
}
