using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;

// A player's hand and eyes for the tests: the game booted as the start boots it, against the
// stand-in server, in simulated time.
public static class Play
{
	public static DontDestroyOnLoad Boot()
	{
		Host.Boot();
		Engine.Run(2f, false);
		return Object.FindObjectOfType<DontDestroyOnLoad>();
	}

	// Play now on a fresh install, keep the offered name, and wait until the world is loaded.
	public static DontDestroyOnLoad InGame()
	{
		DontDestroyOnLoad ddol = Boot();
		Login();
		return ddol;
	}

	public static void Login()
	{
		Do("click _loginHandler/play_btn play_now, HandleLoginButtons", "wait 1",
			"click _loginHandler/start_btn startGameWithUsername, HandleLoginButtons", "wait 5");
	}

	public static void Do(params string[] commands)
	{
		foreach (string command in commands) Host.Command(command, TextWriter.Null, false);
	}

	public static void Wait(float seconds) { Engine.Run(seconds, false); }

	// Time passes on the server's clock and the game's alike, as when the player waits that long.
	public static void Later(double seconds)
	{
		Host.Server.Clock += System.TimeSpan.FromSeconds(seconds);
		Object.FindObjectOfType<DontDestroyOnLoad>().pTimeDifference += seconds;
		Wait(1.5f);
	}

	// A click on a scene's button at PATH with the label "key, Method", then a second for its answer.
	public static void Click(string path, string label) { Do("click " + path + " " + label, "wait 1"); }

	public static string Show(string path)
	{
		var output = new StringWriter();
		Host.Command("show " + path, output, false);
		return output.ToString();
	}

	// The window the game keeps under its name, once loaded.
	public static GameObject Window(string name)
	{
		DontDestroyOnLoad ddol = Object.FindObjectOfType<DontDestroyOnLoad>();
		return ddol.pInitGame.pGuis.TryGetValue(name, out GameObject window) ? window : null;
	}

	public static string Text(GameObject root, string path) { return root.transform.Find(path).GetComponent<UILabel>().text; }

	public static string Sprite(GameObject root, string path) { return root.transform.Find(path).GetComponent<UISprite>().spriteName; }

	// The calls the server got to the URL, each as its form.
	public static List<string> Calls(string url)
	{
		return Host.Server.Calls.ToList().Where(c => c.Split(' ')[1] == url).Select(c => c.Split(' ', 3)[2]).ToList();
	}

	public static JToken Data(string name) { return Host.Server.Data(name); }

	// A building the player owns from the start, made like the government office.
	public static JObject Own(string slug, int id, int availableId, int field, int level)
	{
		JArray rows = (JArray)Data("my_list_buildings");
		JObject row = (JObject)rows.First(b => (string)b["slug"] == "goc").DeepClone();
		row["id"] = id; row["buildings_available_id"] = availableId; row["slug"] = slug; row["field_id"] = field; row["level"] = level;
		rows.Add(row);
		return row;
	}

	public static JToken World(DontDestroyOnLoad ddol, string key) { return ddol.pWorld.worldData[key] as JToken; }
}
