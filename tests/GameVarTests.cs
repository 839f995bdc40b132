/*
 * Checks that GameVarManager reads each form of the GameVar attribute on a component's fields, and
 * that downloaded values stored in player prefs are written into those fields. GameVarFormsHolder
 * carries one field per attribute form, plus an unmarked Damager and an unmarked float. The first
 * test collects the holder's vars and flattens the nested state into a dictionary keyed by full
 * name. The second test saves a value map, clears the manager's loaded flag, and then loads the
 * values under a comma-decimal culture.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class GameVarFormsHolder : MonoBehaviour
{
	[GameVar]
	public float plain = 1;
	[GameVar(false)]
	public int notExported = 2;
	[GameVar(true, "with comment")]
	public float commented = 3;
	[GameVar("text only")]
	public string textOnly = "a";
	[GameVar(description = "described")]
	public bool described;
	[GameVar(useDefault = false)]
	public float noDefault = 5;
	[GameVar(doExport: false)]
	public int namedExport = 6;
	public Damager damager = new Damager();
	public float notAGameVar = 7;
	[GameVar]
	public DetatchedSerialization.DetachableFloat detachable = 8;
}

[Collection("PlayerPrefs")]
public class GameVarTests
{
	/// <summary>
	/// Recurses through sub-holders into one shared dictionary, so a later var with the same full
	/// name overwrites an earlier one.
	/// </summary>
	static Dictionary<string, GameVarManager.GameVarState> Vars(GameVarManager.GameVarHolderState state, Dictionary<string, GameVarManager.GameVarState> all = null)
	{
		all = all ?? new Dictionary<string, GameVarManager.GameVarState>();
		foreach (var v in state.vars) all[v.fullName] = v;
		foreach (var h in state.subHolders) Vars(h, all);
		return all;
	}

	[Fact]
	public void EveryFormIsReadByGameVarManager()
	{
		var go = new GameObject("Forms Object");
		go.AddComponent<GameVarFormsHolder>();
		var vars = Vars(GameVarManager.CollectGameVars(go));

		// A key is the object name with its space turned into an underscore, then the component
		// type name, then the field name.
		string p = "Forms_Object/GameVarFormsHolder/";
		Assert.True(vars[p + "plain"].var.Exported());
		Assert.Equal("", vars[p + "plain"].var.Comment());
		Assert.False(vars[p + "notExported"].var.Exported());
		Assert.Equal("with comment", vars[p + "commented"].var.Comment());
		Assert.True(vars[p + "textOnly"].var.Exported());
		Assert.Equal("text only", vars[p + "textOnly"].var.Comment());
		Assert.Equal("described", vars[p + "described"].var.Comment());
		Assert.True(vars[p + "described"].var.useDefault);
		Assert.False(vars[p + "noDefault"].var.useDefault);
		Assert.False(vars[p + "namedExport"].var.Exported());
		// The Damager field has no attribute, yet its vars still appear under a Damager/ sub-path;
		// the unmarked float yields none.
		Assert.Contains(vars.Keys, k => k.StartsWith(p + "Damager/"));
		Assert.DoesNotContain(p + "notAGameVar", vars.Keys);
	}

	[Fact]
	public void SavedGameVarsFillTheFields()
	{
		// A random temp path keeps these prefs apart from other runs; the file is deleted at the
		// end.
		string file = Path.Combine(Path.GetTempPath(), "GameVarTests-" + Path.GetRandomFileName() + ".json");
		PlayerPrefs.path = file;
		var saved = new Dictionary<string, string> {
			{ "Filled/GameVarFormsHolder/textOnly", "from server" },
			{ "Filled/GameVarFormsHolder/described", "true" },
			{ "Filled/GameVarFormsHolder/noDefault", "9.5" },
			{ "Filled/GameVarFormsHolder/detachable", "0.25" },
		};
		PlayerPrefsEnc.Instance.SetString("DownloadedGameVars", ZalvovexUtils.DictToXML(saved, "GameVars"));
		PlayerPrefsEnc.Instance.SetInt("DownloadedGameVarVersion", NTDSettings.gameVersion);
		// Clears the private static flag so LoadGameVars does not treat the vars as already loaded
		// from an earlier test.
		typeof(GameVarManager).GetField("loadedGameVars", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, false);

		var go = new GameObject("Filled");
		var holder = go.AddComponent<GameVarFormsHolder>();
		// the server's values use a dot whatever the device's locale
		var culture = System.Globalization.CultureInfo.CurrentCulture;
		System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
		// The finally block restores the culture even if loading throws, so later tests run under
		// the usual locale.
		try { GameVarManager.LoadGameVars(go); }
		finally { System.Globalization.CultureInfo.CurrentCulture = culture; }

		Assert.Equal("from server", holder.textOnly);
		Assert.True(holder.described);
		Assert.Equal(9.5f, holder.noDefault);
		Assert.Equal(0.25f, (float)holder.detachable);
		// No saved value exists for plain, so it keeps its initial value of 1.
		Assert.Equal(1, holder.plain);
		File.Delete(file);
	}
}
