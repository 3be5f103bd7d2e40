/*
 * Drives the server actions of the network panel: trade offers, invitations and applications, the
 * technology tree, technology donations, the donation history and the member chart. Each public
 * handler reads the clicked button's pAdditionalData, refills the shared pPostForm and registers a
 * POST through serverConnect, naming its callback by string; the callbacks here take the reply
 * text plus the extra objects given at registration. Technology lists, donation balances, donation
 * pages and chart pages are cached as JTokens in DDOL.pWorld.worldData, where an empty ToString()
 * is treated as not loaded. Cached data is passed straight to the same callback with an empty
 * result instead of being requested again. Callbacks update the cache first and redraw through the
 * Network component only while the relevant window is visible.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/*====================================================================================================*/

public partial class EventTable
{
	/*====================================================================================================*/
	
	public		void		AddNetworkTrade				(RENROFENButton triggerButton)
	{	
		// These three keys choose the branch below. Only the kinds "credits", "energy" and
		// "technology" set an amount or a type.
		string trade_kind = triggerButton.pAdditionalData["network_trade_kind"];
		string trade_duration = triggerButton.pAdditionalData["network_trade_duration"];
		string trade_type = triggerButton.pAdditionalData["network_trade_type"];
		string amount = String.Empty;
		
		// pPostForm is shared by every request in this class. Each handler clears it first so that
		// keys left from an earlier request are not posted again.
		pPostForm.Clear();
		
		// A target screen name is added only when user_name is non-empty. With an empty name the
		// trade is posted without a target.
		if(triggerButton.pAdditionalData["user_name"] != String.Empty)
		{
			pPostForm["target_screen_name"] = triggerButton.pAdditionalData["user_name"];
		}
		
		if(trade_kind == "credits")
		{
			// The amount is the text value of the PlusMinusInput inside trade_credits_area of the
			// network window.
			amount = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().trade_credits_area.GetComponentInChildren<PlusMinusInput>().pValue;
			
			pPostForm["amount"] = amount;
			
			// Example with trade type T: duration "once" gives "syndicate-cr-T", and any other
			// duration gives "syndicate-crh-T".
			pPostForm["type"] = "syndicate-"+((trade_duration == "once") ? "cr" : "crh")+"-"+trade_type;
		}
		else if(trade_kind == "energy")
		{
			amount = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().trade_energy_area.GetComponentInChildren<PlusMinusInput>().pValue;
			
			pPostForm["amount"] = amount;
			
			// Energy trades have no duration variant, so their type is always "syndicate-nrg-"
			// plus the trade type.
			pPostForm["type"] = "syndicate-nrg-"+trade_type;
		}
		else if(trade_kind == "technology")
		{
			// Tree and level are the pBtnOriginalKey values of the buttons on the toggles that
			// UIToggle.GetActiveToggle returns for 106 and 107.
			pPostForm["tech_tree"] = UIToggle.GetActiveToggle(106).GetComponent<RENROFENButton>().pBtnOriginalKey;
			pPostForm["level"] = UIToggle.GetActiveToggle(107).GetComponent<RENROFENButton>().pBtnOriginalKey;
			
			pPostForm["type"] = "syndicate-tech-"+trade_type;
		}
		
		// The request is sent whenever the form holds any entry. An unknown kind with no user_name
		// leaves the form empty, so nothing is sent. The trade type also goes to
		// HandleNetworkAction as an extra.
		if(pPostForm.Count > 0)
		{
			serverConnect.RegisterCall	("/trade/create", "POST", "HandleNetworkAction", pPostForm, null, String.Empty, "AddNetworkTrade", triggerButton, pPostForm["type"]);
		}
	}
	
	public		void		AcceptNetworkOffer			(RENROFENButton triggerButton)
	{
		// pBtnOriginalKey selects the endpoint. An empty key or "offer" means a trade, while
		// "invitation" and "application" mean syndicate membership. Any other key clears the form
		// and idles the button, but sends no request.
		string btnKey = triggerButton.pBtnOriginalKey;
		
		pPostForm.Clear();
		
		// The button goes IDLE for every key, before any request is registered.
		triggerButton.ToggleBtnState(BtnState.IDLE);
		
		if(btnKey == String.Empty || btnKey == "offer")
		{
			pPostForm["id"] = triggerButton.pAdditionalData["offer_id"];
			
			serverConnect.RegisterCall	("/trade/accept", "POST", "HandleNetworkAction", pPostForm, null, String.Empty, "AcceptNetworkTrade", triggerButton);
		}
		else if(btnKey == "invitation")
		{
			pPostForm["syndicate_id"] = triggerButton.pAdditionalData["network_id"];
			
			// Accepting an invitation applies to the syndicate named by network_id. That id is
			// also handed to the callback as an extra.
			serverConnect.RegisterCall	("/syndicate/apply", "POST", "HandleNetworkAction", pPostForm, null, String.Empty, "AcceptNetworkInvitation", triggerButton, triggerButton.pAdditionalData["network_id"]);
		}
		else if(btnKey == "application")
		{
			pPostForm["their_id"] = triggerButton.pAdditionalData["user_id"];
			
			// For an application, the applicant's user_id is posted as their_id to confirm them.
			serverConnect.RegisterCall	("/syndicate/confirm", "POST", "HandleNetworkAction", pPostForm, null, String.Empty, "AcceptNetworkApplication", triggerButton);
		}
	}
	
	/// <summary>
	/// Mirrors AcceptNetworkOffer key for key. It posts the same ids to the refuse, discard and
	/// refuse endpoints, with no extra for invitations.
	/// </summary>
	public		void		RefuseNetworkOffer			(RENROFENButton triggerButton)
	{
		string btnKey = triggerButton.pBtnOriginalKey;
		
		pPostForm.Clear();
		
		triggerButton.ToggleBtnState(BtnState.IDLE);
		
		if(btnKey == String.Empty || btnKey == "offer")
		{		
			pPostForm["id"] = triggerButton.pAdditionalData["offer_id"];
			
			serverConnect.RegisterCall	("/trade/refuse", "POST", "HandleNetworkAction", pPostForm, null, String.Empty, "RefuseNetworkTrade", triggerButton);
		}
		else if(btnKey == "invitation")
		{
			pPostForm["syndicate_id"] = triggerButton.pAdditionalData["network_id"];
			
			serverConnect.RegisterCall	("/syndicate/discard", "POST", "HandleNetworkAction", pPostForm, null, String.Empty, "RefuseNetworkInvitation", triggerButton);
		}
		else if(btnKey == "application")
		{
			pPostForm["their_id"] = triggerButton.pAdditionalData["user_id"];
			
			serverConnect.RegisterCall	("/syndicate/refuse", "POST", "HandleNetworkAction", pPostForm, null, String.Empty, "RefuseNetworkApplication", triggerButton);
		}		
	}
	
	/// <summary>
	/// Cancelling applies only to trade offers. It posts offer_id without checking the button key.
	/// </summary>
	public		void		CancelNetworkOffer			(RENROFENButton triggerButton)
	{
		triggerButton.ToggleBtnState(BtnState.IDLE);
		
		pPostForm.Clear();
			
		pPostForm["id"] = triggerButton.pAdditionalData["offer_id"];
		
		serverConnect.RegisterCall	("/trade/cancel", "POST", "HandleNetworkAction", pPostForm, null, String.Empty, "CancelNetworkTrade", triggerButton);	
	}
	
	public		void		InitNetworkTechnologies		(RENROFENButton triggerButton)
	{
		Network network = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>();
		
		network.ToggleNetworkTab(network.developments_area, triggerButton);
		
		// The loading marker is shown and the tree container hidden before any data is drawn.
		// FillTechnologyTree is then reached either at once from the cache or later through
		// HandleNetworkTechnologies.
		network.developments_area.transform.Find("_loading").gameObject.SetActive(true);
		
		Transform technologiesContainer = null;
			
		// On phone scenes the container sits deeper, inside a scroll view. If this path does not
		// match the scene, Find returns null and the SetActive call below throws.
		if(DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
		{
			technologiesContainer = network.developments_area.transform.Find("scroll_view_technology").Find("ui_technology").Find("content").Find("technologies");
		}
		else
		{
			technologiesContainer = network.developments_area.transform.Find("technologies");
		}
		
		technologiesContainer.gameObject.SetActive(false);
		
		// The cached path needs both entries to be filled. It passes null donation data, so the
		// donation keys on the button are read only when fetching.
		if(DDOL.pWorld.worldData["network_technologies"].ToString() != String.Empty && DDOL.pWorld.worldData["network_technologies_unlocked"].ToString() != String.Empty)
		{
			DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().FillTechnologyTree(DDOL.pWorld.worldData["network_technologies"] as JToken, DDOL.pWorld.worldData["network_technologies_unlocked"] as JToken, null);
		}
		else
		{	
			When networkTech = new When();
			When networkTechUnlocked = new When();
			
			// The full list is always requested. find_all is added only when network_technologies
			// is empty. Example: network_technologies cached but network_technologies_unlocked
			// empty sends list_all alone.
			networkTech.url = "/syndicatetechnology/list_all";
			
			if(DDOL.pWorld.worldData["network_technologies"].ToString() == String.Empty)
			{
				networkTechUnlocked.url = "/syndicatetechnology/find_all";
			}
			
			List<When> methods = new List<When>();
				methods.Add(networkTech);
				
				// This relies on the url staying empty when it is not set above.
				if(networkTechUnlocked.url != String.Empty)
				{
					methods.Add(networkTechUnlocked);
				}
		
			Dictionary<string, string> donationData = null;
												
			// Donation data is built only when both the tree key and the level key are non-empty.
			// It travels through When to HandleNetworkTechnologies as that method's first extra.
			if(triggerButton.pAdditionalData["donation_tech_tree"] != String.Empty && triggerButton.pAdditionalData["donation_tech_level"] != String.Empty)
			{
				donationData = new Dictionary<string, string>();
					donationData["tech_tree"] = triggerButton.pAdditionalData["donation_tech_tree"];
					donationData["level"] = triggerButton.pAdditionalData["donation_tech_level"];
			}
			
			serverConnect.When(methods, "HandleNetworkTechnologies", donationData);
		}
	}
	
	/// <summary>
	/// Same steps as InitNetworkTechnologies, except that it always uses the phone container path
	/// whatever the scene type.
	/// </summary>
	public		void		InitNetworkTechnologies_phone(RENROFENButton triggerButton)
	{
		Network network = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>();
		
		network.ToggleNetworkTab(network.developments_area, triggerButton);
		
		network.developments_area.transform.Find("_loading").gameObject.SetActive(true);

		network.developments_area.transform.Find("scroll_view_technology").Find("ui_technology").Find("content").Find("technologies").gameObject.SetActive(false);
		
		if(DDOL.pWorld.worldData["network_technologies"].ToString() != String.Empty && DDOL.pWorld.worldData["network_technologies_unlocked"].ToString() != String.Empty)
		{
			network.FillTechnologyTree(DDOL.pWorld.worldData["network_technologies"] as JToken, DDOL.pWorld.worldData["network_technologies_unlocked"] as JToken, null);
		}
		else
		{	
			When networkTech = new When();
			When networkTechUnlocked = new When();
			
			networkTech.url = "/syndicatetechnology/list_all";
			
			if(DDOL.pWorld.worldData["network_technologies"].ToString() == String.Empty)
			{
				networkTechUnlocked.url = "/syndicatetechnology/find_all";
			}
			
			List<When> methods = new List<When>();
				methods.Add(networkTech);
				
				if(networkTechUnlocked.url != String.Empty)
				{
					methods.Add(networkTechUnlocked);
				}
		
			Dictionary<string, string> donationData = null;
												
			if(triggerButton.pAdditionalData["donation_tech_tree"] != String.Empty && triggerButton.pAdditionalData["donation_tech_level"] != String.Empty)
			{
				donationData = new Dictionary<string, string>();
					donationData["tech_tree"] = triggerButton.pAdditionalData["donation_tech_tree"];
					donationData["level"] = triggerButton.pAdditionalData["donation_tech_level"];
			}
			
			serverConnect.When(methods, "HandleNetworkTechnologies", donationData);
		}
	}
	
	public		void		HandleNetworkTechnologies		(Dictionary<int, string> result, params object[] additional)
	{
		// These tokens only receive reply parts for the cache. The tree itself is drawn from
		// worldData, so an entry missing from the reply keeps its earlier cached value.
		JToken networkTechUnlocked = JToken.Parse("{}");
		JToken networkTech = JToken.Parse("{}");
		
		// Slot 0 is stored as the unlocked list unless it reads "false". Slot 1 is stored as the
		// full list when present.
		if(result.Count >= 1 && result[0].ToString() != "false")
		{
			networkTechUnlocked = JToken.Parse(result[0].ToString());
			
			DDOL.pWorld.worldData["network_technologies_unlocked"] = networkTechUnlocked;
		}
				
		if(result.Count > 1 && result[1] != null)
		{	
			networkTech = JToken.Parse(result[1].ToString());
			
			DDOL.pWorld.worldData["network_technologies"] = networkTech;
		}
		
		Dictionary<string, string> donationData = null;
		
		// additional[0] is the donation dictionary built by the Init methods, or null when the
		// button carried no donation keys.
		if(additional[0] != null)
		{
			donationData = additional[0] as Dictionary<string, string>;
		}
		
		// The cache is written even when the window is closed, so the next open takes the cached
		// path in the Init methods.
		if(DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network"))
		{
			DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().FillTechnologyTree(DDOL.pWorld.worldData["network_technologies"] as JToken, DDOL.pWorld.worldData["network_technologies_unlocked"] as JToken, donationData);
		}
	}	
	
	/// <summary>
	/// The layout depends on network_unlocked_technology: "true", "false" or
	/// "false_but_donateable". Any other value only shrinks the phone icon. techData is returned in
	/// every case.
	/// </summary>
	public		JToken		GUIWindow_network_technologyinfo			(GameObject GUIWindow, RENROFENButton triggerButton)
	{
		string techLevel = triggerButton.pAdditionalData["tech_level"];
		string techTree = triggerButton.pAdditionalData["tech_tree"];
		string techUnlocked = triggerButton.pAdditionalData["network_unlocked_technology"];
		
		JToken techData = DDOL.pUser.GetNetworkTechnology(techLevel, techTree);
		
		//ADJUST TECH ICON FOR MOBILE
		if(DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
		{
			UISprite techIcon = GUIWindow.transform.Find("technology_ico").Find("type_ico").GetComponent<UISprite>();
			techIcon.width = techIcon.height = 30;
		}
		
		// Unlocked technologies show only the description. Requirements, balance, buttons, divider
		// and loading marker are hidden, and the collider and background are sized to match.
		if(techUnlocked == "true")
		{	
			Transform windowInner = GUIWindow.transform.Find("inner");
			
			if(DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
			{
				GUIWindow.GetComponent<BoxCollider>().center = new Vector2(0f, 115f);
				
				GUIWindow.GetComponent<BoxCollider>().size = new Vector2(800f, 200f);
				
				windowInner.GetComponent<UISprite>().height = 200;
				
				GUIWindow.transform.Find("technology_description").GetComponent<UILabel>().width = 760;
				
				windowInner.Find("hr_bottom").gameObject.SetActive(false);
			}
			else
			{
				GUIWindow.GetComponent<BoxCollider>().center = new Vector2(0f, 27.6f);
				
				GUIWindow.GetComponent<BoxCollider>().size = new Vector2(347.5f, 165f);
				
				windowInner.GetComponent<UISprite>().height = 165;
				
				windowInner.Find("hr_bottom").gameObject.SetActive(false);
			}
			
			GUIWindow.transform.Find("requirements").gameObject.SetActive(false);
			GUIWindow.transform.Find("balance").gameObject.SetActive(false);
			
			GUIWindow.transform.Find("btn_area").gameObject.SetActive(false);
			
			GUIWindow.transform.Find("hr_mid").gameObject.SetActive(false);
			
			GUIWindow.transform.Find("_loading").gameObject.SetActive(false);
					
			DDOL.pGUIDependent.PositionGUIWindow(GUIWindow);
		}
		else if(techUnlocked == "false")
		{
			// Locked technologies show their requirements without donation controls and mark the
			// clicked button SELECTED.
			triggerButton.ToggleBtnState(BtnState.SELECTED);
			
			Transform windowInner = GUIWindow.transform.Find("inner");
			
			if(DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
			{
				GUIWindow.GetComponent<BoxCollider>().center = new Vector2(0f, 115f);
				
				GUIWindow.GetComponent<BoxCollider>().size = new Vector2(800f, 220f);
				
				windowInner.GetComponent<UISprite>().height = 220;
				
				windowInner.Find("hr_bottom").gameObject.SetActive(false);
				
				GUIWindow.transform.Find("hr_mid").gameObject.SetActive(false);
			}
			else
			{
				GUIWindow.GetComponent<BoxCollider>().center = new Vector2(0f, -10f);
				
				GUIWindow.GetComponent<BoxCollider>().size = new Vector2(347.5f, 245f);
				
				windowInner.GetComponent<UISprite>().height = 245;
				
				windowInner.Find("hr_bottom").gameObject.SetActive(false);
				
				GUIWindow.transform.Find("hr_mid").gameObject.SetActive(true);
			}
			
			Transform requirements = GUIWindow.transform.Find("requirements");
			
			requirements.gameObject.SetActive(true);
			
			requirements.Find("hr_bottom").gameObject.SetActive(false);
			
			GUIWindow.transform.Find("balance").gameObject.SetActive(false);
			
			GUIWindow.transform.Find("btn_area").gameObject.SetActive(false);
			
			GUIWindow.transform.Find("_loading").gameObject.SetActive(false);
					
			DDOL.pGUIDependent.PositionGUIWindow(GUIWindow);
		}
		else if(techUnlocked == "false_but_donateable")
		{
			// Donateable technologies show requirements, balance and buttons. The loading marker
			// stays on until HandleDonationData finishes drawing.
			triggerButton.ToggleBtnState(BtnState.SELECTED);
			
			Transform windowInner = GUIWindow.transform.Find("inner");
			Transform requirements = GUIWindow.transform.Find("requirements");
			Transform buttonArea = GUIWindow.transform.Find("btn_area");
			
			if(DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
			{	
				GUIWindow.GetComponent<BoxCollider>().center = new Vector2(0f, 0f);
				
				GUIWindow.GetComponent<BoxCollider>().size = new Vector2(800f, 500f);
				
				windowInner.GetComponent<UISprite>().height = 500;
				
				GUIWindow.transform.Find("hr_mid").gameObject.SetActive(false);
			}
			else
			{
				GUIWindow.GetComponent<BoxCollider>().center = new Vector2(0f, -117f);
				
				GUIWindow.GetComponent<BoxCollider>().size = new Vector2(347.5f, 455f);
				
				windowInner.GetComponent<UISprite>().height = 455;
				
				GUIWindow.transform.Find("hr_mid").gameObject.SetActive(true);
			}
			
			windowInner.Find("hr_bottom").gameObject.SetActive(true);
			
			requirements.gameObject.SetActive(true);
			
			requirements.Find("hr_bottom").gameObject.SetActive(true);
			
			GUIWindow.transform.Find("balance").gameObject.SetActive(true);
			
			buttonArea.gameObject.SetActive(true);
			
			buttonArea.Find("donate_btn").GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);
			
			GUIWindow.transform.Find("_loading").gameObject.SetActive(true);
			
			
			// callUrl is set when any level of this tree's balance cache is missing. The balance
			// is cached per tree, not per level.
			bool callUrl = false;
			
			JToken networkDonations = JToken.Parse("{}");
			
			// On first use a new network_donations object is stored in worldData before the
			// request. The reply written into networkDonations therefore lands in the cache.
			if(DDOL.pWorld.worldData["network_donations"].ToString() == String.Empty)
			{
				networkDonations[techTree] = JToken.Parse("{}");
				networkDonations[techTree]["balance"] = JToken.Parse("{}");
				
				DDOL.pWorld.worldData["network_donations"] = networkDonations;
				
				callUrl = true;
			}
			else
			{
				networkDonations = DDOL.pWorld.worldData["network_donations"] as JToken;
				
				if(networkDonations[techTree] == null)
				{
					networkDonations[techTree] = JToken.Parse("{}");
					
					callUrl = true;
				}
				
				// The empty balance placeholder stops a second request if the window reopens
				// before the reply arrives. The reply then replaces it.
				if(networkDonations[techTree]["balance"] == null)
				{
					networkDonations[techTree]["balance"] = JToken.Parse("{}");
					
					callUrl = true;
				}
			}
			
			if(callUrl)
			{
				pPostForm.Clear();
					pPostForm["tech_tree"] = techTree;
					pPostForm["level"] = techLevel;
				// The extras must keep this order, because HandleDonationData reads them by index
				// as button, window, donations and techData.
				serverConnect.RegisterCall	("/syndicateaccount/get_balance", "POST", "HandleDonationData", pPostForm, null, String.Empty, triggerButton, GUIWindow, networkDonations, techData);
			}
			else
			{
				// On the cached path, an empty result skips parsing and the stored balance is used
				// as it is.
				HandleDonationData(String.Empty, triggerButton, GUIWindow, networkDonations, techData);
			}
		}
		
		return techData;
	}
	
	public		void		HandleDonationData				(string result, params object[] additional)
	{	
		// Tree and level are read again from the button, because the callback receives only these
		// extras.
		RENROFENButton triggerButton = additional[0] as RENROFENButton;
		
		string techLevel = triggerButton.pAdditionalData["tech_level"];
		string techTree = triggerButton.pAdditionalData["tech_tree"];
		
		GameObject GUIWindow = additional[1] as GameObject;
		
		JToken networkDonations = additional[2] as JToken;
		JToken techData = additional[3] as JToken;
		
		// A "false" answer, in any letter case, leaves the cached balance unchanged.
		if(result != String.Empty && result.ToLower() != "false")
		{
			JToken donationData = JToken.Parse(result);
			
			networkDonations[techTree]["balance"] = donationData;
		}
		
		//DONATION STUFF
		string techTreeIcon = techTree.Replace("syndicate-", String.Empty);
		
		// Size by level: 4 to 6 is normal, 7 to 9 is big, 10 is verybig, and any other level (1 to
		// 3 or above 10) stays small. Example: level 8 gives "big".
		string iconSize = "small";
		
		if(int.Parse(techLevel) > 3 && int.Parse(techLevel) <= 6)
		{
			iconSize = "normal";
		}
		else if(int.Parse(techLevel) > 6 && int.Parse(techLevel) <= 9)
		{
			iconSize = "big";
		}
		else if(int.Parse(techLevel) == 10)
		{
			iconSize = "verybig";
		}
		
		// Nothing is drawn if the window was closed while waiting. The balance is still cached
		// above.
		if(DDOL.pGUIDependent.IsWindowVisible(GUIWindow.name))
		{	
			Transform techIcon = GUIWindow.transform.Find("technology_ico");
			
			techIcon.GetComponent<UISprite>().spriteName = "ico_mark_"+techTreeIcon+"_"+iconSize;
			
			Transform balance = GUIWindow.transform.Find("balance");
			balance.transform.Find("coins").GetComponent<UILabel>().text = DDOL.number_format(networkDonations[techTree]["balance"]["credits"].ToString(), 0);
			balance.transform.Find("tp").GetComponent<UILabel>().text = DDOL.number_format(networkDonations[techTree]["balance"]["tp"].ToString(), 0);
			
			// Balances are rounded to whole numbers. Math.Round uses banker's rounding by default,
			// so 2.5 becomes 2.
			int syndStartBalanceCredits = (int)Math.Round(float.Parse(networkDonations[techTree]["balance"]["credits"].ToString()));
			int syndStartBalanceTp = (int)Math.Round(float.Parse(networkDonations[techTree]["balance"]["tp"].ToString()));
			
			// The range is what is still missing. Example: cost_credits 1000 with a balance of
			// 250.4 gives a start of 250 and a range of 750.
			int rangeCredits = (int)Math.Round(float.Parse(techData["cost_credits"].ToString()) - syndStartBalanceCredits);
			int rangeTp = (int)Math.Round(float.Parse(techData["cost_tp"].ToString()) - syndStartBalanceTp);
			
			int userCredits = (int)Math.Round(float.Parse(DDOL.pUser.pUserStats["credits"].ToString()));
			int userTp = (int)Math.Round(float.Parse(DDOL.pUser.pUserStats["tp"].ToString()));
			
			// Each slider receives the remaining cost and the player's own rounded holdings of
			// that currency.
			balance.Find("range_slider_credits").GetComponent<DonationRange>().InitSlider(rangeCredits, userCredits);
			balance.Find("range_slider_tp").GetComponent<DonationRange>().InitSlider(rangeTp, userTp);
			
			Transform buttonArea = GUIWindow.transform.Find("btn_area");
			
			RENROFENButton donationBtn = buttonArea.Find("donate_btn").GetComponentInChildren<RENROFENButton>();
			// Tree and level are copied onto the donate and overview buttons, because their click
			// handlers read them from their own pAdditionalData.
			donationBtn.pAdditionalData["tech_level"] = techLevel;
			donationBtn.pAdditionalData["tech_tree"] = techTree;
			
			RENROFENButton donationOverview = buttonArea.Find("overview_btn").GetComponentInChildren<RENROFENButton>();
			donationOverview.pAdditionalData["tech_level"] = techLevel;
			donationOverview.pAdditionalData["tech_tree"] = techTree;
			
			// The overview button is disabled when neither balance is above zero.
			if(syndStartBalanceCredits <= 0 && syndStartBalanceTp <= 0)
			{
				donationOverview.ToggleBtnState(BtnState.INACTIVE);
			}
			else
			{
				donationOverview.ToggleBtnState(BtnState.ACTIVE);
			}
			
			GUIWindow.transform.Find("_loading").gameObject.SetActive(false);
			
			DDOL.pGUIDependent.PositionGUIWindow(GUIWindow);
		}
		
	}
	
	public 		void 		DonateForTechnology			(RENROFENButton triggerButton)
	{	
		string techLevel = triggerButton.pAdditionalData["tech_level"];
		string techTree = triggerButton.pAdditionalData["tech_tree"];
		
		// The slider values come from the technologyinfo window, not from the window that holds
		// triggerButton.
		Transform GUIWindow = DDOL.pInitGame.pGuis["GUIWindow_network_technologyinfo"].transform;
		
		float DonationValueCredits = GUIWindow.Find("balance").Find("range_slider_credits").GetComponent<DonationRange>().pCurrent_value;
		float DonationValueTp = GUIWindow.Find("balance").Find("range_slider_tp").GetComponent<DonationRange>().pCurrent_value;
		
		// Negative slider values are clamped to zero; a donation needs credits or tp above zero.
		if(DonationValueCredits < 0)
		{
			DonationValueCredits = 0f;
		}
		
		if(DonationValueTp < 0)
		{
			DonationValueTp = 0f;
		}
		
		// The request is sent only when at least one value is above zero after clamping. Zero for
		// both leaves the button state unchanged.
		if(DonationValueCredits > 0 || DonationValueTp > 0)
		{
			pPostForm.Clear();
				pPostForm["tech_tree"] = techTree;
				pPostForm["level"] = techLevel;
				pPostForm["credits"] = DonationValueCredits.ToString();
				pPostForm["tp"] = DonationValueTp.ToString();
			
			triggerButton.ToggleBtnState(BtnState.IDLE);
			
			// The form is passed along as an extra for HandleNetworkAction.
			serverConnect.RegisterCall	("/syndicateaccount/donate", "POST", "HandleNetworkAction", pPostForm, null, String.Empty, "DonateForTechnology", triggerButton, pPostForm);
		}
	}
	
	public		void 		GUIWindow_network_donation_overview			(GameObject GUIWindow, RENROFENButton triggerButton)
	{
		// The overview always opens on page 1. The page is stored on triggerButton, which
		// InitDonationPage reads.
		triggerButton.pAdditionalData["page"] = "1";
		
		GUIWindow.transform.Find("_loading").gameObject.SetActive(true);
		
		Transform paginationBlock = GUIWindow.transform.Find("_pagination");
		
		paginationBlock.Find("current_page").GetComponent<UILabel>().text = "1";
		
		// The total-pages label is set to "5" here, before any reply arrives.
		paginationBlock.Find("total_pages").GetComponent<UILabel>().text = "5";
		
		// Each pagination button gets tree and level, so paging requests keep targeting the same
		// technology.
		RENROFENButton firstButton = paginationBlock.Find("first").GetComponent<RENROFENButton>();
		firstButton.pAdditionalData["tech_tree"] = triggerButton.pAdditionalData["tech_tree"];
		firstButton.pAdditionalData["tech_level"] = triggerButton.pAdditionalData["tech_level"];
		
		RENROFENButton prevButton = paginationBlock.Find("prev").GetComponent<RENROFENButton>();
		prevButton.pAdditionalData["tech_tree"] = triggerButton.pAdditionalData["tech_tree"];
		prevButton.pAdditionalData["tech_level"] = triggerButton.pAdditionalData["tech_level"];
		
		RENROFENButton nextButton = GUIWindow.transform.Find("_pagination").Find("next").GetComponent<RENROFENButton>();
		nextButton.pAdditionalData["tech_tree"] = triggerButton.pAdditionalData["tech_tree"];
		nextButton.pAdditionalData["tech_level"] = triggerButton.pAdditionalData["tech_level"];
		
		RENROFENButton lastButton = GUIWindow.transform.Find("_pagination").Find("last").GetComponent<RENROFENButton>();
		lastButton.pAdditionalData["tech_tree"] = triggerButton.pAdditionalData["tech_tree"];
		lastButton.pAdditionalData["tech_level"] = triggerButton.pAdditionalData["tech_level"];
		
		InitDonationPage(triggerButton);
	}
	
	public 		void 		InitDonationPage			(RENROFENButton triggerButton)
	{	
		// Precondition: network_donations[techTree] must already exist, which the donateable info
		// window ensures. Otherwise indexing the null tree entry throws.
		string techLevel = triggerButton.pAdditionalData["tech_level"];
		string techTree = triggerButton.pAdditionalData["tech_tree"];
		
		string page = triggerButton.pAdditionalData["page"];
		
		JToken networkDonations = DDOL.pWorld.worldData["network_donations"] as JToken;
			
		
		pPostForm.Clear();
			pPostForm["tech_tree"] = techTree;
			pPostForm["level"] = techLevel;
			pPostForm["page"] = page;
			
		// Each page is cached under "page_N". A missing page first gets an empty placeholder and
		// total_pages "0", so repeated clicks before the reply do not send another request.
		if(networkDonations[techTree]["page_"+page] == null)
		{
			networkDonations[techTree]["total_pages"] = "0";
			
			networkDonations[techTree]["page_"+page] = JToken.Parse("{}");
			
			// The extras are this tree's donation token and the form carrying the page number.
			serverConnect.RegisterCall	("/syndicateaccount/get_donations", "POST", "CreateDonationOverview", pPostForm, null, String.Empty, networkDonations[techTree], pPostForm);
		}
		else
		{
			CreateDonationOverview(String.Empty, networkDonations[techTree], pPostForm);
		}
	}
	
	public 		void 		CreateDonationOverview		(string result = "", params object[] additional)
	{
		JToken networkDonations = JToken.Parse("{}");
			
		JToken treeDonations = additional[0] as JToken;
		
		Dictionary<string, string> pageVars = additional[1] as Dictionary<string, string>;
		
		// A reply's "total" becomes total_pages as a string, and its "data" fills this page's
		// slot.
		if(result != String.Empty && result.ToLower() != "false")
		{
			networkDonations = JToken.Parse(result);
			
			treeDonations["total_pages"] = networkDonations["total"].ToString();
			
			treeDonations["page_"+pageVars["page"]] = networkDonations["data"];
		}
		
		// The whole tree token, not just the requested page, is handed on together with pageVars.
		networkDonations = treeDonations;
		
		if(DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network"))
		{
			DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().CreateDonationOverview(DDOL.pInitGame.pGuis["GUIWindow_network_donation_overview"], networkDonations, pageVars);
		}
	}
	
	public 		void 		InitNetworkChart			(RENROFENButton triggerButton)
	{		
		// An empty page key means the first open: page 1, and the chart tab is switched. Paging
		// clicks carry a number and skip the tab switch.
		int page = triggerButton.pAdditionalData["page"] == String.Empty ? 1 : int.Parse(triggerButton.pAdditionalData["page"]);
		
		//CHECK IF INIT ALLREADY DONE
		if(triggerButton.pAdditionalData["page"] == String.Empty)
		{
			DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().ToggleNetworkTab(DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().network_chart_area, triggerButton);
		}
		
		// The chart cache starts as an empty object the first time it is needed.
		if(DDOL.pWorld.worldData["network_chart_member"].ToString() == String.Empty)
		{
			DDOL.pWorld.worldData["network_chart_member"] = JToken.Parse("{}");
		}
		
		JToken networkChartMember = DDOL.pWorld.worldData["network_chart_member"] as JToken;
		
		bool chart_call = false;
		
		// Rows are fetched and cached in pairs: an odd page and the even page after it are filled
		// from one request. Only an odd page that is not cached yet triggers work; an even page is
		// expected to be cached already by its odd partner. Example: page 3 reserves page_3 and
		// page_4, and page 4 then reads its cache.
		// Two chart pages of three rows show one member page of six.
		int memberPage = (page + 1) / 2;
		if((page % 2) != 0 && networkChartMember["page_"+page] == null)
		{	
			// Both keys get an empty object before any answer arrives, so a repeated click on the
			// same odd page finds them set and sends no second request; a refused answer removes
			// them again.
			networkChartMember["page_"+page] = JToken.Parse("{}");
			
			networkChartMember["page_"+(page+1)] = JToken.Parse("{}");
			
			// userNetworkMember is a separate cache keyed by member page. When it already holds
			// the needed member page, the chart pages are copied from it without a request.
			JToken userMemberRanking = DDOL.pWorld.worldData["userNetworkMember"] as JToken;
			
			if(DDOL.pWorld.worldData["userNetworkMember"].ToString() == String.Empty)
			{
				chart_call = true;
			}
			else if(userMemberRanking["page_"+memberPage] == null)
			{	
				chart_call = true;
			}
			else
			{
				networkChartMember["page_"+page] = userMemberRanking["page_"+memberPage];
				// Both slots are copied from the member ranking's page, so pages 3 and 4 hold the
				// same data.
				networkChartMember["page_"+(page+1)] = userMemberRanking["page_"+memberPage];
			}
		}
		
		// The loading marker is switched on for every path, cached or not.
		DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().network_chart_area.transform.Find("_loading").gameObject.SetActive(true);
		
		if(chart_call)
		{
			// Six rows of memberPage are requested. Example: page 3 posts page 2, and the handler
			// gets the chart cache and page 3.
			pPostForm.Clear();
				pPostForm["syndicate_id"] = DDOL.pUser.pUserStats["syndicate_id"].ToString();
				pPostForm["page"] = memberPage.ToString();
				pPostForm["pp"] = "6";
			serverConnect.RegisterCall	("/syndicateworld/list_all", "POST", "HandleNetworkChartData", pPostForm, null, String.Empty, networkChartMember, page);
		}
		else
		{
			// Even pages, cached odd pages and pages copied from userNetworkMember all reach the
			// handler with an empty result.
			HandleNetworkChartData(String.Empty, networkChartMember, page);
		}
	}
	
	public 		void 		HandleNetworkChartData		(string result = "", params object[] additional)
	{
		JToken networkChartMember = additional[0] as JToken;
		
		// The page is unboxed with an int cast, so the extra must be a boxed int as passed above.
		int page = (int)additional[1];
		
		if(result != String.Empty && result.ToLower() != "false")
		{		
			// The reply is parsed twice, so the two pages hold separate tokens with the same rows.
			networkChartMember["page_"+page] = JToken.Parse(result);
			
			networkChartMember["page_"+(page+1)] = JToken.Parse(result);
		}
		else if(result.ToLower() == "false")
		{
			(networkChartMember as JObject).Remove("page_"+page);
			(networkChartMember as JObject).Remove("page_"+(page+1));
		}
		
		// Odd pages pass 1 and even pages pass 4. Example: page 4 passes 4.
		int activeButton = (page % 2) != 0 ? 1 : 4;
		
		if(DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network"))
		{
			// The token drawn is this page's cache slot.
			DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().CreateChartMemberList(networkChartMember["page_"+page], page, activeButton);
		}
	}
}
