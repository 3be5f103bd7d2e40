using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Achievements by category and page, another player's, and the rewards bought with points.
public class AchievementTests
{
	const string Window = "GUIWindow_achievements/";
	const string Side = Window + "wrapper_successes/_menu_side_successes/";

	static DontDestroyOnLoad Open()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		Play.Do("click _GUIIndependent/PlayerInfoTab/SatisfactionMenu/btn_achievements btn_achievements, ToggleWindow");
		Play.Wait(1f);
		return ddol;
	}

	/// <summary>
	/// The grid that holds the achievement items, read from the AchievementsRewards component of
	/// the open window.
	/// </summary>
	static GameObject Items() { return Play.Window("GUIWindow_achievements").GetComponent<AchievementsRewards>().successes_items; }
	/// <summary>
	/// An item's state is read from the first RENROFENButton under it, so a path that names no item
	/// fails here with a null reference rather than a false assertion.
	/// </summary>
	static BtnState State(GameObject items, string item) { return items.transform.Find(item).GetComponentInChildren<RENROFENButton>().pBtnState; }

	[Fact]
	public void TheOwnAchievementsShowByCategoryAndPageAndSecretsStaySecret()
	{
		DontDestroyOnLoad ddol = Open();
		Assert.Equal("Achievements", Play.Text(Play.Window("GUIWindow_achievements"), "main_headline"));
		Play.Click(Side + "btn_power_matrix", string.Empty);
		GameObject items = Items();
		Assert.Equal("First steps", Play.Text(items, "item_01/achievement_title"));
		Assert.Equal("powermatrix", Play.Sprite(items, "item_01/achievement_category_icon"));
		// An unlocked achievement shows as SELECTED with the full icon. A locked one, as in
		// item_03, keeps the disabled icon but stays ENABLED_COLLIDER, so it can still be clicked.
		Assert.Equal(BtnState.SELECTED, State(items, "item_01"));
		Assert.Equal("powermatrix_disabled", Play.Sprite(items, "item_03/achievement_category_icon"));
		Assert.Equal(BtnState.ENABLED_COLLIDER, State(items, "item_03"));
		Assert.Equal("Statue", Play.Text(items, "item_03/achievement_reward"));

		Play.Click(Window + "wrapper_pagination_successes/page_03_btn", string.Empty);
		Assert.Equal("Early bird", Play.Text(items, "item_01/achievement_title"));
		// The third page of this category holds a single achievement, so the unused slots are
		// hidden rather than removed.
		Assert.False(items.transform.Find("item_02").gameObject.activeSelf);

		Play.Click(Window + "wrapper_successes/back", "successes, BackToAchievementTypeMenu");
		Assert.True(GameObject.Find(Side + "btn_secrets") != null);
		Play.Click(Side + "btn_secrets", string.Empty);
		Assert.Equal("Hidden treasure", Play.Text(items, "item_01/achievement_title"));
		// A locked secret hides its title as "???" and is DISABLED_COLLIDER, so it cannot be
		// opened, unlike a locked achievement of a normal category.
		Assert.Equal("???", Play.Text(items, "item_02/achievement_title"));
		Assert.Equal(BtnState.DISABLED_COLLIDER, State(items, "item_02"));
		// The category button carries the category's name, spelled with a space, as its additional
		// data.
		Assert.Equal("power matrix", Play.Window("GUIWindow_achievements").transform.Find("wrapper_successes/_menu_side_successes/btn_power_matrix").GetComponent<RENROFENButton>().pAdditionalData["category"]);

		Play.Click(Window + "wrapper_successes/successes_items/item_01", "btn_achievementinfo, ToggleWindow");
		GameObject info = Play.Window("GUIWindow_achievementinfo");
		Assert.Equal("Hidden treasure", Play.Text(info, "achievement_title"));
		// Opening an achievement's information keeps the achievements window open behind it.
		Assert.True(ddol.pGUIDependent.IsWindowVisible("GUIWindow_achievements"));
	}

	[Fact]
	public void AnotherPlayersAchievementsShowTheirOwnUnlocks()
	{
		string device = Environment.GetEnvironmentVariable("DEVICE");
		// The variable is restored in finally, so a failing assertion does not leave the tablet
		// value set for later tests.
		Environment.SetEnvironmentVariable("DEVICE", "tablet");
		try
		{
			DontDestroyOnLoad ddol = Play.InGame();
			Play.Click("_GUIIndependent/PlayerInfoTab/SatisfactionMenu/toggle_highscore", "btn_highscore, ToggleWindow");
			// The first highscore page comes from Ranking in the stub, best score first, so slot
			// 01 is the world with the highest total_score.
			Play.Click("GUIWindow_highscore/_pagination/first", "first, LoadHighscorePage");
			Play.Click("GUIWindow_highscore/highscore_slot_01/profile_btn_01", string.Empty);
			Play.Click("GUIWindow_others_profile/Achievements_Btn", "btn_achievements, ToggleWindow");
			// The other player's achievements are asked for by world id and token. Since world_id
			// is not "1", the stub answers from worldachievement_others["11"].
			Assert.Equal("world_id=11&token=t-grace&screen_name=", Play.Calls("/worldachievement/list_all").Last());
			GameObject window = Play.Window("GUIWindow_achievements");
			Assert.Equal("Achievements of Grace_Hopper", Play.Text(window, "main_headline"));
			// Rewards can only be bought for oneself, so their menu item is hidden for another
			// player.
			Assert.False(window.transform.Find("menu/menu_item_rewards").gameObject.activeSelf);
			Transform items = window.transform.Find("wrapper_successes");
			Assert.Equal(BtnState.SELECTED, items.Find("item_03").GetComponentInChildren<RENROFENButton>().pBtnState);
			Assert.Equal(BtnState.ENABLED_COLLIDER, items.Find("item_01").GetComponentInChildren<RENROFENButton>().pBtnState);
			Assert.Equal(new[] { "page_01_btn", "page_02_btn" }, window.transform.Find("wrapper_pagination_successes").Cast<Transform>().Where(t => t.name.EndsWith("_btn") && t.gameObject.activeSelf).Select(t => t.name));

			Play.Click(Window + "menu/menu_item_successes", "successes, TriggerAchievementWindow");
			// Going back to the achievements menu keeps showing that player's unlocks, not the own
			// ones.
			Assert.Equal(BtnState.SELECTED, items.Find("item_03").GetComponentInChildren<RENROFENButton>().pBtnState);
			Assert.Equal(BtnState.ENABLED_COLLIDER, items.Find("item_01").GetComponentInChildren<RENROFENButton>().pBtnState);
		}
		finally { Environment.SetEnvironmentVariable("DEVICE", device); }
	}

	[Fact]
	public void RewardsArePagedAndBoughtWithPrestigePoints()
	{
		DontDestroyOnLoad ddol = Open();
		Play.Click(Window + "menu/menu_item_rewards", "GUIWindow_achievements-wrapper_rewards-TriggerRewardWindow_phone, ToggleTab");
		AchievementsRewards rewards = Play.Window("GUIWindow_achievements").GetComponent<AchievementsRewards>();
		Assert.False(rewards.wrapper_successes.activeSelf);
		Play.Click(Window + "wrapper_rewards/_menu_side_rewards/btn_profile_picture", string.Empty);
		Assert.Equal("1", rewards.reward_profile_picture.transform.Find("item_01").GetComponentInChildren<RENROFENButton>().pAdditionalData["reward_id"]);
		Assert.Equal(BtnState.SELECTED, rewards.reward_profile_picture.transform.Find("item_01").GetComponentInChildren<RENROFENButton>().pBtnState);
		Play.Click(Window + "wrapper_pagination_rewards/page_02_btn", string.Empty);
		// The second page starts at reward id 17, and no item_17 slot exists, so a page holds
		// sixteen slots. Here the second page fills nine of them.
		Assert.Equal("17", rewards.reward_profile_picture.transform.Find("item_01").GetComponentInChildren<RENROFENButton>().pAdditionalData["reward_id"]);
		Assert.True(rewards.reward_profile_picture.transform.Find("item_09").gameObject.activeSelf);
		Assert.False(rewards.reward_profile_picture.transform.Find("item_10").gameObject.activeSelf);
		Assert.Null(rewards.reward_profile_picture.transform.Cast<Transform>().FirstOrDefault(t => t.name == "item_17"));

		Play.Click(Window + "wrapper_rewards/back", "rewards, BackToAchievementTypeMenu");
		Play.Click(Window + "wrapper_rewards/_menu_side_rewards/btn_titles", string.Empty);
		RENROFENButton engineer = rewards.reward_title.transform.Find("item_02").GetComponentInChildren<RENROFENButton>();
		Assert.Equal("2", engineer.pAdditionalData["reward_id"]);
		Play.Click(Window + "wrapper_rewards/_items/reward_title/item_02", string.Empty);
		Assert.Equal("Unlock now", Play.Text(Play.Window("GUIWindow_rewardinfo"), "headline"));
		Play.Click("GUIWindow_rewardinfo/unlock_btn/btn_unlock", string.Empty);
		// The stub's Buy takes the price from cost_pp, refuses it when pp is too low or the id is
		// already owned, and subtracts the price from pp in my_get_stats.
		Assert.Equal(new[] { "id=2" }, Play.Calls("/title/buy"));
		// After the purchase the server's data hold 50 prestige points.
		Assert.Equal(50, (double)Play.Data("my_get_stats")["pp"]);
		Assert.Contains(((JToken)ddol.pWorld.worldData["userRewards"])["titles"], t => (string)t["id"] == "2");
		Assert.Equal(BtnState.SELECTED, engineer.pBtnState);
		Assert.Equal("The reward is unlocked.", Play.Text(GameObject.Find("SuccessWindow"), "inner"));
		Play.Wait(1f);
		// After the wait, the client's own stats show the same 50, as a string.
		Assert.Equal("50", ddol.pUser.pUserStats["pp"].ToString());
		// The information stays without its unlock button, and closes over the achievements.
		Assert.True(ddol.pGUIDependent.IsWindowVisible("GUIWindow_rewardinfo"));
		Assert.False(Play.Window("GUIWindow_rewardinfo").transform.Find("unlock_btn").gameObject.activeSelf);
		Play.Click("GUIWindow_rewardinfo/CloseBtn", string.Empty);
		Assert.False(ddol.pGUIDependent.IsWindowVisible("GUIWindow_rewardinfo"));
		Assert.True(ddol.pGUIDependent.IsWindowVisible("GUIWindow_achievements"));

		// Bought, the title's information offers no second buy.
		Play.Click(Window + "wrapper_rewards/_items/reward_title/item_02", string.Empty);
		Assert.True(ddol.pGUIDependent.IsWindowVisible("GUIWindow_rewardinfo"));
		Play.Click("GUIWindow_rewardinfo/unlock_btn/btn_unlock", string.Empty);
		// The stub's Buy would refuse an owned id anyway, so this counts calls to show that the
		// client sends no second request at all.
		Assert.Single(Play.Calls("/title/buy"));
	}

	[Fact]
	public void ATitleAnAchievementGrantedAndAFirstProfileImageShowTheirState()
	{
		// Boot comes without a login, so the reward lists can be changed before Login, when the
		// game loads them.
		DontDestroyOnLoad ddol = Play.Boot();
		JObject owned = (JObject)Play.Data("reward_list_rewards");
		// Without this list, Buy in the stub makes a new empty one through ??=, so the profile
		// image bought at the end still goes through as a first purchase.
		owned.Remove("profileimages");
		((JArray)owned["titles"]).Add(Play.Data("title_list_all")[2].DeepClone());
		Play.Login();
		Play.Do("click _GUIIndependent/PlayerInfoTab/SatisfactionMenu/btn_achievements btn_achievements, ToggleWindow", "wait 1");
		Play.Click(Window + "menu/menu_item_rewards", "GUIWindow_achievements-wrapper_rewards-TriggerRewardWindow_phone, ToggleTab");
		// The title names the achievement that granted it, each time it is shown.
		Play.Click(Window + "wrapper_rewards/_menu_side_rewards/btn_titles", string.Empty);
		// The title is opened twice, to check that the achievement's name is still there the
		// second time it is shown.
		for (int shown = 0; shown < 2; shown++)
		{
			Play.Click(Window + "wrapper_rewards/_items/reward_title/item_03", string.Empty);
			// A granted title shows the name of the achievement that granted it in its cost_pp
			// label, instead of a price.
			Assert.Equal("Pioneer of power", Play.Text(Play.Window("GUIWindow_rewardinfo"), "cost_pp"));
			Play.Click("GUIWindow_rewardinfo/CloseBtn", string.Empty);
		}

		// The player's first profile image is kept.
		Play.Click(Window + "wrapper_rewards/back", "rewards, BackToAchievementTypeMenu");
		Play.Click(Window + "wrapper_rewards/_menu_side_rewards/btn_profile_picture", string.Empty);
		Play.Click(Window + "wrapper_rewards/_items/reward_profile_picture/item_02", string.Empty);
		Play.Click("GUIWindow_rewardinfo/unlock_btn/btn_unlock", string.Empty);
		Assert.Equal(new[] { "id=2" }, Play.Calls("/profileimage/buy"));
		Assert.Contains(((JToken)ddol.pWorld.worldData["userRewards"])["profileimages"], t => (string)t["id"] == "2");
		Assert.Equal("The reward is unlocked.", Play.Text(GameObject.Find("SuccessWindow"), "inner"));
	}
}
