using UnityEngine;

/// <summary>
/// A countdown which runs along a progress bar from top to bottom. When caontdown
/// is complete, it either starts the next countdown in it's sequence or runs an action
/// on a building.
/// </summary>
public class Countdown : RENROFENBehaviour
{
    double _timeTotal = 0;
    double _timeLeft = 0;
    double _valid_from = 0;
    bool _showBar = false;
    string _additional_data = string.Empty;
    string _action = string.Empty;
    UISprite _bar = null;
    bool _showCountdown = true;
    UnityEngine.GameObject _container = null;
    bool running = false;
    string _originalValue = string.Empty;
	
	#region Accessors
	public string pAdditional_data
	{
		set { _additional_data = value; }
		get { return _additional_data; }
	}
	#endregion

    //Awake is always called before any Start functions. Used to get the resources that are used.
    void Awake()
    {
        if (this.transform.Find("cd_bar") != null)
            _bar = this.transform.Find("cd_bar").GetComponent<UISprite>();

        // The world map uses a larger bar and label; this assumes cd_bar_bg and cd_time exist
        // whenever cd_bar does.
        if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET)
        {
            UnityEngine.Transform barTransform = this.transform.Find("cd_bar");
            if(barTransform != null)
            {
                Transform barBgTransform = this.transform.Find("cd_bar_bg");
                UISprite bar = barTransform.GetComponent<UISprite>();
                UISprite bar_bg = barBgTransform.GetComponent<UISprite>();
                bar.height = bar_bg.height = 27;
                bar.width = bar_bg.width = 180;

                UILabel label = this.transform.Find("cd_time").GetComponent<UILabel>();
                label.fontSize = 20;
                label.width = 180;
                label.height = 20;
            }
        }
    }

    /// <summary>
    /// Starts the countdown with the provided arguments.
    /// </summary>
    /// <param name="time_total">Total time the countdown runs for.</param>
    /// <param name="valid_from">Timestamp at which the countdown ends.</param>
    /// <param name="action">The action to perform when the countdown finished.</param>
    /// <param name="show_bar">Whether or not the countdown will use a progress bar.</param>
    /// <param name="show_countdown_in_general">Whether or not the countdown will appear in the 'General' section.</param>
    /// <param name="countdown_container">Gui label which represents the countdown.</param>
    public void StartCountdown(double time_total, double valid_from, string action = "", bool show_bar = true, bool show_countdown_in_general = true, UnityEngine.GameObject countdown_container = null)
    {
        _timeTotal = time_total;
        _valid_from = valid_from;
        _showBar = show_bar;
        _action = action;
        _container = countdown_container;
        _showCountdown = show_countdown_in_general;
        if (_container != null){
            // The label's starting text is kept as a prefix, so each tick writes prefix plus
            // remaining time rather than appending to earlier text.
            _originalValue = _container.GetComponent<UILabel>().text;
        }
        UnityEngine.Transform barTransform = this.transform.Find("cd_bar");
        UnityEngine.Transform barBgTransform = this.transform.Find("cd_bar_bg");
        if (_bar != null)
        {
            _bar.fillAmount = 0;
            if (show_countdown_in_general == true)
            {
                if (show_bar == false)
                {
                    barTransform.gameObject.SetActive(false);
                    barBgTransform.gameObject.SetActive(false);
                }
                else
                {
                    barTransform.gameObject.SetActive(true);
                    barBgTransform.gameObject.SetActive(true);
                }
            }
            else
                this.gameObject.SetActive(false);
        }
        // The running flag blocks a second InvokeRepeating; a restart while running only updates
        // the fields, and the current repeating tick then reads them.
        if (!running)
        {
            running = true;
            InvokeRepeating("SetTimeAndBar", 0, 1);
        }
    }

    /// <summary>
    /// Stops the current countdown.
    /// </summary>
    public void StopCountdown()
    {
        CancelInvoke("SetTimeAndBar");
        running = false;
    }

    // Called every 1 second by the StartCountdown method as noted above.
    void SetTimeAndBar()
    {
        // Seconds remaining, measured from the shared global timestamp; this can be negative when
        // the end time has already passed.
        _timeLeft = _valid_from - _dontDestroy.GlobalTimestamp();
        //shouldn't ever be true but here just in case. Happens sometimes.
        if (!this.gameObject.activeInHierarchy && _showCountdown)
        {
            StopCountdown();
            return;
        }
        if (_container != null)
        {
            _container.GetComponent<UILabel>().text = _originalValue + _dontDestroy.date_format(_timeLeft.ToString(), true);
        }
        else
        {
            this.transform.Find("cd_time").GetComponent<UILabel>().color = Color.black;
            this.transform.Find("cd_time").GetComponent<UILabel>().text = _dontDestroy.date_format(_timeLeft.ToString(), true);
        }

        // When no total was given, or the time left exceeds it, the total grows to match the time
        // left so the fraction stays between 0 and 1.
        if (_timeTotal == 0 || _timeTotal < _timeLeft)
        {
            _timeTotal = _timeLeft;
        }
        if (_showBar)
        {
            double timePassed = _timeTotal - _timeLeft;

            // Fraction elapsed, in percent. Example: with a total of 100 and 25 left, 75 have
            // passed, giving 75 and a fill of 0.75.
            double percent_passed = (timePassed * 100) / _timeTotal;
            // A lerp factor of 1 returns the target value directly, so the bar jumps to the new
            // fill with no smoothing.
            float realPoint = Mathf.Lerp(_bar.fillAmount, (float)percent_passed / 100, 1);
            _bar.fillAmount = realPoint;
        }
        // Finishing needs a GridBuilding on the parent to update its slot; otherwise only the
        // "dev_tech" action finishes research, keyed by the parent object's name.
        if (_timeLeft <= 0)
        {
            StopCountdown();
            // The object is deactivated before the slot update, so the countdown does not run
            // again while the slot changes.
            this.gameObject.SetActive(false);
            if (this.transform.parent.GetComponent<GridBuilding>() != null){
                this.transform.parent.GetComponent<GridBuilding>().UpdateSlot(_action);
                _dontDestroy.pSoundHandler.PlayBuildFinished();

				if(_dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_building_info") == true)
					_dontDestroy.pEventTable.CloseWindow(null, new object[] { "GUIWindow_building_info" });
            }
            else
            {
                string tech_tree = string.Empty;
                if(_action == "dev_tech")
                {
                    tech_tree = this.gameObject.transform.parent.gameObject.name;
                    _dontDestroy.pInitGame.pGuis["GUIWindow_technology"].GetComponent<Technology>().FinishDevelopment(tech_tree);
                }
            }
            
        }
        // This decrement has no effect on display, because _timeLeft is recalculated from the
        // timestamp on every tick.
        _timeLeft--;
    }

}
