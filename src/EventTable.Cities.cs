/*
 * Fills the two city windows from a server city list, and drives creating and switching cities.
 * HandleCityResult receives a batch result whose entry 0 is JSON with a "worlds" array. For the
 * points window it writes per-city score columns and resizes the tooltip frame; for the city
 * overview it fills slots with switch and create buttons. CreateCity checks a name and posts it,
 * and LoadCity answers that with the new sub_id by posting /game/start. LoadCity answers
 * /game/start by storing the world id and reloading the game, and SwitchCity enters that
 * /game/start step directly with the slot index stored on its button. Every request clears and
 * reuses the shared pPostForm dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json.Linq;
using LitJson;
using System.Text.RegularExpressions;

public partial class EventTable
{
	/// <summary>
	/// Server callback for the city list. additional[1] is the request type, additional[2] the
	/// window root, and for "points_info" additional[3..5] are the background, top bar and bottom
	/// bar sprites.
	/// </summary>
	public void HandleCityResult(Dictionary<int, string> result, params object[] additional)
    {
        string requestType = additional[1].ToString();
        Transform parent = additional[2] as Transform;
        // Empty or "false" (any case) results change nothing, so the windows keep whatever they
        // last showed.
        if (result[0] != string.Empty && result[0].ToLower() != "false")
        {
            JToken response = JToken.Parse(result[0]);
            JToken cities = response["worlds"];
            // The number of cities decides which of the six fixed columns or slots are shown and,
            // for the points window, how large the frame becomes.
            int cityCount = cities.Count();
            // The columns are only filled while the points window is visible; a result arriving
            // after it closed changes nothing.
            if (requestType == "points_info" && DDOL.pGUIDependent.IsWindowVisible("GUIWindow_points"))
            {
                Transform col = null;
                JToken city = JToken.Parse("{}");
                // Column i shows cities[i], so unused columns are hidden and cities past the sixth
                // are never shown. Example: 4 cities show columns 01 to 04 and hide 05 and 06.
                for (int i = 0; i < 6; i++)
                {
                    col = parent.Find("col_wrapper_0" + (i + 1));
                    if(i +1 > cityCount)
                    {
                        col.gameObject.SetActive(false);
                    }
                    else
                    {
                        city = cities[i];
                        col.gameObject.SetActive(true);
                        col.Find("lbl_city_name").GetComponent<UILabel>().text = city["world_name"].ToString();
                        // Each score value is passed through number_format with zero decimals.
                        col.Find("lbl_headline_points").GetComponent<UILabel>().text = DDOL.number_format(city["score"]["total_score"].ToString(), 0);
                        col.Find("user_from_citizens").GetComponent<UILabel>().text = DDOL.number_format(city["score"]["from_citizens"].ToString(), 0);
                        col.Find("user_from_technologies").GetComponent<UILabel>().text = DDOL.number_format(city["score"]["from_technologies"].ToString(), 0);
                        col.Find("user_from_achievements").GetComponent<UILabel>().text = DDOL.number_format(city["score"]["from_achievements"].ToString(), 0);
                        col.Find("user_from_bonus").GetComponent<UILabel>().text = DDOL.number_format(city["score"]["from_bonus"].ToString(), 0);
                    }
                }

                // The total row shows the user's overall score from DDOL.pUser, not a sum of the
                // columns above.
                parent.transform.Find("total_wrapper").Find("user_points").GetComponent<UILabel>().text = DDOL.number_format(DDOL.pUser.pUserScore.ToString(), 0);

                //Resize TooltipFrame
                UISprite backgroundSprite = additional[3] as UISprite;
                UISprite topBarSprite = additional[4] as UISprite;
                UISprite bottomBarSprite = additional[5] as UISprite;
                // Frame size by city count: 0 leaves all sizes unchanged, 1 uses the small frame,
                // 2 changes only the height, and 3 to 4 or 5 and more also widen the frame and
                // both bars. Example: 5 cities on a phone give height 410, width 905 and bar width
                // 885; on other scenes 285, 810 and 795.
                if (cityCount > 1)
                {
                    if (DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
                    {
                        backgroundSprite.height = 410;
                    }
                    else
                    {
                        backgroundSprite.height = 285;
                    }
                    if (cityCount >= 3 && cityCount <= 4)
                    {
                        if (DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
                        {
                            backgroundSprite.width = 605;
                            topBarSprite.width = bottomBarSprite.width = 585;
                        }
                        else
                        {
                            backgroundSprite.width = 540;
                            topBarSprite.width = bottomBarSprite.width = 525;
                        }
                    }
                    else if (cityCount > 4)
                    {

                        if (DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
                        {
                            backgroundSprite.width = 905;
                            topBarSprite.width = bottomBarSprite.width = 885;
                        }
                        else
                        {
                            backgroundSprite.width = 810;
                            topBarSprite.width = bottomBarSprite.width = 795;
                        }
                    }

                    // The total row's anchor is told to recompute its position after the frame
                    // changed size.
                    parent.transform.Find("total_wrapper").GetComponent<UIAnchor>().SendMessage("ScreenSizeChanged");

                }
                else if (cityCount == 1)
                {
                    if (DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
                    {
                        backgroundSprite.height = 240;
                        backgroundSprite.width = 310;
                        topBarSprite.width = bottomBarSprite.width = 290;
                    }
                    else
                    {
                        backgroundSprite.height = 175;
                        backgroundSprite.width = 270;
                        topBarSprite.width = bottomBarSprite.width = 255;
                    }
                }

                // Positioning runs after resizing, and on phones the local position is then
                // overridden: 0 to 2 cities go to (265, 40) and 3 to 4 to (125, 50), while with 5
                // or more the position from PositionGUIWindow stays.
                DDOL.pGUIDependent.PositionGUIWindow(parent.gameObject);
                if (DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
                {
                    if (cityCount <= 2)
                    {
                        parent.transform.localPosition = new Vector2(265f, 40f); 
                    }
                    else if (cityCount > 2 && cityCount <= 4)
                    {
                        parent.transform.localPosition = new Vector2(125f, 50f); 
                    }
                }
            }
            else if (requestType == "city_overview" && DDOL.pGUIDependent.IsWindowVisible("GUIWindow_city_overview"))
            {
                // The overview has six slots, town_01 to town_06, under the scroll view's
                // ui_cities node.
                Transform col_wrapper = parent.transform.Find("scroll_view_cities").Find("ui_cities");
                JToken city = JToken.Parse("{}");
                // Key 1 of the batch result is a second reply, compared to the literal "true" to
                // decide whether another city may be created.
                string can_unlock = result[1].ToString();
                // Only the first empty slot can offer the create button; the flag is cleared after
                // use so later empty slots show as locked.
                bool first_req = true;
               
                Transform col = null;
                Transform imgState = null;
                Transform switchButton = null;
                Transform createButton = null;
                UILabel label = null;
                UISprite cityImage = null;


                for (int i = 0; i < 6; i++)
                {
                    col = col_wrapper.Find("town_0" + (i + 1));
                    cityImage = col.Find("_img").GetComponent<UISprite>();
                    imgState = col.Find("_state_img");
                    switchButton = col.Find("btn_switch");
                    createButton = col.Find("btn_create");
                    label = col.transform.Find("_status").GetComponent<UILabel>();

                    // Slots are reused between calls, so each one is reset to hidden state image,
                    // hidden buttons, hidden loader and a white image before its new state is
                    // applied.
                    imgState.gameObject.SetActive(false);
                    switchButton.gameObject.SetActive(false);
                    createButton.gameObject.SetActive(false);
                    col.Find("_loader").gameObject.SetActive(false);
                    cityImage.color = Color.white; 

                    // Example: 2 cities with can_unlock "true" give slot 3 a create button and
                    // grey out slots 4 to 6 with the max-cities label followed by ": 2"; with any
                    // other value slots 3 to 6 are all greyed.
                    if(i + 1 > cityCount)
                    {
                        // handling of locked cities 
                        if(first_req && can_unlock == "true")
                        {
                            createButton.gameObject.SetActive(true);
                            label.text = DDOL.pLocalizedText.GetLocalizedLabel("gui_embassy_city_unlocked");
                            first_req = false;
                        }
                        else
                        {
                            imgState.gameObject.SetActive(true);
                            imgState.GetComponent<UISprite>().spriteName = "building_btn_background_disabled";
                            cityImage.color = Color.gray;
                            label.text = DDOL.pLocalizedText.GetLocalizedLabel("gui_embassy_max_cities") + ": " + cityCount;
                        }
                    }
                    else
                    {
                        city = cities[i];
                        col.Find("_world_name").GetComponent<UILabel>().text = city["world_name"].ToString();
                        // The city whose id matches the user's current world gets the highlight
                        // sprite and no switch button; every other city gets a switch button.
                        if (DDOL.pUser.pUserWorldID == int.Parse(city["id"].ToString()))
                        {
                            imgState.gameObject.SetActive(true);
                            imgState.GetComponent<UISprite>().spriteName = "building_btn_background_mouseover";
                        }
                        else
                        {
                            imgState.gameObject.SetActive(false);
                            switchButton.gameObject.SetActive(true);
                            // The zero-based slot index is stored as the button's sub_id, which
                            // SwitchCity posts unchanged to /game/start. Example: the third city
                            // stores "2".
                            switchButton.GetComponent<RENROFENButton>().pAdditionalData["sub_id"] = i.ToString();
                        }

                        // UpdateLabel
                        if (int.Parse(city["emb_level"].ToString()) > 0)
                        {
                            // An embassy level above 0 is appended directly after the localized
                            // label with no separator; level 0 shows the city-exists text instead.
                            label.text = DDOL.pLocalizedText.GetLocalizedLabel("gui_embassy_current_level") + city["emb_level"].ToString();
                        }
                        else
                        {
                            label.text = DDOL.pLocalizedText.GetLocalizedLabel("gui_embassy_city_exists");
                        }
                    }
                }
                // The scroll view is reset after the slots change, and then the window is
                // positioned.
                parent.Find("scroll_view_cities").GetComponent<UIScrollView>().ResetPosition();
                DDOL.pGUIDependent.PositionGUIWindow(parent.gameObject);
            }
        }
    }

    /// <summary>
    /// Reads the name from the city-create window's input and shows an error unless it passes three
    /// checks in order: at least 5 characters, at most 50, then the pattern.
    /// </summary>
    public void CreateCity(RENROFENButton triggerButton)
    {
        string originalName = DDOL.pInitGame.pGuis["GUIWindow_city_create"].GetComponentInChildren<UIInput>().value;

        // Only a completely empty input gets the missing-field error; input of just spaces passes
        // here and then fails the length check after trimming.
        if (originalName != string.Empty)
        {
            Regex nameRegular = new Regex("^[a-zA-Z0-9-_]{2,50}$");
            // Length and pattern are checked on the trimmed name with backspace characters
            // removed, and that name is what gets sent. Example: "  abc12 " passes as "abc12".
            string name = originalName.Trim().Replace("\b", string.Empty);
            // The limit of 5 is stricter than the pattern's minimum of 2, so names of 2 to 4
            // characters get the too-short error before the pattern is tried. Example: "ab1" is
            // too short.
            if (name.Length < 5)
                DDOL.HandleErrors("error_name_too_short_mobile", "error", "error_main_headline");
            else if (name.Length > 50)
                DDOL.HandleErrors("error_name_too_long_mobile", "error", "error_main_headline");
            else if (!nameRegular.IsMatch(name))
                DDOL.HandleErrors("error_name_restr_char_mobile", "error", "error_main_headline");
            else
            {
                // The button is set to IDLE while the request is pending, and LoadCity sets it
                // back to ACTIVE when any reply arrives.
                triggerButton.ToggleBtnState(BtnState.IDLE);
                // pPostForm is shared across the event table, so it is cleared before filling;
                // RegisterCall copies it, so clearing it later does not alter this queued request.
                pPostForm.Clear();
                pPostForm["map_id"] = "1";
                pPostForm["world_name"] = name;
                pPostForm["is_child"] = "1";
                // The reply goes to LoadCity as type "create" together with the button, and
                // LoadCity then chains the /game/start call.
                serverConnect.RegisterCall("/my/create", "POST", "LoadCity", pPostForm, null, string.Empty, new object[] { "create", triggerButton });
            }
        }
        else
        {
            DDOL.HandleErrors("gui_alert_missed_field", "error", "error_main_headline");
        }
    }

    /// <summary>
    /// Switches to the city whose slot index HandleCityResult stored in the button's sub_id, hiding
    /// the cars first; LoadCity handles the reply as type "switch".
    /// </summary>
    public void SwitchCity(RENROFENButton triggerButton)
    {
        string sub_id = triggerButton.pAdditionalData["sub_id"];
        triggerButton.ToggleBtnState(BtnState.IDLE);
        DDOL.pInitGame.pCarHandler.HideCars();
        pPostForm.Clear();
        pPostForm["sub_id"] = sub_id;
        serverConnect.RegisterCall("/game/start", "POST", "LoadCity", pPostForm, null, string.Empty, new object[] { "switch", triggerButton });
    }

    /// <summary>
    /// Callback for both /my/create and /game/start: additional[0] is the request type and
    /// additional[1] is the button that started it.
    /// </summary>
    public void LoadCity(string result, params object[] additional)
    {
        string requestType = additional[0].ToString();
        RENROFENButton triggerButton = additional[1] as RENROFENButton;
        // The button is reactivated before the result is checked, so it becomes usable again after
        // a failure too.
        triggerButton.ToggleBtnState(BtnState.ACTIVE);
        // A "false" or empty result shows the generic error; this includes the "false" that
        // ServerConnection passes when /game/start is answered with 302 or 401.
        if (result.ToLower() != "false" && result != string.Empty)
        {
            JToken response = JToken.Parse(result);
            if (requestType == "create")
            {
                pPostForm.Clear();
                // A created city is entered at once: its sub_id from the reply is posted to
                // /game/start, and that reply returns here as "switch".
                pPostForm["sub_id"] = response["sub_id"].ToString();
                serverConnect.RegisterCall("/game/start", "POST", "LoadCity", pPostForm, null, string.Empty, new object[] { "switch", triggerButton });
            }
            else if (requestType == "switch")
            {
                // The world id is stored on the user, and the create window is closed if it is
                // open. ReloadGame then gets "true" plus the reply's world language and the tag
                // "switchCity".
                int worldID = int.Parse(response["world_id"].ToString());
                DDOL.pUser.pUserWorldID = worldID;
                if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_city_create"))
                {
                    CloseWindow(triggerButton, new object[] { "GUIWindow_city_create" });
                }
                ReloadGame("true", new object[] { response["world_lang"].ToString(), "switchCity" });
            }
        }
        else
        {
            DDOL.HandleErrors("error_main", "error", "error_main_headline");
        }
    }

    
}
