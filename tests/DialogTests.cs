using System;
using System.IO;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class DialogTests : IDisposable
{
	GameServer server = new GameServer();

	public DialogTests()
	{
		Engine.Reset();
		PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "DialogTests-" + Path.GetRandomFileName() + ".json");
		string url = server.Start();
		Engine.Build(() => {
			GameObject managers = new GameObject("Managers");
			managers.AddComponent<GameVarManager>();
			managers.AddComponent<ZalvovexAnalytics>().baseURL = url;
			MenuScene.BuildGUI();
		});
		Engine.Run(5);
		NGUIButtonGroupManager.lastChangeTime = 0;
	}

	public void Dispose()
	{
		server.Stop();
		Engine.Reset();
	}

	static GameObject Find(string name)
	{
		foreach (Transform t in GameObject.Find("UI Root").GetComponentsInChildren<Transform>(true))
			if (t.name == name) return t.gameObject;
		return null;
	}

	static string Text(string name)
	{
		return Find(name).GetComponent<UILabel>().text;
	}

	static void Touch(string name)
	{
		UICamera.Touch(Find(name));
		Engine.Run(3);
	}

	static void Press(KeyCode key)
	{
		Input.SetKey(key, true);
		Engine.Step();
		Input.SetKey(key, false);
		Engine.Run(3);
	}

	[Fact]
	public void BackOnTheMainMenuAsksBeforeQuitting()
	{
		Assert.Equal(MenuManager.Menu.MainMenu, MenuManager.Instance.currentMenu);
		Press(KeyCode.Escape);
		Assert.Equal(MenuManager.Menu.PopUp, MenuManager.Instance.currentMenu);
		Assert.Equal("Quit", Text("PopupTitle"));
		Assert.Equal("Are you sure you want to quit the game?", Text("PopupText"));
		Assert.Equal("No", Text("PopupCancelLabel"));
		Assert.Equal("Yes", Text("PopupYesLabel"));
		Assert.False(Find("PopupOk").activeSelf);
		Touch("PopupCancel");
		Assert.Equal(MenuManager.Menu.MainMenu, MenuManager.Instance.currentMenu);
		Assert.False(Engine.quit);
		Press(KeyCode.Escape);
		Touch("PopupYes");
		Assert.True(Engine.quit);
		Assert.Empty(Engine.exceptions);
	}

	// J3 rules: key/pad focus, the single OK button, handlers, the talker head and the input field.

	[Fact]
	public void KeysMoveTheFocusBetweenPopupButtonsAndPressTheFocusedOne()
	{
		Press(KeyCode.Escape);
		Assert.Equal("PopupYes", NGUIButtonGroupManager.activeButton.name);
		Engine.RunSeconds(NGUIButtonGroupManager.minTimeBetweenChanges);
		Press(KeyCode.LeftArrow);
		Assert.Equal("PopupCancel", NGUIButtonGroupManager.activeButton.name);
		Press(KeyCode.Space);
		Assert.Equal(MenuManager.Menu.MainMenu, MenuManager.Instance.currentMenu);
		Assert.False(Engine.quit);
		Assert.Equal("PlayButton", NGUIButtonGroupManager.activeButton.name);
		Engine.RunSeconds(NGUIButtonGroupManager.minTimeBetweenChanges);
		Press(KeyCode.DownArrow);
		Assert.Equal("EpisodesButton", NGUIButtonGroupManager.activeButton.name);
	}

	[Fact]
	public void OneButtonShowsAsOkAndRunsTheYesHandler()
	{
		int yes = 0;
		NGUIPopupMenu.ShowPopup(new NGUIPopupMenu.PopUpDescriptor { mainText = "Saved.", yesButton = "Fine", yesHandler = () => yes++, talkerHead = "orc_head" });
		Engine.Run(3);
		Assert.False(Find("PopupTitle").activeSelf);
		Assert.Equal("Fine", Text("PopupOkLabel"));
		Assert.False(Find("PopupYes").activeSelf);
		Assert.False(Find("PopupCancel").activeSelf);
		Assert.Equal("orc_head", Find("PopupTalker").GetComponent<UISprite>().spriteName);
		Touch("PopupOk");
		Touch("PopupOk");
		Assert.Equal(1, yes);
	}

	[Fact]
	public void OkWithoutHandlersGoesBackToTheMenuBefore()
	{
		NGUIPopupMenu.ShowPopup(new NGUIPopupMenu.PopUpDescriptor { title = "Note", cancelButton = "Close" });
		Engine.Run(3);
		Assert.Equal("Close", Text("PopupOkLabel"));
		Assert.False(Find("PopupTalker").activeSelf);
		Touch("PopupOk");
		Assert.Equal(MenuManager.Menu.MainMenu, MenuManager.Instance.currentMenu);
	}

	[Fact]
	public void TheInputFieldGivesWhatWasTyped()
	{
		string typed = null;
		NGUIPopupMenu.ShowPopup(new NGUIPopupMenu.PopUpDescriptor { title = "Name", inputTextDefault = "type here", yesButton = "OK", yesHandler = () => typed = NGUIPopupMenu.inputTextResult });
		Engine.Run(3);
		Assert.Equal("type here", Text("PopupInput"));
		Find("PopupInput").GetComponent<UILabel>().text = "Grub";
		Engine.Run(2);
		Touch("PopupOk");
		Assert.Equal("Grub", typed);
	}
}
