/*
 * Checks the World store and the AotSafe helpers directly, without starting the game. A filled
 * world answers an empty string for a known key and null for an unknown one. The weather object it
 * hands out stays the same instance while reflecting the current stats.
 */
using System.Collections.Generic;
using Aperture;
using Newtonsoft.Json.Linq;
using Xunit;

// The game's world store and its loops, as the windows and the server connection use them.
public class WorldTests
{
	[Fact]
	public void KeysAreEmptyUntilLoadedAndFlushedBackToEmpty()
	{
		World world = new World();
		world.FillProperties();
		Assert.Equal(string.Empty, world.worldData["highscore"]);
		Assert.Null(world.worldData["no_such_key"]);
		world.worldData["userStats"] = JToken.Parse("{'daytime': '03:59:00', 'wind': 75, 'weather': 1, 'sun': 20}");
		world.pAtOwnCity = false;
		// The weather is read once. Later changes to userStats change what it reports, but not
		// which object is returned.
		Weather weather = world.pCurrentWeather;
		Assert.Equal(75f, weather.wind);
		// The day phase is false at 03:59:00 and becomes true at 04:00:00.
		Assert.False(world.pDayPhase);
		((JToken)world.worldData["userStats"])["daytime"] = "04:00:00";
		((JToken)world.worldData["userStats"])["wind"] = 0;
		Assert.True(world.pDayPhase);
		Assert.Same(weather, world.pCurrentWeather);
		Assert.Equal(0f, weather.wind);

		// Flushing sets the keys back to empty strings and pAtOwnCity back to true.
		world.FlushProperties();
		Assert.Equal(string.Empty, world.worldData["userStats"]);
		Assert.True(world.pAtOwnCity);
	}

	[Fact]
	public void ForEachWalksWhatTheDelegateAsksForAndSkipsWhatIsNotLoaded()
	{
		var names = new List<string>();
		AotSafe.ForEach(JToken.Parse("{'a': 1, 'b': 2, 'c': 3}"), delegate (JProperty p) {
			if (p.Name == "b") return;
			names.Add(p.Name);
		});
		Assert.Equal(new[] { "a", "c" }, names);

		var values = new List<int>();
		JToken.Parse("[4, 5]").ForEach((JValue v) => values.Add((int)v));
		AotSafe.ForEach<int>(JToken.Parse("[6]"), values.Add);
		// An empty string or null in place of a token is skipped without calling the delegate.
		AotSafe.ForEach((object)string.Empty, (JToken t) => values.Add(0));
		AotSafe.ForEach((object)null, (JToken t) => values.Add(0));
		Assert.Equal(new[] { 4, 5, 6 }, values);

		// WhereElementAt returns the element at the index as a one-item collection, or an empty
		// one when the index is out of range.
		Assert.Equal("b", AotSafe.WhereElementAt(new[] { "a", "b" }, 1)[0]);
		Assert.Empty(AotSafe.WhereElementAt(new[] { "a", "b" }, 2));
	}
}
