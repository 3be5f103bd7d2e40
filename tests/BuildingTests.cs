/*
 * Plays an owned building's life through the UI: choosing a slot, paying, waiting out build,
 * upgrade and shutdown times with Play.Later, cancelling, finishing with tp, bulldozing and
 * maintaining. It also covers the city houses the server adds and removes. After each step the
 * tests compare the objects under _Grid/buildingWrapper with the player's credits and tp, the
 * requests the server saw and the server's own rows. ShowSlots and Build chain the menu clicks a
 * build needs, in the order the windows open.
 */
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The player's buildings on the grid: build, upgrade, stop and start, cancel, finish at once,
// bulldoze, maintain, and the city's own houses.
public class BuildingTests
{
	/// <summary>
	/// Path prefix of the building information window.
	/// </summary>
	const string Info = "GUIWindow_building_info/";

	/// <summary>
	/// Searches only direct children of the wrapper and returns null when none has the name, which
	/// the tests use to show a building is gone or never appeared.
	/// </summary>
	static Transform Grid(string name) { return GameObject.Find("_Grid/buildingWrapper").transform.Cast<Transform>().FirstOrDefault(t => t.name == name); }
	/// <summary>
	/// The server's row for an owned building, found by slug; null once the server has removed it.
	/// </summary>
	static JToken Row(string slug) { return Play.Data("my_list_buildings").FirstOrDefault(b => (string)b["slug"] == slug); }
	/// <summary>
	/// The player's credits as the server's stats data holds them.
	/// </summary>
	static double Credits() { return (double)Play.Data("my_get_stats")["credits"]; }

	// The building menu's entry, its information window and the slots where it fits.
	static void ShowSlots(string slug, string tab = "additional")
	{
		// The four clicks must come in this order: each one opens the window the next one clicks
		// in, and the last one leads to the valid-slots request.
		Play.Click("_GUIIndependent/MainBottomMenu/btn_menu_building", "btn_buildingsmenu, ToggleWindow");
		Play.Click("GUIWindow_buildingsmenu/Window/_menu/item_" + tab, "GUIWindow_buildingsmenu-scroll_view_" + tab + ", ToggleTab");
		Play.Click("GUIWindow_buildingsmenu/scroll_view_" + tab + "/ui_" + tab + "/" + slug + "/menu_item_" + slug, "btn_building_info, ToggleWindow");
		Play.Click(Info + "building_information/BuildBtn", "btn_show_slots, ToggleWindow");
	}

	static void Build(string slug, int field, string tab = "additional")
	{
		ShowSlots(slug, tab);
		// Slot objects are named after the slug plus "_slot_0" plus the field, so field 3 gives
		// eta_slot_03 and field 10 gives eta_slot_010.
		Play.Click("_Grid/buildingWrapper/" + slug + "_slot_0" + field + "/slot_inner/slot_" + field, string.Empty);
	}

	[Fact]
	public void ABuildingOnAFreeSlotIsPaidAndStandsAfterItsTime()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		ShowSlots("eta");
		// eta has building id 5, and the server answers with the seven fields it fits.
		Assert.Equal(new[] { "building_id=5" }, Play.Calls("/my/valid_slots_for"));
		Assert.Equal(new[] { "eta_slot_03", "eta_slot_04", "eta_slot_07", "eta_slot_08", "eta_slot_010", "eta_slot_011", "eta_slot_012" },
			GameObject.FindGameObjectsWithTag("Slot").Select(s => s.name));

		// Clicking a slot sends the build request for that field and removes every slot marker.
		Play.Click("_Grid/buildingWrapper/eta_slot_03/slot_inner/slot_3", string.Empty);
		Assert.Equal(new[] { "building_id=5&field_id=3" }, Play.Calls("/my/build"));
		Assert.Empty(GameObject.FindGameObjectsWithTag("Slot"));
		// The starting 150,000 credits less eta's price of 40,000 leave 110,000.
		Assert.Equal(110000, Credits());
		GridBuilding eta = Grid("eta").GetComponent<GridBuilding>();
		// 202 is the id the server gives the new building.
		Assert.Equal(202, eta.pBuilding.user_buildings_id);
		Assert.True(eta.building_scheduled_image.transform.Find("crane_animation").gameObject.activeSelf);
		Assert.Equal("01_construction_area", eta.building_scheduled_image.GetComponent<UISprite>().spriteName);
		// A 600-second build shows 10:00, and the pattern also accepts 09:5x if seconds pass
		// before the label is read.
		Assert.Matches("^(10:00|09:5.)$", Play.Text(eta.gameObject, "countdown/cd_time"));

		// One second past the build time, the building stands at level 1 with its eta_01 sprite,
		// the countdown is hidden and the server's row agrees.
		Play.Later(601);
		Assert.Equal(1, eta.pBuilding.level);
		Assert.True(eta.building_image.activeSelf);
		Assert.Equal("eta_01", eta.building_image.GetComponent<UISprite>().spriteName);
		Assert.False(eta.countdown.gameObject.activeSelf);
		Assert.Equal(1, (int)Row("eta")["level"]);
	}

	[Fact]
	public void ABuildingThePlayerCannotAffordIsRefused()
	{
		Play.InGame();
		// With 1,000 credits the build request is still sent, but no building appears and the
		// other slots stay clickable.
		Play.Data("my_get_stats")["credits"] = 1000;
		Build("hvdcss", 3);
		Assert.Equal(new[] { "building_id=4&field_id=3" }, Play.Calls("/my/build"));
		Assert.Null(Grid("hvdcss"));
		Assert.Equal(BtnState.ENABLED_COLLIDER, GameObject.Find("_Grid/buildingWrapper/hvdcss_slot_04/slot_inner/slot_4").GetComponent<RENROFENButton>().pBtnState);
	}

	[Fact]
	public void AnUpgradeTakesItsTimeAndTheTopLevelEndsIt()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		Play.Click("_Grid/buildingWrapper/srdcc/srdcc", string.Empty);
		// Opening the window asks for the upgrade with dry=1 to show its price of 35,000; the real
		// request later drops dry.
		Assert.Equal(new[] { "id=102&dry=1" }, Play.Calls("/my/upgrade"));
		Assert.Equal("35,000", Play.Text(Play.Window("GUIWindow_building_info"), "building_active/area_upgrade/lbl_credits"));
		Play.Click(Info + "building_active/area_upgrade/btn_upgrade", "btn_building_upgrade, ToggleWindow");
		// The upgrade takes 1,200 seconds, shown as 0 day 00:20:00.
		Assert.Equal("0 day 00:20:00", Play.Text(Play.Window("GUIWindow_building_upgrade"), "duration/value_lbl"));
		Play.Click("GUIWindow_building_upgrade/StartUpgradeBtn", "upgrade, BuildingAction");
		Assert.Equal("id=102", Play.Calls("/my/upgrade").Last());
		Assert.Equal("upgrade", (string)Row("srdcc")["scheduled_action"]);

		// 1,201 seconds later srdcc is level 2. Its level flag and sprite follow, and after asking
		// for level 3 the building is marked max_reached.
		Play.Later(1201);
		Building srdcc = ddol.pGrid.GetWorldBuilding("slug", "srdcc");
		Assert.Equal(2, srdcc.level);
		Assert.Equal("srdcc_02", Grid("srdcc").GetComponent<GridBuilding>().building_image.GetComponent<UISprite>().spriteName);
		Assert.Equal("2", Play.Text(Grid("srdcc").gameObject, "level_flag/lvl_lbl"));
		Assert.Equal(new[] { "id=2&level=3" }, Play.Calls("/building/get_level"));
		Assert.True(srdcc.max_reached);
		Assert.Equal(2, (int)Row("srdcc")["level"]);
	}

	[Fact]
	public void ANewPlantStopsAndStartsAfterItsTypesShutdownTime()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		// chp builds in 15 minutes, so Play.Later waits one second past that before the plant is
		// clicked.
		Build("chp", 4, "plant");
		Play.Later(15 * 60 + 1);
		Play.Click("_Grid/buildingWrapper/chp/chp", string.Empty);
		// Stop sends a pause request, and the plant turns inactive only after its shutdown time,
		// which the 31-second wait covers.
		Play.Click(Info + "building_active/btn_stop", "stop, BuildingAction");
		Assert.Equal(new[] { "building_id=202" }, Play.Calls("/my/pause"));
		Play.Later(31);
		Building chp = ddol.pGrid.GetWorldBuilding("slug", "chp");
		Assert.Equal(0, chp.active);
		Assert.Equal(0, (int)Row("chp")["active"]);

		Play.Click("_Grid/buildingWrapper/chp/chp", string.Empty);
		Play.Click(Info + "building_active/btn_start", "start, BuildingAction");
		Assert.Equal(new[] { "building_id=202" }, Play.Calls("/my/resume"));
		Play.Later(31);
		Assert.Equal(1, chp.active);
		Assert.Equal(1, (int)Row("chp")["active"]);

		// Started again while it stops, it runs on.
		Play.Click("_Grid/buildingWrapper/chp/chp", string.Empty);
		// A start clicked before the shutdown time is over sends a second resume, and the plant is
		// still active when the time has passed.
		Play.Click(Info + "building_active/btn_stop", "stop, BuildingAction");
		Play.Click("_Grid/buildingWrapper/chp/chp", string.Empty);
		Play.Click(Info + "building_active/btn_start", "start, BuildingAction");
		Assert.Equal(2, Play.Calls("/my/resume").Count);
		Play.Later(31);
		Assert.Equal(1, (int)Row("chp")["active"]);
	}

	[Fact]
	public void ABuildCanBeCancelledOrFinishedAtOnce()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		Build("eta", 3);
		Play.Click("_Grid/buildingWrapper/eta/eta", string.Empty);
		Play.Click(Info + "btn_cancel_action", "btn_building_cancel, ToggleWindow");
		Play.Click("GUIWindow_building_cancel/cancel_yes_btn", "cancel, BuildingAction");
		// Cancelling a running build sends revert, removes the building from the grid and from the
		// server, and returns the full 40,000, back to 150,000 credits.
		Assert.Equal(new[] { "building_id=202" }, Play.Calls("/my/revert"));
		Assert.Null(Grid("eta"));
		Assert.Null(Row("eta"));
		Assert.Equal(150000, Credits());

		Build("eta", 4);
		Play.Click("_Grid/buildingWrapper/eta/eta", string.Empty);
		// Finishing at once costs 10 tp: the finish request sets level 1 at once and leaves 485
		// tp.
		Assert.Equal("10", Play.Text(Play.Window("GUIWindow_building_info"), "btn_fasten_action/lbl_tp"));
		Play.Click(Info + "btn_fasten_action/btn_fasten", "fasten, BuildingAction");
		Assert.Equal(new[] { "building_id=202" }, Play.Calls("/my/finish"));
		Assert.Equal(1, ddol.pGrid.GetWorldBuilding("slug", "eta").level);
		Assert.Equal(1, (int)Row("eta")["level"]);
		Assert.Equal(485, (double)Play.Data("my_get_stats")["tp"]);
	}

	[Fact]
	public void BulldozingRefundsHalfAndClearsTheFieldInTenSeconds()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		Play.Click("_Grid/buildingWrapper/ccgpp/ccgpp", string.Empty);
		Assert.Equal("+ 22,500", Play.Text(Play.Window("GUIWindow_building_info"), "building_active/area_bulldoze/lbl_credits"));
		Play.Click(Info + "building_active/area_bulldoze/btn_bulldoze", "btn_building_bulldoze, ToggleWindow");
		Play.Click("GUIWindow_building_bulldoze/bulldoze_btn", "bulldoze, BuildingAction");
		Assert.Equal(new[] { "id=103" }, Play.Calls("/my/bulldoze"));
		// The refund of 22,500 raises 150,000 credits to 172,500 at once. Meanwhile the building
		// shows its demolition site and hides its level flag.
		Assert.Equal(172500, Credits());
		GridBuilding ccgpp = Grid("ccgpp").GetComponent<GridBuilding>();
		Assert.Equal("01_destruction_area", ccgpp.building_scheduled_image.GetComponent<UISprite>().spriteName);
		Assert.False(ccgpp.transform.Find("level_flag").gameObject.activeSelf);

		// After 11 seconds the object and the server row are gone, while the world still keeps
		// ccgpp as a building of level 0.
		Play.Later(11);
		Assert.Null(Grid("ccgpp"));
		Assert.Null(Row("ccgpp"));
		Assert.Equal(0, ddol.pGrid.GetWorldBuilding("slug", "ccgpp").level);
	}

	[Fact]
	public void TheNuclearPlantIsMaintainedForItsCost()
	{
		Play.Boot();
		((JArray)Play.Data("my_list_buildings_available")).Add(JObject.Parse("{'id': 13, 'slug': 'nspp', 'slot_class': 'plant', 'num_fields': 1, 'can_be_built': 0, 'title_en': 'Nuclear Power Plant', 'headline_en': '', 'description_basic_en': '', 'description_help_en': '', 'url_en': '', 'url_title_en': '', 'initial_cost_credits': '500000', 'initial_cost_tp': '100', 'initial_build_time': '60', 'initial_satisfaction_bonus': '-5', 'initial_running_cost': '1000', 'initial_consumption': '10', 'initial_output': '500', 'initial_image_path': '/img/buildings/nspp_01.png'}"));
		JObject nspp = Play.Own("nspp", 110, 13, 12, 1);
		nspp["payback"] = "0"; nspp["up_payback"] = "0";
		Play.Data("js_buildingInfo")["nspp"] = JObject.Parse("{'buttons': {'start': false, 'stop': false, 'extend': false, 'upgrade': false, 'care': true, 'bulldoze': true}}");
		Play.Login();

		Play.Click("_Grid/buildingWrapper/nspp/nspp", string.Empty);
		Transform care = Play.Window("GUIWindow_building_info").transform.Find("building_active/area_care");
		// Maintenance costs 5,000 and is due now, shown as 00:00:00, and the loading marker is
		// hidden once the status has come.
		Assert.Equal("5,000", care.Find("lbl_credits").GetComponent<UILabel>().text);
		Assert.Equal("00:00:00", care.Find("lbl_time").GetComponent<UILabel>().text);
		Assert.False(care.Find("_loading").gameObject.activeSelf);
		Assert.Equal("Demolish 1/6", Play.Text(care.parent.gameObject, "area_bulldoze/btn_bulldoze/btn_label"));
		Play.Click(Info + "building_active/area_care/btn_care", "maintain, BuildingAction");
		// Maintaining charges 5,000, which leaves 145,000. The status is then asked a second time
		// and reports no maintenance needed.
		Assert.Equal(new[] { "building_id=110" }, Play.Calls("/my/maintain"));
		Assert.Equal(145000, Credits());
		Assert.Equal(2, Play.Calls("/nspp/status").Count);
		Assert.Equal("false", Play.Data("nspp_status")["data"]["need_maintenance"].ToString().ToLower());

		// The plant is gone on the server: the status answers false and the window stops loading.
		((JArray)Play.Data("my_list_buildings")).Remove(Row("nspp"));
		// Reopened after its row is gone, the window asks for the status a third time and still
		// stops loading.
		Play.Click(Info + "CloseBtn", "btn_building_info, CloseWindow");
		Play.Click("_Grid/buildingWrapper/nspp/nspp", string.Empty);
		care = Play.Window("GUIWindow_building_info").transform.Find("building_active/area_care");
		Assert.Equal(3, Play.Calls("/nspp/status").Count);
		Assert.False(care.Find("_loading").gameObject.activeSelf);
	}

	[Fact]
	public void TheCitysHousesAreBuiltAndTornDownAsTheServerSays()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		// Edits to rows reach the client after Host.Server.Changed("world") and a 12-second wait,
		// which every step below repeats.
		JArray rows = (JArray)Play.Data("my_list_buildings");
		rows.Remove(Row("house"));
		// The house with id 201 is replaced by one with id 203, and houses appear on the grid as
		// civil_building_ plus their id.
		rows.Add(JObject.Parse("{'id': 203, 'buildings_available_id': 102, 'slug': 'house', 'is_passive_building': 1, 'field_id': 10, 'level': 1, 'active': 1, 'scheduled_action': '', 'valid_from': 1700000000, 'image_path': '/img/civil/house_02.png'}"));
		Host.Server.Changed("world");
		Play.Wait(12f);
		GridBuilding added = Grid("civil_building_203").GetComponent<GridBuilding>(), gone = Grid("civil_building_201").GetComponent<GridBuilding>();
		Assert.Equal(203, added.pBuilding.user_buildings_id);
		Assert.False(added.building_image.activeSelf);
		// The new house first shows a crane and the old one a bulldozer. After 11 seconds the old
		// one is gone and the new one shows the sprite named in its image path, house_02.
		Assert.True(added.building_scheduled_image.transform.Find("crane_animation").gameObject.activeSelf);
		Assert.True(gone.building_scheduled_image.transform.Find("bulldoze_animation").gameObject.activeSelf);

		Play.Later(11);
		Assert.Null(Grid("civil_building_201"));
		Assert.True(added.building_image.activeSelf);
		Assert.Equal("house_02", added.building_image.GetComponent<UISprite>().spriteName);

		// Changing only the image path of the standing house swaps its sprite after the next
		// update.
		rows.Last()["image_path"] = "/img/civil/house_03.png";
		Host.Server.Changed("world");
		Play.Wait(12f);
		Assert.Equal("house_03", added.building_image.GetComponent<UISprite>().spriteName);

		// With every house torn down, the next one is built all the same.
		rows.Remove(Row("house"));
		Host.Server.Changed("world");
		Play.Wait(12f);
		Play.Later(11);
		Assert.Null(Grid("civil_building_203"));
		// A house added after none were left is still placed, as civil_building_204.
		rows.Add(JObject.Parse("{'id': 204, 'buildings_available_id': 102, 'slug': 'house', 'is_passive_building': 1, 'field_id': 10, 'level': 1, 'active': 1, 'scheduled_action': '', 'valid_from': 1700000000, 'image_path': '/img/civil/house_01.png'}"));
		Host.Server.Changed("world");
		Play.Wait(12f);
		Assert.NotNull(Grid("civil_building_204"));
	}

	[Fact]
	public void BuildTimesCountDownWithoutABuildingsSchemaAndOnAGermanDevice()
	{
		Play.Boot();
		// srdcc is 1,200 seconds from the end of an upgrade and has no js_buildingInfo entry, yet
		// it is shown and counts down from 20:00, and ccgpp still loads.
		Row("srdcc")["scheduled_action"] = "upgrade";
		Row("srdcc")["valid_from"] = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1200;
		((JObject)Play.Data("js_buildingInfo")).Remove("srdcc");
		// An eta build time of "1.5" minutes is 90 seconds, shown as 01:30. A parse bound to de-DE
		// would read the dot as a group separator, so this checks that the build time is read
		// apart from the device culture.
		Play.Data("my_list_buildings_available").First(b => (string)b["slug"] == "eta")["initial_build_time"] = "1.5";
		Play.Login();
		Assert.True(Grid("srdcc").gameObject.activeSelf);
		Assert.Matches("^(20:00|19:5.)$", Play.Text(Grid("srdcc").gameObject, "countdown/cd_time"));
		Assert.NotNull(Grid("ccgpp"));

		// The culture is restored in finally, so later tests run under the old one.
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			Build("eta", 3);
			Assert.Matches("^(01:30|01:2.)$", Play.Text(Grid("eta").gameObject, "countdown/cd_time"));
		}
		finally { CultureInfo.CurrentCulture = culture; }
	}
}
