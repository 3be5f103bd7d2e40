/*
 * Turns the text typed into a UILabel into a translation key and later swaps in the translated
 * text. Awake keeps the raw text and splits it into a key and an optional method name. The first
 * OnEnable asks the shared language pool to load its file if needed. It then starts a coroutine
 * that waits one frame, looks the key up and writes the result back into the label.
 * _label_initialized stops later enables from repeating this.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

public class LocalizedLabel : RENROFENBehaviour {
	private LocalizedText _languagePool;
	public LocalizedText pLanguagePool {
		get { return _languagePool; }
		set { _languagePool = value; }
	}

	/// <summary>
	/// Set at the end of the first UpdateLabelContent run, even when no text was found, so later
	/// OnEnable calls skip HandleContent.
	/// </summary>
	private bool _label_initialized = false;
	public bool pLabelInitialized {
		get { return _label_initialized; }
		set { _label_initialized = value; }
	}

	private string _originalLabelValue = string.Empty;
	public string pOriginalLabelValue {
		get { return _originalLabelValue; }
		set { _originalLabelValue = value; }
	}

	private string _labelValue = string.Empty;
	public string pLabelValue {
		get { return _labelValue; }
		set { _labelValue = value; }
	}

	private string _labelMethod = string.Empty;
	public string pLabelMethod {
		get { return _labelMethod; }
		set { _labelMethod = value; }
	}

	void Awake(){
		// Without a shared localized text, nothing is captured and _languagePool stays null, so
		// HandleContent later does nothing.
		if (_dontDestroy != null && _dontDestroy.pLocalizedText != null) {
			_languagePool = _dontDestroy.pLocalizedText;
			UILabel tmpLabel = gameObject.GetComponent<UILabel> ();
			_originalLabelValue = tmpLabel.text;

			double tmpDouble = 0;
			// Text "score_label, GetScore" gives key "score_label" and method "GetScore". Text
			// with a comma that parses as a double matches neither branch and leaves _labelValue
			// empty.
			if (tmpLabel.text.IndexOf (",") > -1 && !double.TryParse (tmpLabel.text, out tmpDouble)) {
				string[] tmpValues = tmpLabel.text.Split (',');
				_labelValue = tmpValues [0].Trim ();
				_labelMethod = tmpValues [1].Trim ();

				// The raw text is blanked only when EventTable has a public method of that name.
				MethodInfo eventMethod = typeof(EventTable).GetMethod (_labelMethod);
				if (eventMethod != null) {
					tmpLabel.text = string.Empty;
				}

			} else if (tmpLabel.text.IndexOf (",") < 0) {
				_labelValue = tmpLabel.text;
				_labelMethod = string.Empty;
			}

			// @important: exact pixel calculation
			tmpLabel.keepCrispWhenShrunk = UILabel.Crispness.Always;
		}
	}

	public void OnEnable(){
		if (!_label_initialized) {
			HandleContent();
		}
	}

	void HandleContent(){
		if (_languagePool != null) {
			// Loading starts only when there is no data and no load is flagged yet, so labels
			// enabling together start a single load.
			if(_languagePool.pLanguageData == null && !_languagePool.pIsLoading){
				try{
					_languagePool.pIsLoading = true;        
					StartCoroutine(_languagePool.GetLangFile(_languagePool.pLanguage, string.Empty));
				} catch(System.Exception e){
					Debug.LogError("Couldn't find LocalizedLabel.cs " + e.ToString());
				}
			} 			

			StartCoroutine(UpdateLabelContent());
		}
	}
	
	/// <summary>
	/// The built-in table is checked before the pool. An empty result keeps the current text.
	/// </summary>
	public IEnumerator UpdateLabelContent(){
        Dictionary<string, string> offlineLanguageData = new Dictionary<string, string>();
        offlineLanguageData["mainmenu_taptostart_btn"] = "tap to start";
        offlineLanguageData["main_try_again"] = "Try again";

        string content = string.Empty;

        // needed for js stupidity
        yield return null;

        UILabel tmpLabel = GetComponent<UILabel>();

        if (tmpLabel.fontStyle == FontStyle.Bold)
        {
            tmpLabel.fontStyle = FontStyle.Normal;
        }

        if (offlineLanguageData.ContainsKey(pLabelValue))
        {
            content = offlineLanguageData[pLabelValue];
        } else {
            content = _languagePool.GetLocalizedLabel(pLabelValue);
        }

		if(content != string.Empty){
			UpdateLabel(content);
		}

		_label_initialized = true;
	}

	void UpdateLabel(string label_content){
		UILabel tmpLabel = gameObject.GetComponent<UILabel>();
		tmpLabel.text = label_content;
	}

}
