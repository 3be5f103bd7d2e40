/*
 * Holds inspector-assigned audio clips and maps building slugs, button method names and label keys
 * to them. The lookup methods only return clips; PlaySatisfactionSound and PlayBuildFinished play
 * them through the AudioSource on the same GameObject. _lastStatus carries state between
 * satisfaction calls, so the smiley sound plays only on a change to the happy status.
 */
using UnityEngine;
using System.Collections.Generic;	// list

public class RENROFENAudioClips : RENROFENBehaviour {
	public AudioClip constructionInfo;
	public AudioClip archievementEarned;
	public AudioClip buildFinished;
	public AudioClip demolish;
	public AudioClip extend;
	public AudioClip startBuild;
	public AudioClip upgrade;
	public AudioClip getReward;
	public AudioClip globalCancel;
	public AudioClip globalConfirm;
	public AudioClip setTradeOffer;
	public AudioClip buyTradeOffer;
	public AudioClip switchPage;
	public AudioClip researchTech;
	public AudioClip satisfactionSmiley;
	public AudioClip whaleSpawn;
	// Tanker clips
	public AudioClip[] tankerClips;	
	
	public AudioClip steamPP;
	public AudioClip quay;
	public AudioClip themePark;
	public AudioClip stadion;
	public AudioClip park;
	public AudioClip scienceCenter;
	public AudioClip hotel;

	// Production plants
	public AudioClip gridOrgaCenter;
	
	/// <summary>
	/// Status from the previous PlaySatisfactionSound call, updated on every call.
	/// </summary>
	private string _lastStatus = string.Empty;

	/// <summary>
	/// Only some public buildings and the grid organisation centers have a clip. Other production
	/// plants and unknown slugs return null, so callers must check for null.
	/// </summary>
	public AudioClip GetBuildingAudioClip(string buildingSlug) {
		switch (buildingSlug)
		{
		// Matching is exact and case-sensitive.
		case "srdcc":
			return scienceCenter;
		case "p_quay":
			return quay;
		case "p_theme_park":
			return themePark;
		case "p_park1":
		case "p_park2":
		case "p_park3":
			return park;
		case "p_stadium":
			return stadion;
		case "p_city_hotel":
		case "p_hotel_resort":
			return hotel;

		// Production plants
		case "goc": //grid organisation center
		case "sgoc": //small grid organisation center
			return gridOrgaCenter;
		case "bmpp": //biomass
		case "ccgpp": //fossil single cycle
		case "chp": //fossil combined heat and power
		case "cspp": //concentrated solar
		case "hpp": //hydro
		case "mcpp": //fossil multistage cycle
		case "nspp": //nuclear
		case "off-wp": //wind offshore
		case "on-wp": // wind onshore
		case "pvpp": // solar photovoltaic
		case "hvdcss": // high voltage direct current substation
		case "pspp": // pumped storage
		case "cfspp": // cryogenic fluid storage plant
			return null;

		default:
			return null;
		}
	}

	public AudioClip GetButtonAudioClip(string methodName, string labelKey) {
		// For these two methods, the first four characters of labelKey pick the clip: "upgrade"
		// gives "upgr" and so upgrade. A key shorter than four characters makes Substring throw,
		// and a null methodName throws on Equals.
		if (methodName.Equals("HandleTechnologyAction") || methodName.Equals("BuildingAction")) {
			labelKey = labelKey.Substring(0, 4);
			switch (labelKey) {
				case "deve": return researchTech;
				case "canc": return globalCancel;
				case "bull": return demolish;
				case "upgr": return upgrade;
				// "buil" and "star" share startBuild, just as "canc" and "stop" share
				// globalCancel.
				case "buil": 
				case "star": return startBuild;
				case "stop": return globalCancel;
				default: return null;
			}
		}
		else {
			// Other names match exactly; the empty name and any unlisted name both give
			// globalConfirm.
			switch (methodName) {
				case "LoadMainMenu":
				case "Login":
				case "StartGame":
				case "Play":
				case "ToggleWindow":
				case "HandleGraph":
				case "VisitUser":
				case "InviteUser":
				case "UpdateUserSettings":
				case "UpdateInputsByPlusMinus":
				case "HandleTechLevelRadio":
				case "HandleTechTreeRadio":
				case "Logout":
				case "ChangeLanguage":
				case "OpenAchievementPage":
				case "OpenRewardPage":
				case "OpenURL":
				case "ResetGame":
				case "ChangePassword":
				case "":
					return globalConfirm;
				case "CloseWindow":
					return globalCancel;
				case "BuyOffer":
					return buyTradeOffer;
				case "PlaceOffer":
					return setTradeOffer;
				case "ToggleTab":
				case "LoadHighscorePage":
					return switchPage;
				case "UnlockReward":
				case "HandleQuest":
					return getReward;
				case "btn_upgrade":
					return upgrade;
				case "btn_extend":
					return startBuild;
				default: return globalConfirm;
			}
		}
	}

	public void PlaySatisfactionSound(string status) {
		// Happy, happy plays once; happy, sad, happy plays twice, because _lastStatus is
		// overwritten on every call.
		if (status == "satisfaction_happy" && status != _lastStatus) {
			// Needs an AudioSource on this GameObject; without one, GetComponent returns null and
			// the next line throws.
			AudioSource source = gameObject.GetComponent<AudioSource>();
			source.clip = satisfactionSmiley;
			source.PlayOneShot(satisfactionSmiley);
		}
		_lastStatus = status;
	}

	public void PlayBuildFinished() {
		// PlayOneShot plays the given clip; setting source.clip as well also leaves it as the
		// source's current clip.
		AudioSource source = gameObject.GetComponent<AudioSource>();
		source.clip = buildFinished;
		source.PlayOneShot(buildFinished);
	}

	public AudioClip ConstructionSiteClip() {
		return constructionInfo;
	}
}
