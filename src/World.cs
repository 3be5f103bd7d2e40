using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// The world as the server sent it: every answer is kept in worldData under its key, as a JToken,
/// or as string.Empty while it is not loaded. A key that FillProperties did not put in reads as
/// null, and the server connection writes only into keys that exist.
/// </summary>
public class World
{
	// The keys of InitGame.initCalls and the caches that the windows load on demand.
	private static readonly string[] _propertyKeys = {
		"max_credits_by_goc", "factor_to_finish_immediately", "helpTree", "buildingInfo", "profileImages", "profileTitles",
		"achievements", "userStats", "userProfile", "userMessages", "weather", "userTechnology", "buildings", "userBuildings",
		"buildingsLiveData", "slots", "userQuest", "userLoginBonus", "userTrades", "technology", "userAchievements", "userRewards",
		"userTechnologyCosts", "userStatistics", "highscore", "otherUserData", "otherUserCity", "userNetwork", "userNetworkMember",
		"otherNetwork", "otherNetworkMember", "userAdministrationMember", "network_highscore", "network_current_page_data",
		"network_technologies", "network_technologies_unlocked", "network_donations", "network_contracts",
		"network_chart_member", "network_chart_member_contracts"
	};

	public Hashtable worldData = new Hashtable();

	// Label key of each button and the EventTable method it calls (RENROFENButton).
	private Dictionary<string, string> _callProperties = new Dictionary<string, string>();
	public Dictionary<string, string> pCallProperties { get { return _callProperties; } }

	// Building slugs whose construction shows no crane.
	public List<string> buildingsWithoutCranes = new List<string>() { "goc", "sgoc", "srdcc", "hvdcss" };

	// Forecast icon by weather_id, for states that the atlases hold no icon for.
	public List<string> weatherFallbackImage = new List<string>() { "sunny", "cloudy", "rainy", "stormy", "windy", "snowy" };

	// The world's loss on trades in percent; a hvdcss station reduces it.
	public float pTradingWaste = 10f;

	private bool _atOwnCity = true;
	public bool pAtOwnCity { get { return _atOwnCity; } set { _atOwnCity = value; } }

	private Weather _currentWeather = new Weather();
	// Wind, weather and sun of the player's stats, which the server's updates keep current.
	public Weather pCurrentWeather {
		get {
			JToken stats = worldData["userStats"] as JToken;
			if (stats != null && stats.Type == JTokenType.Object) {
				_currentWeather.wind = stats["wind"] != null ? (float)stats["wind"] : 0f;
				_currentWeather.weather = stats["weather"] != null ? (float)stats["weather"] : 0f;
				_currentWeather.sun = stats["sun"] != null ? (float)stats["sun"] : 0f;
			}
			return _currentWeather;
		}
	}

	// Day from 4:00 to 20:00 of the server's time of day ("HH:MM").
	public bool pDayPhase {
		get {
			JToken stats = worldData["userStats"] as JToken;
			if (stats == null || stats.Type != JTokenType.Object || stats["daytime"] == null)
				return true;
			int hour = int.Parse(stats["daytime"].ToString().Split(':')[0]);
			return hour >= 4 && hour < 20;
		}
	}

	public void FillProperties() {
		foreach (string key in _propertyKeys)
			worldData[key] = string.Empty;
	}

	public void FlushProperties() {
		worldData.Clear();
		FillProperties();
		_atOwnCity = true;
	}

	public void SetCallProperties(string labelKey, string methodName) {
		_callProperties[labelKey] = methodName;
	}

	public void RemoveCallProperty(string labelKey) {
		_callProperties.Remove(labelKey);
	}
}
