/*
 * Starts the game scene and keeps the timing and window state that other code reads through its
 * properties. Start registers the instance with _dontDestroy, builds the list of startup server
 * calls, opens a loader window sized to that list, and finds the mail counter, car and boat
 * handlers. Each initCalls entry holds a request path, an event name, a data key and a text key.
 * The quest, message and network helpers read and write _dontDestroy state and the pGuis window
 * map. The interval helpers wrap Unity's InvokeRepeating so that polling methods such as
 * GetQuestStats can be restarted by name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Aperture;

public class InitGame : RENROFENBehaviour {
	/// <summary>
	/// Rebuilt by each InitializeGame call. Each array is { request path, "UpdateLoaderBar", data
	/// key such as "userQuest", text key }. A full load has 22 entries, the same as the 22 loader
	/// steps that ShowLoaderWindow sets for "init". With switch_city it has 14.
	/// </summary>
	public List<string[]> initCalls;

	/// <summary>
	/// This and the next five timestamps only pass through to private fields. Nothing in this class
	/// reads or writes them.
	/// </summary>
	public double pLastWorldUpdate {
		get {
			return this._lastWorldUpdate;
		}
		set {
			this._lastWorldUpdate = value;
		}
	}

	public double pLastMessageUpdate {
		get {
			return this._lastMessageUpdate;
		}
		set {
			this._lastMessageUpdate = value;
		}
	}

	public double pLastAchievementUpdate {
		get {
			return this._lastAchievementUpdate;
		}
		set {
			this._lastAchievementUpdate = value;
		}
	}

	public double pLastTradeUpdate {
		get {
			return this._lastTradeUpdate;
		}
		set {
			this._lastTradeUpdate = value;
		}
	}

	public double pLastNetworkUpdate {
		get {
			return this._lastNetworkUpdate;
		}
		set {
			this._lastNetworkUpdate = value;
		}
	}

	public double pLastNSPPUpdate {
		get {
			return this._lastNSPPUpdate;
		}
		set {
			this._lastNSPPUpdate = value;
		}
	}

	/// <summary>
	/// Maps window names such as "GUIWindow_network" to their instances. HandleNetworkCache and
	/// ResetGraphHistory index it directly, so the name must already be present or a
	/// KeyNotFoundException is thrown.
	/// </summary>
	public Dictionary<string, GameObject> pGuis {
		get {
			return this._guis;
		}

		set {
			this._guis = value;
		}
	}

	public CarHandler pCarHandler {
		get {
			return this._carHandler;
		}
		set {
			this._carHandler = value;
		}
	}

	public Boat pBoatHandler {
		get {
			return this._boatHandler;
		}
		set {
			this._boatHandler = value;
		}
	}

	/// <summary>
	/// ResetGraphHistory sets this to true.
	/// </summary>
	public bool pUpdateGraphs {
		get {
			return this._updateGraphs;
		}
		set {
			this._updateGraphs = value;
		}
	}

	private double _lastWorldUpdate;
	private double _lastMessageUpdate;
	private double _lastAchievementUpdate;
	private double _lastTradeUpdate;
	private double _lastNetworkUpdate;
	private double _lastNSPPUpdate;
	private CarHandler _carHandler;
	private Boat _boatHandler;
	/// <summary>
	/// The label and blink tween of the bottom mail button. They are looked up lazily, in Start or
	/// in SetMessageBlink.
	/// </summary>
	private UILabel message_count;
	private TweenAlpha ui_blink;
	public GameObject LoaderInstance;
	private bool _updateGraphs;
	private Dictionary<string, GameObject> _guis = new Dictionary<string, GameObject>();

	/// <summary>
	/// Order matters here. InitializeGame fills initCalls and stops the city menu blink.
	/// ShowLoaderWindow("init") then creates the bar with 22 steps, and only after that is the
	/// first "UpdateLoaderBar" event raised.
	/// </summary>
	protected void Start() {
		_dontDestroy.InitGame(this);

		this.InitializeGame(true);
		this.ShowLoaderWindow("init");

		// The lookup runs only while both are unset. The blink is reset, disabled and hidden, and
		// the counter starts at "0", so a fresh scene shows no unread mail.
		if (message_count == null && ui_blink == null) {
			message_count = _dontDestroy.pGUIIndependent.BottomMail.transform.FindChild("btn_label").GetComponent<UILabel>();
			ui_blink = _dontDestroy.pGUIIndependent.BottomMail.GetComponentInChildren<TweenAlpha>();
			ui_blink.ResetToBeginning();
			ui_blink.enabled = false;
			ui_blink.gameObject.SetActive(false);
		}
		message_count.text = "0";

		this._renrofenEvent = new RENROFENEvent(_dontDestroy.pEventTable);

		this._renrofenEvent.RootEvent("UpdateLoaderBar", string.Empty);

		// Both lookups throw a NullReferenceException if the tagged or named object is missing
		// from the scene.
		this._carHandler = GameObject.FindGameObjectWithTag("CarRoutes").GetComponent<CarHandler>();
		this._boatHandler = GameObject.Find("Tanker_SpawnArea").GetComponent<Boat>();

		_dontDestroy.pGUICache.LoadBundles();

		List<string> quest_tabs = new List<string>() {
			"tutorial",
			"finanzen",
			"handel",
			"produktion",
			"speicher",
			"technologie",
			"wachstum"
		};
		// Applies MakePixelPerfect to the highlight sprite of all seven quest tabs, including the
		// tutorial tab.
		AotSafe.ForEach<string>(quest_tabs, (string tree_name) => {
			_dontDestroy.pGUIIndependent.QuestMenu.transform.Find("quest_tab_" + tree_name + "/btn_background_highlight").GetComponent<UISprite>().MakePixelPerfect();
		});
	}

	/// <summary>
	/// Instantiates the loader prefab under the centre anchor. The scale is 1.1 on tablets; on
	/// other devices it is 0.915 in x and y with z left at 1. "init" sets 22 steps, one per full
	/// initCalls entry. "other_city" sets 2 steps, resets the bar and advances it once. Any other
	/// action leaves the steps as the prefab has them.
	/// </summary>
	public void ShowLoaderWindow(string action = "") {
		LoaderInstance = Instantiate(Resources.Load("GUIWindows/GUIWindow_loader_window"), new Vector3(0f, 0f, 0f), Quaternion.identity) as GameObject;
		LoaderInstance.name = "GUIWindow_loader_window";
		LoaderInstance.transform.parent = _dontDestroy.pGUIDependent.AnchorWrapper.transform.Find("Anchor_Center");

		if (_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET) {
			LoaderInstance.transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
		} else {
			LoaderInstance.transform.localScale = new Vector3(0.915f, 0.915f, 1.0f);
		}
		LoaderBar bar = LoaderInstance.GetComponentInChildren<LoaderBar>();

		LoaderInstance.SetActive(true);

		if (action == "init") {
			bar.pLoaderSteps = 22f;
		} else if (action == "other_city") {
			bar.pLoaderSteps = 2f;
			bar.ResetBar();
			bar.UpdateLoaderBar("gui_other_city_label_user");
		}
	}

	/// <summary>
	/// Destroys the loader and clears the reference, then unloads assets that nothing references
	/// any more. A second call finds null and does nothing.
	/// </summary>
	public void RemoveLoader() {
		if (LoaderInstance != null) {
			GameObject.Destroy(LoaderInstance);
			LoaderInstance = null;
			Resources.UnloadUnusedAssets();
		}
	}

	/// <summary>
	/// switch_city drops the eight calls for data that doesn't change between cities: two config
	/// calls, help, building info, profile images, titles, achievements and the map. That leaves 14
	/// calls. first_load resets and disables the blink tween on the city menu button.
	/// </summary>
	public void InitializeGame(bool first_load = true, bool switch_city = false) {
		this.initCalls = new List<string[]>();
		if (!switch_city) {
			this.initCalls.Add(new string[] { "/world/get_config", "UpdateLoaderBar", "max_credits_by_goc", "gui_tooltip_settings" });
			this.initCalls.Add(new string[] { "/world/get_config", "UpdateLoaderBar", "factor_to_finish_immediately", "gui_tooltip_settings" });
			this.initCalls.Add(new string[] { "/html/help/help_json.php", "UpdateLoaderBar", "helpTree", "help_headline" });
			this.initCalls.Add(new string[] { "/js/buildingInfo.txt", "UpdateLoaderBar", "buildingInfo", "building_tab_information" });
			this.initCalls.Add(new string[] { "/profileimage/list_all", "UpdateLoaderBar", "profileImages", "rewards_sidenav_title_profile" });
			this.initCalls.Add(new string[] { "/title/list_all", "UpdateLoaderBar", "profileTitles", "achievement_headline_title" });
			this.initCalls.Add(new string[] { "/achievement/find_all", "UpdateLoaderBar", "achievements", "achievement_main_your_successes" });
		}
		this.initCalls.Add(new string[] { "/my/get_stats", "UpdateLoaderBar", "userStats", "network_title_player" });
		this.initCalls.Add(new string[] { "/my/get_userdata", "UpdateLoaderBar", "userProfile", "network_administration_headline_profile" });
		this.initCalls.Add(new string[] { "/messageinbox/find_all", "UpdateLoaderBar", "userMessages", "mail_headline_mailbox" });
		this.initCalls.Add(new string[] { "/my/get_forecast", "UpdateLoaderBar", "weather", "help_hdl_weather_effects" });
		this.initCalls.Add(new string[] { "/my/tech_list_all", "UpdateLoaderBar", "userTechnology", "technology_headline" });
		this.initCalls.Add(new string[] { "/my/list_buildings_available", "UpdateLoaderBar", "buildings", "achievement_headline_building" });
		this.initCalls.Add(new string[] { "/my/list_buildings", "UpdateLoaderBar", "userBuildings", "building_menu_power_plants" });
		this.initCalls.Add(new string[] { "/my/live_buildings", "UpdateLoaderBar", "buildingsLiveData", "building_tab_information" });
		if (!switch_city) {
			this.initCalls.Add(new string[] { "/world/load_map_short", "UpdateLoaderBar", "slots", "energy_headline_pumped_storage_grid" });
		}
		this.initCalls.Add(new string[] { "/worldquest/open", "UpdateLoaderBar", "userQuest", "help_hdl_quests" });
		this.initCalls.Add(new string[] { "/my/get_login_bonus", "UpdateLoaderBar", "userLoginBonus", "daily_headline" });
		this.initCalls.Add(new string[] { "/my/get_trades", "UpdateLoaderBar", "userTrades", "main_trade" });
		this.initCalls.Add(new string[] { "/technology/find_all", "UpdateLoaderBar", "technology", "main_headline_technologies" });
		this.initCalls.Add(new string[] { "/worldachievement/list_all", "UpdateLoaderBar", "userAchievements", "profile_btn_achievements" });
		this.initCalls.Add(new string[] { "/reward/list_rewards", "UpdateLoaderBar", "userRewards", "achievement_main_menu_rewards" });

		if (first_load) {
			TweenAlpha cityMenuBlink = _dontDestroy.pGUIIndependent.MainBottomMenu.transform.Find("btn_menu_city").GetComponentInChildren<TweenAlpha>();
			cityMenuBlink.ResetToBeginning();
			cityMenuBlink.enabled = false;
		}
	}

	/// <summary>
	/// Reads worldData["userQuest"] and updates the quest tab highlights. While the tutorial is
	/// active it checks only the tutorial tab; otherwise it checks the six other tabs. If the data
	/// is missing, empty or "false", every highlight stays as it is.
	/// </summary>
	public void AnimateQuestTab() {
		JToken questData = _dontDestroy.pWorld.worldData["userQuest"] as JToken;
		List<string> quest_tabs_new = new List<string>() {
			"tutorial"
		};
		List<string> quest_tabs_old = new List<string>() {
			"finanzen",
			"handel",
			"produktion",
			"speicher",
			"technologie",
			"wachstum"
		};

		string questState = string.Empty;
		if (questData != null && questData.ToString() != string.Empty && questData.ToString().ToLower() != "false") {
			if (_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE) {
				// On phones the quest toggle button's highlight is switched on if any checked tab
				// has status "fulfilled", and off otherwise.
				bool shake_icon = false;
				GameObject QuestButton = _dontDestroy.pGUIIndependent.QuestButton_phone;

				AotSafe.ForEach<string>(_dontDestroy.pUser.pTutorial_active ? quest_tabs_new : quest_tabs_old, (string tree_name) => {
					if (questData[tree_name] != null) {
						JToken quest_tab_data = questData[tree_name];

						if (quest_tab_data.ToString().ToLower() != "false" && quest_tab_data["status"] != null) {
							questState = quest_tab_data["status"].ToString();
							if (questState == "fulfilled") {
								shake_icon = true;
							}
						}
					}
				});

				QuestButton.transform.Find("quest_tab_toggle/btn_background_highlight").gameObject.SetActive(shake_icon);
			}

			// Status "accepted" hides a tab's highlight and "fulfilled" shows it. Any other
			// status, or a tab whose data is "false" or has no status, leaves the highlight
			// unchanged.
			AotSafe.ForEach<string>(_dontDestroy.pUser.pTutorial_active ? quest_tabs_new : quest_tabs_old, (string tree_name) => {
				if (questData[tree_name] != null) {
					JToken quest_tab_data = questData[tree_name];
					GameObject quest_tab = _dontDestroy.pGUIIndependent.QuestMenu.transform.Find("quest_tab_" + tree_name).gameObject;

					if (quest_tab_data.ToString().ToLower() != "false" && quest_tab_data["status"] != null && quest_tab != null) {
						questState = quest_tab_data["status"].ToString();
						if (questState == "accepted") {
							quest_tab.transform.Find("btn_background_highlight").gameObject.SetActive(false);
						} else if (questState == "fulfilled") {
							quest_tab.transform.Find("btn_background_highlight").gameObject.SetActive(true);
						}
					}
				}
			});
		}
	}

	/// <summary>
	/// A zero repeat value reuses the start delay. For example, ("GetQuestStats", 7f) runs after 7
	/// s and then every 7 s. Cancelling first keeps a second schedule for the same method from
	/// stacking on one already running.
	/// </summary>
	public void RegisterIntervalFunction(string functionName, float starting_interval, float repeat_interval = 0.0f) {
		if (repeat_interval == 0.0f) {
			repeat_interval = starting_interval;
		}

		CancelInvoke(functionName);
		InvokeRepeating(functionName, starting_interval, repeat_interval);
	}

	public void UnregisterIntervalFunction(string functionName) {
		CancelInvoke(functionName);
	}

	public void GetMyLastUpdated() {
		// Queues a POST whose reply is handled by the method named HandleLastUpdated.
		_connection.RegisterCall("/my/last_updated", "POST", "HandleLastUpdated");
	}

	public void GetQuestStats() {
		// Same request path and data key as the "userQuest" entry in initCalls, but the reply goes
		// to HandleQuestStatus.
		_connection.RegisterCall("/worldquest/open", "POST", "HandleQuestStatus", null, null, "userQuest");
	}

	/// <summary>
	/// Coroutine. After one second it stops the polling, fetches the quest status at once, then
	/// restarts polling, so the next poll comes a full 7 s after this fetch.
	/// </summary>
	public IEnumerator GetQuestAfterOneSecond() {
		yield return new WaitForSeconds(1.0f);
		this.UnregisterIntervalFunction("GetQuestStats");
		this.GetQuestStats();
		this.RegisterIntervalFunction("GetQuestStats", 7f, 0f);
	}

	/// <summary>
	/// Reads the unread count from the mail label's text. A positive number shows the blink and
	/// restarts it; zero or a negative number stops and hides it. Text that isn't an integer leaves
	/// the blink as it is.
	/// </summary>
	public void SetMessageBlink() {
		if (message_count == null && ui_blink == null) {
			message_count = _dontDestroy.pGUIIndependent.BottomMail.transform.FindChild("btn_label").GetComponent<UILabel>();
			ui_blink = _dontDestroy.pGUIIndependent.BottomMail.GetComponentInChildren<TweenAlpha>();
		}

		int msg_count;
		bool success = int.TryParse(message_count.text, out msg_count);
		if (success) {
			if (msg_count > 0) {
				ui_blink.gameObject.SetActive(true);
				ui_blink.ResetToBeginning();
				ui_blink.enabled = true;
			} else {
				ui_blink.ResetToBeginning();
				ui_blink.enabled = false;
				ui_blink.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Overwrites both highscore entries in worldData with empty strings.
	/// </summary>
	public void ClearCachedData() {
		_dontDestroy.pWorld.worldData["highscore"] = "";
		_dontDestroy.pWorld.worldData["network_highscore"] = "";
	}

	/// <summary>
	/// Runs only while the network window is visible and the user's syndicate_id is set, meaning it
	/// is not null, "", "false" or "0". Each dataset is reset unless an area showing it is active,
	/// so data on screen is kept. Member data is kept while either the member area or the chart
	/// area is active.
	/// </summary>
	public void HandleNetworkCache() {
		if (_dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_network") && _dontDestroy.pUser.pUserStats["syndicate_id"] != null && _dontDestroy.pUser.pUserStats["syndicate_id"].ToString() != "" && _dontDestroy.pUser.pUserStats["syndicate_id"].ToString() != "false" && _dontDestroy.pUser.pUserStats["syndicate_id"].ToString() != "0") {
			Network network = _guis["GUIWindow_network"].GetComponent<Network>();

			if (!network.member_area.activeInHierarchy && !network.network_chart_area.activeInHierarchy) {
				network.ResetNetworkData("member");
			}

			if (!network.administration_area.activeInHierarchy) {
				network.ResetNetworkData("administration");
			}

			if (!network.trading_area.activeInHierarchy) {
				network.ResetNetworkData("contracts");
			}

			if (!network.developments_area.activeInHierarchy) {
				network.ResetNetworkData("technologies");
			}

			if (!network.network_chart_area.activeInHierarchy) {
				network.ResetNetworkData("networkChart");
			}
		}
	}

	/// <summary>
	/// Sets the graph flag, then redraws the first visible statistics window, checked in the order
	/// energy, finance, population, using that window's current category and time range. If none is
	/// visible, only the flag changes.
	/// </summary>
	public void ResetGraphHistory() {
		_updateGraphs = true;
		string window_name = string.Empty;
		if (_dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_statistics_energy")) {
			window_name = "GUIWindow_statistics_energy";
		} else if (_dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_statistics_finance")) {
			window_name = "GUIWindow_statistics_finance";
		} else if (_dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_statistics_population")) {
			window_name = "GUIWindow_statistics_population";
		}

		if (window_name != string.Empty ) {
			Statistics window_script = _dontDestroy.pInitGame.pGuis[window_name].GetComponent<Statistics>();
			window_script.HandleGraph(null, window_script.pStatisticCategory, window_script.pTimeRange);
		}
	}
}
