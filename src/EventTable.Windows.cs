/*
 * Switches tabs and windows in the game's UI by decoding button keys and dispatching, through
 * reflection, to same-named public methods of this partial class. The tab methods split a button's
 * original key on hyphens into window, parent, tab and an optional callback name. They hide
 * matching active "ToggleableContent" objects, show the chosen child, and reset the sibling
 * buttons before marking the pressed one selected. ToggleWindow shows a window that is already in
 * pGuis through ShowGUIWindow, or otherwise hands the load to the GUI cache. ShowGUIWindow resets
 * other windows, invokes a populating method chosen by window name or button data, and fills
 * "$."-prefixed labels from the returned JSON or from world data. CloseWindow resets companion
 * windows and buttons, and the others-profile handlers fetch a profile, keep it in world data
 * under "otherUserData" and page through its worlds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Aperture;

using UnityEngine;

public partial class EventTable
{
	#region tab functionality

	/// <summary>
	/// The key has the form "parent-tab" or "parent-tab-function". For example, "win-tab1-Fill"
	/// hides the active content under objects named "win", shows pGuis["win"]'s child "tab1" and
	/// then calls Fill(param).
	/// </summary>
	public void ToggleTab(RENROFENButton param)
	{
        // With no hyphen, keyParts[1] throws. A callback is read only when there are exactly three
        // parts, so a longer key switches the tab without calling anything.
        List<string> keyParts = param.pBtnOriginalKey.Split('-').ToList();

        string parent = keyParts[0];
        string tab = keyParts[1];
        string function = string.Empty;

        if(keyParts.Count() == 3)
        {
            function = keyParts[2];
        }

        // parent is used twice: as the pGuis key here and, below, as the GameObject name that
        // content parents must match. A key missing from pGuis makes the indexer throw before
        // anything is hidden.
        GameObject tmpGUIWindow = DDOL.pInitGame.pGuis[parent];

        // FindGameObjectsWithTag returns only active objects across the whole scene, so content
        // that is already hidden is skipped, and the parent-name test is what restricts the hiding
        // to this tab group.
        GameObject[] tabContent = GameObject.FindGameObjectsWithTag("ToggleableContent");

        tabContent.ForEach( tmpContent =>
        {
            if(tmpContent.transform.parent.name == parent)
            {
                
                tmpContent.SetActive(false);
            }
            
        });
        
        //switch tab view
        tmpGUIWindow.transform.Find(tab).gameObject.SetActive(true);
        //toggle active state for tab buttons
        RENROFENButton[] tabButtons = param.transform.parent.GetComponentsInChildren<RENROFENButton>();
        // Every sibling under the pressed button's parent that isn't INACTIVE goes back to ACTIVE,
        // the pressed button included. This has to run before it is set to SELECTED, or the reset
        // would clear the selection.
        tabButtons.ForEach( (tmpBtn) =>
        {
            if(tmpBtn.pBtnState != BtnState.INACTIVE)
            {
                tmpBtn.ToggleBtnState(BtnState.ACTIVE);
            }
        });
        //toggle selected state so it stays until another tab is clicked
        param.ToggleBtnState(BtnState.SELECTED);

        // GetMethod finds only a public method with that exact name on EventTable. It is invoked
        // with the button as its single argument.
        if(function != string.Empty)
        {
            Type thisType = typeof(EventTable);
            System.Reflection.MethodInfo MethInfo = thisType.GetMethod(function);

            if(MethInfo != null)
            {
                // A wrong parameter list, or an exception inside the callback (which arrives
                // wrapped by Invoke), is only logged, so the tab switch already done above stays
                // in place.
                try
                {
                    object[] parameters = new object[] { param }; // set parameters for callbackfunction
                    MethInfo.Invoke(this, parameters);
                }
                catch (Exception e)
                {
                    Debug.LogError("Can't evoke Method " + function + " - " + e.ToString());
                }
            }
        }

        // Arrow handling runs last, after the new content and button states are set, and only
        // while the user's tutorial is active.
        if(DDOL.pUser.pTutorial_active)
        {
            DDOL.pTutHandler.HandleArrows();
        }
	}

	/// <summary>
	/// The key has the form "maintab-parent-tab[-function]". For example, "win-sub-tab2" shows
	/// pGuis["win"].Find("sub").Find("tab2"), and a fourth part names the callback.
	/// </summary>
	public void ToggleSubTab(RENROFENButton param)
	{
        List<string> keyParts = param.pBtnOriginalKey.Split('-').ToList();
        string maintab = keyParts[0];
        string parent = keyParts[1];
        string tab = keyParts[2];
        string function = string.Empty;

        if(keyParts.Count() == 4)
        {
            function = keyParts[3];
        }

        GameObject tmpGUIWindow = DDOL.pInitGame.pGuis[maintab];
        // Transform.Find searches direct children only and returns null when "parent" is missing,
        // so the later subTab.Find would throw.
        Transform subTab = tmpGUIWindow.transform.Find(parent);
       
        GameObject[] tabContent = GameObject.FindGameObjectsWithTag("ToggleableContent");

        tabContent.ForEach( tmpContent =>
        {
            // Only the parent's name is compared, so active content under any object with that
            // name anywhere in the scene is hidden, not just inside this window.
            if(tmpContent.transform.parent.name == parent)
            {
                tmpContent.SetActive(false);
            }
        });


        //switch tab view
        subTab.Find(tab).gameObject.SetActive(true);
        //toggle active state for tab buttons
        RENROFENButton[] tabButtons = param.transform.parent.GetComponentsInChildren<RENROFENButton>();
        tabButtons.ForEach( (tmpBtn) =>
        {
            if(tmpBtn.pBtnState != BtnState.INACTIVE)
            {
                tmpBtn.ToggleBtnState(BtnState.ACTIVE);
            }
                
        });
        //toggle selected state so it stays until another tab is clicked
        param.ToggleBtnState(BtnState.SELECTED);

        if(function != string.Empty)
        {
            Type thisType = typeof(EventTable);
            System.Reflection.MethodInfo MethInfo = thisType.GetMethod(function);

            if(MethInfo != null)
            {
                try
                {
                    object[] parameters = new object[] { param }; // set parameters for callbackfunction
                    MethInfo.Invoke(this, parameters);
                }
                catch (Exception e)
                {
                    Debug.LogError("Can't evoke Method " + function + " - " + e.ToString());
                }
            }
        }

        if(DDOL.pUser.pTutorial_active)
        {
            DDOL.pTutHandler.HandleArrows();
        }
	}

	/// <summary>
	/// Same key layout as ToggleSubTab, but the sub-tab parent is looked up under the window's
	/// direct child "scroll_view".
	/// </summary>
	public void ToggleTabScrollView(RENROFENButton param)
	{
        List<string> keyParts = param.pBtnOriginalKey.Split('-').ToList();
        string maintab = keyParts[0];
        string parent = keyParts[1];
        string tab = keyParts[2];
        string function = string.Empty;

        if(keyParts.Count() == 4)
        {
            function = keyParts[3];
        }

        GameObject tmpGUIWindow = DDOL.pInitGame.pGuis[maintab];
        Transform scrollView = tmpGUIWindow.transform.Find("scroll_view");
        Transform subTab = scrollView.Find(parent);
       
        GameObject[] tabContent = GameObject.FindGameObjectsWithTag("ToggleableContent");

        tabContent.ForEach( tmpContent =>
        {
            if(tmpContent.transform.parent.name == parent)
            {
                tmpContent.SetActive(false);
            }
        });


        //switch tab view
        subTab.Find(tab).gameObject.SetActive(true);
        //toggle active state for tab buttons
        RENROFENButton[] tabButtons = param.transform.parent.GetComponentsInChildren<RENROFENButton>();
        tabButtons.ForEach( (tmpBtn) =>
        {
            if(tmpBtn.pBtnState != BtnState.INACTIVE)
            {
                tmpBtn.ToggleBtnState(BtnState.ACTIVE);
            }
                
        });
        //toggle selected state so it stays until another tab is clicked
        param.ToggleBtnState(BtnState.SELECTED);

        if(function != string.Empty)
        {
            Type thisType = typeof(EventTable);
            System.Reflection.MethodInfo MethInfo = thisType.GetMethod(function);

            if(MethInfo != null)
            {
                try
                {
                    object[] parameters = new object[] { param }; // set parameters for callbackfunction
                    MethInfo.Invoke(this, parameters);
                }
                catch (Exception e)
                {
                    Debug.LogError("Can't evoke Method " + function + " - " + e.ToString());
                }
            }
        }

        if(DDOL.pUser.pTutorial_active)
        {
            DDOL.pTutHandler.HandleArrows();
        }
	}

	#endregion

	#region Key Differences
    
	/*
	* ToggleWindow				to display a window and close the currently active one
	* CloseWindow				to close a window without displaying another window
    */
    
	#endregion
	
	#region ToggleWindow
    
	public void ToggleWindow(RENROFENButton param, object[] additional)
    {
        // In the phone scene the satisfaction submenu and phone stats bar are tweened back out
        // before a window opens.
        if(DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
        {
            // The tween sits on the parent of SatisfactionMenu, and PlayReverse runs it from its
            // current state back toward its start.
            GameObject satisfactionSubMenu = DDOL.pGUIIndependent.SatisfactionMenu.transform.parent.gameObject;
            TweenPosition tweenPos = satisfactionSubMenu.GetComponent<TweenPosition>();
            tweenPos.PlayReverse();

            GameObject statsBar = DDOL.pGUIIndependent.TopBar_phone;
            TweenAlpha tweenAlpha = statsBar.GetComponent<TweenAlpha>();
            tweenAlpha.PlayReverse();
        }

		//show the RENROFENIdle GUI
        DDOL.pGUIDependent.IdleWindow.SetActive(true);
        // The idle window is shown and centred at the local origin before the target window is
        // known. ShowGUIWindow repeats this unless it decides to close all windows.
        DDOL.pGUIDependent.IdleWindow.transform.localPosition = new Vector2(0, 0);
        
		// disable colliders on top menu buttons

		param.ToggleBtnState(BtnState.DISABLED_COLLIDER);

        // The button's colliders are disabled first, and it is then recorded in pIdleBtns.
        DDOL.pGUIIndependent.pIdleBtns.Add(param);

        // additional[0] is the window key; an empty array throws here. An already loaded window is
        // shown at once, and any other key is passed with the button to the GUI cache to load.
        string window = additional[0].ToString();

        if(DDOL.pInitGame.pGuis.ContainsKey(window))
        {
            ShowGUIWindow(param, DDOL.pInitGame.pGuis[window]);
        }
        else
        {
            DDOL.pGUICache.LoadWindowAsset(param, window);
        }
    }

	/// <summary>
	/// param may be null, meaning no button opened the window. In that case closeAllWindows is set
	/// and all button-specific steps are skipped. window is dereferenced right away, so it must be
	/// non-null.
	/// </summary>
	public void ShowGUIWindow(RENROFENButton param, GameObject window)
	{
		// A "_loading" child, if the window has one, is switched on before any populating method
		// runs.
		Transform loadingScreen = window.transform.Find("_loading");
		
		if (null != loadingScreen)
		{
			loadingScreen.gameObject.SetActive(true);
		}

		// When the inbox is visible, its message type is cleared and its colliders are re-enabled
		// before another window takes over.
		if(DDOL.pGUIDependent.IsWindowVisible("GUIWindow_inbox"))
		{
			DDOL.pInitGame.pGuis["GUIWindow_inbox"].GetComponent<Inbox>().pMessageType = string.Empty;
			DDOL.pInitGame.pGuis["GUIWindow_inbox"].GetComponent<Inbox>().EnableColliders();
		}
		
		Transform tutorialArrow = null;
		
		// The tutorial arrow is looked up only under an active button and is hidden once that
		// button has been used.
		if(param != null && param.gameObject.activeSelf)
		{
			tutorialArrow = param.transform.Find("tutorial_arrow");
		}

		if(tutorialArrow != null)
		{
			tutorialArrow.gameObject.SetActive(false);
		}

		if(window.name == "GUIWindow_network_technologyinfo")
		{
			DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().ResetButtonStates();
		}

		if(window.name != "GUIWindow_quest")
		{
			// Another window takes the quest menu's place: a raised quest menu in the phone scene
			// is pushed off-screen and the phone quest button moved back.
			if(DDOL.pGUIIndependent.QuestMenu.transform.localPosition.y > 0 && DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
			{
				DDOL.pGUIIndependent.QuestMenu.transform.localPosition = new Vector2(0, -2000);
                DDOL.pGUIIndependent.QuestButton_phone.transform.localPosition = new Vector2(44, 110);
			}
		}

		// closeAllWindows controls whether the idle window is shown again below. It becomes true
		// when a CloseOpenWindows button is pressed for a window that is already active, which
		// turns the press into a close, or when there is no active button.
		bool closeAllWindows = false;

		if(param != null && param.gameObject.activeSelf)
		{
			if(param.CloseOpenWindows)
			{
				if(window.activeSelf)
				{
					// Pressing the button for an open window passes that window as the first
					// argument, the same call CloseWindow makes for a single window.
					closeAllWindows = true;
					DDOL.pGUIDependent.ResetGUIWindows(window, true, null);
				}
                else
				{
					// The target is deactivated while ResetGUIWindows runs with it as the third
					// argument and reactivated only afterwards, so the reset pass sees it as
					// inactive.
					window.SetActive(false);
					DDOL.pGUIDependent.ResetGUIWindows(null, false, window);
                    window.SetActive(true);
					
					if(param != null && param.tag == "GUI_btn")
					{
						param.ToggleBtnState(BtnState.SELECTED);
					}
				}
			}
			else
			{
				// Buttons that leave other windows open still do a reset for the quest button, or
				// for any window whose name contains "GUIWindow_building_info" (the prestige
				// variant too) while the buildings menu isn't visible.
				if(param.pBtnOriginalKey == "btn_quest" || (window.gameObject.name.IndexOf("GUIWindow_building_info") > -1 && !DDOL.pGUIDependent.IsWindowVisible("GUIWindow_buildingsmenu")))
				{
					window.SetActive(false);
					DDOL.pGUIDependent.ResetGUIWindows(null, false, window);
				}

				// The two building-info windows exclude each other: opening one resets the other
				// if it is visible.
				if(window.gameObject.name == "GUIWindow_building_info" && DDOL.pGUIDependent.IsWindowVisible("GUIWindow_building_info_prestige"))
				{
					DDOL.pGUIDependent.ResetGUIWindows(DDOL.pInitGame.pGuis["GUIWindow_building_info_prestige"], false, null);
				}
				else if(window.gameObject.name == "GUIWindow_building_info_prestige" && DDOL.pGUIDependent.IsWindowVisible("GUIWindow_building_info"))
				{
					DDOL.pGUIDependent.ResetGUIWindows(DDOL.pInitGame.pGuis["GUIWindow_building_info"], false, null);
				}

				window.SetActive(true);

				if(param.tag == "GUI_btn")
				{
					param.ToggleBtnState(BtnState.SELECTED);
				}
			}
		}
		else
		{
			closeAllWindows = true;
		}
        
		if(GameObject.FindGameObjectsWithTag("Slot").Length > 0)
		{
            // Object.Destroy takes effect at the end of the frame, so the destroyed slots can
            // still be found by tag until then.
            GameObject[] deleteSlots = GameObject.FindGameObjectsWithTag("Slot");
			deleteSlots.ForEach( tmpSlot =>
            {
                UnityEngine.Object.Destroy(tmpSlot);
            });
		}

		if(!closeAllWindows)
		{
            DDOL.pGUIDependent.IdleWindow.SetActive(true);
            DDOL.pGUIDependent.IdleWindow.transform.localPosition = new Vector2(0, 0);
        }
		
		Type thisType = typeof(EventTable);
		System.Reflection.MethodInfo MethInfo = null;
		if(window != null)
		{
			if(param != null)
			{
				// When both button entries are empty, the window's own name picks the method; for
				// example, "GUIWindow_userinfo" maps to GUIWindow_userinfo below. Otherwise the
				// name comes from interface_function_to_call.
				if(param.pAdditionalData["interface_to_toggle"] == string.Empty && param.pAdditionalData["interface_function_to_call"] == string.Empty)
				{
					MethInfo = thisType.GetMethod(window.name);
				}
				else
				{
					MethInfo = thisType.GetMethod(param.pAdditionalData["interface_function_to_call"]);
				}
			}
			else
			{
				MethInfo = thisType.GetMethod(window.name);
			}

			JToken jsonToken = null;

			// The populating method gets (window, param) and runs only if the window ended up
			// active. A JToken return value feeds the labels, while a void method yields null,
			// which makes the labels read from world data.
			if(MethInfo != null && window.activeSelf)
			{
				object[] parameters = new object[] { window, param }; // set parameters for callbackfunction
				jsonToken = MethInfo.Invoke(this, parameters) as JToken;
			}
            
			// Windows without a populating method are positioned here, and the populating methods
			// below position their own windows. A found method on an inactive window does neither.
			if(MethInfo == null)
			{
				DDOL.pGUIDependent.PositionGUIWindow(window);	
			}
			
            UpdateUILabels(window, jsonToken);
			
			// making sure the other window's buttons are active again
            GameObject[] GUIBTNs = GameObject.FindGameObjectsWithTag("GUI_btn");
			// All active GUI buttons that aren't INACTIVE return to ACTIVE, including param. That
			// is why param is set to SELECTED again after this loop.
			GUIBTNs.ForEach( GUIBtn =>
			{
				RENROFENButton tmpGUIBtn = GUIBtn.GetComponent<RENROFENButton>();
				
				if(tmpGUIBtn != null)
				{
					if(GUIBtn.activeSelf && tmpGUIBtn.pBtnState != BtnState.INACTIVE)
					{
						tmpGUIBtn.ToggleBtnState(BtnState.ACTIVE);
					}
				}
			});
		}

		//toggle selected state so it stays until another tab is clicked
		if(param != null && param.tag.Equals("GUI_btn"))
		{
			param.ToggleBtnState(BtnState.SELECTED);
		}
	}

    /// <summary>
    /// Runs only for a visible window. A label whose original value starts with "$." is bound to
    /// data. With o null, "$.stats.money" reads worldData["stats"]["money"]; with o given,
    /// "$.money" reads o["money"].
    /// </summary>
    public void UpdateUILabels(GameObject window, JToken o)
    {
        // windowData lives outside the lambda and is reset to null for each label in the
        // world-data branch, so an unknown first key can't reuse the previous label's data.
        JToken windowData = null;

	    // check if selected, if so update labels according to world data
	    if(DDOL.pGUIDependent.IsWindowVisible(window.name))
	    {
            LocalizedLabel[] localizedLabels = window.transform.GetComponentsInChildren<LocalizedLabel>();
            localizedLabels.ForEach( tmp_lbl =>
            {
                if(tmp_lbl.pOriginalLabelValue.IndexOf("$.") == 0)
                {
                    List<string> valueKeys = tmp_lbl.pOriginalLabelValue.Split('.').ToList();
                    // This drops the empty piece before the first dot: "$.stats.money" splits into
                    // "$", "stats", "money".
                    valueKeys.RemoveAt(0);

                    if(o == null)
                    {
                        windowData = null;
                        if(DDOL.pWorld.worldData.ContainsKey(valueKeys[0]))
                        {
                            windowData = DDOL.pWorld.worldData[valueKeys[0]] as JToken;
                            valueKeys.RemoveAt(0);
                        }
                    }
                    else
                    {
                        windowData = o;
                    }
                    
                    if(windowData != null)
                    {
                        string labelText = GetTokensForToggleWindow(windowData, valueKeys);

                        float parsedValue;

                        // Numeric text is rounded to a whole number and formatted with no
                        // decimals, so "1234.6" becomes 1235. Math.Round rounds halves to even, so
                        // 2.5 gives 2. A missing path returns an empty string, which fails the
                        // parse and clears the label.
                        if(float.TryParse(labelText, out parsedValue))
                        {
                            double labelValue = Math.Round(double.Parse(labelText));
                            labelText = DDOL.number_format(labelValue.ToString(), 0);
                        }

                        tmp_lbl.gameObject.GetComponent<UILabel>().text = labelText;
                    }
                }
            });
        }
    }

	/// <summary>
	/// Walks one key per call and removes it from the caller's list. It returns the text of the
	/// first JValue reached, which may be a JSON null, or an empty string when a key is absent.
	/// </summary>
	private string GetTokensForToggleWindow(JToken token, List<string> keys)
	{
		if(null != keys[0] && token[keys[0]] != null)
		{
			if(token[keys[0]].GetType() == typeof(JValue))
			{
				return token[keys[0]].ToString();
			}
            
			JToken tmpToken = token[keys[0]];
			keys.RemoveAt(0);
			return GetTokensForToggleWindow(tmpToken, keys);
		}
		else
		{
			return string.Empty;
		}
	}

	#endregion

	#region CloseWindow

	/// <summary>
	/// With pInitGame set, additional[0] names the window to close. With pInitGame null, this only
	/// dismisses DDOL.eolWindow and stores the current UTC time under a PlayerPrefs key.
	/// </summary>
	public void CloseWindow(RENROFENButton param, params object[] additional)
	{
        if(DDOL.pInitGame != null)
        {
            // An unknown key skips every closing step, but assets are still unloaded below.
            if(DDOL.pInitGame.pGuis.ContainsKey(additional[0].ToString()))
            {
                GameObject window = DDOL.pInitGame.pGuis[additional[0].ToString()];

                // This is an else-if chain, so at most one companion reset runs per close.
                if(DDOL.pGUIDependent.IsWindowVisible("GUIWindow_technology") && window.name == "GUIWindow_technologyinfo")
                {
                    DDOL.pInitGame.pGuis["GUIWindow_technology"].GetComponent<Technology>().ResetButtonStates();
                }
                else if(DDOL.pGUIDependent.IsWindowVisible("GUIWindow_trading") && window.name == "GUIWindow_offer_window")
                {
                    DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().ResetOfferSlots();
                }
                else if(DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network") && window.name == "GUIWindow_network_technologyinfo")
                {
                    DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().ResetButtonStates();
                }
                else if(window.name == "GUIWindow_inbox")
                {
                    // Closing the inbox rewinds the first TweenAlpha found under the city menu
                    // button and disables it, which stops that highlight from playing.
                    TweenAlpha highlight = DDOL.pGUIIndependent.MainBottomMenu.transform.Find("btn_menu_city").GetComponentInChildren<TweenAlpha>();

                    if(highlight != null)
                    {
                        highlight.ResetToBeginning();
                        highlight.enabled = false;

                    }
                }

                if(param != null)
                {
                    // Buttons are reset to ACTIVE only when the closing button closes all windows
                    // or when the buildings menu is the window being closed.
                    if(param.CloseOpenWindows || window.name == "GUIWindow_buildingsmenu")
                    {
                        GameObject[] GUIBTNs = GameObject.FindGameObjectsWithTag("GUI_btn"); 
                        GUIBTNs.ForEach( GUIBtn =>
                        {
                            RENROFENButton tmpGUIBtn = GUIBtn.GetComponent<RENROFENButton>();
                            if(tmpGUIBtn != null)
                            {
                                if(GUIBtn.activeSelf && tmpGUIBtn.pBtnState != BtnState.INACTIVE)
                                {
                                    tmpGUIBtn.ToggleBtnState(BtnState.ACTIVE);
                                }
                            }
                        });
                    }
                }

                if(GameObject.FindGameObjectsWithTag("Slot") != null)
                {
                    GameObject[] Slots = GameObject.FindGameObjectsWithTag("Slot");
                    Slots.ForEach( tmpSlot =>
                    {
                        UnityEngine.Object.Destroy(tmpSlot);
                    });
                }
                
                // A CloseOpenWindows button resets without naming a window; otherwise the named
                // window is passed, as ShowGUIWindow does for a toggled-off window.
                if(param != null && param.CloseOpenWindows)
                {
                    DDOL.pGUIDependent.ResetGUIWindows(null, true, null);
                }
                else
                {
                    DDOL.pGUIDependent.ResetGUIWindows(window, true, null);
                }

                if(DDOL.pUser.pTutorial_active)
                {
                    DDOL.pTutHandler.HandleArrows();
                }
            }
        
            // Resources.UnloadUnusedAssets is asynchronous and releases assets that are no longer
            // referenced once the windows are reset.
            Resources.UnloadUnusedAssets();
        }
        else
        {
            // The "o" format writes a round-trip timestamp string, so the stored value can later
            // be parsed back exactly.
            PlayerPrefs.SetString("eol_warning_last_display", DateTime.UtcNow.ToString("o"));
            GameObject tmpWindow = DDOL.eolWindow;
            // The field is cleared before the object is destroyed, so code that checks
            // DDOL.eolWindow sees null instead of a destroyed object.
            DDOL.eolWindow = null;
            tmpWindow.SetActive(false);
            UnityEngine.Object.Destroy(tmpWindow);
        }


	}

	#endregion

    #region GUIWindow Userinfo
    
    /// <summary>
    /// Reached by name from ShowGUIWindow. It returns void, so the window's "$." labels fall back
    /// to world data.
    /// </summary>
    public void GUIWindow_userinfo(GameObject GUIWindow, RENROFENButton triggerButton)
    {
        if(GUIWindow.activeSelf)
        {
            GUIWindow.transform.Find("sprite_profile_image").GetComponent<UISprite>().spriteName = DDOL.pUser.pUserProfileImage;
            DDOL.pGUIDependent.PositionGUIWindow(GUIWindow);
        }
    }
    #endregion

    #region GUIWindow Invite to Network

    /// <summary>
    /// Copies the target user_id from the button that opened the window onto the window's own
    /// invite button, so the invite acts on that user.
    /// </summary>
    public void GUIWindow_network_invite(GameObject GUIWindow, RENROFENButton triggerButton)
    {
        if(GUIWindow.activeSelf)
        {
            string userId = triggerButton.pAdditionalData["user_id"];

            GUIWindow.transform.Find("inviteBtn").GetComponentInChildren<RENROFENButton>().pAdditionalData["user_id"] = userId;

            DDOL.pGUIDependent.PositionGUIWindow(GUIWindow);
        }
    }

    #endregion

    /// <summary>
    /// Fetching is asynchronous: only the request is sent here, and UpdateOthersProfile fills and
    /// positions the window when the response arrives. The window and trigger button are passed
    /// through to that callback.
    /// </summary>
    public void GUIWindow_others_profile(GameObject GUIWindow, RENROFENButton triggerButton)
    {
        if(GUIWindow.activeSelf)
        {
            string world_id = triggerButton.pAdditionalData["user_id"];
            string world_token = triggerButton.pAdditionalData["user_token"];
            string screen_name = triggerButton.pAdditionalData["user_name"];
            // pPostForm is a shared field, so it is cleared first to keep fields from an earlier
            // request out of this one.
            pPostForm.Clear();
            pPostForm["world_id"] = world_id;
            pPostForm["token"] = world_token;
            pPostForm["screen_name"] = screen_name;

            serverConnect.RegisterCall("/their/get_profile", "POST", "UpdateOthersProfile", pPostForm, null, string.Empty, new object[]{GUIWindow, triggerButton});
        }
    }

    public void UpdateOthersProfile(string userResult, params object[] additional)
    {
        GameObject GUIWindow = additional[0] as GameObject;

        // Nothing is drawn if the window was closed before the response arrived.
        if(GUIWindow.activeSelf)
        {
            JToken user = JToken.Parse(userResult);
            // The page index is stored inside the response JSON and saved in world data, which is
            // where ToggleOthersCity reads and updates it.
            user["index"] = 0;
            DDOL.pWorld.worldData["otherUserData"] = user;

            Transform staticData = GUIWindow.transform.Find("static_data");
            staticData.Find("user_name").GetComponent<UILabel>().text = user["player"]["screen_name"].ToString();
            // The rank shown comes from the first world only, while the total score sums all
            // worlds: 1200 and 800 give "2000" before formatting.
            staticData.Find("user_rank").GetComponent<UILabel>().text = user["worlds"][0]["score"]["rank"].ToString();

            double total_score = 0;

            user["worlds"].ForEach( tmpWorld =>
            {
                total_score += double.Parse(tmpWorld["score"]["total_score"].ToString());
            });

            staticData.Find("user_total_score").GetComponent<UILabel>().text = DDOL.number_format(total_score.ToString(), 0);

            Transform pagination = GUIWindow.transform.Find("_pagination");
            pagination.Find("current_page").GetComponent<UILabel>().text = "1";
            // One page per world, starting at page 1 to match index 0.
            pagination.Find("total_pages").GetComponent<UILabel>().text = user["worlds"].Count().ToString();

            // The opening button is neither "next" nor "prev", so ToggleOthersCity draws world 0
            // unconditionally.
            ToggleOthersCity(additional[1] as RENROFENButton);

            DDOL.pGUIDependent.PositionGUIWindow(GUIWindow);
        }
    }

    /// <summary>
    /// Pages through the worlds in "otherUserData", clamping at both ends. With 3 worlds and index
    /// 2, "next" leaves the index at 2, and the redraw is skipped because nothing changed.
    /// </summary>
    public void ToggleOthersCity(RENROFENButton triggerButton)
    {
        GameObject GUIWindow = DDOL.pInitGame.pGuis["GUIWindow_others_profile"];
        JToken user = DDOL.pWorld.worldData["otherUserData"] as JToken;
        
        int initIndex = int.Parse(user["index"].ToString());
        int index = initIndex;
                        
        int worldCount = user["worlds"].Count();
        
        Transform pagination = GUIWindow.transform.Find("_pagination");

        if((triggerButton.pLabelKey == "next" || triggerButton.name == "next") && index < (worldCount - 1))
        {
            index++;
        }
        else if((triggerButton.pLabelKey == "prev" || triggerButton.name == "prev") && index > 0)
        {
            index--;
        }
        
        user["index"] = index;
        
        // The skip for an unchanged index applies only when pLabelKey is "next" or "prev". Any
        // other button always redraws the current page.
        if(index != initIndex || (triggerButton.pLabelKey != "next" && triggerButton.pLabelKey != "prev"))
        { 
            pagination.Find("current_page").GetComponent<UILabel>().text = (index + 1).ToString();

            JToken world = user["worlds"][index];
            Transform city_wrapper = GUIWindow.transform.Find("city_wrapper");

            // The trade balance is in_trades minus out_trades, shown unformatted: 12 and 5 give
            // "7".
            double in_trades = double.Parse(world["in_trades"].ToString());
            double out_trades = double.Parse(world["out_trades"].ToString());
            
            city_wrapper.Find("sprite_profile_image").GetComponent<UISprite>().spriteName = DDOL.pUser.GetProfileImage("id", world.SelectToken("profile_image_id").ToString(), "profileImage");
            city_wrapper.Find("user_title").GetComponent<UILabel>().text = DDOL.pUser.GetTitle("id", world.SelectToken("title_id").ToString(), "title");
            city_wrapper.Find("user_cityname").GetComponent<UILabel>().text = world["world_name"].ToString();
			
			// A world with no network serialises its syndicate value to an empty string, which is
			// shown as "-".
			if(world["syndicate"].ToString().Trim() != string.Empty)
			{
				city_wrapper.Find("user_network").GetComponent<UILabel>().text = world["syndicate"]["screen_name"].ToString().Trim();
			}
			else
			{
				city_wrapper.Find("user_network").GetComponent<UILabel>().text = "-";
			}

            GUIWindow.transform.Find("static_data").Find("user_score").GetComponent<UILabel>().text = DDOL.number_format(world["score"]["total_score"].ToString(), 0);

            city_wrapper.Find("user_satisfaction").GetComponent<UILabel>().text = DDOL.number_format(world["satisfaction"].ToString(), 0);
            city_wrapper.Find("user_population").GetComponent<UILabel>().text = DDOL.number_format(world["citizens"].ToString(), 0);
            city_wrapper.Find("user_tp").GetComponent<UILabel>().text = DDOL.number_format(world["tp"].ToString(), 0);

            city_wrapper.Find("user_production").GetComponent<UILabel>().text = DDOL.number_format(world["energy_balance"]["in"].ToString(), 0);
            city_wrapper.Find("user_consumption").GetComponent<UILabel>().text = DDOL.number_format(world["energy_balance"]["out"].ToString(), 0);

            city_wrapper.Find("user_trade_balance").GetComponent<UILabel>().text = (in_trades - out_trades).ToString();
            city_wrapper.Find("user_income").GetComponent<UILabel>().text = DDOL.number_format(world["income"].ToString(), 0);

            RENROFENButton Achievements_Btn = GUIWindow.transform.Find("Achievements_Btn").GetComponentInChildren<RENROFENButton>();
            Achievements_Btn.pAdditionalData["user_id"] = world["id"].ToString();
            Achievements_Btn.pAdditionalData["user_token"] = world["token"].ToString();
            Achievements_Btn.pAdditionalData["user_name"] = user["player"]["screen_name"].ToString();


            // Both buttons are reactivated before each redraw, so hiding done for the previous
            // page doesn't carry over.
            GUIWindow.transform.Find("SendMsg_Btn").gameObject.SetActive(true);
            GUIWindow.transform.Find("Invite_Btn").gameObject.SetActive(true);

            RENROFENButton Invite_Btn = GUIWindow.transform.Find("Invite_Btn").GetComponentInChildren<RENROFENButton>();
            Invite_Btn.pAdditionalData["user_id"] = world["id"].ToString();
            Invite_Btn.pAdditionalData["user_token"] = world["token"].ToString();
            Invite_Btn.pAdditionalData["user_name"] = user["player"]["screen_name"].ToString();
            
            RENROFENButton SendMsg_Btn = GUIWindow.transform.Find("SendMsg_Btn").GetComponentInChildren<RENROFENButton>();
            SendMsg_Btn.pAdditionalData["user_name"] = user["player"]["screen_name"].ToString();

            // With no network, only Invite stays visible. In another network, Invite stays visible
            // but inactive and SendMsg is hidden. In the user's own network, Invite is hidden and
            // SendMsg remains.
            if(world["syndicate"] != null && world["syndicate"].ToString() != string.Empty)
            {
                Invite_Btn.ToggleBtnState(BtnState.INACTIVE);
                if(world["syndicate"]["id"].ToString() == DDOL.pUser.pUserStats["syndicate_id"].ToString())
                { 
                    GUIWindow.transform.Find("Invite_Btn").gameObject.SetActive(false);
                }
                else
                {
                    GUIWindow.transform.Find("SendMsg_Btn").gameObject.SetActive(false);
                }
            }
            else
            {
                GUIWindow.transform.Find("SendMsg_Btn").gameObject.SetActive(false);
            }
            
            // The Visit button carries the shown world's id and token and the player's screen
            // name, like the Achievements and Invite buttons.
            RENROFENButton Visit_Btn = GUIWindow.transform.Find("Visit_Btn").GetComponentInChildren<RENROFENButton>();
            Visit_Btn.pAdditionalData["user_id"] = world["id"].ToString();
            Visit_Btn.pAdditionalData["user_token"] = world["token"].ToString();
            Visit_Btn.pAdditionalData["user_name"] = user["player"]["screen_name"].ToString();
        }
    }
}
