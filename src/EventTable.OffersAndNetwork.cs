/*
 * Fills the trade-offer, help and network windows from JSON cached in DDOL.pWorld.worldData, and
 * loads member and ranking pages of networks from the server. The window handlers take the window
 * object and the button that opened it, then set labels, sprites and button data. Some return the
 * JSON entry they showed. The Load/Open methods first look for a cached "page_N" entry. On a miss
 * they register a server call naming an Init or Show method as its callback, passing the button or
 * page in the extra arguments. On a hit they call that method directly with an empty result. The
 * callbacks read an empty result as "use the cache" and "false" as a failed request.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using System;

public partial class EventTable {
	
	/// <summary>
	/// Finds the offer whose id equals the button's offer_id in whichever window is visible,
	/// trading or network, and gives it a slot number. It then fills the "needs" panel according to
	/// the offer type, shows the buttons that fit that window and returns the matched offer. The
	/// offer is returned by reference, so the slot_number written here also lands in the cached
	/// list.
	/// </summary>
	public JToken GUIWindow_offer_window(GameObject GUIWindow, RENROFENButton triggerButton) {
		JToken page_offers = JToken.Parse("{}");
		JToken returnData = JToken.Parse("{}");
		string buttonKey = string.Empty;
		
		if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_trading")) {
			
			// userTrades holds one entry per offer category, and each category keeps its offers in
			// a "data" array.
			page_offers = DDOL.pWorld.worldData["userTrades"] as JToken;
			
			// Only these four categories are searched, and each of them must exist in userTrades,
			// because it is indexed before its data is checked.
			List<string> offerTypes = new List<string>{"buyer-nrg-closed","seller-nrg-closed","seller-nrg-open","seller-technology-open"};
			
			offerTypes.ForEach(delegate (string tmpOfferType) {
				JToken tmpOffers = page_offers[tmpOfferType];
				if (tmpOffers["data"] != null && tmpOffers["data"].Count() > 0) {
					JToken tmpData = tmpOffers["data"];
					
					Aperture.AotSafe.ForEach<JToken>(tmpData, delegate (JToken offerData) {
						// The loop does not stop at a match, so if the same id appears again
						// later, that later offer wins.
						if (offerData["id"].ToString() == triggerButton.pAdditionalData["offer_id"].ToString()) {
							returnData = offerData;
							// The slot number counts the pages before, eight slots each, and the
							// slot on its page from the parent object's name, e.g. "offer_slot_03"
							// on page 2 becomes "11".
							int offersPage = Math.Max(DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().pOffersPage, 1);
							// The parent name must be "offer_slot_0" followed by the slot digits.
							// Math.Max lifts a page of 0 to 1, so the slot number is never
							// negative.
							returnData["slot_number"] = ((offersPage - 1) * 8 + int.Parse(triggerButton.gameObject.transform.parent.gameObject.name.Replace("offer_slot_0", string.Empty))).ToString();
							
						}
					});
				}
			});
		} else if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network")) {
			
			// In the network window, the currently shown page of offers is a flat array, searched
			// directly.
			page_offers = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().pPageData;
			// This key, taken from the active tab in toggle group 108, later decides whether the
			// offer is shown as a request to accept or as the user's own offer to delete.
			buttonKey = UIToggle.GetActiveToggle(108).gameObject.GetComponent<RENROFENButton>().pBtnOriginalKey;
			
			Aperture.AotSafe.ForEach<JToken>(page_offers, delegate (JToken offerData) {
				if (offerData["id"].ToString() == triggerButton.pAdditionalData["offer_id"].ToString()) {
					returnData = offerData;
					// Network offers have no page position, so their slot is always "1".
					returnData["slot_number"] = "1";
				}
			});
		}
		
		// The slot number is shown here by default; the network branch below hides it again and
		// shows slot_type instead.
		Transform needs = GUIWindow.transform.Find("needs");
		
		needs.Find("slot_number").gameObject.SetActive(true);
		needs.Find("slot_type").gameObject.SetActive(false);
		
		// The substring tests run in order: energy/nrg first, then "cr", then "tech". For example,
		// "seller-nrg-open" takes the first branch, "syndicate-cr-bid" the second and
		// "seller-technology-open" the third.
		string type = returnData["type"].ToString();
		if (type.IndexOf("energy") > -1 || type.IndexOf("nrg") > -1) {
			needs.Find("ico_costs").GetComponent<UISprite>().spriteName = "ico_operating";
			
			Transform energy = needs.Find("energy");
			energy.gameObject.SetActive(true);
			energy.GetComponent<UISprite>().spriteName = "ico_sell_energy_trading";
			
			GUIWindow.transform.Find("needs").Find("technology").gameObject.SetActive(false);
			
			// Energy price and amount are shown with two decimals.
			GUIWindow.transform.Find("needs").Find("price").GetComponent<UILabel>().text = DDOL.number_format(returnData["price"].ToString(), 2);
			GUIWindow.transform.Find("needs").Find("quantity").GetComponent<UILabel>().text = DDOL.number_format(returnData["amount"].ToString(), 2);
		} else if (type.IndexOf("cr") > -1) {
			
			// The credit branch reuses the "energy" sprite slot with a coin icon and leaves
			// ico_costs as it was.
			Transform energy = needs.Find("energy");
			energy.gameObject.SetActive(true);
			energy.GetComponent<UISprite>().spriteName = "ico_sell_coins_trading";
			
			needs.Find("technology").gameObject.SetActive(false);
			
			needs.Find("price").GetComponent<UILabel>().text = DDOL.number_format(returnData["price"].ToString(), 2);
			needs.Find("quantity").GetComponent<UILabel>().text = DDOL.number_format(returnData["amount"].ToString(), 2);
		} else if (type.IndexOf("tech") > -1) {
			needs.Find("ico_costs").GetComponent<UISprite>().spriteName = "ico_cost";
			
			Transform technology = needs.Find("technology");
			
			technology.gameObject.SetActive(true);
			needs.Find("energy").gameObject.SetActive(false);
			// A technology is sold as a single item, so the price is shown without decimals and
			// the quantity is fixed at 1.
			needs.Find("price").GetComponent<UILabel>().text = DDOL.number_format(returnData["price"].ToString(), 0);
			needs.Find("quantity").GetComponent<UILabel>().text = "1";
			
			string techType = returnData["tech_tree"].ToString();
			string techClass = "small";
			
			// Levels map to size classes: 4–6 normal, 7–9 big, exactly 10 verybig. Anything else,
			// including 1–3 and values above 10, stays small.
			int techLevel = int.Parse(returnData["level"].ToString());
			
			if (techLevel > 3 && techLevel <= 6) {
				techClass = "normal";
			} else if (techLevel > 6 && techLevel <= 9) {
				techClass = "big";
			} else if (techLevel == 10) {
				techClass = "verybig";
			}
			
			// The tree name is renamed to match the sprite names. For example, tree "sun" at level
			// 8 gives the sprite "technology_solar_big" and the icon "technology_solar".
			if (techType == "sun") {
				techType = "solar";
			} else if (techType == "coal") {
				techType = "steam";
			}
			
			Transform guiTechCategory = GUIWindow.transform.Find("needs").Find("technology");
			UISprite techSprite = guiTechCategory.GetComponent<UISprite>();
			techSprite.spriteName = "technology_" + techType + "_" + techClass;
			UISprite techIco = guiTechCategory.Find("tech_ico").GetComponent<UISprite>();
			techIco.spriteName = "technology_" + techType;
		}
		
		// All three buttons are switched on and given the offer id here. The window branch below
		// then hides the ones that do not apply.
		Transform cancelOfferBtn = GUIWindow.transform.Find("cancel_offer_btn");
		cancelOfferBtn.gameObject.SetActive(true);
		cancelOfferBtn.GetComponentInChildren<RENROFENButton>().pAdditionalData["offer_id"] = triggerButton.pAdditionalData["offer_id"].ToString();
		
		
		Transform acceptOfferBtn = GUIWindow.transform.Find("accept_network_offer_btn");
		Transform cancelNetworkOfferBtn = GUIWindow.transform.Find("cancel_network_offer_btn");
		acceptOfferBtn.gameObject.SetActive(true);
		cancelNetworkOfferBtn.gameObject.SetActive(true);
		
		acceptOfferBtn.GetComponentInChildren<RENROFENButton>().pAdditionalData["offer_id"] = triggerButton.pAdditionalData["offer_id"].ToString();
		cancelNetworkOfferBtn.GetComponentInChildren<RENROFENButton>().pAdditionalData["offer_id"] = triggerButton.pAdditionalData["offer_id"].ToString();
		
		
		// Visibility is checked again in the same order as at the top, so the same branch that
		// found the offer chooses the buttons and headline.
		if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_trading")) {
			GUIWindow.transform.Find("headline").GetComponent<UILabel>().text = DDOL.pLocalizedText.GetLocalizedLabel("trading_info_headline");;
			
			GUIWindow.transform.Find("accept_network_offer_btn").gameObject.SetActive(false);
			GUIWindow.transform.Find("cancel_network_offer_btn").gameObject.SetActive(false);
			DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().ResetOfferSlots();
			
			// Only a button that is still active in the hierarchy is marked as selected.
			if (triggerButton != null && triggerButton.gameObject.activeInHierarchy) {
				triggerButton.ToggleBtnState(BtnState.SELECTED);
			}
		} else if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network")) {
			GUIWindow.transform.Find("cancel_offer_btn").gameObject.SetActive(false);
			
			string headline = string.Empty;
			// Any tab other than "requests" offers only deletion, so accept is hidden. The
			// requests tab offers only acceptance, so the network cancel button is hidden.
			if (buttonKey != "requests") {
				headline = "network_trading_headline_delete";
				GUIWindow.transform.Find("accept_network_offer_btn").gameObject.SetActive(false);
			} else {
				// The four exact syndicate types are one-time asks and bids. Any other type is a
				// permanent one, told apart only by containing "bid"; for example, a type "x-bid"
				// gets the accept_offer_perm headline.
				if		(type == "syndicate-cr-ask" || type == "syndicate-tech-ask")	headline = "network_trading_headline_accept_request";
				else if	(type == "syndicate-cr-bid" || type == "syndicate-tech-bid")	headline = "network_trading_headline_accept_offer";
				else if	(type != "syndicate-cr-ask" && type != "syndicate-cr-bid" && type != "syndicate-tech-ask" && type != "syndicate-tech-bid") {
					if (type.IndexOf("bid") > -1)	headline = "network_trading_headline_accept_offer_perm";
					else							headline = "network_trading_headline_accept_request_perm";
				}
				GUIWindow.transform.Find("cancel_network_offer_btn").gameObject.SetActive(false);
			}
			
			GUIWindow.transform.Find("headline").GetComponent<UILabel>().text = DDOL.pLocalizedText.GetLocalizedLabel(headline);
			
			
			needs.Find("slot_number").gameObject.SetActive(false);
			needs.Find("slot_type").gameObject.SetActive(true);
			// Direction comes from send_rcv: "send" shows the outgoing icon, and any other value
			// shows incoming.
			needs.Find("slot_type").GetComponent<UISprite>().spriteName = (returnData["send_rcv"].ToString() == "send") ? "ico_outgoing" : "ico_incoming";
			needs.Find("ico_costs").GetComponent<UISprite>().spriteName = "ico_member";
			string userName = string.Empty;
			// In the network view, the price label shows the other party's screen name instead, or
			// "-" when the offer has no other_user.
			if (returnData["other_user"] != null) {
				userName = returnData["other_user"]["screen_name"].ToString();
			} else {
				userName = "-";
			}
			needs.Find("price").GetComponent<UILabel>().text = userName;
			
			DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().ResetOfferSlots();
			
			if (triggerButton != null && triggerButton.gameObject.activeInHierarchy) {
				triggerButton.ToggleBtnState(BtnState.SELECTED);
			}
		}
		
		// The window is positioned only after all its content and buttons are set.
		DDOL.pGUIDependent.PositionGUIWindow(GUIWindow);
		
		return returnData;
	}
	
	/// <summary>
	/// Only button keys containing "btn_help" open a topic. The marker and any hyphens are removed,
	/// so "btn_help-energy" opens topic "energy". Other keys leave the window untouched. The
	/// outside flag is set before InitHelp runs.
	/// </summary>
	public void GUIWindow_help(GameObject GUIWindow, RENROFENButton triggerButton) {
		string buttonKey = triggerButton.pBtnOriginalKey;
		if (buttonKey.IndexOf("btn_help") > -1) {
			buttonKey = buttonKey.Replace("btn_help", string.Empty);
			if (buttonKey.IndexOf("-") > -1) {
				buttonKey = buttonKey.Replace("-", string.Empty);
			}
			
			GUIWindow.GetComponent<Help>().pOpenedFromOutside = true;
			GUIWindow.GetComponent<Help>().InitHelp(buttonKey);
		}
	}
	
	/// <summary>
	/// Moves the highlight in the help list. The previously active item's header goes back to
	/// normal white, the header under the clicked button's parent turns bold red, and that parent
	/// is remembered for the next click. The parent must have a "header" child. Content loads only
	/// for a non-empty key.
	/// </summary>
	public void UpdateHelpContent(RENROFENButton triggerButton) {
		Help DDOLHelpGUI = DDOL.pInitGame.pGuis["GUIWindow_help"].GetComponent<Help>();
		string tmpButtonKey = triggerButton.pBtnOriginalKey;
		UILabel prevHl = null;
		if (DDOLHelpGUI.pPrevActiveItem != null) {
			prevHl = DDOLHelpGUI.pPrevActiveItem.Find("header").GetComponent<UILabel>();
			prevHl.fontStyle = FontStyle.Normal;
			prevHl.color = Color.white;
		}
		
		DDOLHelpGUI.pActiveItem = triggerButton.transform.parent;
		
		if (DDOLHelpGUI.pActiveItem != null) {
			prevHl = DDOLHelpGUI.pActiveItem.Find("header").GetComponent<UILabel>();
			prevHl.fontStyle = FontStyle.Bold;
			prevHl.color = Color.red;
		}
		
		DDOLHelpGUI.pPrevActiveItem = DDOLHelpGUI.pActiveItem;
		
		if (tmpButtonKey != string.Empty) {
			DDOLHelpGUI.HandleContent(tmpButtonKey);
		}
	}
	
	public void GUIWindow_network(GameObject GUIWindow, RENROFENButton triggerButton) {
		JToken ownStats = DDOL.pUser.pUserStats;
		
		// An empty switch_to_content opens the user's own network view. Otherwise the window jumps
		// straight to that profile, carrying the user to message.
		if (triggerButton.pAdditionalData["switch_to_content"] == string.Empty) {
			// The list is fetched only when the user belongs to a network (id not "0") and
			// userNetwork still holds an empty string. Otherwise the callback runs at once with an
			// empty result.
			if (ownStats["syndicate_id"].ToString() != "0" && DDOL.pWorld.worldData["userNetwork"].ToString() == string.Empty) {
				Dictionary<string, string> net = new Dictionary<string, string>();
				net["syndicate_id"] = ownStats["syndicate_id"].ToString();
				serverConnect.RegisterCall("/syndicate/list_all", "POST", "OpenNetworkWindowWithOwnData", net, null, string.Empty, new System.Object[]{ triggerButton });
			} else {
				OpenNetworkWindowWithOwnData(string.Empty, new System.Object[]{ triggerButton });
			}
		} else {
			GUIWindow.GetComponent<Network>().pMessage_user_name = triggerButton.pAdditionalData["message_user"];
			GUIWindow.GetComponent<Network>().SwitchToProfile(string.Empty, triggerButton.pAdditionalData["switch_to_content"]);
		}
	}
	
	/// <summary>
	/// The same 50000 is both the credit threshold that enables the create button and the price
	/// shown in the window.
	/// </summary>
	public void GUIWindow_create_network(GameObject GUIWindow, RENROFENButton triggerButton) {
		float userCoins = float.Parse(DDOL.pUser.pUserStats["credits"].ToString());
		
		if (userCoins < 50000) {
			GUIWindow.transform.Find("wrapper_price").Find("price_value").GetComponent<UILabel>().color = Color.red;
			GUIWindow.transform.Find("btn_create").GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.INACTIVE);
		} else {
			GUIWindow.transform.Find("wrapper_price").Find("price_value").GetComponent<UILabel>().color = Color.white;
			GUIWindow.transform.Find("btn_create").GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);
		}
		
		GUIWindow.transform.Find("wrapper_price").Find("price_value").GetComponent<UILabel>().text = DDOL.number_format("50000", 0);
		
		DDOL.pGUIDependent.PositionGUIWindow(GUIWindow);
	}
	
	/// <summary>
	/// Server callback for the own-network list, also called directly. An empty result means no
	/// request was made, and "false" means it failed; in both cases the cache is kept. Each entry
	/// in "data" overwrites userNetwork, so the last one stays.
	/// </summary>
	public void OpenNetworkWindowWithOwnData(string result = "", params object[] additional) {
		RENROFENButton triggerButton = additional[0] as RENROFENButton;
		
		if (result != string.Empty && result.ToLower() != "false") {
			JToken networkData = JToken.Parse(result);
			
			Aperture.AotSafe.ForEach<JToken>(networkData["data"], delegate (JToken rankData) {
				DDOL.pWorld.worldData["userNetwork"] = rankData;
			});
		}
		
		// Nothing is built if the window was closed while the request was running.
		if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network")) {
			DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().Init();
			LoadNetworkHighscorePage(triggerButton);
		}
	}
	
	public void LoadNetworkHighscorePage(RENROFENButton triggerButton) {
		// The highscore slot holds a string until first use. It is replaced by an empty object so
		// that pages can be cached under "page_N" keys.
		if (DDOL.pWorld.worldData["network_highscore"].GetType() == typeof(string)) {
			DDOL.pWorld.worldData["network_highscore"] = JToken.Parse("{}");
		}
		
		JToken page_network = DDOL.pWorld.worldData["network_highscore"] as JToken;
		
		Network DDOLNetworkGUI = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>();
			
		if (DDOLNetworkGUI.transform.Find("main_headline").Find("hdl") != null) {
			DDOLNetworkGUI.transform.Find("main_headline").Find("hdl").gameObject.SetActive(true);
		}
			
		JToken userStats = DDOL.pUser.pUserStats;
		// Entries per page: members of a network get 6 (4 when the window shows 6 per page) and
		// others get 9 (6). The loading overlay is shorter for members. pPP stores the count used
		// to work out the last page.
		int loadHeight = 310;
		Dictionary<string, string> network_data = new Dictionary<string, string>();
		network_data.Clear();
		
		if (userStats["syndicate_id"].ToString() != "0") {
			loadHeight = 195;
			network_data["pp"] = "6";
			if (DDOLNetworkGUI._entry_per_page == 6) {
				network_data["pp"] = "4";
			}
			DDOLNetworkGUI.pInNetwork = true;
		} else {
			network_data["pp"] = "9";
			if (DDOLNetworkGUI._entry_per_page == 6) {
				network_data["pp"] = "6";
			}
			DDOLNetworkGUI.pInNetwork = false;
		}
		
		DDOLNetworkGUI.pPP = int.Parse(network_data["pp"]);
		
		// A button without a page starts at page 1 and keeps that value for later calls.
		if (triggerButton.pAdditionalData["network_highscore_page"] == string.Empty) {
			network_data["page"] = "1";
			triggerButton.pAdditionalData["network_highscore_page"] = "1";
		} else {
			network_data["page"] = triggerButton.pAdditionalData["network_highscore_page"].ToString();
		}
		
		Transform load = DDOL.pInitGame.pGuis["GUIWindow_network"].transform.Find("_loading");
		load.gameObject.SetActive(true);
		load.GetComponent<UISprite>().height = loadHeight;
		
		// Only uncached pages are requested. The page number travels to the callback as a string.
		if (page_network["page_" + network_data["page"]] == null) {
			serverConnect.RegisterCall("/syndicate/list_all", "POST", "InitNetworkHighscorePage", network_data, null, string.Empty, new System.Object[]{ network_data["page"] });
		} else {
			InitNetworkHighscorePage(string.Empty, new System.Object[]{ network_data["page"] });
		}
	}
	
	/// <summary>
	/// Opens a page of a network's member list, using the button's network_id or, when that is
	/// empty, the user's own network. Own members are cached as userNetworkMember{page_N}, and
	/// other networks as otherNetworkMember{networkId}{page_N}. A request is sent only when the
	/// page is not cached yet.
	/// </summary>
	public void LoadNetworkMemberPage(RENROFENButton triggerButton) {
		JToken ownData		= DDOL.pUser.pUserStats;
		string networkId	= triggerButton.pAdditionalData["network_id"];
		
		string member_type	= string.Empty;
		
		bool noDataYet		= false;
		
		if (triggerButton.pAdditionalData["network_id"] == string.Empty) {
			networkId = DDOL.pUser.pUserStats["syndicate_id"].ToString();
		}
		
		DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().member_area.transform.Find("_loading").gameObject.SetActive(true);
		
		if (ownData["syndicate_id"].ToString() == networkId) {
			member_type = "own";
			if (DDOL.pWorld.worldData["userNetworkMember"].ToString() != string.Empty) {
				JToken page_member = DDOL.pWorld.worldData["userNetworkMember"] as JToken;
				// An empty placeholder is stored for a missing page before the request is sent. A
				// repeat call finds the key and skips the request; a refused answer removes it again.
				if (page_member["page_" + triggerButton.pAdditionalData["network_member_page"].ToString()] == null) {
					page_member["page_" + triggerButton.pAdditionalData["network_member_page"].ToString()] = JToken.Parse("{}");
					noDataYet = true;
				}
			} else {
				DDOL.pWorld.worldData["userNetworkMember"] = JToken.Parse("{}");
				noDataYet = true;
			}
		} else {
			member_type	= "other";
			if (DDOL.pWorld.worldData["otherNetworkMember"].ToString() != string.Empty) {
				JToken other_member = DDOL.pWorld.worldData["otherNetworkMember"] as JToken;
				// A network seen for the first time gets no entry here; InitNetworkMemberPage
				// creates it when the answer arrives.
				if (other_member[networkId] != null) {
					if (other_member[networkId]["page_" + triggerButton.pAdditionalData["network_member_page"].ToString()] == null) {
						other_member[networkId]["page_" + triggerButton.pAdditionalData["network_member_page"].ToString()] = JToken.Parse("{}");
						noDataYet = true;
					}
				} else {
					noDataYet = true;
				}
			} else {
				DDOL.pWorld.worldData["otherNetworkMember"] = JToken.Parse("{}");
				noDataYet = true;
			}			
		}
		
		// pPostForm is shared, so it is cleared first to keep fields from an earlier request out
		// of this one. Member pages are always requested six at a time.
		if (noDataYet) {
			pPostForm.Clear();
			pPostForm["syndicate_id"] = networkId;
			pPostForm["page"] = triggerButton.pAdditionalData["network_member_page"].ToString();
			pPostForm["pp"] = "6";
			
			serverConnect.RegisterCall("/syndicateworld/list_all", "POST", "InitNetworkMemberPage", pPostForm, null, string.Empty, new System.Object[]{	triggerButton, networkId, member_type });
		} else {
			InitNetworkMemberPage(string.Empty, new System.Object[]{	triggerButton, networkId, member_type });
		}
	}
	
	/// <summary>
	/// Callback for member pages. It stores a returned page in the cache and builds the list for
	/// the network type given in the extra arguments. The page comes from the button and defaults
	/// to 1 when the button has none.
	/// </summary>
	public void InitNetworkMemberPage(string result = "", params object[] additional) {
		RENROFENButton triggerButton	= additional[0] as RENROFENButton;
		string networkId			= additional[1].ToString();
		string member_type			= additional[2].ToString();
		
		if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network")) {
			int page = 1;
			if (triggerButton.pAdditionalData["network_member_page"].ToString() != string.Empty) {
				page = int.Parse(triggerButton.pAdditionalData["network_member_page"].ToString());
			}
			if (result.ToLower() != "false") {
				if (member_type == "own") {
					JToken page_networkData	= DDOL.pWorld.worldData["userNetwork"] as JToken;
					JToken page_member		= DDOL.pWorld.worldData["userNetworkMember"] as JToken;
					
					if (page_member == null) {
						page_member = JToken.Parse("{}");
					}
					
					// An empty result means the page was already cached and is shown from there.
					if (result != string.Empty) {
						JToken membersData = JToken.Parse(result);
						page_member["page_" + page] = membersData;
					}
					
					DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().CreateMemberList(page_networkData, page_member, page);
				} else {
					// For another network, the header data is the entry that
					// GUIWindow_network_info stored in otherNetwork.
					JToken page_networkData		= DDOL.pWorld.worldData["otherNetwork"] as JToken;
					JToken page_member			= DDOL.pWorld.worldData["otherNetworkMember"] as JToken;
					
					if (page_member == null) {
						page_member = JToken.Parse("{}");
					}
					
					if (page_member[networkId] == null) {
						page_member[networkId] =  JToken.Parse("{}");
					}
					
					// A returned page replaces the whole entry for that network, so only the page
					// just fetched stays cached for it.
					if (result != string.Empty) {
						page_member[networkId] =  JToken.Parse("{}");
						page_member[networkId]["page_" + page] = JToken.Parse(result);
					}
					
					DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().CreateMemberList(page_networkData, page_member[networkId], page);
				}
			} else if (member_type == "own") {
				(DDOL.pWorld.worldData["userNetworkMember"] as JObject)?.Remove("page_" + page);
			} else {
				((DDOL.pWorld.worldData["otherNetworkMember"] as JToken)[networkId] as JObject)?.Remove("page_" + page);
			}
		}
	}
	
	/// <summary>
	/// Callback for ranking pages. It caches the page and the server's total, makes the page the
	/// current one and hands it to the window along with the last page number. It works only while
	/// the window is visible and the request did not fail.
	/// </summary>
	public void InitNetworkHighscorePage(string result = "", params object[] additional) {
		JToken page_network	= DDOL.pWorld.worldData["network_highscore"] as JToken;
		
		int page_number		= int.Parse(additional[0].ToString());
		string maxPage		= string.Empty;
		
		if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network") && result.ToLower() != "false") {
			if (result != string.Empty) {
				JToken listData = JToken.Parse(result);
				
				page_network["total"] = listData["total"];
				
				page_network["page_" + page_number] = listData;
				DDOL.pWorld.worldData["network_highscore"] = page_network;
			}

			// GUIWindow_network_info and SaveSingleNetworkData read and replace this current-page
			// list.
			DDOL.pWorld.worldData["network_current_page_data"] = page_network["page_" + page_number]["data"];
			
			Decimal minPage = 1m;
			
			// Last page is the pages that total fills, at least one; for example, a total of 20
			// with pPP 6 gives 4, and 18 gives 3.
			maxPage = Math.Max(minPage, Math.Ceiling(Decimal.Parse(page_network["total"].ToString()) / DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().pPP)).ToString();
			
			DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().CreateNetworkHighscorePage(page_network["page_" + page_number]["data"], page_number, maxPage);
		}
	}
	
	/// <summary>
	/// Replaces the current ranking list with the server's answer and reactivates the button. If
	/// the request failed or the button is gone or hidden, the button is set inactive instead.
	/// </summary>
	public void SaveSingleNetworkData(string result, params object[] additional) {
		RENROFENButton triggerButton = additional[0] as RENROFENButton;
		
		if (triggerButton != null && triggerButton.gameObject.activeInHierarchy && result.ToLower() != "false") {
			JToken networkData = JToken.Parse(result);
			
			DDOL.pWorld.worldData["network_current_page_data"] = networkData["data"];
			
			triggerButton.ToggleBtnState(BtnState.ACTIVE);
		} else {
			triggerButton.ToggleBtnState(BtnState.INACTIVE);
		}
	}
	
	/// <summary>
	/// Shows one network from the current ranking page, found by the button's network_id. If no
	/// entry matches, the window is left unchanged and an empty object is returned.
	/// </summary>
	public JToken GUIWindow_network_info(GameObject GUIWindow, RENROFENButton triggerButton) {
		JToken returnToken = JToken.Parse("{}");
		
		string network_id = triggerButton.pAdditionalData["network_id"];
		
		JToken account = DDOL.pUser.pUserStats;
		JToken networkData = DDOL.pWorld.worldData["network_current_page_data"] as JToken;
			
		Aperture.AotSafe.ForEach<JToken>(networkData, delegate (JToken tmpNetwork) {
			if (tmpNetwork["id"].ToString() == network_id) {
				returnToken = tmpNetwork;
			}
		});
			
		if (returnToken.Count() > 0) {
			Transform infoWin_WrapTop = GUIWindow.transform.Find("wrapper_top");
			infoWin_WrapTop.GetComponentInChildren<UISprite>().spriteName = DDOL.pUser.GetProfileImage("id", returnToken["profile_image_id"].ToString(), "profileImage");
			
			// For the user's own network, the own-network icon is shown and the member button
			// reads "view"; for any other network it reads "members".
			if (account["syndicate_id"].ToString() == network_id) {
				if (infoWin_WrapTop.Find("_network_picture").Find("own_ico") != null) {
					infoWin_WrapTop.Find("_network_picture").Find("own_ico").gameObject.SetActive(true);
				}
				
				GUIWindow.transform.Find("btn_member").Find("btn_label").GetComponent<UILabel>().text = DDOL.pLocalizedText.GetLocalizedLabel("network_btn_view");
			} else {
				if (infoWin_WrapTop.Find("_network_picture").Find("own_ico") != null) {
					infoWin_WrapTop.Find("_network_picture").Find("own_ico").gameObject.SetActive(false);
				}
				
				GUIWindow.transform.Find("btn_member").Find("btn_label").GetComponent<UILabel>().text = DDOL.pLocalizedText.GetLocalizedLabel("network_menu_members");
			}
			
			// The member count is shown against a fixed maximum of 30.
			GUIWindow.transform.Find("wrapper_data").Find("member_value").GetComponent<UILabel>().text = returnToken["members"].ToString() + " " + DDOL.pLocalizedText.GetLocalizedLabel("gui_label_of") + " 30";
			
			// Only a user who belongs to no network (id "0") sees the join button, which carries
			// the id of the network to join.
			if (account["syndicate_id"].ToString() == "0") {
				Transform joinNetBtn = GUIWindow.transform.Find("btn_join");
				joinNetBtn.gameObject.SetActive(true);
				
				joinNetBtn.GetComponentInChildren<RENROFENButton>().pAdditionalData["network_id"] = network_id;
			} else {
				GUIWindow.transform.Find("btn_join").gameObject.SetActive(false);
			}
			
			GUIWindow.transform.Find("btn_member").GetComponentInChildren<RENROFENButton>().pAdditionalData["network_id"] = network_id;
			
			// This entry becomes the header data that InitNetworkMemberPage uses for another
			// network's member list.
			DDOL.pWorld.worldData["otherNetwork"] = returnToken;
			
			
			// A profile opened from the inbox hides the member and join controls and uses a
			// shorter background, with its height set by the device scene type.
			if (triggerButton.pAdditionalData["network_profile_type"] == "inbox") {
				if (DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET) {
					GUIWindow.transform.Find("_background").GetComponent<UISprite>().height = 195;
				} else {
					GUIWindow.transform.Find("_background").GetComponent<UISprite>().height = 250;
				}
				
				GUIWindow.transform.Find("hr_02").gameObject.SetActive(false);
				GUIWindow.transform.Find("btn_member").gameObject.SetActive(false);
				GUIWindow.transform.Find("btn_join").gameObject.SetActive(false);
				GUIWindow.transform.Find("btn_member").gameObject.SetActive(false);
			}
			
			DDOL.pGUIDependent.PositionGUIWindow(GUIWindow);
		}
		
		return returnToken;
	}
	
	/// <summary>
	/// Opens a network profile: the user's own when the button key is "own", otherwise the network
	/// from the button. The chosen id is written back to the button so the callback receives it.
	/// Page 1 is requested, six entries at a time, only when that network's member cache is
	/// missing. For the user's own network, an empty object is first stored in place of the string.
	/// </summary>
	public void OpenNetworkProfile(RENROFENButton triggerButton) {
		string networkID = "0";
		bool noDataYet = false;
		
		Network DDOLNetworkGUI = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>();
		
		if (DDOLNetworkGUI.transform.Find("main_headline").Find("hdl") != null) {
			DDOLNetworkGUI.transform.Find("main_headline").Find("hdl").gameObject.SetActive(false);
		}
			
		if (triggerButton.pBtnOriginalKey == "own") {
			JToken userStats = DDOL.pUser.pUserStats;
			
			networkID = userStats["syndicate_id"].ToString();
			
			if (DDOL.pWorld.worldData["userNetworkMember"].ToString() == string.Empty) {
				DDOL.pWorld.worldData["userNetworkMember"] = JToken.Parse("{}");
				noDataYet = true;
			}
		} else {
			networkID = triggerButton.pAdditionalData["network_id"].ToString();
			if (DDOL.pWorld.worldData["otherNetworkMember"].ToString() != string.Empty) {
				JToken tmpToken = DDOL.pWorld.worldData["otherNetworkMember"] as JToken;
				if (tmpToken[networkID] == null) {
					noDataYet = true;
				}
			} else {
				noDataYet = true;
			}
		}
		
		triggerButton.pAdditionalData["network_id"] = networkID;
		
		if (noDataYet) {
			pPostForm.Clear();
			
			pPostForm["syndicate_id"] = networkID;
			pPostForm["page"]	= "1";
			pPostForm["pp"]		= "6";
			
			serverConnect.RegisterCall("/syndicateworld/list_all", "POST", "ShowNetworkProfile", pPostForm, null, string.Empty, new System.Object[]{ triggerButton });
		} else {
			ShowNetworkProfile(string.Empty, new System.Object[]{ triggerButton });
		}
	}
}
