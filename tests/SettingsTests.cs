/*
 * These tests cover the settings: the locks on a floating account, the city's name, title and
 * image, the password, resetting and logging out. A floating account here is a player whose e_mail
 * is empty on the server. Registered stores the e-mail and password in PlayerPrefs before pressing
 * play, so the login uses them, and then opens the settings window. Each test changes the server's
 * player data and checks the requests sent, PlayerPrefs and the windows.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The settings: the floating account's locks, the city's name, title and image, the password,
// resetting the game and logging out.
public class SettingsTests
{
	/// <summary>
	/// Path prefix of the settings window.
	/// </summary>
	const string Settings = "GUIWindow_settings/";

	// A player who registered an e-mail address and logs in with it.
	static DontDestroyOnLoad Registered()
	{
		DontDestroyOnLoad ddol = Play.Boot();
		PlayerPrefs.SetString("client_email", "ada@example.org");
		PlayerPrefs.SetString("client_password", "analytical");
		// With stored credentials, a single play click logs straight in, without Login's second
		// click on the name step.
		Play.Do("click _loginHandler/play_btn play_now, HandleLoginButtons", "wait 5");
		Play.Click("_GUIIndependent/BottomSettingsHelp/btn_settings", "btn_settings, ToggleWindow");
		return ddol;
	}

	[Fact]
	public void AFloatingAccountMayNotResetUntilItIsRegistered()
	{
		Play.Boot();
		Play.Data("player")["e_mail"] = string.Empty;
		Play.Login();
		Play.Click("_GUIIndependent/BottomSettingsHelp/btn_settings", "btn_settings, ToggleWindow");
		GameObject settings = Play.Window("GUIWindow_settings");
		// For a floating account the password section is covered by its disable sprite and reset
		// is inactive.
		Assert.True(settings.transform.Find("settings_password/disable_sprite").gameObject.activeSelf);
		Assert.Equal(BtnState.INACTIVE, settings.transform.Find("settings_reset/reset_security_btn/reset_security_btn").GetComponent<RENROFENButton>().pBtnState);
		Assert.Equal(2, Play.Calls("/my/get_userdata").Count);
		// The floating state is also kept in PlayerPrefs as "active".
		Assert.Equal("active", PlayerPrefs.GetString("floating_account"));

		Play.Data("player")["e_mail"] = "ada@example.org";
		Play.Click(Settings + "CloseBtn", "btn_settings, CloseWindow");
		Play.Click("_GUIIndependent/BottomSettingsHelp/btn_settings", "btn_settings, ToggleWindow");
		settings = Play.Window("GUIWindow_settings");
		// Once the server has an e-mail, reopening the settings removes the floating_account key
		// and enables reset.
		Assert.False(PlayerPrefs.HasKey("floating_account"));
		Assert.Equal(BtnState.ACTIVE, settings.transform.Find("settings_reset/reset_security_btn/reset_security_btn").GetComponent<RENROFENButton>().pBtnState);
	}

	[Fact]
	public void TheCitysNameTitleAndImageAreChanged()
	{
		DontDestroyOnLoad ddol = Play.Boot();
		JToken rewards = Play.Data("reward_list_rewards");
		((JArray)rewards["titles"]).Add(Play.Data("title_list_all")[1].DeepClone());
		((JArray)rewards["profileimages"]).Add(Play.Data("profileimage_list_all")[1].DeepClone());
		// The second title and profile image were added to the player's rewards before login, so
		// both can be chosen.
		Play.Login();
		Play.Click("_GUIIndependent/PlayerInfoTab/SatisfactionMenu/user_title", "btn_user_settings, ToggleWindow");
		GameObject window = Play.Window("GUIWindow_user_settings");
		window.transform.Find("wrapper_cityname").GetComponentInChildren<UIInput>().value = "Abc";
		Play.Click("GUIWindow_user_settings/wrapper_cityname/btn_save", "cityname, UpdateUserSettings");
		// "Abc" is refused with an error, and only Newtown ever reaches /my/set_userdata.
		Assert.Equal("The name is too short.", Play.Text(GameObject.Find("ErrorWindow"), "inner"));
		window.transform.Find("wrapper_cityname").GetComponentInChildren<UIInput>().value = "Newtown";
		Play.Click("GUIWindow_user_settings/wrapper_cityname/btn_save", string.Empty);
		Assert.Equal(new[] { "worldname=Newtown" }, Play.Calls("/my/set_userdata"));
		Assert.Equal("Newtown", Play.Text(ddol.pGUIIndependent.SatisfactionMenu, "user_cityname"));
		// The new name is stored on the server as well.
		Assert.Equal("Newtown", (string)Play.Data("my_get_stats")["world_name"]);

		Play.Click("GUIWindow_user_settings/wrapper_title/title/title_02/item", string.Empty);
		Play.Click("GUIWindow_user_settings/wrapper_title/btn_save", "title, UpdateUserSettings");
		Play.Click("GUIWindow_user_settings/wrapper_profile_images/profile_images/engineer", string.Empty);
		Play.Click("GUIWindow_user_settings/wrapper_profile_images/btn_save", "profileimage, UpdateUserSettings");
		Play.Click("GUIWindow_user_settings/wrapper_profile_images/btn_save", string.Empty);
		// The image is saved twice but only one profile_image_id request goes out, so an unchanged
		// choice sends nothing.
		Assert.Equal(new[] { "title_id=2", "profile_image_id=2" }, Play.Calls("/my/set_reward"));
		Assert.Equal("2", (string)Play.Data("my_get_userdata")["profile_image_id"]);
		Assert.Equal("p0172_engineer_100px_v01_mh", ddol.pUser.pUserProfileImage);
		Play.Wait(11f);
		// The title label updates after the game's next refresh, hence the eleven-second wait.
		Assert.Equal("Engineer", Play.Text(ddol.pGUIIndependent.SatisfactionMenu, "user_title"));
		Assert.Equal("Engineer", ddol.pUser.pUserTitle);
		Assert.Equal("2", ddol.pUser.pUserProfileImageID);
	}

	[Fact]
	public void ThePasswordChangesForTheRightOldOneAndTheNextLoginUsesIt()
	{
		Registered();
		Transform password = Play.Window("GUIWindow_settings").transform.Find("settings_password");
		void Change(string old, string changed)
		{
			password.Find("input_passwort_current").GetComponent<UIInput>().value = old;
			password.Find("input_passwort_new").GetComponent<UIInput>().value = changed;
			password.Find("input_passwort_new_repeat").GetComponent<UIInput>().value = changed;
			Play.Click(Settings + "settings_password/btn_change", "btn_change_password, ChangePassword");
		}
		// A wrong old password and a three-letter new one both leave the stored password as it
		// was.
		Change("wrong", "babbage");
		Change("analytical", "bab");
		Assert.Equal("analytical", (string)Play.Data("player")["password"]);
		Assert.Equal("analytical", PlayerPrefs.GetString("client_password"));
		Change("analytical", "babbage");
		// All three attempts reach /my/set_userdata; only the last one changes the password.
		Assert.Equal(3, Play.Calls("/my/set_userdata").Count);
		Assert.Equal("babbage", (string)Play.Data("player")["password"]);
		// PlayerPrefs follows the server only after a successful change.
		Assert.Equal("babbage", PlayerPrefs.GetString("client_password"));

		GameObject area = new GameObject("settings_password_area");
		PlayerPrefs.SetString("client_password", string.Empty);
		// With an empty stored password, a new PasswordChangeArea starts with its disable sprite
		// shown.
		Assert.True(Engine.AddScript<PasswordChangeArea>(area).disableSprite.activeSelf);
	}

	[Fact]
	public void ResettingTheGameNeedsThePasswordAndStartsTheCityAgain()
	{
		DontDestroyOnLoad ddol = Registered();
		Play.Data("my_get_stats")["world_name"] = "Newtown";
		Play.Click(Settings + "settings_reset/reset_security_btn/reset_security_btn", "btn_reset_security, ToggleWindow");
		GameObject reset = Play.Window("GUIWindow_reset_security");
		reset.transform.Find("input_passwort_current").GetComponent<UIInput>().value = "wrong";
		Play.Click("GUIWindow_reset_security/btn_reset", "btn_reset, ResetGame");
		// A wrong password keeps the player in the game scene.
		Assert.Equal("SCENE_PHONE", Application.loadedLevelName);
		reset.transform.Find("input_passwort_current").GetComponent<UIInput>().value = "analytical";
		Play.Click("GUIWindow_reset_security/btn_reset", string.Empty);
		Assert.Equal(new[] { "password=wrong", "password=analytical" }, Play.Calls("/my/reset"));
		Assert.Equal("MainMenu", Application.loadedLevelName);
		// The right password returns to the main menu, and the world name goes back from Newtown
		// to Mytown.
		Assert.Equal("Mytown", (string)Play.Data("my_get_stats")["world_name"]);
	}

	[Fact]
	public void LoggingOutGoesBackToTheMainMenu()
	{
		DontDestroyOnLoad ddol = Registered();
		Play.Click(Settings + "btn_logout", "btn_logout, Logout");
		Assert.Single(Play.Calls("/game/logout"));
		Assert.Equal("MainMenu", Application.loadedLevelName);
		// Logging out clears the stored userStats to an empty string.
		Assert.Equal(string.Empty, ddol.pWorld.worldData["userStats"]);
	}
}
