// Stand-in for the game's server: a small HTTP server on 127.0.0.1 that answers the URLs the
// game calls, the way the game's code reads the answers. The game's real server cannot be had.
// One player's city comes from the JSON files in data/ beside this file; a session cookie is set;
// a write changes the data that later reads return. Not a rebuild of the server's rules.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	public partial class Server : IDisposable
	{
		readonly HttpListener _listener = new HttpListener();
		readonly Dictionary<string, JToken> _data = new Dictionary<string, JToken>();
		readonly Dictionary<string, Func<Dictionary<string, string>, JToken>> _routes;
		readonly object _lock = new object();
		// The session that the player's last /game/start logged in; another session's calls to the
		// game are unauthorized (401), as when the account logs in elsewhere.
		string _loggedIn;

		public string Url { get; }
		// How far the server's clock is ahead of this machine's.
		public TimeSpan Clock { get; set; }
		DateTime Now { get { return DateTime.Now + Clock; } }
		// Every call in order: "METHOD /path field=value&...".
		public List<string> Calls { get; } = new List<string>();

		public static string DataFolder { get { return Path.Combine(AppContext.BaseDirectory, "data"); } }

		public Server(int port = 0)
		{
			foreach (string file in Directory.GetFiles(DataFolder, "*.json"))
				_data[Path.GetFileNameWithoutExtension(file)] = JToken.Parse(File.ReadAllText(file));
			_routes = Routes();
			if (port == 0) port = FreePort();
			Url = "http://127.0.0.1:" + port;
			_listener.Prefixes.Add(Url + "/");
			Start();
		}

		// The server goes up (again) on its address, or down: the game's calls then fail.
		public void Start()
		{
			_listener.Start();
			new Thread(Listen) { IsBackground = true }.Start();
		}

		public void Stop() { _listener.Stop(); }

		static int FreePort()
		{
			var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		public JToken Data(string name) { lock (_lock) return _data[name]; }

		void Listen()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try { context = _listener.GetContext(); }
				catch (Exception) { return; }
				try { Answer(context); }
				catch (Exception e)
				{
					Console.Error.WriteLine("server: " + e.Message);
					try { context.Response.StatusCode = 500; context.Response.Close(); } catch (ObjectDisposedException) { }
				}
			}
		}

		void Answer(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
			Dictionary<string, string> form = body.Split('&', StringSplitOptions.RemoveEmptyEntries)
				.Select(p => p.Split('=', 2))
				.GroupBy(p => WebUtility.UrlDecode(p[0])).ToDictionary(g => g.Key, g => g.Last().Length > 1 ? WebUtility.UrlDecode(g.Last()[1]) : string.Empty);
			string path = request.Url.AbsolutePath;
			string text = null;
			int status = 200;
			lock (_lock)
			{
				Calls.Add(request.HttpMethod + " " + path + " " + body);
				if (Environment.GetEnvironmentVariable("GAME_SERVER_LOG") == "1") Console.Error.WriteLine("server: " + Calls[Calls.Count - 1]);
				string session = request.Cookies["PHPSESSID"]?.Value;
				if (session == null)
				{
					session = Guid.NewGuid().ToString("N");
					context.Response.AppendHeader("Set-Cookie", "PHPSESSID=" + session + "; path=/");
				}
				if (path.StartsWith("/js/lang_gui/gui_lang_") && _data.TryGetValue("lang_" + path.Substring(22).Replace(".json", string.Empty), out JToken lang))
					text = lang.ToString();
				else if (!path.StartsWith("/game/") && !path.StartsWith("/js/") && !path.StartsWith("/html/") && session != _loggedIn)
					status = 401;
				else if (_routes.TryGetValue(path, out var route))
				{
					_session = session;
					Settle();
					JToken answer = route(form);
					if (path == "/game/start" && answer["world_lang"] != null) _loggedIn = session;
					if (path == "/game/logout") _loggedIn = null;
					text = answer.Type == JTokenType.Boolean ? answer.ToString().ToLower() : answer.ToString(Newtonsoft.Json.Formatting.None);
				}
				else status = 404;
			}
			byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
			context.Response.StatusCode = status;
			context.Response.ContentType = "application/json; charset=utf-8";
			if (request.HttpMethod != "HEAD") context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			context.Response.Close();
		}

		// A URL answered with the data file named after it ("/my/get_stats" reads my_get_stats.json).
		JToken Read(string path) { return _data[path.Trim('/').Replace('/', '_').Replace(".php", string.Empty).Replace(".txt", string.Empty)]; }

		Dictionary<string, Func<Dictionary<string, string>, JToken>> Routes()
		{
			var routes = new Dictionary<string, Func<Dictionary<string, string>, JToken>>();
			foreach (string path in new[] {
				"/html/help/help_json.php", "/js/buildingInfo.txt", "/profileimage/list_all", "/title/list_all",
				"/achievement/find_all", "/messageinbox/find_all", "/my/get_forecast", "/my/tech_list_all", "/my/live_buildings",
				"/world/load_map_short", "/my/get_login_bonus", "/my/get_trades", "/technology/find_all", "/reward/list_rewards",
				"/my/tech_next_dev" })
				routes[path] = form => Read(path);
			routes["/my/get_stats"] = form => Stats();
			// The short list of the building menu: which buildings the player may build now, the
			// embassy once the government office stands at level 25.
			routes["/my/list_buildings_available"] = form => !form.ContainsKey("xxs") ? Read("/my/list_buildings_available")
				: new JArray(Read("/my/list_buildings_available").Select(b => new JObject { ["id"] = b["id"],
					["can_be_built"] = _data["my_list_buildings"].Any(u => (string)u["buildings_available_id"] == (string)b["id"])
						|| ((string)b["slug"] == "emb" && (int)Buildings.First(u => (string)u["slug"] == "goc")["level"] < 25) ? 0 : b["can_be_built"] }));
			routes["/world/get_config"] = form => Read("/world/get_config")[form.GetValueOrDefault("item", string.Empty)] ?? false;
			routes["/game/play_now"] = PlayNow;
			routes["/game/rename"] = Rename;
			routes["/game/start"] = Start;
			routes["/game/forgot_pw"] = form => form.GetValueOrDefault("email") == (string)Player["e_mail"];
			routes["/game/logout"] = form => true;
			routes["/my/last_updated"] = LastUpdated;
			routes["/my/set_language"] = form => { Player["lang"] = form["lang"]; return true; };
			CityRoutes(routes);
			QuestRoutes(routes);
			NetworkRoutes(routes);
			MarketRoutes(routes);
			RewardRoutes(routes);
			ResearchRoutes(routes);
			PlayerRoutes(routes);
			routes["/my/set_userdata"] = SetUserData;
			routes["/my/get_history"] = History;
			// A floating account has no address of its own: its e-mail is its name.
			routes["/my/get_userdata"] = form => new JObject((JObject)_data["my_get_userdata"]) {
				["e_mail"] = (string)Player["e_mail"] != string.Empty ? Player["e_mail"] : _data["my_get_userdata"]["screen_name"] };
			routes["/my/set_reward"] = form => {
				string list = form.ContainsKey("title_id") ? "titles" : "profileimages", key = list == "titles" ? "title_id" : "profile_image_id";
				if (!_data["reward_list_rewards"][list].Any(r => (string)r["id"] == form.GetValueOrDefault(key))) return false;
				_data["my_get_userdata"][key] = form[key];
				return true;
			};
			routes["/my/reset"] = form => {
				if ((string)Player["password"] == string.Empty || form.GetValueOrDefault("password") != (string)Player["password"]) return false;
				foreach (string name in new[] { "my_get_stats", "my_list_buildings", "my_live_buildings", "my_tech_list_all", "my_get_trades", "worldquest_open" })
					_data[name] = JToken.Parse(File.ReadAllText(Path.Combine(DataFolder, name + ".json")));
				Changed("world");
				return true;
			};
			return routes;
		}

		JToken Player { get { return _data["player"]; } }

		// The player's stats at the server's time of day.
		JToken Stats()
		{
			_data["my_get_stats"]["daytime"] = Now.ToString("HH:mm:ss");
			_data["my_get_stats"]["player_score"]["rank"] = Rank(1);
			return _data["my_get_stats"];
		}

		// A new floating account: a token and a screen name for this device.
		JToken PlayNow(Dictionary<string, string> form)
		{
			Player["token"] = Guid.NewGuid().ToString("N");
			Player["lang"] = form.GetValueOrDefault("lang", "en");
			return new JObject { ["token"] = Player["token"], ["screen_name"] = Player["screen_name"], ["lang"] = Player["lang"] };
		}

		// A name of 5 to 50 letters, digits, - and _ that no other player has.
		JToken Rename(Dictionary<string, string> form)
		{
			string name = form.GetValueOrDefault("new_name", string.Empty).Trim();
			bool taken = _data["worlds"].Any(p => string.Equals((string)p["screen_name"], name, StringComparison.OrdinalIgnoreCase));
			if (form.GetValueOrDefault("token") != (string)Player["token"] || taken || !System.Text.RegularExpressions.Regex.IsMatch(name, "^[a-zA-Z0-9_-]{5,50}$")) return false;
			Player["screen_name"] = name;
			_data["my_get_userdata"]["screen_name"] = name;
			return true;
		}

		JToken Start(Dictionary<string, string> form)
		{
			bool floating = form.GetValueOrDefault("token") == (string)Player["token"] && form.GetValueOrDefault("screen_name") == (string)Player["screen_name"];
			bool registered = form.GetValueOrDefault("e_mail") == (string)Player["e_mail"] && form.GetValueOrDefault("password") == (string)Player["password"] && (string)Player["e_mail"] != string.Empty;
			// Only a city's number: the logged-in player switches to another own city.
			if (!floating && !registered && form.Keys.All(k => k == "sub_id")) return SwitchCity(int.Parse(form["sub_id"])) ?? (JToken)false;
			if (!floating && !registered) return new JObject { ["status"] = "error", ["code"] = 1 };
			return new JObject { ["world_lang"] = Player["lang"], ["world_id"] = Cities[CurrentCity]["id"] };
		}

		// A part of the player's data (world, inbox, achievements, trades, syndicate, nspp) changed:
		// its time stamp moves on, to the next second at least.
		public void Changed(string part)
		{
			lock (_lock)
			{
				long stamp = Math.Max(new DateTimeOffset(Now).ToUnixTimeSeconds() + 1, (long)_data["my_last_updated"][part] + 1);
				_data["my_last_updated"][part] = stamp;
			}
		}

		// The figures' history, the newest last: over a day every two hours, over a week or a
		// month each day.
		JToken History(Dictionary<string, string> form)
		{
			int range = int.Parse(form["gridsize"]), points = range == 1 ? 12 : range, step = range == 1 ? 7200 : 86400;
			long now = new DateTimeOffset(Now).ToUnixTimeSeconds();
			var answer = new JObject();
			foreach (JProperty series in ((JObject)_data["my_get_history"][form["main"]][form["sub"]]).Properties())
			{
				List<JToken> values = series.Value.Skip(series.Value.Count() - points).ToList();
				answer[series.Name] = new JObject(values.Select((v, i) => new JProperty((now - (values.Count - 1 - i) * step).ToString(), v)));
			}
			return answer;
		}

		// The city's name, of 5 to 50 letters, digits, - and _; or a new password of 6 characters
		// at least for the right old one.
		JToken SetUserData(Dictionary<string, string> form)
		{
			if (form.ContainsKey("password"))
			{
				if ((string)Player["password"] == string.Empty || form.GetValueOrDefault("old_password") != (string)Player["password"] || form["password"].Length < 6) return false;
				Player["password"] = form["password"];
				return true;
			}
			string name = form.GetValueOrDefault("worldname");
			if (name == null || !System.Text.RegularExpressions.Regex.IsMatch(name, "^[a-zA-Z0-9_-]{5,50}$")) return false;
			_data["my_get_stats"]["world_name"] = name;
			Measure("user-set-cityname", 1);
			return true;
		}

		// What changed since the last look: the stats, and the time of the last change of each part.
		JToken LastUpdated(Dictionary<string, string> form)
		{
			JObject answer = (JObject)_data["my_last_updated"].DeepClone();
			JToken stats = Stats();
			foreach (JProperty p in ((JObject)answer["stats"]).Properties().ToList())
				if (stats[p.Name] != null) p.Value = stats[p.Name].DeepClone();
			return answer;
		}

		public void Dispose() { _listener.Close(); }

		public static void Main(string[] args)
		{
			int port = args.Length > 0 ? int.Parse(args[0]) : int.Parse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT") ?? "8080");
			using var server = new Server(port);
			Console.WriteLine("game server stand-in at " + server.Url);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
