// Stand-in for the game's server: the player's buildings on the map. Builds, upgrades, stops,
// starts, cancels and demolitions are paid from the stats, scheduled with their end time, and
// settled once that time has passed; the levels come from data/building_get_level.json.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server
	{
		void CityRoutes(Dictionary<string, Func<Dictionary<string, string>, JToken>> routes)
		{
			routes["/my/list_buildings"] = form => new JArray(Buildings.Where(b =>
				(!form.ContainsKey("is_passive_building") || (string)b["is_passive_building"] == form["is_passive_building"])
				&& (!form.ContainsKey("id") || (string)b["id"] == form["id"])));
			routes["/my/valid_slots_for"] = ValidSlots;
			routes["/my/build"] = Build;
			routes["/building/get_level"] = form => Level(form["id"], int.Parse(form["level"])) ?? new JObject();
			routes["/my/upgrade"] = form => Act(form["id"], b => Upgrade(b, form.GetValueOrDefault("dry") == "1"));
			routes["/my/pause"] = form => Act(form["building_id"], b => (int)b["active"] == 1 && Schedule(b, "stop", double.Parse((string)b["shutdown_time"])) || TurnBack(b, "start"));
			routes["/my/resume"] = form => Act(form["building_id"], b => (int)b["active"] == 0 && Schedule(b, "start", double.Parse((string)b["shutdown_time"])) || TurnBack(b, "stop"));
			routes["/my/revert"] = form => Act(form["building_id"], Revert);
			routes["/my/bulldoze"] = form => Act(form["id"], Bulldoze);
			routes["/my/finish"] = form => Act(form["building_id"], Finish);
			routes["/my/maintain"] = form => Act(form["building_id"], Maintain);
			routes["/nspp/status"] = form => NsppStatus();
		}

		JArray Buildings { get { return (JArray)_data["my_list_buildings"]; } }
		JToken Stat(string key) { return _data["my_get_stats"][key]; }
		double Seconds { get { return new DateTimeOffset(Now).ToUnixTimeSeconds(); } }

		JToken Catalogue(string availableId) { return _data["my_list_buildings_available"].FirstOrDefault(b => (string)b["id"] == availableId); }

		JToken Level(string availableId, int level) { return _data["building_get_level"][availableId]?[level.ToString()]; }

		// The player pays what the stats hold, or the action is refused.
		bool Pay(double credits, double tp)
		{
			if ((double)Stat("credits") < credits || (double)Stat("tp") < tp) return false;
			_data["my_get_stats"]["credits"] = (double)Stat("credits") - credits;
			_data["my_get_stats"]["tp"] = (double)Stat("tp") - tp;
			return true;
		}

		// An action on one of the player's buildings: true when done, false when refused.
		JToken Act(string userId, Func<JToken, bool> action)
		{
			JToken building = Buildings.FirstOrDefault(b => (string)b["id"] == userId);
			if (building == null || !action(building)) return false;
			Changed("world");
			return true;
		}

		bool Schedule(JToken building, string action, double seconds)
		{
			if ((string)building["scheduled_action"] != string.Empty) return false;
			building["scheduled_action"] = action;
			building["valid_from"] = (long)(Seconds + seconds);
			return true;
		}

		// A start while the plant stops, or a stop while it starts, turns the pending change back.
		bool TurnBack(JToken building, string action)
		{
			if ((string)building["scheduled_action"] != action) return false;
			building["scheduled_action"] = string.Empty;
			building["valid_from"] = (long)Seconds;
			return true;
		}

		// The map fields that a building covers from its anchor field: the anchor, the field to its
		// left for two fields, and the two above these for four.
		IEnumerable<string> Covered(string anchor, int numFields)
		{
			JToken at = _data["world_load_map_short"][anchor];
			if (at == null) yield break;
			foreach (JProperty field in ((JObject)_data["world_load_map_short"]).Properties())
			{
				int dx = (int)at["x"] - (int)field.Value["x"], dy = (int)at["y"] - (int)field.Value["y"];
				if ((dx == 0 || (dx == 1 && numFields > 1)) && (dy == 0 || (dy == 1 && numFields == 4))) yield return field.Name;
			}
		}

		// The free places where the building fits, each its fields with the anchor where the game
		// looks for it: "3" for one field, "5,6" for two, "6,1,2,5" for four.
		JToken ValidSlots(Dictionary<string, string> form)
		{
			JToken catalogue = Catalogue(form["building_id"]);
			if (catalogue == null || Buildings.Any(b => (string)b["buildings_available_id"] == form["building_id"])) return new JArray();
			int numFields = (int)catalogue["num_fields"];
			var taken = new HashSet<string>(Buildings.SelectMany(b => Covered((string)b["field_id"], (int?)b["num_fields"] ?? 1)));
			var slots = new JArray();
			foreach (JProperty field in ((JObject)_data["world_load_map_short"]).Properties())
			{
				List<string> covered = Covered(field.Name, numFields).ToList();
				if (covered.Count != numFields || covered.Any(taken.Contains)) continue;
				covered.Remove(field.Name);
				slots.Add(numFields == 4 ? string.Join(",", covered.Prepend(field.Name)) : string.Join(",", covered.Append(field.Name)));
			}
			return slots;
		}

		JToken Build(Dictionary<string, string> form)
		{
			JToken catalogue = Catalogue(form["building_id"]);
			if (catalogue == null || !ValidSlots(form).Any(s => ((string)s).Split(',').Contains(form["field_id"]))) return false;
			if (!Pay(double.Parse((string)catalogue["initial_cost_credits"]), double.Parse((string)catalogue["initial_cost_tp"]))) return false;
			int id = Buildings.Max(b => (int)b["id"]) + 1;
			var building = new JObject
			{
				["id"] = id, ["buildings_available_id"] = (int)catalogue["id"], ["slug"] = catalogue["slug"], ["is_passive_building"] = 0,
				["field_id"] = int.Parse(form["field_id"]), ["num_fields"] = catalogue["num_fields"], ["level"] = 0, ["active"] = 0,
				["scheduled_action"] = "build", ["valid_from"] = (long)(Seconds + 60 * double.Parse((string)catalogue["initial_build_time"])),
				["output_unit"] = string.Empty, ["input_unit"] = string.Empty, ["input_type"] = string.Empty, ["shutdown_time"] = ShutdownTime((string)catalogue["slug"]),
			};
			SetLevel(building, 1);
			Buildings.Add(building);
			Changed("world");
			return id;
		}

		// How long a building of the type takes to shut down, as the game counts it.
		static string ShutdownTime(string slug)
		{
			return slug == "cfspp" || slug == "bmpp" ? "3600" : new[] { "ccgpp", "pvpp", "chp", "hpp", "on-wp", "off-wp", "mcpp" }.Contains(slug) ? "30" : "1200";
		}

		// The building's figures at the level and, where there is one, the next level's as up_*.
		void SetLevel(JToken building, int level)
		{
			string availableId = (string)building["buildings_available_id"];
			foreach (JProperty p in ((JObject)Level(availableId, level)).Properties()) building[p.Name] = p.Value.DeepClone();
			JToken next = Level(availableId, level + 1);
			foreach (JProperty p in ((JObject)building).Properties().Where(p => p.Name.StartsWith("up_")).ToList()) p.Remove();
			if (next != null) foreach (JProperty p in ((JObject)next).Properties()) building["up_" + p.Name] = p.Value.DeepClone();
		}

		bool Upgrade(JToken building, bool dry)
		{
			if ((string)building["scheduled_action"] != string.Empty || building["up_building_cost"] == null) return false;
			double credits = double.Parse((string)building["up_building_cost"]), tp = double.Parse((string)building["up_building_cost_tp"]);
			if (dry) return (double)Stat("credits") >= credits && (double)Stat("tp") >= tp;
			return Pay(credits, tp) && Schedule(building, "upgrade", 60 * double.Parse((string)building["up_building_time"]));
		}

		// A build is taken back with its cost, an upgrade with the next level's.
		bool Revert(JToken building)
		{
			string action = (string)building["scheduled_action"];
			if (action == "build")
			{
				Pay(-double.Parse((string)building["building_cost"]), -double.Parse((string)building["building_cost_tp"]));
				building.Remove();
			}
			else if (action == "upgrade")
			{
				Pay(-double.Parse((string)building["up_building_cost"]), -double.Parse((string)building["up_building_cost_tp"]));
				building["scheduled_action"] = string.Empty;
			}
			return action == "build" || action == "upgrade";
		}

		// Demolition takes ten seconds and gives back half of the level's cost; the plant stops
		// delivering at once.
		bool Bulldoze(JToken building)
		{
			if (!Schedule(building, "bulldoze", 10)) return false;
			Pay(-Math.Round(double.Parse((string)building["building_cost"]) / 2), 0);
			((JObject)_data["my_live_buildings"]).Remove((string)building["id"]);
			return true;
		}

		// A build or upgrade ends now, for technology points: the research centre's output times
		// the world's factor for each minute left.
		bool Finish(JToken building)
		{
			string action = (string)building["scheduled_action"];
			if (action != "build" && action != "upgrade") return false;
			double output = double.Parse((string)Buildings.FirstOrDefault(b => (string)b["slug"] == "srdcc")?["output"] ?? "0");
			double minutes = Math.Max(0, (double)building["valid_from"] - Seconds) / 60;
			if (!Pay(0, Math.Max(1, Math.Round(output * (double)_data["world_get_config"]["factor_to_finish_immediately"] * minutes)))) return false;
			building["valid_from"] = (long)Seconds;
			Settle();
			return true;
		}

		// The nuclear plant's maintenance: paid, and the next one due in a day.
		bool Maintain(JToken building)
		{
			JToken nspp = _data.GetValueOrDefault("nspp_status")?["data"];
			if ((string)building["slug"] != "nspp" || nspp == null || !Pay(double.Parse((string)nspp["maintenance_cost"]), 0)) return false;
			nspp["need_maintenance"] = false;
			nspp["time_left"] = 86400;
			Changed("nspp");
			return true;
		}

		JToken NsppStatus()
		{
			return Buildings.Any(b => (string)b["slug"] == "nspp") && _data.ContainsKey("nspp_status") ? _data["nspp_status"] : false;
		}

		// Scheduled actions whose time has come take effect.
		void Settle()
		{
			SettleResearch();
			foreach (JToken building in Buildings.Where(b => (string)b["scheduled_action"] != string.Empty && (double)b["valid_from"] <= Seconds).ToList())
			{
				switch ((string)building["scheduled_action"])
				{
					case "build":
					case "upgrade":
						building["level"] = (int)building["level"] + 1;
						building["active"] = 1;
						SetLevel(building, (int)building["level"]);
						Measure("building-level-" + building["slug"], (int)building["level"]);
						_data["my_live_buildings"][(string)building["id"]] = new JObject
						{
							["slug"] = building["slug"], ["level"] = building["level"], ["output"] = building["output"], ["satisfaction"] = building["satisfaction"],
							["running_cost"] = building["running_cost"], ["consumption"] = building["consumption"], ["efficiency"] = building["efficiency"], ["pollution"] = "0",
						};
						break;
					case "stop": building["active"] = 0; break;
					case "start": building["active"] = 1; break;
					case "bulldoze": building.Remove(); break;
				}
				building["scheduled_action"] = string.Empty;
				Changed("world");
			}
		}
	}
}
