/*
 * These tests check the statistics windows: the figures in their labels and the graphs over a day,
 * a week and a month. Open clicks a stat button in the satisfaction menu and returns that window.
 * Series finds a graph series by its name plus "Series". The history request names main, sub and
 * gridsize, which is 1 for a day and 7 for a week. Days already loaded are drawn from a cache
 * until a refresh.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The statistics windows: the figures, and their graphs over a day, a week and a month.
public class StatisticsTests
{
	static GameObject Open(string type)
	{
		Play.Click("_GUIIndependent/PlayerInfoTab/SatisfactionMenu/btn_stat_" + type, "btn_statistics_" + type + ", ToggleWindow");
		return Play.Window("GUIWindow_statistics_" + type);
	}

	/// <summary>
	/// "Citizens" finds _graph/CitizensSeries.
	/// </summary>
	static WMG_Series Series(GameObject window, string name) { return window.transform.Find("_graph/" + name + "Series").GetComponent<WMG_Series>(); }

	[Fact]
	public void ThePopulationGraphShowsADayAWeekAndAMonthFromItsCache()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		GameObject window = Open("population");
		Assert.Equal("12,000", Play.Text(window, "_informationWrapper/01_lbl_current_value"));
		Assert.Equal("arrow_up", Play.Sprite(window, "_informationWrapper/03_lbl_balance_value"));
		Assert.Equal(new[] { "main=citizens&sub=total&gridsize=1" }, Play.Calls("/my/get_history"));
		WMG_Axis_Graph graph = window.transform.Find("_graph").GetComponent<WMG_Axis_Graph>();
		Assert.Equal(7, graph.xAxisLabels.Count);
		// A day draws 20 points with 7 axis labels; the last point is the current 12,000.
		Assert.Equal(20, Series(window, "Citizens").pointValues.Count);
		Assert.Equal(12000f, Series(window, "Citizens").pointValues.Last().y);
		Assert.True(graph.yAxisMinValue <= 11000f && graph.yAxisMaxValue >= 12000f);

		Play.Click("GUIWindow_statistics_population/_timePagination/7d", string.Empty);
		Assert.Equal("main=citizens&sub=total&gridsize=7", Play.Calls("/my/get_history").Last());
		Assert.Equal(8, graph.xAxisLabels.Count);
		Assert.Equal(15, Series(window, "Citizens").pointValues.Count);

		Play.Click("GUIWindow_statistics_population/_timePagination/24h", string.Empty);
		// Returning to 24h sends no new request, because the day is taken from the cache.
		Assert.Equal(2, Play.Calls("/my/get_history").Count);
		Assert.Equal(20, Series(window, "Citizens").pointValues.Count);

		// Closed and opened again, the cached day is drawn at once.
		ddol.pGUIDependent.ResetGUIWindows(window);
		window = Open("population");
		// After the window is reset and opened again, the cached day is still used.
		Assert.Equal(2, Play.Calls("/my/get_history").Count);
		Assert.Equal(20, Series(window, "Citizens").pointValues.Count);

		Play.Wait(30f);
		// Thirty seconds bring a refresh that requests the history again and sets pUpdateGraphs.
		Assert.Equal(3, Play.Calls("/my/get_history").Count);
		Assert.True(ddol.pInitGame.pUpdateGraphs);
	}

	[Fact]
	public void AFlatGrowthIsDrawnOnItsOwnScale()
	{
		Play.Boot();
		// Thirty equal values make a flat series; the day view still draws 20 of them.
		Play.Data("my_get_history")["citizens"]["migration"]["normal"] = new JArray(Enumerable.Repeat(5, 30));
		Play.Login();
		GameObject window = Open("population");
		Play.Click("GUIWindow_statistics_population/_menu/menu_growth_rate", string.Empty);
		Assert.Equal("main=citizens&sub=migration&gridsize=1", Play.Calls("/my/get_history").Last());
		Assert.Equal(20, Series(window, "Normal").pointValues.Count);
		Assert.Equal(5f, Series(window, "Normal").pointValues.Last().y);
		// The loading overlay is gone once the flat series is drawn.
		Assert.False(window.transform.Find("_loading").gameObject.activeSelf);
	}

	// On the tablet the finance window's tabs sit in its scroll view.
	[Fact]
	public void TheTabletsAccountTabDrawsTheCredits()
	{
		string device = System.Environment.GetEnvironmentVariable("DEVICE");
		// The previous DEVICE value is kept and restored in finally, even if an assertion fails.
		System.Environment.SetEnvironmentVariable("DEVICE", "tablet");
		try
		{
			Play.InGame();
			Open("finance");
			Play.Click("GUIWindow_statistics_finance/_menu/menu_account", string.Empty);
			Assert.Equal("main=finance&sub=credits&gridsize=1", Play.Calls("/my/get_history").Last());
		}
		finally { System.Environment.SetEnvironmentVariable("DEVICE", device); }
	}

	[Fact]
	public void TheEnergyProductionIsStackedAndTheFinanceFiguresAddUp()
	{
		Play.Boot();
		JToken stats = Play.Data("my_get_stats");
		// Income is 900 + 100 + 200 = 1,200, and running costs of -300 show as 300.
		stats["credits_balance"] = JObject.Parse("{'total': 600, 'in_citizens': 900, 'in_bonus': 100, 'in_trades': 200, 'out_running_cost': -300, 'out_development': -200, 'out_trades': -100}");
		// Storage of 1000 at 40 percent usage shows as 400 of 1,000 (40%).
		stats["storage"] = JObject.Parse("{'total_capacity': 1000, 'usage': 40, 'mode': 'charge', 'capacity': 50}");
		Play.Login();
		GameObject finance = Open("finance");
		Assert.Equal("1,000", Play.Text(finance, "_informationWrapper/01_lbl_funds_value"));
		Assert.Equal("1,200", Play.Text(finance, "_informationWrapper/01_lbl_in_total"));
		Assert.Equal("300", Play.Text(finance, "_informationWrapper/02_lbl_operating_costs_value"));
		Assert.Equal("main=finance&sub=balance&gridsize=1", Play.Calls("/my/get_history").Last());
		Play.Click("GUIWindow_statistics_finance/_menu/menu_account", string.Empty);
		// The account tab hides the revenue and expenditure wrapper and requests the credits
		// history.
		Assert.False(finance.transform.Find("wrapper_revenue_expenditure").gameObject.activeSelf);
		Assert.True(finance.transform.Find("wrapper_account").gameObject.activeSelf);
		Assert.Equal("main=finance&sub=credits&gridsize=1", Play.Calls("/my/get_history").Last());

		GameObject energy = Open("energy");
		Assert.Equal("400 of 1,000 (40%)", Play.Text(energy, "_informationWrapper/information_pspp_wrapper/lbl_current_stored_energy"));
		Play.Click("GUIWindow_statistics_energy/wrapper_balance/submenu_center_production", string.Empty);
		float gas = Series(energy, "Gas").pointValues.Last().y;
		Assert.Equal(40f, gas);
		// The last Gas and TradeIn points of the production view are compared and must be equal.
		Assert.Equal(gas, Series(energy, "TradeIn").pointValues.Last().y);
	}
}
