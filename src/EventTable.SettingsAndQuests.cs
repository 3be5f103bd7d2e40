/*
 * Fills the achievement, user-settings, settings and quest windows from JSON in
 * DDOL.pWorld.worldData, and runs the server round trips started by their buttons. Each action
 * method clears the shared pPostForm, fills it from window inputs and calls
 * serverConnect.RegisterCall with a path, the name of a callback method in this class, and an
 * object array that reaches that callback as its additional parameters in the same order. The
 * callbacks treat a result of "true" or a parsed JSON reply as success, then update the cached
 * user and world data and the visible labels. UpdateUserSettings reads the reward_id values that
 * GUIWindow_user_settings stored on the toggle buttons, so the settings window has to be filled
 * before a title or profile image change is sent.
 */
using Aperture;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

public partial class EventTable
{

    //get achievement data from server and apply it to GUI
    public JToken GUIWindow_achievementinfo(GameObject GUIWindow, RENROFENButton triggerButton)
    {
        //query achievement data with id from trigger button

        JToken achievementData = null;

        // Walks every achievement without stopping, so if ids repeat, the last match wins. The
        // trigger button's achievement_id must be in this list, because achievementData is used
        // below without a null check.
        AotSafe.ForEach(DDOL.pWorld.worldData["achievements"] as JToken, delegate(JToken available_achievement)
        {
            // Both sides are strings, so the JSON id is turned into text before it is compared
            // with the stored button data.
            if (triggerButton.pAdditionalData["achievement_id"] == available_achievement.SelectToken("id").ToString())
            {
                achievementData = available_achievement;
            }
        });

        // The category icon name comes from description_str with spaces removed and lowercased.
        // For example, "Trade Master" becomes the sprite "trademaster".
        string ico = achievementData.SelectToken("description_str").ToString();
        GUIWindow.transform.Find("category_icon").GetComponent<UISprite>().spriteName = ico.Replace(" ", string.Empty).ToLower();
        // The localized field is picked by adding the current language code as a suffix, so with
        // pLanguage "en" this reads "title_en". The conditions below use the same scheme.
        GUIWindow.transform.Find("achievement_title").GetComponent<UILabel>().text = achievementData.SelectToken("title_" + DDOL.pLanguage).ToString();

        // condition_line is the 1-based slot counter, shared by the fill loop and the hide loop
        // below. Slots are named condition_01 to condition_05, and max_conditions caps the hide
        // loop at five.
        int condition_line = 1;
        int max_conditions = 5;
        // These defaults fit a full five-condition tablet layout. The hide loop below shifts them
        // for each empty slot.
        float bg_condition_ypos = -90f;
        int bg_height = 250;

        // The phone layout starts the reward block higher and uses a taller background.
        if (DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
        {
            bg_condition_ypos = 0f;
            bg_height = 330;
        }

        JToken condition_data = achievementData.SelectToken("conditions");
        // Each condition fills the next slot in order. Because the slot name is "condition_0" plus
        // the counter, the naming scheme only covers counters 1 to 9.
        AotSafe.ForEach(condition_data, delegate(JToken condition)
        {
            string conditionIcon = string.Empty;
            // The icon comes from the first keyword found in measure_key, in this order. A key
            // with both "citizen" and "credit" gets ico_members because citizen is tested first.
            // Keys matching none of the keywords fall through to ico_home.
            if (condition.SelectToken("measure_key").ToString().IndexOf("citizen") > -1)
            {
                conditionIcon = "ico_members";
            }
            else if (condition.SelectToken("measure_key").ToString().IndexOf("credit") > -1)
            {
                conditionIcon = "ico_cost";
            }
            else if (condition.SelectToken("measure_key").ToString().IndexOf("satisfaction") > -1)
            {
                conditionIcon = "ico_satisfaction";
            }
            else if (condition.SelectToken("measure_key").ToString().IndexOf("stability") > -1)
            {
                conditionIcon = "ico_energy";
            }
            else if (condition.SelectToken("measure_key").ToString().IndexOf("tech") > -1)
            {
                conditionIcon = "ico_technology";
            }
            else if (condition.SelectToken("measure_key").ToString().IndexOf("trade") > -1)
            {
                conditionIcon = "ico_trade";
            }
            else if (condition.SelectToken("measure_key").ToString().IndexOf("nrg") > -1)
            {
                conditionIcon = "ico_energy";
            }
            else if (condition.SelectToken("measure_key").ToString().IndexOf("syndicate") > -1)
            {
                conditionIcon = "icon_members";
            }
            else
            {
                conditionIcon = "ico_home";
            }

            // The slot is switched on here because an earlier call may have hidden it in the loop
            // below.
            Transform condition_holder = GUIWindow.transform.Find("_conditions").Find("condition_0" + condition_line);
            condition_holder.gameObject.SetActive(true);
            condition_holder.Find("condition_ico").GetComponent<UISprite>().spriteName = conditionIcon;
            condition_holder.Find("condition_text").GetComponent<UILabel>().text = condition.SelectToken("title_" + DDOL.pLanguage).ToString();
            condition_holder.Find("condition_target").GetComponent<UILabel>().text = condition.SelectToken("target_" + DDOL.pLanguage).ToString();

            // After the loop, condition_line points one past the last filled slot. The hide loop
            // starts there.
            condition_line++;
        });

        // Each unused slot is hidden, moves the reward block up and shrinks the background. With
        // two conditions on a tablet, slots 3 to 5 are hidden, giving y -90+90=0 and height
        // 250-90=160. On a phone the same case gives y 105 and height 225.
        while (condition_line <= max_conditions)
        {
            GUIWindow.transform.Find("_conditions").Find("condition_0" + condition_line).gameObject.SetActive(false);
            if (DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
            {
                bg_condition_ypos += 35f;
                bg_height -= 35;
            }
            else
            {
                bg_condition_ypos += 30f;
                bg_height -= 30;
            }

            condition_line++;
        }

        Transform reward_data = GUIWindow.transform.Find("reward");

        // Only the y position depends on the condition count. The x offset is fixed per device: 0
        // on phone, -164 otherwise.
        if (DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
        {
            reward_data.localPosition = new Vector2(0, bg_condition_ypos);
        }
        else
        {
            reward_data.localPosition = new Vector2(-164, bg_condition_ypos);
        }
        GUIWindow.transform.Find("inner").GetComponent<UISprite>().height = bg_height;

        string rewardIco = string.Empty;
        string rewardText = string.Empty;
        string rewardType = string.Empty;

        // reward_table picks how the reward is shown: "none" means points, "titles" a title name,
        // "buildings_available" a building. Any other value leaves icon and texts empty.
        string rewardTable = achievementData.SelectToken("reward_table").ToString();
        if (rewardTable == "none")
        {
            // int.Parse needs both point fields to hold integer text, otherwise it throws a
            // FormatException.
            int pp_reward = int.Parse(achievementData.SelectToken("reward_pp").ToString()); //prestige points
            int bp_reward = int.Parse(achievementData.SelectToken("reward_bp").ToString()); //bonus points

            // Bonus points are shown only when there are no prestige points and some bonus points.
            // So pp=0, bp=50 shows ico_award "50", while pp=0, bp=0 still shows prestige "0".
            if (pp_reward == 0 && bp_reward > 0)
            {
                rewardIco = "ico_award";
                rewardText = DDOL.number_format(bp_reward.ToString(),0);
                rewardType = DDOL.pLocalizedText.GetLocalizedLabel("gui_bonus_points");
            }
            else
            {
                rewardIco = "ico_reward";
                rewardText = DDOL.number_format(pp_reward.ToString(),0);
                rewardType = DDOL.pLocalizedText.GetLocalizedLabel("achievement_headline_prestige");
            }

            
        }
        else if (rewardTable == "titles")
        {
            // For title and building rewards, rewardType stays empty, which blanks the type label.
            rewardText = DDOL.pUser.GetTitle("id", achievementData.SelectToken("reward_id").ToString(), "title");
            rewardIco = "ico_gift";
        }
        else if (rewardTable == "buildings_available")
        {
            // The building is looked up by its buildings_available_id, and its title is used
            // directly as the reward text.
            Building cBuilding = DDOL.pGrid.GetWorldBuilding("buildings_available_id",achievementData.SelectToken("reward_id").ToString());


            rewardText = cBuilding.title;
            rewardIco = "ico_home";
        }

        reward_data.Find("reward_ico").GetComponent<UISprite>().spriteName = rewardIco;
        reward_data.Find("reward_text").GetComponent<UILabel>().text = rewardText;
        reward_data.Find("reward_type_title").GetComponent<UILabel>().text = rewardType;

        // When the inbox is open, the achievement is shown inside it. The idle window is hidden, a
        // fixed offset is used, and the window's own background and close button are switched off.
        // Otherwise it is placed as a normal window and both are switched back on.
        if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_inbox")) //code for notifications
        {
            DDOL.pGUIDependent.IdleWindow.SetActive(false);
            if (DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
            {
                GUIWindow.transform.localPosition = new Vector2(203, 0);
            }
            else
            {
                GUIWindow.transform.localPosition = new Vector2(87, 10);
            }
            GUIWindow.transform.Find("inner").gameObject.SetActive(false);
            GUIWindow.transform.Find("CloseBtn").gameObject.SetActive(false);
        }
        else
        {
            DDOL.pGUIDependent.PositionGUIWindow(GUIWindow);
            GUIWindow.transform.Find("inner").gameObject.SetActive(true);
            GUIWindow.transform.Find("CloseBtn").gameObject.SetActive(true);
        }

        // The matched achievement token is returned to the caller for further use.
        return achievementData;
    }

    public void GUIWindow_user_settings(GameObject GUIWindow, RENROFENButton triggerButton)
    {

        // userRewards lists what the user has unlocked. Its profileimages and titles arrays decide
        // which buttons are enabled below.
        JToken userRewards = DDOL.pWorld.worldData["userRewards"] as JToken;

        //profile image stuff
        RENROFENButton[] profileImages = GUIWindow.transform.Find("wrapper_profile_images").Find("profile_images").GetComponentsInChildren<RENROFENButton>();
        // Each profile image button gets its reward id by looking up an image path built from the
        // button's own name. That id is what UpdateUserSettings later reads from the active toggle
        // in group 2.
        AotSafe.ForEach(profileImages, delegate(RENROFENButton tmpProfileImage)
        {
            tmpProfileImage.pAdditionalData["reward_id"] = DDOL.pUser.GetProfileImage("image_path", ("p0172_" + tmpProfileImage.name + "_100px_v01_mh.jpg"), "id");

            //set allvalid false
            tmpProfileImage.gameObject.GetComponent<UIToggle>().value = false;
            // Every button is first reset to grey, unchecked and non-interactive. Only images
            // found in the user's rewards are re-enabled, so locked images stay grey.
            tmpProfileImage.gameObject.transform.Find("btn_profile_image").GetComponent<UISprite>().color = Color.gray;
            tmpProfileImage.GetComponent<UIToggle>().enabled = false;
            tmpProfileImage.GetComponent<UIButtonScale>().enabled = false;
            AotSafe.ForEach(userRewards["profileimages"], delegate(JToken tmpUserReward)
            {

                if (tmpUserReward["id"].ToString() == tmpProfileImage.pAdditionalData["reward_id"])
                {
                    tmpProfileImage.gameObject.transform.Find("btn_profile_image").GetComponent<UISprite>().color = Color.white;
                    tmpProfileImage.GetComponent<UIToggle>().enabled = true;
                    tmpProfileImage.GetComponent<UIButtonScale>().enabled = true;

                    // Among the unlocked images, only the one matching the current profile image
                    // id is checked.
                    if (tmpProfileImage.pAdditionalData["reward_id"] == DDOL.pUser.pUserProfileImageID)
                    {
                        tmpProfileImage.gameObject.GetComponent<UIToggle>().value = true;
                    }


                }

            });
        });

        //title stuff
        int title_counter = 1;
        // title_slot_name is shared by the loop below and rebuilt for each title.
        string title_slot_name = string.Empty;

        JToken profileTitles = DDOL.pWorld.worldData["profileTitles"] as JToken;
        // Titles fill slots in the order they appear in profileTitles. Each title uses the next
        // counter value even when its slot is missing.
        AotSafe.ForEach(profileTitles, delegate(JToken tmp_title)
        {
            // Counters below 10 get a zero pad, so 3 gives "title_03" and 12 gives "title_12".
            if (title_counter < 10)
            {
                title_slot_name = "title_0" + title_counter;
            }
            else
            {
                title_slot_name = "title_" + title_counter;
            }


            
            Transform titleSlot = GUIWindow.transform.Find("wrapper_title").Find("title").Find(title_slot_name);
            // If the layout has no slot for a counter, that title is skipped, so titles beyond the
            // layout's slots are not shown.
            if (titleSlot != null)
            {
                titleSlot.GetChild(0).Find("title_name").GetComponent<UILabel>().text = tmp_title["title_" + DDOL.pLanguage].ToString();
                // The stored reward id is what UpdateUserSettings reads from the active toggle in
                // group 1 when a title change is sent.
                titleSlot.GetComponentInChildren<RENROFENButton>().pAdditionalData["reward_id"] = tmp_title["id"].ToString();

                //set allvalid false
                titleSlot.GetComponentInChildren<UIToggle>().value = false;
                // As with profile images, each title starts greyed and disabled. It is re-enabled
                // only if the user owns it, and checked only if it is the current title.
                titleSlot.GetChild(0).GetComponentInChildren<UILabel>().color = Color.gray;
                titleSlot.GetComponentInChildren<UIToggle>().enabled = false;
                titleSlot.GetComponentInChildren<UIButtonScale>().enabled = false;
                AotSafe.ForEach(userRewards["titles"], delegate(JToken tmpUserReward)
                {

                    if (tmpUserReward["id"].ToString() == tmp_title["id"].ToString())
                    {
                        titleSlot.GetChild(0).GetComponentInChildren<UILabel>().color = Color.white;
                        titleSlot.GetComponentInChildren<UIToggle>().enabled = true;
                        titleSlot.GetComponentInChildren<UIButtonScale>().enabled = true;

                        if (titleSlot.GetComponentInChildren<RENROFENButton>().pAdditionalData["reward_id"] == DDOL.pUser.pUserTitleID)
                        {
                            titleSlot.GetComponentInChildren<UIToggle>().value = true;
                        }
                    }
                });
            }

            title_counter++;

        });


        DDOL.pGUIDependent.PositionGUIWindow(GUIWindow);
    }

    #region "update user settings"

    /// <summary>
    /// origKey selects which setting is sent. The pPostForm is cleared first because every request
    /// in this class reuses the same form.
    /// </summary>
    public void UpdateUserSettings(RENROFENButton param)
    {

        string origKey = param.pBtnOriginalKey;
        string url_path = string.Empty;
        string new_value = string.Empty;
        string changed_value = string.Empty;
        bool do_call = false;
        this.pPostForm.Clear();

        // The values are read from the cached user settings window, not from the button that was
        // clicked.
        GameObject settingsWindow = DDOL.pInitGame.pGuis["GUIWindow_user_settings"];
        switch (origKey)
        {
            case "cityname":

                changed_value = settingsWindow.transform.Find("wrapper_cityname").GetComponentInChildren<UIInput>().value.Trim();

                // A city name is sent only if it is non-empty after trimming and differs from the
                // current world_name. Otherwise nothing is sent and no message is shown.
                if (changed_value != string.Empty && changed_value != DDOL.pUser.pUserStats["world_name"].ToString())
                {
                    Regex reg = new Regex("^[a-zA-Z0-9-_]{2,50}$");

                    var temp_val = changed_value.Trim();
                    // Backspace characters are removed before the checks. The checks run on
                    // temp_val, but changed_value is what gets posted.
                    temp_val = temp_val.Replace("\b", string.Empty);


                    // The length check runs before the regex, so the real minimum is 5 even though
                    // the pattern allows 2. For example, "ab" reports too short, and "My City"
                    // passes the length check but fails the pattern because of the space.
                    if (temp_val.Length < 5)
                    {
                        DDOL.HandleErrors("error_name_too_short_mobile", "error", "error_main_headline");
                        // This break leaves the switch with do_call still false, so a failed check
                        // shows only the error and sends no request.
                        break;
                    }
                    if (temp_val.Length > 50)
                    {
                        DDOL.HandleErrors("error_name_too_long_mobile", "error", "error_main_headline");
                        break;
                    }

                    if (!reg.IsMatch(temp_val))
                    {
                        DDOL.HandleErrors("error_name_restr_char_mobile", "error", "error_main_headline");
                        break;
                    }
                    
                    do_call = true;
                    new_value = changed_value;
                    url_path = "/my/set_userdata";
                    this.pPostForm["worldname"] = changed_value;
                }
                break;
            // The selected title comes from the active toggle in group 1. If none is active,
            // changed_value stays empty and no call is made.
            case "title":

                //get selected button
                if (UIToggle.GetActiveToggle(1) != null)
                {
                    changed_value = UIToggle.GetActiveToggle(1).GetComponent<RENROFENButton>().pAdditionalData["reward_id"];
                }

                // Picking the title that is already current sends nothing.
                if (changed_value != string.Empty && changed_value != DDOL.pUser.pUserTitleID)
                {
                    do_call = true;
                    new_value = changed_value;
                    url_path = "/my/set_reward";
                    this.pPostForm["title_id"] = changed_value;
                }
                break;
            // Profile images work like titles but use toggle group 2 and post profile_image_id to
            // the same endpoint.
            case "profileimage":
                
                //get selected button
                if (UIToggle.GetActiveToggle(2) != null)
                {
                    changed_value = UIToggle.GetActiveToggle(2).GetComponent<RENROFENButton>().pAdditionalData["reward_id"];
                }

                if (changed_value != string.Empty && changed_value != DDOL.pUser.pUserProfileImageID)
                {
                    do_call = true;
                    new_value = changed_value;
                    url_path = "/my/set_reward";
                    this.pPostForm["profile_image_id"] = changed_value;
                }
                break;
            default:

                break;
        }
        // Only a case that passed all of its checks sets do_call. origKey and new_value are passed
        // on so EvaluateSettingsUpdate knows what changed.
        if (do_call)
        {

            serverConnect.RegisterCall(url_path, "POST", "EvaluateSettingsUpdate", this.pPostForm, null, string.Empty, new object[]{origKey,new_value});
        }

    }

    /// <summary>
    /// additional holds origKey and new_value, in the order UpdateUserSettings registered them.
    /// Success is a case-insensitive "true".
    /// </summary>
    public void EvaluateSettingsUpdate(string result, params object[] additional)
    {
        string origKey = additional[0].ToString();
        string new_value = additional[1].ToString(); 
        if (result.ToLower() == "true")
        {

            switch (origKey)
            {
                case "cityname":

                    // A new city name is written to the satisfaction menu label, the settings
                    // window label and, only if it is open, the user info window. It is also
                    // stored in pUserStats, so later updates compare against the new name.
                    DDOL.pGUIIndependent.SatisfactionMenu.transform.Find("user_cityname").GetComponent<UILabel>().text = new_value;
                    DDOL.pInitGame.pGuis["GUIWindow_user_settings"].transform.Find("wrapper_cityname").Find("lbl_current_cityname").GetComponent<UILabel>().text = new_value;
                    if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_userinfo"))
                        DDOL.pInitGame.pGuis["GUIWindow_userinfo"].transform.Find("user_cityname").GetComponent<UILabel>().text = new_value;
                    DDOL.pUser.pUserStats["world_name"] = new_value;
                    DDOL.HandleErrors("settings_alert_city_changed", "success", string.Empty);
                    break;
                case "title":

                    // For titles, the visible labels and the cached pUserTitleID, pUserTitle and
                    // profile title_id are all updated. No success message is shown in this case.
                    DDOL.pGUIIndependent.SatisfactionMenu.transform.Find("user_title").GetComponent<UILabel>().text = DDOL.pUser.GetTitle("id", new_value, "title");
                    if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_userinfo"))
                        DDOL.pInitGame.pGuis["GUIWindow_userinfo"].transform.Find("user_title").GetComponent<UILabel>().text = DDOL.pUser.GetTitle("id", new_value, "title");
                    DDOL.pUser.pUserTitleID = new_value;
                    DDOL.pUser.pUserTitle = DDOL.pUser.GetTitle("id", new_value, "title");
                    DDOL.pUser.pUserProfile["title_id"] = new_value;

                    break;
                case "profileimage":

                    // The profile image sprite is updated only on a visible user info window. The
                    // cached id, image and profile entry are always updated.
                    if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_userinfo"))
                        DDOL.pInitGame.pGuis["GUIWindow_userinfo"].transform.Find("sprite_profile_image").GetComponent<UISprite>().spriteName = DDOL.pUser.GetProfileImage("id", new_value, "profileImage");
                    DDOL.pUser.pUserProfileImageID = new_value;
                    DDOL.pUser.pUserProfileImage = DDOL.pUser.GetProfileImage("id", new_value, "profileImage");
                    DDOL.pUser.pUserProfile["profile_image_id"] = new_value;

                    break;
                default:
                    break;
            }


        }
        else
        {
            // On failure, a city name runs through the same checks as UpdateUserSettings so a more
            // specific message can be shown. A name that passes them all gets the generic
            // error_main message.
            if (origKey == "cityname")
            {
                Regex reg = new Regex("^[a-zA-Z0-9-_]{2,50}$");
                var temp_val = new_value.Trim();
                temp_val = temp_val.Replace("\b", string.Empty);

                if (temp_val.Length < 5)
                {
                    DDOL.HandleErrors("error_name_too_short_mobile", "error", "error_main_headline");
                }
                else if (temp_val.Length > 50)
                {
                    DDOL.HandleErrors("error_name_too_long_mobile", "error", "error_main_headline");
                }
                else if (!reg.IsMatch(temp_val))
                {
                    DDOL.HandleErrors("error_name_restr_char_mobile", "error", "error_main_headline");
                }
                else
                {
                    DDOL.HandleErrors("error_main", "error", "error_main_headline");
                }
            }
            else
            {
                DDOL.HandleErrors("error_main", "error", "error_main_headline");
            }
        }
    }

    #endregion


    #region "settings view"
    /// <summary>
    /// _going_to_reload makes a second press ignored once a language change has started. The
    /// request is also skipped with no connection or no button. This method never resets the flag.
    /// </summary>
    public void ChangeLanguage(RENROFENButton param)
    {

        if (param != null && !_going_to_reload && serverConnect.pConnection)
        {

            string change_lang = param.pBtnOriginalKey;
            _going_to_reload = true;
            param.ToggleBtnState(BtnState.INACTIVE);
            // All open windows are reset and the button disabled before the request, so no other
            // action can start while the game waits to reload.
            DDOL.pGUIDependent.ResetGUIWindows(null, true, null);

            this.pPostForm.Clear();
            this.pPostForm["lang"] = change_lang;
            DDOL.HandleErrors("gui_alert_wait_till_refresh", "success", "error_main_headline");

            // ReloadGame receives the chosen language and the tag "changedLanguage".
            // EvaluateResetGame calls it with the same argument shape.
            serverConnect.RegisterCall("/my/set_language", "POST", "ReloadGame", this.pPostForm, null, string.Empty, new object[] { change_lang, "changedLanguage" });



        }
    }

    public void ChangePassword(RENROFENButton triggerButton)
    {

        GameObject GUIWindow = DDOL.pInitGame.pGuis["GUIWindow_settings"];
        Transform settings_password = GUIWindow.transform.Find("settings_password");

        string current_password = settings_password.Find("input_passwort_current").GetComponent<UIInput>().value;
        string new_password = settings_password.Find("input_passwort_new").GetComponent<UIInput>().value;
        string new_password_repeat = settings_password.Find("input_passwort_new_repeat").GetComponent<UIInput>().value;

        // The request needs all three fields filled and the new password entered the same way
        // twice. A mismatch shows the same missing-password message as an empty field.
        if (new_password == new_password_repeat && current_password != string.Empty && new_password != string.Empty && new_password_repeat != string.Empty)
        {

            // The button stays disabled until EvaluatePasswordChange turns it back on, which it
            // does whatever the result.
            triggerButton.ToggleBtnState(BtnState.INACTIVE);
            this.pPostForm.Clear();
            this.pPostForm["password"] = new_password;
            this.pPostForm["old_password"] = current_password;
            serverConnect.RegisterCall("/my/set_userdata", "POST", "EvaluatePasswordChange", this.pPostForm, null, string.Empty, new object[]{triggerButton, new_password});
        }
        else
        {

            DDOL.HandleErrors("settings_alert_missing_password", "error", "error_main_headline");
        }
    }
    #endregion

    /// <summary>
    /// The password panel's overlay is shown for a tutorial or floating account. If the panel has
    /// no overlay child, that step is skipped.
    /// </summary>
    public void GUIWindow_settings(GameObject GUIWindow, RENROFENButton triggerButton)
    {


        if(GUIWindow.transform.Find("settings_password").Find("disable_sprite") != null)
        {
            if (DDOL.pUser.pTutorial_active || PlayerPrefs.GetString("floating_account") == "active")
            {
                GUIWindow.transform.Find("settings_password").Find("disable_sprite").gameObject.SetActive(true);
            }
            else
            {
                GUIWindow.transform.Find("settings_password").Find("disable_sprite").gameObject.SetActive(false);
            }
        }
         
        

        // The same condition disables the reset button. This method only ever sets it inactive.
        if (DDOL.pUser.pTutorial_active || PlayerPrefs.GetString("floating_account") == "active")
        {
            GUIWindow.transform.Find("settings_reset").Find("reset_security_btn").Find("reset_security_btn").GetComponent<RENROFENButton>().ToggleBtnState(BtnState.INACTIVE);
        }

        // For a floating account, positioning waits until EvaluateFloatingData has the server's
        // user data. Other accounts are positioned at once.
        if (PlayerPrefs.GetString("floating_account") == "active")
        {
            serverConnect.RegisterCall("/my/get_userdata", "POST", "EvaluateFloatingData", null, null, string.Empty, new object[0]);
        }
        else
        {
            DDOL.pGUIDependent.PositionGUIWindow(GUIWindow);
        }

    }

    /// <summary>
    /// If the user closed the settings window before the reply arrived, the result is ignored.
    /// </summary>
    public void EvaluateFloatingData(string result)
    {
        if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_settings"))
        {
            GameObject window = DDOL.pInitGame.pGuis["GUIWindow_settings"];
            // A "false" reply skips parsing, but the window is still positioned below.
            if (result.ToLower() != "false")
            {
                JToken result_data = JToken.Parse(result);

                if (result_data["e_mail"] != null)
                {

                    // An e_mail that differs from screen_name is taken to mean the account is no
                    // longer floating. The floating_account preference is removed and the reset
                    // button enabled. If they match, reset stays disabled and the register hint is
                    // shown.
                    if (result_data["e_mail"].ToString().Trim() != result_data["screen_name"].ToString().Trim())
                    {

                        PlayerPrefs.DeleteKey("floating_account");
                        window.transform.Find("settings_reset").Find("reset_security_btn").Find("reset_security_btn").GetComponent<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);
                        window.transform.Find("settings_reset").Find("danger_text").GetComponent<UILabel>().text = DDOL.pLocalizedText.GetLocalizedLabel("settings_hint_reset");
                    }
                    else
                    {

                        window.transform.Find("settings_reset").Find("reset_security_btn").Find("reset_security_btn").GetComponent<RENROFENButton>().ToggleBtnState(BtnState.INACTIVE);
                        window.transform.Find("settings_reset").Find("danger_text").GetComponent<UILabel>().text = DDOL.pLocalizedText.GetLocalizedLabel("error_reg_to_use_fnc_mobile");
                    }
                }
            }

            // This placement replaces the one GUIWindow_settings skipped for floating accounts.
            DDOL.pGUIDependent.PositionGUIWindow(window);
        }
    }

    public void EvaluatePasswordChange(string result, params object[] additional)
    {
        
        // additional holds the button and the new password, in the order ChangePassword registered
        // them.
        RENROFENButton triggerButton = (additional[0] as RENROFENButton);
        string new_password = additional[1].ToString();

        triggerButton.ToggleBtnState(BtnState.ACTIVE);
        if (result.ToLower() == "true")
        {
            // Only after the server accepts the change is the new password saved under
            // client_password, so a failed change keeps the old stored value.
            PlayerPrefs.SetString("client_password", new_password);

            DDOL.HandleErrors("settings_alert_password_changed", "success", "error_main_headline");
        }
        else
        {
            DDOL.HandleErrors("error_main", "error", "error_main_headline");
        }


    }

    #region "reset progress"

    /// <summary>
    /// An empty password shows the wrong-password message without calling the server.
    /// </summary>
    public void ResetGame(RENROFENButton triggerButton)
    {
        GameObject GUIWindow = DDOL.pInitGame.pGuis["GUIWindow_reset_security"];
        string password = GUIWindow.transform.Find("input_passwort_current").GetComponent<UIInput>().value;

        if (password != string.Empty)
        {
            //disable button , reset, reload game
            triggerButton.ToggleBtnState(BtnState.INACTIVE);

            this.pPostForm.Clear();
            this.pPostForm["password"] = password;

            // The button goes back to EvaluateResetGame so it can be re-enabled there.
            serverConnect.RegisterCall("/my/reset", "POST", "EvaluateResetGame", this.pPostForm, null, string.Empty, new object[] { triggerButton });
        }
        else
        {
            DDOL.HandleErrors("settings_alert_wrong_password", "error", "error_main_headline");
        }
    }

    public void EvaluateResetGame(string result, params object[] additional)
    {
        RENROFENButton triggerButton = (additional[0] as RENROFENButton);
        // The button is re-enabled before the result is checked, so it works again after a
        // failure.
        triggerButton.ToggleBtnState(BtnState.ACTIVE);

        if (result.ToLower() == "true")
        {
            //delete world data and reload game
            DDOL.HandleErrors("gui_alert_wait_till_refresh", "success", "error_main_headline");
            // ReloadGame is called directly with a made-up "true" result, the current language and
            // the tag "resetGame", matching the arguments ChangeLanguage registers.
            ReloadGame("true", new object[] { DDOL.pLanguage, "resetGame" });
        }
        else
        {
            DDOL.HandleErrors("error_main", "error", "error_main_headline");
        }

    }

    #endregion


    public JToken GUIWindow_quest(GameObject GUIWindow, RENROFENButton triggerButton)
    {
        // The quest key comes from the tab button's name, so "quest_tab_handel" reads
        // userQuest["handel"].
        string quest_name = triggerButton.name.Replace("quest_tab_", string.Empty);
        JToken questData = DDOL.pWorld.worldData["userQuest"] as JToken;
        JToken innerData = questData[quest_name];

        // An entry of false means there is no active quest for that tab. The window content is
        // left as is and an empty object is returned instead of the raw false.
        if (questData[quest_name].ToString().ToLower() != "false")
        {
            GUIWindow.GetComponent<Quest>().SetInnerContent(questData[quest_name], quest_name);
        }
        else
        {
            innerData = JToken.Parse("{}");
        }

        // The tab is marked selected whether or not it had a quest.
        triggerButton.ToggleBtnState(BtnState.SELECTED);
        return innerData;
    }

    public void HandleQuest(RENROFENButton triggerButton)
    {
        string origKey = triggerButton.pBtnOriginalKey;
        string quest_path = triggerButton.pAdditionalData["quest_path"];

        // The button goes back to idle only when it is active in the scene. The action itself is
        // handed to the Quest component in every case.
        if (triggerButton != null)
        {
            if (triggerButton.gameObject.activeInHierarchy)
            {
                triggerButton.ToggleBtnState(BtnState.IDLE);
            }
        }

        DDOL.pInitGame.pGuis["GUIWindow_quest"].GetComponent<Quest>().HandleAction(origKey, quest_path, triggerButton);
    }

    /// <summary>
    /// additional holds the action, the quest path, a changed value such as a city name, and the
    /// button. This method is the callback for quest calls made through the Quest component.
    /// </summary>
    public void HandleQuestCallResult(Dictionary<int, string> result, params object[] additional)
    {
        // The tutorial handler's calling flag is cleared first, on success and failure alike.
        DDOL.pTutHandler.pCurrently_calling = false;

        string quest_action = additional[0].ToString();
        string quest_path = additional[1].ToString();
        string changed_value = additional[2].ToString();
        RENROFENButton triggerButton = additional[3] as RENROFENButton;

        string result_data = string.Empty;
        // A tutorial sequence completion reads its reply from entry 1 of the result dictionary.
        // Every other action reads entry 0.
        if (quest_action == "complete_tutorial_sequence")
        {
            result_data = result[1];
        }
        else
        {
            result_data = result[0];
        }

        // Any reply other than false, empty or null counts as success and holds the quest's new
        // JSON.
        if (result_data.ToLower() != "false" && result_data.ToLower() != string.Empty && result_data.ToLower() != "null") //its done!
        {
            JToken questData = DDOL.pWorld.worldData["userQuest"] as JToken;
            // The reward amounts are read from the old quest entry before it is replaced below.
            // Reversing these steps would show the next quest's rewards instead.
            string rewardCredits = questData[quest_path]["reward_credits"].ToString();
            string rewardTP = questData[quest_path]["reward_tp"].ToString();

            // The phone top bar is used when it exists, otherwise the resources menu. Popups
            // appear only for non-zero amounts, wrapped in colour tags.
            GameObject currencyMenu = DDOL.pGUIIndependent.TopBar_phone != null ? DDOL.pGUIIndependent.TopBar_phone : DDOL.pGUIIndependent.RessourcesMenu;

            if (rewardCredits != "0")
            {
                currencyMenu.transform.FindChild("btn_user_coins").GetComponent<AnimatedCurrencyLabel>().showRewardPopup("[00ff00]+ " + DDOL.number_format(rewardCredits,0) + "[-]");
            }

            if (rewardTP != "0")
            {
                currencyMenu.transform.FindChild("btn_user_tp").GetComponent<AnimatedCurrencyLabel>().showRewardPopup("[00ff00]+ " + DDOL.number_format(rewardTP,0) + "[-]");
            }
            
            
            // The server's reply replaces this quest's entry, and the updated userQuest object is
            // stored back into worldData.
            questData[quest_path] = JToken.Parse(result_data);
            DDOL.pWorld.worldData["userQuest"] = questData;

            // A completed tutorial step that carried a name stores it as world_name and
            // pUserWorldName, updates the satisfaction menu label and sets the register_btn_active
            // preference.
            if (quest_action == "complete_tutorial_sequence" && changed_value != string.Empty)
            {

                DDOL.pUser.pUserStats["world_name"] = changed_value;
                DDOL.pGUIIndependent.SatisfactionMenu.transform.Find("user_cityname").GetComponent<UILabel>().text = (DDOL.pUser.pUserWorldName = changed_value);

                PlayerPrefs.SetString("register_btn_active", "true");
            }


            //TUTORIAL UNTERSCHEID
            if (quest_path == "tutorial")
            {
                // For the tutorial quest, the tutorial handler gets the new tutorial entry so its
                // state follows the server.
                DDOL.pTutHandler.SetTutorialState(questData["tutorial"]);
            }

            if (triggerButton != null)
            {
                triggerButton.ToggleBtnState(BtnState.INACTIVE);
            }

            // The status sets the tab icon: "accepted" uses unsolved_<path> and "fulfilled" uses
            // resolved_<path>. Other statuses keep the current icon. The tab is then triggered so
            // its window refreshes with the new data.
            string status = questData[quest_path]["status"].ToString();
            if (status == "accepted")
            {
                DDOL.pGUIIndependent.QuestMenu.transform.Find("quest_tab_" + quest_path).Find("ico_quest_type").GetComponent<UISprite>().spriteName = "unsolved_" + quest_path;
            }
            else if (status == "fulfilled")
            {
                DDOL.pGUIIndependent.QuestMenu.transform.Find("quest_tab_" + quest_path).Find("ico_quest_type").GetComponent<UISprite>().spriteName = "resolved_" + quest_path;
            }

            DDOL.pGUIIndependent.QuestMenu.transform.Find("quest_tab_" + quest_path).GetComponent<RENROFENButton>().Trigger();

            DDOL.pUser.UpdateUserStats();
        }
        else
        {
            JToken questData = DDOL.pWorld.worldData["userQuest"] as JToken;
            bool from_timer = false;

            // Failures on non-tutorial quests, and on tutorial sequence 11, take the
            // close-and-reset path below. Other tutorial sequences skip it.
            if(quest_path != "tutorial")
            {
                from_timer = true;
            }
            else
            {
                // The tutorial entry is checked against false before sequence_id is read, because
                // a false entry has no fields.
                if (questData["tutorial"].ToString().ToLower() != "false" && questData["tutorial"]["sequence_id"].ToString() == "11")
                {
                    from_timer = true;
                }
                else if (questData["tutorial"].ToString().ToLower() != "false" && questData["tutorial"]["sequence_id"].ToString() == "1")
                {
                    triggerButton.ToggleBtnState(BtnState.ACTIVE);

                    Regex reg = new Regex("^[a-zA-Z0-9-_]{2,50}$");

                    var temp_val = changed_value.Trim();
                    temp_val = temp_val.Replace("\b", string.Empty);

                    if (temp_val.Length < 5)
                    {
                        DDOL.HandleErrors("error_name_too_short_mobile", "error", "error_main_headline");
                    }
                    else if (temp_val.Length > 50)
                    {
                        DDOL.HandleErrors("error_name_too_long_mobile", "error", "error_main_headline");
                    }
                    else if (!reg.IsMatch(temp_val))
                    {
                        DDOL.HandleErrors("error_name_restr_char_mobile", "error", "error_main_headline");
                    }
                    else
                    {
                        DDOL.HandleErrors("error_main", "error", "error_main_headline");
                    }
                }
            }



            if (from_timer)
            {
                //close quest window / hide current quest and refresh quest tab / open neue tabs

                RENROFENButton questCloseTrigger = DDOL.pInitGame.pGuis["GUIWindow_quest"].transform.Find("CloseBtn").GetComponent<RENROFENButton>();
                // CloseOpenWindows is set on the quest window's close button before it is passed
                // to CloseWindow along with the window name.
                questCloseTrigger.CloseOpenWindows = true;
                this.CloseWindow(questCloseTrigger, new object[] { "GUIWindow_quest" });

                // The failed quest's tab is hidden, and the six quest tree tabs are shown and made
                // active.
                DDOL.pGUIIndependent.QuestMenu.transform.Find("quest_tab_" + quest_path).gameObject.SetActive(false);


                List<string> questList = new List<string>();
                questList.Add("finanzen");
                questList.Add("handel");
                questList.Add("produktion");
                questList.Add("speicher");
                questList.Add("technologie");
                questList.Add("wachstum");

                AotSafe.ForEach(questList, delegate(string tree_name)
                   {
                       DDOL.pGUIIndependent.QuestMenu.transform.Find("quest_tab_" + tree_name).gameObject.SetActive(true);
                       DDOL.pGUIIndependent.QuestMenu.transform.Find("quest_tab_" + tree_name).GetComponent<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);
                   });

                // On phone, the quest menu background is resized to 430 by 240 to fit the tabs
                // shown here.
                if (DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
                {
                    int questTabBgHeight = 240;
                    int questTabBgWidth = 430;

                    UISprite _spriteBg = DDOL.pGUIIndependent.QuestMenu.transform.Find("Background").GetComponent<UISprite>();
                    _spriteBg.height = questTabBgHeight;
                    _spriteBg.width = questTabBgWidth;
                }
            }
        }
        // These two calls run after both success and failure.
        DDOL.pInitGame.AnimateQuestTab();
        DDOL.pInitGame.GetMyLastUpdated();
    }
}
