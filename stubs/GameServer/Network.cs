// Stand-in for the game's server: the other players' worlds (data/worlds.json), the alliances
// with their members, contracts, technologies and donations (data/syndicate.json), and the
// player's inbox. The player is world 1; the alliance and role are in the stats and user data.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		void NetworkRoutes(Dictionary<string, Func<Dictionary<string, string>, JToken>> routes)
		{
			routes["/messageinbox/set_status"] = form => { Message(form["id"])["status"] = form["status"]; return true; };
			routes["/messageinbox/delete"] = form => { Message(form["id"])?.Remove(); return true; };
			routes["/syndicate/list_all"] = Alliances;
			routes["/syndicateworld/list_all"] = Members;
			routes["/syndicate/apply"] = form => Apply(form["syndicate_id"]);
			routes["/syndicate/discard"] = form => Done(Answered("syndicate-invite-received", m => (string)m["application_syndicate_id"] == form["syndicate_id"]));
			routes["/syndicate/confirm"] = form => Done(Admin() && Answered("syndicate-app-received", m => (string)m["application_world_id"] == form["their_id"]) && SetRole(World(form["their_id"]), (string)Stat("syndicate_id"), "member"));
			routes["/syndicate/refuse"] = form => Done(Admin() && Answered("syndicate-app-received", m => (string)m["application_world_id"] == form["their_id"]));
			routes["/syndicate/create"] = CreateAlliance;
			routes["/syndicate/leave"] = form => Leave();
			routes["/syndicate/invite"] = form => Done(Admin() && World(form["their_id"]) != null);
			routes["/syndicate/rename"] = form => Done(Admin() && Named(form["screen_name"]) && SetAlliance("screen_name", form["screen_name"].Trim()));
			routes["/syndicate/set_profile_image"] = form => Done(Admin() && SetAlliance("profile_image_id", form["profile_image_id"]));
			routes["/syndicate/promote"] = form => Administer(form["their_id"], "member", "admin");
			routes["/syndicate/degrade"] = form => Administer(form["their_id"], "admin", "member");
			routes["/syndicate/exclude"] = form => Administer(form["their_id"], "member", null);
			routes["/syndicate/list_trades"] = Contracts;
			routes["/trade/accept"] = form => AcceptTrade(form["id"]);
			routes["/trade/refuse"] = form => Done(Answered("-", m => (string)m["elements"]["trade_id"] == form["id"]) | Trade(form["id"], t => (int)t["to"] == 1, "refused"));
			routes["/trade/cancel"] = form => CancelTrade(form["id"]);
			routes["/syndicatetechnology/list_all"] = form => new JArray(Synd("unlocked").Where(u => (string)u["syndicate_id"] == (string)Stat("syndicate_id")));
			routes["/syndicatetechnology/find_all"] = form => Synd("technologies");
			routes["/syndicateaccount/get_balance"] = form => Balance(form["tech_tree"], form["level"]);
			routes["/syndicateaccount/donate"] = Donate;
			routes["/syndicateaccount/get_donations"] = Donations;
		}

		JToken Synd(string part) { return _data["syndicate"][part]; }
		static JToken Status(bool ok) { return ok ? new JObject { ["status"] = "ok" } : new JObject { ["status"] = "error", ["code"] = 130001 }; }
		JToken Done(bool ok) { if (ok) Changed("syndicate"); return Status(ok); }

		// The player's alliance takes a new value of its profile.
		bool SetAlliance(string key, string value)
		{
			Alliance((string)Stat("syndicate_id"))[key] = value;
			return true;
		}

		JToken Message(string id) { return _data["messageinbox_find_all"].FirstOrDefault(m => (string)m["id"] == id); }

		// A message is answered: the inbox no longer holds it.
		bool Answered(string slug, Func<JToken, bool> which)
		{
			JToken message = _data["messageinbox_find_all"].FirstOrDefault(m => ((string)m["elements"]["slug"]).Contains(slug) && which(m));
			message?.Remove();
			if (message != null) Changed("inbox");
			return message != null;
		}

		JToken Alliance(string id) { return Synd("alliances").FirstOrDefault(a => (string)a["id"] == id); }

		// Every world with the player's own (world 1) among them.
		IEnumerable<JToken> Worlds()
		{
			JToken stats = _data["my_get_stats"], user = _data["my_get_userdata"];
			yield return new JObject
			{
				["world_id"] = 1, ["screen_name"] = user["screen_name"], ["token"] = Player["token"], ["world_name"] = stats["world_name"],
				["total_score"] = stats["player_score"]["total_score"], ["profile_image_id"] = user["profile_image_id"], ["title_id"] = user["title_id"],
				["syndicate_id"] = stats["syndicate_id"], ["role"] = user["syndicate_role"],
			};
			foreach (JToken world in _data["worlds"]) yield return world;
		}

		JToken World(string id) { return id == "1" ? null : _data["worlds"].FirstOrDefault(w => (string)w["world_id"] == id); }

		bool Admin() { return (string)Stat("syndicate_id") != "0" && new[] { "founder", "admin" }.Contains((string)_data["my_get_userdata"]["syndicate_role"]); }

		bool Named(string name) { return name != null && name.Trim().Length >= 3 && name.Trim().Length <= 20 && !Synd("alliances").Any(a => (string)a["screen_name"] == name.Trim()); }

		// A world joins an alliance with a role, or leaves it (alliance "0").
		bool SetRole(JToken world, string alliance, string role)
		{
			if (world == null) return false;
			world["syndicate_id"] = alliance;
			world["role"] = role;
			return true;
		}

		void SetOwnRole(string alliance, string role)
		{
			_data["my_get_stats"]["syndicate_id"] = alliance;
			_data["my_get_userdata"]["syndicate_role"] = role;
			Changed("syndicate");
		}

		// The alliances ranked by their members' scores: one by id, or a page of pp.
		JToken Alliances(Dictionary<string, string> form)
		{
			List<JObject> ranked = Synd("alliances").Select(a =>
			{
				List<JToken> members = Worlds().Where(w => (string)w["syndicate_id"] == (string)a["id"]).ToList();
				int score = members.Sum(w => (int)w["total_score"]);
				return new JObject
				{
					["id"] = a["id"], ["screen_name"] = a["screen_name"], ["profile_image_id"] = a["profile_image_id"], ["total_score"] = score,
					["members"] = members.Count, ["admins"] = members.Count(w => (string)w["role"] != "member"), ["avg_score"] = members.Count == 0 ? 0 : score / members.Count,
				};
			}).Where(a => (int)a["members"] > 0).OrderByDescending(a => (int)a["total_score"]).ToList();
			for (int i = 0; i < ranked.Count; i++) ranked[i]["rank"] = i + 1;
			if (form.ContainsKey("syndicate_id"))
			{
				JObject one = ranked.FirstOrDefault(a => (string)a["id"] == form["syndicate_id"]);
				return one == null ? false : new JObject { ["total"] = 1, ["data"] = new JArray(one) };
			}
			int pp = int.Parse(form.GetValueOrDefault("pp", "9")), page = int.Parse(form.GetValueOrDefault("page", "1"));
			return new JObject { ["total"] = ranked.Count, ["data"] = new JArray(ranked.Skip((page - 1) * pp).Take(pp)) };
		}

		// An alliance's members by score, six a page; with a role only the admins or the members.
		JToken Members(Dictionary<string, string> form)
		{
			int page = int.Parse(form.GetValueOrDefault("page", "1")), pp = int.Parse(form.GetValueOrDefault("pp", "6"));
			string role = form.GetValueOrDefault("role");
			return new JArray(Worlds().Where(w => (string)w["syndicate_id"] == form["syndicate_id"]
					&& (role == null || (role == "admin" ? (string)w["role"] != "member" : role == (string)w["role"])))
				.OrderByDescending(w => (int)w["total_score"]).Skip((page - 1) * pp).Take(pp)
				.Select(w => new JObject { ["world_id"] = w["world_id"], ["screen_name"] = w["screen_name"], ["world_name"] = w["world_name"],
					["total_score"] = w["total_score"], ["profile_image_id"] = w["profile_image_id"], ["token"] = w["token"] }));
		}

		// Joining an alliance: by its invitation, or as an application of a player in none.
		JToken Apply(string alliance)
		{
			if ((string)Stat("syndicate_id") != "0" || Alliance(alliance) == null) return Status(false);
			if (Answered("syndicate-invite-received", m => (string)m["application_syndicate_id"] == alliance)) SetOwnRole(alliance, "member");
			return Status(true);
		}

		JToken CreateAlliance(Dictionary<string, string> form)
		{
			if ((string)Stat("syndicate_id") != "0" || !Named(form.GetValueOrDefault("screen_name")) || !Pay(50000, 0)) return Status(false);
			string id = (Synd("alliances").Max(a => (int)a["id"]) + 1).ToString();
			((JArray)Synd("alliances")).Add(new JObject { ["id"] = id, ["screen_name"] = form["screen_name"].Trim(), ["profile_image_id"] = form.GetValueOrDefault("profile_image_id", "0") });
			SetOwnRole(id, "founder");
			return Status(true);
		}

		// The last admin of an alliance with other members stays.
		JToken Leave()
		{
			string alliance = (string)Stat("syndicate_id");
			if (alliance == "0") return Status(false);
			List<JToken> others = _data["worlds"].Where(w => (string)w["syndicate_id"] == alliance).ToList();
			if (Admin() && others.Count > 0 && others.All(w => (string)w["role"] == "member")) return Status(false);
			SetOwnRole("0", string.Empty);
			return Status(true);
		}

		JToken Administer(string worldId, string from, string to)
		{
			JToken world = World(worldId);
			if (!Admin() || world == null || (string)world["syndicate_id"] != (string)Stat("syndicate_id") || (string)world["role"] != from) return Status(false);
			return Done(to == null ? SetRole(world, "0", string.Empty) : SetRole(world, (string)world["syndicate_id"], to));
		}

		JToken Trade(string id) { return Synd("trades").FirstOrDefault(t => (string)t["id"] == id); }

		// A contract changes its state when the player may do that to it.
		bool Trade(string id, Func<JToken, bool> may, string status)
		{
			JToken trade = Trade(id);
			if (trade == null || (string)trade["status"] != "open" || !may(trade)) return false;
			trade["status"] = status;
			trade["to"] = (int)trade["to"] == 0 ? 1 : trade["to"];
			return true;
		}

		// A contract offered to the player or to the whole alliance, or an offer of the market.
		JToken AcceptTrade(string id)
		{
			if (Trade(id) == null) return AcceptOffer(id);
			bool done = Trade(id, t => (int)t["from"] != 1 && ((int)t["to"] == 1 || (int)t["to"] == 0), "closed");
			if (done) Answered("-", m => (string)m["elements"]["trade_id"] == id);
			return Done(done);
		}

		JToken CancelTrade(string id)
		{
			return Trade(id) == null ? CancelOffer(id) : Done(Trade(id, t => (int)t["from"] == 1, "cancelled"));
		}

		// The alliance's contracts: open ones sent out or received, or the closed ones; for a
		// member of the chart, those it sold or bought.
		JToken Contracts(Dictionary<string, string> form)
		{
			int me = int.Parse(form.GetValueOrDefault("world_id", "1")), page = int.Parse(form.GetValueOrDefault("page", "1")), pp = int.Parse(form.GetValueOrDefault("pp", "5"));
			string role = form.GetValueOrDefault("role", string.Empty);
			IEnumerable<JToken> trades = Synd("trades").Where(t =>
				form.GetValueOrDefault("type") == "closed" ? (string)t["status"] == "closed" && (role == "seller" ? Provides(t, me) : role == "buyer" ? Receives(t, me) : (int)t["from"] == me || (int)t["to"] == me)
				: (string)t["status"] == "open" && (role == "syndicate-out" ? (int)t["from"] == me : (int)t["from"] != me && ((int)t["to"] == me || (int)t["to"] == 0)));
			List<JToken> list = trades.ToList();
			var data = new JArray(list.Skip((page - 1) * pp).Take(pp).Select(t =>
			{
				int other = (int)t["from"] == me ? (int)t["to"] : (int)t["from"];
				var item = new JObject { ["id"] = t["id"], ["type"] = t["type"], ["send_rcv"] = (int)t["from"] == me ? "send" : "rcv", ["amount"] = t["amount"], ["price"] = t["price"] };
				if (t["tech_tree"] != null) { item["tech_tree"] = t["tech_tree"]; item["level"] = t["level"]; }
				JToken who = Worlds().FirstOrDefault(w => (int)w["world_id"] == other);
				item["other_user"] = new JObject { ["screen_name"] = who?["screen_name"] ?? "-" };
				return item;
			}));
			return new JObject { ["status"] = "ok", ["total_pages"] = Math.Max(1, (list.Count + pp - 1) / pp), ["data"] = data };
		}

		// An ask is paid by its receiver, a bid by its sender.
		static bool Provides(JToken trade, int world) { return ((string)trade["type"]).EndsWith("-ask") ? (int)trade["to"] == world : (int)trade["from"] == world; }
		static bool Receives(JToken trade, int world) { return ((string)trade["type"]).EndsWith("-ask") ? (int)trade["from"] == world : (int)trade["to"] == world; }

		JToken Balance(string tree, string level)
		{
			var given = Synd("donations").Where(d => (string)d["syndicate_id"] == (string)Stat("syndicate_id") && (string)d["tech_tree"] == tree && (string)d["level"] == level).ToList();
			return new JObject { ["credits"] = given.Sum(d => (int)d["credits"]), ["tp"] = given.Sum(d => (int)d["tp"]) };
		}

		// A donation to the next level of an alliance technology; the level is developed once its
		// costs are given.
		JToken Donate(Dictionary<string, string> form)
		{
			string alliance = (string)Stat("syndicate_id"), tree = form["tech_tree"], level = form["level"];
			int credits = int.Parse(form["credits"]), tp = int.Parse(form["tp"]);
			JToken unlocked = Synd("unlocked").FirstOrDefault(u => (string)u["syndicate_id"] == alliance && (string)u["tech_tree"] == tree);
			JToken technology = Synd("technologies").FirstOrDefault(t => (string)t["tech_tree"] == tree && (string)t["level"] == level);
			if (alliance == "0" || technology == null || int.Parse(level) != (unlocked == null ? 1 : (int)unlocked["level"] + 1) || credits < 0 || tp < 0 || credits + tp == 0 || !Pay(credits, tp)) return Status(false);
			((JArray)Synd("donations")).Add(new JObject { ["syndicate_id"] = alliance, ["tech_tree"] = tree, ["level"] = level, ["world_id"] = 1, ["credits"] = credits, ["tp"] = tp });
			JToken balance = Balance(tree, level);
			if ((int)balance["credits"] >= int.Parse((string)technology["cost_credits"]) && (int)balance["tp"] >= int.Parse((string)technology["cost_tp"]))
			{
				if (unlocked == null) ((JArray)Synd("unlocked")).Add(new JObject { ["syndicate_id"] = alliance, ["tech_tree"] = tree, ["level"] = level });
				else unlocked["level"] = level;
			}
			return Done(true);
		}

		JToken Donations(Dictionary<string, string> form)
		{
			int page = int.Parse(form.GetValueOrDefault("page", "1")), pp = 6;
			var given = Synd("donations").Where(d => (string)d["syndicate_id"] == (string)Stat("syndicate_id") && (string)d["tech_tree"] == form["tech_tree"] && (string)d["level"] == form["level"])
				.GroupBy(d => (int)d["world_id"]).Select(g =>
				{
					JToken who = Worlds().First(w => (int)w["world_id"] == g.Key);
					return new JObject { ["world_id"] = g.Key, ["screen_name"] = who["screen_name"], ["profile_image_id"] = who["profile_image_id"], ["token"] = who["token"],
						["credits"] = g.Sum(d => (int)d["credits"]), ["tp"] = g.Sum(d => (int)d["tp"]) };
				}).ToList();
			return new JObject { ["total"] = Math.Max(1, (given.Count + pp - 1) / pp), ["data"] = new JArray(given.Skip((page - 1) * pp).Take(pp)) };
		}
	}
}
