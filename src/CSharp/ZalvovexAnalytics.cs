/*
 * Queues gameplay events as string dictionaries and posts them in batches to baseURL, and also
 * downloads game variables and checks and submits promo codes. Action and ForceAction build a
 * dictionary. ActionDict stamps it with time, session, version, position and map, then adds it to
 * the static collectedData list. UpdateLoop, started from Start, periodically turns pending
 * pickups into events, then compresses and encrypts the whole batch into one form post; a failed
 * post switches sending off. SubmitPromo only contacts the server after CheckPromo has set
 * hasPromo, and log messages enter the queue through the logCallbacks list that OnEnable
 * registers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ZalvovexAnalytics : ZalvovexUtils.Singleton<ZalvovexAnalytics> {

	/// <summary>
	/// Raw name/count pairs recorded since the last UpdateLoop pass; they are static, so every
	/// instance shares them.
	/// </summary>
	private static ZalvovexList<KeyValuePair<string, float>> collectablePickups = 
		new ZalvovexList<KeyValuePair<string, float>>();

	/// <summary>
	/// Event dictionaries waiting for the next batch post; UpdateLoop hands each one to PutDataDict
	/// once it is serialized, so a queued dictionary must not be used elsewhere.
	/// </summary>
	private static ZalvovexList<Dictionary<string, string>> collectedData = 
		new ZalvovexList<Dictionary<string, string>>();

	public const string storedAnalyticsKey = "ZalvovexAnalytics/storedAnalytics";
	
	[GameVar(false)]
	public string baseURL;
	
	[GameVar(false)]
	public string writeKey;
	
	[GameVar(false)] 
	public string gameID;
	
	[GameVar(true)]
	public float updateWaitTime = 30f;

	[GameVar(true)] 
	public float breadCrumbTimeDiff = 20.0f;
	

	[GameVar(true)]
	public bool sendZalvovexAnalytics;

	public readonly string readKey = "";

	/// <summary>
	/// Starting at negative infinity makes the first log message always pass the throttle in
	/// LogCallbackZalvovex.
	/// </summary>
	private float lastLogSend = Mathf.NegativeInfinity;
	private const float logSendFrequency = 30.0f;

	/// <summary>
	/// LogCallback calls each handler in this list, so several listeners can share the one hook
	/// that Application.RegisterLogCallback provides.
	/// </summary>
	public static ZalvovexList<Application.LogCallback> logCallbacks = 
		new ZalvovexList<Application.LogCallback>();
		
	public static Dictionary<string, string> GetDataDict() {
		return ZalvovexObjectPool<Dictionary<string, string>>.Get();
	}
	
	public static void PutDataDict(Dictionary<string, string> dict) {
		ZalvovexDictionaryPool<string, string>.Put(dict);
	}

	/// <summary>
	/// UpdateLoop later sums the counts by name, so calls with ("coin", 1) and ("coin", 2) in one
	/// interval become a single event with amount 3.
	/// </summary>
	public void AddCollectablePickup(string name, float count) {
		if(!sendZalvovexAnalytics) {
			return;
		}
		
		collectablePickups.Add(new KeyValuePair<string, float>(name, count));
	}

	/// <summary>
	/// The player's position is attached only when a TileBase singleton and a player with a
	/// transform both exist; otherwise the event is sent without a position.
	/// </summary>
	public static void GAAction(string action) {
		if(ZalvovexUtils.Singleton<TileBase>.Instance
				&& PlayerMover.GetPlayerHitable()
				&& PlayerMover.GetPlayerHitable().cachedTransform) {

			GA.API.Design.NewEvent(action, PlayerMover.GetPlayerHitable().cachedTransform.position);
		} else {
			GA.API.Design.NewEvent(action);
		}
	}

	public static void GABusinessAction(string eventName, string currency, int amount) {
		GA.API.Business.NewEvent(eventName, currency, amount);
	}

	public static void GAAction(string action, float val) {
		if(ZalvovexUtils.Singleton<TileBase>.Instance
				&& PlayerMover.GetPlayerHitable()
				&& PlayerMover.GetPlayerHitable().cachedTransform) {
			GA.API.Design.NewEvent(action, val, PlayerMover.GetPlayerHitable().cachedTransform.position);
		} else {
			GA.API.Design.NewEvent(action, val);
		}
	}


	/// <summary>
	/// Sends nothing while sendZalvovexAnalytics is false. Keys and values come in pairs, and each
	/// value is stored through ToString, so the int 3 becomes "3".
	/// </summary>
	public void Action(string action, string t1 = null, object val1 = null,
			string t2 = null, object val2 = null, string t3 = null, object val3 = null,
			string t4 = null, object val4 = null, string t5 = null, object val5 = null) {

		Action(action, false, t1, val1, t2, val2, t3, val3, t4, val4, t5, val5);
	}

	/**
	 * Always sends the event, even if zalvovexAnalytics is turned off
	 */
	public void ForceAction(string action, string t1 = null, object val1 = null,
			string t2 = null, object val2 = null, string t3 = null, object val3 = null,
			string t4 = null, object val4 = null, string t5 = null, object val5 = null) {

		Action(action, true, t1, val1, t2, val2, t3, val3, t4, val4, t5, val5);
	}

	private void Action(string action, bool force, string t1, object val1, string t2, object val2,
			string t3, object val3, string t4, object val4, string t5, object val5) {

		// A dictionary is fetched only when t1 is set, so pairs are filled starting from t1; with
		// no pairs ActionDict fetches its own.
		Dictionary<string, string> data = null;
		if(t1 != null) {
			data = GetDataDict();
			data.Add(t1, val1.ToString());
		}

		if(t2 != null) {
			data.Add(t2, val2.ToString());
		}

		if(t3 != null) {
			data.Add(t3, val3.ToString());
		}

		if(t4 != null) {
			data.Add(t4, val4.ToString());
		}

		if(t5 != null) {
			data.Add(t5, val5.ToString());
		}

		ActionDict(action, data, force);
	}

	private void ActionDict(string action, Dictionary<string, string> data, bool force) {
		// The force flag is how ForceAction gets past the on/off switch.
		if(!sendZalvovexAnalytics && !force) {
			return;
		}
		
		if(data == null) {
			data = GetDataDict();
		}
		
		// These keys are added with Add, so a caller key such as action or map throws
		// ArgumentException here.
		data.Add("utcTime", ZalvovexTime.realWorldUtcTime.ToString());
		data.Add("action", action);
		data.Add("session", PlayerStatisticsManager.startupCount.ToString());
		data.Add("version", NTDSettings.gameVersion.ToString());
		
		// Position is floored: a lastPos of (3.7, -0.2) gives posX 3 and posY -1.
		if(ZalvovexUtils.Singleton<TileBase>.Instance && PlayerMover.GetPlayerHitable()) {
			Vector2 playerPos = PlayerMover.GetPlayerHitable().lastPos;
			data.Add("posX", Mathf.FloorToInt(playerPos.x).ToString());
			data.Add("posY", Mathf.FloorToInt(playerPos.y).ToString());
		}
		
		// With no TileBase loaded, the map is recorded as menu.
		data.Add("map", ZalvovexUtils.Singleton<TileBase>.Instance ? 
				ZalvovexUtils.Singleton<TileBase>.Instance.saveName : "menu");

		if(!string.IsNullOrEmpty(gameID)) {
			data.Add("gameID", gameID);
		}

		collectedData.Add(data);
	}
	

	private void Start() {
		StartCoroutine(UpdateLoop());
		StartCoroutine(BreadCrumbs());
		StartCoroutine(CheckPromo());
	}

	private IEnumerator BreadCrumbs() {
		// The wait object is built once, so changing breadCrumbTimeDiff later does not affect a
		// loop that is already running.
		YieldInstruction wait = new WaitForSeconds(breadCrumbTimeDiff);

		// Breadcrumbs are emitted only if a TileBase exists at start, and the loop ends for good
		// once sending is switched off, for example after a failed upload.
		if(!ZalvovexUtils.Singleton<TileBase>.Instance) {
			yield break;
		}

		while(sendZalvovexAnalytics) {
			yield return wait;

			Action("breadCrumb");
		}
	}

	private IEnumerator UpdateLoop() {
		PreciseTimer pt = new PreciseTimer(this);

		Dictionary<string, float> pickups = new Dictionary<string, float>();

		yield return null;

		while(true) {
			// updateWaitTime is read on every pass, so a change takes effect at the next wait.
			yield return pt.WaitForSeconds(updateWaitTime);
			
			for(int i=0; i<collectablePickups.Count; i++) {
				if(pickups.ContainsKey(collectablePickups[i].Key)) {
					pickups[collectablePickups[i].Key] += collectablePickups[i].Value;
				} else {
					pickups.Add(collectablePickups[i].Key, collectablePickups[i].Value);
				}
			}
			collectablePickups.Clear();

			// Pickup events go through Action, so they land in collectedData before the check
			// below and are sent in the same pass.
			foreach(var kvp in pickups) {
				Action("collectablePickupBundle", "type", kvp.Key, "amount", kvp.Value);
			}

			pickups.Clear();

			if(collectedData.Count > 0) {
				WWWForm form = new WWWForm();
				AddDeviceData(form);
				
				// The batch is turned into JSON, compressed, then encrypted, and sent as one
				// field; DownloadGameVars and SubmitPromo reverse this order for server replies.
				form.AddField("jsonData", 
						PlayerPrefsEnc.Instance.GetCrypt().EncryptString(
						ZalvovexUtils.CompressString(ZalvovexUtils.ListToJson(collectedData))));

				form.AddField("action", "json");

				// The list is emptied before the request completes, so events queued during the
				// upload go into the next batch and a failed post does not resend this one.
				for(int i=0; i<collectedData.Count; i++) {
					PutDataDict(collectedData[i]);
				}
			
				collectedData.Clear();
				
				WWW www = new WWW(baseURL, form);
				yield return www;
				
				if(www.error != null) {
					// After an error, Action events are dropped, but ForceAction events still
					// queue and are posted on later passes.
					sendZalvovexAnalytics = false;
				}
			}
		}
	}

	/// <summary>
	/// Maps the runtime platform to a short label and appends a dash and NTDSettings.buildPlatform;
	/// a platform not listed falls back to its enum name.
	/// </summary>
	public static string GetBuildPlatform() {
		RuntimePlatform test = Application.platform;

		string platform = null;

		if(test == RuntimePlatform.WindowsEditor
				|| test == RuntimePlatform.OSXEditor) {
			platform = "Editor";
		} else if(test == RuntimePlatform.OSXWebPlayer
				|| test == RuntimePlatform.WindowsWebPlayer)
		{
			platform = "WebPlayer";
		}

		else if(test == RuntimePlatform.IPhonePlayer) {
			platform = "iOS";
		}
		
		else if(test == RuntimePlatform.Android) {
			platform = "Android";
		}

		else if(test == RuntimePlatform.BB10Player) {
			platform = "BlackBerry";
		}
		
		else if(test == RuntimePlatform.FlashPlayer) {
			platform = "Flash";
		}

		else if(test == RuntimePlatform.MetroPlayerARM) {
			platform = "MetroARM";
		}

		else if(test == RuntimePlatform.MetroPlayerX64
				|| test == RuntimePlatform.MetroPlayerX86) {
			platform = "Metro";
		}

		else if(test == RuntimePlatform.NaCl) {
			platform = "NaCl";
		}

		else if(test == RuntimePlatform.WP8Player) {
			platform = "WP8";
		}

		else if(test == RuntimePlatform.WindowsPlayer) {
			platform = "Windows";
		}

		else if(test == RuntimePlatform.OSXPlayer) {
			platform = "OSX";
		}
		
		else if(test == RuntimePlatform.LinuxPlayer) {
			platform = "Linux";
		}

		else {
			platform = test.ToString();
		}

		return platform + "-" + NTDSettings.buildPlatform;
	}
	
	
	/// <summary>
	/// Every request in this class calls this to add its identification fields: the batch upload,
	/// the game variable download and both promo calls.
	/// </summary>
	private void AddDeviceData(WWWForm form)  {
		form.AddField("key", writeKey);
		form.AddField("version", NTDSettings.gameVersion);
		form.AddField("os", GetBuildPlatform());
		form.AddField("gameID", gameID);
		form.AddField("deviceID", SystemInfo.deviceUniqueIdentifier);
	}

	public IEnumerator DownloadGameVars(GameVarManager.OnGameVarsDownloaded callback) {
		Dictionary<string, string> GameVarData = null;
		WWWForm form = new WWWForm();
		form.AddField("action", "gamevars_get");
		AddDeviceData(form);

		WWW www = new WWW(baseURL, form);
		yield return www;

		// On a network error the coroutine ends without calling callback. On success callback
		// always runs, with an empty dictionary if the body is empty.
		if(!string.IsNullOrEmpty(www.error)) {
			yield break;       
    	} else {
			GameVarData = new Dictionary<string, string>();
			if(!string.IsNullOrEmpty(www.text)) {
				string encrypted = www.text;
				
				string compressed = PlayerPrefsEnc.Instance.GetCrypt().DecryptString(encrypted);
				
				string raw = ZalvovexUtils.DecompressString(compressed);

				// Entries are key|value pairs separated by semicolons: "a|1;b|2" yields a=1 and
				// b=2. Entries without a bar are skipped, text after a second bar is ignored, and
				// a repeated key throws from Add.
				string[] vars = raw.Split(';');

				foreach(string var in vars) {
					var datas = var.Split('|');
					if(datas.Length > 1) {
						var key = datas[0];
						var value = datas[1];
						GameVarData.Add(key, value);
					}
				}
			}

			callback(GameVarData);
		}
	}

	private void OnEnable() {
		// OnEnable and OnDisable pair up: disabling removes the hook and clears the whole static
		// list, including handlers that other code added.
		Application.RegisterLogCallback(LogCallback);
		logCallbacks.Add(LogCallbackZalvovex);
	}

	private void OnDisable() {
		Application.RegisterLogCallback(null);
		logCallbacks.Clear();
	}

	private void LogCallback(string condition, string stackTrace, LogType type) {
		for(int i=0; i<logCallbacks.Count; i++) {
			logCallbacks[i](condition, stackTrace, type);
		}
	}

	private void LogCallbackZalvovex(string condition, string stackTrace, LogType type) {
		// Throttled on ZalvovexTime.time: a log at time 100 is sent, and later logs are dropped
		// until time passes 130. ForceAction queues them even when analytics is off.
		if(ZalvovexTime.time > lastLogSend + logSendFrequency) {
			ForceAction("log", 
				"condition", condition, "stackTrace", stackTrace, "type", type);

			this.lastLogSend = ZalvovexTime.time;
		}
	}

	/**
	 * This contains the rest of the promo/social code stuff
	 */

	public enum PromoResultCode {
		NetworkError = 0,
		InvalidCode = 1,
		Success = 2
	}

	public struct PromoResult {
		public PromoResultCode code;
		public string promoItemID;
	}

	public delegate void PromoResultCallback(PromoResult result);

	// I know submitting codes may not technically be analytics, but 
	// be cause it's pretty close I put it here, with the umbrella of 
	// "analytics-like".
	public void SubmitPromoCode(string code, PromoResultCallback callback) {
		// The attempt is logged as events first; the outcome reaches callback later, from
		// SubmitPromo.
		Action("promoSubmit", "code", code);
		GAAction("promoSubmit:" + code);
		StartCoroutine(SubmitPromo(code, callback));
	}

	/// <summary>
	/// CheckPromo sets this to true only when its request answers exactly "1"; on a network error
	/// it stays false.
	/// </summary>
	[System.NonSerialized]
	public bool hasPromo;

	private IEnumerator CheckPromo() {
		hasPromo = false;

		WWWForm form = new WWWForm();
		this.AddDeviceData(form);
		form.AddField("action", "check_promo");
		
		WWW www = new WWW(baseURL, form);
		yield return www;

		if(!string.IsNullOrEmpty(www.error)) {
			Debug.LogError("error checking promo: " + www.error);
			yield break;
		}

		hasPromo = www.text == "1";
	}

	private IEnumerator SubmitPromo(string code, PromoResultCallback callback) {
		PromoResult result = new PromoResult();

		// Until CheckPromo has answered positively, including while it is still running, every
		// code is reported invalid and the server is not contacted.
		if(!hasPromo) {
			result.code = PromoResultCode.InvalidCode;
			callback(result);
			yield break;
		}

		WWWForm form = new WWWForm();
		this.AddDeviceData(form);
		form.AddField("code",
			PlayerPrefsEnc.Instance.GetCrypt().EncryptString(
				ZalvovexUtils.CompressString(code)));

		form.AddField("action", "submit_promo");
		form.AddField("key", this.writeKey);

		WWW www = new WWW(baseURL, form);
		yield return www;

		if(!string.IsNullOrEmpty(www.error)) {
			Debug.LogError("promo error: " + www.error);
			result.code = PromoResultCode.NetworkError;

		} else {
			string decoded = ZalvovexUtils.DecompressString(
				PlayerPrefsEnc.Instance.GetCrypt().DecryptString(www.text));

			Hashtable table = GA_MiniJSON.JsonDecode(decoded) as Hashtable;

			// A reply that does not decode to an object holding both result and itemID is reported
			// as NetworkError, not InvalidCode.
			if(table == null || !table.ContainsKey("result") || !table.ContainsKey("itemID")) {
				result.code = PromoResultCode.NetworkError;

			} else {
				string promoResult = table["result"].ToString();
				string promoID = table["itemID"].ToString();

				// Only a result of exactly OK counts as Success, and only then is promoItemID
				// filled.
				if(promoResult != "OK") {
					result.code = PromoResultCode.InvalidCode;

				} else {
					result.code = PromoResultCode.Success;
					result.promoItemID = promoID;
				}
			}
		}

		// Back runs before callback on both the network-error and the server-answer paths, but not
		// on the early invalid return above.
		ZalvovexUtils.Singleton<MenuManager>.Instance.Back();
		callback(result);
	}
}

public class ShmAnalytics : ZalvovexAnalytics {}
