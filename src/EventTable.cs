/*
 * Handles button presses and server responses for login, startup loading, reloads and in-game
 * polling, mostly by reading and writing state on the shared DDOL object. Server replies arrive as
 * raw strings in methods whose names are passed to serverConnect.RegisterCall, together with any
 * extra arguments given at registration, so argument positions must match between caller and
 * handler. Startup loading is a chain: UpdateLoaderBar stores each reply, pops the head of
 * DDOL.pInitGame.initCalls and issues the next request until the list is empty, then starts the
 * polling intervals. HandleLastUpdated later compares server change timestamps with the stored
 * ones and refetches only the parts that changed. Every request builder here reuses pPostForm,
 * clearing it first.
 */
using UnityEngine;
using System;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

using System.Text.RegularExpressions;

public partial class EventTable
{
    /// <summary>
    /// Shared form for every request built in this class; each builder clears it before filling, so
    /// its contents last only until the next request is built.
    /// </summary>
    private Dictionary<string,string> _post_form = new Dictionary<string,string>();
    public Dictionary<string, string> pPostForm {
        get { return _post_form; }
        set { _post_form = value; }
    }

	/// <summary>
	/// Only reset to false here, in ReloadGame after a successful reload.
	/// </summary>
	private bool _going_to_reload = false;
    public bool pGoing_to_reload {
        get { return _going_to_reload; }
        set { _going_to_reload = value; }
    }

    /// <summary>
    /// Request paths dereference serverConnect and nearly every method dereferences DDOL, so both
    /// must be assigned before any handler runs.
    /// </summary>
    public ServerConnection serverConnect = null;
	public DontDestroyOnLoad DDOL = null;
	
	/// <summary>
	/// World-data key of the init call whose reply was stored last; UpdateLoaderBar uses it, after
	/// issuing the next request, to run setup for the data that just arrived.
	/// </summary>
	private string _lastLoadedData = string.Empty;
	
	/// <summary>
	/// Looked up lazily only in HandleLoginButtons and HandleLogin; HandlePasswordRequest,
	/// HandlePlayerRename and the failure branch of StartGame use it without a lookup, so one of
	/// those two must have run first.
	/// </summary>
	private LoginHandler _loginHandler = null;
	
	/// <summary>
	/// Clears building and world state before leaving the scene, then loads scene index 1; called
	/// directly and also named as the callback of the logout request.
	/// </summary>
	public void LoadMainMenu(System.Object param) {
		DDOL.pBuildingList.Clear();
        DDOL.pWorld.FlushProperties();

        Resources.UnloadUnusedAssets();
		Application.LoadLevel(1);
	}

    /// <summary>
    /// An empty or "false" (any case) result keeps the current language data; on the splash screen
    /// GameStart is told loading finished, elsewhere the main menu reloads only when a user object
    /// exists.
    /// </summary>
    public void LanguageFileLoaded(string result = "")
    {
        if (result != string.Empty && result.ToLower() != "false") {
            DDOL.pLocalizedText.pLanguageData = JToken.Parse(result);
        }

        if (Application.loadedLevelName == "SplashScreen") {
            GameObject.Find("_start").GetComponent<GameStart>().LoadingLangFileCompleted();
        }
        else {
            if (DDOL.pUser != null) {
                LoadMainMenu(string.Empty);
            }
        }
    }
	
	/// <summary>
	/// Dispatches on the button's pBtnOriginalKey; a key that matches no branch does nothing.
	/// </summary>
	public void HandleLoginButtons(RENROFENButton triggerButton) {	
		if (_loginHandler == null) {
			_loginHandler = GameObject.Find("_loginHandler").GetComponent<LoginHandler>();
		}

		if (triggerButton.pBtnOriginalKey == "play_now") {
			_loginHandler.PlayNow(triggerButton);
		}
		else if (triggerButton.pBtnOriginalKey == "loginWithExisting") {
			_loginHandler.HandleLoginWrapper(false);
		}
		else if (triggerButton.pBtnOriginalKey == "back") {
			_loginHandler.ResetScene();
            DDOL.RemovePopups();
		}
		else if (triggerButton.pBtnOriginalKey == "openForgottenPassword") {
			_loginHandler.HandlePasswordRequest(true);
            DDOL.RemovePopups();
		}
		else if (triggerButton.pBtnOriginalKey == "closeForgottenPassword") {
			_loginHandler.HandlePasswordRequest(false);
            DDOL.RemovePopups();
		}
		else if (triggerButton.pBtnOriginalKey == "requestPassword") {		
			// A blank address after trimming shows an error and sends no request.
			string target_email = _loginHandler.request_password_inp.GetComponent<UIInput>().value.Trim();
			
			if (target_email == string.Empty) {
				DDOL.HandleErrors("mobile_request_password_failed", "error", "error_main_headline");
			}
			else {
				// Stays inactive until HandlePasswordRequest re-enables the request button when
				// the reply arrives.
				triggerButton.ToggleBtnState(BtnState.INACTIVE);
				
				pPostForm.Clear();
				pPostForm["email"] = target_email;
	
				serverConnect.RegisterCall("/game/forgot_pw", "POST", "HandlePasswordRequest", pPostForm);
			}
		}
		else if (triggerButton.pBtnOriginalKey == "login") {
			triggerButton.ToggleBtnState(BtnState.INACTIVE);
			
            _loginHandler.Login(triggerButton);
		}
		else if (triggerButton.pBtnOriginalKey == "startGameWithUsername") {
			// An unchanged name skips the rename request and plays at once; a new name is sent
			// together with the stored credentials.
			string target_name = _loginHandler.start_inp_name.GetComponent<UIInput>().value.Trim();
            
			if (string.IsNullOrEmpty(target_name)) {
				DDOL.HandleErrors("error_name_too_short_mobile", "error", "error_main_headline");
				// Re-enabled here because no request will run to re-enable it.
				triggerButton.ToggleBtnState(BtnState.ACTIVE);
			}
			else {
				triggerButton.ToggleBtnState(BtnState.INACTIVE);

				//Save that player started the game once!
                PlayerPrefs.SetInt("started_once", 1);

				if (target_name == PlayerPrefs.GetString("client_screen_name")) {
					_loginHandler.PlayNow(triggerButton);
				}
				else {
					pPostForm.Clear();
					pPostForm["screen_name"] = PlayerPrefs.GetString("client_screen_name");
					pPostForm["token"] = PlayerPrefs.GetString("client_token");
					pPostForm["new_name"] = target_name;

                    // triggerButton and target_name become additional[0] and additional[1] in
                    // HandlePlayerRename, which reads them by those positions.
                    serverConnect.RegisterCall("/game/rename", "POST", "HandlePlayerRename", pPostForm, null, string.Empty, triggerButton, target_name);
				}
			}
		}
		else if (triggerButton.pBtnOriginalKey == "go_to_login") {
			_loginHandler.HandleLoginWrapper(true);
		}
	}
	
	/// <summary>
	/// additional[0] names the kind of login call; only "play_and_create" is handled, and any other
	/// value falls through with no effect.
	/// </summary>
	public void HandleLogin(string result, params object[] additional) {		
	    var call_type = additional[0].ToString();
	
	    if (_loginHandler == null) {
	        _loginHandler = GameObject.Find("_loginHandler").GetComponent<LoginHandler>();
	    }
	
	    switch (call_type) {
	        case "play_and_create":
	            // The play button is re-enabled and its sprite reset before the result is checked,
	            // so it recovers even when the call failed.
	            _loginHandler.play_btn.GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);
	            _loginHandler.play_btn.GetComponentInChildren<RENROFENButton>().gameObject.GetComponentInChildren<UISprite>().color = Color.white;

                if (result.ToLower() != string.Empty && result.ToLower() != "false") {
                    _loginHandler.HandleNewFloatingAccount(JToken.Parse(result));
                }
				break;
	    }
	}
		
	/// <summary>
	/// Re-enables the request button for both outcomes; any non-empty result other than "false"
	/// counts as success and closes the request window.
	/// </summary>
	public void HandlePasswordRequest(string result) {
		_loginHandler.request_btn.GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);
		
		if (result.ToLower() != string.Empty && result.ToLower() != "false") {
			_loginHandler.request_password_window.SetActive(false);
			DDOL.HandleErrors("mobile_request_password_success", "success", "error_main_headline");
		}
		else {
			DDOL.HandleErrors("mobile_request_password_failed", "error", "error_main_headline");
		}
	}
	
	/// <summary>
	/// additional[0] is the trigger button and additional[1] the requested name. On "false" the
	/// cause is diagnosed locally in order: under 5 characters, over 50, pattern mismatch, else a
	/// generic server error. For example "ab" reports too short although the pattern allows 2, and
	/// "my name" (7 characters) passes the length checks but fails the pattern because of the
	/// space.
	/// </summary>
	public void HandlePlayerRename(string result, params object[] additional) {
		var triggerButton = additional[0] as RENROFENButton;
		var target_name = additional[1].ToString();
		
		if (result.ToLower() == "false") {
			Regex rgx = new Regex("^[a-zA-Z0-9-_]{2,50}$");
			// Trims whitespace and strips backspace characters before measuring and matching.
			string target_name_trimmed = target_name.Trim().Replace("\b", string.Empty);
			
			if (target_name_trimmed.Length < 5) {
				DDOL.HandleErrors("error_name_too_short_mobile", "error", "error_main_headline");
			}
			else if (target_name_trimmed.Length > 50) {
				DDOL.HandleErrors("error_name_too_long_mobile", "error", "error_main_headline");
			}
			else if (!rgx.IsMatch(target_name_trimmed)) {
				DDOL.HandleErrors("error_name_restr_char_mobile", "error", "error_main_headline");
			}
			else {
				DDOL.HandleErrors("error_120005", "error", "error_main_headline");
			}
		}
		else if (result.ToLower() == "true") { // SUCCESS!
			PlayerPrefs.SetString("client_screen_name", target_name);
			_loginHandler.PlayNow(triggerButton);
		}
		
		// Runs for every reply so the button never stays disabled.
		triggerButton.ToggleBtnState(BtnState.ACTIVE);
	}
	
	/// <summary>
	/// additional holds [0] email, [1] password, [2] play button and optionally [3] the marker
	/// "registered". A reply without world_lang is treated as a failed login; otherwise the world
	/// language is applied and the "login" language file reloaded.
	/// </summary>
	public void StartGame(string result, params object[] additional) {
        if (result.ToString().ToLower() != "false") {
            JToken returned_data = JToken.Parse(result);

            if (returned_data[@"world_lang"] == null) {
                DDOL.HandleErrors("login_error_p", "error", "login_error_h1");

                if (GameObject.Find("_loginHandler") != null) {
                    var loginHandler = GameObject.Find("_loginHandler").transform.GetComponent<LoginHandler>();

                    // The cast yields null when the argument is not a button, which the check
                    // below covers.
                    var playButton = additional[2] as RENROFENButton;
                    if (playButton != null && playButton.gameObject.activeInHierarchy) {
                        playButton.ToggleBtnState(BtnState.ACTIVE);
                        playButton.gameObject.GetComponentInChildren<UISprite>().color = Color.white;
                    }
                    if (!loginHandler.logWithExisting_btn.activeInHierarchy) {
                        loginHandler.logWithExisting_btn.SetActive(true);
                    }
                    if (!loginHandler.register_btn.activeInHierarchy) {
                        loginHandler.register_btn.SetActive(true);
                    }
                }
            }
            else {
                // The length check guards index 3; a registered login stores email and password
                // and deletes every floating-account key so later starts use the real account.
                if (additional.Length >= 4 && additional[3].ToString() == "registered") {
                    PlayerPrefs.SetString("client_email", additional[0].ToString());
                    PlayerPrefs.SetString("client_password", additional[1].ToString());
                    PlayerPrefs.DeleteKey("client_id");
                    PlayerPrefs.DeleteKey("client_token");
                    PlayerPrefs.DeleteKey("client_screen_name");
                    PlayerPrefs.DeleteKey("floating_account");
                }

                DDOL.pLanguage = returned_data[@"world_lang"].ToString();
                DDOL.pLocalizedText.pLanguage = DDOL.pLanguage;
                DDOL.pLocalizedText.UpdateLangFile("login");
                DDOL.UpdateLanguageCache(DDOL.pLanguage);
            }
        }
        else {
            // Restores the alternative login buttons after a "false" reply, using the cached
            // handler.
            if (!_loginHandler.logWithExisting_btn.activeInHierarchy)
                _loginHandler.logWithExisting_btn.SetActive(true);
            if (!_loginHandler.register_btn.activeInHierarchy)
                _loginHandler.register_btn.SetActive(true);
        }
	}
	
	/// <summary>
	/// Dispatches on the GameObject name rather than the original key.
	/// </summary>
	public void OpenURL(RENROFENButton button) {
		switch (button.name) {
			case "RegisterBtn":
			string register_url = "https://www.register.example";
				
			// When both a token and a screen name are stored, they are joined by "%%%",
			// URL-escaped as one value and passed in the page fragment.
			if (PlayerPrefs.GetString("client_token", string.Empty) != string.Empty && PlayerPrefs.GetString("client_screen_name", string.Empty) != string.Empty) {
				Application.OpenURL(register_url + "/" + DDOL.pLanguage + "/m.register.html#" + WWW.EscapeURL(PlayerPrefs.GetString("client_token", string.Empty) + "%%%" + PlayerPrefs.GetString("client_screen_name", string.Empty)));
			}
			else {
				Application.OpenURL(register_url + "/" + DDOL.pLanguage + "/m.register.html");
			}
			break;
			case "BuildingURL":
			// A failure to open a building link is logged instead of propagating.
			try {
				Application.OpenURL(button.pAdditionalData["url"].ToString());
			}
			catch (Exception e) {
				Debug.LogError("Can't open URL >" + button.pAdditionalData["url"].ToString() + "< " + e.ToString());
			}
			break;
		}
	}
		
	/// <summary>
	/// Shows a wait notice and stops the polling intervals and world state before the logout
	/// request, whose callback LoadMainMenu leaves the scene.
	/// </summary>
	public void Logout(RENROFENButton param) {
		DDOL.HandleErrors("gui_alert_wait_till_refresh", "error", string.Empty);
		
		DDOL.pInitGame.UnregisterIntervalFunction("GetMyLastUpdated");
		DDOL.pInitGame.UnregisterIntervalFunction("GetQuestStats");
		DDOL.pWorld.FlushProperties();
		
		serverConnect.RegisterCall("/game/logout", "POST", "LoadMainMenu", null, param);
	}
	
	
	/// <summary>
	/// Acts only on a "true" reply. It stops the polling intervals by the names UpdateLoaderBar
	/// registered, flushes world state, and then, when arguments are given, uses additional[1] as
	/// the reload kind and additional[0] as the language code for "changedLanguage".
	/// </summary>
	public void ReloadGame(string result, params object[] additional) {
        if (result.ToLower() == "true") {
            DDOL.pInitGame.UnregisterIntervalFunction("GetMyLastUpdated");
            DDOL.pInitGame.UnregisterIntervalFunction("GetQuestStats");
            DDOL.pInitGame.UnregisterIntervalFunction("ClearCachedData");
            DDOL.pInitGame.UnregisterIntervalFunction("ResetGraphHistory");
            DDOL.pInitGame.UnregisterIntervalFunction("HandleNetworkCache");
            DDOL.pWorld.FlushProperties();

            pGoing_to_reload = false;

            if (additional.Length > 0) {
                DDOL.pGUIDependent.ResetGUIWindows(null, true);

                if (additional[1].ToString() == "changedLanguage") {
                    DDOL.UpdateLanguageCache(additional[0].ToString());
                    DDOL.pLanguage = additional[0].ToString();
                    DDOL.pLocalizedText.pLanguage = additional[0].ToString();
                    DDOL.pLocalizedText.UpdateLangFile(string.Empty);
                }
                else if (additional[1].ToString() == "resetGame") {
                    LoadMainMenu(string.Empty);
                }
                else if (additional[1].ToString() == "refreshApp" || additional[1].ToString() == "switchCity") {
                    // "refreshApp" and "switchCity" both reload the device's game scene.
                    ResetGameScene(additional[1].ToString());
                }
            }
        }
	}
	
	/// <summary>
	/// The scene to load is the Scenes enum name of the device's scene type, loaded asynchronously
	/// after clearing buildings and world state.
	/// </summary>
	public void ResetGameScene(string type) {
		DDOL.pBuildingList.Clear();
        DDOL.pWorld.FlushProperties();
		
		Resources.UnloadUnusedAssets();
		string sceneName = Enum.GetName(typeof(Scenes), DDOL.pPlattform.pDevice.pSceneType);
		Application.LoadLevelAsync(sceneName);
	}
	
	/// <summary>
	/// Each initCalls entry holds [0] endpoint, [1] callback name, [2] worldData key and [3] loader
	/// bar value. An empty callResult only starts the chain; otherwise the reply is stored under
	/// the head entry's key, the bar advances and the entry is popped. With entries A and B, the
	/// call with "" issues A; A's reply stores under A[2], pops A, issues B and then runs setup for
	/// A[2].
	/// </summary>
	public void UpdateLoaderBar(string callResult) {
		var tmp_calls = DDOL.pInitGame.initCalls;
		
		if (callResult != string.Empty) {	
			try {
				// "true" and "false" replies are not stored, but the entry still counts as loaded
				// and is popped.
				if (callResult.ToLower() != "false" && callResult.ToLower() != "true") {
					DDOL.pWorld.worldData[tmp_calls[0][2]] = JToken.Parse(callResult);
				}
			}
			catch (Exception e) {
				Debug.LogError("World-Index : " + tmp_calls[0][2] + " nicht bekannt - " + e.ToString());
			}
			
			_lastLoadedData = tmp_calls[0][2];
			DDOL.pLoaderBar.UpdateLoaderBar(tmp_calls[0][3]);
			tmp_calls.RemoveAt(0);
		}

		if (tmp_calls.Count > 0) {		
			pPostForm.Clear();
			// Keeps at least one entry in the form even when no case below adds a field.
			pPostForm[string.Empty] = string.Empty;
			
			switch (tmp_calls[0][0]) {
			case "/world/get_config":
				pPostForm["item"] = tmp_calls[0][2];
				break;
			case "/messageinbox/find_all":
				pPostForm["language"] = DDOL.pLanguage;
				break;
			}
			
			serverConnect.RegisterCall(tmp_calls[0][0], "POST", tmp_calls[0][1], pPostForm);

			// Setup for the data just stored runs after the next request is issued.
			switch (_lastLoadedData) {
			case "userProfile":
				DDOL.pUser.InitUser();
                DDOL.pInitGame.pCarHandler.InitCars();
                // Cached so HandleLastUpdated can detect a server reply for a different world id.
                DDOL.pUser.pUserWorldID = int.Parse(DDOL.pUser.pUserStats[@"id"].ToString());
                break;
			case "buildingsLiveData":
				DDOL.pGUIIndependent.CreateBuildingList();
				DDOL.pGUIIndependent.SetCreditsLimit();
				break;
			case "weather":
				SetWeather();
				break;
			case "userQuest":
				HandleQuestStatus(DDOL.pWorld.worldData[@"userQuest"].ToString());
				break;
			case "userLoginBonus":
                // Reads userQuest, so that entry must be loaded earlier in the chain; the bonus
                // window is skipped while the tutorial is at sequence 1.
                var tmpQuestData = DDOL.pWorld.worldData[@"userQuest"] as JToken;
                if (tmpQuestData[@"tutorial"].ToString().ToLower() == "false" || tmpQuestData[@"tutorial"][@"sequence_id"].ToString() != "1") {
                    if (DDOL.pWorld.worldData[@"userLoginBonus"].ToString() != string.Empty && DDOL.pWorld.worldData[@"userLoginBonus"].ToString() != "false") {
                        if (DDOL.pInitGame.pGuis.ContainsKey("GUIWindow_daily_login")) {
                            GUIWindow_daily_login(DDOL.pInitGame.pGuis["GUIWindow_daily_login"]);
                        }
                        else {
                            // When the window is not yet cached, its asset is loaded instead of
                            // filling it now.
                            DDOL.pGUICache.LoadWindowAsset(null, "GUIWindow_daily_login");
                        }
                    }
                }

                // The grid is built here whatever the bonus outcome, so userBuildings and slots
                // must be loaded before userLoginBonus.
                DDOL.pGrid.CreateGrid(DDOL.pWorld.worldData["userBuildings"] as JToken, DDOL.pWorld.worldData["slots"] as JToken, true);
				break;
			}
		}
		else {			
			UpdateGUI(string.Empty);
			DDOL.pGUIIndependent.HandleBottomBar();
			
			// Registered by name with their intervals; Logout and ReloadGame unregister them by
			// the same names.
			DDOL.pInitGame.RegisterIntervalFunction("GetMyLastUpdated", 10f, 0f);
			DDOL.pInitGame.RegisterIntervalFunction("GetQuestStats", 7f, 0f);
			DDOL.pInitGame.RegisterIntervalFunction("ClearCachedData", 20f, 0f);
			DDOL.pInitGame.RegisterIntervalFunction("ResetGraphHistory", 30f, 0f);
			DDOL.pInitGame.RegisterIntervalFunction("HandleNetworkCache", 20f, 0f);
			
			DDOL.pInitGame.SetMessageBlink();
			DDOL.pInitGame.RegisterIntervalFunction("SetMessageBlink", 5f, 0f);
			
			// Setting every stored timestamp to now lets HandleLastUpdated's non-zero checks pass
			// and refetch only changes newer than the end of loading.
			DDOL.pInitGame.pLastWorldUpdate = DDOL.GlobalTimestamp();
			DDOL.pInitGame.pLastAchievementUpdate = DDOL.GlobalTimestamp();
			DDOL.pInitGame.pLastMessageUpdate = DDOL.GlobalTimestamp();
			DDOL.pInitGame.pLastNetworkUpdate = DDOL.GlobalTimestamp();
			DDOL.pInitGame.pLastNSPPUpdate = DDOL.GlobalTimestamp();
			DDOL.pInitGame.pLastTradeUpdate = DDOL.GlobalTimestamp();
			DDOL.pInitGame.pBoatHandler.StartBoat();
			
			// Passives are yielded only when none exist yet.
			if (DDOL.pGrid.pPassives.Count == 0) {
				DDOL.pGrid.YieldPassives();
			}
		}
	}
	
	/// <summary>
	/// Fills one day item per login bonus entry, in order: values, a status icon, and the today or
	/// day-number label, while tracking the current day and whether any day was missed. The header
	/// sprite and the days-in-a-row text are then set from those two results.
	/// </summary>
	public void GUIWindow_daily_login(GameObject GUIWindow) {
		GUIWindow.SetActive(true);
		JToken tmp_login_bonus = DDOL.pWorld.worldData["userLoginBonus"] as JToken;
		// Starts at 1 to match child names: the third entry, for example, looks up "item_03".
		int index_counter = 1;
		int current_day = 1;
		Transform tmp_item = null;
		
		var missed_one = false;

        Aperture.AotSafe.ForEach<JToken>(tmp_login_bonus, daily_data => {
            tmp_item = DDOL.pInitGame.pGuis["GUIWindow_daily_login"].transform.Find("inner").Find("day_items").Find("item_0" + index_counter);

            var tmp_credits = tmp_item.Find("value_cr").GetComponent<UILabel>();
		    var tmp_tp = tmp_item.Find("value_tp").GetComponent<UILabel>();
		    var tmp_cr_ico = tmp_item.Find("ico_cr").GetComponent<UISprite>();
		    var tmp_tp_ico = tmp_item.Find("ico_tp").GetComponent<UISprite>();

		    tmp_credits.text = "+" + DDOL.number_format(daily_data["credits"].ToString(), 0);
		    tmp_tp.text = "+" + DDOL.number_format(daily_data["tp"].ToString(), 0);

		    tmp_credits.color = Color.white;
		    tmp_tp.color = Color.white;
		    tmp_cr_ico.color = Color.white;
		    tmp_tp_ico.color = Color.white;

		    // Shown by default; the "open" status hides it again below.
		    tmp_item.Find("_achieved_state").gameObject.SetActive(true);

		    if (daily_data["status"].ToString().ToLower() == "achieved") {
		        tmp_item.Find("_achieved_state").GetComponent<UISprite>().spriteName = "ico_accept";
		    }
		    else if (daily_data["status"].ToString().ToLower() == "missed") {
		        tmp_item.Find("_achieved_state").GetComponent<UISprite>().spriteName = "ico_cancel";
		        // One missed day switches the header to the sad sprite and replaces the streak
		        // text.
		        missed_one = true;
		    }
		    else if (daily_data["status"].ToString().ToLower() == "open") {
		        tmp_item.Find("_achieved_state").gameObject.SetActive(false);
		        tmp_credits.color = DDOL.pGrey;
		        tmp_tp.color = DDOL.pGrey;
		        tmp_cr_ico.color = DDOL.pGrey;
		        tmp_tp_ico.color = DDOL.pGrey;
		    }
		
		    //SEARCH FOR THE CURRENT DAY :)
		    if (daily_data["current"].ToString().ToLower() == "true") {
		        tmp_item.GetComponent<UISprite>().spriteName = "dailylogin_bg_today";
		        tmp_item.Find("_day_lbl").GetComponent<UILabel>().text = DDOL.pLocalizedText.GetLocalizedLabel("daily_today");
		        current_day = index_counter;
		    }
		    else {
		        tmp_item.GetComponent<UISprite>().spriteName = "dailylogin_bg";
		        tmp_item.Find("_day_lbl").GetComponent<UILabel>().text = DDOL.pLocalizedText.GetLocalizedLabel("daily_day_x") + " " + index_counter;
		    }
		
		    index_counter += 1;
        });

		//SET THE BACKGROUND SPRITE (one missed = sad);
		if (missed_one) {
			DDOL.pInitGame.pGuis["GUIWindow_daily_login"].transform.Find("_day_info").GetComponentInChildren<UISprite>().spriteName = "satisfaction_sad";
		}
		else {
			DDOL.pInitGame.pGuis["GUIWindow_daily_login"].transform.Find("_day_info").GetComponentInChildren<UISprite>().spriteName = "satisfaction_happy";
		}
		
		//SET THE 'X DAYS IN A ROW' LABEL
		string day_label = " ";
		// Days 1 to 3 use their own labels, higher days prefix the number (day 5 gives "5" plus
		// the daily_nth_day label), and day 7 overrides that with its own label.
		if (!missed_one) {
			if (current_day == 1) {
				day_label = DDOL.pLocalizedText.GetLocalizedLabel("daily_first_day");
			}
			else if (current_day == 2) {
				day_label = DDOL.pLocalizedText.GetLocalizedLabel("daily_second_day");
			}
			else if (current_day == 3) {
				day_label = DDOL.pLocalizedText.GetLocalizedLabel("daily_third_day");
			}
			else if (current_day > 3) {
				day_label = current_day.ToString() + DDOL.pLocalizedText.GetLocalizedLabel("daily_nth_day");
			}
			
			if (current_day == 7) {
				day_label = DDOL.pLocalizedText.GetLocalizedLabel("daily_seventh_day");
			}
			
			DDOL.pInitGame.pGuis["GUIWindow_daily_login"].transform.Find("_day_info").Find("_days_in_a_row_text").GetComponent<UILabel>().text = DDOL.pLocalizedText.GetLocalizedLabel("daily_day_row1") + " " + day_label;
		}
		else {
			DDOL.pInitGame.pGuis["GUIWindow_daily_login"].transform.Find("_day_info").Find("_days_in_a_row_text").GetComponent<UILabel>().text = DDOL.pLocalizedText.GetLocalizedLabel("daily_missed_day");
		}
		
		DDOL.pGUIDependent.PositionGUIWindow(DDOL.pInitGame.pGuis["GUIWindow_daily_login"]);
	}
	
	/// <summary>
	/// Parses six change timestamps from the reply. Each section runs only when the server time is
	/// newer than the stored one and the stored one is non-zero, which holds once loading has
	/// finished. Each stored time is then advanced to the server value so the same change is not
	/// refetched. Finally the latest stats are copied into the user's stats.
	/// </summary>
	public void HandleLastUpdated(string callResult) {
		JObject returnedData = JObject.Parse(callResult);
		
		long timeWorld = long.Parse(returnedData.GetValue("world").ToString());
		long timeMessage = long.Parse(returnedData.GetValue("inbox").ToString());
		long timeAchievement = long.Parse(returnedData.GetValue("achievements").ToString());
		long timeTrade = long.Parse(returnedData.GetValue("trades").ToString());
		long timeNetwork = long.Parse(returnedData.GetValue("syndicate").ToString());
		long timeNSPP = long.Parse(returnedData.GetValue("nspp").ToString());
		
		// A world change refreshes stats, live building data, passives and the bottom bar.
		if (timeWorld > DDOL.pInitGame.pLastWorldUpdate && DDOL.pInitGame.pLastWorldUpdate != 0) {
			DDOL.pUser.UpdateUserStats();
			serverConnect.RegisterCall("/my/live_buildings", "POST", "UpdateBuildingLiveData");
			DDOL.pGrid.YieldPassives();
			DDOL.pGUIIndependent.HandleBottomBar();
			DDOL.pInitGame.pLastWorldUpdate = timeWorld;
		}
		
		if (timeNetwork > DDOL.pInitGame.pLastNetworkUpdate && DDOL.pInitGame.pLastNetworkUpdate != 0) {
			// An active network window gets fresh stats through HandleOpenInterfaces with
			// "network"; a visible but inactive one refreshes stats and resets its data.
			if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network")) {
				var network_window = DDOL.pInitGame.pGuis["GUIWindow_network"];

				if (network_window.activeInHierarchy) {
					serverConnect.RegisterCall("/my/get_stats", "POST", "HandleOpenInterfaces", null, null, string.Empty, "network");
				}
				else {
					DDOL.pUser.UpdateUserStats();
					network_window.GetComponent<Network>().ResetNetworkData("all");
				}
			}

			DDOL.pInitGame.pLastNetworkUpdate = timeNetwork;
		}
		
		if (timeAchievement > DDOL.pInitGame.pLastAchievementUpdate && DDOL.pInitGame.pLastAchievementUpdate != 0) {
			serverConnect.RegisterCall("/worldachievement/list_all", "POST", string.Empty, null, null, "userAchievements");
			DDOL.pInitGame.pLastAchievementUpdate = timeAchievement;
		}
		
		if (timeMessage > DDOL.pInitGame.pLastMessageUpdate && DDOL.pInitGame.pLastMessageUpdate != 0) {
			pPostForm.Clear();
			pPostForm["language"] = DDOL.pLanguage;
			
			serverConnect.RegisterCall("/messageinbox/find_all", "POST", "SetMessageUI", pPostForm, null, "userMessages");
			DDOL.pInitGame.pLastMessageUpdate = timeMessage;
		}
		
		if (timeTrade > DDOL.pInitGame.pLastTradeUpdate && DDOL.pInitGame.pLastTradeUpdate != 0) {
			pPostForm.Clear();
			serverConnect.RegisterCall("/my/get_trades", "POST", "HandleOpenInterfaces", pPostForm, null, "userTrades", "trade");
			DDOL.pInitGame.pLastTradeUpdate = timeTrade;
		}
		
		if (timeNSPP > DDOL.pInitGame.pLastNSPPUpdate && DDOL.pInitGame.pLastNSPPUpdate != 0) {
			// Buildings are refetched only when this building has a level above 0; the stored time
			// advances either way.
			Building nspp_building = DDOL.pGrid.GetWorldBuilding("slug", "nspp");
			
			if (nspp_building.level > 0) {
				pPostForm.Clear();
				pPostForm["id"] = nspp_building.user_buildings_id.ToString();
				
				serverConnect.RegisterCall("/my/list_buildings", "POST", "UpdateNSPP", pPostForm);
			}
			
			DDOL.pInitGame.pLastNSPPUpdate = timeNSPP;
		}
		
		JToken returnedStats = JToken.Parse(returnedData.GetValue("stats").ToString());
		
		if (DDOL.pUser != null && DDOL.pUser.pUserStats != null) {
			var userStats = DDOL.pUser.pUserStats;
			
			// A missing credits entry is taken to mean stats are not loaded yet, so nothing is
			// copied.
			if (userStats[@"credits"] != null) {
				userStats[@"credits"] = returnedStats[@"credits"];
				userStats[@"tp"] = returnedStats[@"tp"];
				userStats[@"citizens"] = returnedStats[@"citizens"];
				userStats[@"pp"] = returnedStats[@"pp"];
				userStats[@"daytime"] = returnedStats[@"daytime"];
				userStats[@"weather"] = returnedStats[@"weather"];
				userStats[@"sun"] = returnedStats[@"sun"];
				userStats[@"wind"] = returnedStats[@"wind"];
				// A world id that differs from the one cached at load returns to the main menu and
				// skips the stats correction.
				if (returnedStats[@"id"] != null && DDOL.pUser.pUserWorldID != int.Parse(returnedStats[@"id"].ToString())) {
					LoadMainMenu(string.Empty); // WE ARE ON THE WRONG WORLD!!! RELOAD!
				}
				else {
				    userStats = DDOL.pUser.CorrectUserStats(userStats);	
	                DDOL.pUser.UpdateUserObjectData();
				}
			}
            // The GUI refreshes whenever user stats exist, even when nothing was copied.
            UpdateGUI(string.Empty);
		}
	}
	
	/// <summary>
	/// additional[0] selects "trade" or "network". For "trade", an open trading window showing its
	/// offers list reloads its current page. For "network", a usable reply replaces the user's
	/// stats entirely, and a syndicate_id of "0", "false" or empty resets the network window and
	/// closes it if active.
	/// </summary>
	public void HandleOpenInterfaces(string result = "", params object[] additional) {
		var interface_type = additional[0].ToString();
		GameObject interface_object = null;
		
		if (interface_type == "trade" && DDOL.pGUIDependent.IsWindowVisible("GUIWindow_trading")) {
			interface_object = DDOL.pInitGame.pGuis["GUIWindow_trading"];
			
			if (interface_object.activeInHierarchy) {
				if (interface_object.GetComponent<Trading>().pOffersListActive) {
					interface_object.GetComponent<Trading>().SetOffersPage(interface_object.GetComponent<Trading>().pOffersPage);
				}
			}
		}
		else if (interface_type == "network" && result != string.Empty && result.ToLower() != "false") {
			DDOL.pUser.pUserStats = JToken.Parse(result.ToString());
			string network_id = DDOL.pUser.pUserStats["syndicate_id"].ToString();
			
			if (network_id == "0" || network_id == "false" || network_id == string.Empty) {
				if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network")) {
					DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().ResetNetworkData("all");
					if (DDOL.pInitGame.pGuis["GUIWindow_network"].activeInHierarchy) { // User has left the network!
						CloseWindow(DDOL.pInitGame.pGuis["GUIWindow_network"].transform.Find("CloseBtn").GetComponent<RENROFENButton>(), "GUIWindow_network");
					}
				}
			}
		}
	}
}
