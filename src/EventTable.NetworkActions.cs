/*
 * Handles the network screen's server traffic. It requests or reads cached trade contracts for a
 * chart member, applies the answers of network actions to world data, user stats and open windows,
 * and starts the city requests for two windows. Each server call is registered with serverConnect
 * under a handler name. The answer comes back through HandleChartContractData, HandleNetworkAction
 * or HandleCityResult, together with the object array given at registration, so the order of that
 * array is the contract between caller and handler. Cached data lives in DDOL.pWorld.worldData
 * under keys such as network_chart_member_contracts, network_contracts, userNetwork and
 * userMessages, and changes are written back there.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

public partial class EventTable : MonoBehaviour
{
    #region Network
    /// <summary>
    /// Selects a chart member and shows that member's incoming and outgoing contracts for one page.
    /// The trigger button carries user_id and page in pAdditionalData. A pBtnOriginalKey of
    /// "incoming" or "outgoing" marks a paging click on that one side; any other key marks a click
    /// on a member in the list.
    /// </summary>
    public void ShowChartMemberContracts(RENROFENButton triggerButton) {
        string user_id = triggerButton.pAdditionalData["user_id"];
        // An empty page value means the first page, so "" gives 1 and "3" gives 3.
        int page = triggerButton.pAdditionalData["page"] == string.Empty ? 1 : int.Parse(triggerButton.pAdditionalData["page"]);

        // Only a member click changes the selection; a paging click leaves the list highlighting
        // as it is.
        if (triggerButton.pBtnOriginalKey != "incoming" && triggerButton.pBtnOriginalKey != "outgoing") {
            Transform memberList = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().network_chart_area.transform.Find("member_list");

            // Visits each child of member_list. A button in SELECTED goes back to ACTIVE, and
            // otherwise the clicked button is set to SELECTED. The previous choice is cleared, and
            // the clicked member becomes selected if it was not selected already.
            Aperture.AotSafe.ForEach<Transform>(
                memberList,
                tmpItem => {
					RENROFENButton buttonOfListElement = tmpItem.GetComponentInChildren<RENROFENButton>();

                    if (buttonOfListElement != null) {
                        if (buttonOfListElement.pBtnState.Equals(BtnState.SELECTED))
                            buttonOfListElement.ToggleBtnState(BtnState.ACTIVE);
                        else if (buttonOfListElement.Equals(triggerButton))
							buttonOfListElement.ToggleBtnState(BtnState.SELECTED);
                    }
                }
            );
        }

        JToken tmpChartContracts = JToken.Parse("{}");
		
		// These flags record which side has no cached page yet and must be fetched; a cached side
		// is drawn straight from world data.
		bool needsIncomingRequest = false;
		bool needsOutgoingRequest = false;

        //prüfen ob für den anzuzeigenden spieler von mir noch daten in world.json fehlen
        if (DDOL.pWorld.worldData["network_chart_member_contracts"].ToString() == string.Empty) {
            // With nothing cached, a full skeleton is built for this member: incoming and outgoing
            // each get an empty page_1 and total_pages "0", and both sides are marked for a
            // request.
            tmpChartContracts = JToken.Parse("{}");
            tmpChartContracts["member_" + user_id] = JToken.Parse("{}");
            tmpChartContracts["member_" + user_id]["incoming"] = JToken.Parse("{}");
            tmpChartContracts["member_" + user_id]["outgoing"] = JToken.Parse("{}");
            tmpChartContracts["member_" + user_id]["incoming"]["page_1"] = JToken.Parse("{}");
            tmpChartContracts["member_" + user_id]["outgoing"]["page_1"] = JToken.Parse("{}");
            tmpChartContracts["member_" + user_id]["incoming"]["total_pages"] = "0";
            tmpChartContracts["member_" + user_id]["outgoing"]["total_pages"] = "0";
			needsIncomingRequest = true;
			needsOutgoingRequest = true;
        } else {
            // Otherwise the cached object is extended in place, adding only the missing levels, so
            // pages already cached for other members or pages stay untouched.
            tmpChartContracts = DDOL.pWorld.worldData["network_chart_member_contracts"] as JToken;

            if (tmpChartContracts["member_" + user_id] == null)
                tmpChartContracts["member_" + user_id] = JToken.Parse("{}");

            // A side missing altogether gets total_pages "0" and an empty entry for the requested
            // page, e.g. member_7 → incoming → page_2 for page 2. A side that exists but lacks
            // this page only gets the page entry. The empty object is a placeholder until an
            // answer fills it.
            if (tmpChartContracts["member_" + user_id]["incoming"] == null) {
                tmpChartContracts["member_" + user_id]["incoming"] = JToken.Parse("{}");
                tmpChartContracts["member_" + user_id]["incoming"]["total_pages"] = "0";
                tmpChartContracts["member_" + user_id]["incoming"]["page_" + page] = JToken.Parse("{}");
                needsIncomingRequest = true;
            } else if (tmpChartContracts["member_" + user_id]["incoming"]["page_" + page] == null) {
                tmpChartContracts["member_" + user_id]["incoming"]["page_" + page] = JToken.Parse("{}");
                needsIncomingRequest = true;
            }

            if (tmpChartContracts["member_" + user_id]["outgoing"] == null) {
                tmpChartContracts["member_" + user_id]["outgoing"] = JToken.Parse("{}");
                tmpChartContracts["member_" + user_id]["outgoing"]["total_pages"] = "0";
                tmpChartContracts["member_" + user_id]["outgoing"]["page_" + page] = JToken.Parse("{}");
                needsOutgoingRequest = true;
            } else if (tmpChartContracts["member_" + user_id]["outgoing"]["page_" + page] == null) {
                tmpChartContracts["member_" + user_id]["outgoing"]["page_" + page] = JToken.Parse("{}");
                needsOutgoingRequest = true;
            }
        }

        // Writing back matters in the empty-cache branch, where tmpChartContracts is a new object
        // not yet in world data; HandleChartContractData reads the structure from this key.
        DDOL.pWorld.worldData["network_chart_member_contracts"] = tmpChartContracts;

        //wenn gerade aktiv eine Abfrage starten, bzw eine aus dem world-file holen
        if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network")) {
			Network network = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>();

            // A paging click on the outgoing side skips the incoming side entirely, and the
            // reverse holds below, so only the paged list is reloaded. The incoming list asks for
            // closed trades where the member is the buyer; the outgoing list uses the seller role.
            if (needsIncomingRequest && triggerButton.pBtnOriginalKey != "outgoing") {
				// The incoming list's _loading marker is switched on while the request runs;
				// nothing here switches it off.
				network.network_chart_area.transform.Find("incoming").Find("_loading").gameObject.SetActive(true);

                // The shared form is cleared first so keys from an earlier request do not carry
                // over.
                pPostForm.Clear();
                pPostForm["world_id"] = user_id;
                pPostForm["page"] = page.ToString();
                pPostForm["pp"] = "3";
                pPostForm["type"] = "closed";
                pPostForm["role"] = "buyer";

                // The object array reaches HandleChartContractData as role, page and member id,
                // read there by position. When the page is already cached, that handler is called
                // directly with an empty result, which skips parsing and draws from the cache.
                serverConnect.RegisterCall("/syndicate/list_trades", "POST", "HandleChartContractData", pPostForm, null, string.Empty, new object[] { "incoming", page, user_id });
            } else if (triggerButton.pBtnOriginalKey != "outgoing")
                HandleChartContractData(string.Empty, new object[] { "incoming", page, user_id });

            // Same as the incoming side, with role seller and the outgoing list's loading marker.
            if (needsOutgoingRequest && triggerButton.pBtnOriginalKey != "incoming") {
				network.network_chart_area.transform.Find("outgoing").Find("_loading").gameObject.SetActive(true);

                pPostForm.Clear();
                pPostForm["world_id"] = user_id;
                pPostForm["page"] = page.ToString();
                pPostForm["pp"] = "3";
                pPostForm["type"] = "closed";
                pPostForm["role"] = "seller";

                // Registered with the same handler as the incoming request; the role "outgoing" in
                // the array tells the answers apart.
                serverConnect.RegisterCall("/syndicate/list_trades", "POST", "HandleChartContractData", pPostForm, null, string.Empty, new object[] { "outgoing", page, user_id });
            } else if (triggerButton.pBtnOriginalKey != "incoming")
                HandleChartContractData(string.Empty, new object[] { "outgoing", page, user_id });
        }
    }

    /// <summary>
    /// Stores a server answer for one member's contract page and draws it. With an empty result, as
    /// from the direct calls in ShowChartMemberContracts, nothing is parsed and the page is read
    /// from the cache. additional must hold role ("incoming" or "outgoing"), page and member id in
    /// that order. The member's entry for that role must already exist, as ShowChartMemberContracts
    /// ensures.
    /// </summary>
    public void HandleChartContractData(string result = "", params object[] additional) {
        string role = additional[0].ToString();
        int page = int.Parse(additional[1].ToString());
        string member_id = additional[2].ToString();

        JToken tmpChartContracts = DDOL.pWorld.worldData["network_chart_member_contracts"] as JToken;

        if (result != string.Empty) {
            JToken jsonResponse = JToken.Parse(result);

            // Only an ok answer replaces the placeholder. Any other status leaves the empty page
            // object and the previous total_pages, and the list is drawn from those.
            if (jsonResponse["status"].ToString() == "ok") {
                tmpChartContracts["member_" + member_id][role]["total_pages"] = jsonResponse["total_pages"].ToString();
                tmpChartContracts["member_" + member_id][role]["page_" + page] = jsonResponse["data"];
            }
        }

        DDOL.pWorld.worldData["network_chart_member_contracts"] = tmpChartContracts;

        JToken tmpMemberContracts = tmpChartContracts["member_" + member_id][role]["page_" + page];
        // total_pages is stored as a string and parsed here; a side never answered still holds
        // "0".
        int max_page = int.Parse(tmpChartContracts["member_" + member_id][role]["total_pages"].ToString());

        // The list is built only while the network window is visible; otherwise the data just
        // stays cached.
        if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network"))
            DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().CreateChartContractList(tmpMemberContracts, role, member_id, page, max_page);
    }

    /// <summary>
    /// Applies the answer of a network action to cached network data, user stats and open windows.
    /// additional[0] names the action and additional[1] is the button that started it. Later
    /// entries depend on the action, such as a new name or image id, a network id, a trade type, a
    /// page request or a donation. A result of "false" in any letter case is treated as a failed
    /// call and changes no data.
    /// </summary>
    public void HandleNetworkAction(string result = "", params object[] additional){
        JToken userNetwork = DDOL.pWorld.worldData["userNetwork"] as JToken;

        string network_action = additional[0].ToString();
        RENROFENButton triggerButton = additional[1] as RENROFENButton;

        // The button returns to ACTIVE before any result check, so it is usable again even when
        // the action failed; CreateNetwork sets it to IDLE on success.
        triggerButton.ToggleBtnState(BtnState.ACTIVE);

        switch (network_action) {
            case "UpdateProfileName":
                if (!NetworkActionDone(result)) break;
                // The new screen name is taken from additional[2] and only stored after an ok
                // answer.
                userNetwork["screen_name"] = additional[2].ToString();

                if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network"))
                    DDOL.pInitGame.pGuis["GUIWindow_network"].transform.Find("main_headline").Find("network_name").GetComponent<UILabel>().text = userNetwork["screen_name"].ToString();

                // network_highscore is set to an empty string, the same form
                // ShowChartMemberContracts treats as nothing cached for its own key.
                DDOL.pWorld.worldData["network_highscore"] = string.Empty;

                break;
            case "UpdateProfileImage":
                if (!NetworkActionDone(result)) break;
                userNetwork["profile_image_id"] = additional[2].ToString();

                DDOL.pWorld.worldData["network_highscore"] = string.Empty;

                break;
            case "ApplyNetwork":
                // ApplyNetwork only reports success; a non-ok status shows nothing here.
                if( result.ToLower() != "false") {
                    JToken resultTable = JToken.Parse(result);

                    if (resultTable["status"].ToString() == "ok")
                        DDOL.HandleErrors("network_alert_promotion_sent", "success", "error_main_headline");
                }

                break;
            case "CreateNetwork":
                // On an ok answer the button goes to IDLE and /my/get_stats is requested with this
                // same handler. The second pass arrives here as FinishNetworkCreation with the
                // same button.
                if(result.ToLower() != "false") {
                    JToken resultTable = JToken.Parse(result);

                    if (resultTable["status"].ToString() == "ok") {
                        triggerButton.ToggleBtnState(BtnState.IDLE);

                        serverConnect.RegisterCall("/my/get_stats", "POST", "HandleNetworkAction", null, null, string.Empty, new object[] {
                            "FinishNetworkCreation",
                            triggerButton
                        });
                    }
                }

                break;
            case "FinishNetworkCreation":
                if(result.ToLower() != "false") {
                    JToken newUserStats = JToken.Parse(result);
                    // The parsed stats replace pUserStats as a whole, and the profile role is set
                    // to founder before the resource menu is set from them.
                    DDOL.pUser.pUserStats = newUserStats;

                    DDOL.pUser.pUserProfile["syndicate_role"] = "founder";

                    this.SetRessourceMenu();

                    if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network")) {
                        // An open network window has all its data reset and is closed through its
                        // own CloseBtn, and then the bottom menu's network button is triggered.
                        DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().ResetNetworkData("all");
                        this.CloseWindow(DDOL.pInitGame.pGuis["GUIWindow_network"].transform.Find("CloseBtn").GetComponent<RENROFENButton>(), new object[] { "GUIWindow_network" });
                    }

                    DDOL.pGUIIndependent.MainBottomMenu.transform.Find("btn_menu_network").GetComponent<RENROFENButton>().Trigger();
                }

                break;
            case "InviteToNetwork":
                if(result.ToLower() != "false") {
                    JToken resultTable = JToken.Parse(result);

                    // Only on ok is a confirmation shown and an open invite window closed.
                    if (resultTable["status"].ToString() == "ok") {
                        DDOL.HandleErrors("network_alert_invitation_sent", "success", "error_main_headline");

                        if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network_invite"))
                            this.CloseWindow(triggerButton, new object[] { "GUIWindow_network_invite" });
                    }
                }

                break;
            case "DegradeManager":
            case "PromoteMember":
            case "ExcludeNetworkMember":
                // DegradeManager, PromoteMember and ExcludeNetworkMember share one path. The
                // admins count is kept as a string, so "3" becomes "2" on a degrade or "4" on a
                // promote, and an exclusion leaves it unchanged.
                if(result.ToLower() != "false") {
                    JToken resultTable = JToken.Parse(result);

                    if (resultTable["status"].ToString() == "ok") {
                        if (network_action == "DegradeManager")
                            userNetwork["admins"] = (int.Parse(userNetwork["admins"].ToString()) - 1).ToString();
                        else if (network_action == "PromoteMember")
							userNetwork["admins"] = (int.Parse(userNetwork["admins"].ToString()) + 1).ToString();

                        JToken administrationMember = DDOL.pWorld.worldData["userAdministrationMember"] as JToken;

                        // An empty cache value is replaced with a new object, stored back into
                        // world data, before members are written into it.
                        if (administrationMember == null || administrationMember.Count() == 0) {
                            administrationMember = JToken.Parse("{}");
                            DDOL.pWorld.worldData["userAdministrationMember"] = administrationMember;
                        }

                        // The member and manager lists of the administration cache are replaced
                        // with empty objects. The member button is then triggered if the network
                        // window is visible.
                        administrationMember["member"] = JToken.Parse("{}");
                        administrationMember["manager"] = JToken.Parse("{}");

                        if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network"))
                            DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().administration_area.transform.Find("member_btn").GetComponent<RENROFENButton>().Trigger();
                    }
                }

                break;
            case "QuitNetwork":
                if (!NetworkActionDone(result)) break;
                // Only after an ok answer is the network cache reset with "onQuit", the network
                // window closed and the bottom menu's network button triggered.
                Network.ResetNetworkCache("onQuit");

                if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network"))
                    this.CloseWindow(DDOL.pInitGame.pGuis["GUIWindow_network"].transform.Find("CloseBtn").GetComponent<RENROFENButton>(), new object[] { "GUIWindow_network" });
                
                DDOL.pGUIIndependent.MainBottomMenu.transform.Find("btn_menu_network").GetComponent<RENROFENButton>().Trigger();

                break;
            case "AddNetworkTrade":
                if(result.ToLower() != "false") {
                    JToken resultTable = JToken.Parse(result);

                    if (resultTable["status"].ToString() == "ok") {
                        // additional[2] is the trade type. A type containing "ask" shows the
                        // request message; otherwise one containing "bid" shows the offer message.
                        // "ask" is checked first, so a type with both counts as a request. A type
                        // with neither shows no message but still resets contracts.
                        string addTradeTyp= additional[2].ToString();
                        
                        if(addTradeTyp.IndexOf("ask") > -1)
                            DDOL.HandleErrors("network_alert_request_sent", "success", "error_main_headline");
                        else if(addTradeTyp.IndexOf("bid") > -1)
                            DDOL.HandleErrors("network_alert_offer_sent", "success", "error_main_headline");

                        if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network"))
                            DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().ResetNetworkData("contracts");
                    }
                }

                break;
            case "ShowNetworkPage":
                if (result.ToLower() != "false") {
                    // additional[2] is the list type, [3] the page as a string and [4] the cached
                    // trade object. For typ "requests" and page "2", the data goes to
                    // chartTrades["requests"]["page_2"], is written back under network_contracts
                    // and is drawn from there.
                    string typ = additional[2].ToString();
                    string page = additional[3].ToString();
                    JToken chartTrades = additional[4] as JToken;
                    JToken resultTable = JToken.Parse(result);

                    if (resultTable["status"].ToString() == "ok") {
                        chartTrades[typ]["page_" + page] = resultTable["data"];

                        DDOL.pWorld.worldData["network_contracts"] = chartTrades;

                        if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network")) {
                            // A maximum page is stored only for outgoing, agreements and requests;
                            // any other type is drawn without updating one.
                            switch (typ) {
                                case "outgoing":
                                    DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().pMax_page_outgoing = int.Parse(resultTable["total_pages"].ToString());
                                    break;
                                case "agreements":
                                    DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().pMax_page_agreements = int.Parse(resultTable["total_pages"].ToString());
                                    break;
                                case "requests":
                                    DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().pMax_page_requests = int.Parse(resultTable["total_pages"].ToString());
                                    break;
                            }

                            DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().CreateTradingPage(chartTrades[typ]["page_" + page], typ);
                        }
                    }
                }

                break;
            case "AcceptNetworkTrade":
            case "RefuseNetworkTrade":
                // Three outcomes follow. An ok answer with the network window open closes an open
                // offer window, resets contracts and triggers the active toggle of group 108. An
                // ok answer with only the inbox open removes the message locally. An error answer
                // with the network window open is handled like the first case.
                if (result.ToLower() != "false") {
                    JToken resultTable = JToken.Parse(result);

                    if (resultTable["status"].ToString() == "ok") {
                        if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network")) {
                            if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_offer_window")) {
                                this.CloseWindow(triggerButton, new object[] { "GUIWindow_offer_window" });
                                DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().ResetNetworkData("contracts");
                            }

                            UIToggle.GetActiveToggle(108).gameObject.GetComponent<RENROFENButton>().Trigger();
                        } else if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_inbox")) {
                            this.RemoveMessageFromWorldData(triggerButton);

                            if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_inbox"))
                                DDOL.pInitGame.pGuis["GUIWindow_inbox"].GetComponent<Inbox>().Init();

                            if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network"))
                                DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().ResetNetworkData("contracts");
                        }
                    } else if (resultTable["status"].ToString() == "error" && DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network")) {
                        if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_offer_window")) {
                            this.CloseWindow(triggerButton, new object[] { "GUIWindow_offer_window" });
                            DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().ResetNetworkData("contracts");
                        }

                        UIToggle.GetActiveToggle(108).gameObject.GetComponent<RENROFENButton>().Trigger();
                    } else {
                        this.RemoveMessageFromWorldData(triggerButton, true);
                        
                        if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_inbox"))
                            DDOL.pInitGame.pGuis["GUIWindow_inbox"].GetComponent<Inbox>().Init();
                    }
                }

                break;
            case "AcceptNetworkInvitation":
            case "RefuseNetworkInvitation":
            case "AcceptNetworkApplication":
            case "RefuseNetworkApplication":
                if (result.ToLower() != "false") {
                    JToken resultTable = JToken.Parse(result);

                    // An accepted invitation sets syndicate_id. The network button is clicked
                    // only when it is not inactive.
                    if (network_action == "AcceptNetworkInvitation" && resultTable["status"].ToString() == "ok") {
                        DDOL.pUser.pUserStats["syndicate_id"] = additional[2].ToString();

                        if(DDOL.pGUIIndependent.MainBottomMenu.transform.Find("btn_menu_network").GetComponent<RENROFENButton>().pBtnState != BtnState.INACTIVE)
                            DDOL.pGUIIndependent.MainBottomMenu.transform.Find("btn_menu_network").GetComponent<RENROFENButton>().Trigger();
                    }

                    // An ok answer removes the message only locally and only while the inbox is
                    // shown. Any other status removes it and also sends the server delete.
                    if (resultTable["status"].ToString() == "ok") {
                        if (resultTable["status"].ToString() == "ok" && DDOL.pGUIDependent.IsWindowVisible("GUIWindow_inbox")) {
                            this.RemoveMessageFromWorldData(triggerButton);

                            if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_inbox"))
                                DDOL.pInitGame.pGuis["GUIWindow_inbox"].GetComponent<Inbox>().Init();
                        }
                    } else {
                        this.RemoveMessageFromWorldData(triggerButton, true);

                        if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_inbox"))
                            DDOL.pInitGame.pGuis["GUIWindow_inbox"].GetComponent<Inbox>().Init();
                    }
                }

                break;
            case "CancelNetworkTrade":
                if (result.ToLower() != "false") {
                    JToken resultTable = JToken.Parse(result);

                    // Only an ok answer with the network window open has an effect: an open offer
                    // window is closed, contracts are reset and the active toggle of group 108 is
                    // triggered.
                    if (resultTable["status"].ToString() == "ok") {
                        if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network")) {
                            if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_offer_window"))
                                this.CloseWindow(triggerButton, new object[] { "GUIWindow_offer_window" });

                            DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().ResetNetworkData("contracts");

                            UIToggle.GetActiveToggle(108).gameObject.GetComponent<RENROFENButton>().Trigger();
                        }
                    }
                }

                break;
            case "DonateForTechnology":
                if (result.ToLower() != "false") {
                    JToken resultTable = JToken.Parse(result);

                    if(resultTable["status"].ToString() == "ok") {
                        // additional[2] holds credits, tp, tech_tree and level as strings. Stats
                        // are decremented as integers, e.g. 500 credits with a 120 donation stores
                        // 380.
                        Dictionary<string, string> donation = additional[2] as Dictionary<string,string>;

                        DDOL.pUser.pUserStats["credits"] = int.Parse(DDOL.pUser.pUserStats["credits"].ToString()) - int.Parse(donation["credits"]);
                        DDOL.pUser.pUserStats["tp"] = int.Parse(DDOL.pUser.pUserStats["tp"].ToString()) - int.Parse(donation["tp"]);

                        this.SetRessourceMenu();

                        if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network")) {
                            DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().ResetNetworkData("technologies");
                            // The donated tree and level are copied onto the button's data before
                            // InitNetworkTechnologies is called with it.
                            triggerButton.pAdditionalData["donation_tech_tree"] = donation["tech_tree"];
                            triggerButton.pAdditionalData["donation_tech_level"] = donation["level"];

                            this.InitNetworkTechnologies(triggerButton);
                        }
                    }
                }

                break;
        }
	}

    /// <summary>
    /// A network action's answer: the server's status "ok".
    /// </summary>
    bool NetworkActionDone(string result) {
        // Returns true only when the result is not "false" in any case, parses to a JSON object
        // and has status "ok"; an array answer gives false. Text that is not JSON makes
        // JToken.Parse throw.
        return result.ToLower() != "false" && JToken.Parse(result).Type == JTokenType.Object && JToken.Parse(result)["status"].ToString() == "ok";
    }

    /// <summary>
    /// Removes the message whose id equals the button's message_id from userMessages in world data.
    /// When offer_doesnt_exist is true, it also posts the id to /messageinbox/delete.
    /// </summary>
    public void RemoveMessageFromWorldData(RENROFENButton triggerButton, bool offer_doesnt_exist = false) {
        JToken deletableToken = JToken.Parse("{}");

        Aperture.AotSafe.ForEach<JToken>(
            DDOL.pWorld.worldData["userMessages"],
            tmpMessage => {
                // Ids are compared as strings; if several messages share an id, the last one
                // visited is removed.
                if (tmpMessage["id"].ToString() == triggerButton.pAdditionalData["message_id"])
                    deletableToken = tmpMessage;
            }
        );

        try {
            // When nothing matched, deletableToken is still the empty object from the start, whose
            // Count is 0, so nothing is removed. Any exception thrown by Remove is logged rather
            // than passed on.
            if (deletableToken != null && deletableToken.Count() > 0)
                deletableToken.Remove();
        } catch(Exception e) {
            Debug.LogError(e.ToString());
        }

        if (offer_doesnt_exist) {
            pPostForm.Clear();
            pPostForm["id"] = triggerButton.pAdditionalData["message_id"];

            // An empty handler name and empty argument array are registered with this call.
            serverConnect.RegisterCall(
				"/messageinbox/delete",
				"POST",
				string.Empty,
				pPostForm,
				null,
				string.Empty,
				new object[0]
			);
        }
    }

    /// <summary>
    /// Prepares the points window. It hides the extra columns, sizes the background and bars for
    /// the device, and requests the city list. The button, the view name "points_info", the window
    /// transform and the three sprites are handed to HandleCityResult in that order.
    /// </summary>
    public void GUIWindow_points(GameObject GUIWindow, RENROFENButton triggerButton) {
        triggerButton.ToggleBtnState(BtnState.IDLE);

        Transform columnTransform = null;

        // i from 1 to 5 builds col_wrapper_02 through col_wrapper_06, so col_wrapper_01 is left as
        // it is.
        for (int i = 1; i < 6; i++) {
            columnTransform = GUIWindow.transform.Find("col_wrapper_0" + (i + 1));
			
			columnTransform.gameObject.SetActive(false);
        }

        UISprite window_background = GUIWindow.transform.Find("_background").GetComponent<UISprite>();
        UISprite window_bar_top = GUIWindow.transform.Find("hr_top").GetComponent<UISprite>();
        UISprite window_bar_bottom = GUIWindow.transform.Find("total_wrapper").Find("hr_bottom").GetComponent<UISprite>();

        // Tablet scenes get a 310×240 background and 290-wide bars; any other scene type gets
        // 270×175 and 255.
        if (DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET) {
            window_background.height = 240;
            window_background.width = 310;
            window_bar_top.width = window_bar_bottom.width = 290;
        }else{
            window_background.height = 175;
            window_background.width = 270;
            window_bar_top.width = window_bar_bottom.width = 255;
        }

        pPostForm.Clear();

        serverConnect.When(
            new List<When> {
                {
                    new When { 
                        url = "/my/get_cities",
                        post_form = null,
                        button = null
                    }
                }
            },
            "HandleCityResult",
            new object[] { 
                triggerButton,
                "points_info",
                GUIWindow.transform,
                window_background,
                window_bar_top,
                window_bar_bottom,
            }
        );
    }

    /// <summary>
    /// Prepares the city overview. It lists both /my/get_cities and /my/city_available for
    /// HandleCityResult, with the button, the view name "city_overview" and the window transform,
    /// and changes no layout here.
    /// </summary>
    public void GUIWindow_city_overview(GameObject GUIWindow, RENROFENButton triggerButton) {
        triggerButton.ToggleBtnState(BtnState.IDLE);
		
        serverConnect.When(
            new List<When> {
                {
                    new When { 
                        url = "/my/get_cities",
                        post_form = null,
                        button = null
                    }
                },
                {
                    new When {
                        url = "/my/city_available",
                        post_form = null,
                        button = null
                    }
                }
            },
            "HandleCityResult",
            new object[] { 
                triggerButton, 
                "city_overview",
                GUIWindow.transform
            }
        );
    }
    #endregion
}
