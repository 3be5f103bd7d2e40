/*
 * Runs the login scene. It sizes and positions the start, login, delete-old and username panels
 * for the device, then starts a session from credentials kept in PlayerPrefs. PlayNow takes one of
 * four paths. A stored e-mail or password gives a registered login. A first start with a stored
 * token, id and name sets up a floating account. No stored client data at all asks the server to
 * create an account. Otherwise the stored token gives a floating login. Server replies are handled
 * by methods named StartGame or HandleLogin.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class LoginHandler : RENROFENBehaviour {
	public GameObject wrapper_start;
	public GameObject play_btn;
	public GameObject register_btn;
	public GameObject logWithExisting_btn;

	public GameObject wrapper_login;
	public GameObject login_panel;
	public GameObject login_inp_name;
	public GameObject login_inp_password;
	public GameObject back_btn;

	public GameObject request_password_window;
	public GameObject request_password_inp;
	public GameObject request_btn;

	public GameObject wrapper_login_delete_old;

	public GameObject wrapper_start_username;
	public GameObject start_inp_name;
	public GameObject start_btn;

	/// <summary>
	/// HandleNewFloatingAccount stores this, and InitFloatingPlayerInput places it in the name
	/// input.
	/// </summary>
	private string floatingScreenName = string.Empty;

	/// <summary>
	/// Only the start panel is visible before scaling begins. On phones the panels are scaled to
	/// 1.5, with moved anchors and tween targets; on tablets they are scaled to 1.0. The background
	/// sprite grows to 1.1 on phones and on tablets at least 1280 px wide.
	/// </summary>
	private void Awake() {
		this.ResetScene();
		Vector2 scale_portable = new Vector2(1.5f, 1.5f);
		Vector2 scale_tablet = new Vector2(1.0f, 1.0f);
		Vector3 scale_sprite = new Vector3(1.0f, 1.0f, 1.0f);

		if (_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE) {
			scale_sprite = new Vector3(1.1f, 1.1f, 1.1f);
		} else if (_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET && Screen.width >= 1280) {
			scale_sprite = new Vector3(1.1f, 1.1f, 1.1f);
		}

		GameObject.Find("Sprite").transform.localScale = scale_sprite;

		if (_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE) {
			this.wrapper_start.transform.localScale = scale_portable;
			this.wrapper_login.transform.localScale = scale_portable;
			this.wrapper_login_delete_old.transform.localScale = scale_portable;
			this.wrapper_start_username.transform.localScale = scale_portable;

			this.wrapper_start.transform.Find("Anchor_Bottom_Left").localPosition = new Vector3(-360f, -280f, 0f);
			this.wrapper_start.transform.Find("Anchor_Bottom_Right").localPosition = new Vector3(380f, -256f, 0f);
			this.wrapper_login.transform.Find("Anchor_Bottom_Left").localPosition = new Vector3(-260f, -160f, 0f);
			this.wrapper_login.transform.Find("Anchor_Center").localPosition = new Vector3(103f, 30f, 0f);
			this.wrapper_start_username.transform.Find("Anchor_Top_Left").localPosition = new Vector3(-360f, 275f, 0f);

			// On phones, moves the y end point of the slide-in tweens for the login panel and the
			// password window.
			wrapper_login.transform.Find("Anchor_Center").Find("loginpanel").GetComponent<TweenPosition>().to.y = 150f;
			wrapper_login.transform.Find("Anchor_Center").Find("PasswordRequestWindow").GetComponent<TweenPosition>().to.y = 100f;
		} else if (_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET) {
			this.wrapper_start.transform.localScale = scale_tablet;
			this.wrapper_login.transform.localScale = scale_tablet;
			this.wrapper_login_delete_old.transform.localScale = scale_tablet;
			this.wrapper_start_username.transform.localScale = scale_tablet;
		}
	}

	/// <summary>
	/// Shows only the start panel and hides the other three.
	/// </summary>
	public void ResetScene() {
		this.wrapper_start.SetActive(true);
		this.wrapper_login.SetActive(false);
		this.wrapper_login_delete_old.SetActive(false);
		this.wrapper_start_username.SetActive(false);
	}

	#region general

	private void Start() {
		// check for registrations start date
		if (PlayerPrefs.GetString("register_btn_active", "false") == "true") {
			// Shown only when the stored value is exactly the string "true"; a missing value
			// counts as "false".
			this.register_btn.SetActive(true);
		} else {
			this.register_btn.SetActive(false);
		}

		// check for shutdown notice
		DateTime warning_last_display = DateTime.Parse(PlayerPrefs.GetString("eol_warning_last_display", "2016-01-01T00:00:00.0000000Z"));

		// The notice appears once seven days have passed since the stored time. With nothing
		// stored, the default time is long past, so it appears.
		DateTime warning_next_display = warning_last_display.AddDays(7);
		DateTime now_time = DateTime.UtcNow;

		// A client counts as registered when either an e-mail or a password is stored.
		bool unregistered_client = (PlayerPrefs.GetString("client_email", string.Empty) == string.Empty && PlayerPrefs.GetString("client_password", string.Empty) == string.Empty);

		if (warning_next_display < now_time) {
			GameObject eol_wnd_instance = GameObject.Instantiate(unregistered_client ? _dontDestroy.shutdownNoticeUnregisteredWindow : _dontDestroy.shutdownNoticeRegisteredWindow);
			eol_wnd_instance.transform.parent = this.transform;
			eol_wnd_instance.transform.localScale = Vector3.one;

			// The window is parented to this object at unit scale and also kept in
			// _dontDestroy.eolWindow.
			_dontDestroy.eolWindow = eol_wnd_instance;
		}
	}

	#endregion

	#region start

	/// <summary>
	/// Hides the other two start buttons, and sets the pressed button to IDLE and grey before any
	/// request is made.
	/// </summary>
	public void PlayNow(RENROFENButton triggerButton) {
		if (this.logWithExisting_btn.activeInHierarchy) {
			this.logWithExisting_btn.SetActive(false);
		}

		if (this.register_btn.activeInHierarchy) {
			this.register_btn.SetActive(false);
		}

		triggerButton.ToggleBtnState(BtnState.IDLE);

		triggerButton.gameObject.GetComponentInChildren<UISprite>().color = Color.gray;

		Dictionary<string, string> form_data = new Dictionary<string, string>();

		if (PlayerPrefs.GetString("client_email", string.Empty) == string.Empty && PlayerPrefs.GetString("client_password", string.Empty) == string.Empty) {
			// started_once is set to 1 once the stored floating data has been used. After that,
			// later presses with the same stored data take the token login path below.
			if (PlayerPrefs.GetInt("started_once", 0) == 0 && PlayerPrefs.GetString("client_id", string.Empty) != string.Empty && PlayerPrefs.GetString("client_token", string.Empty) != string.Empty && PlayerPrefs.GetString("client_screen_name", string.Empty) != string.Empty) {
				JToken floatingData = JToken.Parse("{}");
				floatingData["token"] = PlayerPrefs.GetString("client_token", string.Empty);
				floatingData["screen_name"] = PlayerPrefs.GetString("client_screen_name", string.Empty);
				floatingData["lang"] = PlayerPrefs.GetString("language", "en");
				HandleNewFloatingAccount(floatingData);
				PlayerPrefs.SetInt("started_once", 1);
			} else if ((PlayerPrefs.GetString("client_id", string.Empty) == string.Empty && PlayerPrefs.GetString("client_token", string.Empty) == string.Empty && PlayerPrefs.GetString("client_screen_name", string.Empty) == string.Empty) ) {
				form_data.Clear();
				form_data["lang"] = (PlayerPrefs.GetString("language", _dontDestroy.pLanguage != null && _dontDestroy.pLanguage != string.Empty ? _dontDestroy.pLanguage : "en"));
				_connection.RegisterCall("/game/play_now", "POST", "HandleLogin", form_data, null, string.Empty, "play_and_create");
			} else {
				form_data.Clear();
				form_data["screen_name"] = PlayerPrefs.GetString("client_screen_name", string.Empty);
				form_data["token"] = PlayerPrefs.GetString("client_token", string.Empty);
				form_data["plattform"] = Application.platform.ToString();
				form_data["sub_id"] = "0";
				form_data["submit_login"] = "Login";
				// The screen name, token, button and "floating" are passed to RegisterCall after
				// the callback name.
				_connection.RegisterCall("/game/start", "POST", "StartGame", form_data, null, string.Empty, form_data["screen_name"], form_data["token"], triggerButton, "floating");
			}
		} else {
			// Also taken when only one of e-mail and password is stored. The other value is then
			// sent empty.
			form_data.Clear();
			form_data["e_mail"] = PlayerPrefs.GetString("client_email", string.Empty);
			form_data["password"] = PlayerPrefs.GetString("client_password", string.Empty);
			form_data["plattform"] = Application.platform.ToString();
			form_data["sub_id"] = "0";
			form_data["submit_login"] = "Login";
			_connection.RegisterCall("/game/start", "POST", "StartGame", form_data, null, string.Empty, form_data["e_mail"], form_data["password"], triggerButton, "registered");
		}
	}

	/// <summary>
	/// Stores the device id, token and screen name, and marks the account as floating. If the
	/// language is set, is not "null", and differs from both current language values, it switches
	/// language and reloads the texts with "new_floating_account". Otherwise it shows the name
	/// input at once.
	/// </summary>
	public void HandleNewFloatingAccount(JToken floatingData) {
		var device_uid = SystemInfo.deviceUniqueIdentifier;
		PlayerPrefs.SetString("client_id", device_uid);
		PlayerPrefs.SetString("client_token", floatingData["token"].ToString());
		PlayerPrefs.SetString("client_screen_name", floatingData["screen_name"].ToString());
		PlayerPrefs.SetString("floating_account", "active");
		floatingScreenName = floatingData["screen_name"].ToString();

		if (floatingData["lang"].ToString() != "null" && floatingData["lang"].ToString() != string.Empty && floatingData["lang"].ToString() != _dontDestroy.pLanguage && floatingData["lang"].ToString() != _dontDestroy.pLocalizedText.pLanguage) {
			_dontDestroy.pLanguage = floatingData["lang"].ToString();
			_dontDestroy.pLocalizedText.pLanguage = floatingData["lang"].ToString();
			_dontDestroy.pLocalizedText.UpdateLangFile("new_floating_account");
		} else {
			this.InitFloatingPlayerInput();
		}
	}

	/// <summary>
	/// Swaps the start panel for the username panel. On phones it centres the start button
	/// horizontally, uses a bold 20-point label, sets the hitbox to 200 by 38 and widens the sprite
	/// and label to 300. The input is prefilled with the stored screen name.
	/// </summary>
	public void InitFloatingPlayerInput() {
		this.wrapper_start.gameObject.SetActive(false);
		this.wrapper_start_username.gameObject.SetActive(true);

		if (_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE) {
			Transform btn_position = this.start_btn.transform;
			btn_position.localPosition = new Vector3(0f, btn_position.localPosition.y, 0f);

			UILabel button_label = btn_position.Find("btn_label").GetComponent<UILabel>();
			button_label.fontSize = 20;
			button_label.fontStyle = FontStyle.Bold;

			Transform button_hitbox_transform = btn_position.Find("btn_start");
			button_hitbox_transform.GetComponent<BoxCollider>().size = new Vector3(200f, 38f, 0f);
			button_hitbox_transform.Find("btn_sprite").GetComponent<UISprite>().width = 300;
			button_label.width = 300;
		}

		this.start_inp_name.GetComponent<UIInput>().value = floatingScreenName;
	}

	#endregion

	#region old account handling

	/// <summary>
	/// If a floating account is active and GoOnBtn is false, shows the delete-old panel. If GoOnBtn
	/// is true or no floating account is stored, opens the login panel with the password window
	/// closed. Any other floating_account value with GoOnBtn false only hides the start panel.
	/// </summary>
	public void HandleLoginWrapper(bool GoOnBtn = false) {
		this.wrapper_start.SetActive(false);
		if (PlayerPrefs.GetString("floating_account", string.Empty) == "active" && !GoOnBtn) {
			this.wrapper_login_delete_old.SetActive(true);
		} else if (PlayerPrefs.GetString("floating_account", string.Empty) == string.Empty || GoOnBtn) {
			this.request_password_window.SetActive(false);
			this.wrapper_login_delete_old.SetActive(false);
			this.wrapper_login.SetActive(true);

			if (_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE) {
				Transform login_panel_transform = this.wrapper_login.transform.Find("Anchor_Center").Find("loginpanel");

				UILabel loginbtn_label = login_panel_transform.Find("LoginBtn").Find("btn_label").GetComponent<UILabel>();
				loginbtn_label.fontSize = 20;
				loginbtn_label.fontStyle = FontStyle.Bold;

				UILabel forgot_label = login_panel_transform.Find("ForgotPasswordBtn").Find("btn_label").GetComponent<UILabel>();
				forgot_label.fontSize = 14;
			}

			// Turns off the login panel's slide tween.
			this.login_panel.GetComponent<TweenPosition>().enabled = false;
		}
	}

	public void HandlePasswordRequest(bool visible) {
		this.request_password_window.SetActive(visible);
	}

	/// <summary>
	/// Both inputs are trimmed. If either is empty, an error is shown and the button is set back to
	/// ACTIVE; otherwise a registered login is queued and the button is set to IDLE and grey.
	/// </summary>
	public void Login(RENROFENButton triggerButton) {
		Dictionary<string, string> form_data = new Dictionary<string, string>();

		string username = login_inp_name.GetComponent<UIInput>().value.Trim();
		string password = login_inp_password.GetComponent<UIInput>().value.Trim();

		if (username == string.Empty || password == string.Empty) {
			_dontDestroy.HandleErrors("login_error_p", "error", "login_error_h1");

			triggerButton.ToggleBtnState(BtnState.ACTIVE);
			return;
		}

		form_data.Clear();
		form_data["e_mail"] = username;
		form_data["password"] = password;
		form_data["plattform"] = Application.platform.ToString();
		form_data["sub_id"] = "0";
		form_data["submit_login"] = "Login";
		_connection.RegisterCall("/game/start", "POST", "StartGame", form_data, null, string.Empty, username, password, triggerButton, "registered");

		triggerButton.ToggleBtnState(BtnState.IDLE);
		triggerButton.gameObject.GetComponentInChildren<UISprite>().color = Color.gray;
	}

	#endregion
}
