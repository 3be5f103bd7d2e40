/*
 * Fills the highscore window and routes the achievement and reward buttons to the
 * AchievementsRewards component on the achievements window. The highscore path parses a server
 * result and caches each page in the shared world data under "page_N". It then writes the first,
 * previous, next and last page targets into the pagination buttons and fills up to ten slot rows.
 * The reward path works in three steps: GUIWindow_rewardinfo builds the data for one reward,
 * UnlockReward sends the buy call, and EvaluateUnlockReward receives reward_id, reward_rel and the
 * button, in that order, as its additional arguments. On success it adds the item to
 * worldData["userRewards"] and marks its grid button. Shared state is DDOL.pWorld.worldData,
 * this.pPostForm and the achievements window's component.
 */
using System.Collections.Generic;
using Aperture;
using UnityEngine;
using Newtonsoft.Json.Linq;

public partial class EventTable
{

    // ! Scene: City
    #region // SCENE: City


    #endregion


    // ! GUI: Highscore
    #region // ! GUIWindow: Highscore

    public void InitHighscorePage(string highscoreResult)
    {
        // The parsed result is expected to hold "total" and, for pages not yet cached, "data" as
        // the list of rank rows.
        JToken hsData = JToken.Parse(highscoreResult);
        // The "as" cast returns the same token, not a copy, so every write through worldHighscore
        // lands in the shared world data.
        JToken worldHighscore = DDOL.pWorld.worldData["highscore"] as JToken;

        // The total is stored even when the window is hidden, so a later redraw can read it.
        worldHighscore["total"] = hsData["total"];

        // When the window is not visible, only the total is updated and nothing is drawn.
        if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_highscore"))
        {
            var highscoreWindow = DDOL.pInitGame.pGuis["GUIWindow_highscore"];

            // currentHighscorePage must already hold the page being shown before this runs,
            // because it decides which cache entry and which rank offset are used.
            int iPage = (int)worldHighscore["currentHighscorePage"];
            string strTotal = worldHighscore["total"].ToString();

            // A page is cached on its first arrival and never overwritten here. A later result for
            // the same page only refreshes the total, and the rows come from the first copy.
            if (worldHighscore["page_" + iPage] == null)
            {
                worldHighscore["page_" + iPage] = hsData;
            }
            JToken hsPageData = worldHighscore["page_" + iPage]["data"];

            var pagination = highscoreWindow.transform.Find("_pagination");

            pagination.Find("current_page").GetComponent<UILabel>().text = DDOL.number_format(iPage.ToString(), 0);
            pagination.Find("total_pages").GetComponent<UILabel>().text = DDOL.number_format(strTotal, 0);

            // set functionality for pagination-buttons
            pagination.Find("first").GetComponent<RENROFENButton>().pAdditionalData["highscore_page"] = "1";
            // The last button targets the total, so the code treats "total" as the page count. The
            // next-button logic below relies on this too.
            pagination.Find("last").GetComponent<RENROFENButton>().pAdditionalData["highscore_page"] = strTotal;

            // Previous target example: page 4 gives "3", and page 1 stays on "1". A page below 1
            // leaves the button's old value in place.
            if (iPage > 1)
            {
                pagination.Find("prev").GetComponent<RENROFENButton>().pAdditionalData["highscore_page"] = (iPage - 1).ToString();
            }
            else if (iPage == 1)
            {
                pagination.Find("prev").GetComponent<RENROFENButton>().pAdditionalData["highscore_page"] = "1";
            }

            // The total must be integer text, or int.Parse throws. Example with a total of 10:
            // page 4 gives next "5", and page 10 stays "10". A page beyond the total leaves the
            // old value.
            if (iPage < int.Parse(strTotal))
            {
                pagination.Find("next").GetComponent<RENROFENButton>().pAdditionalData["highscore_page"] = (iPage + 1).ToString();
            }
            else if (iPage == int.Parse(strTotal))
            {
                pagination.Find("next").GetComponent<RENROFENButton>().pAdditionalData["highscore_page"] = strTotal;
            }

            // The counter is the one-based slot number. The lambda and the hiding loop below share
            // it, so the loop starts at the first slot not filled.
            int index_counter = 1;

            AotSafe.ForEach(hsPageData, (rankData) =>
            {
                // Only ten slots exist. Rows after the tenth are skipped and do not advance the
                // counter, so it stops at 11.
                if (index_counter <= 10)
                {
                    // Slot names are zero-padded to two digits: 3 gives "highscore_slot_03" and 10
                    // gives "highscore_slot_10".
                    string strRow = (index_counter < 10 ? "highscore_slot_0" + index_counter : "highscore_slot_" + index_counter);
                    // A slot is looked up directly under the window first, then under
                    // wrapper_highscore/ui_highscore, so both layouts work.
                    Transform slot = highscoreWindow.transform.Find(strRow);
                    if (slot == null)
                    {
                        slot = highscoreWindow.transform.Find("wrapper_highscore").Find("ui_highscore").Find(strRow);
                    }

                    slot.gameObject.SetActive(true);

                    // Rank is the slot number offset by ten per earlier page. Example: page 3,
                    // slot 4 gives 4 + 30 - 10 = 24.
                    int rank = index_counter + (iPage * 10) - 10;
                    string profile_btn = (index_counter < 10 ? "profile_btn_0" + index_counter : "profile_btn_" + index_counter);
                    // The profile button is switched on for every row and switched off again below
                    // for the player's own row.
                    slot.Find(profile_btn).gameObject.SetActive(true);

                    Dictionary<string, string> additionalData = slot.Find(profile_btn).GetComponentInChildren<RENROFENButton>().pAdditionalData;

                    // The row's world_id goes in as user_id, which GUIWindow_achievements later
                    // copies into the post form as world_id.
                    additionalData["user_id"] = rankData.SelectToken("world_id").ToString();
                    additionalData["user_token"] = rankData.SelectToken("token").ToString();

                    // The player's own row is found by comparing screen names, not ids. Its slot
                    // shows the own-rank marker instead of a profile button.
                    if (rankData.SelectToken("screen_name").ToString() == DDOL.pUser.pUserScreenName)
                    {
                        slot.Find("own_rank_slot").gameObject.SetActive(true);
                        slot.Find(profile_btn).gameObject.SetActive(false);
                    }
                    else
                    {
                        slot.Find("own_rank_slot").gameObject.SetActive(false);
                    }

                    slot.Find("lbl_rank").GetComponent<UILabel>().text = rank.ToString();

                    slot.Find("lbl_score").GetComponent<UILabel>().text = DDOL.number_format(rankData.SelectToken("total_score").ToString(), 0);
                    slot.Find("lbl_screen_name").GetComponent<UILabel>().text = rankData.SelectToken("screen_name").ToString();
                    // The title label is resolved through GetTitle from the row's title_id rather
                    // than taken as text from the result.
                    slot.Find("lbl_title").GetComponent<UILabel>().text = DDOL.pUser.GetTitle("id", rankData.SelectToken("title_id").ToString(), "title");
                    slot.Find("lbl_network_name").GetComponent<UILabel>().text = rankData.SelectToken("syndicate_screen_name").ToString();
                    index_counter++;
                }
            });
            // This clears slots left over from an earlier, longer page. Example: seven rows leave
            // the counter at 8, so slots 08 to 10 are hidden.
            while (index_counter <= 10)
            {
                string strRow = (index_counter < 10 ? "highscore_slot_0" + index_counter : "highscore_slot_" + index_counter);

                if (highscoreWindow.transform.Find(strRow) != null)
                {
                    highscoreWindow.transform.Find(strRow).gameObject.SetActive(false);
                }
                else
                {
                    highscoreWindow.transform.Find("wrapper_highscore").Find("ui_highscore").Find(strRow).gameObject.SetActive(false);
                }
                index_counter++;
            }

            // Repositioning comes last, after the slot contents and visibility have changed.
            DDOL.pGUIDependent.PositionGUIWindow(highscoreWindow);
        }
    }

    #endregion


    // ! GUI: Achievements / Rewards
    #region // GUIWindow: Achievements / Rewards


    /******************************
   *  OPEN ACHIEVEMENTS WINDOW  *
   ******************************/

    public void GUIWindow_achievements(GameObject GUIWindow, RENROFENButton triggerButton)
    {
        // A non-empty user_id asks for that player's list through world_id. An empty one clears
        // the whole form, so no world_id is sent and the current player's own list is meant.
        if (triggerButton.pAdditionalData["user_id"] != (string.Empty))
        {
            this.pPostForm["world_id"] = triggerButton.pAdditionalData["user_id"];
        }
        else
        {
            this.pPostForm.Clear();
        }
        // Init receives the shared pPostForm object itself, in the state set just above.
        DDOL.pInitGame.pGuis["GUIWindow_achievements"].GetComponent<AchievementsRewards>().Init(pPostForm, triggerButton);
    }


    /***********************************
   *  INIT ACHIEVEMENTS DATA (DEVICE)  *
   ***********************************/
    public void InitAchievementsWindow(string allAchievements = "")
    {
        // With the default empty argument, the first "power matrix" page is drawn with null data.
        if (allAchievements == string.Empty)
        {
            DDOL.pInitGame.pGuis["GUIWindow_achievements"].GetComponent<AchievementsRewards>().CreateAchievementsPage("power matrix", 1, null);
        }
        else
        {
            JToken userData = JToken.Parse(allAchievements);

            // Tablets draw the first page straight away with the parsed data. Other devices only
            // store the data in pAchievementsData and hide the achievement items and their
            // pagination.
            if (DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET)
            {
                DDOL.pInitGame.pGuis["GUIWindow_achievements"].GetComponent<AchievementsRewards>().CreateAchievementsPage("power matrix", 1, userData);
            }
            else
            {
                var achievementsRewards = DDOL.pInitGame.pGuis["GUIWindow_achievements"].GetComponent<AchievementsRewards>();

                achievementsRewards.pAchievementsData = userData;
                achievementsRewards.successes_items.SetActive(false);
                achievementsRewards.wrapper_pagination_successes.SetActive(false);

                DDOL.pGUIDependent.PositionGUIWindow(DDOL.pInitGame.pGuis["GUIWindow_achievements"]);
            }
        }
    }


    /**********************
   *  OPEN ACHIEVEMENTS  *
   **********************/

    public void OpenAchievementPage(RENROFENButton triggerButton)
    {
        // Page and category come from the button's data. A page value that is not integer text
        // makes int.Parse throw.
        int page = int.Parse(triggerButton.pAdditionalData["page"].ToString());
        string category_name = triggerButton.pAdditionalData["category"].ToString();
        DDOL.pInitGame.pGuis["GUIWindow_achievements"].GetComponent<AchievementsRewards>().OpenPage(triggerButton, "successes", page, category_name);
    }


    /* PHONE */
    public void OpenAchievementPage_phone(RENROFENButton triggerButton)
    {
        int page = int.Parse(triggerButton.pAdditionalData["page"].ToString());
        string category_name = triggerButton.pAdditionalData["category"].ToString();
        // Both phone handlers pass the same values. Only the last flag differs: false here when
        // opening, true in ChangeAchievementPage_phone.
        DDOL.pInitGame.pGuis["GUIWindow_achievements"].GetComponent<AchievementsRewards>().OpenPage_phone(triggerButton, "successes", page, category_name, false);
    }


    public void ChangeAchievementPage_phone(RENROFENButton triggerButton)
    {
        int page = int.Parse(triggerButton.pAdditionalData["page"].ToString());
        string category_name = triggerButton.pAdditionalData["category"].ToString();
        DDOL.pInitGame.pGuis["GUIWindow_achievements"].GetComponent<AchievementsRewards>().OpenPage_phone(triggerButton, "successes", page, category_name, true);
    }


    /*********************************
   *  BACK TO ACHEIVEMENT SUB-MENU  *
   *********************************/
    public void BackToAchievementTypeMenu(RENROFENButton triggerButton)
    {
        // The button's original key is passed as the menu type to show.
        DDOL.pInitGame.pGuis["GUIWindow_achievements"].GetComponent<AchievementsRewards>().ShowAchievementTypeMenu(triggerButton.pBtnOriginalKey);
    }


    /****************************************
   *  TRIGGER CORRECT ACHIEVEMENT-DATASET  *
   ****************************************/
    public void TriggerAchievementWindow(RENROFENButton triggerButton)
    {
        var aR = DDOL.pInitGame.pGuis["GUIWindow_achievements"].GetComponent<AchievementsRewards>();
        // The achievement pagination is shown and the reward pagination hidden, so only the active
        // tab's paging is visible.
        aR.wrapper_pagination_successes.SetActive(true);

        // deactivate rewards pagination
        aR.wrapper_pagination_rewards.SetActive(false);

        // The own window is re-initialised only while no achievements are loaded yet and the
        // button's user is the current player (an empty id is the player's own list). Every other
        // case redraws from the last category and page, another player's with that player's data.
        string tabUser = triggerButton.pAdditionalData["user_id"].ToString();
        bool own = tabUser == string.Empty || tabUser == DDOL.pUser.pUserStats["id"].ToString();
        if (DDOL.pWorld.worldData["userAchievements"].ToString() == string.Empty && own)
        {
            // This is your own Achievements Window
            aR.Init(this.pPostForm, triggerButton);
        }
        else
        {
            // This is a foreign Achievements Window
            string foreign_category = aR.achievement_category;
            int foreign_page = aR.achievement_page;

            // Stored state falls back to defaults: an empty category and page 0 give "power
            // matrix" and page 1. Own lists pass null data, and foreign lists pass the data kept
            // in pAchievementsData.
            aR.CreateAchievementsPage(foreign_category != "" ? foreign_category : "power matrix", (foreign_page != 0 ? foreign_page : 1), own ? null : aR.pAchievementsData);
        }
    }

    /* PHONE */
    public void TriggerAchievementWindow_phone(RENROFENButton triggerButton)
    {
        var aR = DDOL.pInitGame.pGuis["GUIWindow_achievements"].GetComponent<AchievementsRewards>();
        // The phone path hides both paginations and shows the type menu for "successes" instead of
        // drawing a page.
        aR.wrapper_pagination_successes.SetActive(false);

        // deactivate rewards pagination
        aR.wrapper_pagination_rewards.SetActive(false);

        aR.ShowAchievementTypeMenu("successes");
    }

    public void TriggerRewardWindow(RENROFENButton triggerButton)
    {
        var aR = DDOL.pInitGame.pGuis["GUIWindow_achievements"].GetComponent<AchievementsRewards>();
        aR.wrapper_pagination_successes.SetActive(false);
        aR.wrapper_pagination_rewards.SetActive(true);

        // Rewards are requested from the server only while worldData["userRewards"] is empty. The
        // call names InitRewardWindow and the key "userRewards" along with the button.
        if (DDOL.pWorld.worldData["userRewards"].ToString() == string.Empty)
        {
            // ServerConnection
            serverConnect.RegisterCall("/reward/list_rewards", "POST", "InitRewardWindow", null, triggerButton, "userRewards");
        }
        else
        {
            // Rewards already loaded
            string foreign_category = aR.reward_category;
            int foreign_page = aR.reward_page;
            // With rewards already loaded, the last category and page are redrawn, falling back to
            // "prestige" and page 1 for an empty category or page 0.
            aR.CreateRewardPage(foreign_category != "" ? foreign_category : "prestige", (foreign_page != 0 ? foreign_page : 1));
        }
    }


    /* PHONE */
    public void TriggerRewardWindow_phone(RENROFENButton triggerButton)
    {
        // The phone path hides both paginations and shows the type menu for "rewards" instead of
        // drawing a page.
        var aR = DDOL.pInitGame.pGuis["GUIWindow_achievements"].GetComponent<AchievementsRewards>();
        aR.wrapper_pagination_successes.SetActive(false);
        aR.wrapper_pagination_rewards.SetActive(false);
        aR.ShowAchievementTypeMenu("rewards");
    }


    public void InitRewardWindow(string callResult = "")
    {
        // The call result is not read here. The first "prestige" page is always drawn.
        DDOL.pInitGame.pGuis["GUIWindow_achievements"].GetComponent<AchievementsRewards>().CreateRewardPage("prestige", 1);
    }


    /************************
   *  OPEN REWARDS WINDOW  *
   ************************/

    public void OpenRewardPage(RENROFENButton triggerButton)
    {
        // The reward page handlers mirror the achievement ones and pass "rewards" as the section.
        int page = int.Parse(triggerButton.pAdditionalData["page"].ToString());
        string category_name = triggerButton.pAdditionalData["category"].ToString();
        DDOL.pInitGame.pGuis["GUIWindow_achievements"].GetComponent<AchievementsRewards>().OpenPage(triggerButton, "rewards", page, category_name);
    }


    public void OpenRewardPage_phone(RENROFENButton triggerButton)
    {
        int page = int.Parse(triggerButton.pAdditionalData["page"].ToString());
        string category_name = triggerButton.pAdditionalData["category"].ToString();
        DDOL.pInitGame.pGuis["GUIWindow_achievements"].GetComponent<AchievementsRewards>().OpenPage_phone(triggerButton, "rewards", page, category_name, false);
    }


    public void ChangeRewardPage_phone(RENROFENButton triggerButton)
    {
        int page = int.Parse(triggerButton.pAdditionalData["page"].ToString());
        string category_name = triggerButton.pAdditionalData["category"].ToString();
        DDOL.pInitGame.pGuis["GUIWindow_achievements"].GetComponent<AchievementsRewards>().OpenPage_phone(triggerButton, "rewards", page, category_name, true);
    }


    /**************************
   *  REWARD INFO AND UNLOCK  *
   **************************/
    public JToken GUIWindow_rewardinfo(GameObject GUIWindow, RENROFENButton triggerButton)
    {
        // rewardData stays an empty object when reward_rel matches none of the three categories
        // below.
        JToken rewardData = JToken.Parse("{}");
        string reward_id = triggerButton.pAdditionalData["reward_id"];
        string reward_rel = triggerButton.pAdditionalData["reward_rel"];
        // userRewards holds one list of unlocked items per category. The reward counts as unlocked
        // when any entry's id equals reward_id, compared as strings.
        JToken userRewards = DDOL.pWorld.worldData["userRewards"] as JToken;
        bool unlocked = false;

        // Check if item has already been unlocked
        if (userRewards[reward_rel] != null)
        {
            AotSafe.ForEach(userRewards[reward_rel], (tmpUserReward) =>
            {
                if (tmpUserReward["id"].ToString() == reward_id)
                {
                    unlocked = true;
                }
            });
        }


        // IMAGES
        /********/
        var icon_image_prestige = GUIWindow.transform.Find("reward_image_prestige");
        // Both image holders are hidden first so that only the matching category's holder is shown
        // again below.
        icon_image_prestige.gameObject.SetActive(false);

        var icon_image_picture = GUIWindow.transform.Find("reward_image_picture");
        icon_image_picture.gameObject.SetActive(false);


        if (reward_rel == "prestigebuildings")
        {
            // Buildings are matched by parsing reward_id as an int, which throws on non-numeric
            // text. If several buildings match, the last one wins, and the cost comes from the
            // building's initial level.
            AotSafe.ForEach(DDOL.pBuildingList, (tmpBuilding) =>
            {
                if (tmpBuilding.buildings_available_id == int.Parse(reward_id))
                {
                    JToken newReward = JToken.Parse("{}");
                    newReward["title"] = tmpBuilding.title;
                    newReward["cost_pp"] = tmpBuilding.initial_level.cost_credits;
                    newReward["image"] = tmpBuilding.slug;
                    newReward["unlocked"] = unlocked;
                    rewardData = newReward;
                }
            });

            //	Reward-ICO
            GUIWindow.transform.Find("reward_ico").GetComponent<UISprite>().spriteName = "home";

            //	Setup Reward Buiding-Image
            icon_image_prestige.gameObject.SetActive(true);
            // The building's slug is used as the sprite name of the prestige image.
            icon_image_prestige.GetComponent<UISprite>().spriteName = rewardData["image"].ToString();

        }
        else if (reward_rel == "profileimages")
        {
            // Profile images take their title from title_ plus the current language. The image
            // name is image_path without ".jpg", so "abc.jpg" gives "abc".
            AotSafe.ForEach(DDOL.pWorld.worldData["profileImages"], (tmpProfileImage) =>
            {
                if (tmpProfileImage["id"].ToString() == reward_id)
                {
                    // rewardData is a copy of the entry, so the fields set below stay out of the
                    // shared profile image list.
                    rewardData = tmpProfileImage.DeepClone();
                    rewardData["title"] = rewardData["title_" + DDOL.pLanguage];
                    rewardData["unlocked"] = unlocked;
                    rewardData["image"] = rewardData["image_path"].ToString().Replace(".jpg", string.Empty);
                }
            });


            //	Reward-ICO
            GUIWindow.transform.Find("reward_ico").GetComponent<UISprite>().spriteName = "profile";

            //	Setup Reward Profile-Image
            icon_image_picture.gameObject.SetActive(true);
            icon_image_picture.GetComponent<UISprite>().spriteName = rewardData["image"].ToString();
        }
        else if (reward_rel == "titles")
        {
            // Titles get no image. Any cost_pp is whatever the cloned entry already holds.
            AotSafe.ForEach(DDOL.pWorld.worldData["profileTitles"], (tmpTitle) =>
            {
                if (tmpTitle["id"].ToString() == reward_id)
                {
                    // As with profile images, the title and unlocked flags go into a copy, not the
                    // shared profileTitles entry.
                    rewardData = tmpTitle.DeepClone();
                    rewardData["title"] = rewardData["title_" + DDOL.pLanguage];
                    rewardData["unlocked"] = unlocked;
                }
            });


            //	Reward-ICO
            GUIWindow.transform.Find("reward_ico").GetComponent<UISprite>().spriteName = "powermatrix";

        }

        // Setup Functional Elements on Window
        var unlockBtn = GUIWindow.transform.Find("unlock_btn");
        // The window is reused for every reward, so the unlock button is shown and reset to ACTIVE
        // before the checks below may gray or hide it.
        unlockBtn.gameObject.SetActive(true);

        RENROFENButton buySingleRewardBtn = unlockBtn.GetComponentInChildren<RENROFENButton>();

        // previous setting to grayed button
        buySingleRewardBtn.ToggleBtnState(BtnState.ACTIVE);

        // The button carries the id and category that UnlockReward reads when it is pressed.
        buySingleRewardBtn.pAdditionalData["reward_id"] = reward_id;
        buySingleRewardBtn.pAdditionalData["reward_rel"] = reward_rel;

        float tempValue = 0.0f;
        if (!unlocked)
        {
            // A cost that does not parse is replaced by "0" and the button is grayed. This also
            // makes the cost block below look for an achievement that grants the reward.
            if (float.TryParse(rewardData["cost_pp"].ToString(), out tempValue))
            {
                // A cost of 0 counts as not purchasable. Otherwise the player's pp decide.
                // Example: with 500 pp, a cost of 800 is grayed and a cost of 300 shows "unlock
                // now".
                if (float.Parse(rewardData["cost_pp"].ToString()) == 0 || (float.Parse(DDOL.pUser.pUserStats["pp"].ToString()) < float.Parse(rewardData["cost_pp"].ToString())))
                {
                    // I cant afford it
                    rewardData["headline"] = DDOL.pLocalizedText.GetLocalizedLabel("reward_headline_not_available");
                    GUIWindow.transform.Find("unlock_btn").GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.INACTIVE);
                }
                else
                {
                    // I can afford it
                    rewardData["headline"] = DDOL.pLocalizedText.GetLocalizedLabel("reward_headline_unlock_now");
                }
            }
            else
            {
                rewardData["cost_pp"] = "0";
                rewardData["headline"] = DDOL.pLocalizedText.GetLocalizedLabel("reward_headline_not_available");
                buySingleRewardBtn.ToggleBtnState(BtnState.INACTIVE);
            }
        }
        else
        {
            // I alredy own it
            rewardData["headline"] = DDOL.pLocalizedText.GetLocalizedLabel("reward_headline_unlocked");
            // For an owned reward the unlock button is hidden entirely rather than grayed.
            unlockBtn.gameObject.SetActive(false);
        }


        // Cost and Cost-ICO
        GUIWindow.transform.Find("cost_ico").GetComponent<UISprite>().spriteName = "ico_reward";

        // reset cost-item to orig state (PP)
        if (float.Parse(rewardData["cost_pp"].ToString()) == 0)
        {
            string reward_table = string.Empty;

            // Achievements are matched on their reward_table and reward_id fields. For
            // profileimages reward_table stays empty.
            if (reward_rel == "prestigebuildings") { reward_table = "buildings_available"; }
            else if (reward_rel == "titles") { reward_table = "titles"; }

            // look through all achievements unlocking this reward 
            AotSafe.ForEach(DDOL.pWorld.worldData["achievements"] as JToken, (available_achievement) =>
            {
                if (available_achievement["reward_table"].ToString() == reward_table && available_achievement["reward_id"].ToString() == reward_id)
                {
                    rewardData["cost_pp"] = available_achievement["title_" + DDOL.pLanguage].ToString();
                    GUIWindow.transform.Find("cost_ico").GetComponent<UISprite>().spriteName = "ico_success";
                    GUIWindow.transform.Find("unlock_btn").gameObject.SetActive(false);

                }
            });
        }

        // Positioning happens after all show and hide changes, and the built data is returned to
        // the caller.
        DDOL.pGUIDependent.PositionGUIWindow(GUIWindow);

        return (rewardData);
    }


    public void UnlockReward(RENROFENButton triggerButton)
    {
        string reward_id = triggerButton.pAdditionalData["reward_id"];
        string reward_rel = triggerButton.pAdditionalData["reward_rel"];
        // The button is set to IDLE for the duration of the request. EvaluateUnlockReward sets it
        // back to ACTIVE.
        triggerButton.ToggleBtnState(BtnState.IDLE);

        // The form is cleared so that only the reward id is posted.
        this.pPostForm.Clear();
        this.pPostForm["id"] = reward_id;


        // Each category has its own buy endpoint. Every call passes reward_id, reward_rel and the
        // button after the callback name, which is the order EvaluateUnlockReward reads. An
        // unknown category sends nothing and leaves the button IDLE.
        if (reward_rel == "prestigebuildings")
        {
            this.serverConnect.RegisterCall("/prestigebuilding/buy", "POST", "EvaluateUnlockReward", this.pPostForm, null, string.Empty, reward_id, reward_rel, triggerButton);
        }
        else if (reward_rel == "profileimages")
        {
            this.serverConnect.RegisterCall("/profileimage/buy", "POST", "EvaluateUnlockReward", this.pPostForm, null, string.Empty, reward_id, reward_rel, triggerButton);
        }
        else if (reward_rel == "titles")
        {
            this.serverConnect.RegisterCall("/title/buy", "POST", "EvaluateUnlockReward", this.pPostForm, null, string.Empty, reward_id, reward_rel, triggerButton);
        }
    }


    public void EvaluateUnlockReward(string callResult = "", params object[] additional)
    {
        // additional must hold at least three items in the order UnlockReward passes them.
        string reward_id = additional[0].ToString();
        string reward_rel = additional[1].ToString();
        RENROFENButton triggerButton = (additional[2] as RENROFENButton);

        if (triggerButton != null)
        {
            // The button is reactivated whatever the result.
            triggerButton.ToggleBtnState(BtnState.ACTIVE);
        }

        JToken userRewards = DDOL.pWorld.worldData["userRewards"] as JToken;
        // A category with no array yet starts as a new empty list, which is written back below.
        JArray rewardsOfCategory = userRewards[reward_rel] as JArray ?? new JArray();

        // Success needs a non-empty result other than "false", in any letter case, and a visible
        // achievements window. Otherwise nothing in userRewards changes.
        if (callResult != string.Empty && callResult.ToLower() != "false" && DDOL.pGUIDependent.IsWindowVisible("GUIWindow_achievements"))
        {

            // The parent of the pressed button is hidden so that the reward cannot be bought twice
            // from the open window.
            if (triggerButton != null)
            { triggerButton.transform.parent.gameObject.SetActive(false); }

            // inject new unlocked item
            Transform rewardParent = null;

            if (reward_rel == "prestigebuildings")
            {
                // The new building entry copies the fields GUIWindow_rewardinfo reads, including
                // initial_level.cost_credits.
                Building myNewBuilding = DDOL.pGrid.GetWorldBuilding("buildings_available_id", reward_id);

                JToken newRewardBuildingJSONObject = JToken.Parse("{}");
                newRewardBuildingJSONObject["id"] = myNewBuilding.buildings_available_id;
                newRewardBuildingJSONObject["buildings_available_id"] = myNewBuilding.buildings_available_id;
                newRewardBuildingJSONObject["title"] = myNewBuilding.title;
                newRewardBuildingJSONObject["slug"] = myNewBuilding.slug;
                newRewardBuildingJSONObject["slot_class"] = myNewBuilding.slot_class;
                newRewardBuildingJSONObject["initial_level"] = JToken.Parse("{}");
                newRewardBuildingJSONObject["initial_level"]["cost_credits"] = myNewBuilding.initial_level.cost_credits;

                rewardsOfCategory.Add(newRewardBuildingJSONObject);

                rewardParent = DDOL.pInitGame.pGuis["GUIWindow_achievements"].GetComponent<AchievementsRewards>().reward_prestige.transform;

            }
            else if (reward_rel == "profileimages")
            {
                var profileImages = DDOL.pWorld.worldData["profileImages"] as JToken;
                // Only a subset of the profile image's fields is stored, each as a string, for
                // every image whose id matches.
                AotSafe.ForEach(profileImages, (tmp_image) =>
                {
                    if (tmp_image["id"].ToString() == reward_id)
                    {
                        JToken newRewardProfilePicture = JToken.Parse("{}");
                        newRewardProfilePicture["id"] = tmp_image["id"].ToString();
                        newRewardProfilePicture["image_path"] = tmp_image["image_path"].ToString();
                        newRewardProfilePicture["is_reward"] = tmp_image["is_reward"].ToString();
                        newRewardProfilePicture["is_secret"] = tmp_image["is_secret"].ToString();
                        newRewardProfilePicture["cost_pp"] = tmp_image["cost_pp"].ToString();
                        rewardsOfCategory.Add(newRewardProfilePicture);
                    }
                });

                rewardParent = DDOL.pInitGame.pGuis["GUIWindow_achievements"].GetComponent<AchievementsRewards>().reward_profile_picture.transform;
            }
            else if (reward_rel == "titles")
            {
                var profileTitles = DDOL.pWorld.worldData["profileTitles"] as JToken;
                // Titles store their id, the flags, and the title and description for the current
                // language only.
                AotSafe.ForEach(profileTitles, (tmp_title) =>
                {
                    if (tmp_title["id"].ToString() == reward_id)
                    {
                        JToken newRewardTitle = JToken.Parse("{}");
                        newRewardTitle["id"] = tmp_title["id"].ToString();
                        newRewardTitle["is_reward"] = tmp_title["is_reward"].ToString();
                        newRewardTitle["is_secret"] = tmp_title["is_secret"].ToString();
                        newRewardTitle["title_" + DDOL.pLanguage] = tmp_title["title_" + DDOL.pLanguage].ToString();
                        newRewardTitle["description_" + DDOL.pLanguage] = tmp_title["description_" + DDOL.pLanguage].ToString();
                        rewardsOfCategory.Add(newRewardTitle);
                    }
                });

                rewardParent = DDOL.pInitGame.pGuis["GUIWindow_achievements"].GetComponent<AchievementsRewards>().reward_title.transform;
            }


            // update Client-JSON
            userRewards[reward_rel] = JToken.Parse(rewardsOfCategory.ToString());

            // set reward-grids bg-image played
            AotSafe.ForEach(rewardParent, (tmpChild) =>
            {
                RENROFENButton childBtn = tmpChild.GetComponentInChildren<RENROFENButton>();
                if (tmpChild != null && childBtn != null && childBtn.pAdditionalData["reward_id"] == reward_id && childBtn.pAdditionalData["reward_rel"] == reward_rel)
                {
                    childBtn.ToggleBtnState(BtnState.SELECTED);
                }
            });

            // Stats are refreshed after the unlock, and the unlocked message is raised through
            // HandleErrors with the "success" type.
            DDOL.pUser.UpdateUserStats();
            DDOL.HandleErrors("reward_alert_unlocked", "success", "error_main_headline");
        }
        else
        {
            // Unlock not possible
        }
    }

    #endregion

}
