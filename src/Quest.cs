/*
 * Fills a quest panel from a quest JSON token and sends the request that completes the quest.
 * SetInnerContent stores the token in _questData, writes the localized title and description back
 * into it, and sets the status label, condition rows, help icons and layout for the device scene
 * type. HandleAction later reads _questData to choose a path. For tutorial step 1 it validates the
 * typed world name and builds the requests in CustomCalls; otherwise it sends a single completion
 * call. Both hand their calls to _connection.When with the callback name "HandleQuestCallResult",
 * so SetInnerContent must run before HandleAction.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Aperture;

public class Quest : RENROFENBehaviour 
{
	public JToken pQuestData {
		get { return _questData; }
		set { _questData = value; }
	}

    public GameObject conditions;
    public GameObject tutorial_specials_wrapper;
    /// <summary>
    /// Starts as an empty object, so indexing a key like "path" before SetInnerContent yields null
    /// and ToString throws; HandleAction's catch logs that case.
    /// </summary>
    private JToken _questData = JToken.Parse("{}");
	
	public void SetInnerContent(JToken userQuest, string quest_path)
	{
		// The field holds the same token that is changed below, so the title and description
		// written into userQuest are also visible through pQuestData.
		_questData = userQuest;
		// Initial Setup
		conditions.SetActive(false);
		tutorial_specials_wrapper.SetActive(false);
        conditions.transform.parent.gameObject.SetActive(true);
        UISprite quest_background = transform.Find("_background").GetComponent<UISprite>();
        Transform btn_quest_action = transform.Find("btn_quest_action");
        // Non-tablet scenes get a shorter background and a moved action button; the sequence 11
        // branch below resizes differently on tablets.
        if (RENROFENBehaviour._dontDestroy.pPlattform.pDevice.pSceneType != Scenes.SCENE_TABLET)
        {
            quest_background.height = 365;
            btn_quest_action.localPosition = new Vector2(-80f, -155f);
        }
		// The title is chosen by the current language suffix, for example "title_" plus the
		// language value, and stored HTML-stripped under plain "title".
		userQuest["title"] = _dontDestroy.StripHTML(userQuest["title_" + _dontDestroy.pLanguage].ToString());

		// The description string id has its "#" characters removed, and the mobile label is looked
		// up under that id plus "_mobile".
		string description_sid = userQuest["description_str"].ToString().Replace("#", String.Empty).Trim();
		string mobile_description = _dontDestroy.pLocalizedText.GetLocalizedLabel(description_sid + "_mobile");
		string description = userQuest["description_" + _dontDestroy.pLanguage].ToString();
		
		// An empty localized mobile label means there is no mobile text, so the language-specific
		// description is kept.
		if (mobile_description != String.Empty)
		{
			description = mobile_description;
		}
		
		userQuest["description"] = _dontDestroy.StripHTML(description);
        if (RENROFENBehaviour._dontDestroy.pPlattform.pDevice.pSceneType != Scenes.SCENE_TABLET)
        {
            Dictionary<string, float> quest_tail_pos = new Dictionary<string, float>();
            quest_tail_pos.Add("tutorial",150f);
            quest_tail_pos.Add("finanzen", 150f);
            quest_tail_pos.Add("handel", 90f);
            quest_tail_pos.Add("produktion", 30f);
            quest_tail_pos.Add("speicher", -30f);
            quest_tail_pos.Add("technologie", -90f);
            quest_tail_pos.Add("wachstum", -150f);
            // On non-tablet scenes quest_path must be one of these seven keys, or the dictionary
            // indexer throws; each key sets only the arrow's vertical position.
            transform.Find("arrow").localPosition = new Vector2(-175f, quest_tail_pos[quest_path]);
        }
		if (userQuest["status"].ToString() == "accepted")
		{
			transform.Find("lbl_subline").GetComponent<UILabel>().text = _dontDestroy.pLocalizedText.GetLocalizedLabel("quest_status_new");
		}
		else if (userQuest["status"].ToString() == "fulfilled")
		{
			transform.Find("lbl_subline").GetComponent<UILabel>().text = _dontDestroy.pLocalizedText.GetLocalizedLabel("quest_status_fulfilled");
		}

        Transform ConditionContent = null;
		Transform tmpConditionContent = null;
		UISprite tmpCondition_status = null;
		Transform tmpCondition_help_ico = null;
        // Tutorial step 1 uses a special wrapper with a world-name input that is prefilled from
        // the user's world name when it is empty.
        if (quest_path == "tutorial" && userQuest["sequence_id"].ToString() == "1")
        {
            tutorial_specials_wrapper.SetActive(true);
			ConditionContent = tutorial_specials_wrapper.transform;
			tmpConditionContent = ConditionContent.Find("condition_01");
			tmpCondition_status = tmpConditionContent.Find("ico_status").GetComponent<UISprite>();
			tmpCondition_help_ico = tmpConditionContent.Find("help_icon");
            if (tmpConditionContent.GetComponentInChildren<UIInput>().value == String.Empty && _dontDestroy.pUser.pUserWorldName != String.Empty)
            {
                tmpConditionContent.GetComponentInChildren<UIInput>().value = _dontDestroy.pUser.pUserWorldName;
            }
			// Every condition writes into the same condition_01 row, so with several conditions
			// the last one decides the icon, title and help key.
			userQuest["conditions"].ForEach
			(
				tmpCondition => 
				{
					string condition_state = tmpCondition["status"]["fulfilled"].ToString();
					tmpConditionContent.gameObject.SetActive(true);
					if (condition_state.ToLower() == "true"){tmpCondition_status.spriteName = "ico_complete_normal";}
					else{tmpCondition_status.spriteName = "ico_complete_disabled";}
					ConditionContent.Find("condition_01").Find("condition_title").GetComponent<UILabel>().text = tmpCondition["title_" + _dontDestroy.pLanguage].ToString().Trim();
					// The help icon is shown only when the hint has no colon and no space, so that
					// the hint can serve as part of a key such as "btn_help-" plus the hint.
					if (tmpCondition["hint_" + _dontDestroy.pLanguage].ToString().IndexOf(":") < 0 && tmpCondition["hint_" + _dontDestroy.pLanguage].ToString().IndexOf(" ") < 0)
					{
						tmpCondition_help_ico.gameObject.SetActive(true);
						tmpCondition_help_ico.GetComponent<RENROFENButton>().pBtnOriginalKey = "btn_help-" + tmpCondition["hint_" + _dontDestroy.pLanguage].ToString();
					}else{tmpCondition_help_ico.gameObject.SetActive(false);}
				}
			);
        }
        else if (quest_path == "tutorial" && userQuest["sequence_id"].ToString() == "11")
        {
            // Tutorial step 11 hides the whole conditions area; on tablets it also shrinks the
            // panel and moves it down.
            conditions.transform.parent.gameObject.SetActive(false);
            tutorial_specials_wrapper.SetActive(false);
            if (RENROFENBehaviour._dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET)
            {
                quest_background.height = 315;
                transform.localPosition = new Vector2(0, -65);
            }
        }
        else
        {
			int condition_counter = 0;
			conditions.SetActive(true);
			ConditionContent = conditions.transform;
			ConditionContent.Find("condition_01").gameObject.SetActive(false);
            ConditionContent.Find("condition_02").gameObject.SetActive(false);
			userQuest["conditions"].ForEach
			(
				tmpCondition => 
				{
					condition_counter++;
					// The counter maps conditions to rows by position: 1 gives condition_01 and 2
					// gives condition_02. A third condition looks up condition_03 and is skipped
					// when Find returns null.
					tmpConditionContent = ConditionContent.Find("condition_0" + condition_counter);
					if(tmpConditionContent != null)
					{
						string condition_state = tmpCondition["status"]["fulfilled"].ToString();
						string condition_current = tmpCondition["status"]["current"].ToString();
						tmpConditionContent.gameObject.SetActive(true);
						tmpCondition_status = tmpConditionContent.Find("ico_status").GetComponent<UISprite>();
						tmpCondition_help_ico = tmpConditionContent.Find("help_icon");
						if (condition_state.ToLower() == "true"){tmpCondition_status.spriteName = "ico_complete_normal";}
						else{tmpCondition_status.spriteName = "ico_complete_disabled";}
						
						tmpConditionContent.Find("condition_title").GetComponent<UILabel>().text = tmpCondition["title_" + _dontDestroy.pLanguage].ToString().Trim();
						// Conditions whose measure key contains "gui-clicked-" show no progress
						// line.
						if (tmpCondition["measure_key"].ToString().IndexOf("gui-clicked-") < 0)
						{
							string prefix = String.Empty;
							// The label prefix comes from the quest, not the condition: "request_"
							// plus the language for row 1 and "hint_" plus the language for row 2.
							// The line reads prefix, formatted current value, the localized "of"
							// label and the target.
							if (condition_counter == 1)prefix = "request_" + _dontDestroy.pLanguage;
							if (condition_counter == 2)prefix = "hint_" + _dontDestroy.pLanguage;
							tmpConditionContent.Find("current").GetComponent<UILabel>().text = userQuest[prefix] + " " + _dontDestroy.number_format(condition_current, 0) + " " + _dontDestroy.pLocalizedText.GetLocalizedLabel("gui_label_of") + " " + tmpCondition["target_" + _dontDestroy.pLanguage].ToString();
						}else{tmpConditionContent.Find("current").GetComponent<UILabel>().text = String.Empty;}
						if (tmpCondition["hint_" + _dontDestroy.pLanguage].ToString().IndexOf(":") < 0 && tmpCondition["hint_" + _dontDestroy.pLanguage].ToString().IndexOf(" ") < 0)
						{
							tmpCondition_help_ico.gameObject.SetActive(true);
							tmpCondition_help_ico.GetComponent<RENROFENButton>().pBtnOriginalKey = "btn_help-" + tmpCondition["hint_" + _dontDestroy.pLanguage].ToString();
						}else{tmpCondition_help_ico.gameObject.SetActive(false);}
					}
				}
			);
		}
        // Statuses other than accepted and fulfilled leave the status icon and the action button
        // state as they are.
        if (userQuest["status"].ToString() == "accepted")
        {
            gameObject.transform.Find("ico_quest_status").GetComponent<UISprite>().spriteName = "ico_incomplete";
            btn_quest_action.GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.INACTIVE);
        }
        if (userQuest["status"].ToString() == "fulfilled")
        {
            gameObject.transform.Find("ico_quest_status").GetComponent<UISprite>().spriteName = "ico_complete_big";
            btn_quest_action.GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);
        }

        // The quest path is stored on the button so that its handler knows which path to complete.
        btn_quest_action.GetComponentInChildren<RENROFENButton>().pAdditionalData["quest_path"] = quest_path;
        _dontDestroy.pGUIDependent.PositionGUIWindow(this.gameObject);
	}

    /// <summary>
    /// Handles tutorial step 1 only: additional[0] is the validated world name and additional[1]
    /// the triggering button. Any other sequence_id does nothing.
    /// </summary>
    public void CustomCalls(string sequence_id, params object[] additional)
    {
        if (sequence_id == "1")
        {
            List<When> calls = new List<When>();
            When custom_call, completeQuestCall;
            // If the name is unchanged, only a measure for setting the city name is recorded.
            // Otherwise the new world name is saved. In both cases the tutorial quest is then
            // completed, in the same batch.
            if (additional[0].ToString() == _dontDestroy.pUser.pUserWorldName)
            {
                custom_call = new When { url = "/measure/minmax", post_form = new Dictionary<string, string>() { { "key", "user-set-cityname" }, { "val", "1" } } };
                completeQuestCall = new When { url = "/worldquest/complete", post_form = new Dictionary<string, string>() { { "path", "tutorial" } } };
            }
            else
            {
                custom_call = new When { url = "/my/set_userdata", post_form = new Dictionary<string, string>() { { "worldname", additional[0].ToString() } } };
                completeQuestCall = new When { url = "/worldquest/complete", post_form = new Dictionary<string, string>() { { "path", "tutorial" } } };
            }
            calls.Add(custom_call);
            calls.Add(completeQuestCall);
            RENROFENButton tmpButton = null;
            if (additional[1] != null)
            {
                // The "as" cast gives null if the argument is not a button, so the callback may
                // receive a null button.
                tmpButton = additional[1] as RENROFENButton;
            }
            // The callback arguments carry a fixed action tag, the tutorial path, the chosen name
            // and the button.
            _connection.When(calls, "HandleQuestCallResult", new object[] { "complete_tutorial_sequence", "tutorial", additional[0].ToString(), tmpButton });
        }
    }
	
	public void HandleAction(string action, String path, RENROFENButton triggerButton)
	{
        // Only "complete" is handled; any other action does nothing.
        switch (action)
        {
			case "complete":
                try
                {
                    if (_questData["path"].ToString().ToLower() == "tutorial" && _questData["sequence_id"].ToString() == "1")
                    {
                        string worldname = tutorial_specials_wrapper.transform.Find("condition_01").GetComponentInChildren<UIInput>().value;
                        Regex rg = new Regex(@"^[a-zA-Z0-9-_]{2,50}$");
                        // The trimmed value is checked for length and characters, compared
                        // with the stored world name and sent as the new name.
                        string trimmed_name = worldname.Trim().Replace("\b", String.Empty);
                        // The length checks run before the pattern so each case gets its own error
                        // key. For example, "  a " trims to "a" with length 1 and reports the
                        // too-short error.
                        if (trimmed_name.Length < 2)
                        {
                            _dontDestroy.HandleErrors("error_name_too_short_mobile", "error", "error_main_headline");
                            triggerButton.ToggleBtnState(BtnState.INACTIVE);
                            // This break leaves the switch, so a failed validation also skips the
                            // tutorial-state updates below.
                            break;
                        }
                        if (trimmed_name.Length > 50)
                        {
                            _dontDestroy.HandleErrors("error_name_too_long_mobile", "error", "error_main_headline");
                            triggerButton.ToggleBtnState(BtnState.INACTIVE);
                            break;
                        }
                        if (!rg.IsMatch(trimmed_name))
                        {
                            _dontDestroy.HandleErrors("error_name_restr_char_mobile", "error", "error_main_headline");
                            triggerButton.ToggleBtnState(BtnState.INACTIVE);
                            break;
                        }
                        CustomCalls("1", trimmed_name, triggerButton);
                    }
                    else
                    {
                        // Any quest other than tutorial step 1 is completed with one call for the
                        // given path, passing an empty name to the callback.
                        When completeQuestCall = new When { url = "/worldquest/complete", post_form = new Dictionary<string, string>() { { "path", path } } };
                        List<When> calls = new List<When>();
                        calls.Add(completeQuestCall);
                        _connection.When(calls, "HandleQuestCallResult", new object[] { action, path, String.Empty, triggerButton });
                    }
                    // These steps run after the calls are handed to _connection.When, not from the
                    // callback.
                    if (_questData["path"].ToString().ToLower() == "tutorial" && _questData["sequence_id"].ToString() == "11")
                    {
                        _dontDestroy.pUser.pTutorial_active = false;
                    }
                    if (_questData["path"].ToString().ToLower() == "tutorial" && _questData.ToString().ToLower() != "false")
                    {
                        _dontDestroy.pTutHandler.SetTutorialState(_questData);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions here, such as missing keys in _questData, are only logged and the
                    // action is dropped.
                    Debug.Log("I guess _questData is empty => " + e.ToString());
                }
				break;
        }
	}
}
