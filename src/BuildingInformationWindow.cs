/*
 * Fills a building detail window from a Building object and the button that opened it, and
 * switches it between an information view and an active view for a standing building. SetContent
 * is the entry point. It reads the built, locked and can_be_built flags from the trigger button
 * and the user's credits and tp. It then calls SetContentStates for panel layout and SetInfoLines
 * and SetLiveDataLines for the stat rows. Awake caches child buttons, labels and the audio source,
 * and SetContent looks them up again where they are still null. SetContent stores the building in
 * _selectedBuilding, which the HandleFastenButton coroutine reads every 15 seconds to reprice the
 * finish-now button. HandleMaintainArea is public and fills the care area from a status token.
 */
using UnityEngine;
using Aperture;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using System;

/// <summary>
/// One MonoBehaviour-style component drives the whole window; it relies on _dontDestroy for
/// platform, user, world, grid and localisation data and on _connection for server calls.
/// </summary>
public class BuildingInformationWindow : RENROFENBehaviour
{

	#region PUBLIC_FIELDS


	#region UI_GAMEOBJECTS

	/// <summary>
	/// Panel shown for a building that is not opened in the active view, unless a build is
	/// scheduled; it also holds the BuildBtn child looked up by SetContent.
	/// </summary>
	public GameObject building_information;
	/// <summary>
	/// Active-view panel holding the lvl_flag, building_lvl, btn_start/btn_stop and the area_*
	/// action groups that SetContent fills.
	/// </summary>
	public GameObject building_active;
	public GameObject building_content_information;
	public GameObject building_content_stats;
	/// <summary>
	/// Cancel group; Awake expects a RENROFENButton below it and a child named "btn_label" carrying
	/// a UILabel.
	/// </summary>
	public GameObject btn_cancel_action;
	/// <summary>
	/// Finish-now group; Awake expects children "btn_fasten" (with its own "btn_label") and
	/// "lbl_tp".
	/// </summary>
	public GameObject btn_fasten_action;
	#endregion UI_GAMEOBJECTS

	#endregion PUBLIC_FIELDS


	#region PRIVATE_FIELDS


	#region UI_GAMEOBJECTS
	/// <summary>
	/// The window's own GameObject, set in Awake; children such as building_name, Background,
	/// CloseBtn and line_01..line_05 are found under it by name.
	/// </summary>
	GameObject _GUIWindow;
	/// <summary>
	/// These five references come from Awake when the groups are assigned, and SetContent resolves
	/// them again whenever one is null before use.
	/// </summary>
	RENROFENButton btn_cancel_button_script;
	UILabel btn_cancel_button_label;
	RENROFENButton btn_fasten_action_script;
	UILabel btn_fasten_btn_lbl;
	UILabel btn_fasten_tp_label;
	#endregion UI_GAMEOBJECTS

	/// <summary>
	/// Set by SetContent on every call and read by HandleFastenButton, so the coroutine always
	/// prices the most recently shown building.
	/// </summary>
	private	Building _selectedBuilding;
	private	AudioSource _audSrc;
	/// <summary>
	/// In this class _slug is only read and written through pSlug.
	/// </summary>
	private	string _slug = string.Empty;
	/// <summary>
	/// May stay null if the lookup fails; SetContent plays no sound in that case.
	/// </summary>
	private	RENROFENAudioClips _renrofenAudClips;

	#endregion PRIVATE_FIELDS


	#region GETTER_AND_SETTER

	public Building pSelectedBuilding
	{
		set
		{
			_selectedBuilding = value;
		}
		get
		{
			return _selectedBuilding;
		}
	}

	public string pSlug
	{
		set
		{
			_slug = value;
		}
		get
		{
			return _slug;
		}
	}

	#endregion GETTER_AND_SETTER


	#region INIT

	/// <summary>
	/// Runs before SetContent can be called, caching components so later calls need not search the
	/// hierarchy each time.
	/// </summary>
	protected void Awake()
	{
		_GUIWindow = this.gameObject;

		// Each group is optional here; when it is unassigned its cached references stay null and
		// SetContent fills them on first use.
		if(btn_cancel_action != null)
		{
			btn_cancel_button_script = btn_cancel_action.GetComponentInChildren<RENROFENButton>();
			btn_cancel_button_label = btn_cancel_action.transform.Find("btn_label").GetComponent<UILabel>();
		}

		if(btn_fasten_action != null)
		{
			btn_fasten_action_script	= btn_fasten_action.transform.Find("btn_fasten").GetComponentInChildren<RENROFENButton>();
			btn_fasten_tp_label				= btn_fasten_action.transform.Find("lbl_tp").GetComponent<UILabel>();
			btn_fasten_btn_lbl				= btn_fasten_action.transform.Find("btn_fasten").Find("btn_label").GetComponent<UILabel>();
		}

		try
		{
			_audSrc = this.gameObject.GetComponent<AudioSource>();
		}
		catch (Exception e)
		{
			Debug.LogError("Is the AudioSource on building_info_window missing? " + e.ToString());
		}

		try
		{
			// A failed lookup is only logged, leaving _renrofenAudClips null so the audio step in
			// SetContent is skipped.
			_renrofenAudClips = _dontDestroy.pSoundHandler;
		}
		catch(Exception e)
		{
			Debug.LogError("Could not find GO '_SoundHandler' " + e.ToString());
		}
	}

	#endregion INIT


	#region GAME_METHODS


	/// <summary>
	/// Turns all four panels off first, then enables the ones for this case, so no panel from a
	/// previous building stays visible. The active panel is used only when
	/// opensBuildingActiveWindow is true and no build is scheduled; otherwise the information panel
	/// shows, except during a build. Positions and the mobile background height depend on the case
	/// and on the platform scene type. The method ends by choosing the help key for the
	/// building_name help button by slug.
	/// </summary>
	public void SetContentStates(bool opensBuildingActiveWindow, Building buildingData, string built)
	{
		building_content_information.SetActive(true);
		building_content_stats.SetActive(false);
		building_active.SetActive(false);
		building_information.SetActive(false);

		//IF ACTIVE
		if(opensBuildingActiveWindow && buildingData.scheduled_action != "build")
		{
			building_active.SetActive(true);

			// Resets the tab pair so the window always reopens on the info tab, matching the
			// content panel enabled above, with the stats tab left clickable.
			building_active.transform.Find("inner_menu").Find("btn_info").GetComponent<RENROFENButton>().ToggleBtnState(BtnState.SELECTED);
			building_active.transform.Find("inner_menu").Find("btn_stats").GetComponent<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);

			if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_DESKTOP)
			{
				_GUIWindow.transform.Find("building_name").localPosition = new Vector2(-380, 228);
				building_content_information.transform.localPosition = new Vector2(-119, 100);
			}
			else
			{
				_GUIWindow.transform.Find("building_name").localPosition = new Vector2(-315, 195);
				// Only the mobile layout resizes the background sprite; desktop keeps the height
				// it already has.
				_GUIWindow.transform.Find("Background").GetComponent<UISprite>().height = 395;

				building_content_information.transform.localPosition = new Vector2(-95, 120);
			}
		}

		//IF NOT ACTIVE
		else
		{
			building_active.SetActive(false);

			if(buildingData.scheduled_action != "build")
			{
				building_information.SetActive(true);
			}

			if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_DESKTOP)
			{
				_GUIWindow.transform.Find("building_name").localPosition = new Vector2(-433, 220);
				building_content_information.transform.localPosition = new Vector2(-119, 145);
			}
			else
			{
				_GUIWindow.transform.Find("building_name").localPosition = new Vector2(-350, 190);

				// A scheduled build shows no information panel, yet the mobile background is made
				// taller (380 instead of 345) for the construction buttons placed later in
				// SetContent.
				if(buildingData.scheduled_action != "build")
				{
					_GUIWindow.transform.Find("Background").GetComponent<UISprite>().height = 345;
				}
				else
				{
					_GUIWindow.transform.Find("Background").GetComponent<UISprite>().height = 380;
				}

				building_content_information.transform.localPosition = new Vector2(-95, 155);
			}

		}

		// The help button sits under building_name; slugs matching none of the pairs below leave
		// its previous key in place.
		RENROFENButton btnBuildingHelp = this.gameObject.transform.Find("building_name").GetComponentInChildren<RENROFENButton>();

		if(buildingData.slug == "cfspp" || buildingData.slug == "nspp")
		{
			btnBuildingHelp.pBtnOriginalKey = "btn_help-help_hdl_steam_power_plants";
		}
		else if(buildingData.slug == "ccgpp" || buildingData.slug == "chp")
		{
			btnBuildingHelp.pBtnOriginalKey = "btn_help-help_hdl_combined_cycle_power_plants";
		}
		else if(buildingData.slug == "cspp" || buildingData.slug == "pvpp")
		{
			btnBuildingHelp.pBtnOriginalKey = "btn_help-help_hdl_solar_power_plants";
		}
		else if(buildingData.slug == "on-wp" || buildingData.slug == "off-wp")
		{
			btnBuildingHelp.pBtnOriginalKey = "btn_help-help_hdl_wind_turbines";
		}
		else if(buildingData.slug == "mcpp" || buildingData.slug == "hpp")
		{
			btnBuildingHelp.pBtnOriginalKey = "btn_help-help_hdl_hydropower_plants";
		}
		else if(buildingData.slug == "bmpp")
		{
			btnBuildingHelp.pBtnOriginalKey = "btn_help-help_hdl_biomass_power_plants";
		}
		else if(buildingData.slug == "pspp")
		{
			btnBuildingHelp.pBtnOriginalKey = "btn_help-help_hdl_energy_storage";
		}
		else if(buildingData.slug == "srdcc")
		{
			btnBuildingHelp.pBtnOriginalKey = "btn_help-help_hdl_develop_technologies";
		}
		else if(buildingData.slug == "hvdcss")
		{
			btnBuildingHelp.pBtnOriginalKey = "btn_help-help_hdl_hvdc_station";
		}
		else if(buildingData.slug == "eta")
		{
			btnBuildingHelp.pBtnOriginalKey = "btn_help-help_hdl_energy_exchange";
		}
		else if(buildingData.slug == "sgoc")
		{
			btnBuildingHelp.pBtnOriginalKey = "btn_help-help_hdl_smart_grid";
		}
		else if(buildingData.slug == "goc")
		{
			btnBuildingHelp.pBtnOriginalKey = "btn_help-help_hdl_grid_center";
		}
	}

	/// <summary>
	/// Prices finishing the current construction at once, in tp. The price is the srdcc building's
	/// current output times the world factor_to_finish_immediately times the time left before
	/// _selectedBuilding.valid_from, divided by 60. It turns the label red when the user's tp is
	/// short, then reschedules itself.
	/// </summary>
	IEnumerator HandleFastenButton()
	{
		if(_selectedBuilding.slug == "nspp")
		{
			btn_fasten_btn_lbl.text = _dontDestroy.pLocalizedText.GetLocalizedLabel("gui_building_finish_deconstruction");
		}
		else
		{
			btn_fasten_btn_lbl.text = _dontDestroy.pLocalizedText.GetLocalizedLabel("gui_building_finish_construction");
		}

		// The price depends on the world's srdcc building, so GetWorldBuilding must find one.
		Building srdcc = _dontDestroy.pGrid.GetWorldBuilding("slug", "srdcc");
		// The gap to valid_from is divided by 60 to give build_time_min; when valid_from has
		// already passed, the result is zero or negative.
		double build_time_min = (_selectedBuilding.valid_from - _dontDestroy.GlobalTimestamp()) / 60;
		// Example: output 2, factor 0.5 and 30 for build_time_min give 2 × 0.5 × 30 = 30 tp.
		double costs_tp = float.Parse(srdcc.current_level.output) * float.Parse(_dontDestroy.pWorld.worldData["factor_to_finish_immediately"].ToString()) * build_time_min;

		// A floor of 1 keeps the price positive even when little or no time is left.
		if(costs_tp < 1)
		{
			costs_tp = 1;
		}

		btn_fasten_tp_label.color	= Color.white;
		btn_fasten_tp_label.text 	= _dontDestroy.number_format(costs_tp.ToString(), 0);

		// Compares against the user's tp parsed as an int, so the stat must hold a whole number.
		if(costs_tp > int.Parse(_dontDestroy.pUser.pUserStats["tp"].ToString()))
		{
			btn_fasten_tp_label.color = Color.red;
		}
		else
		{
			btn_fasten_tp_label.color = Color.white;
		}

		// The coroutine reruns itself every 15 seconds; the loop ends only when the window is
		// inactive at this check.
		yield return new WaitForSeconds(15);

		if(this.gameObject.activeInHierarchy)
		{
			StartCoroutine(HandleFastenButton());
		}
	}


	/// <summary>
	/// Builds the whole window for one building. The trigger button's pAdditionalData must hold
	/// built, locked and can_be_built, and the user stats must hold credits and tp. Non-prestige
	/// slot classes get the information or active layout; prestige uses the root BuildBtn and
	/// DemolishBtn. Image, description, stat lines, sound, tutorial arrows and window position
	/// follow for every case.
	/// </summary>
	public void SetContent(bool opensBuildingActiveWindow, RENROFENButton triggerButton, Building buildingData)
	{
		JToken userStats = _dontDestroy.pUser.pUserStats;

		string built 			= triggerButton.pAdditionalData["built"];
		string locked 		= triggerButton.pAdditionalData["locked"];
		string can_be_built 	= triggerButton.pAdditionalData["can_be_built"];
		// Becomes "initial" in the information view, so SetInfoLines shows initial-level stats for
		// unbuilt or still-building entries and current-level stats otherwise.
		string level 			= "current";
		string tooltip		= string.Empty;

		Building GOC = _dontDestroy.pGrid.GetWorldBuilding("slug", "goc");
		_selectedBuilding = buildingData;

		bool building_enabled = true;

		// Any one condition disables building. Example: initial cost_credits "500" against 400
		// credits disables the build button even when the building is unlocked.
		if(can_be_built == "0" || triggerButton.pAdditionalData["built"] == "true" || locked == "true" || float.Parse(buildingData.initial_level.cost_credits) > long.Parse(_dontDestroy.pUser.pUserStats["credits"].ToString()) || float.Parse(buildingData.initial_level.cost_tp) > long.Parse(_dontDestroy.pUser.pUserStats["tp"].ToString()))
		{
			building_enabled = false;
		}
		else
		{
			building_enabled = true;
		}

		bool show_upgrade_goc = false;
		// The building's level has caught up with the goc's level, which blocks its upgrades
		// below; goc itself is exempt.
		if(buildingData.level >= GOC.level && buildingData.slug != "goc")
		{
			show_upgrade_goc = true;
		}

		// The tooltip takes the first matching reason in this order: missing credits, missing tp,
		// the lock text already on the trigger button, then a needed goc upgrade; otherwise it
		// stays empty.
		if(float.Parse(buildingData.initial_level.cost_credits) > long.Parse(_dontDestroy.pUser.pUserStats["credits"].ToString()))
		{
			tooltip = "building_hint_missing_coins";
		}
		else if(float.Parse(buildingData.initial_level.cost_tp) > long.Parse(_dontDestroy.pUser.pUserStats["tp"].ToString()))
		{
			tooltip = "building_hint_missing_tp";
		}
		else if(locked == "true")
		{
			tooltip = triggerButton.GetComponent<Tooltip>().pTooltipText;
		}
		else if(show_upgrade_goc)
		{
			tooltip = "gui_hint_upgrade_goc_needed";
		}

		Transform information_build_btn = null;
		RENROFENButton information_build_btn_script = null;

		if(buildingData.slot_class != "prestige")
		{
			transform.FindChild("lbl_goc_upgrade_needed").gameObject.SetActive(show_upgrade_goc);

			SetContentStates(opensBuildingActiveWindow, buildingData, built);

			// buildings_available_id is sent as building_id on every action button, while
			// user_buildings_id goes out as building_user_id.
			int buildingID = buildingData.buildings_available_id;

			//SET_INFORMATION_ACTION_BUTTONS

			if(building_information.transform.Find("BuildBtn") != null)
			{
				information_build_btn 			= building_information.transform.Find("BuildBtn");
				information_build_btn.gameObject.SetActive(true);
				information_build_btn_script 	= information_build_btn.GetComponentInChildren<RENROFENButton>();
			}


			//SET_ACTIVE_ACTION_BUTTONS

			btn_cancel_action.SetActive(false);
			btn_fasten_action.SetActive(false);

			// INFO SCENE

			if(!opensBuildingActiveWindow || buildingData.scheduled_action == "build" || built == "false")
			{
				level = "initial";

				if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_DESKTOP)
				{
					btn_fasten_action.transform.localPosition = new Vector2(-37.54f, -258f);
					btn_cancel_action.transform.localPosition = new Vector2(265, -248);
				}
				else
				{
					btn_fasten_action.transform.localPosition = new Vector2(-40f, -111f);
					btn_cancel_action.transform.localPosition = new Vector2(115, -90);

					if(buildingData.scheduled_action != "build")
					{
						_GUIWindow.transform.Find("Background").GetComponent<UISprite>().height = 345;
					}
					else
					{
						_GUIWindow.transform.Find("Background").GetComponent<UISprite>().height = 380;
					}
				}


				// CONSTRUCTION SITE PROPIERTIES
				if(buildingData.scheduled_action != "")
				{
					btn_cancel_action.SetActive(true);

					// Re-resolves the cached references in case Awake ran without the cancel group
					// assigned.
					if (btn_cancel_button_script == null || btn_cancel_button_label == null)
					{
						btn_cancel_button_script 	= btn_cancel_action.GetComponentInChildren<RENROFENButton>();
						btn_cancel_button_label		= btn_cancel_action.transform.Find("btn_label").GetComponent<UILabel>();
					} 

					btn_cancel_button_script.pAdditionalData["building_id"] 			= buildingID.ToString();
					btn_cancel_button_script.pAdditionalData["building_user_id"] 	= buildingData.user_buildings_id.ToString();

					btn_cancel_button_label.text = _dontDestroy.pLocalizedText.GetLocalizedLabel("building_btn_cancel_build");

					if(buildingData.slug != "nspp")
					{
						if(buildingData.scheduled_action == "build" || buildingData.scheduled_action == "upgrade" || buildingData.scheduled_action == "extend")
						{
							btn_fasten_action.SetActive(true);

							if(btn_fasten_action_script == null || btn_fasten_tp_label == null || btn_fasten_btn_lbl == null)
							{
								btn_fasten_action_script	= btn_fasten_action.transform.Find("btn_fasten").GetComponentInChildren<RENROFENButton>();
								btn_fasten_tp_label				= btn_fasten_action.transform.Find("lbl_tp").GetComponent<UILabel>();
								btn_fasten_btn_lbl				= btn_fasten_action.transform.Find("btn_fasten").Find("btn_label").GetComponent<UILabel>();

								// The label text is set here only when the references were just
								// resolved; HandleFastenButton sets it again on every run anyway.
								if(_selectedBuilding.slug == "nspp")
								{
									btn_fasten_btn_lbl.text = _dontDestroy.pLocalizedText.GetLocalizedLabel("gui_building_finish_deconstruction");
								}
								else
								{
									btn_fasten_btn_lbl.text = _dontDestroy.pLocalizedText.GetLocalizedLabel("gui_building_finish_construction");
								}
							}
							btn_fasten_action_script.pAdditionalData["building_id"] 			= buildingID.ToString();
							btn_fasten_action_script.pAdditionalData["building_user_id"] 		= buildingData.user_buildings_id.ToString();

							// Started after the building id fields are set, so the first price is
							// computed right away and then every 15 seconds.
							StartCoroutine(HandleFastenButton());
						}
					}
				}

				else
				{
					// No pending action: the build button is offered, carrying the tooltip reason
					// and the enabled state worked out above.
					information_build_btn.gameObject.SetActive(true);
					information_build_btn_script = information_build_btn.GetComponentInChildren<RENROFENButton>();
					information_build_btn_script.pAdditionalData["building_id"] = buildingID.ToString();

					information_build_btn.GetComponentInChildren<Tooltip>().pTooltipText = tooltip;

					if(!building_enabled)
					{
						information_build_btn_script.ToggleBtnState(BtnState.INACTIVE);
					}
					else
					{
						information_build_btn_script.ToggleBtnState(BtnState.ACTIVE);
					}
				}
				// In the information view the close button leaves other windows open; the active
				// view below sets this to true.
				_GUIWindow.transform.Find("CloseBtn").GetComponent<RENROFENButton>().CloseOpenWindows = false;
			}


			// ACTIVE SCENE

			else
			{
				int buildingUserID = buildingData.user_buildings_id;

				JToken buildingInfoSchema = buildingData.BuildingInfoSchema;
				// The schema's buttons token maps action names (start, stop, extend, upgrade,
				// care, bulldoze) to true/false flags that decide which controls appear.
				JToken button_info = buildingInfoSchema["buttons"];


				//SET_ACTIVE_ACTION_BUTTONS

				if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_DESKTOP)
				{
					btn_fasten_action.transform.localPosition = new Vector2(-37.54f, -258f);
					btn_cancel_action.transform.localPosition = new Vector2(265, -248);
				}
				else
				{
					btn_fasten_action.transform.localPosition = new Vector2(-40f, -130);
					btn_cancel_action.transform.localPosition = new Vector2(115, -110);

					_GUIWindow.transform.Find("Background").GetComponent<UISprite>().height = 395;
				}


				// Start and stop count as pending actions, but neither gets a cancel or finish-now
				// button.
				if(buildingData.scheduled_action != "" && buildingData.scheduled_action != "start" && buildingData.scheduled_action != "stop")
				{
					btn_cancel_action.SetActive(true);

					if(buildingData.slug != "nspp")
					{
						if(buildingData.scheduled_action == "build" || buildingData.scheduled_action == "upgrade" || buildingData.scheduled_action == "extend")
						{
							btn_fasten_action.SetActive(true);

							if(btn_fasten_action_script == null || btn_fasten_tp_label == null || btn_fasten_btn_lbl == null)
							{
								btn_fasten_action_script	= btn_fasten_action.transform.Find("btn_fasten").GetComponentInChildren<RENROFENButton>();
								btn_fasten_tp_label				= btn_fasten_action.transform.Find("lbl_tp").GetComponent<UILabel>();
								btn_fasten_btn_lbl				= btn_fasten_action.transform.Find("btn_fasten").Find("btn_label").GetComponent<UILabel>();

								if(_selectedBuilding.slug == "nspp")
								{
									btn_fasten_btn_lbl.text = _dontDestroy.pLocalizedText.GetLocalizedLabel("gui_building_finish_deconstruction");
								}
								else
								{
									btn_fasten_btn_lbl.text = _dontDestroy.pLocalizedText.GetLocalizedLabel("gui_building_finish_construction");
								}
							}
							btn_fasten_action_script.pAdditionalData["building_id"] 			= buildingData.buildings_available_id.ToString();
							btn_fasten_action_script.pAdditionalData["building_user_id"] 		= buildingData.user_buildings_id.ToString();

							StartCoroutine(HandleFastenButton());
						}
					}
				}

				_GUIWindow.transform.Find("CloseBtn").GetComponent<RENROFENButton>().CloseOpenWindows = true;

				/*
				 *	SET_LABELS
				 */
				if(buildingData.slug != "nspp")
				{
					// nspp always shows 1 in the level flag; its real progress appears in the
					// headline instead.
					building_active.transform.Find("lvl_flag").GetComponentInChildren<UILabel>().text = buildingData.level.ToString();
				}
				else
				{
					building_active.transform.Find("lvl_flag").GetComponentInChildren<UILabel>().text		= "1";
				}


				string headlineText = string.Empty;

				// Without a pending action the headline reads level n, marked as shut down when
				// active is 0. For nspp from level 2, it shows the phase instead. Example: level 4
				// shows phase 3 of 6.
				if(buildingData.scheduled_action == "")
				{					
					headlineText = _dontDestroy.pLocalizedText.GetLocalizedLabel("building_headline_level") + " " + buildingData.level.ToString();

					if(buildingData.active == 0)
					{
						headlineText = headlineText + " (" + _dontDestroy.pLocalizedText.GetLocalizedLabel("building_headline_shutted_down") + ")";
					}

					if(buildingData.slug == "nspp" && buildingData.level >= 2)
					{
						headlineText = _dontDestroy.pLocalizedText.GetLocalizedLabel("building_headline_nspp_phase") + " " + (buildingData.level - 1) + " " + _dontDestroy.pLocalizedText.GetLocalizedLabel("building_headline_nspp_phase_of") + " 6";
					}
				}

				else
				{	
					// Pending actions other than extend, upgrade, start and stop, such as build,
					// leave the headline text empty.
					if(buildingData.scheduled_action == "extend" || buildingData.scheduled_action == "upgrade")
					{
						if(buildingData.slug != "nspp")
						{
							headlineText = _dontDestroy.pLocalizedText.GetLocalizedLabel("building_headline_upgrading") + " - ";
						}
						else
						{
							headlineText = _dontDestroy.pLocalizedText.GetLocalizedLabel("building_headline_demolishing") + " - ";
						}
					}

					else if(buildingData.scheduled_action == "start")
					{
						headlineText = _dontDestroy.pLocalizedText.GetLocalizedLabel("building_headline_starting") + " - ";
					}

					else if(buildingData.scheduled_action == "stop")
					{
						headlineText = _dontDestroy.pLocalizedText.GetLocalizedLabel("building_headline_shutting_down") + " - ";
					}

				}

				if(building_active.transform.Find("building_lvl") != null && building_active.transform.Find("building_lvl").GetComponentInChildren<UILabel>() != null)
				{
					building_active.transform.Find("building_lvl").GetComponentInChildren<UILabel>().text = headlineText;
				}

				if(buildingData.scheduled_action != "")
				{
					double valid_from = buildingData.valid_from;
					// build_time is read in the invariant culture and multiplied by 60 before
					// rounding. Example: "1.5" gives 90; valid_from is passed along with it as the
					// action's timestamp.
					double countdown_time = Math.Round(60 * double.Parse(buildingData.current_level.build_time, System.Globalization.CultureInfo.InvariantCulture));
					building_active.transform.Find("building_lvl").GetComponent<Countdown>().StartCountdown(countdown_time, valid_from, buildingData.scheduled_action, false, true, building_active.transform.Find("building_lvl").gameObject);
				}
				else
				{
					// Any earlier countdown is stopped when nothing is pending, so a previous
					// building's timer does not keep running on this label.
					building_active.transform.Find("building_lvl").GetComponent<Countdown>().StopCountdown();
				}

				/*
				 *	SET_BUTTONS 
				 */

				GameObject startBtn = building_active.transform.Find("btn_start").gameObject;
				GameObject stopBtn 	= building_active.transform.Find("btn_stop").gameObject;

				bool show_btn_start = false;
				bool show_btn_stop 	= false;

				// Start and stop exist only for the plant slot class. Start appears when the plant
				// is off and valid_from has passed, or a stop is pending. Stop appears in the
				// opposite case. Each also needs its schema flag to be "true".
				if(buildingData.slot_class == "plant")
				{
					if((buildingData.active == 0 && buildingData.valid_from <= _dontDestroy.GlobalTimestamp()) || buildingData.scheduled_action == "stop")
					{
						if(button_info["start"].ToString().ToLower() == "true")
						{
							show_btn_start = true;
						}
					}

					else if((buildingData.active == 1 && buildingData.valid_from <= _dontDestroy.GlobalTimestamp()) || buildingData.scheduled_action == "start")
					{
						if(button_info["stop"].ToString().ToLower() == "true")
						{
							show_btn_stop = true;
						}
					}
				}

				startBtn.SetActive(show_btn_start);
				stopBtn.SetActive(show_btn_stop);

				// activeSelf reflects the SetActive calls just above, so ids are written only to
				// visible buttons.
				if(startBtn.activeSelf) 
				{
					RENROFENButton btn_start_script = startBtn.GetComponentInChildren<RENROFENButton>();
					btn_start_script.pAdditionalData["building_id"] 			= buildingID.ToString();
					btn_start_script.pAdditionalData["building_user_id"] 	= buildingUserID.ToString();
				}

				if(stopBtn.activeSelf)
				{
					RENROFENButton btn_stop_script = stopBtn.GetComponentInChildren<RENROFENButton>();
					btn_stop_script.pAdditionalData["building_id"] 			= buildingID.ToString();
					btn_stop_script.pAdditionalData["building_user_id"] = buildingUserID.ToString();
				}

				//si existe alguna posibilidad de actuar sobre el edificio, mostrar el panel de acciones

				int index = 0;
				float btn_y = -130;
				float[] x_values = new float[] {-40, 100, 240};

				if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_DESKTOP)
				{
					x_values = new float[] {-37, 168, 375};
					btn_y = -275;
				}


				//RESET_AND_SET_CARE_TIME_COUNTDOWN
				Transform area_care = building_active.transform.Find("area_care");
				// The care area is used only by nspp; for every other slug it stays hidden.
				if(area_care != null && buildingData.slug != "nspp")
				{
					area_care.gameObject.SetActive(false);
				}
				else
				{
					area_care.gameObject.SetActive(true);
				}
				

				// Action areas are laid out only when nothing is pending or only a start or stop
				// is pending; build, upgrade and extend go to the else branch.
				if(buildingData.scheduled_action == "" || buildingData.scheduled_action == "start" || buildingData.scheduled_action == "stop")
				{
					List<string> action_areas = new List<string> {"start", "stop", "extend", "upgrade", "care", "bulldoze"};
					Transform tmp_area = null;

					// Areas are visited in list order, which is the left-to-right order in which
					// shown areas take their x slots.
					AotSafe.ForEach<string>(action_areas, delegate(string button_name)
					{
						tmp_area = building_active.transform.Find("area_" + button_name);

						if(tmp_area != null)
						{
							//SET_ACTIVE_ACTION_BUTTONS_STATE

							bool show_button = bool.Parse(button_info[button_name].ToString().ToLower());

							// When max_reached is set, every area except bulldoze is hidden,
							// whatever the schema says.
							if(button_name != "bulldoze" && buildingData.max_reached)
							{
								tmp_area.gameObject.SetActive(false);
								show_button = false;
							}
							else
							{
								tmp_area.gameObject.SetActive(show_button);
							}

							if(show_button)
							{
								//INSIDE_ACTIONS
								UILabel lbl_credits = tmp_area.Find("lbl_credits").GetComponent<UILabel>();
								UILabel lbl_tp = tmp_area.Find("lbl_tp").GetComponent<UILabel>();

								Transform tmp_action_btn = tmp_area.Find("btn_" + button_name);
								RENROFENButton tmp_action_btn_script = tmp_action_btn.GetComponentInChildren<RENROFENButton>();

								tmp_action_btn_script.pAdditionalData["building_id"]				= buildingID.ToString();
								tmp_action_btn_script.pAdditionalData["building_user_id"]		= buildingUserID.ToString();


								//SET_BULLDOZE
								if(button_name == "bulldoze")
								{
									// Demolishing refunds half the current level's credit cost,
									// rounded with Math.Round's default to-even mode. Example:
									// 1000 gives +500, and 1001 gives 500.5, which rounds to 500.
									double cost_credits_bulldoze = Math.Round(float.Parse(buildingData.current_level.cost_credits.ToString()) / 2);

									if(buildingData.slug != "nspp")
									{	
										lbl_credits.text = "+ " + _dontDestroy.number_format(cost_credits_bulldoze.ToString(), 0);
										lbl_credits.color = Color.green;

										lbl_tp.text = "0";
										lbl_tp.color = _dontDestroy.pGrey;
									}
									else
									{
										//NSPP
										if(buildingData.level < 6)
										{
											lbl_credits.text = _dontDestroy.number_format(buildingData.next_level.cost_credits.ToString(), 0);
											lbl_tp.text = _dontDestroy.number_format(buildingData.next_level.cost_tp.ToString(), 0);
										}
										else
										{
											cost_credits_bulldoze = Math.Round(float.Parse(buildingData.initial_level.cost_credits.ToString()) / 2);
											lbl_credits.text = "+ " + _dontDestroy.number_format(cost_credits_bulldoze.ToString(), 0);
											lbl_tp.text = "0";
											lbl_tp.color = _dontDestroy.pGrey;
										}

										Transform btn_label	= tmp_action_btn.Find("btn_label");
										string label_text 	= _dontDestroy.pLocalizedText.GetLocalizedLabel("building_btn_demolish") + " " + buildingData.level + "/6";

										btn_label.GetComponent<LocalizedLabel>().pLabelValue = label_text;
										btn_label.GetComponent<UILabel>().text = label_text;
									}
								}

								//SET_EXTEND_AND_UPGRADE
								else
								{
									string upgrade_type = buildingData.next_level.upgrade_type;

									bool enough_resources = true;

									// && binds tighter than ||, so costs are shown only when the
									// area matches the next level's upgrade_type ("ext" for
									// extend, "up" for upgrade); the other area shows dashes.
									if(upgrade_type == "ext" && button_name == "extend" || upgrade_type == "up" && button_name == "upgrade")
									{
										lbl_credits.color = lbl_tp.color = Color.white;

										lbl_credits.text	= _dontDestroy.number_format(buildingData.next_level.cost_credits, 0);
										lbl_tp.text 		= _dontDestroy.number_format(buildingData.next_level.cost_tp, 0);

										// Either cost above the user's stock turns its label red
										// and clears enough_resources, which the button state
										// below depends on.
										if(float.Parse(buildingData.next_level.cost_credits) > float.Parse(userStats["credits"].ToString()))
										{
											lbl_credits.color = Color.red;
											enough_resources = false;
										}

										if(float.Parse(buildingData.next_level.cost_tp) > float.Parse(userStats["tp"].ToString()))
										{
											lbl_tp.color = Color.red;
											enough_resources = false;
										}
									}

									else
									{
										lbl_credits.text = lbl_tp.text = "-";
										lbl_credits.color = lbl_tp.color = _dontDestroy.pGrey;
									}


									if(buildingData.slug != "nspp")
									{
										BtnState btn_state = BtnState.INACTIVE;

										// Ordinary buildings need a level below the goc's level;
										// goc itself skips that test. Both also need
										// can_be_upgraded == 1, enough resources and no pending
										// start or stop.
										if(buildingData.level < GOC.level && buildingData.can_be_upgraded == 1 && enough_resources && buildingData.scheduled_action != "start" && buildingData.scheduled_action != "stop")
										{
											btn_state = BtnState.ACTIVE;
										}

										if(buildingData.slug == "goc" && buildingData.can_be_upgraded == 1 && enough_resources && buildingData.scheduled_action != "start" && buildingData.scheduled_action != "stop")
										{
											btn_state = BtnState.ACTIVE;
										}

										// The area that does not match upgrade_type is always
										// inactive, even when btn_state came out ACTIVE.
										if(button_name == "extend" && upgrade_type != "ext" || button_name == "upgrade" && upgrade_type != "up")
										{
											tmp_action_btn_script.GetComponent<Tooltip>().pTooltipText = tooltip;
											tmp_action_btn_script.ToggleBtnState(BtnState.INACTIVE);
										}

										else
										{
											tmp_action_btn_script.GetComponent<Tooltip>().pTooltipText = tooltip;
											tmp_action_btn_script.ToggleBtnState(btn_state);
										}
									}

									else
									{
										if(buildingData.level == 1)
										{
											// At nspp level 1 the care area shows a loading marker
											// and a POST to "/nspp/status" is registered with the
											// callback name HandleNSPPInfo; HandleMaintainArea
											// fills the area and clears the marker.
											area_care.Find("_loading").gameObject.SetActive(true);
											_connection.RegisterCall("/nspp/status", "POST", "HandleNSPPInfo");
										}
										else
										{
											area_care.gameObject.SetActive(false);
										}
									}
								}


								//SET_POSITION
								if(show_button)
								{
									// nspp's bulldoze area takes a fixed slot: the third at level
									// 1 and the first above it. index still advances, so later
									// areas keep their own places.
									if(button_name == "bulldoze" && buildingData.slug == "nspp" && buildingData.level == 1)
									{
										tmp_area.localPosition = new Vector2(x_values[2], btn_y);
									}
									else if(button_name == "bulldoze" && buildingData.slug == "nspp" && buildingData.level > 1)
									{
										tmp_area.localPosition = new Vector2(x_values[0], btn_y);
									}
									else
									{
										tmp_area.localPosition = new Vector2(x_values[index], btn_y);
									}

									index ++;
								}
							}
						}
					});
				}
				else
				{
					// While a build, upgrade or extend is pending, only cancel is offered; nspp
					// shows no cancel and no care area.
					building_active.transform.Find("area_extend").gameObject.SetActive(false);
					building_active.transform.Find("area_upgrade").gameObject.SetActive(false);
					building_active.transform.Find("area_bulldoze").gameObject.SetActive(false);

					if(buildingData.slug == "nspp")
					{
						area_care.gameObject.SetActive(false);
						btn_cancel_action.SetActive(false);
					}
					else
					{
						btn_cancel_action.SetActive(true);
						btn_cancel_button_script = btn_cancel_action.GetComponentInChildren<RENROFENButton>();
						btn_cancel_button_script.pAdditionalData["building_id"]				= buildingID.ToString();
						btn_cancel_button_script.pAdditionalData["building_user_id"]		= buildingUserID.ToString();

						// The cancel label names an upgrade for upgrade or extend and a build for
						// anything else.
						if(buildingData.scheduled_action == "upgrade" || buildingData.scheduled_action == "extend")
						{
							btn_cancel_button_label.text = _dontDestroy.pLocalizedText.GetLocalizedLabel("building_btn_cancel_upgrade");
						}
						else
						{
							btn_cancel_button_label.text = _dontDestroy.pLocalizedText.GetLocalizedLabel("building_btn_cancel_build");
						}
					}

					if(_dontDestroy.pPlattform.pDevice.pSceneType != Scenes.SCENE_DESKTOP)
					{
						_GUIWindow.transform.Find("Background").GetComponent<UISprite>().height = 395;
					}
				}
			}
		}

		// NOT ONLY INFOSCENE
		else
		{
			// The prestige branch works with the BuildBtn and DemolishBtn children of the window
			// root instead of the information panel.
			if(information_build_btn == null)
			{
				information_build_btn = _GUIWindow.transform.Find("BuildBtn");			
			}
			
			information_build_btn.gameObject.SetActive(true);
			information_build_btn_script = information_build_btn.GetComponentInChildren<RENROFENButton>();

			Transform information_demolish_btn = null;
			
			if(information_demolish_btn == null)
			{
				information_demolish_btn = _GUIWindow.transform.Find("DemolishBtn");
			}
			
			information_demolish_btn.gameObject.SetActive(true);

			RENROFENButton information_demolish_btn_script = information_demolish_btn.GetComponentInChildren<RENROFENButton>();
			
			// A scheduled build hides both buttons. An opened active view offers only demolish.
			// Otherwise only build is offered, enabled unless the entry is locked or can_be_built
			// is "0".
			if(buildingData.scheduled_action == "build")
			{
				information_build_btn.gameObject.SetActive(false);
				information_demolish_btn.gameObject.SetActive(false);
			}
			
			else if(opensBuildingActiveWindow)
			{
				information_build_btn.gameObject.SetActive(false);
				information_demolish_btn.gameObject.SetActive(true);
				
				// Here the building_id comes from the trigger button's own data, not from
				// buildingData.buildings_available_id.
				information_demolish_btn_script.pAdditionalData["building_id"] 			= triggerButton.GetComponent<RENROFENButton>().pAdditionalData["building_id"].ToString();
				information_demolish_btn_script.pAdditionalData["building_user_id"]		= buildingData.user_buildings_id.ToString();
			}
			
			else
			{
				information_build_btn.gameObject.SetActive(true);
				information_build_btn_script.pAdditionalData["building_id"]				= triggerButton.GetComponent<RENROFENButton>().pAdditionalData["building_id"].ToString();

				information_build_btn.GetComponentInChildren<Tooltip>().pTooltipText = tooltip;

				if(locked == "true" || can_be_built == "0")
				{
					information_build_btn_script.ToggleBtnState(BtnState.INACTIVE);
				}
				else
				{
					information_build_btn_script.ToggleBtnState(BtnState.ACTIVE);
				}

				information_demolish_btn.gameObject.SetActive(false);
			}
		}

		Transform buildingImage = _GUIWindow.transform.Find("building_image");

		// The sprite name is the building slug, so the atlas needs a sprite named after each slug.
		buildingImage.GetComponent<UISprite>().spriteName = buildingData.slug;

		// A locked building is greyed and shows a lock icon with the same tooltip reason;
		// otherwise the colour resets to white, since the sprite is reused between buildings.
		if(locked == "true")
		{
			buildingImage.Find("lock").gameObject.SetActive(true);
			buildingImage.GetComponent<UISprite>().color = _dontDestroy.pGrey;
			buildingImage.Find("lock").GetComponent<Tooltip>().pTooltipText = tooltip;
		}

		else
		{
			buildingImage.Find("lock").gameObject.SetActive(false);
			buildingImage.GetComponent<UISprite>().color = Color.white;
		}

		/*
		 *	BUILDING_INFORMATION
		 */
		if(buildingData.slot_class != "prestige")
		{
			string text = string.Empty;

			// Non-empty descriptions are joined with a blank line between them. Example: basic
			// "A", ingame "" and help "C" give "A\n\nC".
			if(buildingData.description_basic != string.Empty)
			{
				text = buildingData.description_basic;
			}

			if(buildingData.description_ingame != string.Empty)
			{
				if(text != string.Empty)
				{
					text = text + "\n\n" + buildingData.description_ingame;
				}
				else
				{
					text = text + buildingData.description_ingame;
				}
			}

			if(buildingData.description_help != string.Empty)
			{
				if(text != string.Empty)
				{
					text = text + "\n\n" + buildingData.description_help;
				}
				else
				{
					text = text + buildingData.description_help;
				}
			}

			// Desktop keeps the description label inside a scroll view; mobile uses a direct child
			// of the panel.
			if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_DESKTOP)
			{
				building_content_information.transform.Find("scroll_view_description").Find("ui_description").Find("lbl_texts").GetComponent<UILabel>().text = text;
			}
			else
			{
				building_content_information.transform.Find("lbl_texts").GetComponent<UILabel>().text = text;
			}

			building_content_information.transform.Find("BuildingURL").GetComponent<RENROFENButton>().pAdditionalData["url"] = buildingData.url;
			building_content_information.transform.Find("BuildingURL").GetComponentInChildren<UILabel>().text = buildingData.url_title;

			// Stat rows are filled after the panels are set up, using the level chosen above
			// ("initial" in the information view).
			SetInfoLines(buildingData, level);
			SetLiveDataLines(buildingData);
		}


		if(_renrofenAudClips != null)
		{
			// Any pending action plays the construction-site clip instead of the building's own
			// sound; _audSrc must exist for this step.
			if(buildingData.scheduled_action != string.Empty)
			{
				_audSrc.clip = _renrofenAudClips.ConstructionSiteClip();
			}
			else
			{
				_audSrc.clip = null;
				_audSrc.clip = _renrofenAudClips.GetBuildingAudioClip(buildingData.slug);
			}
			_audSrc.Play();
		}

		if(_dontDestroy.pUser.pTutorial_active)
		{
			// Tutorial arrows are placed one frame later, after this call's layout changes have
			// taken effect.
			StartCoroutine(TutorialHandling());
		}
		// The shared positioning runs first; on mobile the window is then placed at the origin, or
		// 108 units up when it is the building info window and the buildings menu is open.
		_dontDestroy.pGUIDependent.PositionGUIWindow(this.gameObject);

		if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_DESKTOP)
		{
			
		}
		else if(this.gameObject.name == "GUIWindow_building_info" && _dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_buildingsmenu"))
		{
			this.transform.localPosition = new Vector2(0, 108);
		}
		else
		{
			this.transform.localPosition = new Vector2(0, 0);
		}
	}

	/// <summary>
	/// Waits for the end of the frame and checks the tutorial flag again, since it may have changed
	/// in the meantime.
	/// </summary>
	IEnumerator TutorialHandling()
	{
		yield return new WaitForEndOfFrame();

		if(_dontDestroy.pUser.pTutorial_active)
		{
			_dontDestroy.pTutHandler.HandleArrows();
		}
	}

	/// <summary>
	/// Fills the nspp care area with maintenance cost and time left. A null token or one without
	/// maintenance_cost only removes the loading marker. The area is filled only while it is active
	/// in the hierarchy.
	/// </summary>
	public void HandleMaintainArea(JToken statusData)
	{
		Transform area_care = building_active.transform.Find("area_care");

		UILabel lbl_credits = area_care.Find("lbl_credits").GetComponent<UILabel>();
		UILabel lbl_tp 			= area_care.Find("lbl_tp").GetComponent<UILabel>();
		UILabel lbl_time 		= area_care.Find("lbl_time").GetComponent<UILabel>();

		if(statusData == null || statusData["maintenance_cost"] == null)
		{
			area_care.Find("_loading").gameObject.SetActive(false);
			return;
		}

		if(area_care.gameObject.activeInHierarchy)
		{
			area_care.Find("lbl_credits").GetComponent<UILabel>().text = _dontDestroy.number_format(statusData["maintenance_cost"].ToString(), 0);

			//CHECK_ENOUGH_CREDITS
			if(float.Parse(statusData["maintenance_cost"].ToString()) > float.Parse(_dontDestroy.pUser.pUserStats["credits"].ToString()))
			{
				lbl_credits.color = Color.red;
				area_care.Find("btn_care").GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.INACTIVE);
			}
			else
			{
				lbl_credits.color = Color.white;
				area_care.Find("btn_care").GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);
			}

			lbl_tp.text = "0";
			lbl_tp.color = _dontDestroy.pGrey;

			// When maintenance is already due the timer shows zeros; otherwise the countdown runs
			// for time_left, ending at the current timestamp plus time_left.
			if(statusData["need_maintenance"].ToString().ToLower() == "true")
			{
				lbl_time.text = "00:00:00";
			}
			else
			{
				double maintenance_countdown_time = int.Parse(statusData["time_left"].ToString());
				double maintenance_valid_from = _dontDestroy.GlobalTimestamp() + int.Parse(statusData["time_left"].ToString());

				lbl_time.text = "";
				lbl_time.GetComponent<Countdown>().StartCountdown(maintenance_countdown_time, maintenance_valid_from, "maintain", false, true, lbl_time.gameObject);
			}

			area_care.Find("_loading").gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Fills up to five stat rows, line_01 to line_05, under the window root from the building's
	/// info schema. Each row is hidden first and shown only when the schema entry has text. Its
	/// value is either a valueIcon sprite or the level field named by objIndex, read by reflection
	/// from the initial, current or next level.
	/// </summary>
	public void SetInfoLines(Building buildingData, string level = "current")
	{
		List<string> info_line_indexes = new List<string> {"line_01", "line_02", "line_03", "line_04", "line_05"};

		JToken infoSchema = buildingData.BuildingInfoSchema;
		AotSafe.ForEach<string>(info_line_indexes, delegate(string index)
		{
			_GUIWindow.transform.Find(index).gameObject.SetActive(false);

			if(infoSchema[index] != null)
			{
				JToken data = infoSchema[index];
				Transform line = _GUIWindow.transform.Find(index);

				if(data["text"] != null && line != null)
				{
					line.gameObject.SetActive(true);
					line.Find("ico").GetComponent<UISprite>().spriteName = data.SelectToken("icon").ToString();

					string title = data.SelectToken("text").ToString();
					_GUIWindow.transform.Find(index).Find("lbl_type").GetComponent<UILabel>().text = _dontDestroy.pLocalizedText.GetLocalizedLabel(title);
				
					Transform value_ico = line.Find("value_ico");
					Transform value_lbl = line.Find("value_lbl");

					if(data.SelectToken("valueIcon") != null)
					{
						value_ico.GetComponent<UISprite>().spriteName = data.SelectToken("valueIcon").ToString();
						value_ico.gameObject.SetActive(true);
						value_lbl.gameObject.SetActive(false);
					}
					else
					{
						string value = string.Empty;

						// A level other than "initial", "current" or "next" leaves the value
						// empty.
						if(level == "initial")
						{
							// objIndex must name a public field on the level object; GetField
							// returns null for anything else.
							value = buildingData.initial_level.GetType().GetField(data.SelectToken("objIndex").ToString()).GetValue(buildingData.initial_level).ToString();
						}
						else if(level == "current")
						{
							value = buildingData.current_level.GetType().GetField(data.SelectToken("objIndex").ToString()).GetValue(buildingData.current_level).ToString();
						}
						else if(level == "next")
						{
							value = buildingData.next_level.GetType().GetField(data.SelectToken("objIndex").ToString()).GetValue(buildingData.next_level).ToString();
						}

						if(value == null)
						{
							value = string.Empty;
						}

						string raw_value = value;

						// credits_limit_formatted is shown exactly as stored; every other field
						// goes through number_format with no decimals.
						if(data.SelectToken("objIndex").ToString() != "credits_limit_formatted")
						{
							value = _dontDestroy.number_format(value, 0);
						}

						if(buildingData.slug == "sgoc" && index == "line_01")
						{
							// sgoc's first line is stored in tenths of a percent, and the integer
							// division drops the last digit. Example: 125 shows 12.00 %.
							value = _dontDestroy.number_format(((int)Math.Round(double.Parse(raw_value)) / 10).ToString(), 2) + " %";
						}

						if(buildingData.slug == "hvdcss" && index == "line_01")
						{
							// hvdcss reduces the world's trading waste by the row's value as a
							// percentage. Example: waste 10 and value 20 give 10 × 80 / 100 = 8,
							// shown with two decimals.
							value = _dontDestroy.number_format((_dontDestroy.pWorld.pTradingWaste * ((100-float.Parse(value))/100)).ToString(), 2) + "%";
						}

						value_lbl.GetComponent<UILabel>().text = value;

						value_ico.gameObject.SetActive(false);
						value_lbl.gameObject.SetActive(true);
					}
				}
			}
		});
	}

	/// <summary>
	/// Fills the live-data table with basic, current and difference columns for each schema row
	/// that has text. Four capacity-type fields are left out, and so is output for the additional
	/// slot class. Rows that qualify are packed into consecutive line_0n slots by line_counter, so
	/// skipped entries leave no gaps. The performance headline follows.
	/// </summary>
	public void SetLiveDataLines(Building buildingData)
	{
		List<string> info_line_indexes = new List<string> {"line_01", "line_02", "line_03", "line_04", "line_05"};

		Transform line = null;
		int line_counter = 1;

		JToken infoSchema 		= buildingData.BuildingInfoSchema;

		AotSafe.ForEach<string>(info_line_indexes, delegate(string line_name)
		{
			// All five slots are hidden first, so slots past the last filled line_counter stay
			// hidden.
			_GUIWindow.transform.Find("content_live_data").Find(line_name).gameObject.SetActive(false);

			if(infoSchema[line_name] != null)
			{
				JToken data = infoSchema[line_name];

				if(data["text"] != null)
				{

					if(data["objIndex"].ToString() != "credits_limit_formatted" && data["objIndex"].ToString() != "total_capacity" && data["objIndex"].ToString() != "charge_rate" && data["objIndex"].ToString() != "discharge_rate")
					{	
						if(buildingData.slot_class == "additional" && data.SelectToken("objIndex").ToString() != "output" || buildingData.slot_class != "additional")
						{
							line 		= _GUIWindow.transform.Find("content_live_data").Find("line_0" + line_counter);
							line.gameObject.SetActive(true);
							
							string title = data.SelectToken("text").ToString();
							line.Find("lbl_type").GetComponent<UILabel>().text = _dontDestroy.pLocalizedText.GetLocalizedLabel(title);
							
							if(data.SelectToken("valueIcon") == null)
							{
								string value_basic 			= string.Empty;
								string value_current 		= string.Empty;
								string value_difference 	= string.Empty;
					
								// The basic value comes from the current level's field and the
								// live value from stats, both looked up by the same objIndex.
								value_basic = buildingData.current_level.GetType().GetField(data.SelectToken("objIndex").ToString()).GetValue(buildingData.current_level).ToString();
					
								if(value_basic == null)
								{
									value_basic = string.Empty;
								}

								value_current = buildingData.stats.GetType().GetField(data.SelectToken("objIndex").ToString()).GetValue(buildingData.stats).ToString();
					
								if(value_current == null)
								{
									value_current = string.Empty;
								}

								// Live value as a rounded percentage of the level value. Example:
								// basic 200 and current 150 give 75, shown as "- 25.00 %"; 260
								// would give 130 and "+ 30.00 %".
								double percentage = Math.Round((float.Parse(value_current) / float.Parse(value_basic)) * 100);

								value_current = _dontDestroy.number_format(value_current, 0);
								value_basic	= _dontDestroy.number_format(value_basic, 0);
					
								if(percentage > 100)
								{
									value_difference = "+ " + _dontDestroy.number_format((percentage - 100).ToString(), 2) + " %";
								}
								else if((100 - percentage) != 0)
								{
									value_difference = "- " + _dontDestroy.number_format((100 - percentage).ToString(), 2) + " %";
								}
								else
								{
									value_difference = _dontDestroy.number_format("0", 2) + " %";
								}
								
								line.Find("value_lbl_basic").GetComponent<UILabel>().text = value_basic;
								line.Find("value_lbl_current").GetComponent<UILabel>().text = value_current;
								line.Find("value_lbl_difference").GetComponent<UILabel>().text = value_difference;
					
								line_counter ++;
							}
						}
					}
				}
			}
		});

		//HEADLINE_CURRENT_PERFORMANCE

		GameObject headline_performance_GO = _GUIWindow.transform.Find("content_live_data").Find("headline_performance").gameObject;

		//in prestige site / worldwonder container disable performance headline
		if(buildingData.slot_class != "plant")
		{
			headline_performance_GO.SetActive(false);
		}

		else
		{
			double value_percentage = Math.Round(((float.Parse(buildingData.stats.output) / (float.Parse(buildingData.current_level.output))) * 100));

			headline_performance_GO.SetActive(true);
			headline_performance_GO.GetComponent<UILabel>().text = _dontDestroy.pLocalizedText.GetLocalizedLabel("building_table_current_performance") + " " + value_percentage + "%";
		}
	}

	#endregion GAME_METHODS

}
