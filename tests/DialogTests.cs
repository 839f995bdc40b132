/*
 * Drives the booted start scene through its dialogs and asserts on labels, active objects and the
 * current menu. The dialogs covered are the quit confirmation, the About and Help pages, the comic
 * before the third map, keyboard focus, popups built from hand-made descriptors, and the message
 * of the day. xUnit makes a new instance for each test, so the constructor's Register and
 * Dispose's Stop bracket every test. The Engine collection keeps these tests from running in
 * parallel with other tests that share the same static engine state.
 */
using System;
using UnityEngine;
using Xunit;
using static TheStart;

[Collection("Engine")]
public class DialogTests : IDisposable
{
	public DialogTests()
	{
		TheStart.Register("DialogTests");
	}

	public void Dispose()
	{
		TheStart.Stop();
	}

	[Fact]
	public void BackOnTheMainMenuAsksBeforeQuitting()
	{
		Boot();
		Assert.Equal(MenuManager.Menu.MainMenu, MenuManager.Instance.currentMenu);
		Press(KeyCode.Escape);
		Assert.Equal(MenuManager.Menu.PopUp, MenuManager.Instance.currentMenu);
		Assert.Equal("Quit", Text("PopupTitle"));
		Assert.Equal("Are you sure you want to quit the game?", Text("PopupText"));
		Assert.Equal("No", Text("PopupCancelLabel"));
		Assert.Equal("Yes", Text("PopupYesLabel"));
		// With both Yes and Cancel shown, the single OK button stays hidden.
		Assert.False(Find("PopupOk").activeSelf);
		Touch("PopupCancel");
		Assert.Equal(MenuManager.Menu.MainMenu, MenuManager.Instance.currentMenu);
		Assert.False(Engine.quit);
		// Cancel left quit false, so Escape reopens the same popup to check that Yes is what sets
		// it.
		Press(KeyCode.Escape);
		Touch("PopupYes");
		Assert.True(Engine.quit);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AboutHelpAndTheMessageOfTheDay()
	{
		// The game variable is set before Boot so the text is already there when the main menu
		// first shows.
		Scenes.server.gameVars["MessageOfTheDay/NGUIMOTD/text"] = "Double gold this weekend!";
		Boot();
		Assert.Equal("Double gold this weekend!", Text("MessageOfTheDayText"));
		Touch("AboutButton");
		Assert.Equal("About", Text("PopupTitle"));
		// The expected text is built from the same version and platform sources the popup uses, so
		// it holds on any build.
		Assert.Equal("NTD version " + NTDSettings.gameVersion + "-" + ZalvovexAnalytics.GetBuildPlatform() + "\nMade by the NTD team.", Text("PopupText"));
		// In About, Yes moves to a second page whose only button is OK, relabelled Back, and it
		// returns to the main menu.
		Touch("PopupYes");
		Assert.Equal("Thanks for playing!", Text("PopupText"));
		Assert.Equal("Back", Text("PopupOkLabel"));
		Touch("PopupOk");
		Assert.Equal(MenuManager.Menu.MainMenu, MenuManager.Instance.currentMenu);
		Touch("HelpButton");
		Assert.Equal("Help", Text("PopupTitle"));
		// Only the endings of the help pages are compared.
		Assert.EndsWith(" Orcs follow you: lead them past the towers.", Text("PopupText"));
		Touch("PopupYes");
		Assert.EndsWith(" Collect the hidden #gem on every map.", Text("PopupText"));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheComicPlaysStripByStripBeforeTheThirdMap()
	{
		// With three maps unlocked before Boot, Play leads into the comic that precedes the third
		// map instead of straight into a level.
		MapManager.lastUnlockedMap.value = 3;
		Boot();
		Touch("PlayButton");
		Assert.Equal(MenuManager.Menu.Comic, MenuManager.Instance.currentMenu);
		Assert.True(MusicManager.Instance.stopped);
		Assert.Equal("The orcs lost their towers.", Text("ComicText"));
		Assert.Equal(1920, Find("ComicTexture").GetComponent<UITexture>().mainTexture.width);
		// After 2.5 seconds the comic panel has faded fully in, to alpha 1.
		Engine.RunSeconds(2.5f);
		Assert.Equal(1, Find("Comic").GetComponent<UIPanel>().alpha);
		Touch("ComicNextButton");
		// Two taps straight away leave the first strip's text in place; the next strip's text
		// shows only after two more seconds.
		Touch("ComicNextButton");
		Assert.Equal("The orcs lost their towers.", Text("ComicText"));
		Engine.RunSeconds(2);
		Assert.Equal("Lead them back home!", Text("ComicText"));
		// The map must not load while the comic is still running.
		Assert.NotEqual("Map3", Application.loadedLevelName);
		Touch("ComicNextButton");
		Touch("ComicNextButton");
		Touch("ComicNextButton");
		// Three more taps and five seconds end the comic: the music resumes and Map3 is the loaded
		// level.
		Engine.RunSeconds(5);
		Assert.False(MusicManager.Instance.stopped);
		Assert.Equal("Map3", Application.loadedLevelName);
		Assert.Empty(Engine.exceptions);
	}

	// Popup rules: key/pad focus, the single OK button, handlers, the talker head and the input field.

	[Fact]
	public void KeysMoveTheFocusBetweenPopupButtonsAndPressTheFocusedOne()
	{
		Boot();
		Press(KeyCode.Escape);
		// Opening the quit popup puts the focus on Yes.
		Assert.Equal("PopupYes", NGUIButtonGroupManager.activeButton.name);
		// The minimum interval is let pass first, so the arrow press is not dropped as too soon
		// after the last focus change.
		Engine.RunSeconds(NGUIButtonGroupManager.minTimeBetweenChanges);
		Press(KeyCode.LeftArrow);
		Assert.Equal("PopupCancel", NGUIButtonGroupManager.activeButton.name);
		// Space presses the focused Cancel, which closes the popup, and the focus returns to the
		// main menu's first button.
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
		Boot();
		int yes = 0;
		// The descriptor sets only a yes button, a handler and a talker head, with no title and no
		// cancel.
		NGUIPopupMenu.ShowPopup(new NGUIPopupMenu.PopUpDescriptor { mainText = "Saved.", yesButton = "Fine", yesHandler = () => yes++, talkerHead = "orc_head" });
		Engine.Run(3);
		Assert.False(Find("PopupTitle").activeSelf);
		Assert.Equal("Fine", Text("PopupOkLabel"));
		Assert.False(Find("PopupYes").activeSelf);
		Assert.False(Find("PopupCancel").activeSelf);
		Assert.Equal("orc_head", Find("PopupTalker").GetComponent<UISprite>().spriteName);
		Touch("PopupOk");
		// The second tap finds the popup already closed, so the handler count stays at 1.
		Touch("PopupOk");
		Assert.Equal(1, yes);
	}

	[Fact]
	public void OkWithoutHandlersGoesBackToTheMenuBefore()
	{
		Boot();
		// With only a cancel button given, its text labels the OK button and no talker head is
		// shown.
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
		Boot();
		string typed = null;
		NGUIPopupMenu.ShowPopup(new NGUIPopupMenu.PopUpDescriptor { title = "Name", inputTextDefault = "type here", yesButton = "OK", yesHandler = () => typed = NGUIPopupMenu.inputTextResult });
		Engine.Run(3);
		Assert.Equal("type here", Text("PopupInput"));
		// The label's new text is what inputTextResult should hold when OK runs the yes handler.
		Find("PopupInput").GetComponent<UILabel>().text = "Grub";
		Engine.Run(2);
		Touch("PopupOk");
		Assert.Equal("Grub", typed);
	}

	// Message of the day and tip rules: no message hides its line; tips follow the input mode.

	[Fact]
	public void WithoutAMessageTheLineIsHiddenAndTipsFollowTheInputMode()
	{
		Boot();
		// No message of the day was set, so its whole line stays inactive.
		Assert.False(Find("MessageOfTheDay").activeSelf);
		AboutAndHelpManager help = AboutAndHelpManager.Instance;
		Assert.Equal(4, help.helpTips.Count);
		Assert.Contains(help.helpTips, t => t.text == "Move with the arrow keys.");
		// None of the tips in the list are marked as touch-only, and one of them is the arrow-key
		// tip.
		Assert.DoesNotContain(help.helpTips, t => t.touchOnly);
		// Tips are drawn at random, so twenty draws each check the format: a known prefix, a
		// space, then a known tip text.
		for (int i = 0; i < 20; i++)
		{
			string tip = help.GetRandomTip();
			Assert.Contains(help.tipPrefixes, p => tip.StartsWith(p + " "));
			Assert.Contains(help.helpTips, t => tip.EndsWith(" " + t.text));
		}
	}
}
