/*
 * Connects the inbox, technology, statistics and trading windows to their components and to the
 * game server. Server requests go through serverConnect.RegisterCall with a handler name from this
 * class and trailing arguments. The matching handler reads those same arguments back from
 * additional, in the same order. Cached server data lives in DDOL.pWorld.worldData and is patched
 * in place after a successful trade or technology purchase. Every request reuses the shared
 * pPostForm, clearing it first. Handlers check that the target window is still visible before
 * touching its component, because the player may close it while a request is pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json.Linq;

using Aperture;

public partial class EventTable
{
	// inbox

	public void GUIWindow_inbox(GameObject GUIWindow, RENROFENButton triggerButton)
	{
		// Rebuilds the inbox each time its window opens.
		DDOL.pInitGame.pGuis["GUIWindow_inbox"].GetComponent<Inbox>().Init();
	}

	public void ShowMessage(RENROFENButton triggerButton)
	{
		string message_id = string.Empty;
		// An empty message_id on the button leaves message_id empty, and Inbox.ShowMessage gets
		// that empty string.
		if (triggerButton.pAdditionalData["message_id"].ToString() != string.Empty)
		{
			message_id = triggerButton.pAdditionalData["message_id"];
		}
		DDOL.pInitGame.pGuis["GUIWindow_inbox"].GetComponent<Inbox>().ShowMessage(triggerButton, message_id);
	}

	// technology
	
	public void GUIWindow_technology(GameObject GUIWindow, RENROFENButton triggerButton)
	{
		// Technology costs are fetched from the server only once. An empty cache entry means they
		// have not been loaded yet; otherwise the cached copy is used directly.
		if (DDOL.pWorld.worldData["userTechnologyCosts"].ToString() == string.Empty)
		{
			// The window name becomes additional[0], which HandleNextDevData uses to pick which
			// window to initialise.
			serverConnect.RegisterCall("/my/tech_next_dev", "POST", "HandleNextDevData", null, null, string.Empty, "GUIWindow_technology");
		}
		else
		{
			// Passing an empty result skips parsing in HandleNextDevData and goes straight to the
			// UI update.
			this.HandleNextDevData(string.Empty, "GUIWindow_technology");
		}
	}
	
	public JToken GUIWindow_technologyinfo(GameObject GUIWindow, RENROFENButton triggerButton)
	{
		string tech_tree = triggerButton.pAdditionalData["tech_tree"];
		string tech_level = triggerButton.pAdditionalData["tech_level"];
		// The technology entry is looked up and returned at once, even while the cost request is
		// still pending.
		JToken technologyData = DDOL.pUser.GetTechnology(tech_level, tech_tree);
		if (DDOL.pWorld.worldData["userTechnologyCosts"].ToString() == string.Empty)
		{
			// Argument order matters: HandleNextDevData reads the technology data from
			// additional[1] and the button from additional[2].
			serverConnect.RegisterCall("/my/tech_next_dev", "POST", "HandleNextDevData", null, null, string.Empty, "GUIWindow_technologyinfo", technologyData, triggerButton);
		}
		else
		{
			this.HandleNextDevData(string.Empty, "GUIWindow_technologyinfo", technologyData, triggerButton);
		}
		return technologyData;
	}

	/// <summary>
	/// Serves both as the server callback and as a direct call from the two window openers. A
	/// non-empty result refreshes the cost cache; an empty one reuses it.
	/// </summary>
	public void HandleNextDevData(string result, params object[] additional)
	{
		if (result != string.Empty)
		{
			JToken techData = JToken.Parse(result);
			DDOL.pWorld.worldData["userTechnologyCosts"] = techData;
		}
		// If the window was closed before the response arrived, the costs are still cached but no
		// window is initialised.
		if (additional[0].ToString() == "GUIWindow_technology" && DDOL.pGUIDependent.IsWindowVisible("GUIWindow_technology"))
		{
			DDOL.pInitGame.pGuis["GUIWindow_technology"].GetComponent<Technology>().Init();
		}
		else if (additional[0].ToString() == "GUIWindow_technologyinfo" && DDOL.pGUIDependent.IsWindowVisible("GUIWindow_technologyinfo"))
		{
			DDOL.pInitGame.pGuis["GUIWindow_technologyinfo"].GetComponent<Technology>().InitTechnologyinfo((additional[1] as JToken), (additional[2] as RENROFENButton));
		}
	}

	public void GUIWindow_technology_cancel(GameObject GUIWindow, RENROFENButton triggerButton)
	{
		// Copies the tree onto the confirmation button, so that confirming sends
		// HandleTechnologyAction the right tech_tree.
		GUIWindow.transform.Find("cancel_yes_btn").GetComponentInChildren<RENROFENButton>().pAdditionalData["tech_tree"] = triggerButton.pAdditionalData["tech_tree"];
		DDOL.pGUIDependent.PositionGUIWindow(GUIWindow);
	}

	public void HandleTechnologyAction(RENROFENButton triggerButton)
	{
		// The button's original key is the action. "develop" maps to /my/tech_dev and "cancel"
		// maps to /my/tech_cancel.
		string action = triggerButton.pBtnOriginalKey;
		string tech_tree = triggerButton.pAdditionalData["tech_tree"];
		string postUrl = string.Empty;
		// pPostForm is shared by every request in this class, so it is cleared to keep fields from
		// an earlier request out of this one.
		pPostForm.Clear();
		pPostForm["tech_tree"] = tech_tree;
		// The button stays idle until the result arrives. HandleTechnologyActionResult reactivates
		// it only on failure; on success the Technology component receives it.
		triggerButton.ToggleBtnState(BtnState.IDLE);
		switch (action)
		{
			case "develop":
				postUrl = "/my/tech_dev";
				break;
			case "cancel":
				postUrl = "/my/tech_cancel";
				break;
			default:
				break;
		}

		// Handler arguments: additional[0] is the action, additional[1] the tree, additional[2]
		// the button.
		serverConnect.RegisterCall(postUrl, "POST", "HandleTechnologyActionResult", pPostForm, null, string.Empty, action, tech_tree, triggerButton);
	}
	
	public void HandleTechnologyActionResult(string result, params object[] additional)
	{
		string action = additional[0].ToString();
		string tech_tree = additional[1].ToString();
		// If the technology window is no longer visible, the response is dropped entirely,
		// including any error.
		if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_technology"))
		{
			// A case-insensitive "false" response marks failure; any other text counts as success.
			if (result.ToLower() != "false")
			{
				switch (action)
				{
					case "develop":
						DDOL.pInitGame.pGuis["GUIWindow_technology"].GetComponent<Technology>().Develop(tech_tree, (additional[2] as RENROFENButton));
						break;
					case "cancel":
						DDOL.pInitGame.pGuis["GUIWindow_technology"].GetComponent<Technology>().CancelDevelopment(tech_tree, (additional[2] as RENROFENButton));
						break;
					default:
						break;
				}
				// After a successful develop or cancel, refreshes the user's last-updated data.
				DDOL.pInitGame.GetMyLastUpdated();
			}
			else
			{
				// Shows the generic error and re-enables the button so the player can retry.
				DDOL.HandleErrors("error_main", "error", "error_main_headline");
				(additional[2] as RENROFENButton).ToggleBtnState(BtnState.ACTIVE);
			}
		}
	}

	// statistic

	public void GUIWindow_statistics_population(GameObject GUIWindow, RENROFENButton triggerButton)
	{
		// All three statistics windows share the Statistics component and differ only by the
		// category string passed here.
		GUIWindow.GetComponent<Statistics>().Init("population");
	}

	public void GUIWindow_statistics_energy(GameObject GUIWindow, RENROFENButton triggerButton)
	{
		GUIWindow.GetComponent<Statistics>().Init("energy");
	}

	public void GUIWindow_statistics_finance(GameObject GUIWindow, RENROFENButton triggerButton)
	{
		GUIWindow.GetComponent<Statistics>().Init("finance");
	}

	public void HandleGraph(RENROFENButton triggerButton)
	{
		Statistics StatisticsScript = null;
		// Uses whichever statistics window is visible, checking population, then energy, then
		// finance; the first visible one wins.
		if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_statistics_population"))
		{
			StatisticsScript = DDOL.pInitGame.pGuis["GUIWindow_statistics_population"].GetComponent<Statistics>();
		}
		else if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_statistics_energy"))
		{
			StatisticsScript = DDOL.pInitGame.pGuis["GUIWindow_statistics_energy"].GetComponent<Statistics>();
		}
		else if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_statistics_finance"))
		{
			StatisticsScript = DDOL.pInitGame.pGuis["GUIWindow_statistics_finance"].GetComponent<Statistics>();
		}
		if (StatisticsScript != null)
		{
			// Passes the button's category and the fixed string "1" to the component.
			StatisticsScript.HandleGraph(triggerButton, triggerButton.pAdditionalData["category"], "1");
		}
		// The button is marked selected even when no statistics window is visible.
		triggerButton.ToggleBtnState(BtnState.SELECTED);
	}

	
	/// <summary>
	/// Results are cached at userStatistics[category][subCategory]["range_" + range]. For example,
	/// range "1" is stored under "range_1". The category and sub-category nodes must already exist
	/// in the cache, or the indexing fails.
	/// </summary>
	public void HandleGraphResult(string result = "", params object[] additional)
	{
		JToken userStatistics = DDOL.pWorld.worldData["userStatistics"] as JToken;
		JToken stats = JToken.Parse("{}");
		
		Statistics StatisticsScript = null;
		string category = additional[0].ToString();
		string subCategory = additional[1].ToString();
		string range = additional[2].ToString();
		
		// An empty result means "draw from the cache" and writes nothing.
		if (result != string.Empty)
		{
			userStatistics[category][subCategory]["range_" + range] = JToken.Parse(result);
		}
		// Reads back from the cache in both cases, so freshly fetched and cached data are drawn
		// the same way.
		stats = userStatistics[category][subCategory]["range_" + range];
		
		if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_statistics_population"))
		{
			StatisticsScript = DDOL.pInitGame.pGuis["GUIWindow_statistics_population"].GetComponent<Statistics>();
		}
		else if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_statistics_energy"))
		{
			StatisticsScript = DDOL.pInitGame.pGuis["GUIWindow_statistics_energy"].GetComponent<Statistics>();
		}
		else if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_statistics_finance"))
		{
			StatisticsScript = DDOL.pInitGame.pGuis["GUIWindow_statistics_finance"].GetComponent<Statistics>();
		}
		
		// Also requires the component's object to be active in the hierarchy, not just the window
		// to be reported visible.
		if (StatisticsScript != null && StatisticsScript.gameObject.activeInHierarchy)
		{
			StatisticsScript.DrawGraphs(stats);
		}
	}	

	// trading

	public void GUIWindow_trading(GameObject GUIWindow, RENROFENButton triggerButton)
	{
		// Rebuilds the trading window's state each time it opens.
		GUIWindow.GetComponent<Trading>().Init();
	}

    public void UpdateInputsByPlusMinus(RENROFENButton triggerButton)
	{
		// Lets the Trading component adjust its amount and price inputs from the plus or minus
		// button.
		DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().PlusMinus(triggerButton);
	}
	
	public void BuyOffer(RENROFENButton triggerButton)
	{
		// The offer list's toggle group is chosen by the button key. Any key other than "energy"
		// or "technology" leaves group 0.
		int toggleGroup = 0;
		string offer_id = string.Empty;
		JToken OfferData = JToken.Parse("{}");
		// The level of this building caps the number of energy trades (see the check below).
		Building energy_building = DDOL.pGrid.GetWorldBuilding("slug", "eta");
		Trading myTradingScript = DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>();
		Dictionary<string, int> tmpTrades = myTradingScript.GetCurrentTrades();
		
		if (triggerButton.pBtnOriginalKey == "energy")
		{
			toggleGroup = 50;
		}
		else if (triggerButton.pBtnOriginalKey == "technology")
		{
			toggleGroup = 83;
		}
			
		if (UIToggle.GetActiveToggle(toggleGroup) != null)
		{
			RENROFENButton offerBtn = UIToggle.GetActiveToggle(toggleGroup).GetComponent<RENROFENButton>();
			if (offerBtn.pAdditionalData["offer_id"] != string.Empty)
			{
				offer_id = offerBtn.pAdditionalData["offer_id"];
				// Looks up the full offer record by id in the last fetched list. If several match,
				// the last one wins. If none matches, OfferData stays an empty object.
				DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().pOfferList.ForEach(delegate(JToken tmpOffer)
				{
					if (tmpOffer["id"].ToString() == offer_id)
					{
						OfferData = tmpOffer;
					}
				});
			}
		}

		if (offer_id != string.Empty)
		{
			// Energy purchases are allowed only while total_trades is below the building level.
			// For example, level 3 with 3 trades blocks the purchase. Technology purchases skip
			// the limit, but total_trades is still read first, so the key and the building must
			// both exist.
			if (tmpTrades["total_trades"] < energy_building.level || triggerButton.pBtnOriginalKey == "technology")
			{
				if (triggerButton != null && triggerButton.gameObject.activeInHierarchy)
				{
					triggerButton.ToggleBtnState(BtnState.IDLE);
				}
				pPostForm.Clear();
				pPostForm["id"] = offer_id;
				// The action becomes "buy_energy" or "buy_technology", matching the cases in
				// HandleOfferAction.
				serverConnect.RegisterCall("/trade/accept", "POST", "HandleOfferAction", pPostForm, null, string.Empty, "buy_" + triggerButton.pBtnOriginalKey, OfferData, triggerButton);
			}
		}
		
		// On phone scenes the result page is hidden whether or not a request was sent.
		if (DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
		{
			myTradingScript.HideResultPage(triggerButton.pBtnOriginalKey);
		}
	}
	
	public void CancelBuyOffer(RENROFENButton triggerButton)
	{
		DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().CancelBuyAction(triggerButton.pBtnOriginalKey);
	}
	
	public void PlaceOffer(RENROFENButton triggerButton)
	{
		// OfferData mirrors the posted fields, so HandleOfferAction can add the new offer to the
		// local cache without refetching.
		JToken OfferData = JToken.Parse("{}");
		pPostForm.Clear();
		// Strips the prefix, so a key of "sell_energy" posts type "energy".
		pPostForm["type"] = triggerButton.pBtnOriginalKey.Replace("sell_", string.Empty);
		Trading myTradingScript = DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>();
		
		if (triggerButton.pBtnOriginalKey.Replace("sell_", string.Empty) == "energy")
		{
			pPostForm["amount"] = myTradingScript.pEnergy_sell_energy.ToString();
			pPostForm["price"] = myTradingScript.pEnergy_sell_crh.ToString();
			OfferData["type"] = pPostForm["type"];
			OfferData["amount"] = pPostForm["amount"];
			OfferData["price"] = pPostForm["price"];
		}
		else if (triggerButton.pBtnOriginalKey.Replace("sell_", string.Empty) == "technology")
		{
			pPostForm["tech_tree"] = myTradingScript.pTechnology_sell_techtree.ToString();
			pPostForm["level"] = myTradingScript.pTechnology_sell_level.ToString();
			pPostForm["price"] = myTradingScript.pTechnology_sell_costs.ToString();
			OfferData["type"] = pPostForm["type"];
			OfferData["tech_tree"] = pPostForm["tech_tree"];
			OfferData["level"] = pPostForm["level"];
			OfferData["price"] = pPostForm["price"];
		}
		triggerButton.ToggleBtnState(BtnState.IDLE);
		// The full key ("sell_energy" or "sell_technology") is passed as the action, matching
		// HandleOfferAction's cases.
		serverConnect.RegisterCall("/trade/create", "POST", "HandleOfferAction", pPostForm, null, string.Empty, triggerButton.pBtnOriginalKey, OfferData, triggerButton);
	}
	

	public void CancelOffer(RENROFENButton triggerButton)
	{  		
		string toggleOfferID = triggerButton.pAdditionalData["offer_id"].ToString();
		pPostForm.Clear();
		pPostForm["id"] = toggleOfferID;

		// Cancel sends an empty offer record; HandleOfferAction finds the offer by id instead.
		serverConnect.RegisterCall("/trade/cancel", "POST", "HandleOfferAction", pPostForm, null, string.Empty, "cancel_offer", JToken.Parse("{}"), triggerButton);

		// The button is set idle after the request is registered rather than before.
		triggerButton.ToggleBtnState(BtnState.IDLE);
	}
	
	/// <summary>
	/// Called back for buying, placing and cancelling offers. On an "ok" status it edits the cached
	/// userTrades or userTechnology to match, instead of refetching them.
	/// </summary>
	public void HandleOfferAction(string result, params object[] additional)
	{
		string action = additional[0].ToString();
		JToken offerData = additional[1] as JToken;
		RENROFENButton triggerButton = additional[2] as RENROFENButton;
		JToken userTrades = DDOL.pWorld.worldData["userTrades"] as JToken;
		
		// The button is reactivated first, whatever the outcome, as long as its object is active.
		if (triggerButton != null && triggerButton.gameObject.activeSelf)
		{
			triggerButton.ToggleBtnState(BtnState.ACTIVE);
		}
		// A "false" response, or a status other than "ok", changes nothing beyond the button
		// state.
		if (result.ToLower() != "false")
		{
			JToken myResults = JToken.Parse(result);
			JToken item = JToken.Parse("{}");
			JArray array = null;
			string id = string.Empty;

			GameObject TradingObject = DDOL.pInitGame.pGuis["GUIWindow_trading"];
			Trading TradingScript = null;
			
			if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_trading"))
			{
				TradingScript = TradingObject.GetComponent<Trading>();
			}
			
			if (myResults["status"] != null && myResults["status"].ToString() == "ok")
			{
				int counter;
				switch (action)
				{
					case "buy_energy":
						// A bought energy offer is recorded as a closed trade with the player as
						// buyer.
						JArray buyer_nrg_closed = userTrades["buyer-nrg-closed"]["data"] as JArray;
						item = offerData;
						item["role"] = "buyer";
						item["status"] = "closed";
						buyer_nrg_closed.Add(item);

						if (TradingScript != null)
						{
							TradingScript.SearchForOffers("energy");
						}
						break;
					case "sell_energy":
						array = null;
						// The server returns the new offer's id in data.
						id = myResults["data"].ToString();
						item = offerData;
						
						// Offers priced at 1.0 or below are filed as closed, higher ones as open.
						// For example, "0.5" goes to seller-nrg-closed and "2.5" to
						// seller-nrg-open.
						if (float.Parse(item["price"].ToString()) <= 1.0f)
                        {
							array = userTrades["seller-nrg-closed"]["data"] as JArray;
                        }
                        else
                        {
							array = userTrades["seller-nrg-open"]["data"] as JArray;
                        }
						item["status"] = (float.Parse(item["price"].ToString()) <= 1.0f ? "closed" : "open");
						item["id"] = id;
						item["role"] = "seller";
						item["type"] = "energy";
						array.Add(item);
						break;
					case "buy_technology":
						JToken actual_technology_data = DDOL.pWorld.worldData["userTechnology"] as JToken;
						int old_tech_lvl = 0;
						// For a tree the player already has, raises the level by one, for example
						// "2" to "3", and marks the tree as purchased and complete.
						actual_technology_data.ForEach(delegate(JToken tmpTechnology)
						{
							if (tmpTechnology["tech_tree"].ToString() == offerData["tech_tree"].ToString())
							{
								old_tech_lvl = int.Parse(tmpTechnology["level"].ToString());
								old_tech_lvl += 1;
								tmpTechnology["level"] = old_tech_lvl.ToString();
								tmpTechnology["type"] = "purchase";
								tmpTechnology["status"] = "complete";
							}
						});
						// old_tech_lvl is still 0 only when no existing tree matched. The player
						// then gets a new level-1 entry with zero costs, valid from now.
						if (old_tech_lvl == 0)
						{
							JArray myTechTrees = (actual_technology_data) as JArray;	
							JToken newTech = JToken.Parse("{}");
							newTech["dev_cost_cr_h"] = "0.00";
							newTech["dev_cost_tp"] = "0";
							newTech["dev_time"] = "0";
							newTech["developed"] = JToken.Parse("[]");
							newTech["level"] = "1";
							newTech["sales_max_reached"] = JToken.Parse("[]");
							newTech["sold_times"] = "0";
							newTech["status"] = "complete";
							newTech["tech_tree"] = offerData["tech_tree"].ToString();
							newTech["type"] = "purchase";
							newTech["valid_from"] = DDOL.GlobalTimestamp();
							myTechTrees.Add(newTech);
						}
						// Refreshes grid state that depends on the player's technology.
						DDOL.pGrid.HandleHPF();

						if (TradingScript != null)
						{
							TradingScript.SearchForOffers("technology");
						}
						break;
					case "sell_technology":
						array = null;
						id = myResults["data"].ToString();
						item = offerData;

						// Technology offers are always filed as open, whatever the price.
						array = userTrades["seller-technology-open"]["data"] as JArray;
						item["status"] = "open";
						item["id"] = id;
						item["role"] = "seller";
						item["type"] = "technology";
						array.Add(item);

						break;
					case "cancel_offer":
						// The offer id comes from the same button that was sent as the request's
						// trigger, so a cancel callback must always get a RENROFENButton in
						// additional[2].
						string toggleOfferID = triggerButton.pAdditionalData["offer_id"].ToString();
						JToken ItemToRemove = JToken.Parse("{}");
						
						if (myResults["status"].ToString() == "ok")
						{
							List<string> userTradeArray = new List<string>();
							userTradeArray.Add("buyer-nrg-closed");
							userTradeArray.Add("seller-nrg-closed");
							userTradeArray.Add("seller-nrg-open");
							userTradeArray.Add("seller-technology-open");
							
							// Searches all four cached lists for the cancelled id. A match in a
							// later list overrides an earlier one, and the id is expected to be
							// found.
							for (counter = 0; counter <= 3; counter+=1)
							{
								JToken tmpArray = userTrades[userTradeArray[counter]];
								if (tmpArray["data"] != null && tmpArray["data"].Count() > 0)
								{
									JToken currentData = tmpArray["data"];
									currentData.ForEach(delegate(JObject offerDataItem)
									{
										if (offerDataItem.GetValue("id").ToString() == toggleOfferID)
										{
											ItemToRemove = offerDataItem;
										}
										
									});
								}
							}
							// Removes the matched offer from whichever cached list holds it.
							ItemToRemove.Remove();
							if (TradingScript != null)
							{
								TradingScript.HandleTab("offers");
							}
							if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_offer_window"))
							{
								this.CloseWindow(triggerButton, "GUIWindow_offer_window");
							}
						}
						break;
				}
				
				// Refreshes the buttons for the trade type named in the action. "cancel_offer"
				// contains neither type, so it only updates the active flag.
				if (TradingScript != null)
				{
					TradingScript.UpdateActiveFlag();
					if (action.IndexOf("energy") > -1)
					{
						TradingScript.UpdateButtons("energy");
					}
					else if (action.IndexOf("technology") > -1)
					{
						TradingScript.UpdateButtons("technology");
					}
				}
				if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_trading"))
				{
					// After these three actions, the window switches to the offers tab by
					// triggering its menu button.
					if (action == "sell_technology" || action == "buy_energy" || action == "sell_energy")
					{
						DDOL.pInitGame.pGuis["GUIWindow_trading"].transform.Find("_menu").Find("menu_item_offers").GetComponent<RENROFENButton>().Trigger();
					}
				}
			}
		}
	}

	/// <summary>
	/// Callback for offer searches; additional[0] is the searched type.
	/// </summary>
	public void GatherOfferList(string result, params object[] additional)
	{
		string searchType = additional[0].ToString();
		if (result.ToLower() != "false" && DDOL.pGUIDependent.IsWindowVisible("GUIWindow_trading"))
		{
			JToken myResults = JToken.Parse(result);
			if (myResults["data"] != null)
			{
				Trading trading = DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>();
				trading.CreateOfferList(myResults["data"], searchType);
				// Stored after the list is built; BuyOffer later searches this list by offer id.
				trading.pOfferList = myResults["data"];
			}
		}
	}
	
	public void HandleEnergyTab(RENROFENButton triggerButton)
	{
		DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().HandleTab("energy");
	}
	
	public void HandleTechnologyTab(RENROFENButton triggerButton)
	{
		DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().HandleTab("technology");
	}
	
	public void HandleOfferTab(RENROFENButton triggerButton)
	{
		DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().HandleTab("offers");
	}
	
	/// <summary>
	/// The phone variants also hide the result page when switching tabs.
	/// </summary>
	public void HandleEnergyTab_phone(RENROFENButton triggerButton)
	{
		DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().HandleTab("energy");
		DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().HideResultPage("energy");
	}

	public void HandleTechnologyTab_phone(RENROFENButton triggerButton)
	{
		DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().HandleTab("technology");
		DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().HideResultPage("technology");
	}

	public void ShowTradingResult(RENROFENButton triggerButton)
	{
		DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().ShowResultPage(triggerButton.pBtnOriginalKey);
	}

	public void HideTradingResult(RENROFENButton triggerButton)
	{
		DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().HideResultPage(triggerButton.pBtnOriginalKey);
	}
	
	public void Phone_OpenTradeAccept(RENROFENButton triggerButton)
	{
		if (triggerButton.pBtnOriginalKey == "energy")
		{
			// Opens the confirmation panel for the trade type named by the button key.
			DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().energyChoiceWindow.SetActive(true);
		}
		else if (triggerButton.pBtnOriginalKey == "technology")
		{
			DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().technologyChoiceWindow.SetActive(true);
		}
	}
	
	public void Phone_CloseTradeAccept(RENROFENButton triggerButton)
	{
		if (triggerButton.pBtnOriginalKey == "energy")
		{
			DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().energyChoiceWindow.SetActive(false);
		}
		else if (triggerButton.pBtnOriginalKey == "technology")
		{
			DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().technologyChoiceWindow.SetActive(false);
		}
	}
	
	// methods

	public void HandleTechTreeRadio(RENROFENButton triggerButton)
	{
		// These radio buttons appear in both the trading and network windows. Trading is checked
		// first, and the other window is updated only if trading is hidden.
		if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_trading"))
		{
			DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().SetTechnologyData(triggerButton, "techtree", DDOL.pInitGame.pGuis["GUIWindow_trading"]);
		}
		else if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network"))
		{
			DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().SetTechnologyData(triggerButton, "techtree", DDOL.pInitGame.pGuis["GUIWindow_network"]);
		}
	}
	
	public void HandleTechLevelRadio(RENROFENButton triggerButton)
	{
		if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_trading"))
		{
			DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().SetTechnologyData(triggerButton, "level", DDOL.pInitGame.pGuis["GUIWindow_trading"]);
		}
		else if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network"))
		{
			DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().SetTechnologyData(triggerButton, "level", DDOL.pInitGame.pGuis["GUIWindow_network"]);
		}
	}
	
	public void UpdateBuyButton(RENROFENButton triggerButton)
	{
		DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().UpdateBuyButton(triggerButton);
	}
	
	public void OpenActiveOffersPage(RENROFENButton triggerButton)
	{
		// The button key holds the page number; a non-numeric key makes int.Parse throw.
		int offerPage = int.Parse(triggerButton.pBtnOriginalKey);
		DDOL.pInitGame.pGuis["GUIWindow_trading"].GetComponent<Trading>().SetOffersPage(offerPage);
	}

}
