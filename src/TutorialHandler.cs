/*
 * Drives the in-game tutorial from the world's userQuest tutorial token. It unlocks GUI buttons
 * step by step, shows or hides the arrow children of registered TutorialItem objects, checks the
 * step-one text input and, for some steps, sends measure calls to the server after a delay.
 * SetTutorialState is the entry point: it caches the token in _questData, which every other method
 * then reads, and starts the delayed auto-fulfil and the menu and arrow passes. TutorialItem
 * objects fill _ItemsList through pItemsList, keyed by their step number as a string. Step ids are
 * compared as strings but also parsed with int.Parse, so a non-numeric sequence_id throws.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;
using Aperture;

public class TutorialHandler : RENROFENBehaviour
{
    /// <summary>
    /// Maps a step id to the button names that step unlocks. HandleMenus opens every list from step
    /// 1 up to the current one, so unlocks accumulate. There is no entry for step 8, and step 10
    /// opens nothing new.
    /// </summary>
    private Dictionary<string, List<string>> activation_queue;
    /// <summary>
    /// Set when HandleAutoFullFill issues a server call, and blocks further calls while true. Only
    /// the public pCurrently_calling setter can clear it again.
    /// </summary>
    private bool _currently_calling = false;
    /// <summary>
    /// Starts as the JSON boolean false, which the checks below treat as no tutorial. They
    /// lower-case ToString because a boolean JValue prints as "False".
    /// </summary>
    private JToken _questData  = JToken.Parse("false");
    /// <summary>
    /// Maps a step id to the GameObjects whose TutorialItem registered for that step.
    /// TutorialItem.Start fills it, and HandleArrows and HandleOnInput read it.
    /// </summary>
    private Dictionary<string, List<GameObject>> _ItemsList = new Dictionary<string, List<GameObject>>();

    public bool pCurrently_calling {get{return _currently_calling;} set{_currently_calling = value;}}
    public Dictionary<string, List<GameObject>> pItemsList {get{return this._ItemsList;} set{this._ItemsList = value;}}

	/// <summary>
	/// Builds the unlock table once per instance, before SetTutorialState can reach it through
	/// HandleMenus.
	/// </summary>
	new protected void Awake()
    {
        activation_queue = new Dictionary<string, List<string>>();
        activation_queue["1"] = new List<string>{"quest_tab_tutorial", "btn_help", "btn_settings", "gui_mail"};
        activation_queue["2"] = new List<string>{"btn_menu_building", "item_additional"};
        activation_queue["3"] = new List<string>{"btn_menu_building", "item_plant"};
        activation_queue["4"] = new List<string>{"btn_ico_energy", "btn_user_energy"};
        activation_queue["5"] = new List<string>{"btn_ico_coins", "btn_user_coins"};
        activation_queue["6"] = new List<string>{"btn_ico_citizen", "btn_user_citizen", "toggle_satisfaction"};
        activation_queue["7"] = new List<string>{"toggle_points", "toggle_highscore"};
        activation_queue["9"] = new List<string>{"btn_menu_technology"};
    }

    /// <summary>
    /// Reads the tutorial token from the world data and acts on its step. Below 11 it schedules the
    /// automatic fulfil and, when the user's tutorial is active, refreshes the arrows; at exactly
    /// 11 it asks InitGame to fetch the quest after a second. Menus are refreshed only for a real
    /// tutorial token; with false, null or empty the buttons keep their current states.
    /// </summary>
    public void SetTutorialState(JToken TutorialData)
    {
        JToken _userQuest = _dontDestroy.pWorld.worldData["userQuest"] as JToken;
        _questData = _userQuest["tutorial"];
        if(_questData != null && _questData.ToString().ToLower() != "false" && _questData.ToString() != string.Empty)
        {
            // A step of 11 or above skips the auto-fulfil and the arrows. Only 11 itself triggers
            // the quest fetch, so 12 or more gets nothing here but the menu pass.
            if(_questData["sequence_id"] != null && int.Parse(_questData["sequence_id"].ToString()) < 11)
            {
                // The coroutine waits 10 s on phones, 5 s otherwise, then calls
                // HandleAutoFullFill, which does nothing unless the status is still accepted.
                StartCoroutine(WaitTillFullfill());
                if(_dontDestroy.pUser.pTutorial_active)
                {
                    // Called through the shared handler reference, which TutorialItem.Awake fills
                    // with the object named _TutorialHandler.
                    _dontDestroy.pTutHandler.HandleArrows();
                }
            }
            else if(_questData["sequence_id"] != null && int.Parse(_questData["sequence_id"].ToString()) == 11)
            {
                StartCoroutine(_dontDestroy.pInitGame.GetQuestAfterOneSecond());
            }
            // handle menus
            HandleMenus();
        }
    }

    public void RetryAutoFulfill()
    {
        // Schedules another HandleAutoFullFill attempt after two seconds; that attempt still does
        // nothing while _currently_calling is true.
        StartCoroutine(CustomRetryYield());
    }

    public IEnumerator CustomRetryYield()
    {
        yield return new WaitForSeconds(2f);
        HandleAutoFullFill();
    }

    public IEnumerator WaitTillFullfill()
    {
        if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE){yield return new WaitForSeconds(10f);}
        else{yield return new WaitForSeconds(5f);}
        HandleAutoFullFill();
    }

    /// <summary>
    /// Sets the active state of each tutorial_arrow child of the items registered for the current
    /// step. Step 1 is left out here, because HandleOnInput drives its arrow. An arrow is hidden
    /// once the step is fulfilled or when the item has no hide list. Otherwise it starts visible,
    /// is hidden when any element in its hide list is showing, and then step-specific rules may
    /// hide it. Items that are inactive or have no arrow child are skipped and keep their arrow
    /// state.
    /// </summary>
    public void HandleArrows()
    {
        if (_questData != null && _questData.ToString().ToLower() != "false" && _questData["sequence_id"] != null && _questData["status"] != null)
        {
            string sequence_id = _questData["sequence_id"].ToString();
            string state = _questData["status"].ToString();
            bool show_arrow = true;

            // Looked up once per call by slug; the step rules below read their level and
            // scheduled_action.
            Building goc = _dontDestroy.pGrid.GetWorldBuilding("slug", "goc");
            Building srdcc = _dontDestroy.pGrid.GetWorldBuilding("slug", "srdcc");
            Building ssgp = _dontDestroy.pGrid.GetWorldBuilding("slug", "ssgp");
            Building ccgpp = _dontDestroy.pGrid.GetWorldBuilding("slug", "ccgpp");
            // Holds the parent of the item being checked; steps 8 and 9 decide by its name.
            Transform tmpParent = null;
            if (_ItemsList.ContainsKey(sequence_id) && int.Parse(sequence_id) > 1)
            {
            AotSafe.ForEach(_ItemsList[sequence_id], tmpGameObject => {
                if (tmpGameObject != null && tmpGameObject.activeInHierarchy && tmpGameObject.transform.Find("tutorial_arrow") != null)
                {
                    // Each listed object was added by its own TutorialItem.Start, so it carries
                    // this component.
                    GameObject[] pHideArrowsIfObjVisible = tmpGameObject.GetComponent<TutorialItem>().pHideArrowsIfElemVisible;
                    if(state != "fulfilled" && pHideArrowsIfObjVisible != null)
                    {
                        // show_arrow is shared by every item in the loop, so it is reset for each
                        // one before the rules below run.
                        show_arrow = true;
                        tmpParent = tmpGameObject.transform.parent;

                        // With an empty hide list the step-specific rules are skipped too, so the
                        // arrow stays visible until the step is fulfilled.
                        if (pHideArrowsIfObjVisible.Length > 0)
                        {
                            AotSafe.ForEach(pHideArrowsIfObjVisible, tmpHideIfVis => {
                                if(tmpHideIfVis != null)
                                {
                                    // An element counts as showing when it is a visible GUI window
                                    // by name or is active in the hierarchy.
                                    if(_dontDestroy.pGUIDependent.IsWindowVisible(tmpHideIfVis.name) || tmpHideIfVis.activeInHierarchy)
                                    {
                                        show_arrow = false;
                                    }
                                }
                            });

                            //special cases
                            string tmpSelectedBuildingSlug = string.Empty;

                            Building tmpSelectedBuilding = null;
                            // The building info window may not have been loaded yet. In that case
                            // no building counts as selected and the slug stays empty.
                            if(_dontDestroy.pInitGame.pGuis.ContainsKey("GUIWindow_building_info"))
                            {
                                tmpSelectedBuilding = _dontDestroy.pInitGame.pGuis["GUIWindow_building_info"].GetComponent<BuildingInformationWindow>().pSelectedBuilding;
                            }

                            if(tmpSelectedBuilding != null)
                            {
                                tmpSelectedBuildingSlug = tmpSelectedBuilding.slug;
                            }

                            if(sequence_id == "2")
                            {
                                // A building counts as placed when it has a level and is not being
                                // bulldozed, or when it is being built. For example, goc at level
                                // 1 with no scheduled action hides the arrow, while goc at level 1
                                // being bulldozed shows it again.
                                if((goc.level > 0 && goc.scheduled_action != "bulldoze") || goc.scheduled_action == "build")
                                {
                                    show_arrow = false;
                                }
                            }
                            else if(sequence_id == "3")
                            {
                                if((ccgpp.level > 0 && ccgpp.scheduled_action != "bulldoze") || ccgpp.scheduled_action == "build")
                                {
                                    show_arrow = false;
                                }
                            }
                            else if(sequence_id == "6")
                            {
                                // Each condition carries a measure_key and a fulfilled flag, and
                                // each key hides the arrows on the buttons that report it. The
                                // return leaves the callback for that one condition only, not the
                                // loop.
                                AotSafe.ForEach(_questData["conditions"], tmpCondition => {
                                    string tmpStatus = tmpCondition["status"]["fulfilled"].ToString();
                                    string tmpMeasureKey = tmpCondition["measure_key"].ToString();

                                    if(tmpMeasureKey == "gui-clicked-population-display" && tmpStatus.ToLower() == "true")
                                    {
                                        if(tmpGameObject.name == "btn_ico_citizen" || tmpGameObject.name == "btn_user_citizen")
                                        {
                                            show_arrow = false;
                                            return;
                                        }
                                    }

                                    if(tmpMeasureKey == "gui-clicked-happiness-window" && tmpStatus.ToLower() == "true")
                                    {
                                        if(tmpGameObject.name == "toggle_satisfaction")
                                        {
                                            show_arrow = false;
                                        }
                                    }
                                });
                            }
                            else if (sequence_id == "8") {
                                // Step 8 shows the extend-button arrow only while goc is the
                                // building selected in the info window, and keeps the arrow on goc
                                // itself; arrows under any other parent are hidden.
                                if (tmpParent.name == "btn_extend" && tmpSelectedBuildingSlug != "goc") {
                                    show_arrow = false;
                                } else if(tmpParent.name != "goc" && tmpParent.name != "btn_extend") {
                                    show_arrow = false;
                                }
                            }
                            else if (sequence_id == "9") {
                                // Step 9 follows the same pattern for two buildings: extend goes
                                // with ssgp and upgrade goes with ccgpp. For example, an arrow
                                // under btn_upgrade while ssgp is selected is hidden.
                                if (tmpParent.name == "btn_extend" && tmpSelectedBuildingSlug != "ssgp") {    
                                    show_arrow = false; 
                                }
                                else if (tmpParent.name == "btn_upgrade" && tmpSelectedBuildingSlug != "ccgpp") {
                                    show_arrow = false;
                                }

                                if (tmpParent.name != "ccgpp" && tmpParent.name != "ssgp" && tmpParent.name != "btn_extend" && tmpParent.name != "btn_upgrade") {
                                    show_arrow = false;
                                }

                                // The arrow on a building itself goes away once the building is
                                // above level 1 or has an upgrade or extend scheduled.
                                if (tmpParent.name == "ssgp") {
                                    if (ssgp.scheduled_action == "upgrade" || ssgp.scheduled_action == "extend" || ssgp.level > 1) {
                                        show_arrow = false;
                                    }
                                }

                                if (tmpParent.name == "ccgpp") {
                                    if (ccgpp.scheduled_action == "upgrade" || ccgpp.scheduled_action == "extend" || ccgpp.level > 1) {
                                        show_arrow = false;
                                    }
                                }                            
                            }
                            else if (sequence_id == "10") {
                                // Step 10 swaps arrows as srdcc is placed: the building-menu arrow
                                // goes once srdcc is placed or being built, and the technology
                                // arrow appears only from then on.
                                if (tmpGameObject.name == "btn_menu_building") {
                                    if((srdcc.level > 0 && srdcc.scheduled_action != "bulldoze") || srdcc.scheduled_action == "build") {
                                        show_arrow = false;
                                    }
                                }

                                if (tmpGameObject.name == "btn_menu_technology") {
                                    if(srdcc.level < 1 || srdcc.scheduled_action == "bulldoze") {
                                        show_arrow = false;
                                    }
                                }

                                // While the buildings menu is open, each pass sets its scroll bar
                                // to 1.0, holding the list at that end of its range.
                                if(_dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_buildingsmenu") && _dontDestroy.pInitGame.pGuis.ContainsKey("GUIWindow_buildingsmenu") && _dontDestroy.pInitGame.pGuis["GUIWindow_buildingsmenu"] != null) {
                                    _dontDestroy.pInitGame.pGuis["GUIWindow_buildingsmenu"].transform.Find("Window").GetComponentInChildren<UIScrollBar>().value = 1.0f;
                                }
                            }
                        }
                    }
                    else
                    {
                        // A fulfilled step or an item without a hide list hides its arrow.
                        show_arrow = false;
                    }
                    tmpGameObject.transform.Find("tutorial_arrow").gameObject.SetActive(show_arrow);
                }
            });
            }
        }
    }

    /// <summary>
    /// Sets the state of every object tagged GUI_btn that has a RENROFENButton. With a tutorial
    /// step, each button is first made inactive with the tutorial tooltip, then re-enabled if it
    /// appears in the unlock lists up to the current step. A button that was selected before the
    /// pass stays selected. For example, at step 3 the lists for steps 1, 2 and 3 apply, so
    /// btn_menu_building and item_plant open but btn_ico_energy stays inactive.
    /// </summary>
    public void HandleMenus()
    {
        bool selected = false;
        // With no tutorial (the false token) there is no step, and the buttons follow menu_access.
        string sequence_id = _questData is JObject && _questData["sequence_id"] != null ? _questData["sequence_id"].ToString() : string.Empty;
        GameObject[] btns = GameObject.FindGameObjectsWithTag("GUI_btn");

        RENROFENButton tmpBtnScript = null;
        Tooltip tmpBtnTooltip = null;

        AotSafe.ForEach(btns, tmpBtn => {
            tmpBtnScript = tmpBtn.GetComponent<RENROFENButton>();
            if(tmpBtnScript != null)
            {
                if(sequence_id != string.Empty)
                {
                    // Captured before the reset below, which would otherwise lose the selected
                    // state.
                    selected = tmpBtnScript.pBtnState == BtnState.SELECTED;

                    tmpBtnScript.ToggleBtnState(BtnState.INACTIVE);
                    tmpBtnTooltip = tmpBtn.GetComponent<Tooltip>();
                    if(tmpBtnTooltip != null)
                    {
                        tmpBtnTooltip.HandleTooltip("tutorial");
                    }

                    if(sequence_id == "11")
                    {
                        // At step 11 the unlock table is ignored and menu_access alone decides.
                        if(tmpBtnScript.pAdditionalData["menu_access"] != "false")
                        {
                            if(tmpBtnTooltip != null)
                            {
                                tmpBtnTooltip.HandleTooltip("normal");
                            }
                            tmpBtnScript.ToggleBtnState(BtnState.ACTIVE);
                        }
                    }
                    else
                    {

                        // Walks every step up to the current one, so each earlier step's buttons
                        // stay open. Keys missing from the table, such as 8, are skipped.
                        for (int i = 1; i <= int.Parse(sequence_id); i++)
                        {
                            if(activation_queue.ContainsKey(i.ToString()))
                            {

                                AotSafe.ForEach(activation_queue[i.ToString()].ToArray(), tmpBtnToActivate => {
                                    if(tmpBtn.name == tmpBtnToActivate)
                                    {
                                        // A selected button goes back to SELECTED without the
                                        // menu_access check.
                                        if(selected)
                                        {
                                            tmpBtnScript.ToggleBtnState(BtnState.SELECTED);
                                        }
                                        else
                                        {
                                            tmpBtnScript.ToggleBtnState(BtnState.ACTIVE);
                                            
                                            // A button marked without menu access is switched
                                            // back, so it ends inactive even though its step has
                                            // been reached.
                                            if(tmpBtnScript.pAdditionalData["menu_access"] == "false")
                                            {
                                                tmpBtnScript.ToggleBtnState(BtnState.INACTIVE);
                                            }
                                        }

                                        if(tmpBtnTooltip != null)
                                        {
                                            tmpBtnTooltip.HandleTooltip("normal");
                                        }
                                    }
                                });
                            }
                        }
                    }
                }
                else
                {
                    // Without a tutorial only menu_access decides. Buttons with "false" keep
                    // whatever state they had, since nothing resets them in this branch.
                    if(tmpBtnScript.pAdditionalData["menu_access"] != "false")
                    {
                        tmpBtnScript.ToggleBtnState(BtnState.ACTIVE);
                        if(tmpBtnTooltip != null)
                        {
                            tmpBtnTooltip.HandleTooltip("normal");
                        }
                    }
                }
            }
        });
    }

    /// <summary>
    /// Checks the text typed into the step-1 input and switches the quest between fulfilled and
    /// accepted. It acts only while the quest window is visible, its action button is active and
    /// not IDLE, the step-1 item is registered and the current step is 1.
    /// </summary>
    public void HandleOnInput(GameObject changedElement, string input_value)
    {
        RENROFENButton tmpQuestActionBtn = _dontDestroy.pInitGame.pGuis["GUIWindow_quest"].transform.Find("btn_quest_action").GetComponentInChildren<RENROFENButton>();
        if(tmpQuestActionBtn != null && tmpQuestActionBtn.gameObject.activeInHierarchy && tmpQuestActionBtn.pBtnState != BtnState.IDLE && changedElement != null && changedElement.activeInHierarchy &&  _ItemsList["1"] != null && _ItemsList["1"][0] != null && _questData != null && _questData.ToString().ToLower() != "false" && _dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_quest") && _questData["sequence_id"].ToString() == "1")
        {
            // Accepts 2 to 50 letters, digits, '-' or '_', as the quest's own check does.
            Regex allowedTutorialInputRegex = new Regex("^[a-zA-Z0-9-_]{2,50}$");
            // Surrounding whitespace and backspace characters are removed before the check, so "
            // ab " passes as "ab".
            string tmpReplacedInputValue = input_value.Trim().Replace("\b", string.Empty);
            try
            {
                if (changedElement.name == "tutorial_input" && tmpReplacedInputValue.Length >= 2 && allowedTutorialInputRegex.IsMatch(tmpReplacedInputValue))
                {
                    _ItemsList["1"][0].transform.Find("tutorial_arrow").gameObject.SetActive(true);
                    // Writes into the token taken from the world data, so HandleArrows and
                    // HandleAutoFullFill later read this new status.
                    _questData["status"] = "fulfilled";
                    // The condition icon in the quest window and the tutorial tab icon in the
                    // quest menu are both switched, and the action button is made clickable.
                    _dontDestroy.pInitGame.pGuis["GUIWindow_quest"].GetComponent<Quest>().tutorial_specials_wrapper.transform.Find("condition_01").Find("ico_status").GetComponent<UISprite>().spriteName = "ico_complete_normal";
                    tmpQuestActionBtn.ToggleBtnState(BtnState.ACTIVE);
                    _dontDestroy.pGUIIndependent.QuestMenu.transform.Find("quest_tab_tutorial").transform.Find("ico_quest_type").GetComponent<UISprite>().spriteName = "resolved_tutorial";
                }
                else if(changedElement.name == "tutorial_input")
                {
                    // Applies the same test again, so shortening the text below two characters or
                    // typing an invalid one reverts the quest to accepted and hides the arrow.
                    if(tmpReplacedInputValue.Length < 2 || !allowedTutorialInputRegex.IsMatch(tmpReplacedInputValue))
                    {
                        _ItemsList["1"][0].transform.Find("tutorial_arrow").gameObject.SetActive(false);
                        _questData["status"] = "accepted";
                        _dontDestroy.pInitGame.pGuis["GUIWindow_quest"].GetComponent<Quest>().tutorial_specials_wrapper.transform.Find("condition_01").Find("ico_status").GetComponent<UISprite>().spriteName = "ico_complete_disabled";
                        tmpQuestActionBtn.ToggleBtnState(BtnState.INACTIVE);
                        _dontDestroy.pGUIIndependent.QuestMenu.transform.Find("quest_tab_tutorial").transform.Find("ico_quest_type").GetComponent<UISprite>().spriteName = "unsolved_tutorial";
                    }
                }
            }
            catch(Exception e)
            {
                // Any failed lookup in the chains above, such as a missing arrow or icon child,
                // ends up here and is only logged. The steps already done stay in place.
                Debug.LogError("It seems that the arrow for the tutorial-quest doesn't exist - " + e);
            }
        }
    }

    /// <summary>
    /// Sends the server the measure events for steps that need no player action. It does so only
    /// while the step's status is accepted and no call is outstanding. Steps 4 and 5 send one
    /// event, steps 6 and 7 send two, and step 11 opens the world quest. Any other step sends
    /// nothing and leaves _currently_calling false. The replies go to HandleCustomQuestCall by
    /// name.
    /// </summary>
    public void HandleAutoFullFill()
    {
        if(_questData != null && _questData.ToString().ToLower() != "false" && _questData.ToString().ToLower() != string.Empty && _questData["status"] != null && _questData["status"].ToString() == "accepted")
        {
            string sequence_id = _questData["sequence_id"].ToString();
            When tmpWhen1 = null;
            When tmpWhen2 = null;

            if(!_currently_calling)
            {
                if(sequence_id == "4")
                {
                    // Set before the request is queued, so a retry or a second coroutine arriving
                    // in the meantime does nothing.
                    _currently_calling = true;
                    tmpWhen1 = new When(){url = "/measure/minmax", post_form = new Dictionary<string, string>(){{"key", "gui-clicked-energy-bilance"}, {"val", "1"}}};
                }
                else if(sequence_id == "5")
                {
                    _currently_calling = true;
                    tmpWhen1 = new When(){url = "/measure/minmax", post_form = new Dictionary<string, string>(){{"key", "gui-clicked-finance-bilance"}, {"val", "1"}}};
                }
                else if(sequence_id == "6")
                {
                    _currently_calling = true;
                    tmpWhen1 = new When(){url = "/measure/minmax", post_form = new Dictionary<string, string>(){{"key", "gui-clicked-happiness-window"}, {"val", "1"}}};
                    tmpWhen2 = new When(){url = "/measure/minmax", post_form = new Dictionary<string, string>(){{"key", "gui-clicked-population-display"}, {"val", "1"}}};
                }
                else if(sequence_id == "7")
                {
                    _currently_calling = true;
                    tmpWhen1 = new When(){url = "/measure/minmax", post_form = new Dictionary<string, string>(){{"key", "gui-clicked-points-window"}, {"val", "1"}}};
                    tmpWhen2 = new When(){url = "/measure/minmax", post_form = new Dictionary<string, string>(){{"key", "gui-clicked-highscore-window"}, {"val", "1"}}};
                }
                else if(sequence_id == "11")
                {
                    _currently_calling = true;
                    tmpWhen1 = new When(){url = "/worldquest/open"};
                }

                List<When> tmpAr_whens = new List<When>();
                if(tmpWhen1 != null)
                {
                    tmpAr_whens.Add(tmpWhen1);
                }
                if(tmpWhen2 != null)
                {
                    tmpAr_whens.Add(tmpWhen2);
                }
                // Only steps that built at least one request reach the connection.
                if(tmpAr_whens.Count > 0)
                {
                    _connection.When(tmpAr_whens, "HandleCustomQuestCall");
                }
            }
        }
    }
}
