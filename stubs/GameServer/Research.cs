// Stand-in for the game's server: technology research. One tree at a time is developed, for the
// costs in data/my_tech_next_dev.json, with the research centre standing; the level is reached
// once its time is over.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		void ResearchRoutes(Dictionary<string, Func<Dictionary<string, string>, JToken>> routes)
		{
			routes["/my/tech_dev"] = form => Develop(form["tech_tree"]);
			routes["/my/tech_cancel"] = form => CancelDevelopment(form["tech_tree"]);
		}

		JArray Technologies { get { return (JArray)_data["my_tech_list_all"]; } }

		bool Develop(string tree)
		{
			JToken costs = _data["my_tech_next_dev"];
			JToken srdcc = Buildings.FirstOrDefault(b => (string)b["slug"] == "srdcc");
			if (Technologies.Any(t => (string)t["status"] == "progress") || srdcc == null || (int)srdcc["level"] == 0 || (string)srdcc["scheduled_action"] == "build"
				|| (string)srdcc["scheduled_action"] == "bulldoze" || !Pay(0, double.Parse((string)costs["tp"]))) return false;
			JToken technology = Technology(tree);
			if (technology == null)
				Technologies.Add(technology = new JObject { ["tech_tree"] = tree, ["level"] = "0", ["developed"] = new JArray(), ["sales_max_reached"] = new JArray(), ["sold_times"] = "0" });
			technology["status"] = "progress";
			technology["dev_time"] = costs["sec"];
			technology["dev_cost_tp"] = costs["tp"];
			technology["dev_cost_cr_h"] = costs["cr_h"];
			technology["valid_from"] = (long)(Seconds + double.Parse((string)costs["sec"]));
			Changed("world");
			return true;
		}

		bool CancelDevelopment(string tree)
		{
			JToken technology = Technology(tree);
			if (technology == null || (string)technology["status"] != "progress") return false;
			Pay(0, -double.Parse((string)technology["dev_cost_tp"]));
			technology["status"] = "complete";
			technology["valid_from"] = (long)Seconds;
			Changed("world");
			return true;
		}

		// A development whose time is over reaches its level.
		void SettleResearch()
		{
			foreach (JToken technology in Technologies.Where(t => (string)t["status"] == "progress" && (double)t["valid_from"] <= Seconds))
			{
				technology["level"] = (int.Parse((string)technology["level"]) + 1).ToString();
				((JArray)technology["developed"]).Add((string)technology["level"]);
				technology["status"] = "complete";
				Measure("technology-developed", Technologies.Sum(t => t["developed"].Count()));
			}
		}
	}
}
