/*
 * Builds and drives an inbox window from the world data's userMessages array. Init removes the old
 * rows and adds one row per message, newest id first and 50 units apart, or a single disabled
 * placeholder when there are none; it then opens one message. ShowMessage fills the content panel
 * for the chosen message, marks a new message read on the server and in the local JSON, and picks
 * a branch from the message's slug. Achievement and technology messages open an info window,
 * network messages set up accept and refuse buttons, and all others show text with optional
 * profile, energy or technology extras. While a message opens, every row's collider is off until
 * EnableColliders turns them back on, and _messageType is shared state that gates each branch.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using Aperture;

public class Inbox : RENROFENBehaviour
{
	public GameObject message_item;
	public GameObject message_item_wrapper;
	public GameObject message_content;
	/// <summary>
	/// Guard for ShowMessage: each slug branch only does its work while this is empty. The network
	/// and plain branches set it and clear it again. The achievement branch (when the achievement
	/// is found) and the technology branch leave it set, and Init clears it before each row it
	/// builds.
	/// </summary>
	private string _messageType = "";
	public GameObject message_actions;
	/// <summary>
	/// Row that was selected before Init rebuilt the list; its message_id lets the same message be
	/// reopened after the rebuild.
	/// </summary>
	private RENROFENButton selectedItem;

	/// <summary>
	/// Buttons of the rows Init created, in creation order; ShowMessage and EnableColliders toggle
	/// the collider state of each non-null entry.
	/// </summary>
	private List<RENROFENButton> _messageItems = new List<RENROFENButton>();

	/// <summary>
	/// Slug sets that choose ShowMessage's branch, and a slug in none of them falls to the plain
	/// message branch. These are exact matches, unlike the sys-trade-tech substring test in the
	/// plain branch.
	/// </summary>
	private List<string> tech_slugs = new List<string>() { "syndicate-tech-received", "sys-tech-dev-complete" };
	private List<string> achievement_slugs = new List<string>() { "sys-achievement-received" };
	/// <summary>
	/// Slugs ending in -ask or -bid become trade offers; the invite and application slugs become
	/// invitation and application actions.
	/// </summary>
	private List<string> network_slugs = new List<string>() { "syndicate-app-received", "syndicate-invite-received", "syndicate-cr-ask", "syndicate-cr-bid", "syndicate-crh-ask", "syndicate-crh-bid", "syndicate-nrg-ask", "syndicate-nrg-bid", "syndicate-tech-ask", "syndicate-tech-bid" };
	/// <summary>
	/// Slugs in the plain branch that also reveal the city menu button and restart its fade tween.
	/// </summary>
	private List<string> feature_slugs = new List<string>() { "feature-embassy" };

	public string pMessageType
	{
		get { return this._messageType;}
		set { this._messageType = value;}
	}

	/// <summary>
	/// Returns the live list itself, not a snapshot, so callers see rows added by later Init calls.
	/// </summary>
	public List<RENROFENButton> pMessageItems
	{
		get { return this._messageItems;}
	}

	public void Init ()
	{
		// Expects worldData to hold userMessages as a JToken; Count() enumerates its children to
		// choose between the placeholder and the real rows.
		JToken _userMessages = _dontDestroy.pWorld.worldData ["userMessages"] as JToken;

		int _count = _userMessages.Count();

		float relY = 0;

		// The selected row is remembered before old rows go. Each button's parent, the row root
		// made from message_item, is destroyed, not just the button. Unity defers Destroy to the
		// end of the frame, so selectedItem stays readable for the rest of this call.
		AotSafe.ForEach(message_item_wrapper.GetComponentsInChildren<RENROFENButton>(), delegate(RENROFENButton tmpBtn) {
			if (tmpBtn.pBtnState == BtnState.SELECTED)
			{
				this.selectedItem = tmpBtn;
			}

			Destroy(tmpBtn.gameObject.transform.parent.gameObject);
		});


		this.message_actions.SetActive(false);

		// With no messages, one placeholder row shows the localized empty-mail label and the
		// content panel is cleared.
		if(_count == 0)
		{
			GameObject _messageInstance = null;

			// box containing the message items to scroll through
			_messageInstance = (GameObject)Instantiate(this.message_item, new Vector2(0.0f, 0.0f), Quaternion.identity);
			_messageInstance.transform.parent				= this.message_item_wrapper.transform;
			_messageInstance.transform.localScale			= new Vector3(1, 1, 1);
			
			_messageInstance.name							= "message_0";
			// The placeholder's button is named message_0, unlike the btn_message_NN names given
			// to real rows.
			_messageInstance.transform.Find("btn_message").name		= "message_0";
			_messageInstance.transform.Find("title").GetComponent<UILabel>().text = _dontDestroy.pLocalizedText.GetLocalizedLabel("mail_empty");
			
			this._messageItems.Add(_messageInstance.transform.GetComponentInChildren<RENROFENButton>());
			// The collider is disabled so the placeholder can't be clicked, but since it is in
			// _messageItems a later EnableColliders makes it clickable again.
			_messageInstance.transform.GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.DISABLED_COLLIDER);

			_messageInstance.transform.localPosition = new Vector2(0, relY);

			this.message_actions.SetActive(false);

			Transform _message_text = this.message_content.transform.Find("message_text");
			UILabel _contentText = _message_text.Find("content").GetComponent<UILabel>();

			// Clears the text and hides both extra panels so nothing from a previously shown
			// message stays visible.
			_contentText.text = "";

			_message_text.Find("additional_data_energy").gameObject.SetActive(false);
			_message_text.Find("additional_data_technology").gameObject.SetActive(false);

		}else{

			int message_counter = 1;
			string message_subject = "";
			string element_title = "";

			// Rows are built highest id first, and message_counter starts at 1, so counter 1 is
			// the newest message.
			AotSafe.ForEach(_userMessages.OrderByDescending(tmpMessage => tmpMessage["id"]), delegate(JToken tmpMessage) {

				string message_slug = tmpMessage["elements"]["slug"].ToString();

				// Cleared for every row so the ShowMessage call below can run its slug branch even
				// if an earlier call left the guard set.
				this._messageType							= "";

				GameObject _messageInstance					= null;

				// box containing the message items to scroll through
				_messageInstance = (GameObject)Instantiate(this.message_item, new Vector2(0.0f, 0.0f), Quaternion.identity);
				_messageInstance.transform.parent				= this.message_item_wrapper.transform;
				_messageInstance.transform.localScale			= new Vector3(1, 1, 1);
				
				// Two-digit zero padding: counter 7 gives message_07 and btn_message_07, counter
				// 12 gives message_12, and from 100 on names get three digits.
				_messageInstance.name							= ((message_counter < 10) ? "message_0"+message_counter : "message_"+message_counter);
				_messageInstance.transform.Find("btn_message").name		= ((message_counter < 10) ? "btn_message_0"+message_counter : "btn_message_"+message_counter);

				this._messageItems.Add(_messageInstance.transform.GetComponentInChildren<RENROFENButton>());
				// The message id stored on the row button is what the reselect check below
				// compares.
				_messageInstance.transform.GetComponentInChildren<RENROFENButton>().pAdditionalData["message_id"] = tmpMessage["id"].ToString();

				_messageInstance.transform.localPosition = new Vector2(0, relY);

				// Achievement rows get the localized mail_achievement label followed by the
				// achievement's title in the current language, looked up in userAchievements.
				if (this.achievement_slugs.Contains(message_slug))
				{
					// get given achievements
					JToken _userAchievements = _dontDestroy.pWorld.worldData ["userAchievements"] as JToken;

					// If no achievement matches, the title holds no name.
					element_title = "";
					// If several achievements share the id, the title of the last match is used.
					AotSafe.ForEach(_userAchievements, delegate(JToken tmpAchievement)
					{
						if (tmpAchievement["achievement_id"].ToString ()== tmpMessage["elements"]["achievement_id"].ToString())
							element_title = tmpAchievement ["title_" + _dontDestroy.pLanguage].ToString ();

					});

					message_subject = _dontDestroy.pLocalizedText.GetLocalizedLabel ("mail_achievement") + " " + element_title;

				}else{

					// Other messages take their subject from the subject_ field for the current
					// language.
					message_subject = tmpMessage["subject_" + _dontDestroy.pLanguage].ToString ();

				}

				UILabel renrofen_title = _messageInstance.transform.Find("title").GetComponentInChildren<UILabel>();
				renrofen_title.text				= message_subject;

				// Statuses other than new and read leave the label's prefab colour and font.
				if (tmpMessage["status"].ToString () == "new") {

					renrofen_title.color		= Color.white;
					renrofen_title.fontStyle	= FontStyle.Bold;

				}else if(tmpMessage["status"].ToString () == "read"){

					renrofen_title.color		= _dontDestroy.pGrey;
					renrofen_title.fontStyle	= FontStyle.Normal;
				}


				// Reopens the previously selected message when its id comes up again; otherwise
				// the first, newest row is opened. If the selected message is not the first row,
				// the first row is still opened when reached and the selected one later, so the
				// last ShowMessage call decides what is shown.
				if (this.selectedItem != null && _messageInstance.transform.GetComponentInChildren<RENROFENButton>().pAdditionalData["message_id"].ToString() == this.selectedItem.pAdditionalData["message_id"].ToString())
				{
					_messageInstance.transform.GetComponentInChildren<UIToggle>().startsActive = true;
					this.ShowMessage(_messageInstance.transform.GetComponentInChildren<RENROFENButton>(),tmpMessage["id"].ToString());

				}else{

					if(message_counter == 1)
					{
						_messageInstance.transform.GetComponentInChildren<UIToggle>().startsActive = true;
						this.ShowMessage(_messageInstance.transform.GetComponentInChildren<RENROFENButton>(),tmpMessage["id"].ToString());
					}

				}

				// Each row sits 50 units below the one before: 0, -50, -100 and so on.
				relY -= 50.0f;

				message_counter ++;

			});


		}

		_dontDestroy.pGUIDependent.PositionGUIWindow (this.gameObject);

	}
	
	
	/// <summary>
	/// Makes every row clickable again after ShowMessage disabled them. Null entries, which include
	/// rows Unity has destroyed, are skipped.
	/// </summary>
	public void EnableColliders()
	{
		
		AotSafe.ForEach(this._messageItems, tmpMessage => { 
			
			if (tmpMessage != null)
				tmpMessage.ToggleBtnState(BtnState.ENABLED_COLLIDER);
			
		});
		
	}

	/// <summary>
	/// Opens message id in the content panel. triggerButton is the row whose title is restyled as
	/// read, and in the achievement and technology branches it also carries the data for the info
	/// window. An empty id only resets the panel and leaves all row colliders disabled.
	/// </summary>
	public void ShowMessage(RENROFENButton triggerButton, string id)
	{
		
		JToken _userMessages						= _dontDestroy.pWorld.worldData ["userMessages"] as JToken;
		EventTable eventTable								= _dontDestroy.pEventTable;
		
		// At most one open info window is closed, the technology one first. CloseOpenWindows is
		// turned off on the trigger button before it is passed to CloseWindow.
		if (_dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_technologyinfo"))
		{
			triggerButton.CloseOpenWindows = false;
			eventTable.CloseWindow(triggerButton, "GUIWindow_technologyinfo");
		}else if(_dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_achievementinfo"))
		{
			triggerButton.CloseOpenWindows = false;
			eventTable.CloseWindow(triggerButton, "GUIWindow_achievementinfo");
		}
		
		// Every row is made unclickable, and its default colour is reset to white, while a message
		// opens. Branches that finish here call EnableColliders at their end.
		AotSafe.ForEach(this._messageItems, delegate(RENROFENButton tmpMessage) {
			
			if (tmpMessage != null)
			{
				tmpMessage.ToggleBtnState(BtnState.DISABLED_COLLIDER);
				tmpMessage.GetComponent<UIButton>().defaultColor = Color.white;
				tmpMessage.GetComponent<UIButton>().UpdateColor(true);
			}
		});
		
		this.message_actions.SetActive(false);
		
		// The panel is reset before the branches so leftovers from the last message never remain.
		Transform inner_text						= this.message_content.transform.Find("message_text");
		UILabel content_text 						= inner_text.Find("content").GetComponent<UILabel>();
		content_text.text							= "";

		inner_text.Find("additional_data_energy").gameObject.SetActive(false);
		inner_text.Find("additional_data_technology").gameObject.SetActive(false);
		
		UILabel this_title							= null;
		RENROFENButton pseudo_button						= null;
		// Event interpreter used to toggle the achievement and technology info windows with the
		// trigger button.
		RENROFENEvent e									= new RENROFENEvent(_dontDestroy.pEventTable);

		GameObject btn_network_actions				= this.message_actions.transform.Find("btn_network").gameObject;
		GameObject btn_user_profile_actions			= this.message_actions.transform.Find("btn_user_profile").gameObject;
		GameObject btn_network_profile_actions		= this.message_actions.transform.Find("btn_network_profile").gameObject;

		if (id != "")
		{
			// Finds the message by comparing each id as a string.
			AotSafe.ForEach(_userMessages, delegate(JToken tmpMessage) {
				
				if(tmpMessage["id"].ToString () == id)
				{
					string message_slug = tmpMessage["elements"]["slug"].ToString();
					string message_text = tmpMessage["body_" + _dontDestroy.pLanguage].ToString();
					// Break tags and the listed list, rule and strong tag patterns are turned into
					// newlines so the label shows plain lines.
					message_text		= Regex.Replace(message_text, @"(<br */>)|(\[br */\])|(<ul*>)|(<li*>)|(</ul*>)|(</li*>)|(<hr*/>)|(<strong*>)|(</strong*>)", "\n");

					this.message_content.transform.Find("info").Find("hdl_received").GetComponent<UILabel>().text = _dontDestroy.pLocalizedText.GetLocalizedLabel ("mail_headline_received") + ": " + tmpMessage["datetime"].ToString (); 
					
					// A new message is marked read three ways: a POST to /messageinbox/set_status,
					// the local JSON status (so a later Init styles the row as read), and the row
					// title's grey, normal style.
					if (tmpMessage["status"].ToString() == "new")
					{
						Dictionary<string, string> data = new Dictionary<string, string>();
						data["id"] = tmpMessage["id"].ToString();
						data["status"] = "read";
						
						_connection.RegisterCall("/messageinbox/set_status", "POST", "", data);
						
						tmpMessage["status"] = "read";
						
						this_title = triggerButton.gameObject.transform.parent.Find("title").GetComponent<UILabel>();
						this_title.color = _dontDestroy.pGrey;
						this_title.fontStyle = FontStyle.Normal;
						
						eventTable.SetMessageUI("");
					}
					
					if (this.achievement_slugs.Contains(message_slug))
					{
						// find achievement called in message
						if (this._messageType == "")
						{

							// is the achievement already claimed?
							bool exists = false;
							
							// The info window opens only when the user already holds the
							// achievement named in the message. Otherwise the guard is cleared and
							// the rows are re-enabled at once.
							JToken _userAchievements = _dontDestroy.pWorld.worldData ["userAchievements"] as JToken;
							
							AotSafe.ForEach(_userAchievements, delegate(JToken tmpAchievement)
							                          {
								if (tmpAchievement["achievement_id"].ToString () == tmpMessage["elements"]["achievement_id"].ToString())
									exists = true;								
							});
							
							if (exists)
							{
								
								this._messageType = "achievement";
								
								// pseudo_button is the same object as triggerButton, so
								// achievement_id is written onto the row button itself.
								pseudo_button = triggerButton;
								pseudo_button.pAdditionalData["achievement_id"] = tmpMessage["elements"]["achievement_id"].ToString();
								
								pseudo_button.CloseOpenWindows = false;
								
								e.InterpretBtn("ToggleWindow", pseudo_button, "GUIWindow_achievementinfo");
								
							}else{
								
								this._messageType = "";
								this.EnableColliders();
							}
							
						}
					}else if (this.tech_slugs.Contains(message_slug))
					{
						// find technology called in message
						if (this._messageType == "")
						{
							
							// Level and tech tree go onto the trigger button for the technology
							// info window. The guard stays at technology and the row colliders
							// stay disabled here.
							this._messageType = "technology";
							
							pseudo_button = triggerButton;
							pseudo_button.pAdditionalData["tech_level"] = tmpMessage["elements"]["level"].ToString();
							pseudo_button.pAdditionalData["tech_tree"] = tmpMessage["elements"]["tech_tree"].ToString();
							
							pseudo_button.CloseOpenWindows = false;
							
							e.InterpretBtn("ToggleWindow", pseudo_button, "GUIWindow_technologyinfo");
						}
						
					}else if (this.network_slugs.Contains(message_slug))
					{
						// open network window at specific state like network_messages
						if (this._messageType == "")
						{
							
							this._messageType = "network";
							
							// Both ids are read for every network message, though each is used for
							// one slug only: the syndicate id for invitations and the world id for
							// applications.
							string application_syndicate_id	= tmpMessage["application_syndicate_id"].ToString();
							string application_world_id		= tmpMessage["application_world_id"].ToString ();

							string utility_id					= "";
							string utility_type					= "";

							if (message_slug == "syndicate-invite-received")
							{
								utility_type = "invitation";
								utility_id = application_syndicate_id;
							}

							if (message_slug == "syndicate-app-received")
							{
								utility_type = "application";
								utility_id = application_world_id;
							}


							// Checked after the invite and application tests, so any -bid or -ask
							// slug becomes an offer keyed by trade_id. For example,
							// syndicate-nrg-bid gives utility_type offer.
							if (message_slug.IndexOf ("-bid") > -1 || message_slug.IndexOf ("-ask") > -1)
							{
								utility_type = "offer";
								utility_id	= tmpMessage["elements"]["trade_id"].ToString();
							}

							// Tech trade offers show only the body's first line, plus the
							// technology panel filled by SetMessageTechIco.
							if (message_slug == "syndicate-tech-bid" || message_slug == "syndicate-tech-ask")
							{
								inner_text.Find("additional_data_technology").gameObject.SetActive(true);

								message_text = message_text.Substring(0, message_text.IndexOf("\n"));

								this.SetMessageTechIco(tmpMessage, message_slug);
								
							}

							// The default action set shows the network buttons only; a placeholder
							// in the text switches in a profile button below.
							message_actions.SetActive(true);
							btn_network_actions.SetActive(true);
							btn_user_profile_actions.SetActive(false);
							btn_network_profile_actions.SetActive(false);

							if (message_text.IndexOf("{user_name}") > -1 ||
							    message_text.IndexOf("{network_name}") > -1)
							{

								JToken _syndicateData = tmpMessage["elements"];
								string button_id = "";
								Transform _this = null;
								RENROFENButton _thisBtn;
								
								// {user_name} is tested first, so a body holding both placeholders
								// gets the user profile button.
								if (message_text.IndexOf("{user_name}") > -1)
								{

									btn_user_profile_actions.SetActive(true);
									btn_network_actions.SetActive(false);
									
									_syndicateData = tmpMessage["elements"];
									message_text = message_text.Replace("{user_name}", _syndicateData["screen_name"].ToString());
									button_id	= "btn_user_profile";
									_this = this.message_actions.transform.Find(button_id);
									_thisBtn = _this.GetComponentInChildren<RENROFENButton>();
									_this.gameObject.SetActive(true);

									// Desktop scenes place the profile button at a different
									// offset than other scene types.
									if (_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_DESKTOP)
									{
										_this.localPosition = new Vector2(98.5f, -15);
									}else{

										_this.localPosition = new Vector2(65.0f, 45);

									}

									// The screen name and token from elements go onto the profile
									// button for the profile it opens.
									_thisBtn.pAdditionalData["user_name"] = _syndicateData["screen_name"].ToString();
									_thisBtn.pAdditionalData["user_token"] = _syndicateData["token"].ToString();
									
									
								}else if(message_text.IndexOf("{network_name}") > -1)
								{

									btn_user_profile_actions.SetActive(false);
									btn_network_actions.SetActive(true);

									
									_syndicateData = tmpMessage["elements"];
									message_text = message_text.Replace("{network_name}", _syndicateData["screen_name"].ToString());
									button_id	= "btn_network_profile";
									_this = this.message_actions.transform.Find(button_id);
									_thisBtn = _this.GetComponentInChildren<RENROFENButton>();
									_this.gameObject.SetActive(true);

									if (_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_DESKTOP)
									{
										_this.localPosition = new Vector2(98.5f, -15);
									}else{

										_this.localPosition = new Vector2(65.0f, 45);

									}

									// network_id
									if (tmpMessage["application_syndicate_id"] != null && tmpMessage["application_syndicate_id"].ToString () != "null" && tmpMessage["application_syndicate_id"].ToString() != "")
									{
										_thisBtn.pAdditionalData["network_id"] = tmpMessage["application_syndicate_id"].ToString();
									}else if(_dontDestroy.pUser.pUserStats["syndicate_id"].ToString () != "0"){
										_thisBtn.pAdditionalData["network_id"] = _dontDestroy.pUser.pUserStats["syndicate_id"].ToString ();
									}

								}
								
							}


							content_text.text = message_text;
							
							
							// open network_messages
							Transform mNetwork			= this.message_actions.transform.Find ("btn_network");
							mNetwork.gameObject.SetActive (true);
							
							Transform btnAccept			= mNetwork.Find ("btn_accept");
							Transform btnRefuse			= mNetwork.Find ("btn_refuse");

							GameObject btnAcceptObj		= btnAccept.gameObject;
							GameObject btnRefuseObj		= btnRefuse.gameObject;

							btnAcceptObj.SetActive (true);
							btnRefuseObj.SetActive (true);
							
							RENROFENButton mAcceptBtn		= btnAcceptObj.GetComponentInChildren<RENROFENButton>();
							RENROFENButton mRefuseBtn		= btnRefuseObj.GetComponentInChildren<RENROFENButton>();
							
							if (utility_type == "invitation")
							{
								mAcceptBtn.pBtnOriginalKey						= "invitation"; 
								mAcceptBtn.pAdditionalData["network_id"]		= utility_id;
								
								mRefuseBtn.pBtnOriginalKey						= "invitation"; 
								mRefuseBtn.pAdditionalData["network_id"]		= utility_id;
								
							}else if (utility_type == "application")
							{
								mAcceptBtn.pBtnOriginalKey						= "application"; 
								mAcceptBtn.pAdditionalData["user_id"]			= utility_id;
								
								mRefuseBtn.pBtnOriginalKey						= "application"; 
								mRefuseBtn.pAdditionalData["user_id"]			= utility_id;
								
							}else if (utility_type == "offer")
							{
								mAcceptBtn.pBtnOriginalKey						= "offer"; 
								mAcceptBtn.pAdditionalData["offer_id"]			= utility_id;
								
								mRefuseBtn.pBtnOriginalKey						= "offer"; 
								mRefuseBtn.pAdditionalData["offer_id"]			= utility_id;
							}
							
							
							// Both buttons carry the message id whatever the utility type.
							mAcceptBtn.pAdditionalData["message_id"] = tmpMessage["id"].ToString();
							mRefuseBtn.pAdditionalData["message_id"] = tmpMessage["id"].ToString();
							
							// Network handling ends here, so the guard is cleared and the rows
							// become clickable again.
							this._messageType = "";
							this.EnableColliders();
							
						}
						
					}else{
						
						if (this._messageType == "")
						{
							
							// Plain branch: reached for every slug in none of the three sets.
							this._messageType = "normal";

							// new feature features
							// menu button
							if (this.feature_slugs.Contains(message_slug))
							{
								// Reveals the city button in the bottom menu and replays its alpha
								// tween from the start.
								GameObject btn_new_feature = _dontDestroy.pGUIIndependent.MainBottomMenu.transform.Find("btn_menu_city").gameObject;
								btn_new_feature.SetActive(true);
								TweenAlpha _tAlpha = btn_new_feature.GetComponentInChildren<TweenAlpha>();
								_tAlpha.ResetToBeginning();
								_tAlpha.enabled = true;
							}

							// A plain message with a placeholder shows a profile button, and the
							// network action block is hidden.
							if (message_text.IndexOf("{user_name}") > -1 ||
							    message_text.IndexOf("{network_name}") > -1)
							{

								message_actions.SetActive(true);
								btn_network_profile_actions.SetActive(false);
								
								JToken _syndicateData = tmpMessage["elements"];
								string button_id = "";
								Transform _this;
								RENROFENButton _thisBtn;
								
								if (message_text.IndexOf("{user_name}") > -1)
								{

									btn_user_profile_actions.SetActive(true);
									btn_network_actions.SetActive(false);

									_syndicateData = tmpMessage["elements"];
									message_text = message_text.Replace("{user_name}", _syndicateData["screen_name"].ToString());
									button_id	= "btn_user_profile";
									_this = this.message_actions.transform.Find(button_id);
									_this.gameObject.SetActive(true);

									_thisBtn = _this.GetComponentInChildren<RENROFENButton>();

									if (_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_DESKTOP)
									{
										// These offsets sit lower than the network branch's: -121
										// against -15 on desktop.
										_this.localPosition = new Vector2(98.5f, -121);
									}else{
										
										_this.localPosition = new Vector2(65.0f, -23.0f);
										
									}

									_thisBtn.pAdditionalData["user_name"] = _syndicateData["screen_name"].ToString();
									_thisBtn.pAdditionalData["user_token"] = _syndicateData["token"].ToString();
									
									
								}else if(message_text.IndexOf("{network_name}") > -1)
								{
									
									btn_user_profile_actions.SetActive(false);
									btn_network_profile_actions.SetActive(false);

									btn_network_actions.SetActive(false);
									
									_syndicateData = tmpMessage["elements"];
									message_text = message_text.Replace("{network_name}", _syndicateData["screen_name"].ToString());
									button_id	= "btn_network_profile";
									_this = this.message_actions.transform.Find(button_id);
									_this.gameObject.SetActive(true);

									_thisBtn = _this.GetComponentInChildren<RENROFENButton>();

									if (_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_DESKTOP)
									{
										_this.localPosition = new Vector2(98.5f, -121);
									}else{
										
										_this.localPosition = new Vector2(65.0f, -23.0f);
										
									}

									// The network profile button is set to IDLE before its id is
									// looked up.
									_thisBtn.ToggleBtnState(BtnState.IDLE);

									// network_id
									
									Dictionary<string, string> data = new Dictionary<string, string>();
									
									_thisBtn.pAdditionalData ["network_profile_type"]	= "inbox"; 
									// syndicate_id starts at 0. The same fallback order as the
									// network branch applies, with a third source, elements.id,
									// used only when that key exists.
									data["syndicate_id"] = "0";

									if (tmpMessage["application_syndicate_id"] != null && tmpMessage["application_syndicate_id"].ToString () != "null" && tmpMessage["application_syndicate_id"].ToString() != "")
									{
										_thisBtn.pAdditionalData["network_id"] = tmpMessage["application_syndicate_id"].ToString();
										data["syndicate_id"] = tmpMessage["application_syndicate_id"].ToString();
									}else if(_dontDestroy.pUser.pUserStats["syndicate_id"].ToString () != "0"){
										_thisBtn.pAdditionalData["network_id"] = _dontDestroy.pUser.pUserStats["syndicate_id"].ToString ();
										data["syndicate_id"] = _dontDestroy.pUser.pUserStats["syndicate_id"].ToString ();
									}else if(tmpMessage["elements"]["id"] != null)
									{
										_thisBtn.pAdditionalData["network_id"] = tmpMessage["elements"]["id"].ToString ();
										data["syndicate_id"]	= tmpMessage["elements"]["id"].ToString ();
									}

									// With an id, network data is requested from
									// /syndicate/list_all, and SaveSingleNetworkData and the
									// button are passed to RegisterCall. With none, the profile
									// button is hidden.
									if (data ["syndicate_id"] != "0") {
										
										_connection.RegisterCall("/syndicate/list_all", "POST", "SaveSingleNetworkData", data, null, "", new object[]{ _thisBtn });

									}else{

										_this.gameObject.SetActive(false);
									}

								}
								
							}



							// {eu_img} cuts the body to its first line and shows the energy panel.
							// The amount goes through number_format with 1 and the price with 2 as
							// second argument.
							if (message_text.IndexOf("{eu_img}") > -1)
							{
								inner_text.Find("additional_data_energy").gameObject.SetActive(true);
								message_text = message_text.Substring(0, message_text.IndexOf("\n"));
								
								Transform additionalData	= inner_text.Find("additional_data_energy");
								additionalData.Find("ico_energy_per_hour").GetComponentInChildren<UILabel>().text = _dontDestroy.number_format(tmpMessage["elements"]["amount"].ToString (),1);
								additionalData.Find("ico_credits_per_hour").GetComponentInChildren<UILabel>().text = _dontDestroy.number_format(tmpMessage["elements"]["price"].ToString (),2);
								
							}
							
							
							// This is a substring test, so any slug containing sys-trade-tech gets
							// the technology panel; one containing tech-bought also gets the
							// bought sprite.
							if (message_slug.IndexOf("sys-trade-tech") > -1)
							{
								inner_text.Find("additional_data_technology").gameObject.SetActive(true);
								message_text = message_text.Substring(0, message_text.IndexOf("\n"));
								
								this.SetMessageTechIco(tmpMessage, message_slug);
								
							}
							
							
							// The placeholder, {eu_img} and tech steps above may each have
							// rewritten message_text before it is shown here.
							content_text.text = message_text;
							
							
							this._messageType = "";
							this.EnableColliders();
						}
						
					}
					
					// Returns from this delegate call only.
					return;
				}
				
			});
		}
		
	}

	/// <summary>
	/// Fills the technology panel from elements.level, elements.tech_tree and elements.price. The
	/// level must parse as an int or int.Parse throws.
	/// </summary>
	public void SetMessageTechIco(JToken tmpMessage, string message_type_slug )
	{
		int message_level					= int.Parse(tmpMessage["elements"]["level"].ToString ());
		string tech_size_suffix				= "";
		
		// Level to size: 0-3 small, 4-6 normal, 7-9 big; anything else, negatives and 10 or more
		// included, is verybig.
		if (message_level >= 0 && message_level <= 3)
		{
			tech_size_suffix = "small";
		}else if(message_level >= 4 && message_level <= 6){
			tech_size_suffix = "normal";
		}else if(message_level >= 7 && message_level <= 9){
			tech_size_suffix = "big";
		}else{
			tech_size_suffix = "verybig";
		}

		string message_tech_type			= tmpMessage["elements"]["tech_tree"].ToString ();
		// The coal tree uses the steam sprites.
		if (tmpMessage["elements"]["tech_tree"].ToString () == "coal")
		{
			message_tech_type = "steam";
		}
		
		string bought_or_level_size   		= "";
		// For example, level 5 on coal with a slug containing tech-bought gives technology_steam
		// and technology_steam_bought_normal; without tech-bought, technology_steam_normal.
		if (message_type_slug.IndexOf ("tech-bought") > -1)
		{
			bought_or_level_size			= "bought_";
		}

		Transform additionalData			= this.message_content.transform.Find ("message_text").Find ("additional_data_technology").Find ("technology");

		Transform techContent				= additionalData.Find("content");

		additionalData.Find ("tech_ico").GetComponent<UISprite>().spriteName		= "technology_" + message_tech_type;
		techContent.Find ("tech_ico").GetComponent<UISprite>().spriteName	= "technology_" + message_tech_type + "_" + bought_or_level_size + tech_size_suffix;
		techContent.Find ("level").GetComponentInChildren<UILabel>().text		= tmpMessage["elements"]["level"].ToString();
		// The price is formatted through number_format with 0 as second argument.
		techContent.Find ("costs").GetComponent<UILabel>().text					= _dontDestroy.number_format (tmpMessage["elements"]["price"].ToString (),0);

	}

}
