/*
 * Drives a running game through the Play helper and checks what a ten-second wait brings: stats
 * reaching the user, the HUD labels and the world store, server parts marked as changed being
 * fetched again, menus following the buildings, and the daily bonus window. Each test starts from
 * Play.InGame and changes the served data before it waits, so the assertions see the next update.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The world kept current every ten seconds, and the HUD that shows it.
public class SyncTests
{
	[Fact]
	public void TheStatsComeEveryTenSecondsAndAnotherWorldLogsOut()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		// Values written into my_get_stats are what the next stats update delivers. The credits
		// are set as a number here and read back below as the string 200000.
		Play.Data("my_get_stats")["credits"] = 200000;
		Play.Data("my_get_stats")["citizens"] = 12500;
		Play.Wait(10f);
		Assert.Equal("200000", ddol.pUser.pUserStats["credits"].ToString());
		// The coin label adds thousands separators and wraps the text in a colour tag, while the
		// citizen label has no tag.
		Assert.Equal("[ffffff]200,000[-]", Play.Text(ddol.pGUIIndependent.TopBar_phone, "btn_user_coins"));
		Assert.Equal("12,500", Play.Text(ddol.pGUIIndependent.RessourcesMenu, "btn_user_citizen"));
		// The user's stats and the world store's userStats entry are the same instance, so an
		// update through either is seen by both.
		Assert.Same(ddol.pUser.pUserStats, Play.World(ddol, "userStats"));
		// eu_total_production was never written here, so its presence shows the stats carry fields
		// beyond the two set above.
		Assert.NotNull(ddol.pUser.pUserStats["eu_total_production"]);
		// Skip(1) being empty means at most one /my/get_stats call in total when nothing was
		// marked as changed.
		Assert.Empty(Play.Calls("/my/get_stats").Skip(1));

		// A different id in the stats counts as another world logging in, and the next update
		// sends the game back to MainMenu.
		Play.Data("my_get_stats")["id"] = 7;
		Play.Wait(10f);
		Assert.Equal("MainMenu", Application.loadedLevelName);
	}

	[Fact]
	public void WhatChangedOnTheServerIsFetchedAgain()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		// Adds one message with status new to the inbox data. The mail badge below counts that
		// status.
		JArray messages = (JArray)Play.Data("messageinbox_find_all");
		messages.Add(new JObject { ["id"] = "99", ["status"] = "new", ["datetime"] = "2026-12-13 10:00:00", ["subject_en"] = "Hello", ["body_en"] = "Hi", ["elements"] = new JObject { ["slug"] = "sys-welcome" } });
		Play.Data("my_get_stats")["credits"] = 90000;
		// Marking all four parts as changed makes the next update fetch each of them once more, so
		// each endpoint below is called twice.
		foreach (string part in new[] { "world", "inbox", "achievements", "trades" }) Host.Server.Changed(part);
		Play.Wait(10f);

		Assert.Equal(2, Play.Calls("/my/get_stats").Count);
		Assert.Equal(2, Play.Calls("/my/live_buildings").Count);
		Assert.Equal(2, Play.Calls("/worldachievement/list_all").Count);
		Assert.Equal(2, Play.Calls("/my/get_trades").Count);
		// The inbox is requested with the language as its query on both calls.
		Assert.Equal(new[] { "language=en", "language=en" }, Play.Calls("/messageinbox/find_all"));
		// The passive-building list is checked only after two more seconds.
		Play.Wait(2f);
		Assert.Contains("is_passive_building=1", Play.Calls("/my/list_buildings"));
		Assert.Equal(messages.Count, ((JToken)ddol.pWorld.worldData["userMessages"]).Count());
		// The badge shows how many messages have status new, counting the one added above and any
		// already in the data.
		Assert.Equal(messages.Count(m => (string)m["status"] == "new").ToString(), Play.Text(ddol.pGUIIndependent.BottomMail, "btn_label"));
		Assert.Equal("90000", ((JToken)ddol.pWorld.worldData["userStats"])["credits"].ToString());
		Assert.NotNull(((JToken)ddol.pWorld.worldData["userStats"])["trade_balance"]);
	}

	[Fact]
	public void TheMenusOpenWithTheBuildingsThatUnlockThem()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		Transform menu = ddol.pGUIIndependent.MainBottomMenu.transform;
		// Local helper that finds a bottom-menu child by name and returns its button component.
		RENROFENButton State(string name) { return menu.Find(name).GetComponent<RENROFENButton>(); }
		Assert.Equal("true", State("btn_menu_technology").pAdditionalData["menu_access"]);
		Assert.Equal(BtnState.INACTIVE, State("btn_menu_trade").pBtnState);
		Assert.Equal(BtnState.INACTIVE, State("btn_menu_network").pBtnState);
		Assert.Equal("250000", ddol.pGrid.GetWorldBuilding("slug", "goc").current_level.credits_limit);
		Assert.Equal("500000", ddol.pGrid.GetWorldBuilding("slug", "goc").next_level.credits_limit);

		// The grid center's upgrades reach level 10; the next change of the world unlocks the network.
		ddol.pGrid.GetWorldBuilding("slug", "goc").level = 10;
		// The raised level reaches the menu states only after the world is marked as changed and
		// an update runs.
		Host.Server.Changed("world");
		Play.Wait(10f);
		Assert.Equal(BtnState.ACTIVE, State("btn_menu_network").pBtnState);
		Assert.Equal("true", State("btn_menu_network").pAdditionalData["menu_access"]);
	}

	[Fact]
	public void TheDailyBonusShowsTheDaysInARow()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		// The daily login window is already open when the game is entered.
		GameObject daily = Play.Window("GUIWindow_daily_login");
		Assert.True(daily.activeSelf);
		// Item 02 is marked as today with a +2,000 bonus, which matches the second day in a row
		// shown in the info text.
		Assert.Equal("Today", Play.Text(daily, "inner/day_items/item_02/_day_lbl"));
		Assert.Equal("+2,000", Play.Text(daily, "inner/day_items/item_02/value_cr"));
		Assert.Equal("dailylogin_bg_today", Play.Sprite(daily, "inner/day_items/item_02"));
		Assert.Equal("in a row Second day", Play.Text(daily, "_day_info/_days_in_a_row_text"));
		Assert.Equal("satisfaction_happy", Play.Sprite(daily, "_day_info"));
	}
}
