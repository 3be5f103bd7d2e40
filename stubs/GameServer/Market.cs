// Stand-in for the game's server: the energy and technology market. Other players' offers are in
// data/trade_market.json; the player's trades are kept in its four lists (data/my_get_trades.json).
// The energy trading agency's level bounds how many trades the player may have.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		static readonly string[] TradeLists = { "buyer-nrg-closed", "seller-nrg-closed", "seller-nrg-open", "seller-technology-open" };

		void MarketRoutes(Dictionary<string, Func<Dictionary<string, string>, JToken>> routes)
		{
			routes["/trade/get_list"] = Offers;
			routes["/trade/create"] = CreateTrade;
		}

		JArray Market { get { return (JArray)_data["trade_market"]; } }

		static double Number(string text, double otherwise) { return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double n) ? n : otherwise; }

		// The market's offers of the type within the search's bounds, not the player's own.
		JToken Offers(Dictionary<string, string> form)
		{
			string type = form.GetValueOrDefault("type");
			return new JObject { ["data"] = new JArray(Market.Where(o => (string)o["type"] == type && (int)o["user_id"] != 1
				&& Number((string)o["price"], 0) >= Number(form.GetValueOrDefault("min_price"), 0) && Number((string)o["price"], 0) <= Number(form.GetValueOrDefault("max_price"), double.MaxValue)
				&& (type == "energy"
					? Number((string)o["amount"], 0) >= Number(form.GetValueOrDefault("min_amount"), 0) && Number((string)o["amount"], 0) <= Number(form.GetValueOrDefault("max_amount"), double.MaxValue)
					: (string)o["tech_tree"] == form.GetValueOrDefault("tech_tree") && (string)o["level"] == form.GetValueOrDefault("level")))) };
		}

		IEnumerable<JToken> MyTrades() { return TradeLists.SelectMany(l => _data["my_get_trades"][l]["data"]); }

		// The player may trade as often as the energy trading agency's level allows.
		bool MayTrade() { return MyTrades().Count() < ((int?)Buildings.FirstOrDefault(b => (string)b["slug"] == "eta")?["level"] ?? 0); }

		JToken Technology(string tree) { return _data["my_tech_list_all"].FirstOrDefault(t => (string)t["tech_tree"] == tree); }

		// Buying an offer of the market: energy for the trading list, technology for a level more.
		JToken AcceptOffer(string id)
		{
			JToken offer = Market.FirstOrDefault(o => (string)o["id"] == id);
			if (offer == null || (int)offer["user_id"] == 1 || !MayTrade()) return false;
			double price = Number((string)offer["price"], 0);
			if ((string)offer["type"] == "energy")
			{
				if (!Pay(Math.Round(price * Number((string)offer["amount"], 0)), 0)) return false;
				((JArray)_data["my_get_trades"]["buyer-nrg-closed"]["data"]).Add(new JObject { ["id"] = offer["id"], ["type"] = "energy", ["amount"] = offer["amount"], ["price"] = offer["price"], ["role"] = "buyer", ["status"] = "closed" });
			}
			else
			{
				JToken technology = Technology((string)offer["tech_tree"]);
				if (!Pay(price, 0)) return false;
				if (technology == null)
					((JArray)_data["my_tech_list_all"]).Add(new JObject { ["tech_tree"] = offer["tech_tree"], ["level"] = "1", ["status"] = "complete", ["type"] = "purchase",
						["developed"] = new JArray(), ["sales_max_reached"] = new JArray(), ["sold_times"] = "0", ["valid_from"] = (long)Seconds, ["dev_time"] = "0" });
				else technology["level"] = (int.Parse((string)technology["level"]) + 1).ToString();
			}
			_lastTradeId = Math.Max(_lastTradeId, (int)offer["id"]);
			offer.Remove();
			Changed("trades");
			return new JObject { ["status"] = "ok" };
		}

		// A new offer: energy sold at 1.00 or less goes at once, dearer energy and technology wait on
		// the market; an alliance contract goes to the alliance or to one member, with an amount
		// unless it trades a technology.
		JToken CreateTrade(Dictionary<string, string> form)
		{
			string type = form.GetValueOrDefault("type", string.Empty);
			if (type.StartsWith("syndicate-"))
			{
				if ((string)Stat("syndicate_id") == "0" || (!form.ContainsKey("tech_tree") && Number(form.GetValueOrDefault("amount"), 0) <= 0)) return Status(false);
				JToken to = Worlds().FirstOrDefault(w => (string)w["screen_name"] == form.GetValueOrDefault("target_screen_name"));
				var contract = new JObject { ["id"] = NextTradeId(), ["type"] = type, ["from"] = 1, ["to"] = to?["world_id"] ?? 0,
					["amount"] = form.GetValueOrDefault("amount", "0"), ["price"] = form.GetValueOrDefault("price", "0"), ["status"] = "open" };
				if (form.ContainsKey("tech_tree")) { contract["tech_tree"] = form["tech_tree"]; contract["level"] = form["level"]; }
				((JArray)Synd("trades")).Add(contract);
				return Done(true);
			}
			if (!MayTrade()) return false;
			double price = Number(form.GetValueOrDefault("price"), 0);
			var trade = new JObject { ["id"] = NextTradeId().ToString(), ["type"] = type, ["price"] = form.GetValueOrDefault("price"), ["role"] = "seller" };
			if (type == "energy")
			{
				trade["amount"] = form.GetValueOrDefault("amount");
				trade["status"] = price <= 1.0 ? "closed" : "open";
				if (price <= 1.0) Pay(-Math.Round(price * Number(form.GetValueOrDefault("amount"), 0)), 0);
				((JArray)_data["my_get_trades"][price <= 1.0 ? "seller-nrg-closed" : "seller-nrg-open"]["data"]).Add(trade);
			}
			else if (type == "technology")
			{
				JToken technology = Technology(form.GetValueOrDefault("tech_tree"));
				if (technology == null || !technology["developed"].Any(l => (string)l == form.GetValueOrDefault("level")) || technology["sales_max_reached"].Any(l => (string)l == form["level"])) return false;
				trade["tech_tree"] = form["tech_tree"];
				trade["level"] = form["level"];
				trade["status"] = "open";
				((JArray)_data["my_get_trades"]["seller-technology-open"]["data"]).Add(trade);
			}
			else return false;
			if ((string)trade["status"] == "open") Market.Add(new JObject(trade) { ["user_id"] = 1 });
			Changed("trades");
			return new JObject { ["status"] = "ok", ["data"] = trade["id"] };
		}

		// A new trade's id, above every trade's there is and was.
		int _lastTradeId;
		int NextTradeId() { return _lastTradeId = Market.Concat(MyTrades()).Concat(Synd("trades")).Select(t => (int)t["id"]).Append(_lastTradeId).Max() + 1; }

		JToken CancelOffer(string id)
		{
			JToken trade = MyTrades().FirstOrDefault(t => (string)t["id"] == id && (string)t["status"] == "open");
			if (trade == null) return false;
			trade.Remove();
			Market.FirstOrDefault(o => (string)o["id"] == id)?.Remove();
			Changed("trades");
			return new JObject { ["status"] = "ok" };
		}
	}
}
