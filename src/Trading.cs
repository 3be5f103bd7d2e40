/*
 * Runs a trading window with three tabs (energy, technology and the player's own offers). Buy
 * filters and sell inputs live in private fields and are copied into NGUI labels, sliders, radios
 * and buttons. Init fills unset fields from the shared step lists in _dontDestroy, writes the
 * labels, triggers menu items and, in the tablet scene, starts CountToSearchUpdate. Sliders,
 * plus/minus buttons, tabs and tree choices do not search at once. They set update_list and reset
 * seconds_till_search_changed, so the once-per-second coroutine calls SearchForOffers a tick or
 * two later. Trade capacity is the level of the world building with slug eta, compared with
 * GetCurrentTrades and used by SetOffersPage to unlock slots eight per page.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using System.Linq;

using UnityEngine;
using Newtonsoft.Json.Linq;
using Aperture;

public class Trading : RENROFENBehaviour
{
	/// <summary>
	/// Top-level panels of the three tabs; Init switches all three on before it looks up and fills
	/// their children.
	/// </summary>
	public GameObject 	wrapper_energy;
	public GameObject 	wrapper_technology;
	public GameObject 	wrapper_offers;

	/// <summary>
	/// Parents of the fixed result slots named offer_01 upward: ten under the energy result and
	/// sixteen under the technology result. HandleTab and CreateOfferList find them by those
	/// zero-padded names.
	/// </summary>
	public GameObject 	search_result_energy;
	public GameObject 	search_result_technology;

	/// <summary>
	/// Tree sent with a technology search. It stays empty until Init picks coal or
	/// SetTechnologyData takes it from a buy_ key.
	/// </summary>
	private string 		technology_buy_tech_tree = string.Empty;
	public GameObject 	energy_buy_area;
	public GameObject 	technology_buy_area;

	/// <summary>
	/// Energy buy filter bounds sent by SearchForOffers. Price bounds are entries of the price step
	/// list and energy bounds are entries of the energy step list. A value of 0 counts as unset and
	/// Init replaces it.
	/// </summary>
	private float		energy_buy_crh_min;
	private float 		energy_buy_crh_max;
	private float energy_buy_energy_min;
	private float energy_buy_energy_max;

	/// <summary>
	/// Technology buy filter: the level searched is the next level of the chosen tree, and the
	/// price bounds are entries of the tech price list.
	/// </summary>
	private float technology_buy_level;
	private float technology_buy_costs_min;
	private float technology_buy_costs_max;

	public GameObject 	energy_sell_area;
	public GameObject 	technology_sell_area;
	
	/// <summary>
	/// Energy sell inputs, stepped by PlusMinus and summarised by CalculateAndSetSellingData; 0
	/// counts as unset.
	/// </summary>
	private float 	_energy_sell_crh 	= 0.0f;
	private float 	_energy_sell_energy = 0.0f;

	/// <summary>
	/// Technology sell inputs. Tree and level come from SetTechnologyData radios; costs are stepped
	/// by PlusMinus.
	/// </summary>
	private float 	_technology_sell_level 	= 0.0f;
	private float 	_technology_sell_costs 	= 0.0f;
	private string 	_technology_sell_techtree 	= string.Empty;

	//-----Getter-Setter-Methods---------------
	public float pEnergy_sell_crh
	{
		get {return this._energy_sell_crh;	}
		set {this._energy_sell_crh = value;}
	}
	public float pEnergy_sell_energy
	{
		get {return this._energy_sell_energy;	}
		set {this._energy_sell_energy = value;}
	}
	
	public float pTechnology_sell_level
	{
		get {return this._technology_sell_level;	}
		set {this._technology_sell_level = value;}
	}
	public float pTechnology_sell_costs
	{
		get {return this._technology_sell_costs;	}
		set {this._technology_sell_costs = value;}
	}
	public string pTechnology_sell_techtree
	{
		get {return this._technology_sell_techtree;	}
		set {this._technology_sell_techtree = value;}
	}

	/// <summary>
	/// Current page of the own-offers view, starting at 1; SetOffersPage stores it.
	/// </summary>
	int			_offersPage = 0;
	public int pOffersPage
	{
		get { return this._offersPage; }
		set { this._offersPage = value; }
	}
	/// <summary>
	/// Set only while the offers tab is open; HandleTab clears it on every tab switch.
	/// </summary>
	bool		_offersListActive = false;
	public bool pOffersListActive
	{
		get { return this._offersListActive; }
		set { this._offersListActive = value; }
	}

	/// <summary>
	/// Starts as an empty JSON object and is only read or replaced through pOfferList here.
	/// </summary>
	JToken 		_offerList 	= JToken.Parse("{}");
	public JToken pOfferList
	{
		get { return this._offerList; }
		set { this._offerList = value; }
	}
	

	/// <summary>
	/// Counter for CountToSearchUpdate, which adds one each second and searches when the value is
	/// exactly 2 while update_list is set. Writing 0 delays the search by about two ticks, writing
	/// 1 by about one.
	/// </summary>
	int seconds_till_search_changed = 0;
	bool update_list = false;
	/// <summary>
	/// Type that the delayed search passes to SearchForOffers: energy, technology or offers.
	/// </summary>
	private string search_for = "energy";

	/// <summary>
	/// Energy slider widgets that UpdateSliderTarget looks up on its first call and keeps. Init
	/// declares locals with the same names, so it leaves these fields null.
	/// </summary>
	Transform energy_ico;
	Transform costs_per_h_ico;

	Transform 	energy_ico_min;
	Transform 	energy_ico_max;
	Transform 	costs_per_h_ico_min;
	Transform 	costs_per_h_ico_max;

	UISlider 	energy_slider_min;
	UISlider 	energy_slider_max;
	UISlider 	cost_slider_min;
	UISlider 	cost_slider_max;

	UILabel 	energy_ico_min_value;
	UILabel 	energy_ico_max_value;
	UILabel 	cost_ico_min_value;
	UILabel 	cost_ico_max_value;

	/// <summary>
	/// Pages of the split buy flow (parameters, result list and choice windows), switched by
	/// ShowResultPage, HideResultPage and CancelBuyAction. UpdateButtons sets its buttons only when
	/// energy_buy_parameters is unassigned.
	/// </summary>
	public GameObject energy_buy_parameters;
	public GameObject energy_buy_result;
	public GameObject energy_sell_page;
	public GameObject technology_buy_parameters;
	public GameObject technology_buy_result;
	public GameObject technology_sell_page;
	public GameObject energyChoiceWindow;
	public GameObject technologyChoiceWindow;

	//-----------------------------------------------------
	//  Init
	//-----------------------------------------------------	
	public void Init()
	{
		// Switches the wrappers on first so that the lookups below fill visible widgets.
		wrapper_energy.SetActive(true);
		wrapper_technology.SetActive(true);
		wrapper_offers.SetActive(true);

		// A filter or input equal to 0 is taken as unset and given a default, so values chosen
		// before a later Init survive. Buy ranges span the whole step list from the first to the
		// last entry, and sell inputs start at the first entry. Example: price steps 0.1 to 2.0
		// give an unset range of 0.1 to 2.0.
		energy_buy_crh_min				= (energy_buy_crh_min==0.0f)				? _dontDestroy.pEU_trade_price[0] 													: energy_buy_crh_min;
		energy_buy_crh_max				= (energy_buy_crh_max==0.0f)				? _dontDestroy.pEU_trade_price[_dontDestroy.pEU_trade_price.Count - 1] 						: energy_buy_crh_max;
		energy_buy_energy_min			= (energy_buy_energy_min==0.0f)				? _dontDestroy.pEU_trade_energy[0] 													: energy_buy_energy_min;
		energy_buy_energy_max			= (energy_buy_energy_max==0.0f)				? _dontDestroy.pEU_trade_energy[_dontDestroy.pEU_trade_energy.Count - 1] 						: energy_buy_energy_max;
		_energy_sell_crh 				= (_energy_sell_crh==0.0f)					? _dontDestroy.pEU_trade_price[0] 													: _energy_sell_crh;
		_energy_sell_energy				= (_energy_sell_energy==0.0f)				? _dontDestroy.pEU_trade_energy[0] 													: _energy_sell_energy;

		// Tech levels default to 1 rather than a list entry; while no tree is chosen, the buy
		// level is recomputed just below.
		technology_buy_level			= (technology_buy_level==0.0f)				? 1.0f 																: technology_buy_level;
		technology_buy_costs_min		= (technology_buy_costs_min==0.0f)			? _dontDestroy.pTech_trade_price[0]													: technology_buy_costs_min;
		technology_buy_costs_max		= (technology_buy_costs_max==0.0f)			? _dontDestroy.pTech_trade_price[_dontDestroy.pTech_trade_price.Count - 1] 						: technology_buy_costs_max;
		_technology_sell_level 			= (_technology_sell_level==0.0f)			? 1.0f																: _technology_sell_level;
		_technology_sell_costs			= (_technology_sell_costs==0.0f)			? _dontDestroy.pTech_trade_price[0]													: _technology_sell_costs;

		//Energy displays
		Transform costs_per_h_ico = energy_buy_area.transform.Find("costs_per_h_ico");	
		// Prices are shown with two decimals, energy amounts with none.
		costs_per_h_ico.Find("costs_min").Find("value").GetComponent<UILabel>().text = _dontDestroy.number_format(energy_buy_crh_min.ToString(), 2);
		costs_per_h_ico.Find("costs_max").Find("value").GetComponent<UILabel>().text = _dontDestroy.number_format(energy_buy_crh_max.ToString(), 2);
		
		Transform energy_ico = energy_buy_area.transform.Find("energy_ico");
		energy_ico.Find("energy_min").Find("value").GetComponent<UILabel>().text = _dontDestroy.number_format(energy_buy_energy_min.ToString(), 0);
		energy_ico.Find("energy_max").Find("value").GetComponent<UILabel>().text = _dontDestroy.number_format(energy_buy_energy_max.ToString(), 0);

		energy_sell_area.transform.Find("energy_input").Find("value").GetComponent<UILabel>().text = _dontDestroy.number_format(_energy_sell_energy.ToString(), 0);
		energy_sell_area.transform.Find("cost_per_hour_input").Find("value").GetComponent<UILabel>().text = _dontDestroy.number_format(_energy_sell_crh.ToString(), 2);

		//Techology displays
		Transform technology_costs_ico = technology_buy_area.transform.Find("costs_ico");
		// Only on the first Init, with no tree chosen and the level still at its default, coal is
		// picked and its buy level computed.
		if(technology_buy_level==1.0f && technology_buy_tech_tree==string.Empty)
		{
			JToken userTechnologies 	= _dontDestroy.pWorld.worldData["userTechnology"] as JToken;
			int tmp_lvl = 1;
			// For the coal entry, a stored level of 0 or below gives 1 and any other stored level
			// gives the next one (stored 3 gives 4). With no coal entry the level stays 1.
			userTechnologies.ForEach( tmpTechnology => { if((tmpTechnology["tech_tree"].ToString())=="coal") {
														tmp_lvl = int.Parse((tmpTechnology["level"]).ToString());
														if(tmp_lvl<=0) {tmp_lvl = 1;} else {tmp_lvl++;}
													}
												});
			technology_buy_level = tmp_lvl;
			technology_buy_tech_tree = "coal";
		}
		technology_costs_ico.Find("costs_min").Find("value").GetComponent<UILabel>().text = _dontDestroy.number_format(technology_buy_costs_min.ToString(), 0);
		technology_costs_ico.Find("costs_max").Find("value").GetComponent<UILabel>().text = _dontDestroy.number_format(technology_buy_costs_max.ToString(), 0);

		technology_sell_area.transform.Find("costs_input").Find("value").GetComponent<UILabel>().text = _dontDestroy.number_format(_technology_sell_costs.ToString(), 0);
		technology_sell_area.transform.Find("final_result").Find("value").GetComponent<UILabel>().text = _dontDestroy.number_format(_technology_sell_costs.ToString(), 0);

		// Refreshes the active-offers badge before the button states are decided.
		UpdateActiveFlag();
		//Check if User can Buy/Sell by checking slug eta max allowed active offer slots
		Building eta 					= _dontDestroy.pGrid.GetWorldBuilding("slug", "eta");
		Dictionary<string, int> current_trades = GetCurrentTrades();
		// Once the player's trade total reaches the eta level, both energy buttons go inactive.
		// The buy button may be missing from this layout, hence the null check; the sell button is
		// expected to exist.
		if(current_trades["total_trades"]>=eta.level)
		{
			if(energy_buy_area.transform.Find("buy_energy_btn") != null)
			{
				energy_buy_area.transform.Find("buy_energy_btn").GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.INACTIVE);
			}
			energy_sell_area.transform.Find("sell_energy_btn").GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.INACTIVE);
		}

		// Tablet only: both buy flows return to their parameter pages and each wrapper's buy menu
		// item is triggered. Then update_list is cleared, dropping any delayed search those
		// triggers asked for.
		if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET)
		{
			HideResultPage("energy");
			HideResultPage("technology");
			wrapper_technology.transform.Find("_menu").Find("menu_item_buy").GetComponent<RENROFENButton>().Trigger(); 

			wrapper_energy.transform.Find("_menu").Find("menu_item_buy").GetComponent<RENROFENButton>().Trigger(); 
			update_list 										= false;
		}

		// The energy trading menu item is triggered after the per-wrapper menu items.
		transform.Find("_menu").Find("menu_item_energy_trading").GetComponent<RENROFENButton>().Trigger();

		_dontDestroy.pGUIDependent.PositionGUIWindow(gameObject);

		// Set to 2 before the coroutine starts. Its first tick raises it to 3, so no search runs
		// until a filter change resets the counter.
		seconds_till_search_changed = 2;
		// Only the tablet scene starts the delayed-search coroutine here.
		if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET)
		{
			StartCoroutine(CountToSearchUpdate());
		}
	}

	//-----------------------------------------------------
	//	HandleTab
	//-----------------------------------------------------
	public void HandleTab(string type)
	{
		// Stores the tab for the delayed search and clears the offers flag; only the offers branch
		// sets that flag again.
		search_for = type;
		_offersListActive = false;

		if(type=="energy")
		{
			// Hides all ten energy or sixteen technology result slots so old results vanish until
			// a new list arrives. Names are zero-padded below 10, for example offer_05 and
			// offer_10.
			for(int counter=1;counter<=10;counter++)	{search_result_energy.transform.Find((counter<10) ? "offer_0"+counter : "offer_"+counter).gameObject.SetActive(false);}
		} else if(type=="technology")
		{
			for(int counter=1;counter<=16;counter++)	{search_result_technology.transform.Find((counter<10) ? "offer_0"+counter : "offer_"+counter).gameObject.SetActive(false);}
		} else if(type=="offers")
		{
			// The offers tab shows page 1 of the player's trades and hides the loading overlay,
			// because SearchForOffers sends nothing for offers.
			SetOffersPage(1);
			_offersListActive = true;
			transform.Find("_loading").gameObject.SetActive(false);
		}

		//block function when user tries to buy level 11 of techologies, because >= 11 are not allowed when buying.
		if(type=="technology" && technology_buy_level>10.0f)
		{
			// The counter and update_list are both cleared so no pending search can fire for a
			// level above 10; on tablet the buy button is also disabled.
			seconds_till_search_changed = 0;
			update_list = false;
			if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET)
			{
				technology_buy_area.transform.Find("buy_technology_btn").GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.INACTIVE);
			}
		} else
		{
			// Refreshes the sell summary for the tab and sets the counter to 1 so the search fires
			// on the next tick. For offers, both the summary and the search do nothing.
			CalculateAndSetSellingData(type);
			seconds_till_search_changed = 1;
			update_list 										= true;
		}

		UpdateButtons(type);
	}

	//-----------------------------------------------------
	//	UpdateButtons
	//-----------------------------------------------------
	public void UpdateButtons(string type)
	{
		// Uses the same test as Init: the trade total from GetCurrentTrades against the eta
		// building level.
		Building eta 					= _dontDestroy.pGrid.GetWorldBuilding("slug", "eta");
		Dictionary<string, int> current_trades = GetCurrentTrades();

		//Buy / Sell Buttons for Desktop and Mobile
		if(this.energy_buy_parameters == null)
		{
			// Technology buttons are first made inactive. SetTechnologyData further down may make
			// the sell button active again if the tree has a tradeable level.
			RENROFENButton energy_buy_btn  		= energy_buy_area.transform.Find("buy_energy_btn").GetComponentInChildren<RENROFENButton>();
			RENROFENButton energy_sell_btn  	= energy_sell_area.transform.Find("sell_energy_btn").GetComponentInChildren<RENROFENButton>();
			RENROFENButton technology_buy_btn  	= technology_buy_area.transform.Find("buy_technology_btn").GetComponentInChildren<RENROFENButton>();
			RENROFENButton technology_sell_btn  = technology_sell_area.transform.Find("sell_technology_btn").GetComponentInChildren<RENROFENButton>();

			if(type=="technology")
			{
				technology_buy_btn.ToggleBtnState(BtnState.INACTIVE);
				technology_sell_btn.ToggleBtnState(BtnState.INACTIVE);
			}

			//Check if User can Buy/Sell by checking slug eta max allowed active offer slots
			if(current_trades["total_trades"]<eta.level)
			{
				// Energy buttons are active only while the trade total is below the eta level:
				// with level 3 they are active at 2 trades and inactive at 3.
				if(type=="energy")
				{
					energy_buy_btn.ToggleBtnState(BtnState.ACTIVE);
					energy_sell_btn.ToggleBtnState(BtnState.ACTIVE);
				}
			} else
			{
				if(type=="energy")
				{
					energy_buy_btn.ToggleBtnState(BtnState.INACTIVE);
					energy_sell_btn.ToggleBtnState(BtnState.INACTIVE);
				}
			}
		}
		
		//Also update current selected techtree (after any reinit, due to offers creation or so)
		if(type=="technology" && technology_sell_page!=null && technology_sell_page.activeSelf)
		{
			// Reselects coal on the sell side by giving the steam toggle a sell_coal key, which
			// rebuilds the level radios and the sell button. This runs when the sell page is shown
			// or when there is no separate sell page.
			RENROFENButton selectButton = technology_sell_area.transform.Find("ico_tech_tree").Find("toggle_steam").GetComponent<RENROFENButton>();
			selectButton.pBtnOriginalKey = "sell_coal";
			SetTechnologyData(selectButton, "techtree", this.gameObject);
		} else if(type=="technology" && technology_sell_page==null)
		{
			RENROFENButton selectButton = technology_sell_area.transform.Find("ico_tech_tree").Find("toggle_steam").GetComponent<RENROFENButton>();
			selectButton.pBtnOriginalKey = "sell_coal";
			SetTechnologyData(selectButton, "techtree", this.gameObject);
		}
	}

	//-----------------------------------------------------
	//	UpdateActiveFlag
	//-----------------------------------------------------
	public void UpdateActiveFlag()
	{
		// The badge is hidden unless active_offers is above zero, in which case it shows that
		// count.
		Dictionary<string, int> current_trades = GetCurrentTrades();
		GameObject flag = transform.Find("active_offers_flag").gameObject;
		flag.SetActive(false);
		if(current_trades["active_offers"]>0)
		{
			flag.SetActive(true);
			flag.GetComponentInChildren<UILabel>().text = current_trades["active_offers"].ToString();
		}
	}

	//-----------------------------------------------------
	//	GetCurrentTrades
	//-----------------------------------------------------
	public Dictionary<string, int> GetCurrentTrades()
	{
		// Counts the player's trades in worldData userTrades under four fixed keys. total_trades
		// sums the sizes of the data lists, and active_offers counts entries whose status is the
		// string closed. Both stay 0 when userTrades is missing or empty. Example: lists of 1, 0,
		// 2 and 1 entries with two closed give a total of 4 and 2 active.
		JToken existing_offers = _dontDestroy.pWorld.worldData["userTrades"] as JToken;
		List<string> offerTypes = new List<string>{	"buyer-nrg-closed", 
													"seller-nrg-closed",
													"seller-nrg-open",
													"seller-technology-open"};
		Dictionary<string, int> result = new Dictionary<string, int>();
		result["total_trades"] 	= 0;
		result["active_offers"] = 0;

		if(existing_offers!=null && existing_offers.Count()>0)
		{
			offerTypes.ForEach( tmpOfferType => { 
															JToken tmpExisting_offers = existing_offers[tmpOfferType];
															// A key whose data is absent is skipped, but each of
															// the four keys itself is expected to be present.
															if(tmpExisting_offers["data"]!=null)
															{
																JToken offers 				= tmpExisting_offers["data"];
																result["total_trades"] 		+= offers.Count();

																offers.ForEach( tmpOffer => { 
																				if(tmpOffer["status"].ToString()=="closed")
																				{result["active_offers"]++;}
																			});
															}
														});
		}

		return result;
	}

	//-----------------------------------------------------
	//  UpdateSliderTarget
	//-----------------------------------------------------
	public void UpdateSliderTarget()
	{
		int value_position 	= 0;
		float value 		= 0.0f;
		string object_name  = string.Empty;

		// Widget lookups happen once and are kept in fields; later calls reuse them.
		if(energy_ico==null)
		{
			energy_ico 					= energy_buy_area.transform.Find("energy_ico");
			energy_ico_min 				= energy_ico.Find("energy_min");
			energy_slider_min 			= energy_ico_min.GetComponentInChildren<UISlider>();
			energy_ico_max				= energy_ico.Find("energy_max");
			energy_slider_max			= energy_ico_max.GetComponentInChildren<UISlider>();
			energy_ico_min_value		= energy_ico_min.Find("value").GetComponent<UILabel>();
			energy_ico_max_value		= energy_ico_max.Find("value").GetComponent<UILabel>();
		}

		if(costs_per_h_ico==null)
		{
			costs_per_h_ico 			= energy_buy_area.transform.Find("costs_per_h_ico");
			costs_per_h_ico_min 		= costs_per_h_ico.Find("costs_min");
			cost_slider_min				= costs_per_h_ico_min.GetComponentInChildren<UISlider>();
			costs_per_h_ico_max 		= costs_per_h_ico.Find("costs_max");
			cost_slider_max				= costs_per_h_ico_max.GetComponentInChildren<UISlider>();
			cost_ico_min_value			= costs_per_h_ico_min.Find("value").GetComponent<UILabel>();
			cost_ico_max_value			= costs_per_h_ico_max.Find("value").GetComponent<UILabel>();
		}

		Color32 color 						= Color.white;

		// UIProgressBar.current is the slider whose change NGUI is reporting. With no current
		// slider the method changes nothing.
		if(UIProgressBar.current!=null)
		{
			//energy_only in our case
			value_position 				= (int) Math.Round(UIProgressBar.current.value * (UIProgressBar.current.numberOfSteps - 1));
			object_name					= UIProgressBar.current.gameObject.name;

			switch(object_name)
			{
				// Each case stores the step into its filter bound. If min would then exceed max,
				// the label is left unchanged and the moved slider is set to the other slider's
				// position.
				case "energytrade_slider_energy_min":
					value 							= _dontDestroy.pEU_trade_energy[value_position];
					energy_buy_energy_min 			= value;
					if(energy_buy_energy_min <= energy_buy_energy_max)
					{
						// The amount label turns red when it exceeds the tradeable energy balance
						// in the user stats, and is white otherwise.
						color	 							= (value <= float.Parse(_dontDestroy.pUser.pUserStats["energy_balance"]["tradeable"].ToString())) ? Color.white : Color.red;
						energy_ico_min_value.text			= _dontDestroy.number_format(value.ToString(), 0);
						energy_ico_min_value.color			= color;
					} else
					{
						energy_slider_min.value 			= energy_slider_max.value;
					}
					search_for		= "energy";
					break;
				case "energytrade_slider_energy_max":
					value 							= _dontDestroy.pEU_trade_energy[value_position];
					energy_buy_energy_max 			= value;
					if(energy_buy_energy_min <= energy_buy_energy_max)
					{
						color 							= (value <= float.Parse(_dontDestroy.pUser.pUserStats["energy_balance"]["tradeable"].ToString())) ? Color.white : Color.red;
						energy_ico_max_value.text		= _dontDestroy.number_format(value.ToString(), 0);
						energy_ico_max_value.color		= color;
					} else
					{
						energy_slider_max.value 		= energy_slider_min.value;
					}
					search_for		= "energy";
					break;
				case "energytrade_slider_costs_min":
					value				 			= _dontDestroy.pEU_trade_price[value_position];
					energy_buy_crh_min  			= value;
					if(energy_buy_crh_min <= energy_buy_crh_max)
					{
						// The price label turns red when it exceeds the user's credits.
						color 							= (value <= float.Parse(_dontDestroy.pUser.pUserStats["credits"].ToString())) ? Color.white : Color.red;
						cost_ico_min_value.text			= _dontDestroy.number_format(value.ToString(), 2);
						cost_ico_min_value.color		= color;
					} else
					{
						cost_slider_min.value 			= cost_slider_max.value;
					}
					search_for		= "energy";
					break;
				case "energytrade_slider_costs_max":
					value				 			= _dontDestroy.pEU_trade_price[value_position];
					energy_buy_crh_max  			= value;
					if(energy_buy_crh_min <= energy_buy_crh_max)
					{
						color 							= (value <= float.Parse(_dontDestroy.pUser.pUserStats["credits"].ToString())) ? Color.white : Color.red;
						cost_ico_max_value.text			= _dontDestroy.number_format(value.ToString(), 2);
						cost_ico_max_value.color		= color;
					} else
					{
						cost_slider_max.value 			= cost_slider_min.value;
					}
					search_for		= "energy";
					break;
			}

			// Every slider move resets the counter to 0, so the search runs about two seconds
			// after the last move rather than once per move.
			seconds_till_search_changed = 0;
			update_list = true;
		}
	}

	//-----------------------------------------------------
	//  PlusMinus
	//-----------------------------------------------------
	public void PlusMinus(RENROFENButton triggerButton)
	{
			
		// Moves one input a single step along its list, chosen by the button's key: sell energy,
		// sell price, sell tech costs, or one bound of the tech buy range.
		int i 					= 0;
		int current_index 		= 0;
		string 		type 		= triggerButton.pBtnOriginalKey;
		string 		new_type 	= "energy";
		float 		value 		= 0.0f;
		int 		precision 	= 0;

		switch(type)
		{
			case "sell_energy_minus":
			case "sell_energy_plus":
				// Finds the current value's index by exact float match. The last matching entry
				// wins, and a value not found in the list starts from index 0.
				foreach (float tmpValue in _dontDestroy.pEU_trade_energy)
				{
					if(tmpValue==_energy_sell_energy)
					{
						current_index 	= i;
					}
					i++;
				}
				// minus and plus move one step and stop at either end of the list.
				if (type.IndexOf ("minus") > -1) 
				{ 
					if (current_index > 0) {current_index--;}
				} else if (type.IndexOf ("plus") > -1)
				{
					if (current_index < _dontDestroy.pEU_trade_energy.Count - 1) {current_index++;}
				}
				_energy_sell_energy 	= _dontDestroy.pEU_trade_energy[current_index];
				new_type				= "energy";
				break;
			case "sell_crh_minus":
			case "sell_crh_plus":
				foreach (float tmpValue in _dontDestroy.pEU_trade_price)
				{
					if(tmpValue==_energy_sell_crh)
					{
						current_index 	= i;
					}
					i++;
				}
				if (type.IndexOf ("minus") > -1) 
				{ 
					if (current_index > 0) {current_index--;}
				} else if (type.IndexOf ("plus") > -1)
				{
					if (current_index < _dontDestroy.pEU_trade_price.Count - 1) {current_index++;}
				}
				_energy_sell_crh 		= _dontDestroy.pEU_trade_price[current_index];
				new_type				= "energy";
				break;
			case "sell_technology_minus":
			case "sell_technology_plus":
				foreach (float tmpValue in _dontDestroy.pTech_trade_price)
				{
					if(tmpValue==_technology_sell_costs)
					{
						current_index 	= i;
					}
					i++;
				}
				if (type.IndexOf ("minus") > -1) 
				{ 
					if (current_index > 0) {current_index--;}
				} else if (type.IndexOf ("plus") > -1)
				{
					if (current_index < _dontDestroy.pTech_trade_price.Count - 1) {current_index++;}
				}
				_technology_sell_costs 	= _dontDestroy.pTech_trade_price[current_index];
				new_type				= "technology_sell";
				break;
			case "buy_technology_minus_min":
			case "buy_technology_minus_max":
			case "buy_technology_plus_min":
			case "buy_technology_plus_max":
				foreach (float tmpValue in _dontDestroy.pTech_trade_price)
				{
					// Keys containing max step the upper bound; all other keys step the lower
					// bound.
					if(type.IndexOf ("max") > -1)
					{
						if(tmpValue==technology_buy_costs_max)
						{
							current_index 	= i;
						}
					} else
					{
						if(tmpValue==technology_buy_costs_min)
						{
							current_index 	= i;
						}
					}
					i++;
				}
				if (type.IndexOf ("minus") > -1) 
				{
					if (current_index > 0) {current_index--;}
				} else if (type.IndexOf ("plus") > -1)
				{
					if (current_index < _dontDestroy.pTech_trade_price.Count - 1) {current_index++;}
				}
				if(type.IndexOf ("max") > -1)
				{
					technology_buy_costs_max 	= _dontDestroy.pTech_trade_price[current_index];
				} else
				{
					technology_buy_costs_min 	= _dontDestroy.pTech_trade_price[current_index];
				}

				// If the step pushed the lower bound above the upper, it is undone. Example: min
				// and max both at index 3; plus_min moves min to 4, which is above max, so the
				// index returns to 3 and min is set back to the price at index 3.
				if(technology_buy_costs_min>technology_buy_costs_max)
				{
					if (type.IndexOf ("minus") > -1) 
					{
						current_index++;
					} else if (type.IndexOf ("plus") > -1)
					{
						current_index--;
					}
				}

				if(type.IndexOf ("max") > -1)
				{
					value = technology_buy_costs_max = _dontDestroy.pTech_trade_price[current_index];	
				} else
				{
					value = technology_buy_costs_min = _dontDestroy.pTech_trade_price[current_index];
				}
				// Changing the buy range also schedules a technology search about two ticks later.
				new_type					= "technology_buy";
				search_for					= "technology";
				seconds_till_search_changed = 0;
				update_list 				= true;
				break;
		}	

		// The value label is the child named value under the button's parent. It is reset to white
		// before the red check below.
		UILabel selectedValueLabel = triggerButton.gameObject.transform.parent.transform.Find("value").GetComponent<UILabel>();
		selectedValueLabel.color = Color.white;
		// Energy keys show the amount with no decimals and the price with two. Sell tech costs
		// show no decimals and are summarised as technology.
		if(new_type=="energy")
		{
			if(type.IndexOf ("sell_energy") > -1)
			{
				value 			= _energy_sell_energy;
				precision 		= 0;
			}
			if(type.IndexOf ("sell_crh") > -1)
			{
				value 			= _energy_sell_crh;
				precision 		= 2;
			}
		} else if(new_type=="technology_sell")
		{
			value 			= _technology_sell_costs;
			precision 		= 0;
			new_type 		= "technology";
		} else if(new_type=="technology_buy")
		{
			// For the buy range, the label turns red when the new bound exceeds the user's
			// credits; precision stays 0.
			if(value>(float.Parse(_dontDestroy.pUser.pUserStats["credits"].ToString())))
			{
				selectedValueLabel.color = Color.red;
			}
		}

		selectedValueLabel.text = _dontDestroy.number_format(value.ToString(), precision);

		// technology_buy matches no branch in CalculateAndSetSellingData, so stepping the buy
		// range only changes the label.
		CalculateAndSetSellingData(new_type);
	}
	//-----------------------------------------------------
	//  CalculateAndSetSellingData
	//-----------------------------------------------------
	public void CalculateAndSetSellingData(string type)
	{
		// Writes the sell summary for energy or technology; any other type changes nothing.
		Transform current_area = null;
		Transform current_result_area = null;

		if(type=="energy")
		{
			current_area 		= energy_sell_area.transform;
			current_result_area	= current_area.Find("final_result");

			float final_energy 			= 0.0f;
			float final_crh 			= 0.0f;

			// The loss shrinks as the current hvdcss level's output grows: faktor is (100 -
			// output) / 100 and loss is 8 times faktor percent. Example: output 50 gives faktor
			// 0.5 and a 4% loss; output 100 gives no loss.
			Building hvdcss 				= _dontDestroy.pGrid.GetWorldBuilding("slug", "hvdcss");
			float max_loss_hvdcss			= 8.0f; // Maximaler Verlust des HVDCSS in %
			float fee_trading 				= 5.0f; //Fee für den Energiehandel
			float faktor 					= (100.0f-float.Parse(hvdcss.current_level.output))/100.0f; //ausgebauter Anteil des Verlusts
			float loss_costs 				= max_loss_hvdcss * faktor; //Auszahlung je nach Ausbaustufe des HVDCSS von Max-Verlust bis 0
			current_area.Find("loss").Find("value").GetComponent<UILabel>().text 	= _dontDestroy.number_format(loss_costs.ToString(), 2)+"%";
			current_area.Find("fee").Find("value").GetComponent<UILabel>().text 	= _dontDestroy.number_format(fee_trading.ToString(), 2)+"%";

			// Energy adds the loss on top of the chosen amount, and credits take the 5% fee off
			// amount times price. Example: 100 energy at 0.2 with a 4% loss shows 104 energy and
			// 20 - 1 = 19 credits.
			final_energy 				= (_energy_sell_energy) + (_energy_sell_energy * (loss_costs/100.0f));
			current_result_area.Find("result_energy").GetComponent<UILabel>().text 	= _dontDestroy.number_format(final_energy.ToString(), 2);

			final_crh 					= (_energy_sell_energy * _energy_sell_crh) - (_energy_sell_energy * _energy_sell_crh * (fee_trading/100.0f));
			current_result_area.Find("result_crh").GetComponent<UILabel>().text		= _dontDestroy.number_format(final_crh.ToString(), 2);
		} else if(type=="technology")
		{
			current_area 		= technology_sell_area.transform;
			current_result_area	= current_area.Find("final_result");

			// With no sell tree chosen yet, coal is assumed and the steam toggle is triggered and
			// switched on so the radios match it.
			if(_technology_sell_techtree == string.Empty)
			{
				_technology_sell_techtree = "coal";
				current_area.Find("ico_tech_tree").Find("toggle_steam").GetComponent<RENROFENButton>().Trigger();
				current_area.Find("ico_tech_tree").Find("toggle_steam").GetComponent<UIToggle>().value = true;
			}

			// The technology summary shows the sell costs with no decimals.
			current_result_area.Find("value").GetComponent<UILabel>().text 	= _dontDestroy.number_format(_technology_sell_costs.ToString(), 0);
		}
	}

	//----------------------------------------------
	// CountToSearchUpdate
	//----------------------------------------------
	public IEnumerator CountToSearchUpdate()
	{
		// The search fires only on the tick where the counter equals 2, and update_list is then
		// cleared so each change searches once. When the GameObject is inactive the chain ends and
		// nothing here restarts it except Init.
		seconds_till_search_changed 				+= 1;
		if(this.gameObject.activeInHierarchy)
		{
			if(seconds_till_search_changed == 2 && update_list)
			{
				SearchForOffers(search_for);
				update_list 							= false;
			}
			yield return new WaitForSeconds(1.0f);
			// Each tick starts a new coroutine after one second instead of looping inside this
			// one.
			StartCoroutine(CountToSearchUpdate());
		}
	}

	//----------------------------------------------
	// SearchForOffers
	//----------------------------------------------
	public void SearchForOffers(string searchType = "energy")
	{
		// Builds the form for /trade/get_list with role viewer. All keys start empty and are then
		// filled for the type: energy sends amount and price bounds, technology sends tree, level
		// and price bounds. offers sends nothing and shows no overlay. searchType is the last
		// argument of RegisterCall, next to the handler name GatherOfferList.
		Dictionary<string, string> sendData 	= new Dictionary<string, string>();

		if(searchType!="offers")
		{
			sendData["role"] 		= "viewer";

			sendData["min_amount"]	= string.Empty;
			sendData["max_amount"]	= string.Empty;

			sendData["tech_tree"]	= string.Empty;
			sendData["level"]		= string.Empty;

			sendData["type"] 		= searchType;

			if(searchType=="energy")
			{
				sendData["min_amount"]	= energy_buy_energy_min.ToString();
				sendData["max_amount"]	= energy_buy_energy_max.ToString();

				sendData["min_price"]	= energy_buy_crh_min.ToString();
				sendData["max_price"]	= energy_buy_crh_max.ToString();
			} else if(searchType=="technology")
			{	
				sendData["tech_tree"]	= technology_buy_tech_tree.ToString();
				sendData["level"]		= technology_buy_level.ToString();

				sendData["min_price"]	= technology_buy_costs_min.ToString();
				sendData["max_price"]	= technology_buy_costs_max.ToString();
			}

			// The loading overlay is shown until CreateOfferList hides it at its end.
			transform.Find("_loading").gameObject.SetActive(true);
			_connection.RegisterCall("/trade/get_list","POST","GatherOfferList", sendData, null, string.Empty, searchType);
		}
    }

	//---------------------------------------
	//  SetRadio
	//---------------------------------------
	public void SetRadio(Transform tmpItem, string state)
	{
	    // Sets a level radio to enable (white, checkmark on, collider enabled), disable (grey, no
	    // checkmark) or locked (bullet_disabled sprite, inactive). Any other state leaves it as it
	    // is. UpdateColor is called after defaultColor changes so the new color shows at once.
	    UIButton        btn 			= tmpItem.GetComponent<UIButton>();

        UISprite        bg 				= tmpItem.Find("Background").GetComponent<UISprite>();
        RENROFENButton      radio 			= tmpItem.GetComponent<RENROFENButton>();
        GameObject      checkmark  		= tmpItem.Find ("Checkmark").gameObject;

        if(state == "enable")
        {
            btn.defaultColor    		= Color.white;
            bg.color            		= Color.white;
            bg.spriteName       		= "bullet_normal";
            radio.ToggleBtnState(BtnState.ENABLED_COLLIDER);
            checkmark.SetActive       	(true);

            btn.UpdateColor(true);
          
        } else if(state == "disable")
        {
            btn.defaultColor    		= Color.gray;
            bg.color            		= Color.gray;
            bg.spriteName       		= "bullet_normal";
            radio.ToggleBtnState(BtnState.DISABLED_COLLIDER);
            checkmark.SetActive       	(false);

            btn.UpdateColor(true);
        } else if(state == "locked")
        {
            btn.defaultColor    		= Color.white;
            bg.color            		= Color.white;
            bg.spriteName       		= "bullet_disabled";
            radio.ToggleBtnState(BtnState.INACTIVE);
            checkmark.SetActive       	(false);

            btn.UpdateColor(true);
        }
    }
    
	//---------------------------------------
	//  SetTechnologyData
	//---------------------------------------
	public void SetTechnologyData (RENROFENButton triggerButton,  string btn_type, GameObject GUIWindow)
	{
		// Handles a tree or level choice, either in this trading window or in a network window.
		// Here the key's prefix decides buy or sell. A network window is always treated as sell,
		// and its add-trade button's network_trade_type (bid or ask) decides which radio rules
		// apply.
		string type 			= triggerButton.pBtnOriginalKey;
		string trade_type 		= string.Empty;
		string window_type 		= string.Empty;
		string networkTradeType = string.Empty;

		if(GUIWindow.name=="GUIWindow_trading") 
		{
			window_type 			= "trading";
			if(type.IndexOf("buy_") > -1)
			{
				trade_type 				= "buy";
			} else if(type.IndexOf("sell_") > -1)
			{
				trade_type 				= "sell";
			}
		} 
		else if(GUIWindow.name=="GUIWindow_network") 
		{
			window_type 			= "networking";

			networkTradeType		= GUIWindow.GetComponent<Network>().trade_technology_area.transform.Find("add_trade_btn").GetComponentInChildren<RENROFENButton>().pAdditionalData["network_trade_type"].ToString();

			trade_type 				= "sell";
		}

		// Buy: the tree is the key without buy_, and the buy level is the next level above the
		// stored one, worked out as in Init.
		if(trade_type=="buy")
		{
			technology_buy_tech_tree = type.Replace(trade_type+"_", string.Empty);

			JToken userTechnologies 	= _dontDestroy.pWorld.worldData["userTechnology"] as JToken;
			int tmp_lvl = 1;
			userTechnologies.ForEach( tmpTechnology => 	{ 
															if(technology_buy_tech_tree == tmpTechnology["tech_tree"].ToString()) 
															{
																tmp_lvl = int.Parse((tmpTechnology["level"]).ToString());
																if(tmp_lvl<=0) {tmp_lvl = 1;} else {tmp_lvl++;}
															}
														});
			technology_buy_level = tmp_lvl;

			//block function when user tries to buy level 11 of techologies, because >= 11 are not allowed when buying.
			if(tmp_lvl>10)
			{
				// Above level 10 no search is scheduled, and on tablet the buy button is disabled.
				seconds_till_search_changed = 0;
				update_list = false;
				if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET)
				{
					technology_buy_area.transform.Find("buy_technology_btn").GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.INACTIVE);
				}
			} else
			{
				search_for 					= "technology";
				seconds_till_search_changed = 0;
				update_list 				= true;
			}
		} else if(trade_type=="sell")
		{
			// A techtree choice rebuilds the level radios. A level choice only stores the level
			// parsed from its key, so sell_3 gives 3.
			if(btn_type == "techtree")
			{
				if(window_type == "trading") 
				{
					// Trading keys carry a sell_ prefix; network keys are the bare tree name.
					_technology_sell_techtree 	= type.Replace(trade_type+"_", string.Empty); 
				} 
				else 
				{
					_technology_sell_techtree 	= type;
				}

				JToken userTechnologies 	= _dontDestroy.pWorld.worldData["userTechnology"] as JToken;
				JArray developed			= JArray.Parse("[]");
				JArray sales_max_reached	= JArray.Parse("[]");
				int current_tech_lvl 		= 0;
				// Reads the chosen tree's stored level and its developed and sales_max_reached
				// lists. With no matching entry the level stays 0 and both lists stay empty.
				userTechnologies.ForEach( tmpTechnology 	=> 	{ 
																if(_technology_sell_techtree == (tmpTechnology["tech_tree"]).ToString())
																{
																	current_tech_lvl 		= int.Parse((tmpTechnology["level"]).ToString());
																	developed 				= tmpTechnology["developed"] as JArray;
																	sales_max_reached 		= tmpTechnology["sales_max_reached"] as JArray;
																} 
														});
				int radioLevel 				= 1;
				int last_developed_level 	= 0;
				int tradeable_techs_in_tree = 0;

				Transform tech_ico_wrapper;

				if(window_type == "trading") 
				{
					// trade_type is always sell in this branch, so the sell area's level icons are
					// used.
					tech_ico_wrapper = trade_type=="buy" ? technology_buy_area.transform.Find("ico_tech_level") : technology_sell_area.transform.Find("ico_tech_level");
				} 
				else 
				{
					tech_ico_wrapper = GUIWindow.GetComponent<Network>().trade_technology_area.transform.Find("ico_tech_level");
				}
				
				RENROFENButton btn_to_trigger = null;

				// Walks only the children with a UIToggle, numbering them from 1 upward as levels.
				tech_ico_wrapper.ForEach( tmpChild => 	{ 
														if(tmpChild.GetComponent<UIToggle>() != null)
														{
															last_developed_level 					= 0;

															// Trading and bid: a level up to the stored level is
															// enabled only if it is in developed and, in
															// trading, not in sales_max_reached; otherwise it is
															// locked. Higher levels are disabled. Example:
															// stored 3, developed [1,3] and sales max [3] enable
															// only level 1.
															if(window_type == "trading" || networkTradeType == "bid")
															{
																if(radioLevel<=current_tech_lvl)
																{
																	if(developed.Count>0)
																	{
																		bool tradeable 		= false;
																		//Check Trade Developement level
																		developed.ForEach( tmpDevelopedLevel => 	{ 
																													// Levels are compared as strings, so JSON numbers
																													// and strings with the same text both match.
																													if(tmpDevelopedLevel.ToString()==radioLevel.ToString())
																													{
																														tradeable 	= true;
																													} 
																												});

																		//Check Trade Max Sales Level
																		if(window_type == "trading")
																		{
																			sales_max_reached.ForEach( tmpSalesMax 		=> 	{ 
																															if(tmpSalesMax.ToString()==radioLevel.ToString())
																															{
																																tradeable 	= false;
																															} 
																														});
																		}

																		if(tradeable)
																		{
																			SetRadio(tmpChild, "enable");
																			last_developed_level = radioLevel;
																			tradeable_techs_in_tree++;
																		} else
																		{
																			SetRadio(tmpChild, "locked");
																		}
																	} else 
																	{
																		SetRadio(tmpChild, "locked");
																	}
																} else
																{
																	SetRadio(tmpChild, "disable");
																}

																//auto select highest developed techlevel
																if(last_developed_level>0 && last_developed_level==radioLevel)
																{
																	// Each enabled radio is switched on in turn, and
																	// btn_to_trigger ends as the highest enabled level
																	// because each later one overwrites it.
																	tmpChild.GetComponent<UIToggle>().value = true;
																	//set before and research btn visible, for trigger action later, when and if user sets NGUI_Toggle -> needed, because we have overwritten standard trigger action "onClick()->radio(UIToggle)"
																	btn_to_trigger = tmpChild.GetComponent<RENROFENButton>(); 
																} else
																{
																	tmpChild.GetComponent<UIToggle>().value = false;
																}
															}
															//for network tech sell, only option technology up from ownbuild inactive
															else if(window_type != "trading" && networkTradeType == "ask")
															{
																// Network ask: only levels above the stored level
																// are enabled, and the next level is preselected if
																// it is below 10. Example: stored 4 enables 5 and up
																// and preselects 5.
																if(radioLevel>current_tech_lvl)
																{
																	SetRadio(tmpChild, "enable");
																	tradeable_techs_in_tree++;
																	//set before and research btn visible, for trigger action later, when and if user sets NGUI_Toggle -> needed, because we have overwritten standard trigger action "onClick()->radio(UIToggle)"
																	if(radioLevel<10 && (current_tech_lvl+1 == radioLevel))
																	{
																		tmpChild.GetComponent<UIToggle>().value = true;
																		btn_to_trigger = tmpChild.GetComponent<RENROFENButton>(); 
																	} 
																} else
																{
																	SetRadio(tmpChild, "disable");
																}
															}

															radioLevel++;
														}
													});

				// Triggered once after the loop rather than for each enabled radio; if nothing was
				// preselected, nothing is triggered.
				if(btn_to_trigger!=null) {btn_to_trigger.Trigger();}

				//Toggle Buy/Sell Buttons, if no technology of this tree is enabled/tradeable
				RENROFENButton buy_sell_btn = null;
				if(window_type == "trading") 
				{
					buy_sell_btn 	= (trade_type=="buy") ? technology_buy_area.transform.Find("buy_technology_btn").GetComponentInChildren<RENROFENButton>() : technology_sell_area.transform.Find("sell_technology_btn").GetComponentInChildren<RENROFENButton>();
				} 
				else if(window_type == "networking") 
				{
					buy_sell_btn 	= GUIWindow.GetComponent<Network>().trade_technology_area.transform.Find("add_trade_btn").GetComponentInChildren<RENROFENButton>();
				}

				// The trade button is active only when at least one level was enabled.
				if(tradeable_techs_in_tree>0)
				{
					buy_sell_btn.ToggleBtnState(BtnState.ACTIVE);
				} else
				{
					buy_sell_btn.ToggleBtnState(BtnState.INACTIVE);
				}
			} 
			else if(btn_type == "level")
			{
				if(window_type == "trading") 
				{
					_technology_sell_level 		= int.Parse(type.Replace(trade_type+"_", string.Empty));
				} 
				else 
				{
					_technology_sell_level 		= int.Parse(type);
				}
			}

			// Both techtree and level choices continue here to refresh the summary's level and
			// icons.
			Transform current_result_area = null;

			if(window_type == "trading") 
			{
				current_result_area 		= technology_sell_area.transform.Find("final_result");
				current_result_area.Find("level").GetComponentInChildren<UILabel>().text 	= _technology_sell_level.ToString();
			} else 
			{
				current_result_area 		= GUIWindow.GetComponent<Network>().trade_technology_area.transform.Find("final_result");
				current_result_area.Find("level").GetComponentInChildren<UILabel>().text 	= _technology_sell_level.ToString();
			}
			

			string techTree 			= _technology_sell_techtree;
			string ico 					= "small";

			// Icon size follows the level: 1 to 3 small, 4 to 6 normal, 7 to 9 big, 10 verybig.
			if(_technology_sell_level>3.0f) 
			{
				if(_technology_sell_level<=6.0f) 
				{
					ico 				= "normal";
				} 
				else if(_technology_sell_level>6.0f && _technology_sell_level<=9.0f) 
				{
					ico 				= "big";
				} 
				else if(_technology_sell_level==10f) 
				{
					ico 				= "verybig";
				}
			}
			// Sprite names use steam for coal and solar for sun; other trees keep their own name.
			// Example: coal at level 5 gives technology_steam_normal.
			if(techTree=="sun") {techTree="solar";} else if(techTree=="coal"){techTree="steam";}

			UISprite tech_ico 			= current_result_area.Find("tech_ico").GetComponentInChildren<UISprite>();
			UISprite tree_ico 			= current_result_area.Find("tree_ico").GetComponentInChildren<UISprite>();

			if(window_type == "trading") 
			{
				tech_ico.spriteName 		= "technology_"+techTree+"_"+ico;
				tree_ico.spriteName 		= "technology_"+techTree;
			} 
			else 
			{
				tech_ico.spriteName 		= "technology_"+techTree+"_"+ico;
				tree_ico.spriteName 		= "technology_"+techTree;
			}
		}
	}

	//---------------------------------------
	//  CreateOfferList
	//---------------------------------------
	public void CreateOfferList(JToken offerList, string searchType)
	{
		// Fills the energy or technology result slots in list order, up to ten or sixteen; offers
		// beyond that are not shown. All slots are hidden first, and each shown slot's button gets
		// the offer id under offer_id.
		int offer_counter 							= 1;

		int items = 0;
		Transform offerItem = null;
		Transform offerContent = null;
		if(searchType=="energy")
		{
			items = 10;
			for(int counter=1;counter<=items;counter++)	{search_result_energy.transform.Find((counter<10) ? "offer_0"+counter : "offer_"+counter).gameObject.SetActive(false);}
		} else if(searchType=="technology")
		{
			items = 16;
			for(int counter=1;counter<=items;counter++)	{search_result_technology.transform.Find((counter<10) ? "offer_0"+counter : "offer_"+counter).gameObject.SetActive(false);}
		}

		// On tablet, the technology buy button is active only when the list has entries.
		if(searchType=="technology" && _dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET)
		{
			//Don't permit technology buy on mobile, when user can't buy it 
			RENROFENButton selectButton = technology_buy_area.transform.Find("buy_technology_btn").GetComponentInChildren<RENROFENButton>();
			if(selectButton!=null && selectButton.gameObject.activeInHierarchy)
			{
				if(offerList.Count()>0)
				{
					selectButton.ToggleBtnState(BtnState.ACTIVE);
				} else
				{
					selectButton.ToggleBtnState(BtnState.INACTIVE);
				}
			}
		}

		// Slots are filled only while the matching result panel is active in the hierarchy and the
		// list is not empty. The scroll fix and overlay hiding below run either way.
		if(((searchType=="energy" && search_result_energy.activeInHierarchy) || (searchType=="technology" && search_result_technology.activeInHierarchy)) && offerList.Count()>0)
		{
			offerList.ForEach( tmpOffer => 	{ 
											if(offer_counter<=items)
											{
												offerItem 			= (searchType=="energy") ? search_result_energy.transform.Find((offer_counter<10) ? "offer_0"+offer_counter : "offer_"+offer_counter) : search_result_technology.transform.Find((offer_counter<10) ? "offer_0"+offer_counter : "offer_"+offer_counter);
												offerItem.gameObject.SetActive(true);
												offerItem.GetComponentInChildren<RENROFENButton>().pAdditionalData["offer_id"] 	= tmpOffer["id"].ToString();

												// Each slot holds a child with its own name, whose
												// content node carries the labels.
												offerContent 		= offerItem.Find((offer_counter<10) ? "offer_0"+offer_counter : "offer_"+offer_counter).Find("content");
												float costs 		= 0.0f;
												int decimals		= 0;

												if(searchType=="energy")
												{
													decimals 		= 2;

													// Energy cost is amount times price: 50 at 0.4 shows
													// 20.00.
													costs 			= (float.Parse(tmpOffer["amount"].ToString()) * (float.Parse(tmpOffer["price"].ToString())));
													offerContent.Find("eu_per_hour").GetComponentInChildren<UILabel>().text 	= _dontDestroy.number_format(tmpOffer["amount"].ToString(), 0);
													offerContent.Find("cr_per_hour").GetComponentInChildren<UILabel>().text 	= _dontDestroy.number_format(tmpOffer["price"].ToString(), 2);
												} else if(searchType=="technology")
												{
													// Technology cost is the price as given. The icon
													// uses the same level bands and tree renames as the
													// sell summary.
													costs 			= (float.Parse(tmpOffer["price"].ToString()));

													int level 				= int.Parse(tmpOffer["level"].ToString());
													string techTree 		= tmpOffer["tech_tree"].ToString();
													string ico 				= "small";
													if(level>3.0f) 
													{
														if(level<=6.0f) 
														{
															ico 				= "normal";
														} else if(level>6.0f && level<=9.0f) 
														{
															ico 				= "big";
														} else if(level==10.0f) 
														{
															ico 				= "verybig";
														}
													}
													if(tmpOffer["tech_tree"].ToString()=="coal"){techTree="steam";} else if(tmpOffer["tech_tree"].ToString()=="sun") {techTree="solar";} 
													offerContent.Find("tech_ico").GetComponent<UISprite>().spriteName 			= "technology_"+techTree+"_"+ico;
													offerContent.Find("level").GetComponentInChildren<UILabel>().text 			= level.ToString();
													offerItem.Find((offer_counter<10) ? "offer_0"+offer_counter : "offer_"+offer_counter).Find("tech_ico").GetComponent<UISprite>().spriteName 	= "technology_"+techTree;
												}
												offerContent.Find("costs").GetComponentInChildren<UILabel>().text 	= _dontDestroy.number_format(costs.ToString(), decimals);

												offer_counter++;
											}
									});
		} 
		StartCoroutine(this.YieldScroll());

		transform.Find("_loading").gameObject.SetActive(false);
    }

	//-----------------------------------------------------
	// YieldScroll
	//-----------------------------------------------------
	public IEnumerator YieldScroll()
	{
		// Nothing happens outside the tablet scene. Technology is checked before energy, so at
		// most one scroll bar is moved.
		yield return new WaitForEndOfFrame();
		//Problem: after new offer population and architecture change in tablet scene sometimes button scrollbar value is not initiated correctly
		//solution: scroll after #new offer poulation to the most bottom position and seconds later back to origin position #workaround
		if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET)
		{
			if(wrapper_technology.activeInHierarchy)
			{
				Transform tech_scroll_window = wrapper_technology.transform.Find("_search_technology").Find("Window");
				if(tech_scroll_window!=null) 
				{
					tech_scroll_window.GetComponentInChildren<UIScrollBar>().value = 1;
					yield return new WaitForEndOfFrame();
					tech_scroll_window.GetComponentInChildren<UIScrollBar>().value = 0;	
				}
			}
			else if(wrapper_energy.activeInHierarchy)
			{
				Transform energy_scroll_window = wrapper_energy.transform.Find("_search_energy").Find("Window");
				if(energy_scroll_window!=null)  
				{
					energy_scroll_window.GetComponentInChildren<UIScrollBar>().value = 1;
					yield return new WaitForEndOfFrame();
					energy_scroll_window.GetComponentInChildren<UIScrollBar>().value = 0;	
				}
			}
		}
	}

	//-----------------------------------------------------
	//  UpdateBuyButton (aka choose confirm buttons)
	//-----------------------------------------------------
	public void UpdateBuyButton (RENROFENButton triggerButton)
	{
		// Only technology keys change anything; the energy branch is empty.
		string type = triggerButton.pBtnOriginalKey;

		if(type=="energy")
		{
		} else if(type=="technology")
		{
			// Removes dots and commas from the formatted costs label, so 1.500 or 1,500 parses as
			// 1500. A label that still fails to parse leaves the button alone. On tablet, a price
			// above the user's credits disables the buy button.
			string priceString = triggerButton.gameObject.transform.Find("content").Find("costs").GetComponent<UILabel>().text.Replace(".", string.Empty).Replace(",", string.Empty);
			int price = 0;
			if(int.TryParse(priceString, out price))
			{
				price = int.Parse(priceString);
				if(price>(float.Parse(_dontDestroy.pUser.pUserStats["credits"].ToString())) && _dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET)
				{
					wrapper_technology.transform.Find("buy").Find("buy_technology_btn").GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.INACTIVE);
				}
			}
		}
	}

	//-----------------------------------------------------
	//  SetOffersPage
	//-----------------------------------------------------
	public void SetOffersPage(int page = 1)
	{
		// Page 0 becomes 1. Nothing is drawn unless the offer wrapper is active in the hierarchy.
		if(page==0) {page=1;}
		_offersPage = page;

		Transform offerWrapper 		= wrapper_offers.transform.Find("offer_wrapper");
		Transform tmpOfferSlot		= null;
		if(offerWrapper!=null && offerWrapper.gameObject.activeInHierarchy)
		{
			Building eta 					= _dontDestroy.pGrid.GetWorldBuilding("slug", "eta");
			int offerSlot 					= 0;
			// Grey slot tint: alpha 100 marks a locked slot and 150 an unlocked one.
			Color32 tmpColor				= new Color32();
			tmpColor.r						= 186;
			tmpColor.g						= 186;
			tmpColor.b						= 186;
			tmpColor.a						= 100;
			GameObject icoLock 				= null;
			UISprite slotSprite 			= null;
			UILabel slotNumberLabel 		= null;

			//reset ALL existing offerSlots to default faded look -> needed for lower active offers, to reset inactive offer slots
			for(int counter=1;counter<=8;counter++)
			{
				tmpOfferSlot				= offerWrapper.Find("offer_slot_0"+counter);
				slotSprite 					= tmpOfferSlot.Find("slot").GetComponent<UISprite>();
				slotNumberLabel 			= tmpOfferSlot.Find("slot_number").GetComponent<UILabel>();
				icoLock 					= tmpOfferSlot.Find("lock").gameObject;
				icoLock.SetActive(true);
				tmpColor.a					= 100;
				slotSprite.color 			= tmpColor;
				tmpOfferSlot.Find("offer").gameObject.SetActive(false);

				// Slot numbers run on across pages, so page 2 labels its slots 9 to 16. A slot
				// numbered at or below the eta level loses its lock and gets the brighter tint and
				// a white number.
				offerSlot 					= (page*8)-8+counter;
				//update lock tooltip slot numbers
				icoLock.GetComponent<Tooltip>().pTooltipText	= _dontDestroy.pLocalizedText.GetLocalizedLabel("trading_slot_hint_missing_eta_part_1") +" "+ offerSlot +" "+ _dontDestroy.pLocalizedText.GetLocalizedLabel("trading_slot_hint_missing_eta_part_2");
				slotNumberLabel.text 				= offerSlot.ToString();
				slotNumberLabel.color 				= _dontDestroy.pGrey; 

				//BUT activate previously inactive offer slots, if eta is greater than inital slots
				if(offerSlot<=eta.level)
				{
					icoLock.SetActive(false);
					tmpColor.a					= 150;
					slotSprite.color 			= tmpColor;
					slotNumberLabel.color 				= Color.white; 
				}
			}

			//define offers of tradeable offers
			JToken existing_offers 		= _dontDestroy.pWorld.worldData["userTrades"] as JToken;
			List<string> offerTypes 	= new List<string>{	"buyer-nrg-closed", 
															"seller-nrg-closed",
															"seller-nrg-open",
															"seller-technology-open"};

			// Trades are numbered across the four types in fixed order. This page shows numbers
			// from offset up to but not including max, and max is capped at the eta level.
			// Example: page 2 with eta level 12 shows trades 8 to 11 in slots 1 to 4.
			int offset = (page * 8) - 8;
			int max = offset + 8;

			if(max>eta.level)
			{
				max = eta.level;
			}

			//reset offerSlot before next foreach loop (else ++ would continue with next existing db offer
			int current_index 							= 0;
			int slot_index 								= 1;
			string status								= string.Empty;
			string status_sprite						= string.Empty;
			Transform slot_content						= null;
			GameObject offerBtn							= null;
			Transform _quantityGO 						= null;
			Transform _priceGO 							= null;
			Transform _statusGO 						= null;
			UILabel _quantityLabel 						= null;
			UILabel _priceLabel 						= null;
			UILabel _statusLabel 						= null;

			offerTypes.ForEach( tmpOfferType => { 
															JToken tmpExisting_offers 	= existing_offers[tmpOfferType];
															// A type with no data is skipped without advancing
															// the trade number.
															if(tmpExisting_offers["data"]!=null && tmpExisting_offers["data"].Count()>0)
															{
																JToken offers 				= tmpExisting_offers["data"];

																offers.ForEach( offerData => { 
																	//Check if userOffers are in current page range
																	if(current_index>=offset && current_index<max)
																	{
																		tmpOfferSlot				= offerWrapper.Find("offer_slot_0"+slot_index);
																		offerBtn 					= tmpOfferSlot.Find("offer").gameObject;
																		offerBtn.SetActive(true);
																		offerBtn.GetComponent<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);
																		offerBtn.GetComponent<RENROFENButton>().pAdditionalData["offer_id"] 	= offerData["id"].ToString();
																		slot_content				= tmpOfferSlot.Find("offer").Find("content");

																		_quantityGO 				= slot_content.Find("_quantity");
																		_priceGO 					= slot_content.Find("_price");
																		_statusGO 					= slot_content.Find("_status");

																		_quantityLabel 				= _quantityGO.Find("energy").Find("quantity").GetComponent<UILabel>();
																		_priceLabel 				= _priceGO.GetComponentInChildren<UILabel>();
																		_statusLabel 				= _statusGO.GetComponentInChildren<UILabel>();

																		_quantityLabel.color 		= Color.white;
																		_priceLabel.color 			= Color.white;
																		_statusLabel.color 			= Color.white;


																		// Buyer entries show as buying. Seller entries show
																		// as offering in dark grey while open and as selling
																		// otherwise.
																		if(offerData["role"].ToString()=="buyer")
																		{
																			status 						= _dontDestroy.pLocalizedText.GetLocalizedLabel("trading_headline_buying");
																			status_sprite 				= "ico_trade_incoming";
																		} else if(offerData["role"].ToString()=="seller")
																		{
																			if(offerData["status"].ToString()=="open")
																			{
																				status 						= _dontDestroy.pLocalizedText.GetLocalizedLabel("trading_headline_offering");
																				status_sprite 				= "ico_option";
																				Color alt_color		 		= new Color32(99,99,99,255);
																				_quantityLabel.color 		= alt_color;
																				_priceLabel.color 			= alt_color;
																				_statusLabel.color 			= alt_color;
																			} else
																			{
																				status 						= _dontDestroy.pLocalizedText.GetLocalizedLabel("trading_headline_selling");
																				status_sprite 				= "ico_trade_outgoing";
																			}
																		}
																		_statusLabel.text		= status;
																		_statusGO.GetComponent<UISprite>().spriteName	= status_sprite;

																		GameObject typeEnergy 		= slot_content.Find("_type").Find("energy").gameObject;
																		GameObject typeTechnology 	= slot_content.Find("_type").Find("technology").gameObject;

																		// Energy trades show amount and price with two
																		// decimals. Technology trades show the level flag,
																		// the usual level icon bands and the price with no
																		// decimals.
																		if(offerData["type"].ToString()=="energy")
																		{
																			typeEnergy.SetActive(true);
																			typeTechnology.SetActive(false);

																			_quantityGO.Find("energy").gameObject.SetActive(true);
																			_quantityGO.Find("technology").gameObject.SetActive(false);
																			_quantityLabel.text		= _dontDestroy.number_format(offerData["amount"].ToString(), 2);

																			_priceGO.GetComponentInChildren<UISprite>().spriteName		= "ico_operating";
																			_priceLabel.text 		= _dontDestroy.number_format(offerData["price"].ToString(), 2);
																		} else if(offerData["type"].ToString()=="technology")
																		{
																			typeTechnology.SetActive(true);
																			typeEnergy.SetActive(false);

																			string techTree 			= offerData["tech_tree"].ToString();
																			string ico 					= "small";
																			if(int.Parse(offerData["level"].ToString())>3) {
																				if(int.Parse(offerData["level"].ToString())<=6) {
																					ico 				= "normal";
																				} else if(int.Parse(offerData["level"].ToString())>6 && int.Parse(offerData["level"].ToString())<=9) {
																					ico 				= "big";
																				} else if(int.Parse(offerData["level"].ToString())==10) {
																					ico 				= "verybig";
																				}
																			}
																			if(techTree=="sun") {techTree="solar";} else if(techTree=="coal") {techTree="steam";}
																			typeTechnology.transform.Find("lvl_flag").Find("lvl").GetComponent<UILabel>().text  	= offerData["level"].ToString();
																			typeTechnology.transform.Find("lvl_flag").Find("lvl").GetComponent<UILabel>().color  	= Color.black;
																			typeTechnology.transform.GetComponent<UISprite>().spriteName 	 					= "technology_"+techTree+"_"+ico;
																			typeTechnology.transform.Find("tech_ico").GetComponentInChildren<UISprite>().spriteName = "technology_"+techTree;


																			_quantityGO.Find("technology").gameObject.SetActive(true);
																			_quantityGO.Find("energy").gameObject.SetActive(false);

																			_priceGO.GetComponentInChildren<UISprite>().spriteName		= "ico_cost";
																			_priceGO.GetComponentInChildren<UILabel>().text 			= _dontDestroy.number_format(offerData["price"].ToString(), 0);
																		}

																		slot_index++;
																	}
																	// The number advances for every trade, shown or not,
																	// so the page offset also counts trades that belong
																	// to earlier pages.
																	current_index++;
																	
							
															});
														}
												});
		}
	}
	//-----------------------------------------------------
	//  ResetOfferSlots
	//-----------------------------------------------------
	public void ResetOfferSlots()
	{
		// Sets every visible own-offer button in the eight slots back to ACTIVE; hidden slots are
		// left alone.
		Transform offerWrapper 		= wrapper_offers.transform.Find("offer_wrapper");
		GameObject tmpOfferBtn		= null;

		for(int i=1;i<=8;i++)
		{
			tmpOfferBtn				= offerWrapper.Find("offer_slot_0"+i).Find("offer").gameObject;
			if(tmpOfferBtn.activeInHierarchy)
			{
				tmpOfferBtn.GetComponent<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);
			}
		}
	}

	//-----------------------------------------------------
	//  ShowResultPage
	//-----------------------------------------------------
	public void ShowResultPage(string type)
	{
		// Any type other than energy counts as technology. The search starts at once here, not
		// through the delayed counter, and the parameters page is then hidden.
		if(type=="energy")
		{
			energy_buy_result.SetActive(true);
			energyChoiceWindow.SetActive(false);
			SearchForOffers("energy");
			energy_buy_parameters.SetActive(false);
		} else
		{
			technology_buy_result.SetActive(true);
			technologyChoiceWindow.SetActive(false);
			SearchForOffers("technology");
			technology_buy_parameters.SetActive(false);
		}
	}

	//-----------------------------------------------------
	//  HideResultPage
	//-----------------------------------------------------
	public void HideResultPage(string type)
	{
		// Goes back to the parameters page and closes the choice window; any type other than
		// energy counts as technology.
		if(type=="energy")
		{
			energy_buy_result.SetActive(false);
			energyChoiceWindow.SetActive(false);
			energy_buy_parameters.SetActive(true);
		} else
		{
			technology_buy_result.SetActive(false);
			technologyChoiceWindow.SetActive(false);
			technology_buy_parameters.SetActive(true);
		}
	}

	//-----------------------------------------------------
	//  CancelBuyAction
	//-----------------------------------------------------
	public void CancelBuyAction(string type)
	{
		// Closes the choice window and switches off every selected offer toggle in that result
		// list, so no offer stays chosen.
		Transform offerWrapper = null;
		if(type=="energy")
		{
			offerWrapper 		= energy_buy_result.transform.Find("_search_energy").Find("scroll_view_offer_result").Find("offer_wrapper");
			energyChoiceWindow.SetActive(false);
		} else
		{
			offerWrapper 		= technology_buy_result.transform.Find("_search_technology").Find("scroll_view_offer_result").Find("offer_wrapper");
			technologyChoiceWindow.SetActive(false);
		}

		offerWrapper.GetComponentsInChildren<UIToggle>().ForEach( tmp_offerbtn 	=> { 
																			if(tmp_offerbtn.value == true)
																			{
																				tmp_offerbtn.value = false;
																			}
																		});
	}
}
