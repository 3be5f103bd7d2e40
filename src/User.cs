/*
 * Holds the signed-in player's profile and stats as a behaviour that registers itself on the
 * shared _dontDestroy object in Awake. Data comes from the shared worldData JSON. InitUser works
 * out the offset between server time and device time, then calls UpdateUserObjectData. That method
 * copies profile fields, resolves image and title through lookup tables, and passes the stats to
 * CorrectUserStats, which adds totals and writes them back into worldData. UpdateUserStats only
 * queues a server call, whose named callback is handled elsewhere. The other helpers scan
 * worldData arrays and build localized display text for technologies.
 */
using UnityEngine;
using System;
using Newtonsoft.Json.Linq;
using Aperture;

public class User : RENROFENBehaviour {
	
	private string _userScreenName = string.Empty;
	public string pUserScreenName {
		get { return _userScreenName;  }
		set { _userScreenName = value;  }
	}

	private string _userRank = string.Empty;
	public string pUserRank {
		get { return _userRank;  }
		set { _userRank = value;  }
	}

	private string _userScore = string.Empty;
	public string pUserScore {
		get { return _userScore;  }
		set { _userScore = value;  }
	}

	private JToken _userProfile;
	public JToken pUserProfile {
		get { return _userProfile; }
		set { _userProfile = value; }
	}

	private int _userWorldID;
	public int pUserWorldID {
		get { return _userWorldID; }
		set { _userWorldID = value; }
	}

	private string _userWorldName = string.Empty;
	public string pUserWorldName {
		get { return _userWorldName;  }
		set { _userWorldName = value;  }
	}

	private string _userTitleID = string.Empty;
	public string pUserTitleID {
		get { return _userTitleID;  }
		set { _userTitleID = value;  }
	}

	private string _userTitle = string.Empty;
	public string pUserTitle {
		get { return _userTitle;  }
		set { _userTitle = value;  }
	}

	private string _userProfileImageID = string.Empty;
	public string pUserProfileImageID {
		get { return _userProfileImageID;  }
		set { _userProfileImageID = value;  }
	}

	private string _userProfileImage = string.Empty;
	public string pUserProfileImage {
		get { return _userProfileImage;  }
		set { _userProfileImage = value;  }
	}

	private JToken _userStats;
	public JToken pUserStats {
		get { return _userStats; }
		set { _userStats = value; }
	}

	private bool _tutorial_active = true;
	public bool pTutorial_active {
		get { return _tutorial_active; }
		set { _tutorial_active = value; }
	}

	
	protected void Awake(){
		// Other components reach the user through _dontDestroy.pUser, so this runs in Awake. The
		// world id starts from the shared start id until something replaces it.
		_dontDestroy.pUser = this;

		// so whats the deal with this? well as long as we dont log in via web (which should happen only the first time the user starts the app) we have to have a given id (and this is it!)
		_userWorldID = _dontDestroy.pUserStartWorldID;
	}

	public void UpdateUserStats(){
		// The callback is named by a string, "UpdateUserData", and this class defines no method of
		// that name.
		_connection.RegisterCall("/my/get_stats", "POST", "UpdateUserData");
	}

	public void InitUser(){
		// worldData must already hold "userStats" with a "daytime" value in HH:mm:ss form, or the
		// parse below throws.
		JToken userStats = _dontDestroy.pWorld.worldData ["userStats"] as JToken;

		// this is the main time thing for the whole app, we need the server time for pretty much everything                                           
		string serverTime = string.Format ("{0:yyyy-MM-dd}", DateTime.Now) + " " + userStats["daytime"].ToString ();                               
		string deviceTime = string.Format ("{0:yyyy-MM-dd HH:mm:ss}", DateTime.Now);

		DateTime serverTimeStamp = DateTime.ParseExact(serverTime, "yyyy-MM-dd HH:mm:ss", null);
		DateTime deviceTimeStamp = DateTime.ParseExact(deviceTime, "yyyy-MM-dd HH:mm:ss", null);

		// Tick difference divided by ticks per second gives whole seconds. Device 14:00:00 and
		// server daytime 14:00:30 give +30, and a server behind the device gives a negative value.
		double timeoffset = (serverTimeStamp.Ticks - deviceTimeStamp.Ticks) / TimeSpan.TicksPerSecond;

		_dontDestroy.pTimeDifference = timeoffset;

		UpdateUserObjectData ();
	}

	public void UpdateUserObjectData(){

		// Expects "userProfile", "userStats", "profileImages" and "profileTitles" in worldData.
		// Title and image are resolved before CorrectUserStats, because that method copies
		// _userTitle and _userProfileImage into the stats.
		JToken tmpUserProfile = _dontDestroy.pWorld.worldData ["userProfile"] as JToken;
		JToken tmpUserStats = _dontDestroy.pWorld.worldData ["userStats"] as JToken;

		_userScreenName = tmpUserProfile.SelectToken ("screen_name").ToString ();
		_userWorldName = tmpUserStats.SelectToken ("world_name").ToString ();
		_userProfileImageID = tmpUserProfile.SelectToken ("profile_image_id").ToString ();
		_userTitleID = tmpUserProfile.SelectToken ("title_id").ToString ();
		// The image and title ids are looked up by the "id" field. Id "0" gives "default" and "-".
		_userProfileImage = GetProfileImage("id", tmpUserProfile.SelectToken ("profile_image_id").ToString ());
		_userTitle = GetTitle("id", tmpUserProfile.SelectToken ("title_id").ToString ());

		_userRank = tmpUserStats ["player_score"]["rank"].ToString ();
		_userScore = tmpUserStats ["player_score"]["total_score"].ToString ();

		_userStats = CorrectUserStats(tmpUserStats);
		_userProfile = tmpUserProfile;
	}

	public JToken CorrectUserStats(JToken preStats){
		// JToken is a reference type, so tmpStats is the same object as preStats and every change
		// below also changes the argument.
		JToken tmpStats = preStats;

		tmpStats ["user_title"] = _userTitle;
		tmpStats ["user_profile_image"] = _userProfileImage;

		JToken tmpSat = tmpStats ["satisfaction"];
		// Building satisfaction is the sum of three parts: normal 10, prestige 5 and demand 2 give
		// 17.
		tmpStats ["satisfaction"] ["buildings"] = (float)tmpSat ["normal"] + (float)tmpSat ["prestige"] + (float)tmpSat ["demand"];

		if (tmpSat ["syndicate"].ToString () == string.Empty) {
			// An empty syndicate value is replaced with 0 so readers always get a number.
			tmpSat ["syndicate"] = 0;
		}

		// Production adds the seven eu_h_* sources, imported trade included: coal 40, gas 10 and
		// the others 0 give 50.
		float totalProduction = float.Parse(tmpStats ["eu_h_coal"].ToString()); 
		      totalProduction += float.Parse(tmpStats ["eu_h_gas"].ToString());
		      totalProduction += float.Parse(tmpStats ["eu_h_water"].ToString());
		      totalProduction += float.Parse(tmpStats ["eu_h_wind"].ToString());
		      totalProduction += float.Parse(tmpStats ["eu_h_sun"].ToString());
		      totalProduction += float.Parse(tmpStats ["eu_h_bio"].ToString());
		      totalProduction += float.Parse(tmpStats ["eu_h_trade_in"].ToString());
		
		// Consumption is citizen use plus exported trade energy.
		float totalConsumption = float.Parse(tmpStats ["citizens_consumption"].ToString()) + float.Parse(tmpStats ["eu_h_trade_out"].ToString());

		tmpStats ["eu_total_production"] = totalProduction;
		tmpStats ["eu_total_consumption"] = totalConsumption;

		// in_trades 120 and out_trades 80 give a trade balance of 40.
		tmpStats ["trade_balance"] = float.Parse(tmpStats ["credits_balance"] ["in_trades"].ToString()) - float.Parse(tmpStats ["credits_balance"] ["out_trades"].ToString());

		// Writing back makes worldData hold the enriched stats.
		_dontDestroy.pWorld.worldData ["userStats"] = tmpStats;

		return tmpStats;
	}

	/// <summary>
	/// Finds the entry whose field named by index equals value. returnValue "id" gives its id,
	/// "profileImage" its image_path without the last four characters, so "avatars/cat.png" becomes
	/// "avatars/cat". No match gives an empty string.
	/// </summary>
	public string GetProfileImage(string index, string value, string returnValue = "profileImage"){
		JToken profileImages = _dontDestroy.pWorld.worldData ["profileImages"] as JToken;
		string profileImage = string.Empty;

		if (index == "id" && value == "0") {
			profileImage = "default";
		} else {
			AotSafe.ForEach<JToken> (profileImages, delegate(JToken image) {	
				if (image [index].ToString () == value) {
					if (returnValue == "id") {
						profileImage = image ["id"].ToString ();
					} else if (returnValue == "profileImage") {
						string _iteratePath = image ["image_path"].ToString();
						profileImage = _iteratePath.Substring (0, _iteratePath.Length - 4);
					}

					// This return leaves only the delegate, not GetProfileImage.
					return;
				}
			});
		}

		return profileImage;
	}

	public string GetTitle(string index, string value, string returnValue = "title"){
		JToken profileTitles = _dontDestroy.pWorld.worldData ["profileTitles"] as JToken;
		string title = string.Empty;

		if (index == "id" && value == "0") {
			title = "-";
		} else {
			AotSafe.ForEach<JToken> (profileTitles, delegate(JToken tmp_title) {		
				if (tmp_title [index].ToString () == value) {
					if (returnValue == "id") {
						title = tmp_title ["id"].ToString ();
					} else if (returnValue == "title") {
						// The title column is chosen by the current language, so language "de"
						// reads "title_de".
						title = tmp_title ["title_" + _dontDestroy.pLanguage].ToString ();
					}
					// As in GetProfileImage, this return ends only the delegate call.
					return;
				}
			});
		}

		return title;
	}

	public JToken GetTechnology(string level, string tech_tree){
		JToken techTree = _dontDestroy.pWorld.worldData ["technology"] as JToken;
		// If no entry matches level and tech_tree, the empty object is returned.
		JToken returnData = JToken.Parse ("{}");

		JToken userTechnologyCosts = null;
		if (_dontDestroy.pWorld.worldData ["userTechnologyCosts"].ToString () != string.Empty) {
			userTechnologyCosts = _dontDestroy.pWorld.worldData ["userTechnologyCosts"] as JToken;
		}

		AotSafe.ForEach<JToken> (techTree, delegate(JToken tmpTechnology) {	
			if (tmpTechnology ["level"].ToString () == level && tmpTechnology ["tech_tree"].ToString () == tech_tree) {
				// returnData is the matched worldData entry itself, so the fields added below are
				// written into worldData too.
				returnData = tmpTechnology;
				returnData ["title"] = tmpTechnology ["title_" + _dontDestroy.pLanguage];
				returnData ["description"] = tmpTechnology ["description_" + _dontDestroy.pLanguage];

				string affected = string.Empty;
				if(tmpTechnology["affected_classes"] != null && tmpTechnology["affected_classes"].ToString() != string.Empty){
					// affected_classes is a comma-separated list of building slugs. Each is
					// trimmed and lowercased, and the building titles are joined with newlines.
					string[] tmpAffectedBuildings = tmpTechnology["affected_classes"].ToString().Split(',');
					foreach(string tmpSlug in tmpAffectedBuildings){
						Building tmpBuilding = _dontDestroy.pGrid.GetWorldBuilding("slug", tmpSlug.Trim().ToLower());
						affected += affected == string.Empty ? tmpBuilding.title : "\n" + tmpBuilding.title;
					}
				}

				returnData ["affected_buildings"] = affected;

				if (userTechnologyCosts != null) {
					// The cost fields come from the single userTechnologyCosts object, not from
					// the matched entry. When it is absent they are set to empty strings.
					returnData ["development_duration"] = _dontDestroy.date_format(userTechnologyCosts ["sec"].ToString (), false);
					returnData ["development_credits_per_hour"] = userTechnologyCosts ["cr_h"].ToString ();
					returnData ["development_costs_tp"] = userTechnologyCosts ["tp"].ToString ();
				} else {
					returnData ["development_duration"] = string.Empty;
					returnData ["development_credits_per_hour"] = string.Empty;
					returnData ["development_costs_tp"] = string.Empty;
				}

				returnData ["effect"] = string.Empty;

				if(tmpTechnology["unlocks_slug"].ToString() != string.Empty){
					Building tmpBuilding = _dontDestroy.pGrid.GetWorldBuilding("slug", tmpTechnology["unlocks_slug"].ToString().Trim().ToLower());

					returnData ["effect"] = _dontDestroy.pLocalizedText.GetLocalizedLabel ("technology_label_unlocks_1") + " " +  tmpBuilding.title + " " + _dontDestroy.pLocalizedText.GetLocalizedLabel ("technology_label_unlocks_2");

				} else {
					string affectedKey = tmpTechnology ["affected_key"].ToString ();
					// A factor is turned into a percent change: 1.15 gives 15, 0.9 gives -10.
					double tmpFactor = Math.Round ((float.Parse(tmpTechnology ["factor"].ToString ()) * 100f) - 100f);

					switch (affectedKey) {
					case "running_cost":
						returnData ["effect"] = _dontDestroy.pLocalizedText.GetLocalizedLabel ("technology_factor_operating_costs");
						break;
					case "output":
						returnData ["effect"] = _dontDestroy.pLocalizedText.GetLocalizedLabel ("technology_factor_energy_output");
						break;
					case "satisfaction":
						returnData ["effect"] = _dontDestroy.pLocalizedText.GetLocalizedLabel ("technology_factor_satisfaction");
						break;
					case "pollution":
						returnData ["effect"] = _dontDestroy.pLocalizedText.GetLocalizedLabel ("technology_factor_pollution");
						break;
					}

					// Only positive values get a sign added, since negatives already carry "-": 15
					// gives "+15%". An affected_key outside the switch leaves just the number and
					// percent sign.
					returnData["effect"] = returnData ["effect"] + " " + (tmpFactor > 0 ? "+" : string.Empty) + _dontDestroy.number_format (tmpFactor.ToString ()) + "%";
				}
			
				// special techtrees need special cases...
				if (level == "9" && tech_tree == "wind") {					
					// Level 9 of the wind tree always shows this fixed label, with its <strong>
					// tags removed, whatever effect was built above.
					returnData ["effect"] = _dontDestroy.pLocalizedText.GetLocalizedLabel ("technology_extra_hpf").Replace("<strong>", string.Empty).Replace("</strong>", string.Empty);
				}
			
			}				
		});

		return returnData;
	}

	public JToken GetNetworkTechnology(string level, string tech_tree){
		// Matching works as in GetTechnology, and an empty object is returned when nothing
		// matches.
		JToken returnData = JToken.Parse ("{}");
		JToken tmpNetworkTechnologies = _dontDestroy.pWorld.worldData ["network_technologies"] as JToken;

		AotSafe.ForEach<JToken>(tmpNetworkTechnologies, delegate(JToken tmpTechnology){
			if (tmpTechnology ["level"].ToString () == level && tmpTechnology ["tech_tree"].ToString () == tech_tree) {
				returnData = tmpTechnology;
				returnData ["title"] = tmpTechnology ["title_" + _dontDestroy.pLanguage];
				returnData ["description"] = tmpTechnology ["description_" + _dontDestroy.pLanguage];
				returnData["effect"] = string.Empty;

				string affectedKey = tmpTechnology ["affected_key"].ToString ();
				// Same percent conversion as in GetTechnology, for example 1.2 gives 20.
				double tmpFactor = Math.Round ((float.Parse(tmpTechnology ["factor"].ToString ()) * 100f) - 100f);

				switch(affectedKey){
					case "migration":
					returnData["effect"] = _dontDestroy.pLocalizedText.GetLocalizedLabel("technology_network_factor_growth_rate");
					// Here "+" is always added, unlike the other cases, which rely on the number's
					// own sign.
					returnData["effect"] = returnData ["effect"] + " + " + _dontDestroy.number_format (tmpFactor.ToString ()) + "%";
					break;

					case "solo-technology":
					returnData["effect"] = _dontDestroy.pLocalizedText.GetLocalizedLabel("technology_network_factor_costs_duration");	
					returnData["effect"] = returnData ["effect"] + " " + _dontDestroy.number_format (tmpFactor.ToString()) + "%";
					break;

					case "running-cost-nonplant":
					returnData["effect"] = _dontDestroy.pLocalizedText.GetLocalizedLabel("technology_network_factor_running_costs");					
					returnData["effect"] = returnData ["effect"] + " " + _dontDestroy.number_format (tmpFactor.ToString()) + "% (" + _dontDestroy.pLocalizedText.GetLocalizedLabel ("network_technology_except_powerplants") + ")";
					break;

					case "solo-satisfaction":
					returnData["effect"] = _dontDestroy.pLocalizedText.GetLocalizedLabel("technology_network_factor_satisfaction");
					// This case shows the raw factor value with no percent conversion and no "%".
					returnData["effect"] = returnData ["effect"] + " + " + _dontDestroy.number_format (tmpTechnology ["factor"].ToString());
					break;
				}
			}
		});

		return returnData;
	}

}
