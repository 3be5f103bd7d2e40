/*
 * Drives the building menu and the building information window through their buttons, then checks
 * labels, colours, sprites, button states and the additional data stored on menu buttons. Each
 * test starts its own game through Play. It either starts logged in, or boots first so the
 * server's rows can be edited before Play.Login. Play.Calls returns the requests the server saw,
 * so the tests can check what the UI sent.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The building menu and the building information window.
public class BuildingMenuTests
{
	/// <summary>
	/// Path prefix of the menu window, joined to child paths for Play.Click.
	/// </summary>
	const string Menu = "GUIWindow_buildingsmenu/";

	/// <summary>
	/// Builds the path of a menu entry's button from its tab's view name. For "scroll_view_plant",
	/// Substring(12) drops the twelve characters of "scroll_view_" and leaves "plant", which gives
	/// scroll_view_plant/ui_plant/ccgpp/menu_item_ccgpp.
	/// </summary>
	static RENROFENButton Entry(GameObject menu, string view, string slug) { return menu.transform.Find(view + "/ui_" + view.Substring(12) + "/" + slug + "/menu_item_" + slug).GetComponent<RENROFENButton>(); }

	[Fact]
	public void TheMenuListsEachBuildingWithItsCostsAndLocks()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		// Five tp is set before the menu opens, so the tp cost of hvdcss below is shown in red
		// while its coin cost stays white.
		ddol.pUser.pUserStats["tp"] = 5;
		Play.Click("_GUIIndependent/MainBottomMenu/btn_menu_building", "btn_buildingsmenu, ToggleWindow");
		GameObject menu = Play.Window("GUIWindow_buildingsmenu");
		// Opening the menu asks the server for the available buildings, and the newest such
		// request is checked.
		Assert.Equal("xxs=true", Play.Calls("/my/list_buildings_available").Last());
		// The plant tab opens by default, with its item selected and the additional view hidden.
		Assert.True(menu.transform.Find("scroll_view_plant").gameObject.activeSelf);
		Assert.False(menu.transform.Find("scroll_view_additional").gameObject.activeSelf);
		Assert.Equal(BtnState.SELECTED, menu.transform.Find("Window/_menu/item_plant").GetComponent<RENROFENButton>().pBtnState);

		RENROFENButton ccgpp = Entry(menu, "scroll_view_plant", "ccgpp");
		// ccgpp is already owned, so its entry is flagged built, uses the active info key and
		// shows the already-built marker in its cost area.
		Assert.Equal("true", ccgpp.pAdditionalData["built"]);
		Assert.Equal("btn_building_info_active", ccgpp.pBtnOriginalKey);
		Assert.True(menu.transform.Find("scroll_view_plant/ui_plant/ccgpp/building_costs/already_built").gameObject.activeSelf);

		RENROFENButton hvdcss = Entry(menu, "scroll_view_additional", "hvdcss");
		// hvdcss is neither built nor locked and can be built, so its lock stays hidden, unlike
		// those of emb and cm.
		Assert.Equal(new[] { "false", "false", "1" }, new[] { "built", "locked", "can_be_built" }.Select(k => hvdcss.pAdditionalData[k]));
		Assert.Equal("50,000", Play.Text(menu, "scroll_view_additional/ui_additional/hvdcss/building_costs/costs_coins"));
		Assert.Equal(Color.red, menu.transform.Find("scroll_view_additional/ui_additional/hvdcss/building_costs/costs_tp").GetComponent<UILabel>().color);
		Assert.Equal(Color.white, menu.transform.Find("scroll_view_additional/ui_additional/hvdcss/building_costs/costs_coins").GetComponent<UILabel>().color);
		Assert.True(menu.transform.Find("scroll_view_additional/ui_additional/emb/lock").gameObject.activeSelf);
		Assert.False(menu.transform.Find("scroll_view_additional/ui_additional/hvdcss/lock").gameObject.activeSelf);
		Assert.Equal("true", Entry(menu, "scroll_view_additional", "cm").pAdditionalData["locked"]);
		Assert.True(menu.transform.Find("scroll_view_additional/ui_additional/cm/lock").gameObject.activeSelf);

		// Switching tabs shows the additional view, hides the plant view and moves the selected
		// state to the additional item.
		Play.Click(Menu + "Window/_menu/item_additional", "GUIWindow_buildingsmenu-scroll_view_additional, ToggleTab");
		Assert.True(menu.transform.Find("scroll_view_additional").gameObject.activeSelf);
		Assert.False(menu.transform.Find("scroll_view_plant").gameObject.activeSelf);
		Assert.Equal(BtnState.SELECTED, menu.transform.Find("Window/_menu/item_additional").GetComponent<RENROFENButton>().pBtnState);
	}

	[Fact]
	public void TheInformationWindowShowsTheBuildingsStateLinesAndLiveData()
	{
		Play.Boot();
		// The row is edited after Play.Boot and before Play.Login, so the world loads with ccgpp
		// switched off.
		JToken ccgppRow = Play.Data("my_list_buildings").First(b => (string)b["slug"] == "ccgpp");
		ccgppRow["active"] = 0;
		Play.Login();
		Play.Click("_Grid/buildingWrapper/ccgpp/ccgpp", string.Empty);
		GameObject info = Play.Window("GUIWindow_building_info");
		// With active at 0 the level label gets the shut-down suffix, and the start button
		// replaces the stop button.
		Assert.Equal("Level 2 (shut down)", Play.Text(info, "building_active/building_lvl"));
		Assert.True(info.transform.Find("building_active/btn_start").gameObject.activeSelf);
		Assert.False(info.transform.Find("building_active/btn_stop").gameObject.activeSelf);
		Assert.Equal("70,000", Play.Text(info, "building_active/area_upgrade/lbl_credits"));
		Assert.Equal("+ 22,500", Play.Text(info, "building_active/area_bulldoze/lbl_credits"));
		Assert.Equal("Output", Play.Text(info, "line_01/lbl_type"));
		Assert.Equal("40", Play.Text(info, "line_01/value_lbl"));
		// Live data compares the nominal output of 40 with the current 38: (38 - 40) / 40 gives -
		// 5.00 %, and 38 / 40 gives the 95% performance headline.
		Assert.Equal("38", Play.Text(info, "content_live_data/line_01/value_lbl_current"));
		Assert.Equal("- 5.00 %", Play.Text(info, "content_live_data/line_01/value_lbl_difference"));
		Assert.Equal("Current performance 95%", Play.Text(info, "content_live_data/headline_performance"));
		Assert.Equal("ccgpp", Play.Sprite(info, "building_image"));
	}

	[Fact]
	public void ABuildingUnderConstructionShowsItsFastenPriceAndCancel()
	{
		Play.Boot();
		JToken srdcc = Play.Data("my_list_buildings").First(b => (string)b["slug"] == "srdcc");
		// A build of srdcc at level 0 that ends 600 seconds from now puts the building under
		// construction when the world loads.
		srdcc["scheduled_action"] = "build";
		srdcc["level"] = 0;
		srdcc["valid_from"] = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 600;
		Play.Login();
		Play.Click("_Grid/buildingWrapper/srdcc/srdcc", string.Empty);
		GameObject info = Play.Window("GUIWindow_building_info");
		// While a building is under construction, both the active and the information panels are
		// hidden and the name label moves to -350, 190.
		Assert.False(info.transform.Find("building_active").gameObject.activeSelf);
		Assert.False(info.transform.Find("building_information").gameObject.activeSelf);
		Assert.Equal(new Vector3(-350f, 190f, 0f), info.transform.Find("building_name").localPosition);
		Assert.Equal("Cancel building", Play.Text(info, "btn_cancel_action/btn_label"));
		Assert.Equal("10", Play.Text(info, "btn_fasten_action/lbl_tp"));
		// The fasten button carries the owned building's id, 102 here, for the finish request.
		Assert.Equal("102", info.transform.Find("btn_fasten_action/btn_fasten").GetComponentInChildren<RENROFENButton>().pAdditionalData["building_user_id"]);
	}

	[Fact]
	public void AnUnbuiltBuildingFromTheMenuOffersItsBuildWithItsFirstLevel()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		Play.Click("_Grid/buildingWrapper/srdcc/srdcc", string.Empty);
		// The window's sound clip follows the building opened: scienceCenter for srdcc here,
		// gridOrgaCenter for sgoc below.
		Assert.Same(ddol.pSoundHandler.scienceCenter, Play.Window("GUIWindow_building_info").GetComponent<AudioSource>().clip);
		Play.Click("_GUIIndependent/MainBottomMenu/btn_menu_building", "btn_buildingsmenu, ToggleWindow");
		Play.Click(Menu + "Window/_menu/item_additional", "GUIWindow_buildingsmenu-scroll_view_additional, ToggleTab");
		// GameObject.Find skips inactive objects, so null shows that the plant view is hidden
		// after the tab switch.
		Assert.Null(GameObject.Find(Menu + "scroll_view_plant"));
		Play.Click(Menu + "scroll_view_additional/ui_additional/sgoc/menu_item_sgoc", "btn_building_info, ToggleWindow");

		GameObject info = Play.Window("GUIWindow_building_info");
		// Opening the information window from the menu leaves the menu visible behind it.
		Assert.True(ddol.pGUIDependent.IsWindowVisible("GUIWindow_buildingsmenu"));
		Assert.True(info.transform.Find("building_information").gameObject.activeSelf);
		Assert.False(info.transform.Find("building_active").gameObject.activeSelf);
		// An unbuilt building shows the information panel. Its build button carries the catalogue
		// id 9, and its lines show the first level's values.
		Assert.Equal("9", info.transform.Find("building_information/BuildBtn").GetComponentInChildren<RENROFENButton>().pAdditionalData["building_id"]);
		Assert.Equal("125.00 %", Play.Text(info, "line_01/value_lbl"));
		Assert.Equal("Grid stability", Play.Text(info, "line_01/lbl_type"));
		Assert.Same(ddol.pSoundHandler.gridOrgaCenter, info.GetComponent<AudioSource>().clip);
	}
}
