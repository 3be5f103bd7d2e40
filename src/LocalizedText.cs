/*
 * Loads a per-language JSON translation dictionary from the server in a coroutine and serves
 * labels from it. Before each request, the LocalizedText held by _dontDestroy is seeded with a
 * small offline dictionary, so a few keys work even if the request fails. On success the parsed
 * file replaces that dictionary, and the optional toggled_action or the current scene decides what
 * runs next. On failure, the outcome depends on a fixed UTC cutoff: either the lost request is
 * handed to the connection check, or a shutdown notice window is shown. GetLocalizedLabel reads
 * langDict only once _loaded is set.
 */
using UnityEngine;
using System.Collections;
using Newtonsoft.Json.Linq;

public class LocalizedText : RENROFENBehaviour {
	/// <summary>
	/// JSON object keyed by translation key, replaced as a whole by SetOfflineDict and by each
	/// successful load.
	/// </summary>
	private JToken langDict;
	/// <summary>
	/// Gates GetLocalizedLabel; SetOfflineDict sets it too, so fallback keys can be read before any
	/// server response.
	/// </summary>
	private bool _loaded = false;
	/// <summary>
	/// Cleared only on the success path of GetLangFile; set from outside through pIsLoading.
	/// </summary>
	private bool _isLoading = false;
	
	private string _language = string.Empty;

	// Properties
	public JToken pLanguageData { get { return langDict; } set { langDict = value; } }
	public bool pIsLoading { get { return _isLoading; } set { _isLoading = value; } }
	public string pLanguage { get { return _language; } set { _language = value; } }
	
	/////////////////////////
	// Reload translation file for current language
	/////////////////////////
	public void UpdateLangFile(string toggled_action = "") {
		// Takes the language from _dontDestroy, not from this component's pLanguage;
		// toggled_action passes through to choose the follow-up step.
		StartCoroutine(GetLangFile(_dontDestroy.pLanguage, toggled_action));
	}

	/////////////////////////
	// Loading translation file
	/////////////////////////
	public IEnumerator GetLangFile(string language, string toggled_action = "") {
		// if offline create basic translation dict
		_dontDestroy.pLocalizedText.SetOfflineDict();
		
		HTTP.Request _result = null;
		int responseStatus = 0;
		string responseTxt = string.Empty;

		WWWForm FormData = new WWWForm();
		FormData.AddField(string.Empty, string.Empty);
		
		// A null language falls back to "en".
		if(language == null)
			language = "en";
	
		// request translation file from server
		_result = new HTTP.Request("GET", _connection.pServerURL + "/js/lang_gui/gui_lang_" + language + ".json");
		// wait max. 7 sec
		_result.timeout = 7000;
		_result.enableCookies = true;
		_result.acceptGzip = true;
		// With caching off, each call fetches the file again rather than reusing an earlier
		// response.
		_result.useCache = false;
		_result.headers.Set("Accept-Encoding", "gzip, deflate");
		_result.headers.Add("X-Requested-With", "XMLHttpRequest");
		
		// Suspends the coroutine until the request completes or the 7000 ms timeout ends it.
		yield return _result.Send();

		// A transport exception, a non-200 status, an empty body or a JSON parse error all end in
		// the catch block through thrown exceptions.
		try {
            if(_result.exception == null) {
				responseTxt = _result.response.Text;
				responseStatus = _result.response.status;

				if(responseStatus == 200 && responseTxt != string.Empty) {			
					// Replaces the offline dictionary wholesale, so fallback keys absent from the
					// server file no longer resolve.
					pLanguageData = JToken.Parse(responseTxt);

					if(toggled_action != string.Empty) {
						// "login" loads the game scene and "new_floating_account" asks
						// LoginHandler for input; any other non-empty action does nothing further.
						if(toggled_action == "login") {
              // Enum.GetName turns the device's scene type into its name, which LoadLevelAsync
              // then uses as the scene name.
              string gameSceneName = System.Enum.GetName(typeof(Scenes), _dontDestroy.pPlattform.pDevice.pSceneType);
              Application.LoadLevelAsync(gameSceneName);
						}
						else if(toggled_action == "new_floating_account") {
							GameObject go = GameObject.Find("_loginHandler");
							if(go != null)
								go.GetComponent<LoginHandler>().InitFloatingPlayerInput();
						}
					}
					else if(Application.loadedLevelName == "SplashScreen") {
						// Expects an object named _start carrying GameStart in the SplashScreen
						// scene; there is no null check here.
						GameObject.Find("_start").GetComponent<GameStart>().LoadingLangFileCompleted();
					}
					else if(_dontDestroy.pUser != null) {					
						
						// clean building list
						_dontDestroy.pBuildingList.Clear();

						// reload scene
						_dontDestroy.pPlattform.LoadScene();
					}
					// Reached only after a successful parse and follow-up; on failure both flags
					// keep their previous values.
					_isLoading = false;
					_loaded = true;
				}
				else
					throw new System.Exception();
			}
			else
				throw new System.Exception();
		}
		catch(System.Exception) {
			// Before a fixed UTC cutoff, failure is treated as a connection problem; from the
			// cutoff on, the shutdown notice is shown instead.
			if (System.DateTime.UtcNow < new System.DateTime(2016, 9, 12))
			{
				// set last request
				_connection.pLostURI = "/js/lang_gui/gui_lang_"+language+".json";
				// Path, HTTP method and a function name are recorded on _connection before
				// CheckInternetConnection is started.
				_connection.pLostHttpType = "GET";
				_connection.pLostFunctName = "LanguageFileLoaded";		
				
				// check internet connection
				StartCoroutine(_connection.CheckInternetConnection(false));
			}
			else
			{
				GameObject window = Instantiate(_dontDestroy.shutdownNoticeWindow) as GameObject;
			    window.transform.parent = FindObjectOfType<UIAnchor>().transform;
			    // Unity keeps world scale when the parent changes, so the local scale is reset to
			    // one under the UIAnchor.
			    window.transform.localScale = Vector3.one;
			}
		}
	}
	
	/////////////////////////
	// Create translation keys if translation file cannot be loaded (e.g. server error)
	/////////////////////////
	public void SetOfflineDict() {
		// A fresh empty object on each call discards whatever dictionary was loaded before.
		langDict = JToken.Parse("{}");
		langDict["gui_game_went_eol_title"] = "End of service";
		langDict["gui_game_went_eol_txt"] = "Dear player,\n\nUnfortunately, support for Power Matrix Game ended on Sept. 12th, 2016.\n\nWe hope you enjoyed the game.\n\nThe Power Matrix Game Team";
		
		// GERMAN
		if(_dontDestroy.pLanguage == "de") {
			langDict["main_loading_lbl"] = "Lade";
			langDict["error_main_headline"] = "Es ist ein Fehler aufgetreten";
			langDict["gui_alert_timeout"] = "Die Anfrage konnte nicht zeitnah bearbeitet werden. Bitte versuche es später nochmals.";
			langDict["gui_game_went_eol_title"] = "Hinweis zur Abschaltung";
			langDict["gui_game_went_eol_txt"] = "Lieber Spieler,\n\nleider wurde die Unterstützung für das Spiel Power Matrix Game am 12.09.2016 eingestellt.\n\nWir hoffen, Sie hatten viel Spaß mit dem Spiel.\n\nDas Team von Power Matrix Game";
		}
		// ENGLISH
		else if(_dontDestroy.pLanguage == "en") {
			langDict["main_loading_lbl"] = "Loading";
			langDict["error_main_headline"] = "An error has occured";
			langDict["gui_alert_timeout"] = "Request timeout. Please retry later.";
		}
		// SPANISH
		else if(_dontDestroy.pLanguage == "es") {
			langDict["main_loading_lbl"] = "Cargando";
			langDict["error_main_headline"] = "Se ha producido un error";
			langDict["gui_alert_timeout"] = "Solicitud de tiempo de espera. Vuelva a intentarlo más tarde";
		}
		// PORTUGUESE OR BRAZILIAN PORTUGUESE
		else if(_dontDestroy.pLanguage == "pt" || _dontDestroy.pLanguage == "br") {
			langDict["main_loading_lbl"] = "Baixar";
			langDict["error_main_headline"] = "Ocorreu um erro";
			langDict["gui_alert_timeout"] = "Não foi possível processar o pedido a tempo. Tente novamente mais tarde.";
		}
		// JAPANESE
		else if(_dontDestroy.pLanguage == "jp") {
			langDict["main_loading_lbl"] = "ロード";
			langDict["error_main_headline"] = "エラーが起きました。";
			langDict["gui_alert_timeout"] = "要求は時間内に実行できませんでした。";
		}
		// RUSSIAN
		else if(_dontDestroy.pLanguage == "ru") {
			langDict["main_loading_lbl"] = "Cкачать";
			langDict["error_main_headline"] = "Произошла ошибка";
			langDict["gui_alert_timeout"] = "Превышение лимита времени запроса. Повторите попытку позже.";
		}
		// POLISH
		else if(_dontDestroy.pLanguage == "pl") {
			langDict["main_loading_lbl"] = "Załadować";
			langDict["error_main_headline"] = "Wystąpił błąd";
			langDict["gui_alert_timeout"] = "Zapytanie nie mogło być teraz zrealizowane. Spróbuj jeszcze raz później.";
		}
		// Marks the fallback as usable so lookups succeed while the server file is still loading.
		_loaded = true;
	}
	
	/////////////////////////
	// Return translation
	/////////////////////////
	public string GetLocalizedLabel(string key) {
		// A null key throws here; surrounding whitespace is ignored, so " title " finds "title".
		key = key.Trim();
		string value = string.Empty;
		if(_loaded) {
			// available translation key
			if(langDict[key] != null) {
				// get mobile value
				if(langDict[key + "_mobile"] != null) {
					// A "_mobile" variant wins over the plain key; its pattern also turns hr tags
					// into newlines, which the plain pattern does not. For example, "a<br />b"
					// becomes "a\nb".
					value = System.Text.RegularExpressions.Regex.Replace(langDict[key + "_mobile"].ToString(), @"(<br */>)|(\[br */\])|(<ul*>)|(<li*>)|(</ul*>)|(</li*>)|(<hr*/>)|(<strong*>)|(</strong*>)", "\n");
				}
				else {
					value = System.Text.RegularExpressions.Regex.Replace(langDict[key].ToString(), @"(<br */>)|(\[br */\])|(<ul*>)|(<li*>)|(</ul*>)|(</li*>)|(<strong*>)|(</strong*>)", "\n");
				}
			}
		}
		return value;
	}
}
