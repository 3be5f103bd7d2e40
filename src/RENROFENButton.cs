/*
 * Wraps a UI button: Awake hides a sibling named "idle", finds the button's label and saves its
 * four sprite names, and seeds the extra-data table with empty values. InitButton, run once from
 * Start or Trigger, reads the label key and method name from the label's LocalizedLabel, registers
 * them with the shared world, and picks a click sound. OnClick and Trigger lead to BtnClick, which
 * hands the method name and this button to the shared event object. ToggleBtnState changes the
 * collider, sprites, label colours and the clickable flag, which OnClick checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Aperture;

public class RENROFENButton : RENROFENBehaviour {
    private bool _initialized = false;

    public bool pInitialized
    {
        get { return _initialized; }
        set { _initialized = value; }
    }

    private bool _activated = false;

    public bool pActivated
    {
        get { return _activated; }
        set { _activated = value; }
    }

    /// <summary>
    /// Window name computed by the last toggle or close click in BtnClick and passed to
    /// InterpretBtn.
    /// </summary>
    string _window_name;

    /// <summary>
    /// Label key as it was before InitButton appended the object name; set only if still empty at
    /// that point.
    /// </summary>
    private string _btnOriginalKey = string.Empty;
    public bool CloseOpenWindows = true;
    public string pBtnOriginalKey
    {
        get { return _btnOriginalKey; }
        set { _btnOriginalKey = value; }
    }

    /// <summary>
    /// Extra values that other code can set before a click; BtnClick reads "interface_to_toggle"
    /// and writes "interface_function_to_call".
    /// </summary>
    private Dictionary<string, string> _additionalData = new Dictionary<string, string>();

    public Dictionary<string, string> pAdditionalData
    {
        get { return _additionalData; }
        set { _additionalData = value; }
    }

    /// <summary>
    /// Only ToggleBtnState sets this, and it stores the value even when the button is inactive and
    /// nothing else changes.
    /// </summary>
    private BtnState _btnState;

    public BtnState pBtnState
    {
        get { return _btnState; }
    }

    /// <summary>
    /// The four sprite fields are copied from the UIImageButton in Awake, so ToggleBtnState can put
    /// them back after showing the disabled or pressed sprite.
    /// </summary>
    private string _normalSprite = string.Empty;

    public string pNormalSprite
    {
        get { return _normalSprite; }
        set { _normalSprite = value; }
    }

    private string _hoverSprite = string.Empty;

    public string pHoverSprite
    {
        get { return _hoverSprite; }
        set { _hoverSprite = value; }
    }

    private string _pressedSprite = string.Empty;

    public string pPressedSprite
    {
        get { return _pressedSprite; }
        set { _pressedSprite = value; }
    }

    private string _disabledSprite = string.Empty;

    public string pDisabledSprite
    {
        get { return _disabledSprite; }
        set { _disabledSprite = value; }
    }

    private UILabel _functionLabel;

    public UILabel pFunctionLabel
    {
        get { return _functionLabel; }
        set { _functionLabel = value; }
    }

    /// <summary>
    /// Empty means OnClick does nothing; InitButton fills it from the label when it was not set
    /// manually.
    /// </summary>
    private string _methodName = string.Empty;

    public string pMethodName
    {
        get { return _methodName; }
        set { _methodName = value; }
    }

    private string _labelKey = string.Empty;

    public string pLabelKey
    {
        get { return _labelKey; }
        set { _labelKey = value; }
    }
    
    private UIPlaySound _uiPlaySound;
    private RENROFENAudioClips _renrofenAudClips;

    protected void Awake() {
        // Every new button starts with its "idle" sibling hidden; only the IDLE state shows it
        // again.
        Transform parentTransform = gameObject.transform.parent;
        if(parentTransform != null) {
            Transform idleElement = parentTransform.Find("idle");
            if(idleElement != null) {
                idleElement.gameObject.SetActive(false);
            }
        }

        _functionLabel = gameObject.GetComponentInChildren<UILabel>();
        
        // Each object yielded here that has a UILabel overwrites the pick from
        // GetComponentInChildren, so the last one found wins.
        Aperture.AotSafe.ForEach(gameObject.transform, (tmpObject) => {
            if(tmpObject.GetComponent<UILabel>() != null) {
                _functionLabel = tmpObject.GetComponent<UILabel>();
            }
        });


        UIImageButton uiImgButton = gameObject.GetComponent<UIImageButton>();
        if(uiImgButton != null) {
            uiImgButton.pixelSnap = false;
            _normalSprite = uiImgButton.normalSprite;  
            _hoverSprite = uiImgButton.hoverSprite;
            _pressedSprite = uiImgButton.pressedSprite;
            _disabledSprite = uiImgButton.disabledSprite;
        }

        // Every key the code reads is added here with an empty value, so the indexer lookup in
        // BtnClick finds the key instead of throwing. Add throws on a duplicate key, so each key
        // may appear only once.
        _additionalData.Add("interface_to_toggle", string.Empty);
        _additionalData.Add("interface_function_to_call", string.Empty);
        _additionalData.Add("building_id", string.Empty);
        _additionalData.Add("building_user_id", string.Empty);
        _additionalData.Add("field_id", string.Empty);
        _additionalData.Add("url", string.Empty);
        _additionalData.Add("built", string.Empty);
        _additionalData.Add("locked", string.Empty);
        _additionalData.Add("can_be_built", string.Empty);
        _additionalData.Add("user_id", string.Empty);
        _additionalData.Add("user_name", string.Empty);
        _additionalData.Add("user_token", string.Empty);
        _additionalData.Add("sub_id", string.Empty);
        _additionalData.Add("highscore_page", string.Empty);
        _additionalData.Add("network_id", string.Empty);
        _additionalData.Add("network_highscore_page", string.Empty);
        _additionalData.Add("network_member_page", string.Empty);
        _additionalData.Add("network_member_page_role", string.Empty);
        _additionalData.Add("network_trade_kind", string.Empty);
        _additionalData.Add("network_trade_duration", string.Empty);
        _additionalData.Add("network_trade_type", string.Empty);
        _additionalData.Add("network_contract_type", string.Empty);
        _additionalData.Add("network_profile_type", string.Empty);
        _additionalData.Add("network_unlocked_technology", string.Empty);
        _additionalData.Add("donation_tech_tree", string.Empty);
        _additionalData.Add("donation_tech_level", string.Empty);
        _additionalData.Add("page", string.Empty);
        _additionalData.Add("page_direction", string.Empty);
        _additionalData.Add("category", string.Empty);
        _additionalData.Add("achievement_id", string.Empty);
        _additionalData.Add("reward_id", string.Empty);
        _additionalData.Add("reward_rel", string.Empty);
        _additionalData.Add("quest_path", string.Empty);
        _additionalData.Add("message_id", string.Empty);
        _additionalData.Add("tech_tree", string.Empty);
        _additionalData.Add("tech_level", string.Empty);
        _additionalData.Add("action", string.Empty);
        _additionalData.Add("time_range", string.Empty);
        _additionalData.Add("offer_id", string.Empty);
        _additionalData.Add("menu_access", string.Empty);
        _additionalData.Add("switch_to_content", string.Empty);
        _additionalData.Add("message_user", string.Empty);
    }

    protected void Start() {
        if(!_initialized) {
            InitButton();
        }
    }

    /// <summary>
    /// Sets the write method manually.
    ///  WARNING: This does NOT call the method you are using.
    /// </summary>
    /// <param name="methodName">Method name.</param>
    public void SetMethodManually(string methodName) {
        // Also writes the name to the label's LocalizedLabel, which InitButton reads when the
        // field is empty. This assumes _functionLabel was found in Awake and has that component.
        _methodName = methodName;
        this._functionLabel.GetComponent<LocalizedLabel>().pLabelMethod = methodName;
    }

    /// <summary>
    /// Sets the write label manually.
    ///  WARNING: This does NOT switch the label of the button.
    /// </summary>
    /// <param name="labelName">Label name.</param>
    public void SetLabelManually(string labelName) {
        // Called before InitButton, this value becomes the base key that gets the object-name
        // suffix.
        _labelKey = labelName;
        this._functionLabel.GetComponent<LocalizedLabel>().pLabelValue = labelName; 
    }

    /// <summary>
    /// Runs once per button because every call appends the suffix to _labelKey again; Start and
    /// Trigger check _initialized first.
    /// </summary>
    public void InitButton() {      	
        if(this._labelKey == string.Empty) {
            this._labelKey = this._functionLabel.GetComponent<LocalizedLabel>().pLabelValue;
        }

        if(this._methodName == string.Empty) {
            this._methodName = this._functionLabel.GetComponent<LocalizedLabel>().pLabelMethod;
        }

        // The event object is made here and BtnClick uses it, so a click needs InitButton to have
        // run.
        this._renrofenEvent = new RENROFENEvent(RENROFENBehaviour._dontDestroy.pEventTable);
        
        // The original key is saved before the suffix is added below.
        if(_btnOriginalKey == string.Empty) {
            _btnOriginalKey = _labelKey;
        }

        // The suffix makes each button's key unique per object. For example, label key "Build" on
        // object "btn_ok" becomes "Build_btn_ok", which is registered here and removed again in
        // OnDestroy.
        this._labelKey = _labelKey + "_" + gameObject.name; 
       
        RENROFENBehaviour._dontDestroy.pWorld.SetCallProperties(this._labelKey, this._methodName);

        try {
            // If either lookup gives null, the clip assignment below throws and the last catch
            // logs it. _initialized is still set afterwards.
            this._uiPlaySound = gameObject.GetComponent<UIPlaySound>();
        } catch(Exception e) {
            Debug.LogError("there is no 'UIPlaySound.cs' attached to " + gameObject.name + " " + e.ToString());
        }
 
           
        try {
            this._renrofenAudClips = RENROFENBehaviour._dontDestroy.pSoundHandler;

        } catch(Exception e) {
            Debug.LogError("Could not find GO '_SoundHandler' " + e.ToString());
        }
       
        try {  
            // These two buttons look up their sound by object name. All others use the method
            // name, and a button with no method name gets no clip.
            if(gameObject.name.Equals("btn_upgrade") || gameObject.name.Equals("btn_extend")) {
                this._uiPlaySound.audioClip = this._renrofenAudClips.GetButtonAudioClip(gameObject.name, this._labelKey);
            } else if(this._methodName != string.Empty) {
                this._uiPlaySound.audioClip = this._renrofenAudClips.GetButtonAudioClip(this._methodName, this._labelKey);
            }
            

        } catch(Exception e) {
            Debug.LogError("Either there is no AudioClip for given FuncName, or given FuncName is missin in 'RENROFENAudioClips' >" + this._methodName + "< " + e.ToString());
        }
        
        _initialized = true;
    }
    
    /// <summary>
    /// Cleared by ToggleBtnState for disabled, inactive, idle and tutorial states. It blocks
    /// OnClick even when the collider is still enabled.
    /// </summary>
    bool clickable = true;

    public void OnClick() {
        // Both conditions must hold; an empty method name or a cleared clickable flag makes a
        // click do nothing.
        if(this._methodName != string.Empty && clickable == true) {
            BtnClick();
        }
    }

    /// <summary>
    /// Makes sure the button is set up, then clicks it from code. SendMessage calls OnClick on
    /// every component of this GameObject, and nothing happens while the object is inactive in the
    /// hierarchy.
    /// </summary>
    public void Trigger() {
        if(!_initialized) {
            InitButton();
        }

        if(gameObject.activeInHierarchy) {
            gameObject.SendMessage("OnClick");
        }
    }

    public void BtnClick() {
        if(this._methodName == "ToggleWindow" || this._methodName == "CloseWindow") {
            // The raw pLabelValue is read here, not _labelKey, which carries the object-name
            // suffix.
            string windowName = _functionLabel.GetComponent<LocalizedLabel>().pLabelValue;
            string interfaceToToggle = _additionalData["interface_to_toggle"].ToString();

            // The error and success windows are destroyed by scene name instead of going through
            // the event system.
            if(windowName == "ErrorWindow") {
                GameObject.Destroy(GameObject.Find("ErrorWindow"));

            } else if(windowName == "SuccessWindow") {
                GameObject.Destroy(GameObject.Find("SuccessWindow"));

            } else {
                if(interfaceToToggle == string.Empty) {
                    // Drops the first four characters of the label value and cuts at the first
                    // dash, so the value must be at least four characters long. For example,
                    // "btn_Shop-2" becomes "GUIWindow_Shop-2" and then "GUIWindow_Shop".
                    _window_name = "GUIWindow_" + windowName.Substring(4);

                    if(_window_name.IndexOf("-") > -1) {
                        _window_name = _window_name.Substring(0, _window_name.IndexOf("-"));
                    }

                } else {
                    // When a target interface is set, it becomes the window to toggle. The window
                    // name taken from the label, without the dash cut, is stored for that
                    // interface to call.
                    _window_name = interfaceToToggle;
                    pAdditionalData["interface_function_to_call"] = "GUIWindow_" + windowName.Substring(4);
                }

                _renrofenEvent.InterpretBtn(this._methodName, this, new object[] { _window_name });
            }
        } else {
            _renrofenEvent.InterpretBtn(_methodName, this, null);
        }
    }

    protected void OnDestroy() {
        try {
            // Removes the same suffixed key that InitButton registered. The shared object may
            // already be gone during teardown, and any exception here is only logged.
            if(RENROFENBehaviour._dontDestroy != null) {
                RENROFENBehaviour._dontDestroy
                    .GetComponent<DontDestroyOnLoad>()
                        .pWorld.RemoveCallProperty(_labelKey);
            }
        } catch(Exception e) {
            Debug.Log(e.ToString());
        }
        
    }

    /// <summary>
    /// Changes only what the code below sets, and only while the button is active itself and has a
    /// parent. An inactive button therefore stays hidden even for states that would show it; only
    /// the stored state changes.
    /// </summary>
    public void ToggleBtnState(BtnState btnState) {
        try {
            _btnState = btnState;

            if(this.gameObject != null) {
                if(this.gameObject.activeSelf == true) {
                    if(this.gameObject.transform.parent != null) {
                        // Collects every label under the parent, including labels on sibling
                        // objects, so the colour changes below reach those labels too.
                        UILabel[] labels = this.gameObject.transform.parent.GetComponentsInChildren<UILabel>();
                        
                        // Hides the idle sibling on every state change; the IDLE case turns it
                        // back on.
                        if(this.gameObject.transform.parent.Find("idle") != null) {
                            this.gameObject.transform.parent.Find("idle").gameObject.SetActive(false);
                        }

                    BoxCollider bc = this.gameObject.GetComponent<BoxCollider>();

                    UIImageButton uiImgBtn = this.gameObject.GetComponent<UIImageButton>();
                    UIButton uiBtn = this.gameObject.GetComponent<UIButton>();
                    UISprite uiSprite = this.gameObject.GetComponentInChildren<UISprite>();

                    switch(_btnState) {
                    // The collider states switch only the collider and the clickable flag, and
                    // leave sprites and colours as they are.
                    case BtnState.DISABLED_COLLIDER:   //Darf nicht geclickt werden
                        this.gameObject.SetActive(true);
                        this.clickable = false;
                        if(bc != null) {
                            bc.enabled = false;
                        }
                        
                        break;
                    case BtnState.ENABLED_COLLIDER:    //Darf geclickt werden
                        this.gameObject.SetActive(true);
                        this.clickable = true;

                        if(bc != null) {
                            bc.enabled = true;
                        }

                        break;
                    // Puts back the sprites saved in Awake and turns the button tint and all
                    // collected labels white.
                    case BtnState.ACTIVE:
                        this.gameObject.SetActive(true);
                        this.clickable = true;

                        if(bc != null) {
                            bc.enabled = true;
                        }

                        if(uiImgBtn != null) {
                            uiImgBtn.normalSprite = this._normalSprite;
                            uiImgBtn.hoverSprite = this._hoverSprite;
                            
                            if(uiSprite != null) {
                                uiSprite.spriteName = this._normalSprite;
                            }
                        }
                        if(uiBtn != null) {
                            uiBtn.defaultColor = Color.white;
                            uiBtn.UpdateColor(true);
                        }

                        //COLOR
                        if(this.gameObject.GetComponentInChildren<UILabel>() != null) {
                            gameObject.GetComponentInChildren<UILabel>().color = Color.white;
                        }
                        
                        Aperture.AotSafe.ForEach(labels, (UILabel tmpLabel) => {
                            tmpLabel.color = Color.white;
                        });

                        break;
                    // Shows the disabled sprite for normal and hover, greys the labels and turns
                    // off the collider.
                    case BtnState.INACTIVE:
                        this.gameObject.SetActive(true);
                        this.clickable = false;

                        if(bc != null) {
                            bc.enabled = false;
                        }

                        if(uiImgBtn != null) {
                            uiImgBtn.normalSprite = this._disabledSprite;
                            uiImgBtn.hoverSprite = this._disabledSprite;

                            if(uiSprite != null) {
                                uiSprite.spriteName = this._disabledSprite;
                            }
                        }
                        
                        //COLOR
                        Aperture.AotSafe.ForEach(labels, (UILabel tmpLabel) => {
                            tmpLabel.color = RENROFENBehaviour._dontDestroy.pGrey;
                        });
                        
                        break;
                    // Same look as INACTIVE, and the parent's idle element is shown as well.
                    case BtnState.IDLE:
                        this.gameObject.SetActive(true);
                        this.clickable = false;

                        if(uiImgBtn != null) {
                            uiImgBtn.normalSprite = this._disabledSprite;
                            uiImgBtn.hoverSprite = this._disabledSprite;

                            if(uiSprite != null) {
                                uiSprite.spriteName = this._disabledSprite;
                            }
                        }
                        
                        //COLOR
                        Aperture.AotSafe.ForEach(labels, (UILabel tmpLabel) => {
                            tmpLabel.color = RENROFENBehaviour._dontDestroy.pGrey;
                        });

                        Transform idleElement = this.gameObject.transform.parent.Find("idle");
                        if(idleElement != null) {
                            idleElement.gameObject.SetActive(true);
                        }
                        
                        if(bc != null) {
                            bc.enabled = false;
                        }

                        break;
                        
                    case BtnState.HIDDEN:
                        this.gameObject.SetActive(false);
                        break;
                    // Shows the pressed sprite for normal and hover and leaves the button
                    // clickable. The collider is not changed.
                    case BtnState.SELECTED:
                        this.gameObject.SetActive(true);
                        this.clickable = true;

                        if (uiImgBtn != null) {
                            uiImgBtn.normalSprite = this._pressedSprite;
                            uiImgBtn.hoverSprite = this._pressedSprite;
                            uiSprite.spriteName = this._pressedSprite;
                        }
                        break;
                    // Blocks clicks only; visibility, sprites, colours and the collider stay as
                    // they were.
                    case BtnState.INACTIVE_BY_TUTORIAL:
                        this.clickable = false;

                        break;
                    default:
                        this.gameObject.SetActive(true);
                        break; 
                    }
                    }
                }
            }
        } catch(Exception) {
            // Any exception in the state change is swallowed and logged with a generic message.
            Debug.Log("Can't toggle button");
        }
    }
}
