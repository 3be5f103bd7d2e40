/*
 * Drives the population, energy and finance statistics windows. Init labels the time and category
 * buttons for one window type, finds the graph series objects once, starts the first graph and
 * fills the summary panel through UpdateInformation. HandleGraph turns the chosen category and
 * time range into a main/sub/gridsize request and keeps a per-range cache under
 * worldData["userStatistics"]. It then either registers a call to /my/get_history or passes the
 * cached range to DrawGraphs, which sizes the axes with FindInterval and fills the active series
 * through StockValues. _timeRange and _statisticCategory are the state these methods share;
 * buttons, Init and the two properties all set them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Aperture;


/// <summary>
/// Script to build the statistic graphs
/// </summary>
public class Statistics : RENROFENBehaviour
{
	/// <summary>
	/// Parent of the category menu buttons. Init looks them up by name and writes the same category
	/// strings into their data that HandleGraph maps and DrawGraphs matches.
	/// </summary>
	public GameObject _menu;
	/// <summary>
	/// Holds the WMG_Axis_Graph component. DrawGraphs overwrites its axis labels, ranges and tick
	/// counts on every draw.
	/// </summary>
	public GameObject _graph;
	/// <summary>
	/// Parent of the 24h, 7d and 1m buttons and their labels. Init stores "1", "7" and "30" as each
	/// button's time_range, and HandleGraph copies that into _timeRange.
	/// </summary>
	public GameObject _timePagination;
	/// <summary>
	/// Summary panel whose child labels UpdateInformation fills by name. Its parent also holds the
	/// finance and energy submenu wrappers.
	/// </summary>
	public GameObject _informationWrapper;
	/// <summary>
	/// Found once by name in Init. Index 0 is the citizens series, and 1 and 2 are the two
	/// migration series that the growth view shows together.
	/// </summary>
	private GameObject[] _populationGraphSeries;
	/// <summary>
	/// Twelve series in Init's order: 0–1 in and out, 2–8 the stacked production bands, 9–10 the
	/// consumption bands and 11 the total. DrawGraphs toggles them by these indices.
	/// </summary>
	private GameObject[] _energyGraphSeries;
	/// <summary>
	/// Nine series in Init's order: 0 in, 1 out, 2–3 the revenue bands, 4–6 the expenditure bands,
	/// 7 credits and 8 balance.
	/// </summary>
	private GameObject[] _financeGraphSeries;

	/// <summary>
	/// Current range as a string, normally "1", "7" or "30" from the time buttons. DrawGraphs tests
	/// for "1" and "7" exactly and treats any other value as the month range. HandleGraph uses it
	/// as the gridsize and in the "range_" cache key.
	/// </summary>
	private string _timeRange = "1";
	/// <summary>
	/// Current category. When empty, HandleGraph picks a default from the visible submenu. It
	/// selects both the request's main/sub pair and the series DrawGraphs draws.
	/// </summary>
	private string _statisticCategory = string.Empty;

	/// <summary>
	/// Set in Init and marked dirty after each change, so Init must run before the other methods
	/// use it.
	/// </summary>
	private UIPanel _uiPanel;


	/// <summary>
	/// Gives other code access to the shared range; setting it does not redraw anything by itself.
	/// </summary>
	public string pTimeRange 
	{
		get { return _timeRange; }
		set { _timeRange = value; }
	}


	/// <summary>
	/// Gives other code access to the shared category; HandleGraph and DrawGraphs read the new
	/// value on their next call.
	/// </summary>
	public string pStatisticCategory
	{
		get { return _statisticCategory; }
		set { _statisticCategory = value; }
	}


	/// <summary>
	/// Initializing all elements in right size 
	/// </summary>
	public void Init(string window_type)
	{
		// Must be set first, since the rest of Init and UpdateInformation call SetDirty on it.
		_uiPanel = gameObject.GetComponent<UIPanel>();

		// Time labels join a count with a localized unit, for example "24 " followed by the
		// short-hours label.
		_timePagination.
			transform.Find("lbl_1_day").GetComponent<UILabel>().text = 
				"24 " + _dontDestroy.pLocalizedText.GetLocalizedLabel("main_short_hours");
		// These strings are what HandleGraph copies into _timeRange. "30" lands in DrawGraphs'
		// month branch, because only "1" and "7" are matched explicitly.
		_timePagination.
			transform.Find("24h").GetComponent<RENROFENButton>().pAdditionalData["time_range"] = "1";
		_timePagination.
			transform.Find("lbl_1_week").GetComponent<UILabel>().text = 
				"7 " + _dontDestroy.pLocalizedText.GetLocalizedLabel("main_short_days");
		_timePagination.
			transform.Find("7d").GetComponent<RENROFENButton>().pAdditionalData["time_range"] = "7";
		_timePagination.
			transform.Find("lbl_1_month").GetComponent<UILabel>().text =
				"1 " + _dontDestroy.pLocalizedText.GetLocalizedLabel("main_short_months");
		_timePagination.
			transform.Find("1m").GetComponent<RENROFENButton>().pAdditionalData["time_range"] = "30";


		// Each branch tags its own buttons, sets headline texts, collects its series and starts
		// the first graph. An unknown window_type skips all of this, but UpdateInformation and the
		// positioning below still run.
		switch (window_type)
		{
			case "population":

				// These category values are the keys HandleGraph maps to citizens/total and
				// citizens/migration.
				_menu.
					transform.Find("menu_population_figure").
						GetComponent<RENROFENButton>().pAdditionalData["category"] = "population_figure";
				_menu.
					transform.Find("menu_growth_rate").
						GetComponent<RENROFENButton>().pAdditionalData["category"] = "growth_rate";			


				// Headlines are a localized title, " / " and the localized short-hours unit.
				_informationWrapper.
					transform.Find("02_headline").GetComponent<UILabel>().text = 
						_dontDestroy.pLocalizedText.GetLocalizedLabel("citizen_headline_growth") + 
						" / " + _dontDestroy.pLocalizedText.GetLocalizedLabel("main_short_hours");
				_informationWrapper.
					transform.Find("03_headline").GetComponent<UILabel>().text = 
						_dontDestroy.pLocalizedText.GetLocalizedLabel("citizen_headline_balance") + 
						" / " + _dontDestroy.pLocalizedText.GetLocalizedLabel("main_short_hours");


				// GameObject.Find returns only active objects, so these series must be active when
				// Init first runs. The array is built once and reused on later calls.
				if(_populationGraphSeries == null)
				{
					_populationGraphSeries = new GameObject[]
					{
						GameObject.Find("CitizensSeries"),
						GameObject.Find("NormalSeries"),
						GameObject.Find("SyndicateSeries")
					};
				}

				// Triggering the menu button starts the first graph, which may be drawn at once from
				// the cache, so the series are found first.
				_menu.transform.Find("menu_population_figure").GetComponent<RENROFENButton>().Trigger();

				_uiPanel.SetDirty();

				break;

			case "finance":

				_informationWrapper.
					transform.Find("01_headline").GetComponent<UILabel>().text = 
						_dontDestroy.pLocalizedText.GetLocalizedLabel("finance_headline_revenue") + 
						" / " + _dontDestroy.pLocalizedText.GetLocalizedLabel("main_short_hours");
				_informationWrapper.
					transform.Find("02_headline").GetComponent<UILabel>().text = 
						_dontDestroy.pLocalizedText.GetLocalizedLabel("finance_headline_expenditure") + 
						" / " + _dontDestroy.pLocalizedText.GetLocalizedLabel("main_short_hours");
				_informationWrapper.
					transform.Find("03_headline").GetComponent<UILabel>().text = 
						_dontDestroy.pLocalizedText.GetLocalizedLabel("main_balance") + 
						" / " + _dontDestroy.pLocalizedText.GetLocalizedLabel("main_short_hours");

				// The finance submenus sit beside the information wrapper, under its parent.
				UnityEngine.Transform account_wrapper = _informationWrapper.transform.parent.
					Find("wrapper_account");
				// "account" and "account_balance" both map to the finance/credits history;
				// DrawGraphs tells them apart.
				account_wrapper.
					Find("submenu_left_account").GetComponent<RENROFENButton>().pAdditionalData["category"] = "account";
				account_wrapper.
					Find("submenu_right_account_balance").GetComponent<RENROFENButton>().pAdditionalData["category"] = "account_balance";

				UnityEngine.Transform revenue_expenditure_wrapper = _informationWrapper.transform.parent.
					Find("wrapper_revenue_expenditure");
				// Revenue, comparison and expenditure all map to finance/balance; only DrawGraphs
				// tells them apart.
				revenue_expenditure_wrapper.
					Find("submenu_center_revenue").GetComponent<RENROFENButton>().pAdditionalData["category"] = "revenue";
				revenue_expenditure_wrapper.
					Find("submenu_left_comparison").GetComponent<RENROFENButton>().pAdditionalData["category"] = "comparison";
				revenue_expenditure_wrapper.
					Find("submenu_right_expenditure").GetComponent<RENROFENButton>().pAdditionalData["category"] = "expenditure";

				// The order here fixes the indices DrawGraphs uses for every finance view.
				if(_financeGraphSeries == null)
				{
					_financeGraphSeries = new GameObject[]
					{
						GameObject.Find("InSeries"),
						GameObject.Find("OutSeries"),

						GameObject.Find("InTradesSeries"),
						GameObject.Find("InCitizensSeries"),

						GameObject.Find("OutRunningCostSeries"),
						GameObject.Find("OutDevelopmentSeries"),
						GameObject.Find("OutTradesSeries"),

						GameObject.Find("CreditsSeries"),
						GameObject.Find("BalanceSeries")
					};
				}


				// This preset applies if the triggered menu button arrives without a category and
				// no submenu wrapper is active. In that case HandleGraph keeps this value as the
				// category to map.
				_statisticCategory = "comparison";
				_menu.transform.Find("menu_revenue_expenditure").GetComponent<RENROFENButton>().Trigger();

				_uiPanel.SetDirty();

			break;

			case "energy":

				_informationWrapper.
					transform.Find("01_headline").GetComponent<UILabel>().text = 
						_dontDestroy.pLocalizedText.GetLocalizedLabel("energy_headline_power_generation") + 
						" / " + _dontDestroy.pLocalizedText.GetLocalizedLabel("main_short_hours");
				_informationWrapper.
					transform.Find("02_headline").GetComponent<UILabel>().text = 
						_dontDestroy.pLocalizedText.GetLocalizedLabel("energy_headline_power_consumption") + 
						" / " + _dontDestroy.pLocalizedText.GetLocalizedLabel("main_short_hours");
				_informationWrapper.
					transform.Find("03_headline").GetComponent<UILabel>().text = 
						_dontDestroy.pLocalizedText.GetLocalizedLabel("main_balance") + 
						" / " + _dontDestroy.pLocalizedText.GetLocalizedLabel("main_short_hours");

				// Supply maps to energy/stability, the only energy category that does not use the
				// balance history.
				_menu.
					transform.Find("menu_supply").
						GetComponent<RENROFENButton>().pAdditionalData["category"] = "supply";

				// The energy submenus sit under wrapper_balance, beside the information wrapper.
				UnityEngine.Transform wrapper_balance = _informationWrapper.transform.parent.
					Find("wrapper_balance");
				wrapper_balance.
					Find("submenu_center_production").GetComponent<RENROFENButton>().pAdditionalData["category"] = "production";
				wrapper_balance.
					Find("submenu_left_comparison").GetComponent<RENROFENButton>().pAdditionalData["category"] = "comparison";
				wrapper_balance.
					Find("submenu_right_consumption").GetComponent<RENROFENButton>().pAdditionalData["category"] = "consumption";

				// The order here fixes the indices DrawGraphs uses for every energy view.
				if(_energyGraphSeries == null)
				{
					_energyGraphSeries = new GameObject[]
					{
						GameObject.Find("InSeries"),
						GameObject.Find("OutSeries"),

						GameObject.Find("CoalSeries"),
						GameObject.Find("GasSeries"),
						GameObject.Find("WaterSeries"),
						GameObject.Find("WindSeries"),
						GameObject.Find("SunSeries"),
						GameObject.Find("BioSeries"),
						GameObject.Find("TradeInSeries"),

						GameObject.Find("TradeOutSeries"),
						GameObject.Find("CitizensConsumptionSeries"),

						GameObject.Find("TotalSeries")
					};
				}
				// Same preset as the finance branch, here for the energy balance view.
				_statisticCategory = "comparison";
				_menu.transform.Find("menu_balance").GetComponent<RENROFENButton>().Trigger();
				_uiPanel.SetDirty();

			break;
		}

		// Fills the summary labels from pUserStats after the graph has been started. It runs for
		// every window type.
		UpdateInformation(window_type);

		// On tablets the window scrolls, so the bar is reset to its start (value 0) and forced to
		// refresh for the new content.
		if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET)
		{
			UnityEngine.Transform scrollbar = transform.Find("Scroll Bar");
			if(scrollbar != null)
			{
				scrollbar.GetComponent<UIScrollBar>().value = 0.0f;

				scrollbar.GetComponent<UIScrollBar>().ForceUpdate();
			}
		}

		// Positions the window after its labels and content have been set.
		_dontDestroy.pGUIDependent.PositionGUIWindow(gameObject);

		_uiPanel.SetDirty();

		// Frees assets that are no longer referenced once the window is built; the panel is marked
		// dirty again afterwards.
		Resources.UnloadUnusedAssets();

		_uiPanel.SetDirty();
	}


	/// <summary>
	/// Fills the summary panel for one window type from _dontDestroy.pUser.pUserStats and colours
	/// the balance label by the sign of the balance computed in the matching branch. Every shown
	/// value goes through number_format with 0 decimals. Every window must have a
	/// 03_lbl_balance_value child with a sprite, because the colouring after the switch looks it up
	/// unconditionally.
	/// </summary>
	public void UpdateInformation(string window_type)
	{
		// Stays 0 for an unknown window type, which gives the orange right-arrow look.
		float balance = 0.0f;

		switch (window_type)
		{
			case "population":

				// The stats are JSON tokens; ToString gives the text that number_format formats.
				_informationWrapper.
					transform.Find("01_lbl_current_value").
						GetComponent<UILabel>().text = _dontDestroy.number_format(_dontDestroy.pUser.
							pUserStats["citizens"].ToString(), 0);
				_informationWrapper.
					transform.Find("02_lbl_city_value").
						GetComponent<UILabel>().text = _dontDestroy.number_format(_dontDestroy.pUser.
							pUserStats["migration"]["normal"].ToString(), 0);
				_informationWrapper.
					transform.Find("02_lbl_network_value").
						GetComponent<UILabel>().text = _dontDestroy.number_format(_dontDestroy.pUser.
							pUserStats["migration"]["syndicate"].ToString(), 0);
				_informationWrapper.
					transform.Find("03_lbl_balance_value").
						GetComponent<UILabel>().text = _dontDestroy.number_format(_dontDestroy.pUser.
							pUserStats["migration"]["total"].ToString(), 0);

				// Only the total migration decides the colour; the label above shows the same
				// value.
				balance = float.Parse(_dontDestroy.pUser.pUserStats["migration"]["total"].ToString());

				_uiPanel.SetDirty();

			break;

			case "finance":

				// Funds combine citizen and bonus income. Trade income is shown separately, and
				// both add up to the in total.
				float _in_citizens_bonus = float.Parse(_dontDestroy.pUser.pUserStats["credits_balance"]["in_citizens"].ToString())
					+ float.Parse(_dontDestroy.pUser.pUserStats["credits_balance"]["in_bonus"].ToString());

				float _in_trades = float.Parse(_dontDestroy.pUser.pUserStats["credits_balance"]["in_trades"].ToString());
				float _in = _in_citizens_bonus + _in_trades;

				_informationWrapper.
					transform.Find("01_lbl_funds_value").GetComponent<UILabel>().
						text = _dontDestroy.number_format(_in_citizens_bonus.ToString(), 0);
				_informationWrapper.
					transform.Find("01_lbl_trade_in_value").GetComponent<UILabel>().
						text = _dontDestroy.number_format(_in_trades.ToString(), 0);
				_informationWrapper.
					transform.Find("01_lbl_in_total").GetComponent<UILabel>().
						text = _dontDestroy.number_format(_in.ToString(), 0);


				// Each outgoing value is negated for display. Example: raw -200, -50 and -30 show
				// as 200, 50 and 30.
				float _out_running_cost = -1 * float.Parse(_dontDestroy.pUser.pUserStats["credits_balance"]["out_running_cost"].ToString());
				float _out_development = -1 * float.Parse(_dontDestroy.pUser.pUserStats["credits_balance"]["out_development"].ToString());
				float _out_trades = -1 * float.Parse(_dontDestroy.pUser.pUserStats["credits_balance"]["out_trades"].ToString());

				// Negating the sum of the negated values gives back the raw sum. With the example
				// above, _out is -280, and the balance shown is _in + _out.
				float _out = -1 * (_out_running_cost + _out_development + _out_trades);

				_informationWrapper.
					transform.Find("02_lbl_operating_costs_value").GetComponent<UILabel>().
						text = _dontDestroy.number_format(_out_running_cost.ToString(), 0);
				_informationWrapper.
					transform.Find("02_lbl_development_costs_value").GetComponent<UILabel>().
						text = _dontDestroy.number_format(_out_development.ToString(), 0);
				_informationWrapper.
					transform.Find("02_lbl_trade_out_value").GetComponent<UILabel>().
						text = _dontDestroy.number_format(_out_trades.ToString(), 0);
				_informationWrapper.
					transform.Find("02_lbl_out_total").GetComponent<UILabel>().
						text = _dontDestroy.number_format(_out.ToString(), 0);

				_informationWrapper.
					transform.Find("03_lbl_balance_value").GetComponent<UILabel>().
						text = _dontDestroy.number_format((_in + _out).ToString(), 0);

				// Same value as the balance label, so the colour matches the text.
				balance = _in + _out;

				_uiPanel.SetDirty();

			break;
			
			case "energy":

				// GLOBAL INFORMATION
				float _h_coal = float.Parse(_dontDestroy.pUser.pUserStats["eu_h_coal"].ToString());
				float _h_gas = float.Parse(_dontDestroy.pUser.pUserStats["eu_h_gas"].ToString());
				float _h_water = float.Parse(_dontDestroy.pUser.pUserStats["eu_h_water"].ToString());
				float _h_wind = float.Parse(_dontDestroy.pUser.pUserStats["eu_h_wind"].ToString());
				float _h_sun = float.Parse(_dontDestroy.pUser.pUserStats["eu_h_sun"].ToString());
				float _h_bio = float.Parse(_dontDestroy.pUser.pUserStats["eu_h_bio"].ToString());

				float _h_trade_in = float.Parse(_dontDestroy.pUser.pUserStats["eu_h_trade_in"].ToString());
				float _h_trade_out = float.Parse(_dontDestroy.pUser.pUserStats["eu_h_trade_out"].ToString());

				// _in and _out are the locals declared in the finance section. A C# switch block
				// is a single scope, so here they are only assigned.
				_in = float.Parse(_dontDestroy.pUser.pUserStats["energy_balance"]["in"].ToString());
				_out = float.Parse(_dontDestroy.pUser.pUserStats["energy_balance"]["out"].ToString());

				float _citizens_consumption = float.Parse(_dontDestroy.pUser.pUserStats["citizens_consumption"].ToString());

				// Each hourly source value goes to its row label; coal feeds the label named
				// 01_lbl_steam_value.
				_informationWrapper.
					transform.Find("01_lbl_steam_value").GetComponent<UILabel>().
						text = _dontDestroy.number_format(_h_coal.ToString(), 0);
				_informationWrapper.
					transform.Find("01_lbl_gas_value").GetComponent<UILabel>().
						text = _dontDestroy.number_format(_h_gas.ToString(), 0);
				_informationWrapper.
					transform.Find("01_lbl_water_value").GetComponent<UILabel>().
						text = _dontDestroy.number_format(_h_water.ToString(), 0);
				_informationWrapper.
					transform.Find("01_lbl_wind_value").GetComponent<UILabel>().
						text = _dontDestroy.number_format(_h_wind.ToString(), 0);
				_informationWrapper.
					transform.Find("01_lbl_solar_value").GetComponent<UILabel>().
						text = _dontDestroy.number_format(_h_sun.ToString(), 0);
				_informationWrapper.
					transform.Find("01_lbl_bio_value").GetComponent<UILabel>().
						text = _dontDestroy.number_format(_h_bio.ToString(), 0);
				_informationWrapper.
					transform.Find("01_lbl_trade_value").GetComponent<UILabel>().
						text = _dontDestroy.number_format(_h_trade_in.ToString(), 0);
				_informationWrapper.
					transform.Find("01_lbl_in_total").GetComponent<UILabel>().
						text = _dontDestroy.number_format(_in.ToString(), 0);


				_informationWrapper.
					transform.Find("02_lbl_consumption_value").GetComponent<UILabel>().
						text = _dontDestroy.number_format(_citizens_consumption.ToString(), 0);
				_informationWrapper.
					transform.Find("02_lbl_trade_out_value").GetComponent<UILabel>().
						text = _dontDestroy.number_format(_h_trade_out.ToString(), 0);
				_informationWrapper.
					transform.Find("02_lbl_out_total").GetComponent<UILabel>().
						text = _dontDestroy.number_format(_out.ToString(), 0);

				// calculate the efficiency matching to the building level
				float _efficiency = 0.0f;
				// Efficiency is 100 minus a tenth of the building's output. It uses the current
				// level when the building is built (level > 0) and the initial level otherwise.
				// Example: output "500" gives 100 - 50 = 50.
				Building building_grid_object = _dontDestroy.pGrid.GetWorldBuilding("slug", "sgoc");
				if(building_grid_object.level > 0)
				{
					_efficiency = 100.0f -
						(float.Parse(building_grid_object.current_level.output) / 10);
				}
				else
				{
					_efficiency = 100.0f -
						(float.Parse(building_grid_object.initial_level.output) / 10);
				}
				// An output of exactly 1000 gives 0, which is shown as 25 instead.
				if(_efficiency == 0)
				{
					_efficiency = 25.0f;
				}

				// The value label shows the reported loss. The hint shows the computed efficiency
				// with two decimals, followed by the localized loss headline.
				_informationWrapper.
					transform.Find("02_lbl_efficiency_value").GetComponent<UILabel>().
						text = _dontDestroy.number_format(_dontDestroy.pUser.pUserStats["energy_balance"]["loss"].ToString(), 0);
				_informationWrapper.
					transform.Find("02_lbl_efficiency_hint").GetComponent<UILabel>().
						text = _dontDestroy.number_format(_efficiency.ToString(), 2)
						+ "% " + _dontDestroy.pLocalizedText.GetLocalizedLabel("energy_headline_loss");

				// The energy balance comes straight from energy_balance.total, not from _in and
				// _out.
				balance = float.Parse(_dontDestroy.pUser.pUserStats["energy_balance"]["total"].ToString());

				_informationWrapper.
					transform.Find("03_lbl_balance_value").GetComponent<UILabel>().
						text = _dontDestroy.number_format(balance.ToString(), 0);


				// STORAGE INFORMATION
				float _absolute_stored_energy = float.Parse(_dontDestroy.pUser.pUserStats["storage"]["total_capacity"].ToString()) *
					float.Parse(_dontDestroy.pUser.pUserStats["storage"]["usage"].ToString()) / 100f;
				// The stored amount is total_capacity × usage / 100. Capacity 2000 at usage 25
				// gives 500, shown as "500", the localized "of" label, "2000" and then " (25%)".
				string _stored_energy_value = _dontDestroy.number_format(_absolute_stored_energy.ToString(), 0)
					+ " " + _dontDestroy.pLocalizedText.GetLocalizedLabel("gui_label_of") + " "
						+ _dontDestroy.number_format(_dontDestroy.pUser.pUserStats["storage"]["total_capacity"].ToString(), 0);

				// The storage widgets live under information_pspp_wrapper; the arrow and the max
				// label are its children.
				UnityEngine.Transform storage_progress_bar = _informationWrapper.transform.
					Find("information_pspp_wrapper");
				UnityEngine.Transform storage_progress_bar_arrow = storage_progress_bar.transform.
					Find("pspp_arrow");
				UnityEngine.Transform storage_progress_bar_max = storage_progress_bar.transform.
					Find("pspp_arrow_max");

				_stored_energy_value += " (" + _dontDestroy.pUser.pUserStats["storage"]["usage"].ToString() + "%)";
				storage_progress_bar.
					Find("lbl_current_stored_energy").GetComponentInChildren<UILabel>().text = _stored_energy_value;

				// The arrow is reset to normal scale and white on every update, so the mode checks
				// below only change what differs.
				storage_progress_bar_arrow.localScale = new Vector2(1.0f, 1.0f);
				storage_progress_bar_arrow.GetComponent<UISprite>().color = UnityEngine.Color.white;

				// Charge mirrors the arrow through a negative x scale, and both charge and
				// discharge show the max capacity. Any other mode greys the arrow and clears the
				// max label.
				if(_dontDestroy.pUser.pUserStats["storage"]["mode"].ToString() == "charge" ||
					_dontDestroy.pUser.pUserStats["storage"]["mode"].ToString() == "discharge")
				{
					if(_dontDestroy.pUser.pUserStats["storage"]["mode"].ToString() == "charge")
					{
						storage_progress_bar_arrow.localScale = new Vector2(-1.0f, 1.0f);
					}

					storage_progress_bar_max.GetComponent<UILabel>().text = "max. "
						+ _dontDestroy.number_format(_dontDestroy.pUser.pUserStats["storage"]["capacity"].ToString(), 0);
				}
				else
				{
					storage_progress_bar_arrow.GetComponent<UISprite>().color =
						new UnityEngine.Color32(118, 109, 109, 255); // #776D6D

					storage_progress_bar_max.GetComponent<UILabel>().text = string.Empty;
				}

				// The fill scales a 167-pixel bar by usage. At 25%, that gives 41.75, which the
				// int cast truncates to 41.
				float _max_width = 167 * (float.Parse(_dontDestroy.pUser.pUserStats["storage"]["usage"].ToString()) / 100f);
				storage_progress_bar.Find("pspp_progress").Find("progress_fill").
					GetComponent<UISprite>().width = (int)_max_width;


				_uiPanel.SetDirty();

			break;
		}


		// After the switch, a balance below 0 is coloured red with a down arrow. Exactly 0 uses
		// _dontDestroy's orange with a right arrow, and above 0 is white with an up arrow.
		UnityEngine.Transform balance_wrapper = _informationWrapper.transform.Find("03_lbl_balance_value");
		UILabel _balance_label = balance_wrapper.GetComponent<UILabel>();
		// Takes the first UISprite on the balance label's object or its children as the arrow.
		UISprite _balance_arrow = balance_wrapper.GetComponentInChildren<UISprite>();

		if (balance < 0)
		{
			_balance_label.color = UnityEngine.Color.red;
			_balance_arrow.spriteName = "arrow_down";
		}
		else if (balance == 0)
		{
			_balance_label.color = _dontDestroy.pOrange;
			_balance_arrow.spriteName = "arrow_right";
		}
		else
		{
			_balance_label.color = UnityEngine.Color.white;
			_balance_arrow.spriteName = "arrow_up";
		}


		_uiPanel.SetDirty();
	}


	/// <summary>
	/// Works out which history to show, then requests it or draws it from the cache. The window
	/// type comes from the GameObject name, the category from the argument or the current field,
	/// and the range from the button's data or manualTimeRange. It shows the _loading object, which
	/// DrawGraphs hides when it finishes.
	/// </summary>
	public void HandleGraph(RENROFENButton triggerButton, string category = "", string manualTimeRange = "1")
	{
		UnityEngine.Transform window_wrapper = transform;
		string _window_type = string.Empty;

		bool _reset_subnav = false;

		// These window names map to the history names used below. Any other name leaves
		// _window_type empty, and no main/sub pair is chosen.
		if (gameObject.name == "GUIWindow_statistics_population")
		{
			_window_type = "citizens";
		}
		else
		if (gameObject.name == "GUIWindow_statistics_energy")
		{
			_window_type = "energy_balance";
		}
		else
		if (gameObject.name == "GUIWindow_statistics_finance")
		{
			_window_type = "finance_balance";
		}

		// A passed category replaces the current one. An empty one keeps it but flags the submenu
		// for the default step below.
		if (category != string.Empty)
		{
			_statisticCategory = category;
		}
		else
		if (category == string.Empty)
		{
			_reset_subnav = true;
		}

		// set time range
		if (triggerButton != null)
		{
			// A button whose time_range is empty keeps the current range. The category step below
			// relies on the same distinction.
			if (triggerButton.pAdditionalData["time_range"] != string.Empty)
			{
				_timeRange = triggerButton.pAdditionalData["time_range"];
			}
		}
		else
		if (_timeRange == string.Empty)
		{
			// Reached only without a button and with an empty range.
			_timeRange = "1";
		}
		else
		{
			// Without a button, any non-empty range is replaced by manualTimeRange, which defaults
			// to "1".
			_timeRange = manualTimeRange;
		}

		// On tablets the submenu wrappers sit under scroll_view, so lookups start from ui_finance
		// or ui_energy. Elsewhere they start from this window's own transform.
		if (_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET)
		{
			if (_window_type == "finance_balance")
			{
				window_wrapper = transform.Find("scroll_view").Find("ui_finance");
			}
			else
			if (_window_type == "energy_balance")
			{
				window_wrapper = transform.Find("scroll_view").Find("ui_energy");
			}
		}

		// change category states 
		if (_statisticCategory == string.Empty || _reset_subnav)
		{
			// Runs only for a button without a time_range, and reads triggerButton directly, so a
			// call with an empty category needs a button. The default goes to the first active
			// submenu wrapper, and that wrapper's left toggle is switched on to match. In the
			// population window no branch applies, so the category stays as it was.
			if (triggerButton.pAdditionalData["time_range"] == string.Empty)
			{
				if (_window_type == "finance_balance" &&
					window_wrapper.
						Find("wrapper_revenue_expenditure").
							gameObject.activeInHierarchy == true)
				{
					_statisticCategory = "comparison";
					window_wrapper.
						Find("wrapper_revenue_expenditure").
							Find("submenu_left_comparison").
								GetComponent<UIToggle>().value = true;
				}
				else
					if (_window_type == "finance_balance" &&
						window_wrapper.
						Find("wrapper_account").
							gameObject.activeInHierarchy == true)
				{
					_statisticCategory = "account";
					window_wrapper.
						Find("wrapper_account").
							Find("submenu_left_account").
								GetComponent<UIToggle>().value = true;
				}
					else
						if (_window_type == "energy_balance" &&
							window_wrapper.
							Find("wrapper_balance").
								gameObject.activeInHierarchy == true)
				{
					_statisticCategory = "comparison";
					window_wrapper.
						Find("wrapper_balance").
							Find("submenu_left_comparison").
								GetComponent<UIToggle>().value = true;
				}
				
				_reset_subnav = false;
			}
		}

		// convert into database structure main 
		Dictionary<string, string> data_content = new Dictionary<string, string>();
		// Category to history mapping. population_figure → citizens/total and growth_rate →
		// citizens/migration. Energy comparison, production and consumption → energy/balance, and
		// supply → energy/stability. Finance comparison, revenue and expenditure →
		// finance/balance, and account and account_balance → finance/credits. An unmapped category
		// leaves main and sub unset.
		if (_window_type == "citizens")
		{
			if (_statisticCategory == "population_figure")
			{
				data_content["main"] = "citizens";
				data_content["sub"] = "total";
			}
			else
			if (_statisticCategory == "growth_rate")
			{
				data_content["main"] = "citizens";
				data_content["sub"] = "migration";
			}
		}
		else
		if (_window_type == "energy_balance")
		{
			if (_statisticCategory == "comparison" ||
				_statisticCategory == "production" ||
				_statisticCategory == "consumption")
			{
				data_content["main"] = "energy";
				data_content["sub"] = "balance";
			}
			else
			if (_statisticCategory == "supply")
			{
				data_content["main"] = "energy";
				data_content["sub"] = "stability";
			}
		}
		else
		if (_window_type == "finance_balance")
		{
			if (_statisticCategory == "comparison" ||
				_statisticCategory == "revenue"    ||
				_statisticCategory == "expenditure")
			{
				data_content["main"] = "finance";
				data_content["sub"] = "balance";
			}
			else
			if (_statisticCategory == "account" ||
					_statisticCategory == "account_balance")
			{
				data_content["main"] = "finance";
				data_content["sub"] = "credits";
			}
		}

		// gridsize carries the range, which also forms the cache key: "7" is cached under range_7.
		data_content["gridsize"] = _timeRange;

		// The cache layout is userStatistics → main → sub → range_<range>, with each level a JSON
		// object.
		JToken stats_data = _dontDestroy.pWorld.worldData["userStatistics"] as JToken;

		// An empty userStatistics entry starts a new tree. Otherwise only the first missing level
		// and those below it are created, so existing ranges are kept.
		if (_dontDestroy.pWorld.worldData["userStatistics"].ToString() == string.Empty)
		{
			stats_data = JToken.Parse("{}");

			stats_data[data_content["main"]] = JToken.Parse("{}");
			stats_data[data_content["main"]][data_content["sub"]] = JToken.Parse("{}");
			stats_data[data_content["main"]][data_content["sub"]]["range_" + _timeRange] = JToken.Parse("{}");
		}
		// create sub structure for main
		else if (stats_data[data_content["main"]] == null)
		{
			stats_data[data_content["main"]] = JToken.Parse("{}");
			stats_data[data_content["main"]][data_content["sub"]] = JToken.Parse("{}");
			stats_data[data_content["main"]][data_content["sub"]]["range_" + _timeRange] = JToken.Parse("{}");
		}
		// create sub structure for sub
		else if (stats_data[data_content["main"]][data_content["sub"]] == null)
		{
			stats_data[data_content["main"]][data_content["sub"]] = JToken.Parse("{}");
			stats_data[data_content["main"]][data_content["sub"]]["range_" + _timeRange] = JToken.Parse("{}");
		}
		// create sub structure for time range
		else if (stats_data[data_content["main"]][data_content["sub"]]["range_" + _timeRange] == null)
		{
			stats_data[data_content["main"]][data_content["sub"]]["range_" + _timeRange] = JToken.Parse("{}");
		}

		// Written back so that newly created levels stay in the world data for later calls.
		_dontDestroy.pWorld.worldData["userStatistics"] = stats_data;
		// This range object is empty right after it is created, which is what sends the request
		// below.
		JToken data_content_result = stats_data[data_content["main"]][data_content["sub"]]["range_" + _timeRange];

		// Shown on both paths; DrawGraphs hides it again.
		gameObject.transform.Find("_loading").gameObject.SetActive(true);

		// Fetches when the range has no entries or pInitGame.pUpdateGraphs is set; otherwise it
		// draws from the cache. The POST names HandleGraphResult and passes main, sub and the
		// range along with data_content.
		if (data_content_result.Count() == 0 || _dontDestroy.pInitGame.pUpdateGraphs)
		{
			_connection.RegisterCall("/my/get_history", "POST", "HandleGraphResult", data_content,
			                         null, string.Empty, data_content["main"], data_content["sub"],
			                         _timeRange);
		}
		else
		{
			DrawGraphs(data_content_result);
		}

		_uiPanel.SetDirty();

		Resources.UnloadUnusedAssets();
	}


	/// <summary>
	/// Redraws the graph from one history range, where data holds one object per series that maps
	/// keys to numeric strings. It rebuilds the x labels for _timeRange, sets the y minimum,
	/// maximum and tick count, switches on the series for _statisticCategory and loads their
	/// points. For an unknown window name or category, only the x axis is updated.
	/// </summary>
	public void DrawGraphs(JToken data)
	{
		// GETTING GRAPH ELEMENT
		WMG_Axis_Graph _graph_script = _graph.GetComponent<WMG_Axis_Graph>();

		// BUILDING DATA FOR X-AXIS

		List<string> xLabels = new List<string>();

		// Ticks since 1970 are added back to the same base, so each label equals now minus its
		// offset.
		DateTime currentDate = DateTime.Now;
		DateTime dateValue = new DateTime(1970, 1, 1);


		// German uses day.month., and every other language uses month-day.
		string dateformat = string.Empty;
		if (_dontDestroy.pLanguage == "de")
		{
			// DD.MM.
			dateformat = "dd.MM.";
		}
		else
		{
			// MM-DD
			dateformat = "MM-dd";
		}


		// _height_axis is the point count StockValues pads each series to; _width_axis is the
		// number of x labels and ticks.
		int _height_axis = 0;
		int _width_axis = 0;

		if (_timeRange == "1") /* 24H */
		{
			// 24-hour view: 20 points per series and 7 time labels.
			_height_axis = 20;
			_width_axis = 7;

			for (int i = _width_axis - 1; i >= 0; i--)
			{
				try
				{
					long value = currentDate.Ticks - dateValue.Ticks;
					// The labels step back 4 h each. With i from 6 to 0 they run from 24 h ago to
					// now.
					value = value + (-4 * i * TimeSpan.TicksPerHour);

					DateTime date = new DateTime(dateValue.Ticks + value);

					xLabels.Add(string.Format("{0:HH:mm}", date));
				}
				catch (Exception e)
				{
					// A failed label is logged and skipped, so the label list can end up shorter
					// than xAxisNumTicks.
					UnityEngine.Debug.Log("Bug still exists. Can't AddDays. => " + e.ToString());
				}
			}
		}
		else
		if (_timeRange == "7") /* 7D */
		{
			// 7-day view: 15 points per series and 8 date labels.
			_height_axis = 15;
			_width_axis = 8;

			for (int i = _width_axis - 1; i >= 0; i--)
			{
				try
				{

					long value = currentDate.Ticks - dateValue.Ticks;
					// The labels step back a day each, so 8 labels run from 7 days ago to today.
					value = value + (-i * TimeSpan.TicksPerDay);

					DateTime date = new DateTime(dateValue.Ticks + value);

					xLabels.Add(string.Format("{0:" + dateformat + "}", date));
				}
				catch (Exception e)
				{
					UnityEngine.Debug.Log("Bug still exists. Can't AddDays. => " + e.ToString());
				}
			}

		}
		else /* 1M */
		{
			// Month view, used for "30" or any other range: 31 points and 11 labels three days
			// apart, running from 30 days ago to today.
			_height_axis = 31;
			_width_axis = 11;

			for (int i = _width_axis - 1; i >= 0; i--)
			{
				try
				{
					long value = currentDate.Ticks - dateValue.Ticks;
					value = value + (-i * 3 * TimeSpan.TicksPerDay);

					DateTime date = new DateTime(dateValue.Ticks + value);

					xLabels.Add(string.Format("{0:" + dateformat + "}", date));
				}
				catch (Exception e)
				{
					UnityEngine.Debug.Log("Bug still exists. Can't AddDays. => " + e.ToString());
				}
			}
		}

		// The tick count equals the number of labels planned for the range.
		_graph_script.xAxisLabels = xLabels;
		_graph_script.xAxisNumTicks = _width_axis;

		// BUILDING DATA FOR Y-AXIS
		if (gameObject.name == "GUIWindow_statistics_population")
		{
			if (_statisticCategory == "population_figure")
			{
				// A series with one entry or none is replaced by the single point {"0": "10"}, so
				// Min and Max below have a value. StockValues then pads it into a flat line at 10.
				if (data["citizens"].Count() <= 1)
				{
					data["citizens"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				List<double> valueList_citizens = new List<double>();
				AotSafe.ForEach(data["citizens"], (JProperty entry) =>
				{
					valueList_citizens.Add(double.Parse(entry.Value.ToString()));
				});

				double _min_value_citizens = valueList_citizens.Min();
				double _max_value_citizens = valueList_citizens.Max();

				// A flat series gets 0 as its minimum so the span is not zero; all values at 500
				// give an axis from 0 to 500.
				if (_min_value_citizens == _max_value_citizens)
				{
					_min_value_citizens = 0;
				}

				// Example: min 120 and max 980 with a yAxisLength of 400 give an interval of 100.
				// The axis then runs from 100 to 1000 with 9 ticks.
				float sml_interval_citizens = FindInterval((_max_value_citizens - _min_value_citizens), _graph_script);

				// The step is truncated to int, at least 1, so a span of a few units still divides.
				int intervalStep_citizens = Mathf.Max(1, (int)Mathf.Floor(sml_interval_citizens));

				double _pop_min = Mathf.Floor((float)_min_value_citizens / intervalStep_citizens) * intervalStep_citizens;
				double _pop_max = Mathf.Ceil((float)_max_value_citizens / intervalStep_citizens) * intervalStep_citizens;

				// The tick count is the number of whole steps between the rounded bounds.
				int _pop_num = (int)(_pop_max - _pop_min) / intervalStep_citizens;

				_graph_script.yAxisMinValue = (float)_pop_min;
				_graph_script.yAxisMaxValue = (float)_pop_max;
				_graph_script.yAxisNumTicks = _pop_num;

				// Needs the array filled by Init with a live first entry; indices 1 and 2 are used
				// as they were found.
				if (_populationGraphSeries != null && _populationGraphSeries.Length > 0 && _populationGraphSeries[0] != null)
				{
					_populationGraphSeries[0].SetActive(true);
					_populationGraphSeries[1].SetActive(false);
					_populationGraphSeries[2].SetActive(false);

					WMG_Series series = _populationGraphSeries[0].GetComponent<WMG_Series>();
					series.pointValues.Clear();

					StockValues(series, valueList_citizens, _height_axis);
				}
			}
			else if (_statisticCategory == "growth_rate")
			{
				// The growth view needs both migration series, and each one is padded if it has at
				// most one entry.
				if (data["normal"].Count() <= 1)
				{
					data["normal"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				if (data["syndicate"].Count() <= 1)
				{
					data["syndicate"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				List<double> valueList_normal = new List<double>();
				AotSafe.ForEach(data["normal"], (JProperty entry) =>
				{
					valueList_normal.Add(double.Parse(entry.Value.ToString()));
				});


				List<double> valueList_syndicate = new List<double>();
				AotSafe.ForEach(data["syndicate"], (JProperty entry) =>
				{
					valueList_syndicate.Add(double.Parse(entry.Value.ToString()));
				});

				// The axis spans the lower minimum and the higher maximum of both series, so they
				// share one scale.
				double _min_value = valueList_normal.Min();
				if (_min_value > valueList_syndicate.Min())
				{
					_min_value = valueList_syndicate.Min();
				}

				double _max_value = valueList_normal.Max();
				if (_max_value < valueList_syndicate.Max())
				{
					_max_value = valueList_syndicate.Max();
				}

				if (_min_value == _max_value)
				{
					_min_value = 0;
				}

				float sml_interval = FindInterval((_max_value - _min_value), _graph_script);

				int intervalStep = Mathf.Max(1, (int)Mathf.Floor(sml_interval));

				double _growth_min = Mathf.Floor((float)_min_value / intervalStep) * intervalStep;
				double _growth_max = Mathf.Ceil((float)_max_value / intervalStep) * intervalStep;

				_graph_script.yAxisMinValue = (float)_growth_min;
				_graph_script.yAxisMaxValue = (float)_growth_max;
				_graph_script.yAxisNumTicks = (int)(_growth_max - _growth_min) / intervalStep;

				if (_populationGraphSeries != null && _populationGraphSeries.Length > 0 && _populationGraphSeries[0] != null)
				{
					// Citizens series off and both migration series on; each one is loaded with
					// its own list.
					_populationGraphSeries[0].SetActive(false);
					_populationGraphSeries[1].SetActive(true);
					_populationGraphSeries[2].SetActive(true);

					WMG_Series series = _populationGraphSeries[1].GetComponent<WMG_Series>();
					series.pointValues.Clear();

					StockValues(series, valueList_normal, _height_axis);

					WMG_Series series_syn = _populationGraphSeries[2].GetComponent<WMG_Series>();
					series_syn.pointValues.Clear();

					StockValues(series_syn, valueList_syndicate, _height_axis);
				}
			}
		}
		else
		if (gameObject.name == "GUIWindow_statistics_energy")
		{
			// Energy comparison draws in and out over one shared range.
			if (_statisticCategory == "comparison")
			{
				if (data["in"].Count() <= 1)
				{
					data["in"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				if (data["out"].Count() <= 1)
				{
					data["out"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				List<double> valueList_in = new List<double>();
				AotSafe.ForEach(data["in"], (JProperty entry) =>
				{
					valueList_in.Add(double.Parse(entry.Value.ToString()));
				});

				List<double> valueList_out = new List<double>();
				AotSafe.ForEach(data["out"], (JProperty entry) =>
				{
					valueList_out.Add(double.Parse(entry.Value.ToString()));
				});

				double _min_value = valueList_in.Min();
				if (_min_value > valueList_out.Min())
				{
					_min_value = valueList_out.Min();
				}

				double _max_value = valueList_in.Max();
				if (_max_value < valueList_out.Max())
				{
					_max_value = valueList_out.Max();
				}

				if (_min_value == _max_value)
				{
					_min_value = 0;
				}

				float sml_interval = FindInterval((_max_value - _min_value), _graph_script);

				// Here a step below 1 becomes 1000, not 1 as in the other categories.
				int intervalStep = (int)(Mathf.Floor(sml_interval));
				if (intervalStep == 0)
				{
					// default value 
					intervalStep = 1000;
				}

				double _growth_min = Mathf.Floor((float)_min_value / intervalStep) * intervalStep;
				double _growth_max = Mathf.Ceil((float)_max_value / intervalStep) * intervalStep;

				_graph_script.yAxisMinValue = (float)_growth_min;
				_graph_script.yAxisMaxValue = (float)_growth_max;

				if (intervalStep == 0)
				{
					_graph_script.yAxisNumTicks = 1;
				}
				else
				{
					_graph_script.yAxisNumTicks = (int)(_growth_max - _growth_min) / intervalStep;
				}

				if (_energyGraphSeries != null && _energyGraphSeries.Length > 0 && _energyGraphSeries[0] != null)
				{
					// Only the in and out series are shown.
					_energyGraphSeries[0].SetActive(true);
					_energyGraphSeries[1].SetActive(true);
					_energyGraphSeries[2].SetActive(false);
					_energyGraphSeries[3].SetActive(false);
					_energyGraphSeries[4].SetActive(false);
					_energyGraphSeries[5].SetActive(false);
					_energyGraphSeries[6].SetActive(false);
					_energyGraphSeries[7].SetActive(false);
					_energyGraphSeries[8].SetActive(false);
					_energyGraphSeries[9].SetActive(false);
					_energyGraphSeries[10].SetActive(false);
					_energyGraphSeries[11].SetActive(false);

					WMG_Series series_in = _energyGraphSeries[0].GetComponent<WMG_Series>();
					series_in.pointValues.Clear();

					StockValues(series_in, valueList_in, _height_axis);

					WMG_Series series_out = _energyGraphSeries[1].GetComponent<WMG_Series>();
					series_out.pointValues.Clear();

					StockValues(series_out, valueList_out, _height_axis);
				}
			}
			else
			if (_statisticCategory == "production")
			{
				// Production uses seven sources, and each one is padded if it has at most one
				// entry.
				if (data["eu_h_coal"].Count() <= 1)
				{
					data["eu_h_coal"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				if (data["eu_h_gas"].Count() <= 1)
				{
					data["eu_h_gas"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				if (data["eu_h_water"].Count() <= 1)
				{
					data["eu_h_water"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				if (data["eu_h_wind"].Count() <= 1)
				{
					data["eu_h_wind"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				if (data["eu_h_sun"].Count() <= 1)
				{
					data["eu_h_sun"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				if (data["eu_h_bio"].Count() <= 1)
				{
					data["eu_h_bio"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				if (data["trade_in"].Count() <= 1)
				{
					data["trade_in"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				// Each list adds the previous list's value at the same index, so every series is
				// the top edge of its band. Example: coal 10, gas 5 and water 3 give 10, 15 and
				// 18.
				List<double> valueList_eu_h_coal = new List<double>();
				AotSafe.ForEach(data["eu_h_coal"], (JProperty entry) =>
				{
					valueList_eu_h_coal.Add(double.Parse(entry.Value.ToString()));
				});

				List<double> valueList_eu_h_gas = new List<double>();
				// i is captured by the lambdas and reset before each list. A later source must not
				// have more entries than the list it builds on.
				int i = 0;
				AotSafe.ForEach(data["eu_h_gas"], (JProperty entry) =>
				{
					valueList_eu_h_gas.Add(double.Parse(entry.Value.ToString()) + valueList_eu_h_coal[i]);
					i += 1;
				});

				List<double> valueList_eu_h_water = new List<double>();
				i = 0;
				AotSafe.ForEach(data["eu_h_water"], (JProperty entry) =>
				{
					valueList_eu_h_water.Add(double.Parse(entry.Value.ToString()) + valueList_eu_h_gas[i]);
					i += 1;
				});

				List<double> valueList_eu_h_wind = new List<double>();
				i = 0;
				AotSafe.ForEach(data["eu_h_wind"], (JProperty entry) =>
				{
					valueList_eu_h_wind.Add(double.Parse(entry.Value.ToString()) + valueList_eu_h_water[i]);
					i += 1;
				});

				List<double> valueList_eu_h_sun = new List<double>();
				i = 0;
				AotSafe.ForEach(data["eu_h_sun"], (JProperty entry) =>
				{
					valueList_eu_h_sun.Add(double.Parse(entry.Value.ToString()) + valueList_eu_h_wind[i]);
					i += 1;
				});

				List<double> valueList_eu_h_bio = new List<double>();
				i = 0;
				AotSafe.ForEach(data["eu_h_bio"], (JProperty entry) =>
				{
					valueList_eu_h_bio.Add(double.Parse(entry.Value.ToString()) + valueList_eu_h_sun[i]);
					i += 1;
				});

				List<double> valueList_trade_in = new List<double>();
				i = 0;
				AotSafe.ForEach(data["trade_in"], (JProperty entry) =>
				{
					double val = double.Parse(entry.Value.ToString()) + valueList_eu_h_bio[i];
					valueList_trade_in.Add(val);
					i += 1;
				});

				// The stacked top band, trade in, supplies the maximum, and the axis starts at 0.
				double _max_value = valueList_trade_in.Max();

				float sml_interval = FindInterval(_max_value, _graph_script);

				int intervalStep = Mathf.Max(1, (int)Mathf.Floor(sml_interval));

				double _growth_min = 0;
				double _growth_max = Mathf.Ceil((float)_max_value / intervalStep) * intervalStep;

				_graph_script.yAxisMinValue = (float)_growth_min;
				_graph_script.yAxisMaxValue = (float)_growth_max;
				_graph_script.yAxisNumTicks = (int)(_growth_max - _growth_min) / intervalStep;

				if (_energyGraphSeries != null && _energyGraphSeries.Length > 0 && _energyGraphSeries[0] != null)
				{
					_energyGraphSeries[0].SetActive(false);
					_energyGraphSeries[1].SetActive(false);
					// Series 2–8 are the production bands, drawn from coal upwards.
					_energyGraphSeries[2].SetActive(true);
					_energyGraphSeries[3].SetActive(true);
					_energyGraphSeries[4].SetActive(true);
					_energyGraphSeries[5].SetActive(true);
					_energyGraphSeries[6].SetActive(true);
					_energyGraphSeries[7].SetActive(true);
					_energyGraphSeries[8].SetActive(true);
					_energyGraphSeries[9].SetActive(false);
					_energyGraphSeries[10].SetActive(false);
					_energyGraphSeries[11].SetActive(false);

					WMG_Series series_coal = _energyGraphSeries[2].GetComponent<WMG_Series>();
					series_coal.pointValues.Clear();

					StockValues(series_coal, valueList_eu_h_coal, _height_axis);

					WMG_Series series_gas = _energyGraphSeries[3].GetComponent<WMG_Series>();
					series_gas.pointValues.Clear();

					StockValues(series_gas, valueList_eu_h_gas, _height_axis);

					WMG_Series series_water = _energyGraphSeries[4].GetComponent<WMG_Series>();
					series_water.pointValues.Clear();

					StockValues(series_water, valueList_eu_h_water, _height_axis);

					WMG_Series series_wind = _energyGraphSeries[5].GetComponent<WMG_Series>();
					series_wind.pointValues.Clear();

					StockValues(series_wind, valueList_eu_h_wind, _height_axis);

					WMG_Series series_sun = _energyGraphSeries[6].GetComponent<WMG_Series>();
					series_sun.pointValues.Clear();

					StockValues(series_sun, valueList_eu_h_sun, _height_axis);

					WMG_Series series_bio = _energyGraphSeries[7].GetComponent<WMG_Series>();
					series_bio.pointValues.Clear();

					StockValues(series_bio, valueList_eu_h_bio, _height_axis);

					WMG_Series series_trade = _energyGraphSeries[8].GetComponent<WMG_Series>();
					series_trade.pointValues.Clear();

					StockValues(series_trade, valueList_trade_in, _height_axis);
				}
			}
			else
			if (_statisticCategory == "consumption")
			{
				// Consumption stacks citizens' consumption on top of trade out.
				if (data["trade_out"].Count() <= 1)
				{
					data["trade_out"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				if (data["citizens_consumption"].Count() <= 1)
				{
					data["citizens_consumption"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				List<double> valueList_trade_out = new List<double>();
				AotSafe.ForEach(data["trade_out"], (JProperty entry) =>
				{
					double val = double.Parse(entry.Value.ToString());
					valueList_trade_out.Add(val);
				});

				List<double> valueList_citizens_consumption = new List<double>();
				int i = 0;
				AotSafe.ForEach(data["citizens_consumption"], (JProperty entry) =>
				{
					double val = valueList_trade_out[i] + double.Parse(entry.Value.ToString());
					valueList_citizens_consumption.Add(val);
					i += 1;
				});

				// The maximum of the stacked top sets the axis, which starts at 0.
				double _max_value = valueList_citizens_consumption.Max();

				float sml_interval = FindInterval(_max_value, _graph_script);

				int intervalStep = Mathf.Max(1, (int)Mathf.Floor(sml_interval));

				double _growth_min = 0;
				double _growth_max = Mathf.Ceil((float)_max_value / intervalStep) * intervalStep;

				_graph_script.yAxisMinValue = (float)_growth_min;
				_graph_script.yAxisMaxValue = (float)_growth_max;
				_graph_script.yAxisNumTicks = (int)(_growth_max - _growth_min) / intervalStep;

				if (_energyGraphSeries != null && _energyGraphSeries.Length > 0 && _energyGraphSeries[0] != null)
				{
					_energyGraphSeries[0].SetActive(false);
					_energyGraphSeries[1].SetActive(false);
					_energyGraphSeries[2].SetActive(false);
					_energyGraphSeries[3].SetActive(false);
					_energyGraphSeries[4].SetActive(false);
					_energyGraphSeries[5].SetActive(false);
					_energyGraphSeries[6].SetActive(false);
					_energyGraphSeries[7].SetActive(false);
					_energyGraphSeries[8].SetActive(false);
					_energyGraphSeries[9].SetActive(true);
					_energyGraphSeries[10].SetActive(true);
					_energyGraphSeries[11].SetActive(false);

					WMG_Series series_trade = _energyGraphSeries[9].GetComponent<WMG_Series>();
					series_trade.pointValues.Clear();

					StockValues(series_trade, valueList_trade_out, _height_axis);

					WMG_Series series_consumption = _energyGraphSeries[10].GetComponent<WMG_Series>();
					series_consumption.pointValues.Clear();

					StockValues(series_consumption, valueList_citizens_consumption, _height_axis);
				}
			}
			else
			if (_statisticCategory == "supply")
			{
				// Supply draws the single total series from the stability history, using its own
				// minimum and maximum.
				if (data["total"].Count() <= 1)
				{
					data["total"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				List<double> valueList_total = new List<double>();
				AotSafe.ForEach(data["total"], (JProperty entry) =>
				{
					valueList_total.Add(double.Parse(entry.Value.ToString()));
				});

				double _min_value = valueList_total.Min();
				double _max_value = valueList_total.Max();

				if (_min_value == _max_value)
				{
					_min_value = 0;
				}

				float sml_interval = FindInterval((_max_value - _min_value), _graph_script);

				int intervalStep = Mathf.Max(1, (int)Mathf.Floor(sml_interval));

				double _growth_min = Mathf.Floor((float)_min_value / intervalStep) * intervalStep;
				double _growth_max = Mathf.Ceil((float)_max_value / intervalStep) * intervalStep;

				_graph_script.yAxisMinValue = (float)_growth_min;
				_graph_script.yAxisMaxValue = (float)_growth_max;
				_graph_script.yAxisNumTicks = (int)(_growth_max - _growth_min) / intervalStep;

				if (_energyGraphSeries != null && _energyGraphSeries.Length > 0 && _energyGraphSeries[0] != null)
				{
					_energyGraphSeries[0].SetActive(false);
					_energyGraphSeries[1].SetActive(false);
					_energyGraphSeries[2].SetActive(false);
					_energyGraphSeries[3].SetActive(false);
					_energyGraphSeries[4].SetActive(false);
					_energyGraphSeries[5].SetActive(false);
					_energyGraphSeries[6].SetActive(false);
					_energyGraphSeries[7].SetActive(false);
					_energyGraphSeries[8].SetActive(false);
					_energyGraphSeries[9].SetActive(false);
					_energyGraphSeries[10].SetActive(false);
					_energyGraphSeries[11].SetActive(true);

					WMG_Series series = _energyGraphSeries[11].GetComponent<WMG_Series>();
					series.pointValues.Clear();

					StockValues(series, valueList_total, _height_axis);
				}
			}			
		}
		else
		if (gameObject.name == "GUIWindow_statistics_finance")
		{
			if (_statisticCategory == "comparison")
			{
				// Finance comparison draws in and out over one shared range.
				if (data["in"].Count() <= 1)
				{
					data["in"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				if (data["out"].Count() <= 1)
				{
					data["out"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				List<double> valueList_in = new List<double>();
				AotSafe.ForEach(data["in"], (JProperty entry) =>
				{
					double val = double.Parse(entry.Value.ToString());
					valueList_in.Add(val);
				});

				List<double> valueList_out = new List<double>();
				AotSafe.ForEach(data["out"], (JProperty entry) =>
				{
					// Outgoing values are negated before plotting, so a stored -300 is drawn as
					// 300.
					double val = double.Parse(entry.Value.ToString()) * -1;
					valueList_out.Add(val);
				});

				double _min_value = valueList_in.Min();
				if (_min_value > valueList_out.Min())
				{
					_min_value = valueList_out.Min();
				}

				double _max_value = valueList_in.Max();
				if (_max_value < valueList_out.Max())
				{
					_max_value = valueList_out.Max();
				}

				if (_min_value == _max_value)
				{
					_min_value = 0;
				}

				float sml_interval = FindInterval((_max_value - _min_value), _graph_script);

				// As in the energy comparison, a step below 1 becomes 1000.
				int intervalStep = (int)(Mathf.Floor(sml_interval));

				if (intervalStep == 0)
				{
					// default value 
					intervalStep = 1000;
				}

				double _growth_min = Mathf.Floor((float)_min_value / intervalStep) * intervalStep;
				double _growth_max = Mathf.Ceil((float)_max_value / intervalStep) * intervalStep;

				_graph_script.yAxisMinValue = (float)_growth_min;
				_graph_script.yAxisMaxValue = (float)_growth_max;
				_graph_script.yAxisNumTicks = (int)(_growth_max - _growth_min) / intervalStep;

				if (_financeGraphSeries != null && _financeGraphSeries.Length > 0 && _financeGraphSeries[0] != null)
				{
					_financeGraphSeries[0].SetActive(true);
					_financeGraphSeries[1].SetActive(true);
					_financeGraphSeries[2].SetActive(false);
					_financeGraphSeries[3].SetActive(false);
					_financeGraphSeries[4].SetActive(false);
					_financeGraphSeries[5].SetActive(false);
					_financeGraphSeries[6].SetActive(false);
					_financeGraphSeries[7].SetActive(false);
					_financeGraphSeries[8].SetActive(false);

					WMG_Series series_in = _financeGraphSeries[0].GetComponent<WMG_Series>();
					series_in.pointValues.Clear();

					StockValues(series_in, valueList_in, _height_axis);

					WMG_Series series_out = _financeGraphSeries[1].GetComponent<WMG_Series>();
					series_out.pointValues.Clear();

					StockValues(series_out, valueList_out, _height_axis);
				}
			}
			else
			if (_statisticCategory == "revenue")
			{
				// Revenue stacks citizen income on top of trade income.
				if (data["in_trades"].Count() <= 1)
				{
					data["in_trades"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				if (data["in_citizens"].Count() <= 1)
				{
					data["in_citizens"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				List<double> valueList_in_trades = new List<double>();
				AotSafe.ForEach(data["in_trades"], (JProperty entry) =>
				{
					double val = double.Parse(entry.Value.ToString());
					valueList_in_trades.Add(val);
				});

				List<double> valueList_in_citizens = new List<double>();
				int i = 0;
				AotSafe.ForEach(data["in_citizens"], (JProperty entry) =>
				{
					double val = double.Parse(entry.Value.ToString()) + valueList_in_trades[i];
					valueList_in_citizens.Add(val);
					i += 1;
				});

				// The stacked top supplies the maximum, and the axis starts at 0.
				double _max_value = valueList_in_citizens.Max();

				float sml_interval = FindInterval(_max_value, _graph_script);

				int intervalStep = Mathf.Max(1, (int)Mathf.Floor(sml_interval));

				double _growth_min = 0;
				double _growth_max = Mathf.Ceil((float)_max_value / intervalStep) * intervalStep;

				_graph_script.yAxisMinValue = (float)_growth_min;
				_graph_script.yAxisMaxValue = (float)_growth_max;
				_graph_script.yAxisNumTicks = (int)(_growth_max - _growth_min) / intervalStep;

				if (_financeGraphSeries != null && _financeGraphSeries.Length > 0 && _financeGraphSeries[0] != null)
				{
					_financeGraphSeries[0].SetActive(false);
					_financeGraphSeries[1].SetActive(false);
					_financeGraphSeries[2].SetActive(true);
					_financeGraphSeries[3].SetActive(true);
					_financeGraphSeries[4].SetActive(false);
					_financeGraphSeries[5].SetActive(false);
					_financeGraphSeries[6].SetActive(false);
					_financeGraphSeries[7].SetActive(false);
					_financeGraphSeries[8].SetActive(false);

					WMG_Series series_trades = _financeGraphSeries[2].GetComponent<WMG_Series>();
					series_trades.pointValues.Clear();

					StockValues(series_trades, valueList_in_trades, _height_axis);

					WMG_Series series_citizens = _financeGraphSeries[3].GetComponent<WMG_Series>();
					series_citizens.pointValues.Clear();

					StockValues(series_citizens, valueList_in_citizens, _height_axis);
				}
			}
			else
			if (_statisticCategory == "expenditure")
			{
				// Expenditure negates all three costs and stacks them: running cost first,
				// development on top of it, then trades on both. Example: -200, -50 and -30 give
				// 200, 250 and 280.
				if (data["out_running_cost"].Count() <= 1)
				{
					data["out_running_cost"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				if (data["out_development"].Count() <= 1)
				{
					data["out_development"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				if (data["out_trades"].Count() <= 1)
				{
					data["out_trades"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				List<double> valueList_out_running_cost = new List<double>();
				AotSafe.ForEach(data["out_running_cost"], (JProperty entry) =>
				{
					double val = (double.Parse(entry.Value.ToString()) * -1);

					valueList_out_running_cost.Add(val);
				});


				List<double> valueList_out_development = new List<double>();
				int i = 0;
				AotSafe.ForEach(data["out_development"], (JProperty entry) =>
				{
					double val = valueList_out_running_cost[i] + (double.Parse(entry.Value.ToString()) * -1);

					valueList_out_development.Add(val);
					i += 1;
				});

				List<double> valueList_out_trades = new List<double>();
				i = 0;
				AotSafe.ForEach(data["out_trades"], (JProperty entry) =>
				{
					double val = valueList_out_development[i] + (double.Parse(entry.Value.ToString()) * -1);

					valueList_out_trades.Add(val);
					i += 1;
				});

				// The last stacked list supplies the maximum, and the axis starts at 0.
				double _max_value = valueList_out_trades.Max();

				float sml_interval = FindInterval(_max_value, _graph_script);

				int intervalStep = Mathf.Max(1, (int)Mathf.Floor(sml_interval));

				double _growth_min = 0;
				double _growth_max = Mathf.Ceil((float)_max_value / intervalStep) * intervalStep;

				_graph_script.yAxisMinValue = (float)_growth_min;
				_graph_script.yAxisMaxValue = (float)_growth_max;
				_graph_script.yAxisNumTicks = (int)(_growth_max - _growth_min) / intervalStep;

				if (_financeGraphSeries != null && _financeGraphSeries.Length > 0 && _financeGraphSeries[0] != null)
				{
					_financeGraphSeries[0].SetActive(false);
					_financeGraphSeries[1].SetActive(false);
					_financeGraphSeries[2].SetActive(false);
					_financeGraphSeries[3].SetActive(false);
					_financeGraphSeries[4].SetActive(true);
					_financeGraphSeries[5].SetActive(true);
					_financeGraphSeries[6].SetActive(true);
					_financeGraphSeries[7].SetActive(false);
					_financeGraphSeries[8].SetActive(false);

					WMG_Series series_running_cost = _financeGraphSeries[4].GetComponent<WMG_Series>();
					series_running_cost.pointValues.Clear();

					StockValues(series_running_cost, valueList_out_running_cost, _height_axis);

					WMG_Series series_development = _financeGraphSeries[5].GetComponent<WMG_Series>();
					series_development.pointValues.Clear();

					StockValues(series_development, valueList_out_development, _height_axis);

					WMG_Series series_trades = _financeGraphSeries[6].GetComponent<WMG_Series>();
					series_trades.pointValues.Clear();

					StockValues(series_trades, valueList_out_trades, _height_axis);
				}
			}
			else
			if (_statisticCategory == "account")
			{
				// Account draws the single credits series, using its own minimum and maximum.
				if (data["credits"].Count() <= 1)
				{
					data["credits"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				List<double> valueList_credits = new List<double>();
				AotSafe.ForEach(data["credits"], (JProperty entry) =>
				{
					double val = double.Parse(entry.Value.ToString());
					valueList_credits.Add(val);
				});

				double _min_value = valueList_credits.Min();

				double _max_value =valueList_credits.Max();

				if (_min_value == _max_value)
				{
					_min_value = 0;
				}

				float sml_interval = FindInterval((_max_value - _min_value), _graph_script);

				int intervalStep = Mathf.Max(1, (int)Mathf.Floor(sml_interval));

				double _growth_min = Mathf.Floor((float)_min_value / intervalStep) * intervalStep;
				double _growth_max = Mathf.Ceil((float)_max_value / intervalStep) * intervalStep;

				_graph_script.yAxisMinValue = (float)_growth_min;
				_graph_script.yAxisMaxValue = (float)_growth_max;
				_graph_script.yAxisNumTicks = (int)(_growth_max - _growth_min) / intervalStep;

				if (_financeGraphSeries != null && _financeGraphSeries.Length > 0 && _financeGraphSeries[0] != null)
				{
					_financeGraphSeries[0].SetActive(false);
					_financeGraphSeries[1].SetActive(false);
					_financeGraphSeries[2].SetActive(false);
					_financeGraphSeries[3].SetActive(false);
					_financeGraphSeries[4].SetActive(false);
					_financeGraphSeries[5].SetActive(false);
					_financeGraphSeries[6].SetActive(false);
					_financeGraphSeries[7].SetActive(true);
					_financeGraphSeries[8].SetActive(false);

					WMG_Series series_credits = _financeGraphSeries[7].GetComponent<WMG_Series>();
					series_credits.pointValues.Clear();

					StockValues(series_credits, valueList_credits, _height_axis);
				}
			}
			else 
			if (_statisticCategory == "account_balance")
			{
				// Account balance draws the single balance series, using its own minimum and
				// maximum.
				if (data["balance"].Count() <= 1)
				{
					data["balance"] = JToken.Parse("{\"0\" : \"10\"}");
				}

				List<double> valueList_balance = new List<double>();
				AotSafe.ForEach(data["balance"], (JProperty entry) =>
				{
					double val = double.Parse(entry.Value.ToString());
					valueList_balance.Add(val);     
				});

				double _min_value = valueList_balance.Min();

				double _max_value = valueList_balance.Max();

				if (_min_value == _max_value)
				{
					_min_value = 0;
				}

				float sml_interval = FindInterval((_max_value - _min_value), _graph_script);

				int intervalStep = Mathf.Max(1, (int)Mathf.Floor(sml_interval));

				double _growth_min = Mathf.Floor((float)_min_value / intervalStep) * intervalStep;
				double _growth_max = Mathf.Ceil((float)_max_value / intervalStep) * intervalStep;

				_graph_script.yAxisMinValue = (float)_growth_min;
				_graph_script.yAxisMaxValue = (float)_growth_max;
				_graph_script.yAxisNumTicks = (int)(_growth_max - _growth_min) / intervalStep;

				if (_financeGraphSeries != null && _financeGraphSeries.Length > 0 && _financeGraphSeries[0] != null)
				{
					_financeGraphSeries[0].SetActive(false);
					_financeGraphSeries[1].SetActive(false);
					_financeGraphSeries[2].SetActive(false);
					_financeGraphSeries[3].SetActive(false);
					_financeGraphSeries[4].SetActive(false);
					_financeGraphSeries[5].SetActive(false);
					_financeGraphSeries[6].SetActive(false);
					_financeGraphSeries[7].SetActive(false);
					_financeGraphSeries[8].SetActive(true);

					WMG_Series series_balance = _financeGraphSeries[8].GetComponent<WMG_Series>();
					series_balance.pointValues.Clear();

					StockValues(series_balance, valueList_balance, _height_axis);
				}
			}
		}

		_uiPanel.SetDirty();

		// Hides the loading object that HandleGraph showed.
		gameObject.transform.Find("_loading").gameObject.SetActive(false);
	}


	/// <summary>
	/// Stocks the graph values in array list.
	/// </summary>
	/// <param name="series">Series.</param>
	/// <param name="valueList">Value list.</param>
	/// <param name="nodeNumber">Node number.</param>
	private void StockValues(WMG_Series series, List<double> valueList, int nodeNumber)
	{
		// Clears again, so the series holds only the points added below. Every point has x 0 and
		// the value as y.
		series.pointValues.Clear();

		double c = valueList.Count;
		for (int i = 0; i < c; i++)
		{
			// Short lists are padded at the front with copies of the first value up to nodeNumber.
			// Example: nodeNumber 20 with 5 values adds 15 copies of valueList[0] and then the 5
			// values, 20 points in all. Lists of nodeNumber or more are added whole, and an empty
			// list adds nothing.
			if (i == 0 && c < nodeNumber)
			{
				for (int j = 1; j <= (nodeNumber - c); j++)
				{
					series.pointValues.Add(new Vector2(0, (float)valueList[0]));
				}
			}
			series.pointValues.Add(new Vector2(0, (float)valueList[i]));
		}
	}


	/// <summary>
	/// Picks a round step of 1, 2, 2.5, 5 or 10 times a power of ten for a span, aiming at about
	/// 0.3 × √yAxisLength ticks. Example: a yAxisLength of 400 allows 6 ticks, and a span of 860
	/// gives 143.3 per tick, which is 1.433 × 100, so the step is 100. Callers floor the result to
	/// an int.
	/// </summary>
	private float FindInterval(double diff, WMG_Axis_Graph graphScript)
	{
		float maxTicks = 0.3f * Mathf.Sqrt(graphScript.yAxisLength);
		float s0 = (float)diff / maxTicks;

		// Take the 10log and scale the value into the range 1..10
		float invlog = -Mathf.Floor(Mathf.Log(s0)/ Mathf.Log(10));
		// mult is the power of ten at or below s0, so num falls in the range 1 to 10.
		float mult = Mathf.Pow(10,-invlog); 
		float num = s0 / mult;

		// Chart as 1-2-5-10 
		float stickNum;
		if(num<1.5f) {
		   stickNum = 1;
		}
		else if (num<3) { 
		   stickNum = 2;
		   // Values between 2.25 and 3 use 2.5 instead of 2.
		   if (num>2.25f) {
		      stickNum = 2.5f;
		      invlog +=1;
		    }
		}
		else if (num<7.5f) { 
		   stickNum = 5;
		}
		else {
		   stickNum = 10;
		 }

		// For a span of 0, log of 0 makes mult 0 and num NaN, so every comparison fails. stickNum
		// then becomes 10 × 0 = 0, and the default below turns it into 1.
		stickNum *= mult;

		// Defaults for numticks==0
		if (stickNum==0) stickNum = 1;

		return stickNum;
	}


	/// <summary>
	/// Coroutine that reads the series' node positions after half a second and builds a strip whose
	/// bottom edge lies at the X axis height.
	/// </summary>
	private IEnumerator CreateGraphSurfaceMesh(WMG_Series series, GameObject XAxis, GameObject surfaceObject)
	{
		// Node positions are read only after this wait.
		yield return new WaitForSeconds(0.5f);

		// GetComponentsInChildren includes nodeParent itself at index 0, so the loop starts at 1.
		Transform[] children = series.GetComponent<Transform>().FindChild("nodeParent").GetComponentsInChildren<Transform>();

		// Holds two points per node, 2 × (n - 1) for n transforms.
		Vector3[] points = new Vector3[((children.Length) * 2 - 2)];

		int x = 0;
		for (int j = 1; j < children.Length; j++)
		{
			// Each pair is the top point at the node, then the bottom point at the same x with the
			// X axis y and z, both relative to surfaceObject.
			points[x] = children[j].position - surfaceObject.transform.position;
			points[x + 1] = new Vector3(children[j].position.x, XAxis.transform.position.y, XAxis.transform.position.z) - surfaceObject.transform.position;
			x += 2;
		}

		CreateGraphSurfaceMesh(points, surfaceObject);
	}


	/// <summary>
	/// Builds the same strip, but each bottom point is the node at the same index in
	/// bottomEdgeSeries, which needs at least as many nodes.
	/// </summary>
	private IEnumerator CreateGraphSurfaceMesh(WMG_Series series, WMG_Series bottomEdgeSeries , GameObject surfaceObject)
	{
		yield return new WaitForSeconds(0.5f);

		Transform[] children = series.GetComponent<Transform>().FindChild("nodeParent").GetComponentsInChildren<Transform>();

		Transform[] bottomEdgeChildren = bottomEdgeSeries.GetComponent<Transform>().FindChild("nodeParent").GetComponentsInChildren<Transform>();

		Vector3[] points = new Vector3[((children.Length) * 2 - 2)];

		int x = 0;
		for (int j = 1; j < children.Length; j++)
		{
			points[x] = children[j].position - surfaceObject.transform.position;

			points[x + 1] = bottomEdgeChildren[j].position - surfaceObject.transform.position;
			x += 2;
		}

		CreateGraphSurfaceMesh(points, surfaceObject);
	}


	/// <summary>
	/// Turns top/bottom point pairs into a triangle-strip mesh on the first MeshFilter under
	/// surfaceObject. Each pair after the first adds one quad of two triangles: 4 points give 6
	/// indices, and 2k points give 6(k - 1).
	/// </summary>
	private void CreateGraphSurfaceMesh(Vector3[] points, GameObject surfaceObject)
	{
		int triCount = ((points.Length - 4) * 3) + 6;

		int[] tris = new int[triCount];

		int x = 0;
		// For the quad ending at j, the triangles are (j-3, j-2, j-1) and (j-1, j-2, j).
		for (int j = 3; j < points.Length; j = j+2)
		{
			tris[x] = j - 3;
			tris[x + 1] = j - 2;
			tris[x + 2] = j - 1;
			tris[x + 3] = j - 1;
			tris[x + 4] = j - 2;
			tris[x + 5] = j;
			x += 6;
		}

		Vector2[] uvs = new Vector2[points.Length];

		// UV corners are set four vertices at a time; vertices after the last full group of four
		// keep (0, 0).
		for (int j = 3; j < uvs.Length; j = j + 4)
		{
			uvs[j - 3] = new Vector2(0, 0);
			uvs[j - 2] = new Vector2(0, 1);
			uvs[j - 1] = new Vector2(1, 0);
			uvs[j] = new Vector2(1, 1);
		}

		Vector3[] normals = new Vector3[points.Length];
		// All normals point along +z.
		for (int i = 0; i < normals.Length; i++)
		{
			normals[i] = Vector3.forward;
		}

		var mesh = surfaceObject.GetComponentInChildren<MeshFilter>().mesh;
		// Cleared before the new arrays are assigned, so old triangle indices never refer past the
		// new vertex count.
		mesh.Clear();

		// The mesh name carries the current time range.
		mesh.name = "SurfaceMesh_" + _timeRange;

		mesh.vertices = points;
		mesh.uv = uvs;
		mesh.triangles = tris;
		mesh.normals = normals;

		_uiPanel.SetDirty();
	}
}
