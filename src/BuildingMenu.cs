/*
 * Refreshes a building menu from world data, reading every input through _dontDestroy. Each
 * building in the shared list that has a slot class is matched by id against the given infos, and
 * its menu item under scroll_view_<slot_class> is updated: title, cost labels and their colours,
 * button sprite and state, lock icon and tooltip. Lock and tooltip depend on the tutorial quest's
 * sequence_id, the technology and userTechnology lists, and special rules for prestige buildings
 * and the "emb" slug. After the items are updated, InitMenu opens one tab through ToggleInnerView,
 * hides the coal gas menu and positions the window. Every Find result is dereferenced directly, so
 * each named child in the hierarchy must exist.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Aperture;

/// <summary>
/// The component declares no fields of its own, so every call rebuilds all item state from
/// _dontDestroy and the argument.
/// </summary>
public class BuildingMenu : RENROFENBehaviour
{
	// Use this for initialization
	public void InitMenu (JToken shortBuildingInfos)
	{
        // Both lists are captured by the nested delegates below and iterated again for every
        // building that reaches the lock branch.
        JToken allTechnologies = _dontDestroy.pWorld.worldData["technology"] as JToken;
        JToken userTechnologies = _dontDestroy.pWorld.worldData["userTechnology"] as JToken;

        // userQuest["tutorial"] is either a value whose text is "false" (in any case) or an object
        // with a sequence_id, and both the per-item gating and the tab choice at the end rely on
        // that shape.
        JToken userQuest = _dontDestroy.pWorld.worldData["userQuest"] as JToken;

        AotSafe.ForEach(_dontDestroy.pBuildingList, delegate(Building tmpBuilding) {
            if (tmpBuilding.slot_class != string.Empty)
            {
                // Every building with a non-empty slot_class is matched against each entry of
                // shortBuildingInfos by id. A building with no matching entry is left untouched, and
                // duplicate ids are applied again, so the last match wins.
                AotSafe.ForEach(shortBuildingInfos, delegate(JToken shortInfo) {
                    // The id is parsed from text, so a missing or non-numeric id throws and ends
                    // the whole loop.
                    if (int.Parse(shortInfo["id"].ToString()) == tmpBuilding.buildings_available_id)
                    {
                        // can_be_built is written back onto the shared Building object, not only
                        // onto this menu item.
                        tmpBuilding.can_be_built = (int)shortInfo["can_be_built"];

                        // availability starts as the server flag but is forced to 0 when a
                        // bulldoze or build is scheduled or the user already owns the building.
                        // For example, can_be_built 1 with user_buildings_id 42 gives availability
                        // 0.
                        int availability = tmpBuilding.can_be_built;

                        if (tmpBuilding.scheduled_action == "bulldoze" || tmpBuilding.scheduled_action == "build" || tmpBuilding.user_buildings_id != 0)
                        {
                            availability = 0;
                        }

                        string buildingName = tmpBuilding.title;

                        // Costs arrive as strings and are parsed as floats, and they are truncated
                        // to int later for the affordability check.
                        float tmpBuildingCredits = float.Parse(tmpBuilding.initial_level.cost_credits);
                        float tmpBuildingTP = float.Parse(tmpBuilding.initial_level.cost_tp);

                        string slotClass = tmpBuilding.slot_class;

                        string building_slug = tmpBuilding.slug;

                        // Items are found by naming convention:
                        // scroll_view_<slot_class>/ui_<slot_class>/<slug>/menu_item_<slug>.
                        Transform interfaceRoot = transform.Find("scroll_view_" + slotClass).Find("ui_" + slotClass);

                        Transform menuMainContainer = interfaceRoot.Find(building_slug);

                        RENROFENButton menuSlotBtn = menuMainContainer.Find("menu_item_" + building_slug).GetComponent<RENROFENButton>();

                        // The id, can_be_built, and later the built and locked flags are all
                        // stored as strings on the button.
                        menuSlotBtn.pAdditionalData["building_id"] = tmpBuilding.buildings_available_id.ToString();

                        menuSlotBtn.pAdditionalData["can_be_built"] = tmpBuilding.can_be_built.ToString();

                        // Only prestige items set interface_to_toggle; for other slot classes that
                        // key keeps whatever value it already had.
                        if(slotClass == "prestige")
                        {
                            menuSlotBtn.pAdditionalData["interface_to_toggle"] = "GUIWindow_building_info_prestige";
                        }

                        // An item counts as built when its level is above zero or a bulldoze is
                        // scheduled. Built items use the active info key and carry a GridBuilding
                        // component that points at the Building.
                        if (tmpBuilding.level > 0 || tmpBuilding.scheduled_action == "bulldoze")
                        {
                            menuSlotBtn.pAdditionalData["built"] = "true";

                            menuSlotBtn.pBtnOriginalKey = "btn_building_info_active";

                            // GridBuilding is added only once, and pBuilding is assigned only at
                            // that moment.
                            if (menuMainContainer.gameObject.GetComponent<GridBuilding>() == null)
                            {
                                menuMainContainer.gameObject.AddComponent<GridBuilding>();

                                menuMainContainer.gameObject.GetComponent<GridBuilding>().pBuilding = tmpBuilding;
                            }
                            else
                            {
                                // This branch needs level > 0 or a scheduled bulldoze, so level 0
                                // here means a building being bulldozed, and its existing
                                // component is removed. Unity's Destroy takes effect after the
                                // current frame.
                                if (menuMainContainer.gameObject.GetComponent<GridBuilding>() != null && tmpBuilding.level == 0)
                                {
                                    Destroy(menuMainContainer.gameObject.GetComponent<GridBuilding>());
                                }
                            }
                        }
                        else
                        {
                            menuSlotBtn.pAdditionalData["built"] = "false";

                            menuSlotBtn.pBtnOriginalKey = "btn_building_info";

                            // Unbuilt items drop any GridBuilding left over from an earlier call.
                            if (menuMainContainer.gameObject.GetComponent<GridBuilding>() != null)
                            {
                                Destroy(menuMainContainer.gameObject.GetComponent<GridBuilding>());
                            }
                        }

                        menuMainContainer.Find("building_name").GetComponent<UILabel>().text = buildingName;

                        // building costs
                        Transform buildingCosts = menuMainContainer.Find("building_costs");

                        Transform coinCosts = buildingCosts.Find("costs_coins");
                        Transform tpCosts = buildingCosts.Find("costs_tp");

                        Transform alreadyBuilt = buildingCosts.Find("already_built");

                        // Cost labels show only while the user owns no instance of this building;
                        // otherwise the already_built marker replaces them. Prestige items keep
                        // the labels active but blank.
                        if (tmpBuilding.user_buildings_id == 0)
                        {
                            coinCosts.gameObject.SetActive(true);
                            tpCosts.gameObject.SetActive(true);
                            alreadyBuilt.gameObject.SetActive(false);

                            if (slotClass != "prestige")
                            {
                                coinCosts.GetComponent<UILabel>().text = _dontDestroy.number_format(tmpBuildingCredits.ToString(), 0);
                                tpCosts.GetComponent<UILabel>().text = _dontDestroy.number_format(tmpBuildingTP.ToString(), 0);
                            }
                            else
                            {
                                coinCosts.GetComponent<UILabel>().text = string.Empty;
                                tpCosts.GetComponent<UILabel>().text = string.Empty;
                            }
                        }
                        else
                        {
                            coinCosts.gameObject.SetActive(false);
                            tpCosts.gameObject.SetActive(false);
                            alreadyBuilt.gameObject.SetActive(true);
                        }

                        // This is the same building_costs child found above, so the colours below
                        // apply to the same labels.
                        Transform currentBuildingCosts = menuMainContainer.Find("building_costs");

                        // credits (coins)
                        if ((int)tmpBuildingCredits > int.Parse(_dontDestroy.pUser.pUserStats["credits"].ToString()))
                        {
                            currentBuildingCosts.Find("costs_coins").GetComponent<UILabel>().color = Color.red;
                        }
                        else
                        {
                            currentBuildingCosts.Find("costs_coins").GetComponent<UILabel>().color = Color.white;
                        }

                        // tp (separate currency)
                        if ((int)tmpBuildingTP > int.Parse(_dontDestroy.pUser.pUserStats["tp"].ToString()))
                        {
                            currentBuildingCosts.Find("costs_tp").GetComponent<UILabel>().color = Color.red;
                        }
                        else
                        {
                            currentBuildingCosts.Find("costs_tp").GetComponent<UILabel>().color = Color.white;
                        }

                        // lock
                        menuMainContainer.Find("lock").gameObject.SetActive(false);

                        // Tutorial gating by sequence_id works like this: at 2 only goc is
                        // allowed; from 3 to 9, ccgpp and goc; at 10, srdcc, ccgpp and goc; above
                        // 10, everything. A sequence below 2, or a tutorial of "false", blocks
                        // nothing. For example, sequence_id 5 blocks srdcc but not ccgpp.
                        bool isInactiveByTutorial = false;

                        if (userQuest["tutorial"].ToString().ToLower() != "false")
                        {
                            if (int.Parse(userQuest["tutorial"]["sequence_id"].ToString()) == 2)
                            {
                                if (tmpBuilding.slug == "goc")
                                {
                                    isInactiveByTutorial = false;
                                }
                                else
                                {
                                    isInactiveByTutorial = true;
                                }
                            }
                            else if (int.Parse(userQuest["tutorial"]["sequence_id"].ToString()) >= 3 && int.Parse(userQuest["tutorial"]["sequence_id"].ToString()) < 10)
                            {
                                if (tmpBuilding.slug == "ccgpp" || tmpBuilding.slug == "goc")
                                {
                                    isInactiveByTutorial = false;
                                }
                                else
                                {
                                    isInactiveByTutorial = true;
                                }
                            }
                            else if (int.Parse(userQuest["tutorial"]["sequence_id"].ToString()) == 10)
                            {
                                if (tmpBuilding.slug == "srdcc" || tmpBuilding.slug == "ccgpp" || tmpBuilding.slug == "goc")
                                {
                                    isInactiveByTutorial = false;
                                }
                                else
                                {
                                    isInactiveByTutorial = true;
                                }
                            }
                            else if (int.Parse(userQuest["tutorial"]["sequence_id"].ToString()) > 10)
                            {
                                isInactiveByTutorial = false;
                            }
                        }

                        // default tooltip
                        string tooltip = buildingName;

                        // A tutorial-blocked item gets the fixed tutorial tooltip string instead
                        // of its name, although a technology tooltip below can still replace it.
                        if (isInactiveByTutorial)
                        {
                            tooltip = "gui_tooltip_tutorial";
                        }

                        // The branch below is entered when the item is unavailable, at level 0, or
                        // tutorial-blocked; it greys the image only for buildings the user does
                        // not own. Otherwise the else restores the full-colour image and normal
                        // sprite.
                        Color imageColor = Color.white;

                        // locked, not built yet
                        if (availability == 0 || tmpBuilding.level == 0 || isInactiveByTutorial)
                        {
                            if (tmpBuilding.user_buildings_id == 0)
                            {
                                imageColor = Color.gray;
                            }

                            // not enough credits or TP
                            if (availability == 0 || isInactiveByTutorial)
                            {
                                // The disabled background covers both unavailable and
                                // tutorial-blocked items.
                                menuSlotBtn.GetComponent<UIImageButton>().normalSprite = "building_btn_background_disabled";
                            }
                            // enough credits and TP
                            else if (availability == 1)
                            {
                                // Reaching here means the building is buildable but at level 0, so
                                // the grey set above is undone. An availability other than 0 or 1
                                // leaves the sprite unchanged.
                                menuSlotBtn.GetComponent<UIImageButton>().normalSprite = "building_btn_background_normal";

                                imageColor = Color.white;
                            }

                            menuSlotBtn.GetComponent<RENROFENButton>().transform.Find("building_img").GetComponent<UISprite>().color = imageColor;

                            if (isInactiveByTutorial)
                            {
                                // The tutorial state takes precedence; only items not blocked by
                                // the tutorial get their collider enabled.
                                menuSlotBtn.ToggleBtnState(BtnState.INACTIVE_BY_TUTORIAL);
                            }
                            else
                            {
                                menuSlotBtn.ToggleBtnState(BtnState.ENABLED_COLLIDER);
                            }
                        
                            // lock
                            menuSlotBtn.pAdditionalData["locked"] = "false";

                            // The user's tree names are collected first, so a technology whose
                            // tree the user has not started at all can be told apart from one at
                            // too low a level.
                            List<string> existingUserTechnologies = new List<string>();

							AotSafe.ForEach(userTechnologies, delegate(JToken tmpUserTechnology) {
                                existingUserTechnologies.Add(tmpUserTechnology["tech_tree"].ToString());
                            });

                            // visibility controls the lock icon and is shared across all
                            // technologies that unlock this slug, so with several matches the last
                            // one decides the lock. The tooltip keeps the text from the last match
                            // that left visibility true.
                            bool visibility = false;

                            string tmp_tech_tree = string.Empty;
                            int tmp_tech_level = 0;

							AotSafe.ForEach(allTechnologies, delegate(JToken tmpTechnology) {
                                if (tmpTechnology["unlocks_slug"] != null && tmpTechnology["unlocks_slug"].ToString() == building_slug)
                                {
                                    tmp_tech_tree = tmpTechnology.SelectToken("tech_tree").ToString();
                                    tmp_tech_level = int.Parse(tmpTechnology.SelectToken("level").ToString());

                                    // A tree the user has not started shows the lock but leaves
                                    // the locked flag at "false".
                                    if (!existingUserTechnologies.Contains(tmp_tech_tree))
                                    {
                                        visibility = true;
                                    }
                                    else
                                    {
										AotSafe.ForEach(userTechnologies, delegate(JToken tmpUserTechnology) {
                                            if (tmpUserTechnology["tech_tree"].ToString() == tmp_tech_tree)
                                            {
                                                // For example, with required level 3, a user level
                                                // of 2 locks the item and a user level of 3 unlocks
                                                // it. If the tree appears more than once in
                                                // userTechnologies, the last entry decides.
                                                if (int.Parse(tmpUserTechnology["level"].ToString()) < tmp_tech_level)
                                                {
                                                    visibility = true;

                                                    menuSlotBtn.GetComponent<RENROFENButton>().pAdditionalData["locked"] = "true";
                                                }
                                                else
                                                {
                                                    visibility = false;

                                                    menuSlotBtn.GetComponent<RENROFENButton>().pAdditionalData["locked"] = "false";
                                                }
                                            }
                                        });
                                    }

                                    if (visibility)
                                    {
                                        // The tooltip joins three localized parts with the
                                        // technology title in the current language
                                        // (title_<pLanguage>) and the required level.
                                        tooltip = _dontDestroy.pLocalizedText.GetLocalizedLabel("gui_hint_locked_building_part_1") + " " + tmpTechnology["title_" + _dontDestroy.pLanguage] + " " + _dontDestroy.pLocalizedText.GetLocalizedLabel("gui_hint_locked_building_part_2") + " " + tmp_tech_level + " " + _dontDestroy.pLocalizedText.GetLocalizedLabel("gui_hint_locked_building_part_3");
                                    }

                                }
                            });

                            // lock prestige buildings on menu init
                            if (slotClass == "prestige" && tmpBuilding.level == 0 && availability == 0)
                            {
                                // Prestige items at level 0 that are unavailable always show the
                                // lock, whatever the technology check gave. Because of the
                                // else-if, the emb rule applies only to items that did not match
                                // this one.
                                visibility = true;
                            }
                            else if (tmpBuilding.slug == "emb")
                            {
                                // emb stays locked while goc is below level 25, or at exactly 25
                                // with a build scheduled. For example, goc at level 24 locks it,
                                // while goc at 25 with no build keeps the technology result. These
                                // rules can only turn the lock on.
                                Building tmpBuildingGOC = _dontDestroy.pGrid.GetWorldBuilding("slug", "goc");

                                if (tmpBuildingGOC.level < 25 || (tmpBuildingGOC.level == 25 && tmpBuildingGOC.scheduled_action == "build"))
                                {
                                    visibility = true;
                                }
                            }

                            // The lock was hidden earlier for every item; only this branch can
                            // show it again.
                            menuMainContainer.Find("lock").gameObject.SetActive(visibility);
                        }
                        else
                        {
                            // These are available, built items that the tutorial does not block.
                            // The lock stays hidden, and neither the button state nor the locked
                            // flag is changed here.
                            menuSlotBtn.GetComponent<RENROFENButton>().transform.Find("building_img").GetComponent<UISprite>().color = Color.white;
                            menuSlotBtn.GetComponent<UIImageButton>().normalSprite = "building_btn_background_normal";
                        }

                        // building menu item tooltip
                        menuSlotBtn.GetComponent<RENROFENButton>().GetComponent<Tooltip>().pTooltipText = tooltip;
                    }
                });
            }
        });

        // Tutorial step 2 opens the additional tab; any other step, or no tutorial, opens the
        // plant tab. Here sequence_id is compared as text rather than parsed.
        if (userQuest["tutorial"].ToString().ToLower() != "false")
        {
            if (userQuest["tutorial"]["sequence_id"].ToString() == "2")
            {
                ToggleInnerView(transform.Find("scroll_view_additional"), transform.Find("Window").Find("_menu").Find("item_additional").GetComponent<RENROFENButton>());
            }
            else
            {
                ToggleInnerView(transform.Find("scroll_view_plant"), transform.Find("Window").Find("_menu").Find("item_plant").GetComponent<RENROFENButton>());
            }

            // The tutorial handler runs only during the tutorial, and only after the tab has been
            // chosen.
            _dontDestroy.pTutHandler.HandleMenus();
        }
        else
        {
            ToggleInnerView(transform.Find("scroll_view_plant"), transform.Find("Window").Find("_menu").Find("item_plant").GetComponent<RENROFENButton>());
        }

        // The coal gas menu is hidden and the window positioned on every init, whatever the
        // tutorial state.
        _dontDestroy.pGUIIndependent.CoalGasMenu.SetActive(false);

		_dontDestroy.pGUIDependent.PositionGUIWindow (this.gameObject);
	}

    /// <summary>
    /// Switches the visible tab: all three scroll views are hidden and every tab button not
    /// INACTIVE is reset to ACTIVE, then the requested view is shown and its button marked
    /// SELECTED. That button becomes SELECTED even if it was INACTIVE.
    /// </summary>
    public void ToggleInnerView(Transform menu_to_activate, RENROFENButton menu_item_to_activate)
    {
        // ToggleGUIIdleState is called with this menu's GameObject both before and after the
        // switch.
        _dontDestroy.pGUIDependent.ToggleGUIIdleState(this.gameObject);

        transform.Find("scroll_view_plant").gameObject.SetActive(false);
        transform.Find("scroll_view_additional").gameObject.SetActive(false);

        transform.Find("scroll_view_prestige").gameObject.SetActive(false);

        Transform menu = transform.Find("Window").Find("_menu");

        RENROFENButton itemAdditional = menu.Find("item_additional").GetComponent<RENROFENButton>();
        RENROFENButton itemPlant = menu.Find("item_plant").GetComponent<RENROFENButton>();
        RENROFENButton itemPrestige = menu.Find("item_prestige").GetComponent<RENROFENButton>();

        // INACTIVE buttons keep their state, and all others go back to ACTIVE, so only the
        // requested one ends up SELECTED.
        if (itemAdditional.pBtnState != BtnState.INACTIVE)
        {
            itemAdditional.ToggleBtnState(BtnState.ACTIVE);
        }

        if (itemPlant.pBtnState != BtnState.INACTIVE)
        {
            itemPlant.ToggleBtnState(BtnState.ACTIVE);
        }

        if (itemPrestige.pBtnState != BtnState.INACTIVE)
        {
            itemPrestige.ToggleBtnState(BtnState.ACTIVE);
        }

        // Exactly one tab is visible afterwards only when menu_to_activate is one of the three
        // scroll views hidden above.
        menu_to_activate.gameObject.SetActive(true);

        menu_item_to_activate.ToggleBtnState(BtnState.SELECTED);

        _dontDestroy.pGUIDependent.ToggleGUIIdleState(this.gameObject);
    }
}
