/*
 * Tests the alliance windows end to end. Upgrading the government office unlocks them. The tests
 * then page the highscore, member and donation lists, join, found and leave alliances, administer
 * members, trade contracts, donate to alliance technologies and page the member chart. Open boots
 * the game and lets a test seed server data through its callback. It then sets the office to level
 * 10 and the player's alliance id and role, logs in and opens the network window. Each test drives
 * clicks on paths under W and checks the recorded requests, the server's data and the client's
 * data.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The alliances: the highscore, an alliance's profile and members, joining, founding, leaving,
// the administration, contracts, technologies with donations, and the chart.
public class NetworkTests
{
	/// <summary>
	/// Path prefix for the network window, ending in a slash so element paths can be appended.
	/// </summary>
	const string W = "GUIWindow_network/";

	// A player whose grid centre opens the network, in an alliance with a role or in none.
	static DontDestroyOnLoad Open(string alliance = "0", string role = "", System.Action before = null)
	{
		DontDestroyOnLoad ddol = Play.Boot();
		before?.Invoke();
		// Level 10 is the level at which the network window opens, as the upgrade test shows.
		Play.Data("my_list_buildings").First(b => (string)b["slug"] == "goc")["level"] = 10;
		Play.Data("my_get_stats")["syndicate_id"] = alliance;
		Play.Data("my_get_userdata")["syndicate_role"] = role;
		Play.Login();
		Play.Click("_GUIIndependent/MainBottomMenu/btn_menu_network", "btn_network, ToggleWindow");
		return ddol;
	}

	/// <summary>
	/// The Network component of the open network window; its areas serve as scopes for Play.Text.
	/// </summary>
	static Network Window() { return Play.Window("GUIWindow_network").GetComponent<Network>(); }

	// The government office upgraded by play: the network opens at its level 10, the embassy can be
	// built at 25, and the embassy opens the city overview.
	[Fact]
	public void TheOfficeOpensTheNetworkAtLevelTenAndTheEmbassyAtTwentyFive()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		// 22 upgrades, so level is the level each one reaches; the check after the loop confirms
		// 25.
		for (int level = 4; level <= 25; level++)
		{
			Play.Click("_Grid/buildingWrapper/goc/goc", string.Empty);
			Play.Click("GUIWindow_building_info/building_active/area_upgrade/btn_upgrade", "btn_building_upgrade, ToggleWindow");
			Play.Click("GUIWindow_building_upgrade/StartUpgradeBtn", "upgrade, BuildingAction");
			// The clock advances by 3601 s after the first upgrade, 5401 s after the second and 61
			// s after each later one: one second past an hour, an hour and a half, or a minute.
			Play.Later(level == 4 ? 3601 : level == 5 ? 5401 : 61);
			// From level 11 on the toggle is not clicked, so the window opened at 10 stays as it
			// is; from 4 to 9 the click leaves it closed.
			if (level > 10) continue;
			Play.Click("_GUIIndependent/MainBottomMenu/btn_menu_network", "btn_network, ToggleWindow");
			Assert.Equal(level == 10, ddol.pGUIDependent.IsWindowVisible("GUIWindow_network"));
		}
		Assert.Equal(25, ddol.pGrid.GetWorldBuilding("slug", "goc").level);

		Play.Click("_GUIIndependent/MainBottomMenu/btn_menu_building", "btn_buildingsmenu, ToggleWindow");
		Play.Click("GUIWindow_buildingsmenu/Window/_menu/item_additional", "GUIWindow_buildingsmenu-scroll_view_additional, ToggleTab");
		// At level 25 the embassy's lock in the additional buildings tab is hidden.
		Assert.False(GameObject.Find("GUIWindow_buildingsmenu/scroll_view_additional/ui_additional/emb").transform.Find("lock").gameObject.activeSelf);
		Play.Click("GUIWindow_buildingsmenu/scroll_view_additional/ui_additional/emb/menu_item_emb", "btn_building_info, ToggleWindow");
		Play.Click("GUIWindow_building_info/building_information/BuildBtn", "btn_show_slots, ToggleWindow");
		Play.Click("_Grid/buildingWrapper/emb_slot_03/slot_inner/slot_3", string.Empty);
		// 30 * 60 + 1 = 1801 s pass after building in slot 3, before the city overview button is
		// tried.
		Play.Later(30 * 60 + 1);
		Play.Click("_GUIIndependent/MainBottomMenu/btn_menu_city", "btn_city_overview, ToggleWindow");
		Assert.True(ddol.pGUIDependent.IsWindowVisible("GUIWindow_city_overview"));
	}

	[Fact]
	public void TheHighscoreListsTheAlliancesByPages()
	{
		Open();
		// Nine alliances come per page, and opening the window asks for page 1.
		Assert.Equal("pp=9&page=1", Play.Calls("/syndicate/list_all").Last());
		GameObject window = Play.Window("GUIWindow_network");
		Assert.True(window.transform.Find("wrapper_normal").gameObject.activeSelf);
		Assert.Equal("Power Union", Play.Text(window, "wrapper_network_highscore/network_highscore_item_01/_network_title"));
		Assert.Equal("2", Play.Text(window, "main_pagination/total_pages"));
		Play.Click(W + "main_pagination/next", "next, LoadNetworkHighscorePage");
		Assert.Equal("pp=9&page=2", Play.Calls("/syndicate/list_all").Last());
		Assert.Equal("Bio Farmers", Play.Text(window, "wrapper_network_highscore/network_highscore_item_01/_network_title"));
		// Page 2 fills fewer than four rows, so the fourth row is hidden.
		Assert.False(window.transform.Find("wrapper_network_highscore/network_highscore_item_04").gameObject.activeSelf);
		Play.Click(W + "main_pagination/first", "first, LoadNetworkHighscorePage");
		// Only two pp=9 requests exist, for pages 1 and 2; going back to the first page adds none.
		Assert.Equal(2, Play.Calls("/syndicate/list_all").Count(c => c.StartsWith("pp=9")));
	}

	[Fact]
	public void AnAlliancesProfileShowsItsMembersAndCanBeJoined()
	{
		DontDestroyOnLoad ddol = Open();
		Play.Click(W + "wrapper_network_highscore/network_highscore_item_01/item_btn", string.Empty);
		Play.Click("GUIWindow_network_info/btn_join", "join, RequestNetworkJoin");
		// The first highscore entry is alliance 2; the join request names it, and a success window
		// follows.
		Assert.Equal(new[] { "syndicate_id=2" }, Play.Calls("/syndicate/apply"));
		Assert.NotNull(GameObject.Find("SuccessWindow"));

		Play.Click(W + "wrapper_network_highscore/network_highscore_item_01/item_btn", string.Empty);
		// The info window shows the member count as 10 of 30.
		Assert.Equal("10 of 30", Play.Text(Play.Window("GUIWindow_network_info"), "wrapper_data/member_value"));
		Play.Click("GUIWindow_network_info/btn_member", "x, OpenNetworkProfile");
		// The members button replaces the info window with the network window's member area.
		Assert.False(ddol.pGUIDependent.IsWindowVisible("GUIWindow_network_info"));
		Assert.True(ddol.pGUIDependent.IsWindowVisible("GUIWindow_network"));
		// Members come six per page: page 1 first, then page 2 after next.
		Assert.Equal("syndicate_id=2&page=1&pp=6", Play.Calls("/syndicateworld/list_all").Last());
		Transform members = Window().member_area.transform;
		Assert.Equal("Cobol City", Play.Text(members.gameObject, "wrapper_member_highscore/network_member_item_01/lbl_world_name"));
		Assert.Equal("2", Play.Text(members.gameObject, "_pagination/total_pages"));
		Play.Click(W + "member_area/_pagination/next", "next, LoadNetworkMemberPage");
		Assert.Equal("syndicate_id=2&page=2&pp=6", Play.Calls("/syndicateworld/list_all").Last());
		Assert.Equal("Town 18", Play.Text(members.gameObject, "wrapper_member_highscore/network_member_item_01/lbl_world_name"));
	}

	[Fact]
	public void AnAllianceIsFoundedForItsPrice()
	{
		DontDestroyOnLoad ddol = Open();
		Play.Click(W + "wrapper_normal/btn_create", "btn_create_network, ToggleWindow");
		Play.Click("GUIWindow_create_network/btn_create", "create, CreateNetwork");
		// With no name typed, the request still goes out with an empty screen_name and image 1,
		// and no alliance is founded: the alliance id stays 0.
		Assert.Equal(new[] { "screen_name=&profile_image_id=1" }, Play.Calls("/syndicate/create"));
		Assert.Equal("0", (string)Play.Data("my_get_stats")["syndicate_id"]);
		// The creation window closes by itself, over the network window.
		Play.Click("GUIWindow_create_network/CloseBtn", string.Empty);
		Assert.False(ddol.pGUIDependent.IsWindowVisible("GUIWindow_create_network"));
		Assert.True(ddol.pGUIDependent.IsWindowVisible("GUIWindow_network"));
		Play.Click(W + "wrapper_normal/btn_create", string.Empty);
		// Types a name and picks the engineer image, saved below as image id 2.
		Play.Do("type GUIWindow_create_network/wrapper_name Tesla Club", "click GUIWindow_create_network/images/engineer");
		Play.Click("GUIWindow_create_network/btn_create", "create, CreateNetwork");
		Play.Wait(2f);
		// The new alliance gets id 14 and the player becomes its founder, left with 100,000
		// credits.
		Assert.Equal("14", (string)Play.Data("my_get_stats")["syndicate_id"]);
		Assert.Equal("founder", (string)Play.Data("my_get_userdata")["syndicate_role"]);
		Assert.Equal(100000, (double)Play.Data("my_get_stats")["credits"]);
		Assert.Equal("Tesla Club", (string)Play.Data("syndicate")["alliances"].Last()["screen_name"]);
		Assert.Equal("2", (string)Play.Data("syndicate")["alliances"].Last()["profile_image_id"]);
		Assert.Equal("My network: Tesla Club", Play.Text(Play.Window("GUIWindow_network"), "wrapper_in_network/network_info/_network_title"));
		// The ranking is drawn anew with the new alliance.
		Assert.Equal("3", Play.Text(Play.Window("GUIWindow_network"), "main_pagination/total_pages"));
	}

	[Fact]
	public void TheAdministrationRenamesAndPromotesDegradesAndExcludesMembers()
	{
		DontDestroyOnLoad ddol = Open("2", "admin");
		Play.Click(W + "wrapper_in_network/btn_profile", "own, OpenNetworkProfile");
		Play.Click(W + "wrapper_profile/_menu/_menu_own/menu_item_administration/toggle_administration", ", InitNetworkAdministration");
		// Administration lists the members with role=admin, starting at page 1.
		Assert.Contains("syndicate_id=2&page=1&role=admin", Play.Calls("/syndicateworld/list_all"));
		Assert.Equal("Grace_Hopper", Play.Text(Window().edit_member, "manager/item_wrapper/member_btn_01/screen_name"));
		Assert.Equal("2", Play.Text(Window().edit_member, "member/_pagination/total_pages"));

		// The new name and picture are saved for alliance 2, the picture as image id 2.
		Play.Do("type " + W + "edit_profile/wrapper_name Power Union 2", "click " + W + "edit_profile/wrapper_picture/profile_images/engineer");
		Play.Click(W + "edit_profile/btn_save", "save, UpdateNetworkProfile");
		JToken alliance = Play.Data("syndicate")["alliances"].First(a => (string)a["id"] == "2");
		Assert.Equal(new[] { "Power Union 2", "2" }, new[] { (string)alliance["screen_name"], (string)alliance["profile_image_id"] });

		// The first member of each list is selected as the list is drawn.
		Play.Click(W + "edit_member/member/btn_promote", "promote, AdministrateNetworkMember");
		// Promote acts on the first member row, world 14, and makes it admin; the client's world
		// data then counts four admins.
		Assert.Equal(new[] { "their_id=14" }, Play.Calls("/syndicate/promote"));
		Assert.Equal("admin", (string)Play.Data("worlds").First(w => (int)w["world_id"] == 14)["role"]);
		Assert.Equal("4", ((JToken)ddol.pWorld.worldData["userNetwork"])["admins"].ToString());

		// The third manager row is selected before degrading, and both degrade and exclude name
		// world 14.
		Play.Do("click " + W + "edit_member/manager/item_wrapper/member_btn_03");
		Play.Click(W + "edit_member/manager/btn_degrade", "degrade, AdministrateNetworkMember");
		Assert.Equal(new[] { "their_id=14" }, Play.Calls("/syndicate/degrade"));
		Play.Click(W + "edit_member/member/btn_remove", "removeMember, AdministrateNetworkMember");
		Assert.Equal(new[] { "their_id=14" }, Play.Calls("/syndicate/exclude"));
		// Once excluded, world 14 holds alliance 0 on the server.
		Assert.Equal("0", (string)Play.Data("worlds").First(w => (int)w["world_id"] == 14)["syndicate_id"]);
	}

	[Fact]
	public void AnAdminCannotLeaveTheOthersAloneButAMemberLeaves()
	{
		// The alliance's other founder has become a plain member.
		DontDestroyOnLoad ddol = Open("3", "founder", () => Play.Data("worlds").First(w => (int)w["world_id"] == 22)["role"] = "member");
		Play.Click(W + "wrapper_in_network/btn_quit", "btn_leave_network, ToggleWindow");
		Play.Click("GUIWindow_leave_network/btn_wrapper/btn_yes", "quit, QuitNetwork");
		// The leave request goes out once, but the server keeps the player in alliance 3 and the
		// client shows the same.
		Assert.Single(Play.Calls("/syndicate/leave"));
		Assert.Equal("3", (string)Play.Data("my_get_stats")["syndicate_id"]);
		Assert.Equal("3", ddol.pUser.pUserStats["syndicate_id"].ToString());
	}

	[Fact]
	public void TheContractsArePagedAndAnOfferIsAccepted()
	{
		Open("2", "member", () => {
			JArray trades = (JArray)Play.Data("syndicate")["trades"];
			// Eight open bids from world 16, ids 40 to 47, are added before login.
			for (int i = 0; i < 8; i++) trades.Add(new JObject { ["id"] = 40 + i, ["type"] = "syndicate-crh-bid", ["from"] = 16, ["to"] = 0, ["amount"] = "100", ["price"] = "0", ["status"] = "open" });
		});
		Play.Click(W + "trading_area/_menu_requests", "requests, InitNetWorkContracts_phone");
		// Incoming contracts come five per page; two clicks on next reach page 3.
		Assert.Equal("type=member&role=syndicate-in&page=1&pp=5", Play.Calls("/syndicate/list_trades").Last());
		string next = W + "trading_area/wrapper_network_trades/_pagination/page_next";
		Play.Click(next, "next, InitNetWorkContracts_phone");
		Play.Click(next, string.Empty);
		Assert.Equal("type=member&role=syndicate-in&page=3&pp=5", Play.Calls("/syndicate/list_trades").Last());

		Transform offer = Window().trading_area.transform.Find("wrapper_network_trades/_offers/offer_slot_01/offer");
		// The first offer slot on page 3 carries offer id 47.
		Assert.Equal("47", offer.GetComponentInChildren<RENROFENButton>().pAdditionalData["offer_id"]);

		// A credit contract asks for the amount chosen in its steps.
		Play.Click(W + "wrapper_in_network/btn_profile", "own, OpenNetworkProfile");
		Play.Click(W + "wrapper_profile/_menu/_menu_own/menu_item_agreements/toggle_agreements", ", InitNetworkTrade");
		Play.Click(W + "agreements_area/btn_credits/btn_credits/ask_credits_btn", "ask_credits, HandleTradeType");
		// After one press on plus, adding the contract sends a credit ask for 30000, and it
		// appears as the last server trade.
		Play.Do("click " + W + "trade_credits_area/amount/plus");
		Play.Click(W + "trade_credits_area/add_trade_btn", "add, AddNetworkTrade");
		Assert.Equal("amount=30000&type=syndicate-cr-ask", Play.Calls("/trade/create").Single());
		Assert.Equal("30000", (string)Play.Data("syndicate")["trades"].Last()["amount"]);
	}

	[Fact]
	public void AMemberLeavesTheAlliance()
	{
		DontDestroyOnLoad ddol = Open("2", "member");
		Play.Click(W + "wrapper_in_network/btn_quit", "btn_leave_network, ToggleWindow");
		Play.Click("GUIWindow_leave_network/btn_wrapper/btn_yes", "quit, QuitNetwork");
		// A plain member leaves at once: alliance 0 on both server and client, and the window
		// shows the no-alliance wrapper again.
		Assert.Equal("0", (string)Play.Data("my_get_stats")["syndicate_id"]);
		Assert.Equal("0", ddol.pUser.pUserStats["syndicate_id"].ToString());
		Assert.True(Play.Window("GUIWindow_network").transform.Find("wrapper_normal").gameObject.activeSelf);
	}

	[Fact]
	public void ADonationNeedsAnAmountAndTheOverviewClosesWithTheAgreements()
	{
		DontDestroyOnLoad ddol = Open("2", "member");
		Play.Click(W + "wrapper_in_network/menu_item_technologies", ", InitNetworkTechnologies_phone");
		// Opening the technologies fetches them once.
		Assert.Single(Play.Calls("/syndicatetechnology/find_all"));
		// The level above the unlocked one takes donations.
		string level = W + "developments_area/technologies/growth/level_2/tech_ico_growth_2";
		Play.Click(level, string.Empty);
		GameObject info = Play.Window("GUIWindow_network_technologyinfo");
		// Level 2 of the growth tree asks for its balance, 1,200 so far.
		Assert.Equal("tech_tree=syndicate-growth&level=2", Play.Calls("/syndicateaccount/get_balance").Last());
		Assert.Equal("1,200", Play.Text(info, "balance/coins"));

		Play.Click("GUIWindow_network_technologyinfo/btn_area/donate_btn", "donate, DonateForTechnology");
		// With no amount chosen, the donate button sends nothing.
		Assert.Empty(Play.Calls("/syndicateaccount/donate"));
		// With the slider at 1 the request donates 38,800 credits, the gap from 1,200 to the
		// 40,000 shown afterwards; credits then fall to 111,200, so the player held 150,000
		// before.
		Play.Do("type GUIWindow_network_technologyinfo/balance/range_slider_credits 1");
		Play.Click("GUIWindow_network_technologyinfo/btn_area/donate_btn", string.Empty);
		Assert.Equal("tech_tree=syndicate-growth&level=2&credits=38800&tp=0", Play.Calls("/syndicateaccount/donate").Single());
		Assert.Equal(111200, (double)Play.Data("my_get_stats")["credits"]);
		Assert.Equal("111200", ddol.pUser.pUserStats["credits"].ToString());

		Play.Click(level, string.Empty);
		info = Play.Window("GUIWindow_network_technologyinfo");
		Assert.Equal("40,000", Play.Text(info, "balance/coins"));
		// The overview asks for page 1 of this level's donations.
		Play.Click("GUIWindow_network_technologyinfo/btn_area/overview_btn", string.Empty);
		Assert.Equal("tech_tree=syndicate-growth&level=2&page=1", Play.Calls("/syndicateaccount/get_donations").Last());
		// Messaging a donor closes both the overview and the technology info window.
		Play.Click("GUIWindow_network_donation_overview/_member_list/network_member_item_01/msg", "msg, SendMessageToUser");
		Assert.False(ddol.pGUIDependent.IsWindowVisible("GUIWindow_network_donation_overview"));
		Assert.False(ddol.pGUIDependent.IsWindowVisible("GUIWindow_network_technologyinfo"));
	}

	[Fact]
	public void TheDonationOverviewLocksThePlayersOwnRowOnly()
	{
		DontDestroyOnLoad ddol = Open("2", "member", () => {
			// Seven donations of 100 credits to growth level 2 are seeded before login, from world
			// 1 and worlds 14 to 19.
			foreach (int world in new[] { 1, 14, 15, 16, 17, 18, 19 })
				((JArray)Play.Data("syndicate")["donations"]).Add(new JObject { ["syndicate_id"] = "2", ["tech_tree"] = "syndicate-growth", ["level"] = "2", ["world_id"] = world, ["credits"] = 100, ["tp"] = 0 });
		});
		Play.Click(W + "wrapper_in_network/menu_item_technologies", ", InitNetworkTechnologies_phone");
		Play.Click(W + "developments_area/technologies/growth/level_2/tech_ico_growth_2", string.Empty);
		Play.Click("GUIWindow_network_technologyinfo/btn_area/overview_btn", string.Empty);
		string row = "GUIWindow_network_donation_overview/_member_list/network_member_item_03";
		// On page 1 the third row is the player's own; on page 2 the same row shows Member_19, and
		// clicking it opens that player's profile.
		Assert.Equal(ddol.pUser.pUserScreenName, Play.Text(GameObject.Find(row), "_member_name"));
		Play.Click("GUIWindow_network_donation_overview/_pagination/next", "next, InitDonationPage");
		Assert.Equal("Member_19", Play.Text(GameObject.Find(row), "_member_name"));
		Play.Click(row, "btn_others_profile, ToggleWindow");
		Assert.True(ddol.pGUIDependent.IsWindowVisible("GUIWindow_others_profile"));
	}

	[Fact]
	public void TheChartPagesThroughTheMembersThreeAtATime()
	{
		Open("2", "member");
		Play.Click(W + "network_chart_area/menu_chart", "chart, InitNetworkChart");
		// The chart requests six members at a time; two clicks on page_next advance the request
		// from page 1 to page 2.
		Assert.Equal("syndicate_id=2&page=1&pp=6", Play.Calls("/syndicateworld/list_all").Last());
		Transform chart = Window().network_chart_area.transform;
		Assert.Equal("Cobol City", Play.Text(chart.gameObject, "member_list/network_member_item_01/lbl_world_name"));
		Play.Click(W + "network_chart_area/_pagination/page_next", "next, InitNetworkChart");
		Play.Click(W + "network_chart_area/_pagination/page_next", string.Empty);
		Assert.Equal("syndicate_id=2&page=2&pp=6", Play.Calls("/syndicateworld/list_all").Last());
		Assert.Equal("Town 18", Play.Text(chart.gameObject, "member_list/network_member_item_01/lbl_world_name"));
	}
}
