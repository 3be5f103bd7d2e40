/*
 * Checks the trading window for a player set up by Trader: the search ranges, energy and
 * technology searches and purchases, placing and cancelling an own offer, and how offer slots are
 * numbered across pages. Trader boots the game, runs the caller's callback, gives the player both
 * buildings, logs in and opens the window. Because the callback runs before login, the data it
 * changes is what the game loads. Purchases and cancels are checked both in the served trade lists
 * and in the world store's userTrades.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The market: searching and buying energy and technology, selling, the own offers and cancelling.
public class TradingTests
{
	const string W = "GUIWindow_trading/";

	// A player with a trading agency and a grid station, whose level allows that many trades.
	static DontDestroyOnLoad Trader(int etaLevel = 3, System.Action before = null)
	{
		DontDestroyOnLoad ddol = Play.Boot();
		before?.Invoke();
		Play.Own("eta", 104, 5, 4, etaLevel);
		Play.Own("hvdcss", 105, 4, 3, 2)["output"] = "50";
		Play.Login();
		Play.Click("_GUIIndependent/MainBottomMenu/btn_menu_trade", "btn_trading, ToggleWindow");
		return ddol;
	}

	/// <summary>
	/// Looks up the window's Trading component again on each call.
	/// </summary>
	static Trading Window() { return Play.Window("GUIWindow_trading").GetComponent<Trading>(); }

	[Fact]
	public void TheWindowStartsFromTheTradeTables()
	{
		Trader();
		GameObject window = Play.Window("GUIWindow_trading");
		Assert.Equal("0.50", Play.Text(window, "energy_buy_area/costs_per_h_ico/costs_min/value"));
		Assert.Equal("5.00", Play.Text(window, "energy_buy_area/costs_per_h_ico/costs_max/value"));
		Assert.Equal("50", Play.Text(window, "energy_buy_area/energy_ico/energy_min/value"));
		Assert.Equal("50,000", Play.Text(window, "energy_buy_area/energy_ico/energy_max/value"));
		Assert.Equal("25,000", Play.Text(window, "technology_buy_area/costs_ico/costs_min/value"));
		Assert.Equal("500,000", Play.Text(window, "technology_buy_area/costs_ico/costs_max/value"));

		// The sliders narrow the energy search.
		Play.Do("type " + W + "energy_buy_area/energy_ico/energy_min/energytrade_slider_energy_min 0.5",
			"type " + W + "energy_buy_area/costs_per_h_ico/costs_max/energytrade_slider_costs_max 0.5");
		// Both sliders at 0.5 give an energy minimum of 3,000 and a price maximum of 2.00. Neither
		// is the midpoint of its range (50 to 50,000 and 0.50 to 5.00), so the sliders do not map
		// to values on a straight line.
		Assert.Equal("3,000", Play.Text(window, "energy_buy_area/energy_ico/energy_min/value"));
		Assert.Equal("2.00", Play.Text(window, "energy_buy_area/costs_per_h_ico/costs_max/value"));
		Play.Click(W + "energy_buy_parameters/search_btn", "energy, ShowTradingResult");
		// The query carries the narrowed minimum and the unchanged maximum, empty technology
		// fields for an energy search, and prices without trailing zeros.
		Assert.Equal("role=viewer&min_amount=3000&max_amount=50000&tech_tree=&level=&type=energy&min_price=0.5&max_price=2", Play.Calls("/trade/get_list").Last());
	}

	[Fact]
	public void EnergyIsFoundAndBought()
	{
		DontDestroyOnLoad ddol = Trader();
		// With the sliders untouched, the search covers the full energy range.
		Play.Click(W + "energy_buy_parameters/search_btn", "energy, ShowTradingResult");
		Assert.Contains("type=energy", Play.Calls("/trade/get_list").Last());
		Assert.Contains("min_amount=50&max_amount=50000", Play.Calls("/trade/get_list").Last());
		// The first row carries offer id 501 for buying, and the fourth row stays hidden.
		Transform row = Window().search_result_energy.transform.Find("offer_01");
		Assert.True(row.gameObject.activeSelf);
		Assert.Equal("501", row.GetComponentInChildren<RENROFENButton>().pAdditionalData["offer_id"]);
		Assert.False(Window().search_result_energy.transform.Find("offer_04").gameObject.activeSelf);

		// Selecting the row, picking it and confirming in the choice window sends the accept. The
		// offer then appears among the closed energy purchases, and credits fall to 149,600.
		Play.Do("click " + W + "search_result_energy/offer_01");
		Play.Click(W + "energy_buy_result/pick", "energy, Phone_OpenTradeAccept");
		Play.Click(W + "energyChoiceWindow/buy", "energy, BuyOffer");
		Assert.Equal(new[] { "id=501" }, Play.Calls("/trade/accept"));
		Assert.Contains(Play.Data("my_get_trades")["buyer-nrg-closed"]["data"], t => (string)t["id"] == "501");
		Assert.Contains(((JToken)ddol.pWorld.worldData["userTrades"])["buyer-nrg-closed"]["data"], t => (string)t["id"] == "501");
		Assert.Equal(149600, (double)Play.Data("my_get_stats")["credits"]);
	}

	[Fact]
	public void SellingEnergyAndCancellingTheOpenOffer()
	{
		DontDestroyOnLoad ddol = Trader();
		// A technology bought first: the offer placed after it takes an id of its own.
		Play.Click(W + "technology_buy_area/ico_tech_tree/toggle_gas", "buy_gas, HandleTechTreeRadio");
		Play.Click(W + "technology_buy_parameters/search_btn", "technology, ShowTradingResult");
		Play.Do("click " + W + "search_result_technology/offer_01");
		Play.Click(W + "technology_buy_result/pick", "technology, Phone_OpenTradeAccept");
		Play.Click(W + "technologyChoiceWindow/buy", "technology, BuyOffer");
		Assert.Equal(new[] { "id=602" }, Play.Calls("/trade/accept"));
		// One plus click sets the amount to 100, and ten plus clicks set the hourly price that is
		// sent as price=1.5.
		Play.Click(W + "energy_sell_area/energy_input/plus", "sell_energy_plus, UpdateInputsByPlusMinus");
		Assert.Equal("100", Play.Text(Play.Window("GUIWindow_trading"), "energy_sell_area/energy_input/value"));
		for (int i = 0; i < 10; i++) Play.Do("click " + W + "energy_sell_area/cost_per_hour_input/plus sell_crh_plus, UpdateInputsByPlusMinus");
		Play.Click(W + "energy_sell_area/sell_energy_btn", "sell_energy, PlaceOffer");
		Assert.Equal("type=energy&amount=100&price=1.5", Play.Calls("/trade/create").Last());
		// The new offer is the only open energy sale, and it is on the market as well.
		JToken offer = Play.Data("my_get_trades")["seller-nrg-open"]["data"].Single();
		Assert.Equal("603", (string)offer["id"]);
		Assert.Contains(Play.Data("trade_market"), o => (string)o["id"] == (string)offer["id"]);

		// With the agency at level 3, the first slot holds the offer, numbered 1 and unlocked,
		// while slot 4 is locked.
		Play.Click(W + "_menu/menu_item_offers", "offers, HandleOfferTab");
		Transform slot = Window().wrapper_offers.transform.Find("offer_wrapper/offer_slot_01");
		Assert.Equal("1", Play.Text(slot.gameObject, "slot_number"));
		Assert.True(slot.Find("offer").gameObject.activeSelf);
		Assert.False(slot.Find("lock").gameObject.activeSelf);
		Assert.True(Window().wrapper_offers.transform.Find("offer_wrapper/offer_slot_04/lock").gameObject.activeSelf);

		Play.Click(W + "wrapper_offers/offer_wrapper/offer_slot_01/offer", string.Empty);
		Assert.Equal("1.50", Play.Text(Play.Window("GUIWindow_offer_window"), "needs/price"));
		// Cancelling sends the offer id, empties the open sales in both the served data and the
		// world store, and clears the slot.
		Play.Click("GUIWindow_offer_window/cancel_offer_btn", string.Empty);
		Assert.Equal(new[] { "id=" + offer["id"] }, Play.Calls("/trade/cancel"));
		Assert.Empty(Play.Data("my_get_trades")["seller-nrg-open"]["data"]);
		Assert.Empty(((JToken)ddol.pWorld.worldData["userTrades"])["seller-nrg-open"]["data"]);
		Assert.False(slot.Find("offer").gameObject.activeSelf);
	}

	[Fact]
	public void TheOffersPageNumbersItsSlotsFromThePage()
	{
		// Nine closed sales are added before login. On page 2 the first slot is numbered 9, so
		// numbering continues from page one. At agency level 10, slot 3 there, number 11, is
		// locked.
		DontDestroyOnLoad ddol = Trader(10, () => {
			JArray closed = (JArray)Play.Data("my_get_trades")["seller-nrg-closed"]["data"];
			for (int i = 0; i < 9; i++) closed.Add(new JObject { ["id"] = (700 + i).ToString(), ["type"] = "energy", ["amount"] = "100", ["price"] = "0.8", ["role"] = "seller", ["status"] = "closed" });
		});
		Play.Click(W + "_menu/menu_item_offers", "offers, HandleOfferTab");
		Play.Click(W + "wrapper_offers/pages/page_2", "2, OpenActiveOffersPage");
		Transform slot = Window().wrapper_offers.transform.Find("offer_wrapper/offer_slot_01");
		Assert.Equal("9", Play.Text(slot.gameObject, "slot_number"));
		Assert.True(slot.Find("offer").gameObject.activeSelf);
		Assert.False(slot.Find("lock").gameObject.activeSelf);
		Assert.True(Window().wrapper_offers.transform.Find("offer_wrapper/offer_slot_03/lock").gameObject.activeSelf);
		Play.Click(W + "wrapper_offers/offer_wrapper/offer_slot_01/offer", string.Empty);
		// The offer window repeats the slot number shown on the page.
		Assert.Equal("9", Play.Text(Play.Window("GUIWindow_offer_window"), "needs/slot_number"));
	}
}
