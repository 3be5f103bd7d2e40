/*
 * Keeps one game object alive across scene loads and uses it as the shared home for game-wide
 * references, language settings, trade value tables and UI colours, plus helpers for popups,
 * number and duration formatting. Awake marks the object persistent, resolves the language, fills
 * the tables, then wires the sibling components and helper objects in an order where EventTable
 * comes last because it needs the connection and the instance reference. Update stamps the time
 * every frame, so a resume from pause can measure how long the app was away and log out or reload.
 * InitGame and SetLoaderBar are called from outside and must have run before HandleTabIn relies on
 * those fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public class DontDestroyOnLoad : RENROFENBehaviour {

	/// <summary>
	/// Prefabs cloned by HandleErrors and HandleTimeout; they need the child objects that those
	/// methods look up by name.
	/// </summary>
	public GameObject errorWindow;
	public GameObject successWindow;
	public GameObject timeoutWindow;

	public GameObject shutdownNoticeWindow;
	public GameObject shutdownNoticeRegisteredWindow;
	public GameObject shutdownNoticeUnregisteredWindow;

	[HideInInspector]
	public GameObject eolWindow;

	public List<Building> pBuildingList = new List<Building>();

	public bool autoLogedOut;

	/// <summary>
	/// Short language code such as "de" or "jp", written by GetLanguage in Awake and by
	/// UpdateLanguageCache.
	/// </summary>
	protected string _language = string.Empty;
	public string pLanguage
	{
		get { return _language; }
		set { _language = value; }
	}

	/// <summary>
	/// .NET culture name that number_format passes to CultureInfo.GetCultureInfo.
	/// </summary>
	protected string _cultureInfo = string.Empty;
	public string pCultureInfo
	{
		get { return _cultureInfo; }
		set { _cultureInfo = value; }
	}

	EventTable _EventTable;
	public EventTable pEventTable
	{
		get { return _EventTable;}
		set { _EventTable = value;}
	}

	// timestamp-difference between UTC and Local Server
	private double _timeDifference;
	/// <summary>
	/// Added to the local seconds in GlobalTimestamp to get server time.
	/// </summary>
	public double pTimeDifference
	{
		get { return _timeDifference;}
		set { _timeDifference = value;}
	}


    RENROFENAudioClips _soundHandler;
    public RENROFENAudioClips pSoundHandler
    {
        get { return _soundHandler; }
        set { _soundHandler = value; }
    }

	

	public UIAtlas Map;
	public UIAtlas MapWinter;

	/// <summary>
	/// Has no setter; it is created only in Awake.
	/// </summary>
	PlatformHandler _plattform;
	public PlatformHandler pPlattform
	{
		get { return _plattform; }
	}


	LocalizedText _localizedText;
	public LocalizedText pLocalizedText
	{
		get { return _localizedText; }
		set { _localizedText = value; }
	}


	World _world;
	public World pWorld
	{
		get { return _world; }
	}


	Grid _grid;
	public Grid pGrid
	{
		get { return _grid; }
		set { _grid = value; }
	}


	GUIDependent _GUIDependent;
	public GUIDependent pGUIDependent
	{
		get { return _GUIDependent; }
		set { _GUIDependent = value; }
	}


	GUIIndependent _GUIIndependent;
	public GUIIndependent pGUIIndependent
	{
		get { return _GUIIndependent; }
		set { _GUIIndependent = value; }
	}


	TutorialHandler _TutHandler;
	public TutorialHandler pTutHandler
	{
		get { return _TutHandler; }
		set { _TutHandler = value; }
	}


	WindowCacher _GUICache;
	public WindowCacher pGUICache
	{
		get { return _GUICache; }
		set { _GUICache = value; }
	}


	User _user;
	public User pUser
	{
		get { return _user; }
		set { _user = value; }
	}


	int _userStartWorldID;
	public int pUserStartWorldID
	{
		get { return _userStartWorldID; }
		set { _userStartWorldID = value; }
	}


	InitGame _initGame;
	public InitGame pInitGame
	{
		get { return this._initGame; }
		set { this._initGame = value; }
	}

	// GameObject that holds the InitGame.cs
	GameObject _initGO;
	public GameObject pInitGO
	{
		get { return this._initGO; }
		set { this._initGO = value; }
	}


	LoaderBar _loaderBar;
	public LoaderBar pLoaderBar
	{
		get { return this._loaderBar; }
		set { this._loaderBar = value; }
	}

	private Color32 _grey;
	public Color32 pGrey
	{
		get { return this._grey; }
		set { this._grey = value; }
	}

	private Color32 _orange;
	public Color32 pOrange
	{
		get { return this._orange; }
		set { this._orange = value; }
	}


	/// <summary>
	/// The getters hand out the list itself, so any change a caller makes is seen by every other
	/// reader.
	/// </summary>
	List<float> _eu_trade_energy;
	public List<float> pEU_trade_energy
	{
		get { return this._eu_trade_energy; }
	}

	List<float> _eu_trade_price;
	public List<float> pEU_trade_price
	{
		get { return this._eu_trade_price; }
	}

	List<float> _tech_trade_price;
	public List<float> pTech_trade_price
	{
		get { return this._tech_trade_price; }
	}

	/// <summary>
	/// Stays 0 until the first Update, and OnApplicationPause reads 0 as "no frame has run yet".
	/// </summary>
	private double _last_update = default(double);
	/// <summary>
	/// Set as a side effect of LocalTime and read by GlobalTimestamp.
	/// </summary>
	private double _local_time = default(double);

	/// <summary>
	/// Unity calls this after a scene loads: it records the scene name on the connection, lets the
	/// platform handler refresh its references to this object, and frees assets the old scene left
	/// behind.
	/// </summary>
	public void OnLevelWasLoaded()
	{
		if(_connection != null)
		{
			_connection.pSceneWithCall = Application.loadedLevelName;
		}
		
		if (_plattform != null) 
		{
			_plattform.HandleReferences (this);
		}
		Resources.UnloadUnusedAssets();
	}


	void Awake()
	{
		// Skips Unity's IMGUI layout pass for this behaviour.
		useGUILayout = false;
		DontDestroyOnLoad(gameObject);

		// The language must be known before it is handed to LocalizedText further down.
		GetLanguage();
		// Ascending value lists: 33 energy steps, 31 price steps and 20 tech price steps.
		_eu_trade_energy = new List<float>{50, 100, 150, 200, 250, 300, 400, 500, 600, 750, 1000, 1250, 1500, 1750, 2000, 2500, 3000, 4500, 5000, 6000, 7000, 8000, 10000, 12500, 15000, 17500, 20000, 25000, 30000, 35000, 40000, 45000, 50000};
		_eu_trade_price = new List<float>{0.5f, 0.6f, 0.7f, 0.8f, 0.9f, 1f, 1.1f, 1.2f, 1.3f, 1.4f, 1.5f, 1.6f, 1.7f, 1.8f, 1.9f, 2f, 2.1f, 2.2f, 2.3f, 2.4f, 2.5f, 2.75f, 3f, 3.25f, 3.5f, 3.75f, 4f, 4.25f, 4.5f, 4.75f, 5f};
		_tech_trade_price = new List<float>{25000, 30000, 35000, 40000, 45000, 50000, 60000, 70000, 80000, 90000, 100000, 125000, 150000, 200000, 250000, 300000, 350000, 400000, 450000, 500000};
		// Grey is opaque (214, 214, 214) and orange is opaque (255, 174, 0).
		_grey.r = 214;
		_grey.g = 214;
		_grey.b = 214;
		_grey.a = 255;
		
		_orange.r = 255;
		_orange.g = 174;
		_orange.b = 0;
		_orange.a = 255;
		
		
		// Each setup step has its own try so that a failure is logged and the later steps still
		// run; whatever failed stays null.
		try
		{
			_dontDestroy = this;
		}
		catch (Exception e)
		{
			Debug.LogError ("Could not find this " + e.ToString ());
		}
		
		try
		{
			// GetComponent yields null rather than an exception when the component is missing.
			_connection = gameObject.GetComponent<ServerConnection> ();
		}
		catch (Exception e)
		{
			Debug.LogError ("Could not find ServerConnection " + e.ToString ());
		}

		try
		{
			// The sprite scale is 1.1 on desktop and on tablets at least 1280 pixels wide,
			// otherwise 1. An object named "Sprite" must exist in the first scene.
			_plattform = new PlatformHandler ();
			_plattform.InitDevice (this);
			
			// for scale device - separate
			Vector3 scale = new Vector3(1, 1, 1);
			if(_plattform.pDevice.pSceneType == Scenes.SCENE_DESKTOP)
			{
				scale = new Vector3(1.1f, 1.1f, 1.1f);	
			}
			else if ((_plattform.pDevice.pSceneType == Scenes.SCENE_TABLET) && (Screen.width >= 1280))
			{
				scale = new Vector3(1.1f, 1.1f, 1.1f);
			}
			GameObject.Find ("Sprite").transform.localScale = scale;
			Resources.UnloadUnusedAssets();
		}
		catch (Exception e)
		{
			Debug.LogError ("Could not initialize PlatformHandler " + e.ToString ());
		}
		
		
		try
		{
			_soundHandler = gameObject.GetComponent<RENROFENAudioClips> ();
		}
		catch (Exception e)
		{
			Debug.LogError ("Could not initialize RENROFENAudioClips " + e.ToString ());
		}
		
		
		try
		{
			_localizedText = gameObject.GetComponent<LocalizedText> ();
			// LocalizedText gets the language only here; UpdateLanguageCache does not pass it on.
			_localizedText.pLanguage = _language;
		}
		catch (Exception e)
		{
			Debug.LogError ("Could not find LocalizedText " + e.ToString ());
		}
		
		
		try
		{
			_GUICache = gameObject.GetComponent<WindowCacher>();
		}
		catch (Exception e)
		{
			Debug.LogError ("Could not find WindowCacher " + e.ToString ());
		}
		
		
		try
		{
			_world = new World ();
			_world.FillProperties ();
		}
		catch (Exception e)
		{
			Debug.LogError ("Could not initialize World " + e.ToString ());
		}
		
		
		try
		{
			// Must follow the steps above, because it copies _dontDestroy and _connection.
			_EventTable = new EventTable ();
			_EventTable.DDOL = _dontDestroy;
			_EventTable.serverConnect = _connection;
		}
		catch (Exception e)
		{
			Debug.LogError ("Could not initialize RENROFENEvent " + e.ToString ());
		}
	}


	/// <summary>
	/// Stores the time of the latest frame in whole seconds; no frames run while paused, so after a
	/// pause it still holds the last active moment.
	/// </summary>
	void Update()
	{
		_last_update = LocalTime();
	}

	/// <summary>
	/// Unity passes false on resume; a resume is only handled if at least one frame has been
	/// stamped.
	/// </summary>
	public void OnApplicationPause(bool paused)
	{
		if(paused == false)
		{
			if(_last_update != default(double))
			{
				HandleTabIn();	
			}
		}
	}

	// after returning to the app: log out after a long absence, reload after a short one
	public void HandleTabIn()
	{
		// Seconds away are compared only while the InitGame object is active. Over 300 seconds,
		// the refresh alert is shown and a logout is posted with "LoadMainMenu" as the callback.
		// From 21 to 300 seconds, with the loader bar finished, the game reloads: 120 seconds away
		// gives ReloadGame. At 20 seconds or less nothing happens. The reload branch needs
		// SetLoaderBar to have run.
		double timeAway = LocalTime() - _last_update;

		if(_initGame != null && _initGame.gameObject.activeInHierarchy)
		{
			if(timeAway > 300)
			{
				HandleErrors("gui_alert_wait_till_refresh", "error", string.Empty);
				_connection.RegisterCall("/game/logout", "POST", "LoadMainMenu", null, null, string.Empty, new object[0]);
			}
			else if(timeAway > 20 && timeAway <= 300 && _loaderBar.pLoaded)
			{
				_EventTable.ReloadGame("true", new object[]{_language, "refreshApp"});
			}
		}

		// Runs on every resume and needs an object tagged "UIRoot" that has a UIPanel.
		GameObject uiRoot = GameObject.FindWithTag("UIRoot");
		uiRoot.GetComponent<UIPanel>().SetDirty();
	}

	private double LocalTime()
	{
		// Ticks since the Unix epoch, divided as integers into whole seconds: 15,000,000 ticks
		// (1.5 s) becomes 1. The string round trip gives the same integer as a double.
		long utcNow = System.DateTime.Now.ToUniversalTime().Ticks;
		long utcRef = new System.DateTime(1970, 1, 1).Ticks;
		
		long result = utcNow - utcRef;
		long seconds = result / TimeSpan.TicksPerSecond;

		string sec = seconds.ToString();
		double secDouble = double.Parse(sec);
		_local_time = Math.Floor(secDouble);
		
		return secDouble;
	}

	public double GlobalTimestamp()
	{
		// Uses the _local_time from the last LocalTime call, which Update keeps at most a frame
		// old: 1000 plus an offset of 3600.4 floors to 4600.
		double timestamp = _local_time + _timeDifference;
		return Math.Floor(timestamp);
	}


	public Device GetPlatform()
	{
		return _plattform.pDevice;
	}


	/// <summary>
	/// The labels are looked up by key. "error" and "success" each reuse a window found by name, so
	/// at most one of each is shown. Any other type shows no window, but the button lock below
	/// still applies.
	/// </summary>
	public void HandleErrors (string key, string type = "error", string headline_key = "error_main_headline")
	{
		string gui_label = _localizedText.GetLocalizedLabel(key);
		string headline =  _localizedText.GetLocalizedLabel(headline_key);

		if (type == "error")
		{
			GameObject existingWindow  	= GameObject.Find("ErrorWindow");
			GameObject popup 			= null;
			if(existingWindow != null)
			{
				popup = existingWindow;
			}
			else
			{
				// New windows go under the Base_GUI anchor or, failing that, the "UI Root (2D)"
				// panel; with neither present, the clone stays at the scene root.
				popup = Instantiate (errorWindow, new Vector2 (0, 0), Quaternion.identity) as GameObject;
				if (GameObject.Find ("Base_GUI") != null)
				{
					popup.transform.parent = GameObject.Find ("Base_GUI").transform.Find("GUICamera").Find("Panel_GUI").Find("Anchor_Center").transform;
					popup.transform.localScale = new Vector3 (1f, 1f, 1f);
				}
				else if (GameObject.Find("UI Root (2D)") != null)
				{
					popup.transform.parent = GameObject.Find("UI Root (2D)").transform.Find("Camera").Find("Anchor").Find("Panel").transform; 
					popup.transform.localScale = new Vector3(1f, 1f, 1f); 
				}
			}
			
			// The error prefab must have an "inner" child with a UILabel below it and a "headline"
			// child with a UILabel.
			popup.transform.Find ("inner").GetComponentInChildren<UILabel> ().text = gui_label;
			popup.transform.Find ("headline").GetComponent<UILabel> ().text =  headline;

			// Naming the clone lets later Find calls reuse it or remove it.
			popup.name = "ErrorWindow";
			// On desktop, 1.5 replaces the scale of 1 set above.
			if(_plattform.pDevice.pSceneType == Scenes.SCENE_DESKTOP)
			{
				popup.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
			}

			// Forces NGUI to rebuild the label, so a reused window shows its new text at once.
			popup.transform.Find ("inner").GetComponentInChildren<UILabel> ().MarkAsChanged();
			popup.transform.Find ("inner").GetComponentInChildren<UILabel> ().UpdateNGUIText();
		}
		else if (type == "success")
		{
			GameObject existingWindow  	= GameObject.Find("SuccessWindow");
			GameObject popup 			= null;
			if(existingWindow != null)
			{
				popup = existingWindow;	
			}
			else
			{
				popup = Instantiate (successWindow, new Vector2(0, 0), Quaternion.identity) as GameObject;
				if (GameObject.Find ("Base_GUI") != null ) 
				{
					popup.transform.parent = GameObject.Find("Base_GUI").transform.Find("GUICamera").Find("Panel_GUI").Find("Anchor_Center").transform;
					popup.transform.localScale = new Vector3 (1f, 1f, 1f);
				}
				else if(GameObject.Find("UI Root (2D)") != null)
				{
					// Success windows in the 2D root go under "_BtnPanel" instead of the panel the
					// other windows use.
					popup.transform.parent = GameObject.Find("UI Root (2D)").transform.Find("Camera").Find("Anchor").Find("Panel").Find("_BtnPanel").transform; 
					popup.transform.localScale = new Vector3 (1f, 1f, 1f); 
				}
			}

			popup.transform.Find ("inner").GetComponentInChildren<UILabel> ().text = gui_label;
			
			popup.name = "SuccessWindow";
			if(_plattform.pDevice.pSceneType == Scenes.SCENE_DESKTOP)
			{
				popup.transform.localScale = new Vector3(1.5f, 1.5f, 1.5f);
			}
		}

		// For the refresh alert, every active tagged button with a RENROFENButton is set inactive,
		// so no input is possible until the game reloads.
		if (key == "gui_alert_wait_till_refresh")
		{
			GameObject[] GUIBtns = GameObject.FindGameObjectsWithTag ("GUI_btn");
			if (GUIBtns.Length > 0) 
			{
                Aperture.AotSafe.ForEach(GUIBtns, delegate (GameObject GUIBtn) {
                    if(GUIBtn != null)
                    {
                        if(GUIBtn.activeInHierarchy == true)
                        {
                            RENROFENButton button = GUIBtn.GetComponent<RENROFENButton>();
                            if ( button != null)
                            {
                                if(GUIBtn.activeSelf)
                                {
                                    button.ToggleBtnState(BtnState.INACTIVE);
                                }
                            }
                        }
                    }
                });
			}
		}
	}

	/// <summary>
	/// Removes one error window and one success window by name; timeout windows are left alone.
	/// Destroy takes effect at the end of the frame.
	/// </summary>
	public void RemovePopups()
	{
		GameObject ErrTarget = GameObject.Find("ErrorWindow");
		
		if(ErrTarget != null)
		{
			Destroy (ErrTarget);
		}
		
		GameObject SucTarget = GameObject.Find("SuccessWindow");

		if(SucTarget != null)
		{
			Destroy(SucTarget);
		}
		
		Resources.UnloadUnusedAssets();
		
	}


	public void HandleTimeout()
	{
		// Always clones a new window; unlike HandleErrors it neither reuses an existing one nor
		// applies the desktop scale.
		GameObject popup = Instantiate (timeoutWindow, new Vector2(0, 0), Quaternion.identity) as GameObject;
		
		if (GameObject.Find ("Base_GUI") != null ) 
		{
			popup.transform.parent = GameObject.Find("Base_GUI").transform.Find("GUICamera").Find("Panel_GUI").Find("Anchor_Center").transform;
			popup.transform.localScale = new Vector3 (1f, 1f, 1f);
		}
		else if(GameObject.Find("UI Root (2D)") != null)
		{
			popup.transform.parent = GameObject.Find("UI Root (2D)").transform.Find("Camera").Find("Anchor").Find("Panel").transform; 
			popup.transform.localScale = new Vector3 (1f, 1f, 1f); 
		}
		
		popup.transform.Find ("inner").GetComponentInChildren<UILabel> ().text = pLocalizedText.GetLocalizedLabel("gui_alert_timeout");
		popup.name= "TimeoutWindow";
	}

	/// <summary>
	/// Needs objects named "_GUIDependent" and "_GUIIndependent" in the loaded scene, and a
	/// "btn_return_to_city" child under the main bottom menu, which is hidden.
	/// </summary>
	public void InitGame (InitGame i)
	{
		_initGame = i;
		_initGO = i.gameObject;
		
		_GUIDependent = GameObject.Find("_GUIDependent").GetComponent<GUIDependent>();
		_GUIIndependent = GameObject.Find("_GUIIndependent").GetComponent<GUIIndependent> ();

		GameObject button = _GUIIndependent.MainBottomMenu.transform.Find("btn_return_to_city").gameObject;
		button.SetActive(false);
	}
	
	public void SetLoaderBar(LoaderBar lb)
	{
		_loaderBar = lb;
	}
	
	
	/// <summary>
	/// Maps a language code to the stored code and culture; "jp" maps to ja-JP, "br" to pt-BR, and
	/// any unknown code falls back to en and en-US. The pair is saved so GetLanguage reads it on
	/// the next start.
	/// </summary>
	public void UpdateLanguageCache (string lang)
	{
		switch(lang)
		{
		
			case "de":
				_language = "de";
				_cultureInfo = "de-DE";
			break;
				
			case "en":
				_language = "en";
				_cultureInfo = "en-US";
				break;

			case "es":
				_language = "es";
				_cultureInfo = "es-ES";
				break;

			case "pt":
				_language = "pt";
				_cultureInfo = "pt-PT";
				break;

			case "ru":
				_language = "ru";
				_cultureInfo = "ru-RU";
				break;

			case "pl":
				_language = "pl";
				_cultureInfo = "pl-PL";
			break;
		
			case "jp":
				_language = "jp";
				_cultureInfo = "ja-JP";
				break;

			case "br":
				_language = "br";
				_cultureInfo = "pt-BR";
				break;

				default:
				_language = "en";
				_cultureInfo = "en-US";
				break;
		}
		
		PlayerPrefs.SetString("language", _language);
		PlayerPrefs.SetString("cultureInfo", _cultureInfo);
	}
	
	private string GetLanguage()
	{
		// With no saved language, Unity's SystemLanguage enum name is mapped to a code and
		// culture; this branch does not save anything to PlayerPrefs.
		if(PlayerPrefs.GetString("language", string.Empty) == string.Empty)
		{
			try
			{
				_language = Application.systemLanguage.ToString();
			}
			catch(Exception e)
			{
				Debug.LogError ("System-Language is null " + e.ToString ());
				_language = "English";
			}

			switch (_language) 
			{
			
			case "German":
				_language = "de";
				_cultureInfo = "de-DE";
				break;
				
			case "English":
				_language = "en";
				_cultureInfo = "en-US";
				break;

			case "Spanish":
				_language = "es";
				_cultureInfo = "es-ES";
				break;

			case "Portuguese":
				_language = "pt";
				_cultureInfo = "pt-PT";
				break;
				
			case "Russian":
				_language = "ru";
				_cultureInfo = "ru-RU";
				break;
				
			case "Polish":
				_language = "pl";
				_cultureInfo = "pl-PL";
				break;

			case "Japanese":
				_language = "jp";
				_cultureInfo = "ja-JP";
				break;

			case "Brasilian":
				_language = "br";
				_cultureInfo = "pt-BR";
				break;

				default:
				_language = "en";
				_cultureInfo = "en-US";
				break;
			}
		}
		else
		{
			_language = PlayerPrefs.GetString("language", "en");
			_cultureInfo = PlayerPrefs.GetString("cultureInfo", "en-US");
 		}

		return _language;
	}


	/// <summary>
	/// Parses with the current culture and returns an empty string if that fails. Math.Round rounds
	/// halves to even, so "2.5" with 0 decimals gives 2. Any result that rounds to zero is plain
	/// "0": "0.004" with 2 decimals gives "0". Other values get group separators: "1234.567" with 2
	/// decimals under de-DE gives "1.234,57".
	/// </summary>
	public string number_format (string number, int decimals = 0)
	{
		string output = string.Empty;
		
		double parsedNumber = 0;
		bool isNumber = false;
		
		isNumber = double.TryParse (number, out parsedNumber);
		if (isNumber)
		{
			double rounded = System.Math.Round (parsedNumber, decimals);
			
			if (rounded == 0)
			{
				output = "0";
			}
			else
			{
                CultureInfo cInfo = CultureInfo.GetCultureInfo(_cultureInfo);
                output = string.Format(cInfo, "{0:n" + decimals + "}", rounded);
            }
		}
		
		return output;
	}


	public string date_format (string seconds, bool countdown = false)
	{
		double sec_ret = 0;
		double min_ret = 0;
		double h_ret = 0;
		double d_ret = 0;

		// "93784" gives 1563 minutes and 4 seconds, then 26 hours, which becomes 2 after % 24,
		// then 3 minutes and 1 day. The output is "1 <day label> 02:03:04". Input that does not
		// parse makes double.Parse throw.
		sec_ret = double.Parse (seconds);
		min_ret = System.Math.Floor (sec_ret/60);
		sec_ret = sec_ret % 60;
		h_ret = System.Math.Floor (min_ret/60);
		h_ret = h_ret % 24;
		min_ret = min_ret % 60;
		d_ret = System.Math.Floor ((double.Parse (seconds) / 86400));

		string output = string.Empty;
		string sString = sec_ret.ToString();
		string minString = min_ret.ToString();
		string hString = h_ret.ToString();
		
		if (h_ret < 10)
		{
			hString = "0" + h_ret;
		}
		
		if (min_ret < 10)
		{
			minString = "0" + min_ret;
		}
		
		if (sec_ret < 10)
		{
			sString = "0" + sec_ret;
		}

		
		string d_lang = _dontDestroy.pLocalizedText.GetLocalizedLabel ("gui_label_day");
		
		// The plural label is used only for more than one day; 0 and 1 day both use the singular
		// label.
		if (d_ret > 1)
		{
			d_lang = _dontDestroy.pLocalizedText.GetLocalizedLabel ("main_short_days");
		}
		
		output = d_ret + " " + d_lang + " " + hString + ":" + minString + ":" + sString;
		
		
		// Countdowns drop the day part when it is 0 and also drop the hours when those are 0,
		// giving "mm:ss".
		if(countdown == true)
		{
			if(d_ret == 0)
			{
				output = hString + ":" + minString + ":" + sString;
			}
			
			
			if(d_ret == 0 && h_ret == 0)
			{
				output = minString + ":" + sString;
			}
		}
		
		return output;
	}


	/// <summary>
	/// Lets other code destroy a game object through this persistent instance.
	/// </summary>
	public void DestroyGO(GameObject go)
	{
		Destroy(go);
	}

	public string StripHTML (string html)
	{
		// Here * repeats only the letter before it, so <li*> matches <l>, <li> and <lii> but not
		// tags with attributes.
		string HTML = System.Text.RegularExpressions.Regex.Replace (html, @"(<br */>)|(\[br */\])|(<ul*>)|(<li*>)|(</ul*>)|(</li*>)", "\n"); // replaces line breaks and list tags with \n
		// <i*> also matches an empty <>.
		HTML = System.Text.RegularExpressions.Regex.Replace (HTML, @"(<strong*>)|(</strong*>)|(<i*>)|(</i*>)", string.Empty);	// removes these tags
		return HTML;
	}
}
