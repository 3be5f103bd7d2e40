using System.Collections.Generic;

/// <summary>
/// The sprite names that the game's atlases hold, with the atlas that holds each.
/// </summary>
public static class Sprites
{
	public static readonly Dictionary<string, string> Entries = new Dictionary<string, string>() {
		{ "sunny_morning", "GUI" }, { "sunny_afternoon", "GUI" }, { "sunny_evening", "GUI" },
		{ "cloudy_morning", "GUI" }, { "cloudy_afternoon", "GUI" }, { "cloudy_evening", "GUI" },
		{ "rainy_morning", "GUI" }, { "rainy_afternoon", "GUI" }, { "rainy_evening", "GUI" },
		{ "storm_level_m", "GUI" }, { "storm_level_a", "GUI" }, { "storm_level_e", "GUI" },
		{ "wttoday_n_m", "GUI" }, { "wttoday_n_a", "GUI" }, { "wttoday_n_e", "GUI" }
	};
}
