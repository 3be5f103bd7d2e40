// Stand-in for the game's server: the player's quests. Each quest tree runs through its chain in
// data/quest_chains.json; a condition counts what its measure key measures (a stat, a building's
// level, a click the game reports), and a quest whose conditions are met can be completed for its
// reward.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		readonly Dictionary<string, double> _measures = new Dictionary<string, double>();

		void QuestRoutes(Dictionary<string, Func<Dictionary<string, string>, JToken>> routes)
		{
			routes["/worldquest/open"] = form => OpenQuests();
			routes["/worldquest/complete"] = form => CompleteQuest(form["path"]);
			routes["/measure/minmax"] = form => { Measure(form["key"], double.Parse(form["val"])); return true; };
		}

		JObject Quests { get { return (JObject)_data["worldquest_open"]; } }

		// The open quests, their conditions counted anew from the stats.
		JToken OpenQuests()
		{
			foreach (JProperty stat in ((JObject)_data["my_get_stats"]).Properties().Where(p => p.Value.Type == JTokenType.Integer || p.Value.Type == JTokenType.Float))
				Measure(stat.Name, (double)stat.Value, false);
			return Quests;
		}

		// The highest value measured for a key; with keep false a stat that may also fall.
		void Measure(string key, double value, bool keep = true)
		{
			_measures[key] = keep ? Math.Max(_measures.GetValueOrDefault(key), value) : value;
			foreach (JProperty quest in Quests.Properties().Where(q => q.Value.Type == JTokenType.Object)) Count(quest.Value);
		}

		void Count(JToken quest)
		{
			foreach (JToken condition in quest["conditions"].Where(c => _measures.ContainsKey((string)c["measure_key"])))
			{
				condition["status"]["current"] = _measures[(string)condition["measure_key"]];
				condition["status"]["fulfilled"] = _measures[(string)condition["measure_key"]] >= double.Parse((string)condition["target_en"]);
			}
			if (quest["conditions"].Any()) quest["status"] = quest["conditions"].All(c => (bool)c["status"]["fulfilled"]) ? "fulfilled" : "accepted";
		}

		// A fulfilled quest pays its reward and hands on to the next of its chain, which is the
		// answer; the chain's end answers false. After the tutorial's last step the other trees open.
		JToken CompleteQuest(string path)
		{
			JToken quest = Quests[path];
			if (quest == null || quest.Type != JTokenType.Object || (string)quest["status"] != "fulfilled") return false;
			Pay(-double.Parse((string)quest["reward_credits"]), -double.Parse((string)quest["reward_tp"]));
			JToken next = _data["quest_chains"][path]?.FirstOrDefault(q => (string)q["sequence_id"] == (int.Parse((string)quest["sequence_id"]) + 1).ToString());
			Quests[path] = next == null ? (JToken)false : next.DeepClone();
			if (next != null) Count(Quests[path]);
			if (path == "tutorial" && next == null)
				foreach (JProperty tree in Quests.Properties().Where(t => t.Name != "tutorial" && t.Value.Type != JTokenType.Object).ToList())
				{
					JToken first = _data["quest_chains"][tree.Name]?.FirstOrDefault();
					tree.Value = first == null ? (JToken)false : first.DeepClone();
					if (first != null) Count(tree.Value);
				}
			return Quests[path];
		}
	}
}
