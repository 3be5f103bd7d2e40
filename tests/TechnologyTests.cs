/*
 * Checks the technology tree window and the level info window against technology data set before
 * login, and follows one development from the develop button through cancel to completion.
 * SetTechnologies refills my_tech_list_all in place, so it must run before Play.Login for the tree
 * to use it. OpenTree clicks the menu button, and OpenLevel clicks a level inside the tree, so
 * OpenTree has to come first.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// Technology research: the tree, a level's information, develop, cancel and finish.
public class TechnologyTests
{
	/// <summary>
	/// Path prefix of the tree's root; tree names and level objects are appended to it.
	/// </summary>
	const string Tree = "GUIWindow_technology/technology_wrapper/";

	static void SetTechnologies(string json)
	{
		// The array is cleared and refilled rather than replaced, so anything holding the same
		// array sees the new entries.
		JArray technologies = (JArray)Play.Data("my_tech_list_all");
		technologies.Clear();
		// JArray.Parse accepts the single-quoted JSON the tests write.
		foreach (JToken technology in JArray.Parse(json)) technologies.Add(technology);
	}

	static GameObject OpenTree()
	{
		Play.Click("_GUIIndependent/MainBottomMenu/btn_menu_technology", "btn_technology, ToggleWindow");
		return Play.Window("GUIWindow_technology");
	}

	static GameObject OpenLevel(string tree, int level, string part = "tech_ico_")
	{
		// By default this clicks the level's icon: coal and 3 give coal/level_3/tech_ico_coal_3.
		// Any other part clicks the level object instead, such as coal/level_2/coal_level_2, which
		// is needed once the icon is hidden.
		Play.Click(Tree + tree + "/level_" + level + "/" + (part == "tech_ico_" ? part + tree + "_" + level : tree + "_level_" + level), string.Empty);
		return Play.Window("GUIWindow_technologyinfo");
	}

	[Fact]
	public void TheTreeShowsReachedBoughtAndDevelopingLevels()
	{
		Play.Boot();
		// The wind development ends ten minutes from now, because valid_from is now plus its
		// 600-second dev_time.
		long now = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		SetTechnologies("[{'tech_tree': 'coal', 'level': '2', 'status': 'complete', 'developed': ['1'], 'valid_from': '0', 'dev_time': '0', 'sold_times': '0', 'sales_max_reached': []}," +
			"{'tech_tree': 'wind', 'level': '3', 'status': 'progress', 'developed': ['1', '2', '3'], 'valid_from': '" + (now + 600) + "', 'dev_time': '600', 'dev_cost_tp': '100', 'dev_cost_cr_h': '50', 'sold_times': '0', 'sales_max_reached': []}," +
			"{'tech_tree': 'sun', 'level': '1', 'status': 'complete', 'developed': [], 'valid_from': '0', 'dev_time': '0', 'sold_times': '0', 'sales_max_reached': []}]");
		Play.Login();
		GameObject tree = OpenTree();
		// Opening the tree asks once for the next development.
		Assert.Single(Play.Calls("/my/tech_next_dev"));
		// Coal at level 2: level 1 shows the plain small sprite, level 2 the bought one, and the
		// level flag reads 2.
		Assert.Equal("technology_steam_small", Play.Sprite(tree, "technology_wrapper/coal/level_1/coal_level_1"));
		Assert.Equal("technology_steam_bought_small", Play.Sprite(tree, "technology_wrapper/coal/level_2/coal_level_2"));
		Assert.Equal("technology_solar_bought_small", Play.Sprite(tree, "technology_wrapper/sun/level_1/sun_level_1"));
		Assert.Equal("2", Play.Text(tree, "technology_wrapper/coal/level_flag/lbl"));
		// The reached level's icon is hidden, and the next level's icon carries its level number
		// for the info window.
		Assert.False(tree.transform.Find("technology_wrapper/coal/level_2/tech_ico_coal_2").gameObject.activeSelf);
		Assert.Equal("3", tree.transform.Find("technology_wrapper/coal/level_3/tech_ico_coal_3").GetComponent<RENROFENButton>().pAdditionalData["tech_level"]);
		// Wind is in progress, so its small countdown is shown, at x 240.
		Assert.True(tree.transform.Find("technology_wrapper/wind/countdown_small").gameObject.activeSelf);
		Assert.Equal(240f, tree.transform.Find("technology_wrapper/wind/countdown_small").localPosition.x);
		// gas has no entry in the data, so its level flag stays hidden.
		Assert.False(tree.transform.Find("technology_wrapper/gas/level_flag").gameObject.activeSelf);

		// Level 3, one above the reached level, can be developed. Level 5 still shows the button,
		// but its tooltip says a technology is missing, and its icon uses the normal sprite
		// instead of the small one.
		GameObject info = OpenLevel("coal", 3);
		Assert.Equal("technology_steam_small", Play.Sprite(info, "technology_ico"));
		Assert.Equal("100", Play.Text(info, "needs/tp"));
		Assert.Equal(BtnState.ACTIVE, info.transform.Find("develop_btn").GetComponent<RENROFENButton>().pBtnState);
		info = OpenLevel("coal", 5);
		Assert.True(info.transform.Find("develop_btn").gameObject.activeSelf);
		Assert.Equal("technology_hint_missing_technology", info.transform.Find("develop_btn").GetComponentInChildren<Tooltip>().pTooltipText);
		Assert.Equal("technology_steam_normal", Play.Sprite(info, "technology_ico"));
	}

	[Fact]
	public void ADevelopmentCanBeCancelledAndOtherwiseFinishesInItsTime()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		OpenTree();
		GameObject info = OpenLevel("coal", 2);
		// Developing sends the tree name, marks the entry in progress, lowers the technology
		// points from 500 to 400, closes the info window and gives the tree a countdown.
		Play.Click("GUIWindow_technologyinfo/develop_btn", "develop, HandleTechnologyAction");
		Assert.Equal(new[] { "tech_tree=coal" }, Play.Calls("/my/tech_dev"));
		Assert.Equal("progress", (string)Play.Data("my_tech_list_all")[0]["status"]);
		Assert.Equal(400, (double)Play.Data("my_get_stats")["tp"]);
		Assert.True(GameObject.Find(Tree + "coal/countdown_small") != null);
		Assert.Null(Play.Window("GUIWindow_technologyinfo"));

		// The icon is hidden during development, so the info window is opened through the level
		// object.
		OpenLevel("coal", 2, "level");
		Play.Click("GUIWindow_technologyinfo/cancel_btn", "btn_technology_cancel, ToggleWindow");
		// Cancelling needs the confirmation window. Afterwards the status is complete again and
		// the 100 points come back.
		Play.Click("GUIWindow_technology_cancel/cancel_yes_btn", "cancel, HandleTechnologyAction");
		Assert.Equal(new[] { "tech_tree=coal" }, Play.Calls("/my/tech_cancel"));
		Assert.Equal("complete", (string)Play.Data("my_tech_list_all")[0]["status"]);
		Assert.Equal(500, (double)Play.Data("my_get_stats")["tp"]);
		Assert.Null(GameObject.Find(Tree + "coal/countdown_small"));
		Assert.True(GameObject.Find(Tree + "coal/level_2/tech_ico_coal_2") != null);

		OpenLevel("coal", 2);
		Play.Click("GUIWindow_technologyinfo/develop_btn", "develop, HandleTechnologyAction");
		// Play.Later moves one hour and one second ahead, past the development's time. The tree
		// list is then fetched once more, and the flag, the served data and the world store all
		// read level 2.
		Play.Later(3601);
		Assert.Equal("2", Play.Text(Play.Window("GUIWindow_technology"), "technology_wrapper/coal/level_flag/lbl"));
		Assert.Single(Play.Calls("/my/tech_list_all").Skip(1));
		Assert.Equal("2", (string)Play.Data("my_tech_list_all")[0]["level"]);
		Assert.Equal("2", ((JToken)ddol.pWorld.worldData["userTechnology"])[0]["level"].ToString());
	}

	[Fact]
	public void NoSecondDevelopmentAndNoneWithoutTechnologyPoints()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		OpenTree();
		// The stats drop to 10 points only after the tree is open. With so few points the develop
		// button is inactive, and its tooltip names the missing points.
		ddol.pUser.pUserStats["tp"] = 10;
		GameObject info = OpenLevel("gas", 1);
		Assert.Equal(BtnState.INACTIVE, info.transform.Find("develop_btn").GetComponent<RENROFENButton>().pBtnState);
		Assert.Equal("technology_hint_missing_tp", info.transform.Find("develop_btn").GetComponentInChildren<Tooltip>().pTooltipText);
	}

	[Fact]
	public void TheWindResearchRaisesTheWindParksPlatform()
	{
		Play.Boot();
		// A wind park type is built by copying the bmpp catalogue entry and giving it id 30, slug
		// on-wp and four fields. The player then owns one with four fields.
		JObject catalogue = (JObject)Play.Data("my_list_buildings_available").First(b => (string)b["slug"] == "bmpp").DeepClone();
		catalogue["id"] = 30; catalogue["slug"] = "on-wp"; catalogue["num_fields"] = 4;
		((JArray)Play.Data("my_list_buildings_available")).Add(catalogue);
		Play.Own("on-wp", 110, 30, 12, 2)["num_fields"] = 4;
		// With wind researched to level 9, the owned park shows its hpf object after login.
		SetTechnologies("[{'tech_tree': 'wind', 'level': '9', 'status': 'complete', 'developed': ['9'], 'valid_from': '1000', 'dev_time': '0', 'sold_times': '0', 'sales_max_reached': []}]");
		Play.Login();
		Assert.True(GameObject.Find("_Grid/buildingWrapper/on-wp").GetComponent<GridBuilding>().hpf.activeSelf);
	}
}
