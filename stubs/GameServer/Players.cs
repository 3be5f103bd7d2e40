// Stand-in for the game's server: the highscore of all worlds, the other players' profiles and
// cities, and the player's own cities (data/my_get_cities.json). Switching cities keeps the city
// left and brings the chosen one's stats and buildings; the embassy's level allows more cities.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		// The session of the call being answered.
		string _session;

		void PlayerRoutes(Dictionary<string, Func<Dictionary<string, string>, JToken>> routes)
		{
			routes["/world/get_highscores"] = Highscores;
			routes["/their/get_profile"] = Profile;
			routes["/their/list_buildings"] = form => (JToken)World(form["world_id"])?["buildings"] ?? false;
			routes["/my/get_cities"] = form => new JObject { ["worlds"] = new JArray(Cities.Select((c, i) => CityScore(c, i))) };
			routes["/my/city_available"] = form => CityAvailable();
			routes["/my/create"] = CreateCity;
		}

		JArray Cities { get { return (JArray)_data["my_get_cities"]["worlds"]; } }
		int CurrentCity { get { return (int?)Player["sub_id"] ?? 0; } }

		// Every world by its score, the best first.
		List<JToken> Ranking() { return Worlds().OrderByDescending(w => (int)w["total_score"]).ToList(); }

		int Rank(int worldId) { return Ranking().FindIndex(w => (int)w["world_id"] == worldId) + 1; }

		JToken Highscores(Dictionary<string, string> form)
		{
			List<JToken> ranking = Ranking();
			int page = int.Parse(form.GetValueOrDefault("page", "1"));
			return new JObject { ["total"] = (ranking.Count + 9) / 10, ["data"] = new JArray(ranking.Skip((page - 1) * 10).Take(10).Select(w => new JObject {
				["world_id"] = w["world_id"], ["token"] = w["token"], ["screen_name"] = w["screen_name"], ["total_score"] = w["total_score"], ["title_id"] = w["title_id"],
				["syndicate_screen_name"] = Alliance((string)w["syndicate_id"])?["screen_name"] ?? string.Empty })) };
		}

		// A player's cities, the asked one first.
		JToken Profile(Dictionary<string, string> form)
		{
			// A player found by a city's id, or by the token when the asker knows no city.
			JToken asked = World(form["world_id"]) ?? _data["worlds"].FirstOrDefault(w => (string)w["token"] == form.GetValueOrDefault("token"));
			if (asked == null) return false;
			IEnumerable<JToken> cities = _data["worlds"].Where(w => (string)w["token"] == (string)asked["token"]).OrderBy(w => w == asked ? 0 : 1);
			return new JObject { ["player"] = new JObject { ["screen_name"] = asked["screen_name"] }, ["worlds"] = new JArray(cities.Select(w => new JObject {
				["id"] = w["world_id"], ["token"] = w["token"], ["world_name"] = w["world_name"], ["profile_image_id"] = w["profile_image_id"], ["title_id"] = w["title_id"],
				["syndicate"] = (string)w["syndicate_id"] == "0" ? (JToken)string.Empty : new JObject { ["id"] = w["syndicate_id"], ["screen_name"] = Alliance((string)w["syndicate_id"])["screen_name"] },
				["score"] = new JObject { ["rank"] = Rank((int)w["world_id"]), ["total_score"] = w["total_score"] }, ["in_trades"] = w["in_trades"], ["out_trades"] = w["out_trades"],
				["satisfaction"] = w["satisfaction"], ["citizens"] = w["citizens"], ["tp"] = w["tp"], ["income"] = w["income"],
				["energy_balance"] = new JObject { ["in"] = w["energy_in"], ["out"] = w["energy_out"] } })) };
		}

		JObject CityScore(JToken city, int subId)
		{
			JToken stats = subId == CurrentCity ? _data["my_get_stats"] : city["state"]?["stats"];
			int score = (int?)stats?["player_score"]?["total_score"] ?? 0;
			return new JObject { ["id"] = city["id"], ["world_name"] = stats?["world_name"] ?? city["world_name"], ["emb_level"] = subId == 0 ? EmbassyLevel() : 0,
				["score"] = new JObject { ["total_score"] = score, ["from_citizens"] = score / 2, ["from_technologies"] = score / 4, ["from_achievements"] = score / 8, ["from_bonus"] = score - score / 2 - score / 4 - score / 8 } };
		}

		// The main city's embassy allows a city more for each level.
		int EmbassyLevel()
		{
			JToken buildings = CurrentCity == 0 ? _data["my_list_buildings"] : Cities[0]["state"]["buildings"];
			return (int?)buildings.FirstOrDefault(b => (string)b["slug"] == "emb")?["level"] ?? 0;
		}

		bool CityAvailable() { return Cities.Count < 1 + EmbassyLevel(); }

		JToken CreateCity(Dictionary<string, string> form)
		{
			string name = form.GetValueOrDefault("world_name", string.Empty).Trim();
			if (!CityAvailable() || !System.Text.RegularExpressions.Regex.IsMatch(name, "^[a-zA-Z0-9_-]{5,50}$")) return false;
			Cities.Add(new JObject { ["id"] = Cities.Max(c => (int)c["id"]) + 1, ["world_name"] = name });
			return new JObject { ["sub_id"] = Cities.Count - 1 };
		}

		// The logged-in player goes to another of the own cities: the city left keeps its state, a
		// new city starts with a government office.
		JToken SwitchCity(int subId)
		{
			if (_session != _loggedIn || subId < 0 || subId >= Cities.Count) return null;
			JToken left = Cities[CurrentCity], city = Cities[subId];
			left["state"] = new JObject { ["stats"] = _data["my_get_stats"].DeepClone(), ["buildings"] = _data["my_list_buildings"].DeepClone() };
			var office = new JObject((JObject)_data["my_list_buildings"].First(b => (string)b["slug"] == "goc")) { ["id"] = 300 + subId, ["level"] = 1 };
			SetLevel(office, 1);
			JToken state = city["state"] ?? new JObject
			{
				["stats"] = new JObject((JObject)_data["my_get_stats"]) { ["id"] = city["id"], ["world_name"] = city["world_name"], ["sub_id"] = subId, ["citizens"] = 1000,
					["player_score"] = new JObject { ["rank"] = 0, ["total_score"] = 0 } },
				["buildings"] = new JArray(office),
			};
			_data["my_get_stats"] = state["stats"].DeepClone();
			_data["my_list_buildings"] = state["buildings"].DeepClone();
			Player["sub_id"] = subId;
			Changed("world");
			return new JObject { ["world_lang"] = Player["lang"], ["world_id"] = city["id"] };
		}
	}
}
