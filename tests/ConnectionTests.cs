/*
 * Drives the error and connection handling of DontDestroyOnLoad and ServerConnection: popup
 * windows under the GUI anchor, the message for each HTTP status, a login from elsewhere, a
 * stopped server and a resume after time away. Private members are reached by reflection:
 * HandleState is used to feed statuses, and _last_update to move the last update back. Host.Server
 * is stopped and started to cut the connection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using UnityEngine;
using Xunit;

// Errors, popups, timeouts, reconnect, forced logout and resume, as the server connection and the
// persistent object handle them.
public class ConnectionTests
{
	/// <summary>
	/// Reads the first label under the popup's inner child, and throws when no active window has
	/// that name.
	/// </summary>
	static string Popup(string name) { return GameObject.Find(name).transform.Find("inner").GetComponentInChildren<UILabel>().text; }

	[Fact]
	public void PopupsAreReusedByNameAndTheRefreshNoticeLocksTheButtons()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		Play.Do("click _GUIIndependent/MainBottomMenu/btn_menu_trade btn_trading, ToggleWindow");
		GameObject button = GameObject.Find("_GUIIndependent/MainBottomMenu/btn_menu_trade");

		// Two errors in a row leave one ErrorWindow, holding the later message, next to a separate
		// SuccessWindow.
		ddol.HandleErrors("error_1");
		ddol.HandleErrors("gui_alert_wait_till_refresh");
		ddol.HandleErrors("mobile_request_password_success", "success");
		Play.Wait(0.1f);
		Assert.Single(GameObject.Find("Base_GUI/GUICamera/Panel_GUI/Anchor_Center").transform.Cast<Transform>(), t => t.name == "ErrorWindow");
		Assert.Equal("You have been logged out. The game reloads.", Popup("ErrorWindow"));
		Assert.Equal("We have sent you a new password.", Popup("SuccessWindow"));
		// The refresh notice sets the open trade button inactive.
		Assert.Equal(BtnState.INACTIVE, button.GetComponent<RENROFENButton>().pBtnState);

		// RemovePopups clears both windows before the timeout message opens in its own
		// TimeoutWindow.
		ddol.RemovePopups();
		ddol.HandleTimeout();
		Play.Wait(0.1f);
		Assert.Null(GameObject.Find("ErrorWindow"));
		Assert.Null(GameObject.Find("SuccessWindow"));
		Assert.Equal("Request timeout. Please retry later.", Popup("TimeoutWindow"));
	}

	[Fact]
	public void EachHttpStatusShowsItsMessage()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		ServerConnection connection = ddol.GetComponent<ServerConnection>();
		// HandleState is private, so it is invoked by reflection with each status in turn.
		MethodInfo handleState = typeof(ServerConnection).GetMethod("HandleState", BindingFlags.NonPublic | BindingFlags.Instance);
		var shown = new Dictionary<int, string>();
		foreach (int status in new[] { 0, 302, 404, 500, 403 })
		{
			handleState.Invoke(connection, new object[] { status });
			shown[status] = Popup("ErrorWindow");
		}
		Assert.Equal("The request was aborted.", shown[0]);
		Assert.Equal("You have been logged out. The game reloads.", shown[302]);
		Assert.Equal("The page was not found.", shown[404]);
		Assert.Equal("The server could not read the request.", shown[500]);
		Assert.Equal("An unknown error occured.", shown[403]);

		// 503 opens the timeout window rather than the error window.
		handleState.Invoke(connection, new object[] { 503 });
		Assert.Equal("Request timeout. Please retry later.", Popup("TimeoutWindow"));
	}

	[Fact]
	public void AnAccountLoggedInElsewhereIsLoggedOutAfterThreeSeconds()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		var player = Play.Data("player");
		// A second client starts a game with the same screen name and token, so the next request
		// of this game fails.
		using (var other = new HttpClient())
			other.PostAsync(Host.Server.Url + "/game/start", new FormUrlEncodedContent(new Dictionary<string, string> {
				["screen_name"] = (string)player["screen_name"], ["token"] = (string)player["token"] })).Wait();
		Play.Click("_Grid/buildingWrapper/srdcc/srdcc", string.Empty);

		// Waits at most 100 steps of 0.1 seconds, ten seconds in all, for the error popup.
		for (int i = 0; i < 100 && GameObject.Find("ErrorWindow") == null; i++) Play.Wait(0.1f);
		Assert.Equal("An unknown error occured.", Popup("ErrorWindow"));
		Assert.Equal("SCENE_PHONE", Application.loadedLevelName);
		// Three seconds after the popup the main menu loads and autoLogedOut is set.
		Play.Wait(3f);
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.True(ddol.autoLogedOut);

		// Logged out while the building's window asked for its data, the next login shows it.
		Play.Wait(5f);
		// After five more seconds, a new login shows the building window's upgrade price again.
		Play.Login();
		Play.Click("_Grid/buildingWrapper/srdcc/srdcc", string.Empty);
		Assert.Equal("35,000", Play.Text(Play.Window("GUIWindow_building_info"), "building_active/area_upgrade/lbl_credits"));
	}

	[Fact]
	public void ALostConnectionCountsDownAndReplaysTheLostRequest()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		Host.Server.Stop();
		// Counts the language file requests before the outage, to show later that they resume.
		int polls = Play.Calls("/js/lang_gui/gui_lang_en.json").Count;
		Play.Wait(11f);
		// After 11 seconds without the server, the error popup starts with the timeout message
		// followed by more text, and the lost request's URI is kept.
		Assert.StartsWith("Request timeout. Please retry later. ... ", Popup("ErrorWindow"));
		Assert.False(ddol.GetComponent<ServerConnection>().pConnection);
		string lost = ddol.GetComponent<ServerConnection>().pLostURI;
		int lostCalls = Play.Calls(lost).Count;

		Play.Click("_Grid/buildingWrapper/srdcc/srdcc", string.Empty);

		// The building is clicked while the server is down. Within four seconds of the restart,
		// the lost request is sent again, the window shows its price, the connection flag is back
		// and the popup is gone.
		Host.Server.Start();
		Play.Wait(4f);
		Assert.Equal("35,000", Play.Text(Play.Window("GUIWindow_building_info"), "building_active/area_upgrade/lbl_credits"));
		Assert.True(ddol.GetComponent<ServerConnection>().pConnection);
		Assert.Null(GameObject.Find("ErrorWindow"));
		Assert.True(Play.Calls(lost).Count > lostCalls);
		Assert.True(Play.Calls("/js/lang_gui/gui_lang_en.json").Count > polls);
	}

	[Fact]
	public void ResumingAfterLongAwayLogsOutAndAfterAMinuteReloads()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		// _last_update is private. Moving it back while paused makes the resume look like time
		// spent away.
		FieldInfo lastUpdate = typeof(DontDestroyOnLoad).GetField("_last_update", BindingFlags.NonPublic | BindingFlags.Instance);

		Engine.Pause(true);
		// Sixty seconds away reloads in place: the scene stays, and the loader bar is unloaded and
		// loaded again within five seconds.
		lastUpdate.SetValue(ddol, (double)lastUpdate.GetValue(ddol) - 60);
		Engine.Pause(false);
		Play.Wait(0.5f);
		Assert.Equal("SCENE_PHONE", Application.loadedLevelName);
		Assert.False(ddol.pLoaderBar.pLoaded);
		Play.Wait(5f);
		Assert.True(ddol.pLoaderBar.pLoaded);

		Engine.Pause(true);
		// Four hundred seconds away logs out instead, with a single logout request and the main
		// menu within a second.
		lastUpdate.SetValue(ddol, (double)lastUpdate.GetValue(ddol) - 400);
		Engine.Pause(false);
		Assert.Equal("You have been logged out. The game reloads.", Popup("ErrorWindow"));
		Play.Wait(1f);
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Assert.Single(Play.Calls("/game/logout"));
	}
}
