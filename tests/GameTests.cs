/*
 * Boots the game with Play.Boot and checks number and date formats per language. It then logs in
 * through the login buttons and checks the loaded world, the grid order, the loader, the request
 * count and the weather. The assembly attribute makes test classes run one after another, since
 * they all use the static Play helpers and Host.Server.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game booted as the start boots it, against the stand-in server, in simulated time.
public class GameTests
{
	[Fact]
	public void FormatsNumbersAndDatesInTheCultureOfTheLanguage()
	{
		DontDestroyOnLoad ddol = Play.Boot();
		Assert.Equal("MainMenu", Application.loadedLevelName);
		ddol.UpdateLanguageCache("de");
		// German groups thousands with dots and uses a decimal comma, and values are rounded to
		// the given digits, so 1234.567 becomes 1.234,57.
		Assert.Equal("1.234,57", ddol.number_format("1234.567", 2));
		Assert.Equal("1.234.567", ddol.number_format("1234567"));
		ddol.UpdateLanguageCache("en");
		Assert.Equal("1,234.57", ddol.number_format("1234.567", 2));
		// A value that rounds to zero is shown as a bare 0, and text that is not a number gives an
		// empty string.
		Assert.Equal("0", ddol.number_format("0.001", 2));
		Assert.Equal(string.Empty, ddol.number_format("n/a", 2));
		// Seconds become days and a clock: 90061 is 86,400 plus 3,661, so one day 01:01:01, and
		// 172805 is two days and five seconds.
		Assert.Equal("1 day 01:01:01", ddol.date_format("90061"));
		Assert.Equal("2 days 00:00:05", ddol.date_format("172805"));
		// With the short flag, 125 seconds show as minutes and seconds, 02:05, while a full hour
		// keeps its hour field.
		Assert.Equal("02:05", ddol.date_format("125", true));
		Assert.Equal("01:00:00", ddol.date_format("3600", true));
	}

	[Fact]
	public void PlayNowLoadsTheWorld()
	{
		DontDestroyOnLoad ddol = Play.Boot();
		// Play.Do runs a script of click, type and wait steps on the login screen.
		Play.Do("click _loginHandler/play_btn play_now, HandleLoginButtons", "wait 1",
			"type _loginHandler/start_inp_name Ada_Lovelace",
			"click _loginHandler/start_btn startGameWithUsername, HandleLoginButtons", "wait 5");

		Assert.Equal("SCENE_PHONE", Application.loadedLevelName);
		Assert.Equal("Ada_Lovelace", (string)Host.Server.Data("player")["screen_name"]);
		Assert.Equal("Ada_Lovelace", ddol.pUser.pUserScreenName);
		JToken buildings = ddol.pWorld.worldData["userBuildings"] as JToken;
		// The world holds four user buildings, placed under the grid wrapper in this order.
		Assert.Equal(4, buildings.Count());
		Assert.Equal(new[] { "goc", "srdcc", "ccgpp", "civil_building_201" },
			ddol.pGrid.pBuildingWrapper.Cast<Transform>().Select(t => t.name));
		Assert.True(ddol.pLoaderBar.pLoaded);
		Assert.Null(ddol.pInitGame.LoaderInstance);
		// Loading the world made 22 POST requests outside /game/.
		Assert.Equal(22, Host.Server.Calls.Count(c => c.StartsWith("POST /") && !c.StartsWith("POST /game/")));
		Assert.Equal(25f, ddol.pWorld.pCurrentWeather.wind);
		Assert.Equal("Mytown", GameObject.Find("_GUIIndependent/PlayerInfoTab/SatisfactionMenu/user_cityname").GetComponent<UILabel>().text);

		// UpdateWeatherData replaces the world's weather list, and the weather menu icons follow
		// it.
		ddol.pEventTable.UpdateWeatherData("[{'state': 'rainy', 'storm_level': 0, 'weather_id': 2}]");
		Assert.Equal("rainy", (string)((JToken)ddol.pWorld.worldData["weather"])[0]["state"]);
		Transform tomorrow = ddol.pGUIIndependent.WeatherMenu.transform.Find("weather_today_plus_1");
		Assert.Equal("wttoday_n_e", tomorrow.Find("ui_weather_evening/weather_icon").GetComponent<UISprite>().spriteName);
	}
}
