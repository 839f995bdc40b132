/*
 * Singleton holding share and like settings marked GameVar, with sharing reported unsupported:
 * facebookSupported returns false and ShareGameAd immediately calls back with false. OpenLikeURL
 * opens likeURL and records an analytics action.
 */
using UnityEngine;

public class ZalvovexFacebookManager : ShmUtils.Singleton<ZalvovexFacebookManager>
{
	[GameVar(true)]
	public string sharedURL;
	[GameVar(true)]
	public string sharedImage;
	[GameVar(true)]
	public string sharedName;
	
	[GameVar(true)]
	public string likeURL;

	public void OnCheatGUI()
	{
		GUILayout.Label("Facebook disabled");
		if (GUILayout.Button("open like url")) OpenLikeURL();
	}
	
	static public bool facebookSupported
	{
		get 
		{
			return false;
		}
	}
	

	
	public void OpenLikeURL()
	{
		Application.OpenURL(likeURL);
		ShmAnalytics.GAAction("openLikeURL");
	}
	
	
    public delegate void Callback(bool success);

    public void ShareGameAd(Callback callback, string message = null)
    {
        callback(false);
    }
}
