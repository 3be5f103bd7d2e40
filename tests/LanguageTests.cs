/*
 * Checks where the game takes its language from and what follows from it. Before login the
 * device's system language decides, at start the world's language from the server decides, and
 * later the player's choice in settings decides. When a language file cannot be fetched, a notice
 * is shown. Further tests cover label lookup, HTML stripping and the offset between the server's
 * clock and the device's clock.
 */
using System;
using UnityEngine;
using Xunit;

// The language from the system, the login or the player's choice; translations and formats.
public class LanguageTests
{
	[Fact]
	public void TheSystemLanguageComesFirstAndTheWorldsLanguageAfterLogin()
	{
		// Set before boot and reset in finally, so later tests start from English even when an
		// assertion fails.
		Application.systemLanguage = SystemLanguage.German;
		try
		{
			DontDestroyOnLoad ddol = Play.Boot();
			Assert.Equal("de", ddol.pLanguage);
			Assert.Single(Play.Calls("/js/lang_gui/gui_lang_de.json"));
			Play.Do("click _loginHandler/play_btn play_now, HandleLoginButtons", "wait 1");
			Assert.Equal(new[] { "lang=de" }, Play.Calls("/game/play_now"));

			// The server now holds English for the player, so starting the game switches from
			// German and stores en with the en-US culture.
			Play.Data("player")["lang"] = "en";
			Play.Do("click _loginHandler/start_btn startGameWithUsername, HandleLoginButtons", "wait 5");
			Assert.Equal("en", ddol.pLanguage);
			Assert.Equal("en", PlayerPrefs.GetString("language"));
			Assert.Equal("en-US", PlayerPrefs.GetString("cultureInfo"));
			Assert.Equal("SCENE_PHONE", Application.loadedLevelName);
		}
		finally { Application.systemLanguage = SystemLanguage.English; }
	}

	[Fact]
	public void ChangingTheLanguageReloadsTheGameInIt()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		Play.Click("_GUIDependent/AnchorWrapper/Anchor_Center/GUIWindow_settings_language/de", "de, ChangeLanguage");
		Assert.Equal(new[] { "lang=de" }, Play.Calls("/my/set_language"));
		Play.Wait(5f);

		Assert.Equal("SCENE_PHONE", Application.loadedLevelName);
		Assert.Equal("de", PlayerPrefs.GetString("language"));
		Assert.Equal("de", (string)Play.Data("player")["lang"]);
		Assert.Equal("Heute", Play.Text(GameObject.Find("_GUIDependent/AnchorWrapper/Anchor_Center/GUIWindow_daily_login"), "inner/day_items/item_02/_day_lbl"));
		// German formatting groups thousands with a point, so 12000 citizens read 12.000.
		Assert.Equal("12.000", Play.Text(ddol.pGUIIndependent.RessourcesMenu, "btn_user_citizen"));
	}

	[Fact]
	public void LabelsTakeTheirTranslationTheMobileTextFirst()
	{
		DontDestroyOnLoad ddol = Play.Boot();
		Play.Click("_loginHandler/wrapper_start/forgotten", "openForgottenPassword, HandleLoginButtons");
		Assert.Equal("Forgot your\npassword?", Play.Text(GameObject.Find("_loginHandler/wrapper_start/forgotten"), "btn_label"));
		// Keys are trimmed before lookup, and an unknown key gives an empty string.
		Assert.Equal("Settings", ddol.pLocalizedText.GetLocalizedLabel(" gui_tooltip_settings "));
		Assert.Equal(string.Empty, ddol.pLocalizedText.GetLocalizedLabel("no_such_key"));
		// Both <br /> and [br /] become newlines and other tags are dropped, so a<br
		// /><strong>b</strong>[br /]c gives a, b and c on three lines.
		Assert.Equal("a\nb\nc", ddol.StripHTML("a<br /><strong>b</strong>[br /]c"));
	}

	[Fact]
	public void WithoutItsLanguageFileTheGameShowsTheEndOfServiceNotice()
	{
		string url;
		// The server is disposed when the using block ends and only its address is kept, so the
		// boot that follows finds no language file there.
		using (var gone = new GameServer.Server()) url = gone.Url;
		Host.Boot(url);
		Engine.Run(3f, false);

		Assert.Equal("SplashScreen", Application.loadedLevelName);
		DontDestroyOnLoad ddol = UnityEngine.Object.FindObjectOfType<DontDestroyOnLoad>();
		// Without the file, the loading label falls back to Loading.
		Assert.Equal("Loading", ddol.pLocalizedText.GetLocalizedLabel("main_loading_lbl"));
		Assert.Equal("Loading", GameObject.Find("Anchor/loading_lbl").GetComponent<UILabel>().text);
		Assert.NotNull(GameObject.Find("Anchor/shutdownNoticeWindow(Clone)"));
	}

	[Fact]
	public void ALanguageWithoutItsFileShowsTheNoticeInTheGame()
	{
		Play.InGame();
		Play.Click("_GUIDependent/AnchorWrapper/Anchor_Center/GUIWindow_settings_language/es", "es, ChangeLanguage");
		Play.Wait(5f);
		Assert.Single(Play.Calls("/js/lang_gui/gui_lang_es.json"));
		Assert.NotNull(GameObject.Find("Base_GUI/GUICamera/Panel_GUI/Anchor_Center/shutdownNoticeWindow(Clone)"));
	}

	[Fact]
	public void TheServersClockSetsTheGameTime()
	{
		DontDestroyOnLoad ddol = Play.Boot();
		// An hour apart within the same day, as the game takes the day from the device.
		int ahead = DateTime.Now.Hour < 12 ? 3600 : -3600;
		Host.Server.Clock = TimeSpan.FromSeconds(ahead);
		Play.Login();
		// The ranges allow a second or two to pass between the server's reply and the checks.
		Assert.InRange(ddol.pTimeDifference, ahead - 1, ahead);
		Assert.InRange(ddol.GlobalTimestamp() - DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ahead - 2, ahead);
	}
}
