// The host's part of the game, which Unity's player and the scene files would do: the server
// address, the scenes with the root objects and scripts that the code finds by name or tag, the
// frames, and the commands of a player's hand and eyes. The game's own code does the rest.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public static class Host
{
	public static GameServer.Server Server { get; private set; }

	// Starts the game: the server from GAME_SERVER_URL, else the stand-in server on a free
	// loopback port; DEVICE=tablet turns the stand-in device to a tablet.
	public static void Boot(string serverUrl = null)
	{
		Engine.Reset();
		Engine.addedByCode.Add(typeof(GridBuilding));
		Engine.addedByCode.Add(typeof(Help));
		HTTP.Request.ClearCookies();
		serverUrl = serverUrl ?? Environment.GetEnvironmentVariable("GAME_SERVER_URL");
		if (string.IsNullOrEmpty(serverUrl))
		{
			Server?.Dispose();
			Server = new GameServer.Server();
			serverUrl = Server.Url;
		}
		bool tablet = Environment.GetEnvironmentVariable("DEVICE") == "tablet";
		AndroidDevice.rotation = 0;
		AndroidDevice.orientation = tablet ? 2 : 1;
		// The game's windows are tagged "GUI", as the prefabs are, and hold their close button; a
		// window that opens over another closes only itself.
		string[] over = { "technologyinfo", "technology_cancel", "rewardinfo", "achievementinfo", "network_info", "network_technologyinfo",
			"network_donation_overview", "offer_window", "others_profile", "create_network" };
		Resources.blank = (path, prefab) => {
			if (path.Contains("_specific/GUIWindow_"))
			{
				prefab.tag = "GUI";
				string window = prefab.name.Substring("GUIWindow_".Length);
				Button(prefab.transform.Find("CloseBtn").gameObject, "btn_" + window + ", CloseWindow");
				prefab.transform.Find("CloseBtn").GetComponent<RENROFENButton>().CloseOpenWindows = !over.Contains(window);
			}
			// The building window's start and stop are buttons of their own, not action areas.
			if (path.EndsWith("/GUIWindow_building_info")) Engine.Lacks(prefab.transform.Find("building_active"), "area_start", "area_stop");
			// The inbox: a message row holds its button and its title.
			if (path.EndsWith("/GUIWindow_inbox"))
			{
				GameObject row = Resources.Prefab("message_item");
				GameObject button = row.transform.Find("btn_message").gameObject;
				Button(button, "message, ShowMessage");
				button.AddComponent<UIToggle>().group = 30;
				row.transform.Find("title").gameObject.AddComponent<UILabel>();
				Engine.AddScript<Inbox>(prefab, inbox => inbox.message_item = row);
			}
			// Achievements and rewards: the side menus of categories, the page buttons (five on the
			// phone, three on the tablet), and the reward grids in the rewards' content area (the
			// phone lists its achievements apart).
			if (path.EndsWith("/GUIWindow_achievements"))
			{
				bool phone = path.Contains("/phone_specific/");
				foreach (string category in new[] { "power_matrix", "big_city", "secrets" })
					Button(prefab.transform.Find("wrapper_successes/_menu_side_successes/btn_" + category).gameObject, "achievement_category_" + category + ", OpenAchievementPage" + (phone ? "_phone" : ""));
				foreach (string category in new[] { "prestige", "profile_picture", "titles" })
					Button(prefab.transform.Find("wrapper_rewards/_menu_side_rewards/btn_" + category).gameObject, "reward_category_" + category + ", OpenRewardPage" + (phone ? "_phone" : ""));
				for (int page = 1; page <= (phone ? 5 : 3); page++)
				{
					Button(prefab.transform.Find("wrapper_pagination_successes/page_0" + page + "_btn").gameObject, page + ", " + (phone ? "ChangeAchievementPage_phone" : "OpenAchievementPage"));
					Button(prefab.transform.Find("wrapper_pagination_rewards/page_0" + page + "_btn").gameObject, page + ", " + (phone ? "ChangeRewardPage_phone" : "OpenRewardPage"));
				}
				// Each achievement and reward opens its information over the window; the achievements
				// and the rewards are the window's tabs.
				for (int item = 1; item <= (phone ? 6 : 10); item++)
					Over(prefab.transform.Find("wrapper_successes/" + (phone ? "successes_items/" : "") + "item_" + item.ToString("00")), "btn_achievementinfo, ToggleWindow");
				foreach (var (grid, count) in new[] { ("reward_prestige", 10), ("reward_profile_picture", phone ? 16 : 21), ("reward_title", 10) })
					for (int item = 1; item <= count; item++)
						Over(prefab.transform.Find("wrapper_rewards/_items/" + grid + "/item_" + item.ToString("00")), "btn_rewardinfo, ToggleWindow");
				prefab.transform.Find("wrapper_successes").gameObject.tag = prefab.transform.Find("wrapper_rewards").gameObject.tag = "ToggleableContent";
				AchievementsRewards rewards = Engine.AddScript<AchievementsRewards>(prefab, a => {
					a.reward_prestige = prefab.transform.Find("wrapper_rewards/_items/reward_prestige").gameObject;
					a.reward_profile_picture = prefab.transform.Find("wrapper_rewards/_items/reward_profile_picture").gameObject;
					a.reward_title = prefab.transform.Find("wrapper_rewards/_items/reward_title").gameObject;
					a.successes_items = phone ? prefab.transform.Find("wrapper_successes/successes_items").gameObject : null;
				});
				if (!phone) rewards.successes_items = null;
			}
			// Statistics: the graph with its series, found by name, and the buttons that draw it.
			// The tablet's finance and energy windows hold their information and tabs in a scroll view.
			if (path.Contains("/GUIWindow_statistics_"))
			{
				string type = path.Substring(path.LastIndexOf('_') + 1);
				string scroll = path.Contains("/tablet_specific/") && type != "population" ? "ui_" + type : null;
				string holder = scroll == null ? string.Empty : "scroll_view/" + scroll + "/";
				if (scroll != null) Engine.AddScript<Statistics>(prefab, s => s._informationWrapper = prefab.transform.Find(holder + "_informationWrapper").gameObject);
				var parts = new System.Collections.Generic.Dictionary<string, string[]> {
					["population"] = new[] { "Citizens", "Normal", "Syndicate", "_menu/menu_population_figure", "_menu/menu_growth_rate" },
					["finance"] = new[] { "In", "Out", "InTrades", "InCitizens", "OutRunningCost", "OutDevelopment", "OutTrades", "Credits", "Balance", "_menu/menu_revenue_expenditure",
						"_menu/menu_account", "wrapper_account/submenu_left_account", "wrapper_account/submenu_right_account_balance", "wrapper_revenue_expenditure/submenu_center_revenue",
						"wrapper_revenue_expenditure/submenu_left_comparison", "wrapper_revenue_expenditure/submenu_right_expenditure" },
					["energy"] = new[] { "In", "Out", "Coal", "Gas", "Water", "Wind", "Sun", "Bio", "TradeIn", "TradeOut", "CitizensConsumption", "Total", "_menu/menu_balance",
						"_menu/menu_supply", "wrapper_balance/submenu_center_production", "wrapper_balance/submenu_left_comparison", "wrapper_balance/submenu_right_consumption" } };
				prefab.transform.Find("_graph").gameObject.AddComponent<WMG_Axis_Graph>().yAxisLength = 400f;
				foreach (string part in parts[type].Concat(new[] { "_timePagination/24h", "_timePagination/7d", "_timePagination/1m" }))
				{
					if (!part.Contains('/')) { prefab.transform.Find("_graph/" + part + "Series").gameObject.AddComponent<WMG_Series>(); continue; }
					// A menu button whose wrapper the window holds switches to that tab first.
					GameObject button = prefab.transform.Find(part.StartsWith("wrapper_") ? holder + part : part).gameObject;
					string tab = part.StartsWith("_menu/") ? "wrapper_" + button.name.Substring(5) : null;
					bool tabbed = tab != null && parts[type].Any(p => p.StartsWith(tab + "/"));
					if (tabbed) prefab.transform.Find(holder + tab).gameObject.tag = "ToggleableContent";
					string label = "GUIWindow_statistics_" + type + "-" + (scroll == null ? "" : scroll + "-") + tab + "-HandleGraph, ToggleTab" + (scroll == null ? "" : "ScrollView");
					Button(button, tabbed ? label : button.name + ", HandleGraph");
					if (button.name.Contains("comparison")) button.AddComponent<UIToggle>();
				}
			}
			// The research tree: per tree its ten levels, each an icon that opens the level's
			// information and the graphic of the reached level, the level flag and the countdown.
			if (path.EndsWith("/GUIWindow_technology"))
				foreach (string tree in new[] { "coal", "gas", "wind", "sun" })
				{
					Transform branch = prefab.transform.Find("technology_wrapper/" + tree);
					branch.Find("level_flag/lbl").gameObject.AddComponent<UILabel>();
					Engine.AddScript<Countdown>(branch.Find("countdown_small").gameObject);
					for (int level = 1; level <= 10; level++)
					{
						Transform slot = branch.Find("level_" + level);
						slot.localPosition = new Vector3(level * 60f, 0f, 0f);
						string size = level < 5 ? "small" : level < 8 ? "normal" : level < 10 ? "big" : "verybig";
						slot.Find(tree + "_level_" + level).gameObject.AddComponent<UISprite>().spriteName = "technology_" + (tree == "coal" ? "steam" : tree == "sun" ? "solar" : tree) + "_" + size;
						foreach (string part in new[] { tree + "_level_" + level, "tech_ico_" + tree + "_" + level })
							Over(slot.Find(part), "btn_technologyinfo, ToggleWindow");
					}
				}
			// The research windows on top of the tree open and close only themselves.
			if (path.EndsWith("/GUIWindow_technologyinfo")) Over(prefab.transform.Find("cancel_btn"), "btn_technology_cancel, ToggleWindow");
			if (path.EndsWith("/GUIWindow_technology_cancel")) Over(prefab.transform.Find("cancel_no_btn"), "btn_technology_cancel, CloseWindow");
			// The building menu's tabs, and its entries, each opening its building's information
			// over the menu.
			if (path.EndsWith("/GUIWindow_buildingsmenu"))
				foreach (var (tab, slugs) in new[] { ("plant", "cfspp nspp ccgpp chp cspp pvpp on-wp off-wp mcpp hpp bmpp pspp"), ("additional", "goc srdcc hvdcss eta sgoc emb cm ssgp"), ("prestige", "p_park1 p_park2") })
				{
					prefab.transform.Find("scroll_view_" + tab).gameObject.tag = "ToggleableContent";
					foreach (string slug in slugs.Split(' '))
						Over(prefab.transform.Find("scroll_view_" + tab + "/ui_" + tab + "/" + slug + "/menu_item_" + slug), "btn_building_info, ToggleWindow");
				}
			// The highscore's players, another player's city, and an alliance's technology level
			// with its donations open over their window.
			if (path.EndsWith("/GUIWindow_highscore"))
				for (int slot = 1; slot <= 10; slot++) Over(prefab.transform.Find("highscore_slot_" + slot.ToString("00") + "/profile_btn_" + slot.ToString("00")), "btn_others_profile, ToggleWindow");
			if (path.EndsWith("/GUIWindow_others_profile")) Over(prefab.transform.Find("Visit_Btn"), "btn_city_data, ToggleWindow");
			if (path.EndsWith("/GUIWindow_network_technologyinfo"))
			{
				Over(prefab.transform.Find("btn_area/donate_btn"), "donate, DonateForTechnology");
				Over(prefab.transform.Find("btn_area/overview_btn"), "btn_network_donation_overview, ToggleWindow");
			}
			// The alliances' highscore, and the alliance's technology trees with three levels each:
			// both open their information over the window.
			if (path.EndsWith("/GUIWindow_network"))
			{
				for (int item = 1; item <= 9; item++) Over(prefab.transform.Find("wrapper_network_highscore/network_highscore_item_0" + item + "/item_btn"), "btn_network_info, ToggleWindow");
				foreach (string tree in new[] { "growth", "costs" })
					for (int level = 1; level <= 3; level++)
						foreach (string part in new[] { tree + "_level_" + level, "tech_ico_" + tree + "_" + level })
							Over(prefab.transform.Find("developments_area/technologies/" + tree + "/level_" + level + "/" + part), "btn_network_technologyinfo, ToggleWindow");
				// The administration: the alliance's image, its managers and members to select, one
				// at a time in their groups, and the button that draws the lists anew.
				ImageChoices(prefab.transform.Find("edit_profile/wrapper_picture/profile_images"), 97);
				foreach (var (role, group) in new[] { ("manager", 101), ("member", 102) })
					for (int row = 1; row <= 6; row++) prefab.transform.Find("edit_member/" + role + "/item_wrapper/member_btn_0" + row).gameObject.AddComponent<UIToggle>().group = group;
				Button(prefab.transform.Find("administration_area/member_btn").gameObject, "resetMember, InitNetworkAdministration");
				Over(prefab.transform.Find("wrapper_normal/btn_create"), "btn_create_network, ToggleWindow");
				// A contract's amount steps through the game's table of credits or energy.
				foreach (var (area, table) in new[] { ("trade_credits_area", "tech_trade_price"), ("trade_energy_area", "eu_trade_energy") })
				{
					GameObject amount = prefab.transform.Find(area + "/amount").gameObject;
					Engine.AddScript<PlusMinusInput>(amount, p => p.range_array = table);
					foreach (string step in new[] { "Plus", "Minus" })
					{
						UIButtonMessage tap = amount.transform.Find(step.ToLower()).gameObject.AddComponent<UIButtonMessage>();
						tap.target = amount;
						tap.functionName = step;
					}
				}
			}
			// A new alliance's name, and its image, the first at the start.
			if (path.EndsWith("/GUIWindow_create_network"))
			{
				prefab.transform.Find("wrapper_name").gameObject.AddComponent<UIInput>();
				ImageChoices(prefab.transform.Find("images"), 90).startsActive = true;
			}
			// The market: the energy search's range sliders with a step for each entry of the
			// game's tables, a result row ticked in its group, the own offers opening over the
			// window, and an offer's window that shows its slot and cancels the offer.
			if (path.EndsWith("/GUIWindow_trading"))
			{
				foreach (var (range, steps) in new[] { ("energy_ico/energy", 33), ("costs_per_h_ico/costs", 31) })
					foreach (string end in new[] { "_min", "_max" })
					{
						UISlider slider = prefab.transform.Find("energy_buy_area/" + range + end + "/energytrade_slider_" + range.Substring(range.IndexOf('/') + 1) + end).gameObject.AddComponent<UISlider>();
						slider.numberOfSteps = steps;
						slider.value = end == "_max" ? 1f : 0f;
						slider.eventReceiver = prefab;
						slider.functionName = "UpdateSliderTarget";
					}
				foreach (var (result, group, rows) in new[] { ("search_result_energy", 50, 10), ("search_result_technology", 83, 16) })
					for (int row = 1; row <= rows; row++) prefab.transform.Find(result + "/offer_" + row.ToString("00")).gameObject.AddComponent<UIToggle>().group = group;
				for (int slot = 1; slot <= 8; slot++) Over(prefab.transform.Find("wrapper_offers/offer_wrapper/offer_slot_0" + slot + "/offer"), "btn_offer_window, ToggleWindow");
			}
			if (path.EndsWith("/GUIWindow_offer_window"))
			{
				Over(prefab.transform.Find("cancel_offer_btn"), "cancel, CancelOffer");
				Bound(prefab.transform.Find("needs/slot_number"), "slot_number");
			}
			// A reward's information: its headline, title and price, and the unlock button in its area.
			if (path.EndsWith("/GUIWindow_rewardinfo"))
			{
				foreach (string key in new[] { "headline", "title", "cost_pp" }) Bound(prefab.transform.Find(key), key);
				Button(prefab.transform.Find("unlock_btn/btn_unlock").gameObject, "btn_unlock, UnlockReward");
			}
			// The user's settings: the title slots and the profile images to choose from.
			if (path.EndsWith("/GUIWindow_user_settings"))
			{
				for (int slot = 1; slot <= 10; slot++)
				{
					GameObject item = prefab.transform.Find("wrapper_title/title/title_" + slot.ToString("00") + "/item").gameObject;
					item.transform.Find("title_name").gameObject.AddComponent<UILabel>();
					Button(item, "title_" + slot);
					item.AddComponent<UIToggle>().group = 1;
				}
				ImageChoices(prefab.transform.Find("wrapper_profile_images/profile_images"), 2);
			}
			// The help window holds its Help, and its tree the item that each topic copies: a
			// header, a toggler opening the inner tree, and the button that shows the topic.
			if (path.EndsWith("/GUIWindow_help"))
			{
				GameObject item = Resources.Prefab("treeItem");
				item.transform.Find("header").gameObject.AddComponent<UILabel>();
				item.transform.Find("inner_tree").gameObject.AddComponent<UITable>();
				item.transform.Find("toggler").gameObject.AddComponent<UISprite>();
				Engine.AddScript<TreeItemToggler>(item.transform.Find("toggler").gameObject, t => { t.tree = item; t.inner_tree = item.transform.Find("inner_tree").gameObject; });
				Button(item.transform.Find("btn").gameObject, "topic, UpdateHelpContent");
				Engine.AddScript<TreeNodes>(prefab.transform.Find("GO_TreeView").gameObject, t => t.treeItemPrefab = item);
				Engine.AddScript<Help>(prefab);
			}
			// The quest window: its conditions in the content area, the tutorial's arrow target and
			// the checked input for the city's name.
			if (path.EndsWith("/GUIWindow_quest"))
			{
				Engine.AddScript<Quest>(prefab, q => q.conditions = prefab.transform.Find("content/conditions").gameObject);
				Engine.AddScript<TutorialItem>(prefab.transform.Find("btn_quest_action").gameObject, t => t.Sequence = "1");
				GameObject input = prefab.transform.Find("tutorial_specials_wrapper/condition_01/tutorial_input").gameObject;
				input.AddComponent<UIInput>();
				Engine.AddScript<InputValidator>(input);
			}
		};
		Engine.RegisterScene(0, "SplashScreen", () => SplashScreen(serverUrl));
		Engine.RegisterScene(1, "MainMenu", MainMenu);
		Engine.RegisterScene(2, "SCENE_PHONE", GameScene);
		Engine.RegisterScene(3, "SCENE_TABLET", GameScene);
		GameObject loader = Resources.Prefab("GUIWindow_loader_window");
		Engine.AddScript<LoaderBar>(loader).loadingBar.fillAmount = 0f;
		Resources.Register("GUIWindows/GUIWindow_loader_window", loader);
		Application.LoadLevel(0);
		Engine.Frame(0f);
	}

	static GameObject Root(string path, string tag = null)
	{
		string[] parts = path.Split('/');
		GameObject go = new GameObject(parts[0]);
		if (parts.Length > 1) go.transform.Find(string.Join("/", parts.Skip(1)));
		if (tag != null) go.tag = tag;
		return go;
	}

	static void UIRoot() { Root("UI Root", "UIRoot").AddComponent<UIPanel>(); }

	static void SplashScreen(string serverUrl)
	{
		Root("Sprite");
		UIRoot();
		GameObject anchor = Root("Anchor");
		anchor.AddComponent<UIAnchor>();
		GameObject persistent = Root("_DontDestroyOnLoad");
		Engine.AddScript<ServerConnection>(persistent).pServerURL = serverUrl;
		Engine.AddScript<LocalizedText>(persistent);
		Engine.AddScript<WindowCacher>(persistent);
		Engine.AddScript<RENROFENAudioClips>(persistent);
		persistent.AddComponent<AudioSource>();
		Engine.AddScript<DontDestroyOnLoad>(persistent);
		Engine.AddScript<AndroidButtonHandler>(persistent);
		Engine.AddScript<GameStart>(Root("_start"));
		GameObject label = anchor.transform.Find("loading_lbl").gameObject;
		label.AddComponent<UILabel>().text = "main_loading_lbl";
		Engine.AddScript<LocalizedLabel>(label);
	}

	static void MainMenu()
	{
		Root("Sprite");
		UIRoot();
		Root("UI Root (2D)/Camera/Anchor/Panel/_BtnPanel");
		// The login panel and the password request window sit side by side in the login wrapper.
		LoginHandler login = Engine.AddScript<LoginHandler>(Root("_loginHandler"), l => {
			Transform center = l.transform.Find("wrapper_login/Anchor_Center");
			l.login_panel = center.Find("loginpanel").gameObject;
			l.login_inp_name = center.Find("loginpanel/login_inp_name").gameObject;
			l.login_inp_password = center.Find("loginpanel/login_inp_password").gameObject;
			l.request_password_window = center.Find("PasswordRequestWindow").gameObject;
			l.request_password_inp = center.Find("PasswordRequestWindow/request_password_inp").gameObject;
			l.request_btn = center.Find("PasswordRequestWindow/request_btn").gameObject;
		});
		Transform panels = login.wrapper_login.transform.Find("Anchor_Center");
		Engine.AddScript<AnimatedPanelSwitcher>(panels.gameObject);
		Engine.AddScript<AnimateLoginPanel>(panels.Find("loginpanel").gameObject);
	}

	static void GameScene()
	{
		UIRoot();
		Root("Base_GUI/GUICamera/Panel_GUI/Anchor_Center").transform.Find("GUICamera/Panel_GUI/Anchor_Center").gameObject.AddComponent<UIAnchor>();
		Root("MapMainCamera");
		Engine.AddScript<User>(Root("_User"));
		Engine.AddScript<Grid>(Root("_Grid"), grid => {
			grid.buildingParent = grid.transform.Find("buildingWrapper");
			foreach (var field in typeof(Grid).GetFields().Where(f => f.FieldType == typeof(GameObject)))
				field.SetValue(grid, field.Name.StartsWith("slot_") ? SlotPrefab(field.Name) : BuildingPrefab(field.Name));
		});
		Engine.AddScript<TutorialHandler>(Root("_TutorialHandler"));
		Engine.AddScript<GUIDependent>(Root("_GUIDependent"));
		// The player's info sits in a tab that slides open, beside the weather tab.
		GameObject hud = Root("_GUIIndependent");
		Engine.AddScript<GUIIndependent>(hud, gui => gui.SatisfactionMenu = hud.transform.Find("PlayerInfoTab/SatisfactionMenu").gameObject);
		Engine.AddScript<TogglePlayerInfoTab>(hud.transform.Find("PlayerInfoTab").gameObject, tab => tab.topBar = hud.transform.Find("TopBar_phone").gameObject);
		Engine.AddScript<ToggleWeatherTab>(hud.transform.Find("WeatherMenu").gameObject);
		// The quest tabs, the phone's quest button, and the menu buttons that the tutorial unlocks
		// and points at.
		foreach (string tree in new[] { "tutorial", "finanzen", "handel", "produktion", "speicher", "technologie", "wachstum" })
		{
			GameObject tab = hud.transform.Find("QuestMenu/quest_tab_" + tree).gameObject;
			tab.tag = "GUI_btn";
			Button(tab, "btn_quest, ToggleWindow");
			tab.GetComponent<RENROFENButton>().CloseOpenWindows = false;
		}
		Button(hud.transform.Find("QuestButton_phone/quest_tab_toggle").gameObject, "quest, HandleQuestDisplay");
		hud.transform.Find("BottomMail/_blink").gameObject.AddComponent<TweenAlpha>();
		// The HUD's window buttons, which the tutorial unlocks by name and a closing window makes
		// clickable again.
		foreach (string path in new[] { "BottomSettingsHelp/btn_help", "BottomSettingsHelp/btn_settings", "BottomMail/gui_mail", "PlayerInfoTab/SatisfactionMenu/btn_achievements",
			"PlayerInfoTab/SatisfactionMenu/btn_stat_population", "PlayerInfoTab/SatisfactionMenu/btn_stat_finance", "PlayerInfoTab/SatisfactionMenu/btn_stat_energy",
			"PlayerInfoTab/SatisfactionMenu/toggle_highscore", "PlayerInfoTab/SatisfactionMenu/toggle_points",
			"MainBottomMenu/btn_menu_trade", "MainBottomMenu/btn_menu_network", "MainBottomMenu/btn_menu_city" })
			hud.transform.Find(path).gameObject.tag = "GUI_btn";
		foreach (var (path, step) in new[] { ("MainBottomMenu/btn_menu_building", "2"), ("TopBar_phone/btn_user_energy", "4"), ("TopBar_phone/btn_user_coins", "5"),
			("TopBar_phone/btn_user_citizen", "6"), ("MainBottomMenu/btn_menu_technology", "9") })
		{
			GameObject button = hud.transform.Find(path).gameObject;
			button.tag = "GUI_btn";
			Engine.AddScript<TutorialItem>(button, t => t.Sequence = step);
		}
		GameObject roads = Root("CarRoutes", "CarRoutes");
		Engine.AddScript<CarHandler>(roads);
		Roads(roads.transform);
		GameObject tanker = Root("Tanker_SpawnArea");
		Boat boat = Engine.AddScript<Boat>(tanker);
		boat._startPoints = new[] { Point(tanker, "start_top", -700, 100), Point(tanker, "start_bottom", -700, -300) };
		boat._endPoints = new[] { Point(tanker, "end_left", 400, -500), Point(tanker, "end_right", 700, -500) };
		CityLife();
		Engine.AddScript<InitGame>(Root("_InitGame"));
	}

	// The map's life: clouds and geese crossing between their points, kites, anglers, a deer, a
	// whale and the beach volleyball court.
	static void CityLife()
	{
		GameObject clouds = Root("Clouds");
		Engine.AddScript<Clouds>(clouds, c => {
			c._startPoints = new[] { Point(clouds, "start_top", -600, 300), Point(clouds, "start_bottom", -600, -300) };
			c._endPoints = new[] { Point(clouds, "end_top", 600, 300), Point(clouds, "end_bottom", 600, -300) };
			c.prefab = Resources.Prefab("Cloud");
		});
		GameObject geese = Root("Geese");
		Engine.AddScript<Goose>(geese, g => {
			g.startPoints = new[] { Point(geese, "corner", 600, 400), Point(geese, "rightCenter", 600, 0), Point(geese, "bottomCenter", 0, -400) };
			g.prefab = Resources.Prefab("Goose");
		});
		GameObject kites = Root("Kites");
		for (int i = 0; i < 2; i++)
		{
			GameObject kite = kites.transform.Find("kite_" + i).gameObject;
			kite.tag = "Kite";
			UIAtlas atlas = kite.AddComponent<UIAtlas>();
			atlas.spriteNames.AddRange(new[] { "Drachenfliegen_RET_0000", "Drachenfliegen_RET_0001", "Drachenfliegen_RET_0002" });
			kite.AddComponent<UISprite>().atlas = atlas;
		}
		Engine.AddScript<KiteAnimation>(kites);
		GameObject anglers = Root("Anglers");
		anglers.transform.Find("angler_0").gameObject.tag = "Angler";
		Engine.AddScript<Angler>(anglers);
		Engine.AddScript<Deer>(Root("Deer"));
		Engine.AddScript<Whale>(Root("Whale")).gameObject.AddComponent<UIButtonMessage>().functionName = "PlayWhaleAnimation";
		Engine.AddScript<BeachvolleyDimension>(Root("Beachvolley"));
	}

	static Transform Point(GameObject parent, string name, float x, float y)
	{
		Transform point = parent.transform.Find(name);
		point.localPosition = new Vector3(x, y, 0f);
		return point;
	}

	// A building on the grid: its GridBuilding shows the sprite of its button.
	static GameObject BuildingPrefab(string name)
	{
		GameObject prefab = Resources.Prefab(name);
		Engine.AddScript<GridBuilding>(prefab, b => b.building_image = prefab.transform.Find("building_btn/building_sprite").gameObject);
		return prefab;
	}

	// A free slot for a new building, and its build button.
	static GameObject SlotPrefab(string name)
	{
		GameObject prefab = Resources.Prefab(name);
		prefab.tag = "Slot";
		Button(prefab.transform.Find("slot_inner/Button").gameObject, "build, BuildingAction");
		return prefab;
	}

	// A square of four waypoints, each leading on to its neighbours, to the left or right and to
	// the top or down, and the cars that drive it.
	static void Roads(Transform parent)
	{
		Transform[] points = Enumerable.Range(0, 4).Select(i => parent.Find("WayPoint_" + i)).ToArray();
		for (int i = 0; i < 4; i++)
		{
			points[i].gameObject.tag = "WayPoint";
			points[i].localPosition = new Vector3(i % 2 * 400f, i / 2 * 300f, 0f);
			Transform across = points[i ^ 1], along = points[i ^ 2];
			bool left = i % 2 == 1, top = i < 2;
			Engine.Lacks(points[i], left ? "nextWayPointRight" : "nextWayPointLeft", top ? "nextWayPointDown" : "nextWayPointTop");
			Engine.AddScript<CarWayPoints>(points[i].gameObject, w => {
				if (left) w.nextWayPointLeft = across; else w.nextWayPointRight = across;
				if (top) w.nextWayPointTop = along; else w.nextWayPointDown = along;
			});
		}
		for (int i = 0; i < 21; i++)
		{
			GameObject car = parent.Find("Car_" + i).gameObject;
			car.tag = "Car";
			// The car's tween tells the car when it has reached its waypoint.
			TweenPosition tween = car.AddComponent<TweenPosition>();
			tween.enabled = false;
			tween.eventReceiver = car;
			tween.callWhenFinished = "DestinationReached";
			Engine.AddScript<Car>(car);
		}
	}

	// One command of a player: click, type, show, wait, quit. Returns false on quit.
	public static bool Command(string line, TextWriter output, bool realTime = true)
	{
		string[] words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return true;
		string rest = words.Length > 1 ? words[1] : string.Empty;
		switch (words[0])
		{
			case "quit":
				return false;
			case "wait":
				Engine.Run(float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture), realTime);
				return true;
			case "click":
			case "type":
			case "show":
				string path = rest.Split(' ')[0];
				string text = rest.Length > path.Length ? rest.Substring(path.Length + 1) : string.Empty;
				GameObject target = GameObject.Find(path);
				// A scene's button that the blank scene lacks is made where the scene would hold it.
				GameObject root = GameObject.Find(path.Split('/')[0]);
				if (target == null && words[0] == "click" && text != string.Empty && root != null && path.Contains('/'))
					target = root.transform.Find(path.Substring(path.IndexOf('/') + 1)).gameObject;
				if (target == null || !target.activeInHierarchy) { output.WriteLine("no " + path + " on the screen"); return true; }
				// Typed into a slider, the value moves it (0 to 1).
				UISlider slider = target.GetComponents<UISlider>().FirstOrDefault();
				if (words[0] == "type" && slider != null) slider.value = float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
				else if (words[0] == "type") target.GetComponent<UIInput>().value = text;
				else if (words[0] == "show") Show(target.transform, 0, output);
				else Click(target, text);
				return true;
			default:
				output.WriteLine("commands: click PATH [key, Method] | type PATH TEXT | show PATH | wait SECONDS | quit");
				return true;
		}
	}

	// A click as on a scene's button. A blank button that the game's code made before (no
	// method) gets the scene's label too.
	static void Click(GameObject target, string labelText)
	{
		RENROFENButton button = target.GetComponents<RENROFENButton>().FirstOrDefault();
		if (labelText != string.Empty && (button == null || button.pMethodName == string.Empty))
		{
			Button(target, labelText);
			Engine.Frame(0f);
		}
		target.SendMessage("OnClick");
	}

	// The profile images to choose from, each a button in the toggle group; answers the first.
	static UIToggle ImageChoices(Transform parent, int group)
	{
		UIToggle first = null;
		foreach (string image in new[] { "default", "engineer", "portrait03", "portrait04" })
		{
			GameObject item = parent.Find(image).gameObject;
			item.transform.Find("btn_profile_image").gameObject.AddComponent<UISprite>().spriteName = "p0172_" + image + "_100px_v01_mh";
			Button(item, image);
			UIToggle toggle = item.AddComponent<UIToggle>();
			toggle.group = group;
			first = first ?? toggle;
		}
		return first;
	}

	// A label that shows the window's data at $.key.
	static void Bound(Transform label, string key)
	{
		label.gameObject.AddComponent<UILabel>().text = "$." + key;
		Engine.AddScript<LocalizedLabel>(label.gameObject);
	}

	// A button in a window's content that opens a window over it or acts there: the window stays open.
	static void Over(Transform button, string labelText)
	{
		Button(button.gameObject, labelText);
		button.GetComponent<RENROFENButton>().CloseOpenWindows = false;
	}

	// What a scene's button holds: a label "key, Method" with its LocalizedLabel, and the button.
	static void Button(GameObject target, string labelText)
	{
		RENROFENButton button = target.GetComponents<RENROFENButton>().FirstOrDefault();
		// The label is the button's last child, the one whose UILabel the button keeps.
		GameObject label = target.transform.Find("btn_label").gameObject;
		label.transform.SetParent(null);
		label.transform.SetParent(target.transform);
		UILabel text = label.GetComponents<UILabel>().FirstOrDefault() ?? label.AddComponent<UILabel>();
		text.text = labelText;
		foreach (LocalizedLabel old in label.GetComponents<LocalizedLabel>()) UnityEngine.Object.DestroyImmediate(old);
		Engine.AddScript<LocalizedLabel>(label);
		if (button == null) Engine.AddScript<RENROFENButton>(target);
		else
		{
			// The key that the game's code gave the blank button stays, as it came after the
			// scene's label.
			string key = button.pBtnOriginalKey;
			button.pFunctionLabel = text;
			button.pLabelKey = button.pMethodName = button.pBtnOriginalKey = string.Empty;
			button.InitButton();
			if (key != string.Empty) button.pBtnOriginalKey = key;
		}
	}

	static void Show(Transform t, int depth, TextWriter output)
	{
		if (!t.gameObject.activeInHierarchy) return;
		string line = new string(' ', depth * 2) + t.name;
		foreach (Component c in t.gameObject.GetComponents<Component>())
		{
			if (c is UILabel l && l.text != string.Empty) line += " \"" + l.text + "\"";
			else if (c is UISprite s && s.spriteName != string.Empty) line += " [" + s.spriteName + "]";
			else if (c is UIInput i) line += " <" + i.value + ">";
			else if (c is UIProgressBar p) line += " (" + p.value + ")";
		}
		output.WriteLine(line);
		foreach (Transform child in t) Show(child, depth + 1, output);
	}
}
