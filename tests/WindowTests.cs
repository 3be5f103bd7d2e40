/*
 * Checks windows through the player's clicks: a satisfaction window built from a registered prefab
 * with a bound label and two tabs, a locked menu's tooltip, and the login panel moving with input
 * focus and quitting on the back key. The prefab is registered before the click that opens its
 * window.
 */
using System.Linq;
using UnityEngine;
using Xunit;

// Windows, tabs, tooltips and the interface's small parts, as a player's clicks reach them.
public class WindowTests
{
	[Fact]
	public void AWindowOpensWithItsDataClosesTheOtherAndSwitchesTabs()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		// The window's prefab: a label bound to the player's stats, and two tabs.
		GameObject prefab = Resources.Prefab("GUIWindow_satisfaction");
		prefab.tag = "GUI";
		// The label text is the path $.userStats.citizens into the world data. Once the window
		// opens, it shows the stored citizens formatted as 12,000.
		prefab.transform.Find("citizens").gameObject.AddComponent<UILabel>().text = "$.userStats.citizens";
		Engine.AddScript<LocalizedLabel>(prefab.transform.Find("citizens").gameObject);
		// Both tabs are tagged ToggleableContent so that ToggleTab shows one and hides the other.
		foreach (string tab in new[] { "tab_a", "tab_b" }) prefab.transform.Find(tab).gameObject.tag = "ToggleableContent";
		Resources.Register("GUIWindows/phone_specific/GUIWindow_satisfaction", prefab);

		Play.Click("_GUIIndependent/PlayerInfoTab/SatisfactionMenu/user_screen_name", "btn_userinfo, ToggleWindow");
		Assert.True(ddol.pGUIDependent.IsWindowVisible("GUIWindow_userinfo"));
		// Opening the satisfaction window closes the user info window that is open.
		Play.Click("_GUIIndependent/PlayerInfoTab/SatisfactionMenu/btn_satisfaction", "btn_satisfaction, ToggleWindow");
		GameObject window = Play.Window("GUIWindow_satisfaction");
		Assert.True(ddol.pGUIDependent.IsWindowVisible("GUIWindow_satisfaction"));
		Assert.False(ddol.pGUIDependent.IsWindowVisible("GUIWindow_userinfo"));
		Assert.Equal(new Vector3(0f, 35f, 0f), window.transform.localPosition);
		Assert.Equal("12,000", Play.Text(window, "citizens"));

		Play.Do("click GUIWindow_satisfaction/tab_b_btn GUIWindow_satisfaction-tab_b, ToggleTab");
		Assert.False(window.transform.Find("tab_a").gameObject.activeSelf);
		Assert.True(window.transform.Find("tab_b").gameObject.activeSelf);

		Play.Click("GUIWindow_satisfaction/CloseBtn", "btn_satisfaction, CloseWindow");
		Assert.False(ddol.pGUIDependent.IsWindowVisible("GUIWindow_satisfaction"));
		// Closing the window also leaves the idle window hidden.
		Assert.False(ddol.pGUIDependent.IdleWindow.activeSelf);
	}

	[Fact]
	public void ALockedMenuShowsWhatUnlocksIt()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		Tooltip trade = GameObject.Find("_GUIIndependent/MainBottomMenu/btn_menu_trade").GetComponent<Tooltip>();
		// Hovering the locked trade button tells what unlocks it, and leaving clears the text.
		// Once the button is in its normal state, the tooltip shows the tooltip_txt text instead.
		trade.OnTooltip(true);
		Assert.Equal("Build a grid station first.", UITooltip.text);
		trade.OnTooltip(false);
		Assert.Null(UITooltip.text);

		trade.tutorial_txt = "gui_tooltip_tutorial_trade";
		trade.tooltip_txt = "gui_tooltip_trade";
		trade.HandleTooltip("normal");
		trade.OnTooltip(true);
		Assert.Equal("Trade", UITooltip.text);
	}

	[Fact]
	public void TheLoginPanelRisesForTypingAndTheBackKeyQuits()
	{
		Play.Boot();
		Play.Click("_loginHandler/logWithExisting_btn", "loginWithExisting, HandleLoginButtons");
		Transform panel = GameObject.Find("_loginHandler/wrapper_login/Anchor_Center/loginpanel").transform;
		// With input focus, the panel reaches its tween's to height within 1.5 seconds. Without
		// focus, it returns to from within 2.5.
		UICamera.inputHasFocus = true;
		Play.Wait(1.5f);
		Assert.Equal(panel.GetComponent<TweenPosition>().to.y, panel.localPosition.y);
		UICamera.inputHasFocus = false;
		Play.Wait(2.5f);
		Assert.Equal(panel.GetComponent<TweenPosition>().from.y, panel.localPosition.y);

		// Escape on the login screen quits the game.
		Input.Press(KeyCode.Escape);
		Play.Wait(0.1f);
		Assert.True(Engine.HasQuit);
	}
}
