/*
 * These tests play through the highscore, other players' profiles and cities, and the player's own
 * cities. They use Play's click and wait helpers and check both the windows the game shows and the
 * requests the server records. The visit test walks from the highscore to a profile, into that
 * player's city and home again. The own-cities test calls Own between Boot and Login, so the
 * server's building list already holds the extra building when the city loads. It then founds a
 * third city and switches back to the first.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The highscore, another player's profile and city, and the player's own cities.
public class PlayersTests
{
	/// <summary>
	/// Path prefix of the satisfaction menu's HUD toggles; the button names below are appended to
	/// it.
	/// </summary>
	const string Info = "_GUIIndependent/PlayerInfoTab/SatisfactionMenu/";

	[Fact]
	public void TheHighscoreOpensAtThePlayersPage()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		Play.Click(Info + "toggle_highscore", "btn_highscore, ToggleWindow");
		// Rank 20 fits the request for page 2 and the rank in slot 10, which suggests ten slots
		// per page: ranks 11 to 20 fill page 2.
		Assert.Equal("20", ddol.pUser.pUserRank);
		Assert.Equal(new[] { "page=2" }, Play.Calls("/world/get_highscores"));
		GameObject window = Play.Window("GUIWindow_highscore");
		Assert.Equal("2", Play.Text(window, "_pagination/current_page"));
		Assert.Equal("3", Play.Text(window, "_pagination/total_pages"));
		Assert.Equal("20", Play.Text(window, "highscore_slot_10/lbl_rank"));
		Assert.Equal("Player4711", Play.Text(window, "highscore_slot_10/lbl_screen_name"));
		// The player's own row shows no profile button.
		Assert.False(window.transform.Find("highscore_slot_10/profile_btn_10").gameObject.activeSelf);

		Play.Click("GUIWindow_highscore/_pagination/last", "last, LoadHighscorePage");
		Assert.Equal("page=3", Play.Calls("/world/get_highscores").Last());
		// Page 3 of 3 is only partly filled, so its fifth slot is hidden.
		Assert.False(window.transform.Find("highscore_slot_05").gameObject.activeSelf);
		Play.Click("GUIWindow_highscore/_pagination/first", "first, LoadHighscorePage");
		Assert.Equal("Grace_Hopper", Play.Text(window, "highscore_slot_01/lbl_screen_name"));
		Assert.Equal("Power Union", Play.Text(window, "highscore_slot_01/lbl_network_name"));
		// The slot's profile button carries the user id in pAdditionalData; the profile request
		// later sends it as world_id.
		Assert.Equal("11", window.transform.Find("highscore_slot_01/profile_btn_01").GetComponent<RENROFENButton>().pAdditionalData["user_id"]);
		Play.Click("GUIWindow_highscore/_pagination/last", "last, LoadHighscorePage");
		// The calls ask for page 2 on opening, then page 3, then page 1. The second click on last
		// sends nothing new, so a page already loaded is not requested again.
		Assert.Equal(3, Play.Calls("/world/get_highscores").Count);

		// Its HUD button closes it, and opens it again.
		Play.Click(Info + "toggle_highscore", string.Empty);
		Assert.False(ddol.pGUIDependent.IsWindowVisible("GUIWindow_highscore"));
		Play.Click(Info + "toggle_highscore", string.Empty);
		Assert.True(ddol.pGUIDependent.IsWindowVisible("GUIWindow_highscore"));
	}

	[Fact]
	public void AnotherPlayersCityIsVisitedAndLeft()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		Play.Click(Info + "toggle_highscore", "btn_highscore, ToggleWindow");
		Play.Click("GUIWindow_highscore/_pagination/first", "first, LoadHighscorePage");
		Play.Click("GUIWindow_highscore/highscore_slot_01/profile_btn_01", string.Empty);
		// The profile is fetched by the id from the slot's button, and screen_name is sent empty.
		Assert.Equal("world_id=11&token=t-grace&screen_name=", Play.Calls("/their/get_profile").Single());
		GameObject profile = Play.Window("GUIWindow_others_profile");
		Assert.Equal("Grace_Hopper", Play.Text(profile, "static_data/user_name"));
		Assert.Equal("Cobol City", Play.Text(profile, "city_wrapper/user_cityname"));
		Assert.Equal("Power Union", Play.Text(profile, "city_wrapper/user_network"));
		// Two pages mean two cities; next and prev switch between them, and prev returns to the
		// first city before the visit.
		Assert.Equal("2", Play.Text(profile, "_pagination/total_pages"));
		Play.Click("GUIWindow_others_profile/_pagination/next", "next, ToggleOthersCity");
		Assert.Equal("Harbor", Play.Text(profile, "city_wrapper/user_cityname"));
		Play.Click("GUIWindow_others_profile/_pagination/prev", "prev, ToggleOthersCity");

		Play.Click("GUIWindow_others_profile/Visit_Btn", string.Empty);
		Assert.False(ddol.pWorld.pAtOwnCity);
		// The grid is rebuilt from the visited city's buildings; names are compared in child order
		// of the building wrapper.
		Assert.Equal(new[] { "goc", "emb", "ccgpp", "civil_building_0" }, ddol.pGrid.pBuildingWrapper.Cast<Transform>().Select(t => t.name));
		// The satisfaction menu belongs to the player's own city, so it is hidden during a visit.
		Assert.False(ddol.pGUIIndependent.SatisfactionMenu.activeInHierarchy);
		Assert.True(GameObject.FindGameObjectsWithTag("Car").Length > 0);
		int polls = Play.Calls("/my/last_updated").Count;
		Play.Wait(12f);
		// No /my/last_updated poll goes out during twelve seconds of a visit.
		Assert.Equal(polls, Play.Calls("/my/last_updated").Count);

		// The visit's window closed, the player goes home.
		Play.Click("GUIWindow_city_data/CloseBtn", "btn_city_data, CloseWindow");
		Play.Click("_GUIIndependent/MainBottomMenu/btn_return_to_city", "return, ReturnToOwnCity");
		Assert.True(ddol.pWorld.pAtOwnCity);
		// The player's own buildings come back, and the profile window that led to the visit stays
		// open.
		Assert.Equal(new[] { "goc", "srdcc", "ccgpp", "civil_building_201" }, ddol.pGrid.pBuildingWrapper.Cast<Transform>().Select(t => t.name));
		Assert.True(ddol.pGUIDependent.IsWindowVisible("GUIWindow_others_profile"));
		Play.Wait(11f);
		// Once home, polling resumes within eleven seconds.
		Assert.True(Play.Calls("/my/last_updated").Count > polls);

		// Every other player's city can be visited.
		Play.Click("GUIWindow_highscore/highscore_slot_02/profile_btn_02", string.Empty);
		Play.Click("GUIWindow_others_profile/Visit_Btn", string.Empty);
		// A second player's city loads the same way, with a different set of buildings.
		Assert.Equal(new[] { "goc", "ccgpp" }, ddol.pGrid.pBuildingWrapper.Cast<Transform>().Select(t => t.name));

		// A city that the server does not show leaves the player at home, with the windows that led there.
		Play.Click("_GUIIndependent/MainBottomMenu/btn_return_to_city", string.Empty);
		((JObject)Play.Data("worlds").First(w => (string)w["world_id"] == "11")).Remove("buildings");
		Play.Click("GUIWindow_highscore/highscore_slot_01/profile_btn_01", string.Empty);
		Play.Click("GUIWindow_others_profile/Visit_Btn", string.Empty);
		// The server data for world 11 lacks its buildings, so the visit fails and the player
		// stays in the own city.
		Assert.True(ddol.pWorld.pAtOwnCity);
		Assert.True(ddol.pGUIDependent.IsWindowVisible("GUIWindow_highscore"));
		Assert.True(ddol.pGUIDependent.IsWindowVisible("GUIWindow_others_profile"));
	}

	[Fact]
	public void TheOwnCitiesAreListedSwitchedAndFounded()
	{
		DontDestroyOnLoad ddol = Play.Boot();
		// The row is cloned from the government office, so it has that row's other fields and is
		// placed before Login loads the city.
		Play.Own("emb", 104, 6, 3, 2);
		Play.Login();
		Play.Click(Info + "toggle_points", "btn_points, ToggleWindow");
		GameObject points = Play.Window("GUIWindow_points");
		Assert.Equal("Mytown", Play.Text(points, "col_wrapper_01/lbl_city_name"));
		Assert.Equal("Seaside", Play.Text(points, "col_wrapper_02/lbl_city_name"));
		// There are only two cities, so the third column is hidden.
		Assert.False(points.transform.Find("col_wrapper_03").gameObject.activeSelf);
		Play.Click(Info + "toggle_points", string.Empty);
		Assert.False(ddol.pGUIDependent.IsWindowVisible("GUIWindow_points"));
		Play.Click(Info + "toggle_points", string.Empty);
		Assert.True(ddol.pGUIDependent.IsWindowVisible("GUIWindow_points"));

		Play.Click("_GUIIndependent/MainBottomMenu/btn_menu_city", "btn_city_overview, ToggleWindow");
		Transform towns = Play.Window("GUIWindow_city_overview").transform.Find("scroll_view_cities/ui_cities");
		// The current city's row is marked with the mouseover background sprite.
		Assert.Equal("building_btn_background_mouseover", Play.Sprite(towns.gameObject, "town_01/_state_img"));
		// Cities are indexed from zero: town_01 is sub_id 0 (see the switch below) and town_02 is
		// 1.
		Assert.Equal("1", towns.Find("town_02/btn_switch").GetComponent<RENROFENButton>().pAdditionalData["sub_id"]);
		// A third slot offers founding because only two cities exist.
		Assert.True(towns.Find("town_03/btn_create").gameObject.activeSelf);

		Play.Click("GUIWindow_city_overview/scroll_view_cities/ui_cities/town_03/btn_create", "btn_city_create, ToggleWindow");
		Play.Do("type GUIWindow_city_create Abc");
		Play.Click("GUIWindow_city_create/btn_ok", "create, CreateCity");
		// The three-letter name is refused without any /my/create request.
		Assert.Empty(Play.Calls("/my/create"));
		Play.Do("type GUIWindow_city_create Hilltop");
		Play.Click("GUIWindow_city_create/btn_ok", "create, CreateCity");
		Play.Wait(6f);
		Assert.Equal("map_id=1&world_name=Hilltop&is_child=1", Play.Calls("/my/create").Single());
		// The new city gets the next index: sub 0 and 1 already exist, so it starts as sub_id=2.
		Assert.Equal("sub_id=2", Play.Calls("/game/start").Last());
		Assert.Equal("SCENE_PHONE", Application.loadedLevelName);
		Assert.Equal(3, ddol.pUser.pUserWorldID);
		Assert.Equal("Hilltop", Play.Text(ddol.pGUIIndependent.SatisfactionMenu, "user_cityname"));
		// A new city starts with the government office alone.
		Assert.Equal(new[] { "goc" }, ddol.pGrid.pBuildingWrapper.Cast<Transform>().Select(t => t.name));
		Assert.Equal("goc_01", Play.Sprite(ddol.pGrid.pBuildingWrapper.gameObject, "goc/goc/building_sprite"));

		// Back to the first city.
		Play.Click("_GUIIndependent/MainBottomMenu/btn_menu_city", "btn_city_overview, ToggleWindow");
		Play.Click("GUIWindow_city_overview/scroll_view_cities/ui_cities/town_01/btn_switch", "switch, SwitchCity");
		// Six seconds let the game restart on the chosen city before its name is checked.
		Play.Wait(6f);
		Assert.Equal("sub_id=0", Play.Calls("/game/start").Last());
		Assert.Equal("Mytown", Play.Text(ddol.pGUIIndependent.SatisfactionMenu, "user_cityname"));
	}
}
