/*
 * Steps through the login scene with clicks and typed input and checks what each path stores in
 * PlayerPrefs, which requests it sends and which scene it ends in. The paths are a new floating
 * account from play now with the rules for its name, an account the device already knows, login
 * with e-mail and password, a password request, and the register page. Refusals are read from the
 * error popup through Popup; a refused login stays in MainMenu and a finished one reaches
 * SCENE_PHONE.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The login scene's buttons: play now, the name, login with e-mail and password, a new password,
// register.
public class LoginTests
{
	const string Start = "_loginHandler/start_btn";
	const string Name = "_loginHandler/start_inp_name";

	/// <summary>
	/// Text of the first label under the error popup's inner object; with no popup open,
	/// GameObject.Find returns null and the call fails.
	/// </summary>
	static string Popup() { return GameObject.Find("ErrorWindow").transform.Find("inner").GetComponentInChildren<UILabel>().text; }

	[Fact]
	public void PlayNowMakesAnAccountAndTheNameFollowsTheRules()
	{
		Play.Boot();
		Play.Click("_loginHandler/play_btn", "play_now, HandleLoginButtons");
		// The device saves the token the server handed out, together with the server's default
		// name and the floating-account flag.
		string token = (string)Play.Data("player")["token"];
		Assert.Equal(token, PlayerPrefs.GetString("client_token"));
		Assert.Equal("Player4711", PlayerPrefs.GetString("client_screen_name"));
		Assert.Equal("active", PlayerPrefs.GetString("floating_account"));
		Assert.Equal(SystemInfo.deviceUniqueIdentifier, PlayerPrefs.GetString("client_id"));
		Assert.Equal("Player4711", GameObject.Find(Name).GetComponent<UIInput>().value);

		// Each bad name is typed over the previous one and refused: blank, three letters, 51
		// letters, one with a space, and one already taken.
		foreach (var (name, error) in new[] {
			("  ", "The name is too short."), ("Ada", "The name is too short."), (new string('a', 51), "The name is too long."),
			("Ada Lovelace", "The name may hold letters, digits, - and _ only."), ("grace_hopper", "This name is taken.") })
		{
			Play.Do("type " + Name + " " + name);
			Play.Click(Start, "startGameWithUsername, HandleLoginButtons");
			Assert.Equal(error, Popup());
			Assert.Equal("MainMenu", Application.loadedLevelName);
		}
		// Five names fail but only four reach /game/rename, so one of them is refused on the
		// device without a request.
		Assert.Equal(4, Play.Calls("/game/rename").Count);

		Play.Do("type " + Name + " Ada_Lovelace");
		Play.Click(Start, "startGameWithUsername, HandleLoginButtons");
		Play.Wait(4f);
		Assert.Equal("SCENE_PHONE", Application.loadedLevelName);
		Assert.Equal("Ada_Lovelace", PlayerPrefs.GetString("client_screen_name"));
		// The start request carries the chosen name together with the token from play now.
		Assert.Equal("screen_name=Ada_Lovelace&token=" + token + "&plattform=Android&sub_id=0&submit_login=Login", Play.Calls("/game/start").Last());
	}

	[Fact]
	public void ANameHoldingNullLoadsTheWorld()
	{
		DontDestroyOnLoad ddol = Play.Boot();
		Play.Click("_loginHandler/play_btn", "play_now, HandleLoginButtons");
		// The typed name contains the letters null; the world still loads and shows the name with
		// its city.
		Play.Do("type " + Name + " Annulla");
		Play.Click(Start, "startGameWithUsername, HandleLoginButtons");
		Play.Wait(4f);
		Assert.Equal("Annulla", Play.Text(ddol.pGUIIndependent.SatisfactionMenu, "user_screen_name"));
		Assert.Equal("Mytown", Play.Text(ddol.pGUIIndependent.SatisfactionMenu, "user_cityname"));
	}

	[Fact]
	public void AKnownAccountPlaysOnAtOnce()
	{
		Play.Boot();
		// Server and device hold the same token, and the stored client id equals this device's id,
		// so play now skips /game/play_now and starts at once.
		Play.Data("player")["token"] = "t-ada";
		PlayerPrefs.SetString("client_id", SystemInfo.deviceUniqueIdentifier);
		PlayerPrefs.SetString("client_token", "t-ada");
		PlayerPrefs.SetString("client_screen_name", "Player4711");
		PlayerPrefs.SetInt("started_once", 1);
		Play.Click("_loginHandler/play_btn", "play_now, HandleLoginButtons");
		Play.Wait(4f);
		Assert.Empty(Play.Calls("/game/play_now"));
		Assert.Equal("SCENE_PHONE", Application.loadedLevelName);
	}

	[Fact]
	public void LoginWithEmailKeepsTheCredentialsAndDropsTheFloatingAccount()
	{
		Play.Boot();
		// An old floating account is on the device, so logging in with an existing account first
		// shows the warning that it will be dropped.
		PlayerPrefs.SetString("floating_account", "active");
		PlayerPrefs.SetString("client_token", "t-old");
		Play.Click("_loginHandler/logWithExisting_btn", "loginWithExisting, HandleLoginButtons");
		Assert.True(GameObject.Find("_loginHandler/wrapper_login_delete_old").activeSelf);
		Play.Click("_loginHandler/wrapper_login_delete_old/go_on", "go_to_login, HandleLoginButtons");
		const string panel = "_loginHandler/wrapper_login/Anchor_Center/loginpanel/";

		// Only the name is typed; the empty password is refused without any start request.
		Play.Do("type " + panel + "login_inp_name ada@example.org");
		Play.Click(panel + "LoginBtn", "login, HandleLoginButtons");
		Assert.Equal("Your name or password is wrong.", Popup());
		Assert.Empty(Play.Calls("/game/start"));

		Play.Do("type " + panel + "login_inp_password wrong");
		Play.Click(panel + "LoginBtn", "login, HandleLoginButtons");
		Assert.Equal("Your name or password is wrong.", Popup());
		Assert.Equal("MainMenu", Application.loadedLevelName);
		// After a wrong password the login button is active again, so the player can retry.
		Assert.Equal(BtnState.ACTIVE, GameObject.Find(panel + "LoginBtn").GetComponent<RENROFENButton>().pBtnState);

		Play.Do("type " + panel + "login_inp_password analytical");
		Play.Click(panel + "LoginBtn", "login, HandleLoginButtons");
		Play.Wait(4f);
		Assert.Equal("SCENE_PHONE", Application.loadedLevelName);
		Assert.Equal("ada@example.org", PlayerPrefs.GetString("client_email"));
		Assert.Equal("analytical", PlayerPrefs.GetString("client_password"));
		// A successful login keeps the e-mail and password and removes the old token and the
		// floating flag.
		Assert.False(PlayerPrefs.HasKey("client_token"));
		Assert.False(PlayerPrefs.HasKey("floating_account"));
	}

	[Fact]
	public void AForgottenPasswordIsSentToAKnownAddress()
	{
		Play.Boot();
		Play.Click("_loginHandler/logWithExisting_btn", "loginWithExisting, HandleLoginButtons");
		Play.Click("_loginHandler/wrapper_login/Anchor_Center/loginpanel/ForgotPasswordBtn", "openForgottenPassword, HandleLoginButtons");
		const string window = "_loginHandler/wrapper_login/Anchor_Center/PasswordRequestWindow/";
		Play.Click(window + "request_btn", "requestPassword, HandleLoginButtons");
		Assert.Equal("No account has this e-mail address.", Popup());

		Play.Do("type " + window + "request_password_inp nobody@example.org");
		Play.Click(window + "request_btn", "requestPassword, HandleLoginButtons");
		// Exactly one call is recorded, so the earlier empty request sent nothing; the address is
		// form-encoded, with @ as %40.
		Assert.Equal(new[] { "email=nobody%40example.org" }, Play.Calls("/game/forgot_pw"));
		Assert.Equal("No account has this e-mail address.", Popup());

		Play.Do("type " + window + "request_password_inp ada@example.org");
		Play.Click(window + "request_btn", "requestPassword, HandleLoginButtons");
		Assert.Equal("We have sent you a new password.", GameObject.Find("SuccessWindow").transform.Find("inner").GetComponentInChildren<UILabel>().text);
		// On success the request window is gone from the scene.
		Assert.Null(GameObject.Find(window.TrimEnd('/')));
	}

	[Fact]
	public void RegisterOpensTheRegisterPageWithTheFloatingAccount()
	{
		Play.Boot();
		Play.Click("_loginHandler/play_btn", "play_now, HandleLoginButtons");
		var log = new StringWriter();
		// Console output is captured to read the OpenURL line, and restored in finally even when
		// the click throws.
		TextWriter console = Console.Out;
		Console.SetOut(log);
		try { Play.Click("_loginHandler/wrapper_start_username/RegisterBtn", "register, OpenURL"); }
		finally { Console.SetOut(console); }
		// The register address ends in the floating account's token after #.
		Assert.Contains("OpenURL https://www.register.example/en/m.register.html#" + Play.Data("player")["token"], log.ToString());
	}
}
