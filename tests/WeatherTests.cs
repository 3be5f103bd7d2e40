/*
 * Checks weather and city life in a running game: the forecast slots chosen by the server's time
 * of day, the forecast fetched again after the clock moves, wind driving flags, clouds and kites,
 * and cars, the tanker and animals on the map. At sets the server clock before login, and Slot
 * reads a sprite name from the weather menu by day offset and time of day.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The forecast, the weather on the buildings and the map, and the city's life.
public class WeatherTests
{
	// The game at a time of the server's day.
	static DontDestroyOnLoad At(string time)
	{
		DontDestroyOnLoad ddol = Play.Boot();
		// Clock holds an offset from the local time of day. For example, 14:05 against a local
		// 10:00 gives an offset of 4:05.
		Host.Server.Clock = TimeSpan.Parse(time) - DateTime.Now.TimeOfDay;
		Play.Login();
		return ddol;
	}

	static string Slot(DontDestroyOnLoad ddol, int day, string time, bool icon = false)
	{
		// Day 0 is today. With icon set, the slot's weather_icon child is read instead of the slot
		// itself.
		return Play.Sprite(ddol.pGUIIndependent.WeatherMenu, "weather_today_plus_" + day + "/ui_weather_" + time + (icon ? "/weather_icon" : string.Empty));
	}

	[Fact]
	public void TheForecastShowsTheRestOfTodayAndTheNextDays()
	{
		DontDestroyOnLoad ddol = At("14:05:00");
		Transform today = ddol.pGUIIndependent.WeatherMenu.transform.Find("weather_today_plus_0");
		// At 14:05 today's morning slot is hidden, while afternoon and evening keep their
		// backgrounds and icons.
		Assert.False(today.Find("ui_weather_morning").gameObject.activeSelf);
		Assert.Equal("5459_Wetter_BG_roundcorner_Mittags", Slot(ddol, 0, "afternoon"));
		Assert.Equal("5459_Wetter_BG_Abends", Slot(ddol, 0, "evening"));
		Assert.Equal("sunny_afternoon", Slot(ddol, 0, "afternoon", true));
		Assert.Equal("wttoday_n_m", Slot(ddol, 1, "morning", true));
		Assert.Equal(new Vector3(-95f, 135f, 0f), ddol.pGUIIndependent.WeatherMenu.transform.localPosition);

		// Moving the clock to just after 04:00 makes the next update request the forecast once
		// more. Today's morning then shows the changed state, and a further wait fetches nothing.
		Play.Data("my_get_forecast")[0]["state"] = "rainy";
		Host.Server.Clock = TimeSpan.Parse("04:00:05") - DateTime.Now.TimeOfDay;
		Play.Wait(10f);
		Assert.Equal(2, Play.Calls("/my/get_forecast").Count);
		Assert.Equal("rainy_morning", Slot(ddol, 0, "morning", true));
		Play.Wait(10f);
		Assert.Equal(2, Play.Calls("/my/get_forecast").Count);
	}

	[Fact]
	public void TheWindTurnsTheFlagsCarriesTheCloudsAndFliesTheKites()
	{
		DontDestroyOnLoad ddol = Play.Boot();
		// Wind 0 at login gives flags 7 frames per second and no kite. After an update with wind
		// 75, flags run at 17 and a kite appears.
		Play.Data("my_get_stats")["wind"] = 0;
		Play.Login();
		GameObject flag = GameObject.Find("_Grid/buildingWrapper/ccgpp/flag_ccgpp");
		Assert.Equal(7, flag.GetComponent<UISpriteAnimation>().framesPerSecond);
		Assert.Null(GameObject.Find("Kites/kite_0"));

		Play.Data("my_get_stats")["wind"] = 75;
		Play.Wait(10f);
		Assert.Equal(17, flag.GetComponent<UISpriteAnimation>().framesPerSecond);
		Assert.NotNull(GameObject.Find("Kites/kite_0"));
		GameObject.Find("Clouds").SendMessage("MoveClouds");
		TweenPosition cloud = GameObject.Find("Clouds").transform.Cast<Transform>().Last().GetComponent<TweenPosition>();
		Assert.Equal(1f / 1.75f, cloud.duration, 3);
	}

	[Fact]
	public void CarsTheTankerAndTheAnimalsLiveOnTheMap()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		int hour = DateTime.Now.Hour;
		// The expected car count follows the local hour: 1 from 2 to 7, 3 from 12 to 15 and from
		// 20 to 22, 4 from 7 to 10 and from 15 to 20, and 2 otherwise. At 16:30, for example, it
		// is 4.
		int factor = hour >= 2 && hour < 7 ? 1 : (hour >= 12 && hour < 15) || (hour >= 20 && hour < 22) ? 3 : (hour >= 7 && hour < 10) || (hour >= 15 && hour < 20) ? 4 : 2;
		Assert.Equal(factor, GameObject.FindGameObjectsWithTag("Car").Length);
		Assert.StartsWith("Car_", GameObject.FindGameObjectsWithTag("Car")[0].GetComponent<UISprite>().spriteName);
		// A car drives on from waypoint to waypoint, and the tanker crosses the sea.
		TweenPosition car = GameObject.FindGameObjectsWithTag("Car")[0].GetComponent<TweenPosition>(), tanker = null;
		var legs = new System.Collections.Generic.HashSet<Vector3>();
		// A hundred one-second steps give the car time to pass more than one waypoint and the
		// tanker time to spawn. The tanker is kept once it is found.
		for (int i = 0; i < 100; i++, Play.Wait(1f))
		{
			legs.Add(car.to);
			// The car shows the side it drives to.
			Vector3 way = car.to - car.from;
			// The sprite follows the larger axis of the leg. A leg of (30, -10) is mostly
			// horizontal and points right, so it shows Car_right.
			Assert.StartsWith(Math.Abs(way.x) > Math.Abs(way.y) ? (way.x > 0 ? "Car_right" : "Car_left") : way.y > 0 ? "Car_top" : "Car_bottom", car.GetComponent<UISprite>().spriteName);
			tanker = tanker ?? GameObject.Find("Tanker_SpawnArea").transform.Cast<Transform>().FirstOrDefault(t => t.name == "prefab(Clone)")?.GetComponent<TweenPosition>();
		}
		Assert.True(legs.Count > 1);
		Assert.Equal(-700f, tanker.from.x);
		Assert.Equal(-500f, tanker.to.y);
		// After HideCars no object tagged Car is left.
		ddol.pInitGame.pCarHandler.HideCars();
		Assert.Empty(GameObject.FindGameObjectsWithTag("Car"));

		// Scaring the deer enables its animation with the hirsch_ frames. Clicking the whale
		// brings its animation, and after a tenth of a second the volleyball sprite is 180 wide.
		GameObject.Find("Deer").SendMessage("ScareDeer");
		UISpriteAnimation deer = GameObject.Find("Deer/Deer_Animation").GetComponent<UISpriteAnimation>();
		Assert.True(deer.enabled);
		Assert.Equal("hirsch_", deer.namePrefix);
		Play.Do("click Whale");
		Assert.NotNull(GameObject.Find("Whale/Whale_Animation"));
		Play.Wait(0.1f);
		Assert.Equal(180, GameObject.Find("Beachvolley").GetComponent<UISprite>().width);
	}
}
