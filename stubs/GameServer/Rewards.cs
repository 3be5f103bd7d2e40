// Stand-in for the game's server: achievements (the player's own and other worlds', from
// data/worldachievement_*.json) and the rewards bought with prestige points: prestige buildings,
// profile images and titles. A reward that an achievement grants costs nothing and is not sold.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		void RewardRoutes(Dictionary<string, Func<Dictionary<string, string>, JToken>> routes)
		{
			routes["/worldachievement/list_all"] = form => !form.ContainsKey("world_id") || form["world_id"] == "1" ? _data["worldachievement_list_all"]
				: _data["worldachievement_others"][form["world_id"]] ?? new JArray();
			routes["/prestigebuilding/buy"] = form => Buy("prestigebuildings", form["id"]);
			routes["/profileimage/buy"] = form => Buy("profileimages", form["id"]);
			routes["/title/buy"] = form => Buy("titles", form["id"]);
		}

		// A reward of the list, as the player's reward lists hold it, and its price in points.
		(JObject reward, double cost) Reward(string list, string id)
		{
			if (list == "prestigebuildings")
			{
				JToken building = _data["my_list_buildings_available"].FirstOrDefault(b => (string)b["id"] == id && (string)b["slot_class"] == "prestige");
				return building == null ? (null, 0) : (new JObject { ["id"] = building["id"], ["buildings_available_id"] = building["id"], ["title"] = building["title_en"], ["slug"] = building["slug"],
					["slot_class"] = "prestige", ["initial_level"] = new JObject { ["cost_credits"] = building["initial_cost_credits"] } }, double.Parse((string)building["initial_cost_credits"]));
			}
			JToken item = _data[list == "titles" ? "title_list_all" : "profileimage_list_all"].FirstOrDefault(r => (string)r["id"] == id);
			return item == null ? (null, 0) : ((JObject)item.DeepClone(), double.Parse((string)item["cost_pp"]));
		}

		bool Buy(string list, string id)
		{
			var (reward, cost) = Reward(list, id);
			JArray owned = (JArray)(_data["reward_list_rewards"][list] ??= new JArray());
			if (reward == null || cost <= 0 || owned.Any(r => (string)r["id"] == id) || (double)Stat("pp") < cost) return false;
			_data["my_get_stats"]["pp"] = (double)Stat("pp") - cost;
			owned.Add(reward);
			Changed("world");
			return true;
		}
	}
}
