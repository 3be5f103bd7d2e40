/*
 * Drives a technology tree window and its info panel from the JSON technology list kept in the
 * persistent world data. Init walks the wrapper's tree children and their level_N children, tags
 * each button with its tree and level, switches each level between its plain icon and its reached
 * graphic, and places the level flag and any running countdown. InitTechnologyinfo fills the info
 * panel for one clicked level: sprite, status text, costs, and whether the develop button is
 * enabled. Develop, CancelDevelopment and FinishDevelopment edit the matching list entry locally,
 * update the tree graphics and clear the temporary cost entry. Entries are matched by comparing
 * "tech_tree" with a tree child's name, so those GameObject names must equal the tree keys in the
 * data.
 */
using UnityEngine;
using System.Linq;
using Newtonsoft.Json.Linq;
using System;

/// <summary>
/// Methods act on different objects: Init and the develop, cancel and finish handlers need
/// technology_wrapper set, while InitTechnologyinfo and ResetInfoWindow look up children of this
/// object such as technology_ico, develop_btn and needs.
/// </summary>
public class Technology : RENROFENBehaviour
{
	#region public variables

	/// <summary>
	/// Root whose direct children are the trees, each named by its tree key and holding level_flag,
	/// countdown_small and one level_N child per level; ResetButtonStates overwrites it with the
	/// tree window's own wrapper.
	/// </summary>
	public GameObject technology_wrapper;

	#endregion

	public void Init ()
	{
		// Init sprites for techtrees
		JToken userTechnology		= RENROFENBehaviour._dontDestroy.pWorld.worldData ["userTechnology"] as JToken;
		Aperture.AotSafe.ForEach(technology_wrapper.transform, delegate(Transform tmpTreeGO){
			string tech_tree = tmpTreeGO.gameObject.name;
			// Flag and countdown start hidden and are shown again below only for a tree whose
			// entry matches, so a tree with no entry keeps both hidden.
			tmpTreeGO.Find("level_flag").gameObject.SetActive(false);
			tmpTreeGO.Find("countdown_small").gameObject.SetActive(false);
			Aperture.AotSafe.ForEach(tmpTreeGO.transform, delegate(Transform tmpLevelGO){
				// Every other child must be named level_<int>, or int.Parse throws; for example
				// "level_4" gives 4.
				if(tmpLevelGO.gameObject.name != "level_flag" && tmpLevelGO.gameObject.name != "countdown_small"){
					int GO_level = int.Parse(tmpLevelGO.gameObject.name.Replace("level_", string.Empty));
					RENROFENButton[] child_btns = tmpLevelGO.GetComponentsInChildren<RENROFENButton>();
					Aperture.AotSafe.ForEach(child_btns, delegate(RENROFENButton tmpButton) {
						// Buttons carry tree and level as strings so the click handlers can tell
						// which slot was pressed.
						tmpButton.pAdditionalData["tech_tree"] = tech_tree;
						tmpButton.pAdditionalData["tech_level"] = GO_level.ToString();
					});
					// Default state for every level: reached graphic <tree>_level_N hidden, icon
					// tech_ico_<tree>_N shown and active; for tree "coal", level 2 these are
					// "coal_level_2" and "tech_ico_coal_2".
					tmpLevelGO.Find(tech_tree + "_"+ tmpLevelGO.gameObject.name).gameObject.SetActive(false);
					tmpLevelGO.Find("tech_ico_" + tech_tree + "_" + GO_level).gameObject.SetActive(true);
					tmpLevelGO.Find("tech_ico_" + tech_tree + "_" + GO_level).GetComponent<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);
					
					// All entries are scanned for every level, and only the one whose tech_tree
					// equals the tree object's name changes anything.
					Aperture.AotSafe.ForEach(userTechnology, delegate(JToken tmpTechnology){
						if(tmpTreeGO.name == tmpTechnology["tech_tree"].ToString()){
							int user_tech_level			= int.Parse(tmpTechnology["level"].ToString());
							JArray developed			= tmpTechnology["developed"] as JArray;
							// developed holds level numbers as strings, so it is compared with
							// GO_level.ToString() below.
							string[] developed_techs	= developed.Select(jv => jv.ToString()).ToArray();
							// Levels up to and including the user's level swap from the icon to
							// the reached graphic.
							if(GO_level <= user_tech_level){
								tmpLevelGO.Find(tech_tree + "_"+ tmpLevelGO.gameObject.name).gameObject.SetActive(true);
								tmpLevelGO.Find("tech_ico_" + tech_tree + "_" + GO_level).gameObject.SetActive(false);
								if(!developed_techs.Contains(GO_level.ToString()) && GO_level <= user_tech_level){
									string sprite_name = tmpLevelGO.Find(tech_tree + "_"+ tmpLevelGO.gameObject.name).GetComponentInChildren<UISprite>().spriteName;
									// For a level that is reached but not in "developed", the name
									// becomes technology_<tree>_bought plus the old suffix from
									// the last underscore on. For example,
									// "technology_steam_normal" becomes
									// "technology_steam_bought_normal". The coal tree uses "steam"
									// sprites, the sun tree "solar" ones.
									tmpLevelGO.Find(tech_tree + "_"+ tmpLevelGO.gameObject.name).GetComponentInChildren<UISprite>().spriteName = "technology_" + (tech_tree == "coal" ? "steam" : tech_tree == "sun" ? "solar" : tech_tree) + "_bought" + sprite_name.Substring(sprite_name.LastIndexOf("_"));
								}
							}
							// Only the level just above the user's gets the countdown, and only
							// while status is "progress"; with level 3 in progress it lands on
							// level_4, which PlaceCountdown also swaps to its reached graphic.
							if(GO_level == user_tech_level + 1 && tmpTechnology["status"].ToString() == "progress"){
								PlaceCountdown(tmpTreeGO, tmpLevelGO, tech_tree, tmpTechnology);
							}

							// The flag sits 14 units right of the reached level at a fixed y of
							// -15; if the user level matches no level child, the flag stays
							// hidden.
							if(GO_level == user_tech_level){
								tmpTreeGO.Find("level_flag").gameObject.SetActive(true);
								tmpTreeGO.Find("level_flag").GetComponentInChildren<UILabel>().text = user_tech_level.ToString();
								tmpTreeGO.Find("level_flag").localPosition = new Vector2(tmpLevelGO.localPosition.x + 14, -15);
							}
						}
					});
				}
			});
		});
		RENROFENBehaviour._dontDestroy.pGUIDependent.PositionGUIWindow(gameObject);
	}

	/// <summary>
	/// Returns early unless the tree window is showing, then sets every shown level icon back to
	/// ACTIVE, so a slot selected earlier by InitTechnologyinfo loses that state before a new one
	/// is selected.
	/// </summary>
	public void ResetButtonStates(){
		if(!RENROFENBehaviour._dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_technology")) return; 
		// InitTechnologyinfo calls this on its own instance, so the wrapper is taken from the tree
		// window's Technology component instead.
		technology_wrapper = RENROFENBehaviour._dontDestroy.pInitGame.pGuis["GUIWindow_technology"].GetComponent<Technology>().technology_wrapper;
		Aperture.AotSafe.ForEach(technology_wrapper.transform, delegate(Transform tmpTreeGO) {
			string tech_tree = tmpTreeGO.gameObject.name;
			Aperture.AotSafe.ForEach(tmpTreeGO.transform, delegate(Transform tmpLevelGO) {
				if(tmpLevelGO.gameObject.name != "level_flag" && tmpLevelGO.gameObject.name != "countdown_small"){
					int GO_level = int.Parse(tmpLevelGO.gameObject.name.Replace("level_", string.Empty));
					// Hidden icons belong to reached or in-progress levels and are left alone.
					if(tmpLevelGO.Find("tech_ico_" + tech_tree + "_" + GO_level).gameObject.activeSelf){
						tmpLevelGO.Find("tech_ico_" + tech_tree + "_" + GO_level).GetComponent<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);
					}
				}
			});
		});	
	}

	/// <summary>
	/// Each tree has a single countdown_small, so placing it again moves it; it goes to the given
	/// level's x, and that level is switched to its reached graphic.
	/// </summary>
	public void PlaceCountdown(Transform treeGO, Transform levelGO, string tech_tree, JToken tmpTechnology){
		int GO_level = int.Parse(levelGO.gameObject.name.Replace("level_", string.Empty));
		Transform countdown_gfx = treeGO.Find("countdown_small");
		// Both keys must be present and numeric or parsing throws; valid_from is the finish time,
		// which Develop sets to GlobalTimestamp() plus dev_time.
		double seconds = double.Parse(tmpTechnology["dev_time"].ToString());
        double valid_from = double.Parse(tmpTechnology["valid_from"].ToString());
		countdown_gfx.gameObject.SetActive(true);
		countdown_gfx.localPosition = new Vector2(levelGO.localPosition.x, -15);
		countdown_gfx.GetComponent<Countdown>().StartCountdown(seconds, valid_from, "dev_tech", true, true, null);
		levelGO.Find(tech_tree + "_"+ levelGO.gameObject.name).gameObject.SetActive(true);
		levelGO.Find("tech_ico_" + tech_tree + "_" + GO_level).gameObject.SetActive(false);
	}

	/// <summary>
	/// Restores the full info layout (buttons, needs, rules, tall inner panel) that
	/// InitTechnologyinfo then trims per case; develop_btn and cancel_btn are optional, but needs,
	/// hr_mid and inner/hr_bottom must exist.
	/// </summary>
	public void ResetInfoWindow(string tech_tree) {
		if (this.gameObject.transform.Find("develop_btn") != null) {
			this.gameObject.transform.Find("develop_btn").gameObject.SetActive (true);
			// -205 is the full-layout position; the locked-level case in InitTechnologyinfo moves
			// the button up to -125.
			this.gameObject.transform.Find("develop_btn").localPosition = new Vector2 (0f, -205f);
			this.gameObject.transform.Find ("develop_btn").GetComponentInChildren<RENROFENButton> ().pAdditionalData ["tech_tree"] = tech_tree;
		}
		if (this.gameObject.transform.Find("cancel_btn") != null) {
			this.gameObject.transform.Find("cancel_btn").gameObject.SetActive (true);
			this.gameObject.transform.Find ("cancel_btn").GetComponentInChildren<RENROFENButton> ().pAdditionalData ["tech_tree"] = tech_tree;
		}
		this.gameObject.transform.Find("needs").gameObject.SetActive(true);
		this.gameObject.transform.Find ("hr_mid").gameObject.SetActive (true);
		this.gameObject.transform.Find ("inner").Find ("hr_bottom").gameObject.SetActive (true);

		// The panel heights depend on the scene: the tablet scene uses a taller layout.
		if(RENROFENBehaviour._dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET) {
			this.gameObject.transform.Find ("inner").GetComponent<UISprite> ().height = 490;
		} else {
			this.gameObject.transform.Find ("inner").GetComponent<UISprite> ().height = 350;
		}
	}

	/// <summary>
	/// technologyData supplies the clicked slot's level and tech_tree; slotBtn is set to SELECTED
	/// only when the tree window is visible and the level is not yet reached.
	/// </summary>
	public void InitTechnologyinfo(JToken technologyData, RENROFENButton slotBtn){
		JToken userTechnologies		= RENROFENBehaviour._dontDestroy.pWorld.worldData["userTechnology"] as JToken;
		JToken userTechnologyCosts	= RENROFENBehaviour._dontDestroy.pWorld.worldData["userTechnologyCosts"] as JToken;
		// An empty object rather than null, so lookups such as userTech["valid_from"] return null
		// instead of throwing when the user has no entry for this tree.
		JToken userTech				= JToken.Parse("{}");
		BtnState buildBtnState		= BtnState.ACTIVE;
		int tech_level				= int.Parse(technologyData["level"].ToString());
		string tech_tree			= technologyData["tech_tree"].ToString();
		string tech_size			= "small";
		string bought				= string.Empty;
		// These defaults stand for a tree the user has never started: level 0, no status.
		int user_tech_level			= 0;
		string user_tech_status		= string.Empty;

		// Button states and layout are reset first so hiding steps from an earlier call do not
		// carry over.
		ResetButtonStates();
		ResetInfoWindow(tech_tree);

		// Size bucket for the sprite: 0–3 small, 4–6 normal, 7–9 big, anything else (also
		// negatives) verybig; level 5 gives "normal".
		if(tech_level >= 0 && tech_level <= 3){ tech_size = "small"; }
		else if(tech_level >= 4 && tech_level <= 6){ tech_size = "normal"; }
		else if(tech_level >= 7 && tech_level <= 9){ tech_size = "big"; }
		else{ tech_size = "verybig"; }

		JArray developed			= null;
		string[] developed_techs	= null;
		// If several entries matched the tree, the last one would win.
		Aperture.AotSafe.ForEach(userTechnologies, delegate(JToken tmpTechnology) {
			if(tech_tree == tmpTechnology["tech_tree"].ToString()){
				userTech			= tmpTechnology;
				user_tech_level		= int.Parse(userTech["level"].ToString());
				user_tech_status	= userTech["status"].ToString();
				developed			= tmpTechnology["developed"] as JArray;
				developed_techs		= developed.Select(jv => jv.ToString()).ToArray();
			}
		});

		// developed stays null when the user has no entry for the tree, which leaves the prefix
		// empty.
		if(developed == null){
			bought					= string.Empty;
		} else{
			bought					= (!developed_techs.Contains(tech_level.ToString()) && tech_level <= user_tech_level ? "bought_" : string.Empty);
		}
		string sprite_tree			= tech_tree;
		if(tech_tree == "coal"){ sprite_tree = "steam"; }
		else if(tech_tree == "sun"){ sprite_tree = "solar"; }
		Transform technology_ico	= this.gameObject.transform.Find("technology_ico");
		Transform technology_status = this.gameObject.transform.Find("technology_status");
		Transform needs				= this.gameObject.transform.Find("needs");
		// For coal at level 5 reached but not in developed this builds
		// "technology_steam_bought_normal"; otherwise "technology_steam_normal".
		technology_ico.GetComponent<UISprite>().spriteName			= "technology_" + sprite_tree + "_" + bought + tech_size;
		technology_ico.Find("type_ico").GetComponent<UISprite>().spriteName	= "technology_" + sprite_tree;
		// A missing valid_from falls back to now, which makes the developing check below false.
		double validFrom			= (userTech["valid_from"] != null ? double.Parse(userTech["valid_from"].ToString()) : RENROFENBehaviour._dontDestroy.GlobalTimestamp());
		// "Developing" needs a future finish time and tech_level exactly one above the user's
		// level; with user level 2 only level 3 qualifies.
		if(RENROFENBehaviour._dontDestroy.GlobalTimestamp() < validFrom && user_tech_level < tech_level && tech_level <= (user_tech_level + 1)){
			technology_status.GetComponent<UILabel>().text = RENROFENBehaviour._dontDestroy.pLocalizedText.GetLocalizedLabel("technology_headline_developing") + " - ";
		} else{
			technology_status.GetComponent<UILabel>().text	= RENROFENBehaviour._dontDestroy.pLocalizedText.GetLocalizedLabel("technology_headline_level") + " " + tech_level;
			// The not-researched hint also appears at user level 0, where level 0 itself counts as
			// not researched.
			if(user_tech_level < tech_level || user_tech_level == 0){
				technology_status.GetComponent<UILabel>().text += " (" + RENROFENBehaviour._dontDestroy.pLocalizedText.GetLocalizedLabel("technology_hint_not_researched") + ")";
			}
		}

		// While in progress the costs shown are those copied into the entry by Develop; otherwise
		// they come from the shared userTechnologyCosts entry, which must hold an object here.
		if(user_tech_status == "progress")
		{
			needs.Find("time").GetComponent<UILabel>().text			= RENROFENBehaviour._dontDestroy.date_format(userTech["dev_time"].ToString(), false);
			needs.Find("tp").GetComponent<UILabel>().text			= RENROFENBehaviour._dontDestroy.number_format(userTech["dev_cost_tp"].ToString(), 0);
			needs.Find("cr_per_hour").GetComponent<UILabel>().text	= RENROFENBehaviour._dontDestroy.number_format(userTech["dev_cost_cr_h"].ToString(), 0);

			if(user_tech_level + 1 == tech_level)
			{
				double seconds			= double.Parse(userTech["dev_time"].ToString());
				double valid_from		= double.Parse(userTech["valid_from"].ToString());
				// The tree tag lets FinishDevelopment tell whether this panel shows the tree that
				// just finished.
				technology_status.GetComponent<Countdown>().pAdditional_data = tech_tree;
				technology_status.GetComponent<Countdown>().StartCountdown(seconds, valid_from, "dev_tech_info", false, true, this.gameObject.transform.Find("technology_status").gameObject);
			} else{
				technology_status.GetComponent<Countdown>().StopCountdown();
			}
		} else{
			needs.Find("time").GetComponent<UILabel>().text			= RENROFENBehaviour._dontDestroy.date_format(userTechnologyCosts["sec"].ToString(), false);
			needs.Find("tp").GetComponent<UILabel>().text			= RENROFENBehaviour._dontDestroy.number_format(userTechnologyCosts["tp"].ToString(), 0);
			needs.Find("cr_per_hour").GetComponent<UILabel>().text	= RENROFENBehaviour._dontDestroy.number_format(userTechnologyCosts["cr_h"].ToString(), 0);
			technology_status.GetComponent<Countdown>().StopCountdown();
		}
		// Check if development is posssible
		Building tmpHQBuilding		= RENROFENBehaviour._dontDestroy.pGrid.GetWorldBuilding("slug", "srdcc");
		string tooltip_str			= string.Empty;
		if(tmpHQBuilding.level > 0 && tmpHQBuilding.scheduled_action != "bulldoze" && tmpHQBuilding.scheduled_action != "build"){
			// With a level already reached, develop is enabled only when nothing is in progress,
			// the user has enough tp and the level is at most one above theirs.
			if(user_tech_level > 0){
				if(user_tech_status != "progress"){
					if(int.Parse(RENROFENBehaviour._dontDestroy.pUser.pUserStats["tp"].ToString()) < float.Parse(userTechnologyCosts["tp"].ToString())){
						buildBtnState = BtnState.INACTIVE; tooltip_str = "technology_hint_missing_tp";
					} else if(tech_level > user_tech_level + 1){
						buildBtnState = BtnState.INACTIVE; tooltip_str = "technology_hint_missing_technology";
					} else{
						buildBtnState = BtnState.ACTIVE;
					}
				} else {
					// A running development disables the button without a tooltip.
					buildBtnState = BtnState.INACTIVE; 
				}
			} else {
				// With no level yet, only level 1 or below can be started, and only with enough
				// tp.
				if(tech_level > 1){
					buildBtnState = BtnState.INACTIVE; tooltip_str = "technology_hint_missing_technology";
				} else if(int.Parse(RENROFENBehaviour._dontDestroy.pUser.pUserStats["tp"].ToString()) < float.Parse(userTechnologyCosts["tp"].ToString())){
					buildBtnState = BtnState.INACTIVE; tooltip_str = "technology_hint_missing_tp";
				} else {
					buildBtnState = BtnState.ACTIVE;
				}
			}
		} else {
			buildBtnState = BtnState.INACTIVE; tooltip_str = "technology_hint_missing_srdcc";
		}

		Transform inner			= this.gameObject.transform.Find("inner");
		Transform develop_btn	= this.gameObject.transform.Find("develop_btn");
		Transform closeBtn		= this.gameObject.transform.Find("CloseBtn");
		Transform cancel_btn	= this.gameObject.transform.Find("cancel_btn");
		// The tooltip stays empty whenever the button is enabled.
		develop_btn.GetComponentInChildren<Tooltip>().pTooltipText		= tooltip_str;
		develop_btn.GetComponentInChildren<RENROFENButton>().ToggleBtnState(buildBtnState);
		// Three layouts for unreached levels: next level in progress shows cancel only, next level
		// idle shows develop and selects the slot, a further level gets a compact panel with
		// develop (disabled by the rules above) and no costs.
		if(tech_level > user_tech_level)
		{
			if(tech_level == user_tech_level + 1 && user_tech_status == "progress")
			{
				ResetInfoWindow(tech_tree);
				develop_btn.gameObject.SetActive(false);
			} else if(tech_level == user_tech_level + 1 && user_tech_status != "progress"){ 
				ResetInfoWindow(tech_tree); 
				cancel_btn.gameObject.SetActive(false);
				// Selection is only shown when the tree window holding slotBtn is visible.
				if(RENROFENBehaviour._dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_technology")){
					slotBtn.ToggleBtnState(BtnState.SELECTED);
				}
			} else if(tech_level > user_tech_level + 1)
			{
				develop_btn.gameObject.SetActive(true);
				develop_btn.localPosition = new Vector2(0, -125);
				cancel_btn.gameObject.SetActive(false);
				needs.gameObject.SetActive(false);
				inner.Find ("hr_bottom").gameObject.SetActive (false);

				if (RENROFENBehaviour._dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET) {
					inner.GetComponent<UISprite> ().height = 280;
				} else {
					inner.GetComponent<UISprite> ().height = 265;
				}
				if(RENROFENBehaviour._dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_technology")){
					slotBtn.ToggleBtnState(BtnState.SELECTED);
				}
			}
		} else{
			// Reached levels get an info-only panel with no costs, rules or buttons.
			needs.gameObject.SetActive(false);
			transform.Find ("hr_mid").gameObject.SetActive (false);
			inner.Find ("hr_bottom").gameObject.SetActive (false);
			develop_btn.gameObject.SetActive(false);
			cancel_btn.gameObject.SetActive(false);

			if (RENROFENBehaviour._dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET) {
				inner.GetComponent<UISprite> ().height = 280;
			} else {
				inner.GetComponent<UISprite> ().height = 210;
			}
		}

		// While the inbox window is visible the panel is shrunk to its header at a fixed spot,
		// with inner, close, develop and cancel hidden and the idle window turned off.
		if(RENROFENBehaviour._dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_inbox")){
			RENROFENBehaviour._dontDestroy.pGUIDependent.IdleWindow.SetActive(false);
			if(RENROFENBehaviour._dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET){
				transform.localPosition	= new Vector2(185, -40);
			} else{
				transform.localPosition	= new Vector2(87, 10);
			}
			inner.gameObject.SetActive(false);
			closeBtn.gameObject.SetActive(false);
			develop_btn.gameObject.SetActive(false);
			cancel_btn.gameObject.SetActive(false);
		} else {
			RENROFENBehaviour._dontDestroy.pGUIDependent.PositionGUIWindow(this.gameObject);
			inner.gameObject.SetActive(true);
			closeBtn.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Marks the tree's entry as in progress in the local world data, copies the current costs into
	/// it and starts the countdown on the next level; without an entry it creates one at level 0,
	/// so the countdown goes on level_1.
	/// </summary>
	public void Develop(string tech_tree, RENROFENButton triggerButton)
	{
		JToken userTechnologies		= RENROFENBehaviour._dontDestroy.pWorld.worldData["userTechnology"] as JToken;
		JToken userTechnologyCosts	= RENROFENBehaviour._dontDestroy.pWorld.worldData["userTechnologyCosts"] as JToken;
		JToken userTech				= null;
		int user_tech_level			= 0;
		Aperture.AotSafe.ForEach(userTechnologies, delegate(JToken tmpTechnology) {
			if(tech_tree == tmpTechnology["tech_tree"].ToString()){
				userTech			= tmpTechnology;
				user_tech_level		= int.Parse(userTech["level"].ToString());
			}
		});
		if(userTech != null){
			userTech["status"]				= "progress";
			userTech["dev_cost_cr_h"]		= userTechnologyCosts["cr_h"].ToString();
			userTech["dev_cost_tp"]			= userTechnologyCosts["tp"].ToString();
			userTech["dev_time"]			= userTechnologyCosts["sec"].ToString();
			// Finish time is now plus dev_time; with a timestamp of 1000 and dev_time 3600 it
			// stores "4600".
			userTech["valid_from"]			= (RENROFENBehaviour._dontDestroy.GlobalTimestamp() + double.Parse(userTech["dev_time"].ToString())).ToString();
			PlaceCountdown(technology_wrapper.transform.Find(tech_tree), technology_wrapper.transform.Find(tech_tree).Find("level_" + (user_tech_level + 1) ), tech_tree, userTech);
		} else{
			userTech					= JToken.Parse("{}");
			userTech["tech_tree"]		= tech_tree;
			userTech["dev_cost_cr_h"]	= userTechnologyCosts["cr_h"].ToString();
			userTech["dev_cost_tp"]		= userTechnologyCosts["tp"].ToString();
			userTech["dev_time"]		= userTechnologyCosts["sec"].ToString();
			userTech["level"]			= "0"; // so that it becomes 1
			userTech["status"]			= "progress";
			userTech["developed"]		= JArray.Parse("[]");
			userTech["sales_max_reached"] = JArray.Parse("[]");
			userTech["valid_from"]		= (RENROFENBehaviour._dontDestroy.GlobalTimestamp() + double.Parse(userTechnologyCosts["sec"].ToString())).ToString();
			// Add changes the array inside worldData; assigning it back to userTechnologies only
			// updates the local variable.
			JArray newUserTechs			= userTechnologies as JArray;
			newUserTechs.Add(userTech);
			userTechnologies			= newUserTechs;
			PlaceCountdown(technology_wrapper.transform.Find(tech_tree), technology_wrapper.transform.Find(tech_tree).Find("level_1"), tech_tree, userTech);
		}

		// The temporary costs are cleared only after both branches have copied them into the
		// entry.
		RENROFENBehaviour._dontDestroy.pWorld.worldData["userTechnologyCosts"]	= String.Empty;
		triggerButton.ToggleBtnState(BtnState.ACTIVE);
		EventTable eventTable = RENROFENBehaviour._dontDestroy.pEventTable;
		// Closes the info window through its own CloseBtn.
		eventTable.CloseWindow(RENROFENBehaviour._dontDestroy.pInitGame.pGuis["GUIWindow_technologyinfo"].transform.Find("CloseBtn").GetComponent<RENROFENButton>(), new object[] { "GUIWindow_technologyinfo" });
	}

	/// <summary>
	/// Ends a running development: status becomes "complete" and valid_from becomes now while level
	/// stays unchanged, then the tree's countdown is stopped and the next level goes back to its
	/// icon; with no matching entry the level_1 slot is reset.
	/// </summary>
	public void CancelDevelopment(string tech_tree, RENROFENButton triggerButton) 	{
		JToken userTechnologies		= RENROFENBehaviour._dontDestroy.pWorld.worldData["userTechnology"] as JToken;
		JToken userTech				= null;
		int user_tech_level			= 0;
		Aperture.AotSafe.ForEach(userTechnologies, delegate(JToken tmpTechnology) {
			if (tech_tree == tmpTechnology ["tech_tree"].ToString ()) {
				userTech = tmpTechnology;
				user_tech_level = int.Parse (userTech ["level"].ToString ());
				userTech ["status"] = "complete";
				userTech["valid_from"]		= RENROFENBehaviour._dontDestroy.GlobalTimestamp().ToString();
			}
		});
		// Deactivate countDown fo the tech tree
		Transform current_tree = technology_wrapper.transform.Find(tech_tree);
		current_tree.Find("countdown_small").GetComponent<Countdown>().StopCountdown();
		current_tree.Find("countdown_small").gameObject.SetActive(false);
		current_tree.Find("level_" + (user_tech_level + 1)).Find(tech_tree + "_" + "level_" + (user_tech_level + 1)).gameObject.SetActive(false);
		current_tree.Find("level_" + (user_tech_level + 1)).Find("tech_ico_" + tech_tree + "_" + (user_tech_level + 1) ).gameObject.SetActive(true);
		// Reset we temp costs
		RENROFENBehaviour._dontDestroy.pWorld.worldData["userTechnologyCosts"]	= String.Empty;
		triggerButton.ToggleBtnState(BtnState.ACTIVE);
		EventTable eventTable = RENROFENBehaviour._dontDestroy.pEventTable;
		eventTable.CloseWindow(RENROFENBehaviour._dontDestroy.pInitGame.pGuis["GUIWindow_technologyinfo"].transform.Find("CloseBtn").GetComponent<RENROFENButton>(), new object[] { "GUIWindow_technologyinfo" });
		// Both the info window and the cancel confirmation window are closed.
		eventTable.CloseWindow(RENROFENBehaviour._dontDestroy.pInitGame.pGuis["GUIWindow_technology_cancel"].transform.Find("cancel_no_btn").GetComponentInChildren<RENROFENButton>(), new object[] { "GUIWindow_technology_cancel" });		
	}

	/// <summary>
	/// Raises the tree's level by one, records the new level in developed, moves the level flag,
	/// refreshes the info panel when it shows this tree, and then registers a POST to
	/// "/my/tech_list_all" with the "userTechnology" key.
	/// </summary>
	public void FinishDevelopment(string tech_tree)
	{
		JToken userTechnologies = RENROFENBehaviour._dontDestroy.pWorld.worldData ["userTechnology"] as JToken;
		RENROFENBehaviour._dontDestroy.pWorld.worldData ["userTechnologyCosts"] = String.Empty;
		int new_tech_level = 0;
		Aperture.AotSafe.ForEach(userTechnologies, delegate(JToken tmpTechnology) {
			if (tech_tree == tmpTechnology ["tech_tree"].ToString ()) {
				// A tree at level 2 becomes "3", and "3" is appended to developed, so the new
				// level does not get the bought sprite.
				new_tech_level = int.Parse (tmpTechnology ["level"].ToString ())+1;
				tmpTechnology ["level"] = new_tech_level.ToString ();
				tmpTechnology ["status"] = "complete";
				JArray developed = tmpTechnology ["developed"] as JArray;
				developed.Add (new_tech_level.ToString ());
                tmpTechnology["developed"]	= developed;
			}
		});
		Transform current_tree = technology_wrapper.transform.Find(tech_tree);
		Transform current_tree_level_flag = current_tree.Find("level_flag");
		Transform current_tree_level = current_tree.Find("level_" + new_tech_level);
		// At level 1 the flag may still be hidden from Init, so it is shown here; for higher
		// levels it is only moved and relabelled.
		if(new_tech_level == 1){
			current_tree_level_flag.gameObject.SetActive(true);
		}
		current_tree_level_flag.localPosition = new Vector2(current_tree_level.localPosition.x + 14, -15);
		current_tree_level_flag.GetComponentInChildren<UILabel>().text = new_tech_level.ToString();
		// Reinit information window if open
		if (RENROFENBehaviour._dontDestroy.pGUIDependent.IsWindowVisible ("GUIWindow_technologyinfo")) {
			// Find current selected techTree Slot and show sprites
			if (RENROFENBehaviour._dontDestroy.pInitGame.pGuis ["GUIWindow_technologyinfo"].transform.Find ("technology_status").GetComponent<Countdown> ().pAdditional_data == tech_tree) {
				// Triggers the newly reached level's button as if clicked, so the open panel shows
				// that level.
				current_tree_level.Find(tech_tree + "_level_" + new_tech_level).GetComponent<RENROFENButton>().Trigger();
			}
		}
		// Update UserTechnologyList
		RENROFENBehaviour._connection.RegisterCall("/my/tech_list_all", "POST", string.Empty, null, null, "userTechnology", new object[0]);
	}
}
