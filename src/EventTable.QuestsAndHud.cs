/*
 * Turns server results into state on the shared DDOL object and then into the NGUI heads-up
 * display: quest tabs and the quest menu, the resource bar, the phone top bar, the satisfaction
 * face, the weather forecast, the user info, the message count and the coal and gas ratios. Server
 * replies are parsed with Newtonsoft into JTokens and stored in DDOL.pWorld.worldData or
 * DDOL.pUser.pUserStats, and the Set methods later read them from there. The token stored under
 * worldData["userQuest"] by HandleQuestStatus is read again by SetTopBar_phone,
 * SetSatisfactionSmile and SetUserInfoUI to tell whether the tutorial is running. UpdateGUI drives
 * a full refresh. SetTopBar_phone copies arrows and the energy label out of the PC resource menu,
 * so it has to run after SetRessourceMenu has filled that menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

public partial class EventTable
{
	#region Quests
		/// <summary>
		/// Parses the quest reply and stores it for the other HUD methods. It sets the tutorial
		/// flag, then walks a fixed list of quest trees to set each tab's icon, visibility and open
		/// quest page. It ends by animating the quest tab.
		/// </summary>
		public void HandleQuestStatus(string callResult) {
			
			JToken questData = JToken.Parse(callResult);
			// Stored before anything else, because SetTopBar_phone, SetSatisfactionSmile and
			// SetUserInfoUI read worldData["userQuest"] to decide what to show during the
			// tutorial.
			DDOL.pWorld.worldData["userQuest"] = questData;
	
			// A JSON boolean false prints as "False" in Newtonsoft, so the value is lower-cased
			// before it is compared. Any other value, such as an object holding the tutorial
			// state, counts as an active tutorial.
			if(questData["tutorial"].ToString().ToLower() != "false") {
				DDOL.pUser.pTutorial_active = true;
				DDOL.pTutHandler.SetTutorialState(questData["tutorial"]);

			} else {
				DDOL.pUser.pTutorial_active = false;
				PlayerPrefs.SetString("register_btn_active", "true");
			}
			
			// Only these tree names are looked at, in this order. A tree in the reply with any
			// other name is ignored. Each name also picks its "quest_tab_" child and its
			// "unsolved_"/"resolved_" icon sprite.
			List<string> tree_names = new List<string>() { "tutorial", "finanzen", "handel", "produktion", "speicher", "technologie", "wachstum" };

			string questState = string.Empty;
			int fulfilled_quests = 0;
			
			tree_names.ForEach(delegate(string tree_name) {
				
				if(questData[tree_name] != null) {
					JToken questTree = questData[tree_name];
					GameObject questTab = DDOL.pGUIIndependent.QuestMenu.transform.Find("quest_tab_"+tree_name).gameObject;
					
					// While the tutorial runs, only the tutorial tree gets its icon updated. Once
					// it is over, only the other trees are updated.
					if((DDOL.pUser.pTutorial_active && tree_name == "tutorial") || (!DDOL.pUser.pTutorial_active && tree_name != "tutorial")) {
					
						// A tree sent as false, or one without a status, keeps whatever icon it
						// already has.
						if(questTree.ToString().ToLower() != "false" && questTree["status"] != null && questTab != null) {
						
							questState = questTree["status"].ToString();
							
							if(questState == "accepted") { //unsolved
							
								questTab.transform.Find("ico_quest_type").GetComponent<UISprite>().spriteName = "unsolved_"+tree_name;
							
							} else if(questState == "fulfilled") { //solved
								
								fulfilled_quests++;
								questTab.transform.Find("ico_quest_type").GetComponent<UISprite>().spriteName = "resolved_"+tree_name;
								
								// When the quest window is open and shows the same quest, matched
								// on the trimmed path, the page gets the new tree data so a quest
								// that was just fulfilled shows as solved at once.
								if(DDOL.pGUIDependent.IsWindowVisible("GUIWindow_quest")) {
									Quest questPage =  DDOL.pInitGame.pGuis["GUIWindow_quest"].GetComponent<Quest>();
									if(questPage.pQuestData["path"] != null && questTree["path"] != null && questPage.pQuestData["path"].ToString().Trim() == questTree["path"].ToString().Trim()) {										
										questPage.pQuestData = questTree;
										DDOL.pInitGame.pGuis["GUIWindow_quest"].GetComponent<Quest>().SetInnerContent(questTree, tree_name);
									}
								}
								
							}
						}
					}

					// Every tab present in the reply is first made visible. The branch below hides
					// it again where needed. For example, while the tutorial is active the
					// "handel" tab is switched on here and then off at the deactivation below.
					if(questTab != null) {
						NGUITools.SetActive(questTab,true);
					}
					
					//Set Quest-Page on Tutorial on Frontpage
					if(tree_name == "tutorial" && questData[tree_name].ToString().ToLower() != "false") {
						// At the first tutorial step the quest page opens on its own, unless the
						// quest or help window is already showing. On the phone the quest menu
						// button is triggered first, so the menu is open before the tab is
						// pressed.
						if(questData[tree_name]["sequence_id"].ToString() == "1" && !DDOL.pGUIDependent.IsWindowVisible("GUIWindow_quest") && !DDOL.pGUIDependent.IsWindowVisible("GUIWindow_help")) {
							if(DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE) {
								//Trigger questMenu button on phone
								DDOL.pGUIIndependent.QuestButton_phone.GetComponentInChildren<RENROFENButton>().Trigger();
							}
							
							questTab.GetComponent<RENROFENButton>().Trigger();
						}
					} else if(questTree.ToString().ToLower() == "false" || (tree_name != "tutorial" && questData["tutorial"].ToString().ToLower() != "false")) {
						
						if(questTab != null) {
							NGUITools.SetActive(questTab, false);
						}
					}
				}
			});
			
			// Called once after all tabs are set, so the animation works on the final tab state.
			this.DDOL.pInitGame.AnimateQuestTab();
		}

		
		/// <summary>
		/// Toggles the quest menu between on screen and off screen. The menu's current y position
		/// tells which state it is in. The phone quest button moves the opposite way.
		/// </summary>
		public void HandleQuestDisplay(RENROFENButton param) {
			
			GameObject questWindow = this.DDOL.pGUIIndependent.QuestMenu;
			GameObject questButtonPhone = this.DDOL.pGUIIndependent.QuestButton_phone;
			
			int height = 240;
			int width = 430;
			
			// While the tutorial tab is visible the menu holds only that one tab, so the
			// background shrinks from 430x240 to 200x125.
			if(questWindow.transform.Find("quest_tab_tutorial") != null && questWindow.transform.Find("quest_tab_tutorial").gameObject.activeInHierarchy == true) {
				height = 125;
				width = 200;
			}

			UISprite questMenuBackgroundSprite = this.DDOL.pGUIIndependent.QuestMenu.transform.Find("Background").GetComponent<UISprite>();
			
			questMenuBackgroundSprite.height = height;
			questMenuBackgroundSprite.width = width;
	
			// A positive y means the menu is shown, so it is parked at y -2000 and the phone
			// button is brought back to (44, 110). Otherwise the menu moves to (190, 50) and the
			// phone button is pushed off screen at x -1000.
			if(questWindow.transform.localPosition.y > 0) {
				
				questWindow.transform.localPosition = new Vector2(0, -2000);
				questButtonPhone.transform.localPosition = new Vector2(44, 110);
			
			} else {

				questWindow.transform.localPosition = new Vector2(190, 50);
				questButtonPhone.transform.localPosition = new Vector2(-1000, 110);
				
				
			}
			
		}
		
		/// <summary>
		/// Handles the reply to a custom quest call. The reply must have one or two entries, under
		/// keys 0 and then 1, and none of them may be "false". Any other count, including zero
		/// entries, is treated as a failure.
		/// </summary>
		public void HandleCustomQuestCall(Dictionary<int, string> callResult) {

			// Cleared first, so the tutorial handler sees that no call is in progress whether the
			// reply succeeded or not.
			this.DDOL.pTutHandler.pCurrently_calling = false;

			bool success = false;
			if(callResult.Count == 1) {
				
				if(callResult[0].ToLower() != "false"){
					success = true;
				}
			} else if (callResult.Count == 2) {
				
				if(callResult[0].ToLower() != "false" && callResult[1].ToLower() != "false"){
					success = true;
				}
			}
			
			if(success) {
				
				//Unregister CALL and RE-REGISTER for NEW-TUTORIAL-STATE
				DDOL.pInitGame.UnregisterIntervalFunction("GetQuestStats");
				// The quest status is fetched right away rather than waiting for the next
				// interval, and the interval is then registered again with a period of 7.
				DDOL.pInitGame.GetQuestStats();
				
				DDOL.pInitGame.RegisterIntervalFunction("GetQuestStats", 7f);
			} else {
				// On failure the tutorial handler is asked to retry instead of refreshing the
				// quests.
				DDOL.pTutHandler.RetryAutoFulfill();
			}

			
		}
	#endregion

	

	/// <summary>
	/// Redraws the whole HUD from the stored user stats and world data. The data parameter is not
	/// read. Before loading has finished it only reports "GUI" to the loader bar. After loading it
	/// also draws the weather and the credits limit, and refreshes at most one open statistics
	/// window, the first one found in the order population, energy, finance.
	/// </summary>
	public void UpdateGUI(string data = "")
	{
		this.SetRessourceMenu();
		this.SetSatisfactionSmile();
		this.SetUserInfoUI();
		this.SetCoalGasUI();
		this.SetMessageUI();
		
		if(!DDOL.pLoaderBar.pLoaded) {
			this.DDOL.pLoaderBar.UpdateLoaderBar("GUI");
		} else {
			this.SetWeather();
			DDOL.pGUIIndependent.SetCreditsLimit();
		
			if(this.DDOL.pGUIDependent.IsWindowVisible("GUIWindow_statistics_population")) {
				
				this.DDOL.pInitGame.pGuis["GUIWindow_statistics_population"].GetComponent<Statistics>().UpdateInformation("population");
				
			} else if(this.DDOL.pGUIDependent.IsWindowVisible("GUIWindow_statistics_energy")) {
				
				this.DDOL.pInitGame.pGuis["GUIWindow_statistics_energy"].GetComponent<Statistics>().UpdateInformation("energy");
				
			} else if(this.DDOL.pGUIDependent.IsWindowVisible("GUIWindow_statistics_finance")) {
				
				this.DDOL.pInitGame.pGuis["GUIWindow_statistics_finance"].GetComponent<Statistics>().UpdateInformation("finance");
				
			}
		}
	}

	
	/// <summary>
	/// Fills the PC resource bar from pUserStats. The citizen and credit arrows follow the sign of
	/// their balance totals. The energy label is set by SetEnergyBalance. The phone top bar is then
	/// updated from the results.
	/// </summary>
	public void SetRessourceMenu() {
		
		JToken userdata = this.DDOL.pUser.pUserStats;
		
		string numberOfCitizen			= userdata["citizens"].ToString();
		string numberOfCredits			= userdata["credits"].ToString();
		string numberOfTp				= userdata["tp"].ToString();
		string numberOfPp				= userdata["pp"].ToString();
		
		string arrowSprite				= string.Empty;
		
		JToken citizenBalance		= userdata.SelectToken("migration");
		// The total is parsed as a decimal, so the migration total must be a number in string
		// form. A value above 0 gives arrow_up, exactly 0 gives arrow_right, and below 0 gives
		// arrow_down.
		decimal total					= decimal.Parse(citizenBalance.SelectToken("total").ToString());
		
		if(total > 0) {
			arrowSprite = "arrow_up";
		} else if(total == 0) {
			arrowSprite = "arrow_right";
		} else {
			arrowSprite = "arrow_down";
		}

		Transform buttonCitizen = this.DDOL.pGUIIndependent.RessourcesMenu.transform.FindChild("btn_user_citizen");
		buttonCitizen.FindChild("btn_arrow").GetComponent<UISprite>().spriteName = arrowSprite;
		buttonCitizen.GetComponent<AnimatedCurrencyLabel>().setAmount(numberOfCitizen);
		
		if(this.DDOL.pGUIDependent.IsWindowVisible("GUIWindow_statistics_population")) {
			
			this.DDOL.pInitGame.pGuis["GUIWindow_statistics_population"].GetComponent<Statistics>().UpdateInformation("population");
			
		} 
		
		
		//ENERGY
		SetEnergyBalance();
		
		//Credits
		JToken creditsBalance					= userdata.SelectToken("credits_balance");
		decimal totalCreditsBalance				 = decimal.Parse(creditsBalance.SelectToken("total").ToString());
		
		string creditsColorPrefix		= "[ffffff]";

		Building goc					= this.DDOL.pGrid.GetWorldBuilding("slug", "goc");
		// The default limit is only kept in this variable. The credits only turn red for being
		// over the limit when a "goc" building exists and supplies its own limit.
		int creditLimit					= 25000000;
		
		// The credits are parsed as a long, because they are compared against the limit taken from
		// the building.
		long numOfCrds					= long.Parse(userdata["credits"].ToString());
		
		
		// A negative credit balance makes the amount red regardless of the limit.
		if(totalCreditsBalance > 0) {
			arrowSprite				= "arrow_up";
		} else if(totalCreditsBalance == 0) {
			arrowSprite				= "arrow_right";
		} else {
			arrowSprite				= "arrow_down";
			creditsColorPrefix		= "[ff0000]";
		}

		if(goc != null) {
			creditLimit				= int.Parse(goc.current_level.credits_limit);
			
			// For example, a limit of 1000000 and 1200000 credits gives "[ff0000]". Holding
			// exactly the limit also counts as reaching it.
			if(numOfCrds >= creditLimit) {
				creditsColorPrefix	= "[ff0000]";
			}
		}
		
		Transform credits				= this.DDOL.pGUIIndependent.RessourcesMenu.transform.FindChild("btn_user_coins");
		credits.FindChild("btn_arrow").GetComponent<UISprite>().spriteName = arrowSprite;

		// The colour prefix is set before the amount, on the same label object that the chained
		// setter returns.
		credits.GetComponent<AnimatedCurrencyLabel>().setColorPrefix(creditsColorPrefix).setAmount(numberOfCredits);
		
		if(this.DDOL.pGUIDependent.IsWindowVisible("GUIWindow_statistics_finance")) {
			
			this.DDOL.pInitGame.pGuis["GUIWindow_statistics_finance"].GetComponent<Statistics>().UpdateInformation("finance");
			
		} 		


		this.DDOL.pGUIIndependent.RessourcesMenu.transform.FindChild("btn_user_tp").GetComponent<AnimatedCurrencyLabel>().setAmount(numberOfTp);
		this.DDOL.pGUIIndependent.RessourcesMenu.transform.FindChild("btn_user_prestigepoints").GetComponent<AnimatedCurrencyLabel>().setAmount(numberOfPp);

		//Phone
		if(this.DDOL.pGUIIndependent.TopBar_phone != null) {
			// Only runs when the phone top bar exists. It has to come after the PC buttons above
			// have their arrows and energy label, because it copies them.
			SetTopBar_phone(numberOfCitizen, numberOfCredits, creditsColorPrefix, numberOfTp, numberOfPp);
		}
	
	}
	
	/// <summary>
	/// Mirrors the resource values onto the phone top bar. The arrow sprites and the energy text
	/// are read back from the PC resource menu instead of being worked out again, so both bars
	/// always show the same thing.
	/// </summary>
	public void SetTopBar_phone(string numberOfCitizen, string numberOfCredits, string creditsColorPrefix, string numberOfTp, string numberOfPp) {
		
		GameObject TopBar_phone = this.DDOL.pGUIIndependent.TopBar_phone;
		GameObject RessourcesMenu  = this.DDOL.pGUIIndependent.RessourcesMenu;
		
		Transform button_user_citizen_pc = RessourcesMenu.transform.FindChild("btn_user_citizen");
		string btn_user_citizen_vorzeichen = button_user_citizen_pc.FindChild("btn_arrow").GetComponent<UISprite>().spriteName;
		
		string btn_user_energy = RessourcesMenu.transform.FindChild("btn_user_energy").FindChild("btn_label").GetComponent<UILabel>().text;
		
		
		Transform button_user_coins_pc = RessourcesMenu.transform.FindChild("btn_user_coins");
		string btn_user_coins_vorzeichen = button_user_coins_pc.FindChild("btn_arrow").GetComponent<UISprite>().spriteName;
		

		Transform button_user_citizen = TopBar_phone.transform.FindChild("btn_user_citizen");
		button_user_citizen.FindChild("btn_arrow").GetComponent<UISprite>().spriteName = btn_user_citizen_vorzeichen;
		button_user_citizen.GetComponent<AnimatedCurrencyLabel>().setAmount(numberOfCitizen);
		
		TopBar_phone.transform.FindChild("btn_user_energy").FindChild("btn_label").GetComponent<UILabel>().text = btn_user_energy;
		
		Transform button_user_coins = TopBar_phone.transform.FindChild("btn_user_coins");
		button_user_coins.FindChild("btn_arrow").GetComponent<UISprite>().spriteName = btn_user_coins_vorzeichen;
		button_user_coins.GetComponent<AnimatedCurrencyLabel>().setColorPrefix(creditsColorPrefix).setAmount(numberOfCredits);
		
		TopBar_phone.transform.FindChild("btn_user_tp").GetComponent<AnimatedCurrencyLabel>().setAmount(numberOfTp);
		TopBar_phone.transform.FindChild("btn_user_prestigepoints").GetComponent<AnimatedCurrencyLabel>().setAmount(numberOfPp);

		// Unlike SetUserInfoUI, this copes with a missing quest token or a missing tutorial entry.
		// In that case the city name is shown.
		JToken userQuest				= this.DDOL.pWorld.worldData["userQuest"] as JToken;
		string cityName					= string.Empty;
		
		if(userQuest != null && userQuest["tutorial"] != null && userQuest["tutorial"].ToString().ToLower() != "false") {
			// The city name stays empty only during tutorial step "1". At any later step, or once
			// the tutorial is over, the world name is shown.
			if(userQuest["tutorial"]["sequence_id"].ToString() != "1") {
				cityName				=  this.DDOL.pUser.pUserWorldName;
			}
		} else {
			cityName					=  this.DDOL.pUser.pUserWorldName;
		}

		TopBar_phone.transform.Find("user_cityname").GetComponent<UILabel>().text = cityName;

	}
	
	/// <summary>
	/// Picks a face from the integer satisfaction total. At 100 or more it is happy, from -99 to 99
	/// it is normal, and at -100 or less it is sad. For example, 150 gives satisfaction_happy and
	/// -100 gives satisfaction_sad.
	/// </summary>
	public void SetSatisfactionSmile() {
		
		string spritename		= string.Empty;
		JToken satisfaction		= this.DDOL.pUser.pUserStats["satisfaction"];
		int	total				= int.Parse(satisfaction["total"].ToString());
		
		if(total >= 100) {
			
			spritename			= "satisfaction_happy";
			
		} else if(total <= 99 && total >= -99) {
			
			spritename			= "satisfaction_normal";
			
		} else if(total <= -100) {
			
			spritename			= "satisfaction_sad";
			
		}
		
		if(this.DDOL.pLoaderBar.pLoaded) {
			// The sound uses the real mood and plays only after loading. It is worked out before
			// the tutorial override below, so the sound can differ from the face that is drawn.
			this.DDOL.pSoundHandler.PlaySatisfactionSound(spritename);
		}
		
		JToken userQuest				= this.DDOL.pWorld.worldData["userQuest"] as JToken;
		// While the tutorial runs, the face is always happy. This reads worldData["userQuest"]
		// directly, so HandleQuestStatus must have stored it before this runs.
		if(userQuest["tutorial"] != null && userQuest["tutorial"].ToString().ToLower() != "false") {
			spritename					= "satisfaction_happy";
		}
		
		Transform satisfactionButton =  this.DDOL.pGUIIndependent.SatisfactionMenu.transform.Find("toggle_satisfaction");
		satisfactionButton.Find("smile_sprite").GetComponent<UISprite>().spriteName				= spritename;
		// NGUI's UIImageButton and the RENROFENButton each keep their own sprite names. Both must
		// be set, or one will restore the old face on hover or press.
		satisfactionButton.GetComponent<UIImageButton>().disabledSprite							= spritename;
		satisfactionButton.GetComponent<UIImageButton>().normalSprite							= spritename;
		satisfactionButton.GetComponent<UIImageButton>().pressedSprite							= spritename+"_pushed";
		satisfactionButton.GetComponent<UIImageButton>().hoverSprite								= spritename+"_pushed";
		satisfactionButton.GetComponent<RENROFENButton>().pDisabledSprite							= spritename;
		satisfactionButton.GetComponent<RENROFENButton>().pNormalSprite								= spritename;
		satisfactionButton.GetComponent<RENROFENButton>().pPressedSprite								= spritename+"_pushed";
		satisfactionButton.GetComponent<RENROFENButton>().pHoverSprite								= spritename+"_pushed";
		
	}
	
	/// <summary>
	/// Writes the rounded stability percentage into the energy label as an NGUI colour-tagged
	/// string. For example, 100 becomes "[32cd32]100%[-]".
	/// </summary>
	public void SetEnergyBalance() {
		
		JToken userdata				= this.DDOL.pUser.pUserStats;
		UILabel balanceLabel		= this.DDOL.pGUIIndependent.RessourcesMenu.transform.FindChild("btn_user_energy").FindChild("btn_label").GetComponent<UILabel>();
		string balanceColor			= "FFFFFF";
		
		JToken stability			= userdata.SelectToken("stability");
		// decimal Math.Round rounds halves to the nearest even number. So 94.5 becomes 94 and
		// shows orange, while 95.5 becomes 96 and shows green. After rounding there are no gaps
		// between the bands below.
		decimal stabilityPercent	= Math.Round(decimal.Parse(stability["stability"].ToString()));
		
		// 106 and above stays white. Negative values match no branch and also keep the white set
		// at the start.
		if(stabilityPercent >= 106) {
			
			balanceColor			= "FFFFFF";
			
		} else if(stabilityPercent >= 95 && stabilityPercent <= 105) {
			
			balanceColor			= "32cd32";
			
		} else if(stabilityPercent >= 80 && stabilityPercent <= 94) {
			
			balanceColor			= "ffa500";
			
		} else if(stabilityPercent >= 0 && stabilityPercent < 80) {
			
			balanceColor			= "ff0000";	
		}
		
		balanceLabel.text = "["+balanceColor+"]"+stabilityPercent.ToString()+"%[-]";
		
		// The open energy statistics window is refreshed here too, because this method is also
		// called on its own from SetRessourceMenu.
		if(this.DDOL.pGUIDependent.IsWindowVisible("GUIWindow_statistics_energy")) {
			
			this.DDOL.pInitGame.pGuis["GUIWindow_statistics_energy"].GetComponent<Statistics>().UpdateInformation("energy");
			
		} 
	}
	
	
	#region Weather
		/// <summary>
		/// Set when the 04:00 forecast request has been sent and cleared at any other minute. This
		/// way SetWeather, which can run several times within that minute, sends only one request
		/// per day.
		/// </summary>
		bool _forecastRefreshed;

		/// <summary>
		/// Stores a new forecast unless the server sent "false". Either way the menu is redrawn, in
		/// the failure case from the previous forecast.
		/// </summary>
		public void UpdateWeatherData(string result) {

			if(result.ToLower () != "false") {
			    this.DDOL.pWorld.worldData["weather"] = JToken.Parse(result);
			}
			
			SetWeather();
		}
		
		/// <summary>
		/// Draws the forecast. Each entry in worldData["weather"] fills the slot
		/// "weather_today_plus_N", where N is its index. Today's morning, afternoon and evening
		/// backgrounds are then set from the hour in the user's "daytime". Finally the 04:00
		/// forecast request is sent, and active buildings are updated by the weather.
		/// </summary>
		public void SetWeather() {
			
			//WEATHER
			JToken weatherdata			= this.DDOL.pWorld.worldData["weather"] as JToken;
				
				// Shared by the nested delegates and raised once after each day, so inside the
				// inner loop it holds the index of the day being drawn.
				double day_counter		= 0;
				// Each name here matches a Hashtable key and a child "ui_weather_" slot. Its first
				// letter, m, a or e, forms the icon names.
				List<string> daytimes	= new List<string>() { "morning", "afternoon", "evening" };
				
			    Aperture.AotSafe.ForEach(weatherdata, delegate(JToken day) {
		
			    Transform weatherDay		= this.DDOL.pGUIIndependent.WeatherMenu.transform.FindChild("weather_today_plus_"+day_counter);
			    Transform morningLocation	= weatherDay.FindChild("ui_weather_morning");
			    Transform middayLocation	= weatherDay.FindChild("ui_weather_afternoon");
			    Transform eveningLocation	= weatherDay.FindChild("ui_weather_evening");
				
				//WEATHER DAY-TIMES			
				Hashtable Locations = new Hashtable();
				Locations.Add("morning", morningLocation);
				Locations.Add("afternoon", middayLocation);
				Locations.Add("evening", eveningLocation);
				
			    daytimes.ForEach(delegate(string daytimeName) {
			    
			    	Transform currentLocation	= Locations[daytimeName] as Transform;
			    	
			    	if(currentLocation != null) {
			    		
			    		string firstChar			= daytimeName.Substring(0,1);
			    		
			    		string daytimeIcon			= string.Empty;
			    		
			    		if(day_counter == 0) {
			    			
			    			//current FORECAST
			    			JToken stormData		= day["storm_level"];
			    			
			    			if(stormData != null && int.Parse(stormData.ToString().Trim()) > 0) {
			    				// The parameter is changed only for this pass of the loop. With a
			    				// storm level above 0 the morning icon becomes
			    				// "<state>_storm_level_m" instead of "<state>_morning".
			    				daytimeName			= "storm_level_"+firstChar;
			    			}
			    			
			    			daytimeIcon				= day["state"]+"_"+daytimeName;
			    			
			    		}
			    		
			    		//clear out forecast-bugs
			    		if(day_counter != 0) {
			    			// Later days always get the generic per-daytime icon "wttoday_n_" plus
			    			// the first letter, whatever the forecast says.
			    			daytimeIcon				= "wttoday_n_"+firstChar;
			    		}
			    		
			    		// If no sprite with the built name exists, the icon is picked from the
			    		// fallback list by the day's weather_id. The icon sits on the slot's
			    		// weather_icon, today's slots themselves show the time of day's background.
			    		if(Sprites.Entries.ContainsKey(daytimeIcon) == true) {
			    			
			    			currentLocation.FindChild("weather_icon").GetComponent<UISprite>().spriteName	= daytimeIcon;
			    			
			    		} else {
			    			
							// The day's weather_id is used as the index into
							// pWorld.weatherFallbackImage, and the first element of the result
							// becomes the sprite name.
							currentLocation.FindChild("weather_icon").GetComponent<UISprite>().spriteName	= Aperture.AotSafe.WhereElementAt(this.DDOL.pWorld.weatherFallbackImage, int.Parse(day["weather_id"].ToString()))[0];
			    			
			    		}
			    			
			    		
			    		//hide building icons
			    		if(this.DDOL.pWorld.pDayPhase == true || day_counter != 0) {
			    			
			    			List<string> firstCharList = null;

			    			if(this.DDOL.pWorld.pDayPhase == true) {
			    				if(day_counter == 0) {
			    					firstCharList	= new List<string>(){"r","n"};
			    				} else {
			    					firstCharList	= new List<string>(){"r"};
			    				}
			    			
			    			} else if(day_counter != 0) {
			    				firstCharList		= new List<string>(){"m","a","e"};
			    			}
			    			

			    			if (firstCharList != null)
			    			{
			    				firstCharList.ForEach(delegate(string tmpChar) {
			    					if(day_counter == 0) {
			    						currentLocation.FindChild(tmpChar+"_icon").gameObject.SetActive(false);
			    					} else {			    					
			    						currentLocation.FindChild("n_"+tmpChar+"_icon").gameObject.SetActive(false);
			    					}
			    				});
			    			}
			    			
			    		}
			    		
			    	}
			    	
			    });
			    day_counter++;
			    
			});
	
			//hide location of current day-phase
			Transform weatherToday		= this.DDOL.pGUIIndependent.WeatherMenu.transform.FindChild("weather_today_plus_0");
		    Transform weatherMorning= weatherToday.FindChild("ui_weather_morning");
		    Transform weatherMidday	= weatherToday.FindChild("ui_weather_afternoon");
		    Transform weatherEvening= weatherToday.FindChild("ui_weather_evening");
		    
		    // "daytime" is read as "hour:minute". Index 0 picks the part of the day and index 1
		    // the minute.
		    string daytime			= this.DDOL.pUser.pUserStats.SelectToken("daytime").ToString();
		    string[] daytimeArray	= daytime.Split(':');
		    // All three slots are first switched on, so a slot hidden at an earlier hour comes
		    // back. Each branch below then hides the parts of the day that have already passed.
		    weatherMorning.gameObject.SetActive(true);
		    weatherMidday.gameObject.SetActive(true);
		    weatherEvening.gameObject.SetActive(true);
		  
		  
		    string spriteRootPath	= "5459_Wetter_BG_";
			// The width of the box collider picks the layout. Below 800 the menu uses offsets -31,
			// -95 and -160 at y 135. Otherwise it uses -88.8, -177.7 and -266.7 at y 138. Each
			// later part of the day shifts the menu further left by one step.
			float broadnessMenuInPX	= this.DDOL.pGUIIndependent.WeatherMenu.GetComponent<BoxCollider>().size.x;	
		    if(broadnessMenuInPX < 800) {
		    	// The hours 4 to 11 are morning, 12 to 19 afternoon, and 20 to 3 evening. For
		    	// example, "13:45" falls in the afternoon. The morning slot is hidden, the
		    	// afternoon background gets the rounded corner, and a narrow menu moves to -95.
		    	if(int.Parse(daytimeArray[0]) >= 4 && int.Parse(daytimeArray[0]) < 12) {
				    
			    	// The menu is only pulled left to the target when it sits at or to the right
			    	// of it. A menu already further left is left where it is. The tween's start
			    	// point is set to the target in every case.
			    	if(this.DDOL.pGUIIndependent.WeatherMenu.transform.localPosition.x >= -31) {
						this.DDOL.pGUIIndependent.WeatherMenu.transform.localPosition = new Vector2(-31, 135);
					}
			    	
			    	weatherMorning.gameObject.GetComponent<UISprite>().spriteName	= spriteRootPath+"roundcorner_Morgens";
			    	weatherMidday.gameObject.GetComponent<UISprite>().spriteName	= spriteRootPath+"Mittags";
			    	weatherEvening.gameObject.GetComponent<UISprite>().spriteName	= spriteRootPath+"Abends";
			    	
			    	this.DDOL.pGUIIndependent.WeatherMenu.GetComponent<TweenPosition>().from			= new Vector2(-31, 135);
			    	
			    	
			    } else if(int.Parse(daytimeArray[0]) >= 12 && int.Parse(daytimeArray[0]) < 20) {
			    	if(this.DDOL.pGUIIndependent.WeatherMenu.transform.localPosition.x >= -95) {
						this.DDOL.pGUIIndependent.WeatherMenu.transform.localPosition = new Vector2(-95, 135);
					}
				
			    	weatherMorning.gameObject.GetComponent<UISprite>().spriteName	= spriteRootPath+"Morgens";
			    	weatherMidday.gameObject.GetComponent<UISprite>().spriteName	= spriteRootPath+"roundcorner_Mittags";
			    	weatherEvening.gameObject.GetComponent<UISprite>().spriteName	= spriteRootPath+"Abends";
			    	
				    this.DDOL.pGUIIndependent.WeatherMenu.GetComponent<TweenPosition>().from			= new Vector2(-95, 135);

					weatherMorning.gameObject.SetActive(false);
					
			    	
			    } else if(int.Parse(daytimeArray[0]) >= 20 || int.Parse(daytimeArray[0]) < 4) {
			    	if(this.DDOL.pGUIIndependent.WeatherMenu.transform.localPosition.x >= -160) {
						this.DDOL.pGUIIndependent.WeatherMenu.transform.localPosition = new Vector2(-160, 135);
					}
			    	
			    	weatherMorning.gameObject.GetComponent<UISprite>().spriteName	= spriteRootPath+"Morgens";
			    	weatherMidday.gameObject.GetComponent<UISprite>().spriteName	= spriteRootPath+"Mittags";
			    	weatherEvening.gameObject.GetComponent<UISprite>().spriteName	= spriteRootPath+"roundcorner_Abends";
			    	
			    	this.DDOL.pGUIIndependent.WeatherMenu.GetComponent<TweenPosition>().from			= new Vector2(-160, 135);
			    	
			    	weatherMorning.gameObject.SetActive(false);
			    	weatherMidday.gameObject.SetActive(false);
			    	
			    }
		    } else {
		    	if(int.Parse(daytimeArray[0]) >= 4 && int.Parse(daytimeArray[0]) < 12) {
				    
			    	if(this.DDOL.pGUIIndependent.WeatherMenu.transform.localPosition.x >= -88) {
						this.DDOL.pGUIIndependent.WeatherMenu.transform.localPosition = new Vector2(-88.8f, 138);
					}
			    	
			    	weatherMorning.gameObject.GetComponent<UISprite>().spriteName	= spriteRootPath+"roundcorner_Morgens";
			    	weatherMidday.gameObject.GetComponent<UISprite>().spriteName	= spriteRootPath+"Mittags";
			    	weatherEvening.gameObject.GetComponent<UISprite>().spriteName	= spriteRootPath+"Abends";
			    	
				    this.DDOL.pGUIIndependent.WeatherMenu.GetComponent<TweenPosition>().from			= new Vector2(-88.8f, 138);
			    } else if(int.Parse(daytimeArray[0]) >= 12 && int.Parse(daytimeArray[0]) < 20) {
			    	if(this.DDOL.pGUIIndependent.WeatherMenu.transform.localPosition.x >= -177) {
						this.DDOL.pGUIIndependent.WeatherMenu.transform.localPosition = new Vector2(-177.7f, 138);
					}
				
			    	weatherMorning.gameObject.GetComponent<UISprite>().spriteName	= spriteRootPath+"Morgens";
			    	weatherMidday.gameObject.GetComponent<UISprite>().spriteName	= spriteRootPath+"roundcorner_Mittags";
			    	weatherEvening.gameObject.GetComponent<UISprite>().spriteName	= spriteRootPath+"Abends";
			    	
				    this.DDOL.pGUIIndependent.WeatherMenu.GetComponent<TweenPosition>().from			= new Vector2(-177.7f, 138);

					weatherMorning.gameObject.SetActive(false);
			    } else if(int.Parse(daytimeArray[0]) >= 20 || int.Parse(daytimeArray[0]) < 4) {
			    	if(this.DDOL.pGUIIndependent.WeatherMenu.transform.localPosition.x >= -266) {
						this.DDOL.pGUIIndependent.WeatherMenu.transform.localPosition = new Vector2(-266.7f, 138);
					}
			    	
			    	weatherMorning.gameObject.GetComponent<UISprite>().spriteName	= spriteRootPath+"Morgens";
			    	weatherMidday.gameObject.GetComponent<UISprite>().spriteName	= spriteRootPath+"Mittags";
			    	weatherEvening.gameObject.GetComponent<UISprite>().spriteName	= spriteRootPath+"roundcorner_Abends";
			    	
			    	this.DDOL.pGUIIndependent.WeatherMenu.GetComponent<TweenPosition>().from			= new Vector2(-266.7f, 138);
			    	
			    	weatherMorning.gameObject.SetActive(false);
			    	weatherMidday.gameObject.SetActive(false);
			    }
		    }
		    	
			
			
			//refresh forecast at 4:00, once in that minute
			if(int.Parse(daytimeArray[0]) == 4 && int.Parse(daytimeArray[1]) == 0) {
				if(!_forecastRefreshed) {
					_forecastRefreshed = true;
					// The reply comes back through UpdateWeatherData, named here as a string.
					this.serverConnect.RegisterCall("/my/get_forecast", "POST", "UpdateWeatherData");
				}
			} else {
				_forecastRefreshed = false;
			}
		    
		    //Fetch Current Weather for buildings if level is loaded
		    if(DDOL.pLoaderBar.pLoaded == true) {
				this.DDOL.pGrid.pGridBuildings.ForEach(delegate(GridBuilding tmpGridBuilding) {
				    if(tmpGridBuilding.gameObject.activeInHierarchy == true) {
				    	tmpGridBuilding.UpdateByWeather();
				    }
			    });
		    }
		    
		    
		}
	#endregion
	
	
	/// <summary>
	/// Fills the player's name, title, city name, points and rank in the satisfaction menu. On the
	/// phone it also shows the satisfaction total.
	/// </summary>
	public void SetUserInfoUI() {
		
		Transform userUI		= this.DDOL.pGUIIndependent.SatisfactionMenu.transform;
		userUI.Find("user_screen_name").GetComponent<UILabel>().text = this.DDOL.pUser.pUserScreenName;
		userUI.Find("user_title").GetComponent<UILabel>().text = this.DDOL.pUser.pUserTitle;
		
		
		JToken userQuest				= this.DDOL.pWorld.worldData["userQuest"] as JToken;
		string cityName					= string.Empty;
		
		// Unlike SetTopBar_phone, this has no null checks, so worldData["userQuest"] must hold a
		// token with a "tutorial" entry before this is called. The city name is hidden during
		// tutorial step "1".
		if(userQuest["tutorial"].ToString().ToLower() != "false") {
			if(userQuest["tutorial"]["sequence_id"].ToString() != "1") {
				cityName				=  this.DDOL.pUser.pUserWorldName;
			}
		} else {
			cityName					=  this.DDOL.pUser.pUserWorldName;
		}
		userUI.Find("user_cityname").GetComponent<UILabel>().text = cityName;

		// Score and rank are formatted with DDOL.number_format using 0 decimals. On the phone the
		// satisfaction total is formatted the same way.
		userUI.Find("user_points").GetComponent<UILabel>().text = this.DDOL.number_format(this.DDOL.pUser.pUserScore, 0);
		userUI.Find("user_rank").GetComponent<UILabel>().text = this.DDOL.number_format(this.DDOL.pUser.pUserRank, 0);
		
		if(this.DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE) {
			userUI.Find("user_satisfaction").GetComponent<UILabel>().text = this.DDOL.number_format(this.DDOL.pUser.pUserStats["satisfaction"]["total"].ToString(), 0);
		}
	}
	
	/// <summary>
	/// Only replaces pUserStats with the corrected copy. Nothing is redrawn here, so the HUD shows
	/// the new values when UpdateGUI next runs.
	/// </summary>
	public void UpdateUserData(string callResult) {
		
		this.DDOL.pUser.pUserStats	= this.DDOL.pUser.CorrectUserStats(JToken.Parse(callResult));
	}
	
	/// <summary>
	/// Counts the stored messages whose status is "new" and writes that count on the mail button.
	/// The callResult parameter is not read. An empty message list shows "0".
	/// </summary>
	public void SetMessageUI(string callResult = "") {
		
		JArray userMessages		= JArray.Parse(this.DDOL.pWorld.worldData["userMessages"].ToString());
		int new_messages = 0;
		
		Aperture.AotSafe.ForEach(userMessages, delegate(JToken message) {
			JObject currentMessage	= JObject.Parse(message.ToString());
			
			if(currentMessage.GetValue("status").ToString() == "new") {
				new_messages++;
			}
		});
		
		this.DDOL.pGUIIndependent.BottomMail.transform.FindChild("btn_label").GetComponent<UILabel>().text = new_messages.ToString();
	}

	/// <summary>
	/// Runs only while the coal and gas menu is active. Each ratio is production divided by the
	/// consumption of all active, non-passive buildings that take that input, as a rounded
	/// percentage, and it is coloured in bands.
	/// </summary>
	public void SetCoalGasUI() {
		if(this.DDOL.pGUIIndependent.CoalGasMenu.activeInHierarchy) {
			Building coalMine				= this.DDOL.pGrid.GetWorldBuilding("slug","cm");
			// Production comes from the buildings with slugs "cm" and "ssgp". The level output is
			// used unless stats.set is true, in which case the stats output is used instead.
			double coal_production			= double.Parse(coalMine.current_level.output);
			if(coalMine.stats.set == true) {
				coal_production				= double.Parse(coalMine.stats.output);
			}
			double coal_consumption			= 0;
			
			Building steamPowerPlant		= this.DDOL.pGrid.GetWorldBuilding("slug","ssgp");
			double gas_production			= double.Parse(steamPowerPlant.current_level.output);
			if(steamPowerPlant.stats.set == true) {
				gas_production				= double.Parse(steamPowerPlant.stats.output);
			}
			
			double gas_consumption			= 0;
			
			this.DDOL.pBuildingList.ForEach(delegate(Building tmpBuilding) {
				// Consumption follows the same rule as production: stats values when they are set,
				// otherwise the current level's value.
				if(tmpBuilding.is_passive_building == 0 && tmpBuilding.active == 1) {
					if(tmpBuilding.input_type == "coal") {
						
						if(tmpBuilding.stats != null && tmpBuilding.stats.set == true) {
							coal_consumption += double.Parse(tmpBuilding.stats.consumption);
						} else {
							coal_consumption += double.Parse(tmpBuilding.current_level.consumption);
						}
					}
					if(tmpBuilding.input_type == "gas") {
						
						if(tmpBuilding.stats != null && tmpBuilding.stats.set == true) {
							gas_consumption += double.Parse(tmpBuilding.stats.consumption);
						} else {
							gas_consumption += double.Parse(tmpBuilding.current_level.consumption);
						}
					}
				}
			});
			
			// For example, a production of 90 against a consumption of 100 gives 90, which shows
			// as "[ffa500]90%[-]". Zero consumption gives infinity, or NaN when production is also
			// zero.
			double coal_ratio				= Math.Round(100/coal_consumption*coal_production);
			double gas_ratio				= Math.Round(100/gas_consumption*gas_production);
			
			string coal_ratio_label			= coal_ratio.ToString()+"%";
			// Infinity, NaN and a ratio of 0 all show "--". Infinity and 0 then take the white
			// band below. NaN fails every comparison, so it stays without a colour tag.
			if(Double.IsInfinity(coal_ratio) || Double.IsNaN(coal_ratio) || coal_ratio == 0) {
				coal_ratio_label			= "--";
			}
			
			string gas_ratio_label			= gas_ratio.ToString()+"%";
			if(Double.IsInfinity(gas_ratio) || Double.IsNaN(gas_ratio) || gas_ratio == 0) {
				gas_ratio_label				= "--";
			}
			
			
			if(coal_ratio > 105 || coal_ratio == 0) { //very disadvantageous
				coal_ratio_label			= "[ffffff]"+coal_ratio_label+"[-]";
				
			} else if(coal_ratio >= 100 && coal_ratio <= 105) { //disadvantageous
			
				coal_ratio_label			= "[32cd32]"+coal_ratio_label+"[-]";
				
			} else if(coal_ratio >= 90 && coal_ratio <= 99) { //acceptable
				
				coal_ratio_label			= "[ffa500]"+coal_ratio_label+"[-]";
				
			} else if(coal_ratio < 90) { //very bad
				
				coal_ratio_label			= "[ff0000]"+coal_ratio_label+"[-]";
				
			}
			
			if(gas_ratio > 105 || gas_ratio == 0) { //very disadvantageous
				gas_ratio_label				= "[ffffff]"+gas_ratio_label+"[-]";
				
			} else if(gas_ratio >= 100 && gas_ratio <= 105) { //disadvantageous
			
				gas_ratio_label				= "[32cd32]"+gas_ratio_label+"[-]";
				
			} else if(gas_ratio >= 90 && gas_ratio <= 99) { //acceptable
				
				gas_ratio_label				= "[ffa500]"+gas_ratio_label+"[-]";
				
			} else if(gas_ratio < 90) { //very bad
				
				gas_ratio_label				= "[ff0000]"+gas_ratio_label+"[-]";
				
			}
			
			
			this.DDOL.pGUIIndependent.CoalGasMenu.transform.Find("coal_percent").GetComponent<UILabel>().text	= coal_ratio_label;
			this.DDOL.pGUIIndependent.CoalGasMenu.transform.Find("gas_percent").GetComponent<UILabel>().text	= gas_ratio_label;
		}
	}
	
	/// <summary>
	/// Applies live data for each building. The outer token is walked, and every entry inside each
	/// item is passed to the GridBuilding child of "buildingWrapper" whose name matches its slug. A
	/// reply of "false" changes nothing.
	/// </summary>
	public void UpdateBuildingLiveData(string result) {
		if(result.ToLower() != "false") {
			JToken buildings = JToken.Parse(result);
			Aperture.AotSafe.ForEach(buildings, delegate(JToken buildingLiveData) {
				Aperture.AotSafe.ForEach(buildingLiveData, delegate(JToken tmpData) {
					this.DDOL.pGrid.transform.FindChild("buildingWrapper").FindChild(tmpData["slug"].ToString()).GetComponent<GridBuilding>().pBuilding.SetLiveData(tmpData);
				});
			});
		}
	}	
	
	
	
	/// <summary>
	/// Rewrites the ids of the passive building list before handing it to the grid. A reply of
	/// "false" leaves the current passive buildings in place.
	/// </summary>
	public void UpdatePassiveBuildings(string result) {
		if(result.ToLower() != "false") {
			JToken buildings = JToken.Parse(result);

			//fix for wrong set ids
			Aperture.AotSafe.ForEach(buildings, delegate(JToken passive_building) {
				// The order matters here. "id" is copied into user_building_id before it is
				// overwritten with buildings_available_id. Reversed, the user building id would be
				// lost.
				passive_building["user_building_id"]	= passive_building["id"];
				passive_building["id"] 					= passive_building["buildings_available_id"];
			});
			
			this.DDOL.pGrid.ReplacePassiveBuildings(buildings);
		}
	}
	
}
