/*
 * Sets up the bottom-bar menu buttons, the building list and the credit limits of the building
 * with slug goc, all from world and user data held on RENROFENBehaviour._dontDestroy.
 * HandleBottomBar looks up gating buildings through pGrid.GetWorldBuilding and switches each
 * feature button between ACTIVE and INACTIVE. When a feature is no longer available and its window
 * is open, it closes that window. CreateBuildingList turns the JSON in pWorld.worldData into
 * Building objects and appends them to pBuildingList. It then calls SetCreditsLimit, which writes
 * credit limits by level onto the goc building returned by the grid lookup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Aperture;
public class GUIIndependent : RENROFENGui
{
	/// <summary>
	/// Scratch building reused by CreateBuildingList: each outer iteration assigns a fresh Building
	/// here, and the nested user-building lambda fills it before it is appended to pBuildingList.
	/// </summary>
	Building index_building;
	public GameObject SatisfactionMenu;
	public GameObject RessourcesMenu;
	public GameObject TopBar_phone;
	public GameObject WeatherMenu;
	public GameObject CoalGasMenu;
	public GameObject QuestButton_phone;
	public GameObject QuestMenu;
    public GameObject MainBottomMenu;
    public GameObject BottomMail;
    public GameObject BottomSettingsHelp;
	/// <summary>
	/// List returned by pIdleBtns; its setter replaces the list object itself, not its contents.
	/// </summary>
	List<RENROFENButton> _idleBtns = new List<RENROFENButton>();

	public List<RENROFENButton> pIdleBtns
	{
		get { return _idleBtns; }
		set { _idleBtns = value; }
	}

	/// <summary>
	/// Unlocks or locks the technology, trade, network and embassy buttons, writing "true" or
	/// "false" into each button's pAdditionalData under menu_access and choosing a tooltip key. A
	/// locked button gets a tutorial tooltip key, or gui_tooltip_embassy for the embassy. Open
	/// windows of locked features are only flagged here and are closed at the end, after every
	/// button state has been set.
	/// </summary>
	public void HandleBottomBar()
	{
		bool closeTech = false;
		bool closeTrade = false;
		bool closeNetwork = false;
		bool closeEmbassy = false;
		string technologyTooltip = "gui_tooltip_technology";
		string tradeTooltip = "gui_tooltip_trade";
		string networkTooltip = "gui_tooltip_network";
		string embassyTooltip = "gui_embassy_tab_headline";
		RENROFENButton btnShowMenu = MainBottomMenu.transform.Find("btn_menu_building").GetComponent<RENROFENButton>();
		RENROFENButton btnShowTechnology = MainBottomMenu.transform.Find("btn_menu_technology").GetComponent<RENROFENButton>();
		RENROFENButton btnShowTrade = MainBottomMenu.transform.Find("btn_menu_trade").GetComponent<RENROFENButton>();
		RENROFENButton btnShowNetwork = MainBottomMenu.transform.Find("btn_menu_network").GetComponent<RENROFENButton>();
		RENROFENButton btnShowEmbassy = MainBottomMenu.transform.Find("btn_menu_city").GetComponent<RENROFENButton>();

		// The building menu has no gating building and is always marked accessible.
		btnShowMenu.pAdditionalData["menu_access"] = "true";

		Building sRDCC = RENROFENBehaviour._dontDestroy.pGrid.GetWorldBuilding("slug", "srdcc");
		// Technology unlocks only when srdcc is built (level above 0) and has no pending build or
		// bulldoze; for example level 1 with scheduled_action "build" still leaves the button
		// inactive.
		if (sRDCC.scheduled_action != "bulldoze" && sRDCC.scheduled_action != "build" && sRDCC.level > 0) {
			btnShowTechnology.ToggleBtnState(BtnState.ACTIVE);
			btnShowTechnology.pAdditionalData["menu_access"] = "true";
		} else {
			if(RENROFENBehaviour._dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_technology")) {
				closeTech = true;
			}
			technologyTooltip = "gui_tooltip_tutorial_technology";
			btnShowTechnology.ToggleBtnState(BtnState.INACTIVE);
			btnShowTechnology.pAdditionalData["menu_access"] = "false";
			// Only the technology button switches its Tooltip to "tutorial" mode when locked;
			// trade sets "normal" when unlocked, and network and embassy never call HandleTooltip.
			btnShowTechnology.GetComponent<Tooltip>().HandleTooltip("tutorial");
		}
		btnShowTechnology.GetComponent<Tooltip>().pTooltipText = technologyTooltip;


		Building HVDCSS = RENROFENBehaviour._dontDestroy.pGrid.GetWorldBuilding("slug", "hvdcss");
		Building ETA = RENROFENBehaviour._dontDestroy.pGrid.GetWorldBuilding("slug", "eta");


		// Trade needs both eta and hvdcss to be above level 0, each with no pending build or
		// bulldoze; if either fails, the button is locked.
		if (ETA.scheduled_action != "bulldoze" && ETA.scheduled_action != "build" && ETA.level > 0 && HVDCSS.scheduled_action != "bulldoze" && HVDCSS.scheduled_action != "build" && HVDCSS.level > 0) {

			btnShowTrade.ToggleBtnState(BtnState.ACTIVE);
			btnShowTrade.pAdditionalData["menu_access"] = "true";
			btnShowTrade.GetComponent<Tooltip>().HandleTooltip("normal");
		} else {			
			if(RENROFENBehaviour._dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_trading")) {
				closeTrade = true;
			}
			tradeTooltip = "gui_tooltip_tutorial_trade";
			btnShowTrade.ToggleBtnState(BtnState.INACTIVE);
			btnShowTrade.pAdditionalData["menu_access"] = "false";
		}
		btnShowTrade.GetComponent<Tooltip>().pTooltipText = tradeTooltip;

		Building gOC = RENROFENBehaviour._dontDestroy.pGrid.GetWorldBuilding("slug", "goc");
		// Network needs goc at level 10 or higher, so a level 9 goc keeps it locked even with no
		// pending action.
		if (gOC.level >= 10 && gOC.scheduled_action != "bulldoze" && gOC.scheduled_action != "build") {
			btnShowNetwork.ToggleBtnState(BtnState.ACTIVE);
			btnShowNetwork.pAdditionalData["menu_access"] = "true";
		} else {
			if(RENROFENBehaviour._dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_network")) {
				closeNetwork = true;
			}
			networkTooltip = "gui_tooltip_tutorial_network";
			btnShowNetwork.ToggleBtnState(BtnState.INACTIVE);
			btnShowNetwork.pAdditionalData["menu_access"] = "false";
		}
		btnShowNetwork.GetComponent<Tooltip>().pTooltipText = networkTooltip;

		Building embassy = RENROFENBehaviour._dontDestroy.pGrid.GetWorldBuilding("slug", "emb");
		// The embassy's _blink child is reset on every call, whichever branch follows: it is
		// briefly enabled, its TweenAlpha rewound and disabled, and the object hidden again.
		Transform blink = btnShowEmbassy.transform.Find("_blink");
		blink.gameObject.SetActive(true);
		blink.GetComponent<TweenAlpha>().ResetToBeginning();
		blink.GetComponent<TweenAlpha>().enabled = false;
		blink.gameObject.SetActive(false);
		// The embassy unlocks if its building is level 1 or more, active == 1 and not pending
		// build or bulldoze, or if the user's sub_id stat parses to a number above 0. int.Parse
		// throws if sub_id is not an integer string.
		if((embassy.level >= 1 && embassy.active == 1 && embassy.scheduled_action != "build" && embassy.scheduled_action != "bulldoze") || int.Parse(RENROFENBehaviour._dontDestroy.pUser.pUserStats["sub_id"].ToString()) > 0) {
			btnShowEmbassy.ToggleBtnState(BtnState.ACTIVE);
			btnShowEmbassy.pAdditionalData["menu_access"] = "true";
		} else {
			if(RENROFENBehaviour._dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_city_overview")) {
				closeEmbassy = true;
			}
			embassyTooltip = "gui_tooltip_embassy";
			btnShowEmbassy.ToggleBtnState(BtnState.INACTIVE);
			btnShowEmbassy.pAdditionalData["menu_access"] = "false";
		}
		btnShowEmbassy.GetComponent<Tooltip>().pTooltipText = embassyTooltip;

		// Each flagged window is closed by triggering its own CloseBtn, so the window runs its
		// usual close handling.
		if (closeTech) {
			RENROFENBehaviour._dontDestroy.pInitGame.pGuis["GUIWindow_technology"].transform.Find("CloseBtn").GetComponent<RENROFENButton>().Trigger();
		}
		if (closeTrade) {
			RENROFENBehaviour._dontDestroy.pInitGame.pGuis["GUIWindow_trading"].transform.Find("CloseBtn").GetComponent<RENROFENButton>().Trigger();
		}
		if (closeNetwork) {
			RENROFENBehaviour._dontDestroy.pInitGame.pGuis["GUIWindow_network"].transform.Find("CloseBtn").GetComponent<RENROFENButton>().Trigger();
		}
		if (closeEmbassy) {
			RENROFENBehaviour._dontDestroy.pInitGame.pGuis["GUIWindow_city_overview"].transform.Find("CloseBtn").GetComponent<RENROFENButton>().Trigger();
		}
	}

	/// <summary>
	/// For each entry in worldData["buildings"], builds a Building from its static data, which
	/// includes texts in the current language and an initial level. If a user building has a
	/// matching buildings_available_id, its current and next level are filled from that. Results
	/// are appended to pBuildingList without clearing it, and credit limits are computed once all
	/// buildings are added.
	/// </summary>
	public void CreateBuildingList()
	{
		JToken buildingList = RENROFENBehaviour._dontDestroy.pWorld.worldData["buildings"] as JToken;
		JToken userBuildings = RENROFENBehaviour._dontDestroy.pWorld.worldData["userBuildings"] as JToken;
		JToken live_buildings_data = null;
		// buildingsLiveData is used only when its string form is not "false"; otherwise
		// live_buildings_data stays null and the storage live-data step below is skipped.
		if (RENROFENBehaviour._dontDestroy.pWorld.worldData ["buildingsLiveData"].ToString () != "false") {
			live_buildings_data = RENROFENBehaviour._dontDestroy.pWorld.worldData ["buildingsLiveData"] as JToken;
		}
		JToken building_info_schema = RENROFENBehaviour._dontDestroy.pWorld.worldData["buildingInfo"] as JToken;

        // iterate through all buildings
		AotSafe.ForEach<JToken>(buildingList, tmpBuilding => 
		{
			index_building = new Building();
			//index currently selected basic building
			index_building.buildings_available_id = int.Parse(tmpBuilding["id"].ToString());
			index_building.slug = tmpBuilding["slug"].ToString();
			index_building.slot_class = tmpBuilding["slot_class"].ToString();
			index_building.num_fields = int.Parse(tmpBuilding["num_fields"].ToString());
			// Text fields are read from keys with the language suffix appended, e.g. with
			// pLanguage "en" this reads "title_en"; a missing key makes ToString fail on null.
			index_building.title = tmpBuilding["title_"+RENROFENBehaviour._dontDestroy.pLanguage].ToString();
			index_building.headline = tmpBuilding["headline_"+RENROFENBehaviour._dontDestroy.pLanguage].ToString();
			index_building.description_basic = tmpBuilding["description_basic_"+RENROFENBehaviour._dontDestroy.pLanguage].ToString();
			index_building.description_help = tmpBuilding["description_help_"+RENROFENBehaviour._dontDestroy.pLanguage].ToString();
			index_building.url = tmpBuilding["url_"+RENROFENBehaviour._dontDestroy.pLanguage].ToString();
			index_building.url_title = tmpBuilding["url_title_"+RENROFENBehaviour._dontDestroy.pLanguage].ToString();

			//Check For Input Type
			List<string> Gas = new List<string>(){ "ccgpp", "chp" };
			List<string> Coal = new List<string>(){ "cfspp", "nspp" };

			// Default input type for unowned gas and coal plants; for owned buildings the
			// input_type from user data overwrites it.
			if (Gas.Contains (index_building.slug)) {
				index_building.input_type = "gas";
			} else if (Coal.Contains (index_building.slug)) {
				index_building.input_type = "coal";
			}

			//Get Initial_level
			index_building.initial_level.cost_credits = tmpBuilding["initial_cost_credits"].ToString();
			index_building.initial_level.cost_tp = tmpBuilding["initial_cost_tp"].ToString();
			index_building.initial_level.build_time = tmpBuilding["initial_build_time"].ToString();
			index_building.initial_level.satisfaction = tmpBuilding["initial_satisfaction_bonus"].ToString();
			index_building.initial_level.running_cost = tmpBuilding["initial_running_cost"].ToString();
			index_building.initial_level.consumption = tmpBuilding["initial_consumption"].ToString();
			index_building.initial_level.output = tmpBuilding["initial_output"].ToString();
			index_building.initial_level.image_path = tmpBuilding["initial_image_path"].ToString();
			// Keeps only the file name without ".png": "a/b/plant.png" gives LastIndexOf 3,
			// Substring(4) = "plant.png", then "plant". A path with no slash gives index -1 + 1 =
			// 0 and is kept whole.
			index_building.initial_level.image_path = index_building.initial_level.image_path.Substring(index_building.initial_level.image_path.LastIndexOf("/") + 1).Replace(".png", string.Empty);

			if (index_building.slug == "pspp") {
				index_building.initial_level.capacity = tmpBuilding ["initial_capacity"].ToString ();
				// For pspp the total capacity is charge time times capacity, e.g. charge time 4
				// and capacity 50 give "200"; charge rate repeats capacity and discharge rate
				// repeats output.
				index_building.initial_level.total_capacity = (float.Parse(tmpBuilding ["initial_charge_time"].ToString ()) * float.Parse(tmpBuilding ["initial_capacity"].ToString ())).ToString();
				index_building.initial_level.discharge_rate = tmpBuilding ["initial_output"].ToString ();
				index_building.initial_level.discharge_time = tmpBuilding ["initial_discharge_time"].ToString ();
				index_building.initial_level.charge_rate = tmpBuilding ["initial_capacity"].ToString ();
				index_building.initial_level.charge_time = tmpBuilding ["initial_charge_time"].ToString ();
			}   
                
			// The schema is set only when buildingInfo has an entry for this slug, and is
			// re-parsed from its string form into a separate token.
			if(building_info_schema[index_building.slug] != null) { 
				index_building.BuildingInfoSchema = JToken.Parse(building_info_schema[index_building.slug].ToString());
			}
			// current_level starts empty; next_level is created only when the user owns the
			// building.
			index_building.current_level = new Level();

			//iterate through all buildings availible to the user and check wich ones he already owns
			bool found = false;
			// Scans every user building for a match on id; if several match, the last one's values
			// remain because each match overwrites the same fields.
			AotSafe.ForEach<JToken>(userBuildings, tmpUserBuilding => 
			{
				if(tmpBuilding["id"].ToString() == tmpUserBuilding["buildings_available_id"].ToString())
				{
					found = true;
					index_building.next_level = new Level();
					index_building.user_buildings_id = int.Parse(tmpUserBuilding["id"].ToString());
					index_building.is_passive_building = int.Parse(tmpUserBuilding["is_passive_building"].ToString());
					if (index_building.slug != "pspp") {
						index_building.field_id = int.Parse (tmpUserBuilding ["field_id"].ToString ());
					} else {
						index_building.field_id = int.Parse(tmpUserBuilding["field_id"].ToString());
					}

					index_building.level = int.Parse(tmpUserBuilding["level"].ToString());
					index_building.active = int.Parse(tmpUserBuilding["active"].ToString());
					index_building.scheduled_action = tmpUserBuilding["scheduled_action"].ToString();
					index_building.valid_from = int.Parse(tmpUserBuilding["valid_from"].ToString());
					index_building.output_unit = tmpUserBuilding["output_unit"].ToString();
					index_building.input_unit = tmpUserBuilding["input_unit"].ToString();
					index_building.input_type = tmpUserBuilding["input_type"].ToString();
					index_building.shutdown_time = tmpUserBuilding["shutdown_time"].ToString();
					index_building.current_level.cost_credits = tmpUserBuilding["building_cost"].ToString();
					index_building.current_level.cost_tp = tmpUserBuilding["building_cost_tp"].ToString();
					index_building.current_level.build_time = tmpUserBuilding["building_time"].ToString();
					index_building.current_level.satisfaction = tmpUserBuilding["satisfaction"].ToString();
					index_building.current_level.running_cost = tmpUserBuilding["running_cost"].ToString();
					index_building.current_level.consumption = tmpUserBuilding["consumption"].ToString();
					index_building.current_level.output = tmpUserBuilding["output"].ToString();
					index_building.current_level.efficiency = tmpUserBuilding["efficiency"].ToString();
					index_building.current_level.image_path = tmpUserBuilding["image_path"].ToString();
					index_building.current_level.image_path = index_building.current_level.image_path.Substring(index_building.current_level.image_path.LastIndexOf("/") + 1).Replace(".png", string.Empty);
					index_building.current_level.upgrade_type = tmpUserBuilding["upgrade_type"].ToString();

					if (index_building.slug == "pspp") {
						index_building.current_level.capacity = tmpUserBuilding["capacity"].ToString();
						index_building.current_level.total_capacity = tmpUserBuilding["total_capacity"].ToString();
						index_building.current_level.discharge_rate = tmpUserBuilding["output"].ToString();
						index_building.current_level.discharge_time = tmpUserBuilding["discharge_time"].ToString();
						index_building.current_level.charge_rate = tmpUserBuilding["capacity"].ToString();
						index_building.current_level.charge_time = tmpUserBuilding["charge_time"].ToString();
					}else if (index_building.slug == "nspp") {
						// An nspp at level 6 takes its current payback from payback; any other
						// nspp level takes it from up_payback.
						if (index_building.level == 6) {
							index_building.current_level.payback = tmpUserBuilding ["payback"].ToString ();
						} else {
							index_building.current_level.payback = tmpUserBuilding ["up_payback"].ToString ();
						}
					}

					// Prestige buildings skip next-level data entirely, so their next_level stays
					// the empty Level created above and max_reached is not set.
					if (index_building.slot_class != "prestige") {	
						// Upgrade data exists for nspp below level 6, and for other slugs when
						// up_building_cost is present; pspp next levels get capacity and times
						// only, not total capacity or rates.
						if ((index_building.slug == "nspp" && index_building.level < 6) || (index_building.slug != "nspp" && tmpUserBuilding ["up_building_cost"] != null)) {
							index_building.next_level.cost_credits = tmpUserBuilding ["up_building_cost"].ToString ();
							index_building.next_level.cost_tp = tmpUserBuilding ["up_building_cost_tp"].ToString ();
							index_building.next_level.build_time = tmpUserBuilding ["up_building_time"].ToString ();
							index_building.next_level.satisfaction = tmpUserBuilding ["up_satisfaction"].ToString ();
							index_building.next_level.running_cost = tmpUserBuilding ["up_running_cost"].ToString ();
							index_building.next_level.consumption = tmpUserBuilding ["up_consumption"].ToString ();
							index_building.next_level.output = tmpUserBuilding ["up_output"].ToString ();
							index_building.next_level.efficiency = tmpUserBuilding ["up_efficiency"].ToString ();
							index_building.next_level.image_path = tmpUserBuilding ["up_image_path"].ToString ();
							index_building.next_level.image_path = index_building.next_level.image_path.Substring (index_building.next_level.image_path.LastIndexOf ("/") + 1).Replace (".png", string.Empty);
							index_building.next_level.upgrade_type = tmpUserBuilding ["up_upgrade_type"].ToString ();

							if (index_building.slug == "pspp") {
								index_building.next_level.capacity = tmpUserBuilding ["up_capacity"].ToString ();
								index_building.next_level.discharge_time = tmpUserBuilding ["up_discharge_time"].ToString ();
								index_building.next_level.charge_time = tmpUserBuilding ["up_charge_time"].ToString ();
							} else if (index_building.slug == "nspp") {
								index_building.next_level.payback = tmpUserBuilding ["up_payback"].ToString ();
							}	
						} else {
							// At the top level the next level is the current level itself, and
							// max_reached marks that no upgrade remains.
							index_building.next_level = index_building.current_level;
							index_building.max_reached = true;
						}
					}
				}
			});

			//For Storages
			if(live_buildings_data != null && live_buildings_data[index_building.user_buildings_id.ToString()] != null) {
				index_building.SetLiveData(live_buildings_data[index_building.user_buildings_id.ToString()]);
			}

            //check if the building is not in the users list
			if(!found) {
				index_building.current_level = index_building.initial_level;
				if (index_building.slug == "cfspp") {
					index_building.shutdown_time = "3600";
				} else if (index_building.slug == "bmpp") {
					index_building.shutdown_time = "3600";
				} else if (index_building.slug == "ccgpp" || index_building.slug == "pvpp" || index_building.slug == "chp" || index_building.slug == "hpp" || index_building.slug == "on-wp" || index_building.slug == "off-wp" || index_building.slug == "mcpp") {
					index_building.shutdown_time = "30";
				} else {
					index_building.shutdown_time = "1200";
				}
			}
			RENROFENBehaviour._dontDestroy.pBuildingList.Add(index_building);
		});



		//Get GOC Level Cap

		SetCreditsLimit ();

	}
	/// <summary>
	/// Reads max_credits_by_goc as an array indexed by goc level and writes limits onto goc's
	/// initial, current and next levels. Index 0 is the initial limit, index level the current one
	/// and index level+1, capped at 40, the next one. An empty array is replaced by a single
	/// "25000". Any limit above 1000000 gets a formatted string in millions rounded to 2 decimals
	/// plus the localized gui_label_mio label; e.g. 2500000 becomes 2.5 followed by the label,
	/// while exactly 1000000 stays unformatted.
	/// </summary>
	public void SetCreditsLimit(){
		//Get GOC Level Cap 
		JToken goc_cap =  RENROFENBehaviour._dontDestroy.pWorld.worldData["max_credits_by_goc"] as JToken;
		if (goc_cap.Count () == 0) {
			goc_cap = JToken.Parse ("[ \"25000\" ]");
		}
		Building goc = RENROFENBehaviour._dontDestroy.pGrid.GetWorldBuilding ("slug", "goc");

		goc.initial_level.credits_limit = goc_cap [0].ToString ();
		goc.initial_level.credits_limit_formatted = goc_cap [0].ToString ();
		// A goc at level 0 uses the same first entry for its current limit as for its initial one.
		if (goc.level == 0) {
			goc.current_level.credits_limit = goc_cap [0].ToString ();
			goc.current_level.credits_limit_formatted = goc_cap [0].ToString ();
		} else {

			goc.current_level.credits_limit = goc_cap [goc.level].ToString ();
			goc.current_level.credits_limit_formatted = goc_cap [goc.level].ToString ();

			if (goc.next_level != null) {
				if (goc_cap [goc.level] != null) {
					int nextLevelInt = goc.level + 1;
					// Past level 39 the next-level index stays at 40, so a level 40 goc reads
					// entry 40 for both current and next.
					if (nextLevelInt > 40) {
						nextLevelInt = 40;
					}
					goc.next_level.credits_limit = goc_cap [nextLevelInt].ToString ();
					goc.next_level.credits_limit_formatted = goc_cap [nextLevelInt].ToString ();
				}
				// int.Parse throws if the stored limit is not an integer string; the millions text
				// replaces only the formatted field, and credits_limit keeps the raw number.
				if (int.Parse (goc.next_level.credits_limit.ToString ()) > 1000000) {
					decimal millions = ((int.Parse (goc.next_level.credits_limit.ToString ()) / 1000000m));
					string credits_limit = Math.Round (millions, 2) + RENROFENBehaviour._dontDestroy.pLocalizedText.GetLocalizedLabel ("gui_label_mio");
					goc.next_level.credits_limit_formatted = credits_limit;
				}
			}
		}
		// Initial and current limits get the same millions formatting as the next limit, checked
		// separately after it.
		if (int.Parse (goc.initial_level.credits_limit.ToString ()) > 1000000) {
			decimal millions = ((int.Parse (goc.initial_level.credits_limit.ToString ()) / 1000000m));
			string credits_limit = Math.Round(millions, 2) + RENROFENBehaviour._dontDestroy.pLocalizedText.GetLocalizedLabel ("gui_label_mio");
			goc.initial_level.credits_limit_formatted = credits_limit;
		}
		if (int.Parse (goc.current_level.credits_limit.ToString ()) > 1000000) {
			decimal millions = ((int.Parse (goc.current_level.credits_limit.ToString ()) / 1000000m));
			string credits_limit = Math.Round(millions, 2) + RENROFENBehaviour._dontDestroy.pLocalizedText.GetLocalizedLabel ("gui_label_mio");
			goc.current_level.credits_limit_formatted = credits_limit;
		}
	}
}
