/*
 * These tests cover the quest tabs, the quest window and the tutorial chain. Tab reads a tab's
 * icon sprite, whose name joins the state ("unsolved_" or "resolved_") with the tree name.
 * AtTutorialStep puts a copy of one tutorial step into the open quests before login, so the game
 * loads in the middle of the tutorial. Several tests change server data and then wait, so the
 * game's periodic refresh picks the change up.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Quests and the tutorial: the tabs, the quest window, completing for the reward, the tutorial's
// steps and what they unlock.
public class QuestTests
{
	/// <summary>
	/// The quest window's action button, which completes the shown quest.
	/// </summary>
	const string Action = "GUIWindow_quest/btn_quest_action";
	const string Input = "GUIWindow_quest/tutorial_specials_wrapper/condition_01/tutorial_input";

	/// <summary>
	/// Returns for example "resolved_finanzen" once that tree's quest is fulfilled.
	/// </summary>
	static string Tab(DontDestroyOnLoad ddol, string tree) { return Play.Sprite(ddol.pGUIIndependent.QuestMenu, "quest_tab_" + tree + "/ico_quest_type"); }

	// The tutorial at the given step, before the player logs in.
	static DontDestroyOnLoad AtTutorialStep(int step)
	{
		DontDestroyOnLoad ddol = Play.Boot();
		// Steps are counted from one: step 4 copies index 3 of the chain.
		Play.Data("worldquest_open")["tutorial"] = Play.Data("quest_chains")["tutorial"][step - 1].DeepClone();
		Play.Login();
		return ddol;
	}

	[Fact]
	public void AFulfilledQuestIsCompletedForItsRewardAndTheNextOneFollows()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		Assert.Equal("unsolved_finanzen", Tab(ddol, "finanzen"));
		// quest_tab_handel does not exist yet at this point of the game.
		Assert.Null(GameObject.Find("_GUIIndependent/QuestMenu/quest_tab_handel"));
		Play.Data("my_get_stats")["credits"] = 200000;
		// The raised credits reach the game through its stats refresh, which turns the tab to
		// resolved.
		Play.Wait(7f);
		Assert.Equal("resolved_finanzen", Tab(ddol, "finanzen"));

		Play.Click("_GUIIndependent/QuestMenu/quest_tab_finanzen", string.Empty);
		GameObject window = Play.Window("GUIWindow_quest");
		Assert.Equal("Fulfilled", Play.Text(window, "lbl_subline"));
		// The current amount is shown with grouping, the target as a plain number.
		Assert.Equal("Have 200,000 of 200000", Play.Text(window, "content/conditions/condition_01/current"));
		Assert.Equal("btn_help-help_hdl_the_game", window.transform.Find("content/conditions/condition_01/help_icon").GetComponent<RENROFENButton>().pBtnOriginalKey);
		RENROFENButton action = window.transform.Find("btn_quest_action").GetComponent<RENROFENButton>();
		Assert.Equal(BtnState.ACTIVE, action.pBtnState);
		Assert.Equal("finanzen", action.pAdditionalData["quest_path"]);

		Play.Click(Action, "complete, HandleQuest");
		Assert.Equal(new[] { "path=finanzen" }, Play.Calls("/worldquest/complete"));
		Assert.Equal("[00ff00]+ 500[-]", Play.Text(ddol.pGUIIndependent.TopBar_phone, "btn_user_coins/rewardPopup(Clone)"));
		Assert.Equal("2", ((JToken)ddol.pWorld.worldData["userQuest"])["finanzen"]["sequence_id"].ToString());
		// The reward of 500 is added on the server: 200000 + 500 = 200500.
		Assert.Equal(200500, (double)Play.Data("my_get_stats")["credits"]);
		// The next quest of the tree follows at once, unsolved again, with sequence_id 2.
		Assert.Equal("unsolved_finanzen", Tab(ddol, "finanzen"));
		Assert.Equal("New", Play.Text(Play.Window("GUIWindow_quest"), "lbl_subline"));
	}

	[Fact]
	public void TheTutorialsFirstStepNamesTheCityAndUnlocksTheBuildingMenu()
	{
		DontDestroyOnLoad ddol = AtTutorialStep(1);
		Play.Wait(2f);
		Assert.True(ddol.pGUIDependent.IsWindowVisible("GUIWindow_quest"));
		// The input starts with the current city name, so the step already counts as resolved.
		Assert.Equal("Mytown", GameObject.Find(Input).GetComponent<UIInput>().value);
		Assert.Equal("resolved_tutorial", Tab(ddol, "tutorial"));
		Assert.True(GameObject.Find(Action + "/tutorial_arrow") != null);
		// During the tutorial the building menu is locked and the finanzen tab is absent.
		Assert.Equal(BtnState.INACTIVE, GameObject.Find("_GUIIndependent/MainBottomMenu/btn_menu_building").GetComponent<RENROFENButton>().pBtnState);
		Assert.Null(GameObject.Find("_GUIIndependent/QuestMenu/quest_tab_finanzen"));
		// The first step unlocks the mail.
		Play.Click("_GUIIndependent/BottomMail/gui_mail", "btn_inbox, ToggleWindow");
		// The inbox opens although the rest of the menus are still locked.
		Assert.True(ddol.pGUIDependent.IsWindowVisible("GUIWindow_inbox"));
		Play.Click("_GUIIndependent/QuestMenu/quest_tab_tutorial", string.Empty);

		Play.Do("type " + Input + " New Town", "wait 2");
		// "New Town" leaves the step unsolved and its status icon disabled.
		Assert.Equal("unsolved_tutorial", Tab(ddol, "tutorial"));
		Assert.Equal("ico_complete_disabled", Play.Sprite(Play.Window("GUIWindow_quest"), "tutorial_specials_wrapper/condition_01/ico_status"));

		Play.Do("type " + Input + " Abc", "wait 2");
		Play.Click(Action, "complete, HandleQuest");
		Assert.Equal("The name is too short.", Play.Text(GameObject.Find("ErrorWindow"), "inner"));
		Play.Do("type " + Input + "  Newtown ", "wait 2");
		Play.Click(Action, "complete, HandleQuest");
		// Both names reach /my/set_userdata, and each completion also posts path=tutorial; only
		// the second attempt advances the step. The spaces around Newtown are not sent.
		Assert.Equal(new[] { "worldname=Abc", "worldname=Newtown" }, Play.Calls("/my/set_userdata"));
		Assert.Equal(new[] { "path=tutorial", "path=tutorial" }, Play.Calls("/worldquest/complete"));
		Assert.Equal("Newtown", Play.Text(ddol.pGUIIndependent.SatisfactionMenu, "user_cityname"));
		Assert.Equal("2", ((JToken)ddol.pWorld.worldData["userQuest"])["tutorial"]["sequence_id"].ToString());
		// Completing step 1 activates the building menu.
		Assert.Equal(BtnState.ACTIVE, GameObject.Find("_GUIIndependent/MainBottomMenu/btn_menu_building").GetComponent<RENROFENButton>().pBtnState);
		Tooltip technology = GameObject.Find("_GUIIndependent/MainBottomMenu/btn_menu_technology").GetComponent<Tooltip>();
		technology.tutorial_txt = "gui_tooltip_tutorial_technology";
		ddol.pTutHandler.HandleMenus();
		// HandleMenus takes the tooltip's tutorial_txt as its displayed text.
		Assert.Equal("gui_tooltip_tutorial_technology", technology.pTooltipText);
	}

	[Fact]
	public void ALookingStepIsReportedByItselfAndRetriedOnRefusal()
	{
		DontDestroyOnLoad ddol = AtTutorialStep(4);
		Assert.Equal("unsolved_tutorial", Tab(ddol, "tutorial"));
		Play.Wait(11f);
		// Step 4 reports its key to /measure/minmax by itself after the wait, with no click from
		// the player.
		Assert.Equal(new[] { "key=gui-clicked-energy-bilance&val=1" }, Play.Calls("/measure/minmax"));
		Assert.Equal("resolved_tutorial", Tab(ddol, "tutorial"));
		Assert.Equal("fulfilled", ((JToken)ddol.pWorld.worldData["userQuest"])["tutorial"]["status"].ToString());

		((JToken)ddol.pWorld.worldData["userQuest"])["tutorial"]["status"] = "accepted";
		ddol.pTutHandler.SetTutorialState(null);
		// The step is put back to accepted and its state cleared, then a "false" answer is fed to
		// the quest call; the step is reported again within three seconds.
		ddol.pEventTable.HandleCustomQuestCall(new System.Collections.Generic.Dictionary<int, string> { { 0, "false" } });
		Play.Wait(3f);
		Assert.Equal(2, Play.Calls("/measure/minmax").Count);
	}

	[Fact]
	public void TheLastStepEndsTheTutorialAndOpensTheQuests()
	{
		DontDestroyOnLoad ddol = AtTutorialStep(11);
		// The open quests are requested more than once by this point.
		Assert.True(Play.Calls("/worldquest/open").Count >= 2);
		Play.Click("_GUIIndependent/QuestMenu/quest_tab_tutorial", string.Empty);
		Play.Click(Action, "complete, HandleQuest");
		Play.Wait(8f);
		Assert.False(ddol.pUser.pTutorial_active);
		Assert.Equal("unsolved_finanzen", Tab(ddol, "finanzen"));
		Assert.Null(GameObject.Find("_GUIIndependent/QuestMenu/quest_tab_tutorial"));
		// Finishing the tutorial adds its reward on the server, and the finanzen tab replaces the
		// tutorial tab.
		Assert.Equal(155000, (double)Play.Data("my_get_stats")["credits"]);

		ddol.pTutHandler.SetTutorialState(null);
		ddol.pTutHandler.HandleMenus();
		Assert.Equal(BtnState.ACTIVE, GameObject.Find("_GUIIndependent/MainBottomMenu/btn_menu_building").GetComponent<RENROFENButton>().pBtnState);
		// After the tutorial, HandleMenus unlocks the building menu while the trade menu stays
		// inactive.
		Assert.Equal(BtnState.INACTIVE, GameObject.Find("_GUIIndependent/MainBottomMenu/btn_menu_trade").GetComponent<RENROFENButton>().pBtnState);
	}

	[Fact]
	public void ThePhonesQuestButtonSlidesTheQuestMenuInAndOut()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		Play.Click("_GUIIndependent/QuestButton_phone/quest_tab_toggle", string.Empty);
		// On the phone the first toggle slides the menu to (190, 50) with a 430-wide background;
		// the second moves it far below the screen, to y = -2000.
		Assert.Equal(new Vector3(190f, 50f, 0f), ddol.pGUIIndependent.QuestMenu.transform.localPosition);
		Assert.Equal(430, ddol.pGUIIndependent.QuestMenu.transform.Find("Background").GetComponent<UISprite>().width);
		Play.Click("_GUIIndependent/QuestButton_phone/quest_tab_toggle", string.Empty);
		Assert.Equal(new Vector3(0f, -2000f, 0f), ddol.pGUIIndependent.QuestMenu.transform.localPosition);
	}
}
