/*
 * Drives an achievements-and-rewards window. Init prepares the menus, pagination buttons and
 * side-menu buttons, either for the pUser of _dontDestroy or for another user named by the trigger
 * button. It then either requests missing lists through _connection or renders a page at once.
 * OpenPage and OpenPage_phone handle clicks on categories and page buttons by resetting button
 * states and calling CreateAchievementsPage or CreateRewardPage. Both builders fill numbered slots
 * ("item_01", "item_02", …) from worldData lists, mark unlocked entries SELECTED, and finish with
 * SetPagination, which shows page buttons and hides unused slots. Assigning successes_items
 * switches to a layout with smaller pages, five page buttons and a side menu that is shown and
 * hidden.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Shared game state comes from the inherited _dontDestroy and requests go through _connection.
/// Init must run before the other methods, because it looks up the side menus, menu buttons and
/// headline that they use.
/// </summary>
public class AchievementsRewards : RENROFENBehaviour
{
	public GameObject wrapper_successes;
	public GameObject wrapper_rewards;
	public GameObject menu;
	
    public GameObject wrapper_pagination_successes;
	public GameObject wrapper_pagination_rewards;
	/// <summary>
	/// These are the three reward panels, and CreateRewardPage shows one at a time.
	/// ShowAchievementTypeMenu and HideAchievementTypeMenu switch the parent of
	/// reward_profile_picture as the container of all three.
	/// </summary>
	public GameObject reward_profile_picture;
	public GameObject reward_title;
	public GameObject reward_prestige;
	/// <summary>
	/// achievement_category and achievement_page hold the category and page last rendered by
	/// CreateAchievementsPage. reward_category and reward_page do the same for CreateRewardPage.
	/// </summary>
	public string achievement_category = String.Empty;
	public string reward_category = String.Empty;
	public int achievement_page;
	public int reward_page;
	
	private Transform side_menu_successes;
	private Transform side_menu_rewards;
	
	/// <summary>
	/// Entries per page for achievements and for prestige and title rewards. Init lowers it from 10
	/// to 6 when successes_items is assigned, and nothing in this class sets it back. SetPagination
	/// falls back to it when it is passed 0.
	/// </summary>
	int _entry_per_page = 10;
	/// <summary>
	/// Achievement records of the user being shown, each matched by its achievement_id.
	/// CreateAchievementsPage replaces this on every call, either from worldData userAchievements
	/// or from the token passed in.
	/// </summary>
	private JToken AchievementsData = JToken.Parse ("{}");
	public JToken pAchievementsData {
		get { return AchievementsData; }
		set { AchievementsData = value; }
	}
	
	/// <summary>
	/// Optional container of achievement slots. When assigned, it becomes the slot parent instead
	/// of wrapper_successes and turns on the five-button pagination, the six-entry pages and the
	/// show/hide side-menu flow.
	/// </summary>
	public GameObject successes_items = null; 
	
	/// <summary>
	/// Id of the user whose achievements are shown, as a string. It is compared with pUser's id to
	/// choose between worldData and AchievementsData when building pages.
	/// </summary>
	private string userID = "0";
	
	private GameObject menu_successes;
	private RENROFENButton menu_btn_successes;
	private GameObject menu_rewards;
	private RENROFENButton menu_btn_rewards;
	private UILabel main_headline;
	
	/// <summary>
	/// Prepares the window for the user in triggerButton.pAdditionalData["user_id"]: an empty id
	/// means pUser, and any other value means another user. pPostForm and triggerButton are passed
	/// unchanged to the requests.
	/// </summary>
	public void Init(Dictionary<string, string> pPostForm, RENROFENButton triggerButton ) {
		// Both wrappers are switched on first because GetComponentsInChildren, called below
		// without includeInactive, skips inactive objects. Without this, side-menu buttons under a
		// hidden wrapper would not be prepared. wrapper_rewards is switched off again further
		// down.
		wrapper_successes.SetActive(true);
		wrapper_rewards.SetActive(true);
		
		// The menu references are looked up once and cached on the fields for later calls.
		if(menu_successes == null || menu_rewards == null) {
			menu_successes = menu.transform.Find("menu_item_successes").gameObject;
			menu_btn_successes = menu_successes.GetComponent<RENROFENButton>();
			menu_rewards = menu.transform.Find("menu_item_rewards").gameObject;
			menu_btn_rewards = menu_rewards.GetComponent<RENROFENButton>();
			main_headline = transform.Find("main_headline").GetComponent<UILabel>();
		}
		if(successes_items != null) {
			_entry_per_page = 6;
		}
		
		menu_btn_successes.ToggleBtnState( BtnState.SELECTED);
		menu_btn_successes.pAdditionalData["user_id"] = triggerButton.pAdditionalData["user_id"];
		
		// Empty id means pUser, whose rewards can be browsed, so the rewards entry, its headline
		// and the help icon are shown.
		if(triggerButton.pAdditionalData["user_id"] == "") {
			userID = _dontDestroy.pUser.pUserStats["id"].ToString();
			//show rewards button
			menu_rewards.SetActive(true);
			menu.transform.Find("hdl_rewards").gameObject.SetActive(true);
			menu_btn_rewards.ToggleBtnState( BtnState.ACTIVE );
			menu_btn_rewards.pAdditionalData["user_id"] = triggerButton.pAdditionalData["user_id"];
			
			main_headline.text = _dontDestroy.pLocalizedText.GetLocalizedLabel ("achievement_main_your_successes");
			main_headline.transform.Find("help_icon").gameObject.SetActive(true);
		}
		else {
			// For another user the rewards are not offered. The phone scene keeps the menu entry
			// but marks it INACTIVE, and other scenes hide the entry and its headline.
			userID = triggerButton.pAdditionalData["user_id"];
			//hide rewards button
			if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE) {
				menu_btn_rewards.ToggleBtnState (BtnState.INACTIVE);
			}else {
				menu_rewards.SetActive(false);
				menu.transform.Find("hdl_rewards").gameObject.SetActive(false);
			}
			
			// The headline is the localized prefix, a space and the user_name from the trigger
			// button.
			main_headline.text = _dontDestroy.pLocalizedText.GetLocalizedLabel ("achievement_main_headline_other") + " " +  triggerButton.pAdditionalData["user_name"];
			main_headline.transform.Find("help_icon").gameObject.SetActive(false);
		}
		
		// Pagination buttons are numbered 1, 2, 3… in the order GetComponentsInChildren returns
		// them. Each gets the first category of its side menu ("power matrix" here, "prestige"
		// below), matching the side items selected later. The delegate captures i, so every call
		// sees the incremented value.
		RENROFENButton[] pagination_buttons_successes = wrapper_pagination_successes.GetComponentsInChildren<RENROFENButton>();
		int i = 1;
		Array.ForEach<RENROFENButton> (pagination_buttons_successes, delegate (RENROFENButton tmp_btn) {
			tmp_btn.ToggleBtnState(BtnState.ACTIVE);
			tmp_btn.pAdditionalData["page"] = i.ToString();
			tmp_btn.pBtnOriginalKey =  "power matrix";
			tmp_btn.pAdditionalData["category"] = tmp_btn.pBtnOriginalKey;
			i++;
		});
		
		RENROFENButton[] pagination_buttons_rewards = wrapper_pagination_rewards.GetComponentsInChildren<RENROFENButton>();
		// i is reset so the reward page buttons also start at 1.
		i = 1;
		Array.ForEach<RENROFENButton> (pagination_buttons_rewards, delegate (RENROFENButton tmp_btn) {
			tmp_btn.ToggleBtnState(BtnState.ACTIVE);
			tmp_btn.pAdditionalData["page"] = i.ToString();
			tmp_btn.pBtnOriginalKey =  "prestige";
			tmp_btn.pAdditionalData["category"] = tmp_btn.pBtnOriginalKey;
			i++;
		});
		
        // Each side-menu category is the button name without its first four characters. For
        // example, "btn_power_matrix" becomes "power_matrix" and then "power matrix", the
        // lowercase form compared with description_str in CreateAchievementsPage.
        side_menu_successes = wrapper_successes.transform.Find("_menu_side_successes");
		RENROFENButton[] all_buttons = side_menu_successes.GetComponentsInChildren<RENROFENButton>();
		Array.ForEach<RENROFENButton> (all_buttons, delegate (RENROFENButton tmp_btn) {
			tmp_btn.ToggleBtnState(BtnState.ACTIVE);
			tmp_btn.pAdditionalData["page"] = "1";
			tmp_btn.pAdditionalData["category"] = tmp_btn.gameObject.name.Substring(4).Replace("_", " ");
		});
		
		side_menu_rewards = wrapper_rewards.transform.Find("_menu_side_rewards");
		// Reward categories keep their underscores: "btn_profile_picture" gives "profile_picture",
		// which is exactly a case label in CreateRewardPage.
		all_buttons = side_menu_rewards.GetComponentsInChildren<RENROFENButton>();
		Array.ForEach<RENROFENButton> (all_buttons, delegate (RENROFENButton tmp_btn) {
			tmp_btn.ToggleBtnState(BtnState.ACTIVE);
			tmp_btn.pAdditionalData["page"] = "1";
			tmp_btn.pAdditionalData["category"] = tmp_btn.gameObject.name.Substring(4);
		});
		
		// In the layout without successes_items the side menus stay visible, so their first
		// entries are marked selected to match the page rendered below.
		if(successes_items == null) {
			//select first achievement menu item
			side_menu_successes.Find("btn_power_matrix").GetComponent<RENROFENButton>().ToggleBtnState(BtnState.SELECTED);
			//select first reward menu item
			side_menu_rewards.Find("btn_prestige").GetComponent<RENROFENButton>().ToggleBtnState(BtnState.SELECTED);
		}
		
		// Only the successes panel stays visible when the window opens.
		wrapper_rewards.SetActive(false);
		
		//first time load
		if(_dontDestroy.pWorld.worldData["userAchievements"].ToString() == String.Empty || (triggerButton.pAdditionalData["user_id"] != String.Empty  && triggerButton.pAdditionalData["user_id"] != _dontDestroy.pUser.pUserStats["id"].ToString()) ) {
			if(triggerButton.pAdditionalData["user_id"] == String.Empty) {
				_connection.RegisterCall( "/worldachievement/list_all", "POST",  "InitAchievementsWindow", pPostForm, triggerButton, "userAchievements" );
			}else {
				_connection.RegisterCall( "/worldachievement/list_all", "POST",  "InitAchievementsWindow", pPostForm, triggerButton, String.Empty );
			}
		}else { 
			// With cached data for pUser the page is rendered at once. The fixed layout opens page
			// 1 of "power matrix". The successes_items layout shows both side menus, which hides
			// their item containers and pagination, and then positions the window itself because
			// no page builder runs here.
			if(successes_items == null) {
				CreateAchievementsPage("power matrix", 1);
			}else {
				ShowAchievementTypeMenu("rewards");
				ShowAchievementTypeMenu("successes");
				_dontDestroy.pGUIDependent.PositionGUIWindow(this.gameObject);
			}
		}
		
		//first time load
		if( _dontDestroy.pWorld.worldData["userRewards"].ToString() == String.Empty ) {
			// The rewards list is requested only while worldData userRewards is still an empty
			// string, and no callback name is passed.
			_connection.RegisterCall( "/reward/list_rewards", "POST",  String.Empty, pPostForm, triggerButton, "userRewards" );
		}
		
		//always select successeses at first
		menu_btn_successes.ToggleBtnState( BtnState.SELECTED);
	}
	
	/// <summary>
	/// Handles a click on a side-menu category or on one of three page buttons. A trigger whose
	/// name contains "page" counts as a page button, and any other trigger as a category button.
	/// page and category are passed to the builder unchanged.
	/// </summary>
	public void OpenPage ( RENROFENButton triggerButton, string type, int page, string category ) {
		wrapper_pagination_successes.SetActive(true);
		wrapper_pagination_rewards.SetActive(true);
		Transform wrapper = type == "successes" ? wrapper_pagination_successes.transform : wrapper_pagination_rewards.transform;
		RENROFENButton btn1 = wrapper.Find("page_01_btn").GetComponent<RENROFENButton>();
		RENROFENButton btn2 = wrapper.Find("page_02_btn").GetComponent<RENROFENButton>();
		RENROFENButton btn3 = wrapper.Find("page_03_btn").GetComponent<RENROFENButton>();
		//reactivate (in phone mode they might be deactivated)
		btn1.gameObject.SetActive(true);
		btn2.gameObject.SetActive(true);
		btn3.gameObject.SetActive(true);
		
		// The side buttons' "category" is reset from their names, as Init sets it.
		if(triggerButton.name.IndexOf("page") < 0) {
			RENROFENButton[] side_menu_buttons = type == "successes" ? wrapper_successes.transform.Find("_menu_side_successes").GetComponentsInChildren<RENROFENButton>() : wrapper_rewards.transform.Find("_menu_side_rewards").GetComponentsInChildren<RENROFENButton>();
			Array.ForEach<RENROFENButton> (side_menu_buttons, delegate (RENROFENButton tmp_btn) {
				tmp_btn.ToggleBtnState(BtnState.ACTIVE);
				tmp_btn.pAdditionalData["page"] = "1";
				tmp_btn.pAdditionalData["category"] = type == "successes" ? tmp_btn.gameObject.name.Substring(4).Replace("_", " ") : tmp_btn.gameObject.name.Substring(4);
			});
			// A new category starts on page 1, so the first page button is selected and all three
			// page buttons store the category in pBtnOriginalKey and pAdditionalData.
			triggerButton.ToggleBtnState(BtnState.SELECTED);
			btn1.ToggleBtnState(BtnState.SELECTED);
			btn2.ToggleBtnState(BtnState.ACTIVE);
			btn3.ToggleBtnState(BtnState.ACTIVE);
			btn1.pBtnOriginalKey = btn2.pBtnOriginalKey = btn3.pBtnOriginalKey = category;
			btn2.pAdditionalData["category"] = btn3.pAdditionalData["category"] = btn1.pAdditionalData["category"] = category;
		}else {
			// On a page click the stored category stays as it is, and only the selection moves to
			// the clicked button.
			btn1.ToggleBtnState(BtnState.ACTIVE);
			btn2.ToggleBtnState(BtnState.ACTIVE);
			btn3.ToggleBtnState(BtnState.ACTIVE);
			triggerButton.ToggleBtnState(BtnState.SELECTED);
		}
		
		// For another user the current AchievementsData is passed back in. Without it,
		// CreateAchievementsPage would reload worldData userAchievements and show pUser's unlocks
		// instead.
		if(type == "successes") {
			if(userID == _dontDestroy.pUser.pUserStats["id"].ToString()) {
				CreateAchievementsPage(category, page);
			}else {
				CreateAchievementsPage(category, page, AchievementsData);
			}
		} else {
			CreateRewardPage(category, page);
		}
	}
	
	/// <summary>
	/// Follows the same flow as OpenPage for the five-button layout, with two differences.
	/// togglebtnState decides whether the trigger is marked SELECTED, and the side menu of the type
	/// is hidden so its items show.
	/// </summary>
	public void OpenPage_phone ( RENROFENButton triggerButton, string type, int page, string category, bool togglebtnState ) {
		wrapper_pagination_successes.SetActive(true);
		wrapper_pagination_rewards.SetActive(true);
		Transform wrapper = type == "successes" ? wrapper_pagination_successes.transform : wrapper_pagination_rewards.transform;
		RENROFENButton btn1 = wrapper.Find("page_01_btn").GetComponent<RENROFENButton>();
		RENROFENButton btn2 = wrapper.Find("page_02_btn").GetComponent<RENROFENButton>();
		RENROFENButton btn3 = wrapper.Find("page_03_btn").GetComponent<RENROFENButton>();
		RENROFENButton btn4 = wrapper.Find("page_04_btn").GetComponent<RENROFENButton>();
		RENROFENButton btn5 = wrapper.Find("page_05_btn").GetComponent<RENROFENButton>();
		//reactivate (in phone mode they might be deactivated)
		btn1.gameObject.SetActive(true);
		btn2.gameObject.SetActive(true);
		btn3.gameObject.SetActive(true);
		btn4.gameObject.SetActive(true);
		btn5.gameObject.SetActive(true);
		
		if(triggerButton.name.IndexOf("page") < 0) {
			RENROFENButton[] side_menu_buttons = type == "successes" ? wrapper_successes.transform.Find("_menu_side_successes").GetComponentsInChildren<RENROFENButton>() : wrapper_rewards.transform.Find("_menu_side_rewards").GetComponentsInChildren<RENROFENButton>();
			Array.ForEach<RENROFENButton> (side_menu_buttons, delegate (RENROFENButton tmp_btn) {
				tmp_btn.ToggleBtnState(BtnState.ACTIVE);
				tmp_btn.pAdditionalData["page"] = "1";
				tmp_btn.pAdditionalData["category"] = type == "successes" ? tmp_btn.gameObject.name.Substring(4).Replace("_", " ") : tmp_btn.gameObject.name.Substring(4);
			});
			if(togglebtnState) {
				triggerButton.ToggleBtnState(BtnState.SELECTED);
			}
			btn1.ToggleBtnState(BtnState.SELECTED);
			btn2.ToggleBtnState(BtnState.ACTIVE);
			btn3.ToggleBtnState(BtnState.ACTIVE);
			btn4.ToggleBtnState(BtnState.ACTIVE);
			btn5.ToggleBtnState(BtnState.ACTIVE);
			btn1.pBtnOriginalKey = btn2.pBtnOriginalKey = btn3.pBtnOriginalKey = btn4.pBtnOriginalKey = btn5.pBtnOriginalKey = category;
			btn2.pAdditionalData["category"] = btn3.pAdditionalData["category"] = btn1.pAdditionalData["category"] = btn4.pAdditionalData["category"] = btn5.pAdditionalData["category"] = category;
		}else {
			btn1.ToggleBtnState(BtnState.ACTIVE);
			btn2.ToggleBtnState(BtnState.ACTIVE);
			btn3.ToggleBtnState(BtnState.ACTIVE);
			btn4.ToggleBtnState(BtnState.ACTIVE);
			btn5.ToggleBtnState(BtnState.ACTIVE);
			if(togglebtnState) {
				triggerButton.ToggleBtnState(BtnState.SELECTED);
			}
		}
		
		if(type == "successes") {
			HideAchievementTypeMenu("successes");
			if(userID == _dontDestroy.pUser.pUserStats["id"].ToString()) {
				CreateAchievementsPage(category, page);
			}else {
				CreateAchievementsPage(category, page, AchievementsData);
			}
		} else {
			HideAchievementTypeMenu("rewards");
			CreateRewardPage(category, page);
		}
	}
	
	/// <summary>
	/// Renders one page of the achievements whose lowercased description_str equals category.
	/// total_counter counts every match in the whole list, so after the loop it holds the category
	/// total that SetPagination turns into a page count. Only matches in the range (page_offset,
	/// page_max] are written into slots.
	/// </summary>
	public void CreateAchievementsPage ( string category, int page , JToken UserAchievementData = null) {
		Transform ItemWrapper;
		
		if(UserAchievementData == null) {
			AchievementsData = _dontDestroy.pWorld.worldData["userAchievements"] as JToken;
		}else {
			AchievementsData = UserAchievementData;
		}
		
		GameObject GuiWindow = this.gameObject;
		if(successes_items != null) {
			ItemWrapper = successes_items.transform;
		}else {
			ItemWrapper = wrapper_successes.transform;
		}
				
		int page_offset = _entry_per_page * page - _entry_per_page; //e.g. 2 * 10 - 10 = 10 -> page = 11 - 20
        int page_max = page * _entry_per_page;
		int total_counter = 0;

		string achievement_title = String.Empty;
		string reward_icon = String.Empty;
		string reward_name = String.Empty;
		UISprite category_ico = null;
		UISprite reward_ico = null;
		UILabel[] all_labels = null;
		RENROFENButton item_inner_btn = null;
		Transform item = null;
		string secret_original_achievement = String.Empty;
		string secret_original_reward = String.Empty;
		string secret_original_reward_ico = String.Empty;
		//set category in any case, save page number
		achievement_category = category;
		achievement_page = page;
		
		// worldData achievements holds every available achievement, and its order decides which
		// slot each entry gets.
		JToken all_achievements = _dontDestroy.pWorld.worldData["achievements"] as JToken;
		
		Aperture.AotSafe.ForEach<JToken> (all_achievements, delegate (JToken available_achievement) {
			//if current available achievements have same category like triggerbutton
			if(available_achievement.SelectToken("description_str").ToString().ToLower() == category) {
				total_counter++;
			}
			
			if(available_achievement.SelectToken("description_str").ToString().ToLower() == category 
				&& total_counter <= page_max //only to max page in view
				&& total_counter > page_offset //only from page offset in view
			) {
				item = null;
				// Slot names are zero-padded below 10: match 7 goes to item_07 and match 12 to
				// item_12.
				if(page == 1) {
					item = total_counter < 10 ? ItemWrapper.Find("item_0" + total_counter ) : ItemWrapper.Find("item_" + total_counter );
				}else {
					// The slot number restarts on each page. With 6 per page, match 8 on page 2
					// gives 8 - 6 = 2 and lands in item_02.
					int item_num = total_counter - ((page - 1) * _entry_per_page);
					item = item_num < 10 ? ItemWrapper.Find("item_0" + item_num ) : ItemWrapper.Find("item_" + item_num );
				}
				achievement_title = available_achievement.SelectToken("title_" + _dontDestroy.pLanguage ).ToString();
				item.gameObject.SetActive(true);
				category_ico = item.Find("achievement_category_icon").GetComponent<UISprite>();
				reward_ico = item.Find("achievement_reward_icon").GetComponent<UISprite>();
				item_inner_btn = item.GetComponentInChildren<RENROFENButton>();
				all_labels = item.GetComponentsInChildren<UILabel>();

				// Every item first gets the locked look: an ACTIVE button and a category sprite
				// with "_disabled" (for example "power matrix" gives "powermatrix_disabled"). The
				// user loop below upgrades unlocked items.
				item_inner_btn.ToggleBtnState(BtnState.ACTIVE);
				category_ico.spriteName = category.Replace(" ", String.Empty) + "_disabled";

				//prepare default reward values
				reward_icon = String.Empty;
				reward_name = String.Empty;
				// When reward_table is "none", reward_bp is shown with ico_award only if reward_pp
				// is 0 and reward_bp is positive. Otherwise reward_pp is shown with ico_reward, so
				// 0 and 0 show "0". "titles" and "buildings_available" show the title name or the
				// building title. Any other table leaves the name and icon empty.
				if(available_achievement.SelectToken("reward_table").ToString() == "none") {
					int reward_pp = int.Parse(available_achievement.SelectToken("reward_pp").ToString());
					int reward_bp = int.Parse(available_achievement.SelectToken("reward_bp").ToString());
					if(reward_pp == 0 && reward_bp > 0) {
						reward_icon = "ico_award";
						reward_name = _dontDestroy.number_format(reward_bp.ToString(), 0);
					}else {
						reward_icon = "ico_reward";
						reward_name = _dontDestroy.number_format(reward_pp.ToString(), 0);
					}
				}else if(available_achievement.SelectToken("reward_table").ToString() == "titles") {
					reward_name = _dontDestroy.pUser.GetTitle ("id", available_achievement.SelectToken("reward_id").ToString(), "title");
					reward_icon = "ico_gift";
				}else if(available_achievement.SelectToken("reward_table").ToString() == "buildings_available") {
					Building tmp_building = _dontDestroy.pGrid.GetWorldBuilding ("buildings_available_id",available_achievement.SelectToken("reward_id").ToString());
					reward_name = tmp_building.title;
					reward_icon = "ico_home";
				}
				
				//if category == "secrets" display empty title and desc for locked items , else do nothing
				if(category == "secrets") {
					//store original acchievement data
					secret_original_achievement = achievement_title;
					secret_original_reward = reward_name;
					secret_original_reward_ico = reward_icon;
					//override data
					achievement_title = "???";
					reward_name = "???";
					reward_icon = "none";
					
					// The phone scene moves only the x position of the reward label and keeps its
					// y, while other scenes set both. Masked secrets sit further left (-110 or
					// -14) than normal items (-50 or 8) and get DISABLED_COLLIDER instead of
					// ENABLED_COLLIDER.
					item.Find("achievement_title").GetComponent<UILabel>().text = achievement_title;
					if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE) {
						item.Find("achievement_reward").localPosition = new Vector2( -110f, item.Find("achievement_reward").localPosition.y );
					}else {
						item.Find("achievement_reward").localPosition = new Vector2( -14f, -33.8f );
					}
					item.Find("achievement_reward").GetComponent<UILabel>().text = reward_name;
					reward_ico.spriteName = reward_icon;
					reward_ico.color = _dontDestroy.pGrey;
					item_inner_btn.ToggleBtnState(BtnState.DISABLED_COLLIDER);
				}else {
					item.Find("achievement_title").GetComponent<UILabel>().text = achievement_title;
					if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE) {
						item.Find("achievement_reward").localPosition = new Vector2( -50f, item.Find("achievement_reward").localPosition.y );
					}else {
						item.Find("achievement_reward").localPosition = new Vector2( 8f, -33.8f );
					}
					item.Find("achievement_reward").GetComponent<UILabel>().text = reward_name;
					reward_ico.spriteName = reward_icon;
					reward_ico.color = _dontDestroy.pGrey;
					item_inner_btn.ToggleBtnState(BtnState.ENABLED_COLLIDER);
				}
				// All labels are greyed after their texts are set, as the locked default.
				Array.ForEach<UILabel> (all_labels, delegate (UILabel tmpLabel) {
					tmpLabel.color = _dontDestroy.pGrey;
				});
				
				// Each user record's achievement_id is compared with this achievement's id. A
				// match selects the button, whitens the icon and labels, and drops "_disabled"
				// from the category sprite. For secrets it also restores the saved title, reward
				// and icon and enables the collider again. AchievementsData is scanned once for
				// every item shown.
				Aperture.AotSafe.ForEach<JToken> (AchievementsData, delegate (JToken userAchievement) {
					//if userAchievement is available achievement
					if(userAchievement.SelectToken("achievement_id").ToString () == available_achievement.SelectToken("id").ToString()) {
						item_inner_btn.ToggleBtnState(BtnState.SELECTED);
						reward_ico.GetComponent<UISprite>().color = Color.white;
						category_ico.spriteName = category.Replace(" ", String.Empty);
						if(category == "secrets") {
							item.Find("achievement_title").GetComponent<UILabel>().text = secret_original_achievement;
							item.Find("achievement_reward").GetComponent<UILabel>().text = secret_original_reward;
							reward_ico.spriteName = secret_original_reward_ico;
							if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE) {
								item.Find("achievement_reward").localPosition = new Vector2( -50f, item.Find("achievement_reward").localPosition.y );
							}else {
								item.Find("achievement_reward").localPosition = new Vector2( 8f, -33.8f );
							}
							item_inner_btn.ToggleBtnState(BtnState.ENABLED_COLLIDER);
						}
						Array.ForEach<UILabel> (all_labels, delegate (UILabel tmpLabel) {
							tmpLabel.color = Color.white;
						});
					}
				});
				
				//register button tooltip data
				item_inner_btn.pAdditionalData["achievement_id"] = available_achievement.SelectToken("id").ToString();
			}
        });
		
		// Passes the category total rather than the count on this page, and SetPagination uses the
		// class-wide _entry_per_page.
		SetPagination ("successes", page, total_counter, ItemWrapper);
		
        _dontDestroy.pGUIDependent.PositionGUIWindow(GuiWindow);
	}
	
	/// <summary>
	/// Hides all three reward panels, then shows the one named by category ("prestige",
	/// "profile_picture" or "titles") and fills its slots from the matching world list. Entries
	/// whose id appears in worldData userRewards under the matching key are marked SELECTED.
	/// item_counter ends as the total of the chosen list and is passed to SetPagination with
	/// entry_per_page.
	/// </summary>
	public void CreateRewardPage(string category, int page) {
		int item_counter = 0;
		int entry_per_page = 0;
		int page_offset = 0;
		int page_max = 0;
		Transform wrapper = null;
		JToken userRewards = _dontDestroy.pWorld.worldData["userRewards"] as JToken;
		reward_prestige.SetActive(false);
		reward_profile_picture.SetActive(false);
		reward_title.SetActive(false);
        reward_category = category;
        reward_page = page;
		Transform item = null;
		RENROFENButton item_btn = null;
		UILabel item_reward_achievement = null;
		UISprite reward_type_icon = null;
		
		switch(category) {
			
			case "prestige":
				reward_prestige.SetActive(true);
				wrapper = reward_prestige.transform;
				entry_per_page = _entry_per_page;
				page_offset = entry_per_page * page - entry_per_page; //e.g. 2 * 10 - 10 = 10 -> page = 11 - 20
        		page_max = page * entry_per_page;
				item_counter = 0;
				// Only buildings with slot_class "prestige" raise item_counter, so paging runs
				// over prestige buildings alone.
				Aperture.AotSafe.ForEach<Building> (_dontDestroy.pBuildingList, delegate (Building tmpBuilding) {
					if(tmpBuilding.slot_class  == "prestige") {
						item_counter++;
					}
					if(tmpBuilding.slot_class  == "prestige" //only prestiegbuildings
						&& item_counter <= page_max //only to max page in view
						&& item_counter > page_offset //only from page offset in view
					) {
						//if first page
						if(page == 1) {
							item = item_counter < 10 ? reward_prestige.transform.Find("item_0" + item_counter ) : reward_prestige.transform.Find("item_" + item_counter );
						}else {
							int item_num = item_counter - (( page-1 ) * _entry_per_page);
							item = item_num < 10 ? reward_prestige.transform.Find("item_0" + item_num ) : reward_prestige.transform.Find("item_" + item_num );
						}
						item.gameObject.SetActive(true);
						item_btn = item.GetComponentInChildren<RENROFENButton>();
						item_reward_achievement = item.Find("reward_achievement").GetComponent<UILabel>();
						reward_type_icon = item.Find("reward_type_icon").GetComponent<UISprite>();
						item.Find("reward_title").GetComponent<UILabel>().text = tmpBuilding.title;
						item.Find("reward_prestige_img").GetComponent<UISprite>().spriteName = "reward_" + tmpBuilding.slug;
						// A credit cost of zero labels the building with the title of the
						// achievement whose reward is this building, using ico_success; if several
						// achievements match, the last one wins. Any other cost shows the
						// formatted credits with ico_reward.
						if(int.Parse(tmpBuilding.initial_level.cost_credits) == 0) {
							Aperture.AotSafe.ForEach<JToken> (_dontDestroy.pWorld.worldData["achievements"] as JToken, delegate (JToken available_achievement) {
								if(available_achievement["reward_table"].ToString() == "buildings_available" 
									&& available_achievement["reward_id"].ToString() == tmpBuilding.buildings_available_id.ToString()) {
									item_reward_achievement.text = available_achievement["title_" + _dontDestroy.pLanguage].ToString();
								}
							});
							reward_type_icon.spriteName = "ico_success";
						}else {
							item_reward_achievement.text = "    " + _dontDestroy.number_format(tmpBuilding.initial_level.cost_credits, 0);
							reward_type_icon.spriteName = "ico_reward";
						}
						//register item reward_id and rel before checking if user has reward
						item_btn.pAdditionalData["reward_id"] = tmpBuilding.buildings_available_id.ToString();
						item_btn.pAdditionalData["reward_rel"] = "prestigebuildings";
						item_btn.ToggleBtnState(BtnState.ACTIVE);
						Aperture.AotSafe.ForEach<JToken>(userRewards["prestigebuildings"], delegate (JToken tmpUserReward) {
							//if user has reward unlocked
							if(tmpUserReward["id"].ToString() == tmpBuilding.buildings_available_id.ToString()) {
								item_btn.ToggleBtnState(BtnState.SELECTED);
							} 
						});
					}
				});
			break;
			
			case "profile_picture":
				reward_profile_picture.SetActive(true);
				wrapper = reward_profile_picture.transform;
				entry_per_page = 21; //for optic reasons (max: 21 for palm)
				// The successes_items layout fits 16 pictures per page, and this count, not
				// _entry_per_page, goes to SetPagination.
				if(successes_items != null) {
					entry_per_page = 16;
				}
				page_offset = entry_per_page * page - entry_per_page; //e.g. 2 * 10 - 10 = 10 -> page = 11 - 20
        		page_max = page * entry_per_page;
				item_counter = 0;
				Aperture.AotSafe.ForEach<JToken> (_dontDestroy.pWorld.worldData["profileImages"], delegate (JToken tmpProfileImage) {
					item_counter++;
					if(item_counter <= page_max //max to max page in view
						&& item_counter > page_offset //only from page offset in view
					) {
						
						// The slot number counts from the page's first entry.
						int item_num = item_counter - page_offset;
						item = item_num < 10 ? reward_profile_picture.transform.Find("item_0" + item_num ) : reward_profile_picture.transform.Find("item_" + item_num );
						item.gameObject.SetActive(true);
						item_btn = item.GetComponentInChildren<RENROFENButton>();
						// The sprite name is image_path with ".jpg" removed, so "face.jpg" gives
						// "face".
						item.Find("icon").GetComponent<UISprite>().spriteName = tmpProfileImage["image_path"].ToString().Replace(".jpg", String.Empty);
						//register item reward_id and rel before checking if user has reward
						item_btn.pAdditionalData["reward_id"] = tmpProfileImage["id"].ToString();
						item_btn.pAdditionalData["reward_rel"] = "profileimages";
						item.GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);
						Aperture.AotSafe.ForEach<JToken>(userRewards["profileimages"], delegate (JToken tmpUserReward) {
							//if user has reward unlocked
							if(tmpUserReward["id"].ToString() == tmpProfileImage["id"].ToString()) {
								item_btn.ToggleBtnState(BtnState.SELECTED);
							} 
						});
					}
				});
			break;
			
			case "titles":
				reward_title.SetActive(true);
				wrapper = reward_title.transform;
				entry_per_page = _entry_per_page;
				page_offset = entry_per_page * page - entry_per_page; //e.g. 2 * 10 - 10 = 10 -> page = 11 - 20
        		page_max = page * entry_per_page;
				item_counter = 0;
				Aperture.AotSafe.ForEach<JToken> (_dontDestroy.pWorld.worldData["profileTitles"], delegate (JToken tmpTitle) {
					item_counter++;
					if(item_counter <= page_max //max to max page in view
						&& item_counter > page_offset //only from page offset in view
					) {
						if(page == 1) {
							item = item_counter < 10 ? reward_title.transform.Find("item_0" + item_counter ) : reward_title.transform.Find("item_" + item_counter );
						}else {
							int item_num = item_counter - (( page-1 ) * _entry_per_page);
							item = item_num < 10 ? reward_title.transform.Find("item_0" + item_num ) : reward_title.transform.Find("item_" + item_num );
						}
						item.gameObject.SetActive(true);
						item_btn = item.GetComponentInChildren<RENROFENButton>();
						item_reward_achievement = item.Find("reward_achievement").GetComponent<UILabel>();
						reward_type_icon = item.Find("reward_type_icon").GetComponent<UISprite>();
						item.Find("reward_title").GetComponent<UILabel>().text = tmpTitle["title_" + _dontDestroy.pLanguage].ToString();
						// Uses the same earned-or-bought split as prestige, keyed on cost_pp and
						// on achievements whose reward_table is "titles".
						if(int.Parse(tmpTitle["cost_pp"].ToString()) == 0) {
							Aperture.AotSafe.ForEach<JToken> (_dontDestroy.pWorld.worldData["achievements"] as JToken, delegate (JToken available_achievement) {
								if(available_achievement["reward_id"].ToString() == tmpTitle["id"].ToString() 
									&& available_achievement["reward_table"].ToString() == "titles") {
									item_reward_achievement.text = available_achievement["title_" + _dontDestroy.pLanguage].ToString();
								}
							});
							reward_type_icon.spriteName = "ico_success";
						}else {
							item_reward_achievement.text = "    " + _dontDestroy.number_format(tmpTitle["cost_pp"].ToString(), 0);
							reward_type_icon.spriteName = "ico_reward";
						}
						
						//register item reward_id and rel before checking if user has reward
						item_btn.pAdditionalData["reward_id"] = tmpTitle["id"].ToString();
						item_btn.pAdditionalData["reward_rel"] = "titles";
						item.GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);
						Aperture.AotSafe.ForEach<JToken>(userRewards["titles"], delegate (JToken tmpUserReward) {
							//if user has reward unlocked
							if(tmpUserReward["id"].ToString() == tmpTitle["id"].ToString()) {
								item_btn.ToggleBtnState(BtnState.SELECTED);
							} 
						});
					}
				});
			break;
		}
		
		SetPagination ("rewards", page, item_counter, wrapper, entry_per_page);
	}
	
	/// <summary>
	/// Shows only the pagination wrapper of type. It then displays page buttons and page labels for
	/// as many pages as total_counter needs, and hides slots on the current page that lie past the
	/// last entry. An entries_per_page of 0 means _entry_per_page.
	/// </summary>
	public void SetPagination(string type, int current_page, int total_counter, Transform itemWrapper, int entries_per_page = 0) {
		Transform pagination_wrapper = type == "successes" ? wrapper_pagination_successes.transform : wrapper_pagination_rewards.transform;
		wrapper_pagination_successes.SetActive(false);
		wrapper_pagination_rewards.SetActive(false);
		pagination_wrapper.gameObject.SetActive(true);
		if(entries_per_page == 0) {
			entries_per_page = _entry_per_page;
		}
		// The highest entry index the current page can hold: page 3 at 10 per page gives 30.
		int total_count = current_page * entries_per_page;
		
		pagination_wrapper.Find("page_01_btn").gameObject.SetActive(false);
		pagination_wrapper.Find("page_02_btn").gameObject.SetActive(false);
		pagination_wrapper.Find("page_03_btn").gameObject.SetActive(false);
		pagination_wrapper.Find("page_01").gameObject.SetActive(false);
		pagination_wrapper.Find("page_02").gameObject.SetActive(false);
		pagination_wrapper.Find("page_03").gameObject.SetActive(false);
		
		// Pages 4 and 5 exist only in the successes_items layout; the fixed layout has three.
		if(successes_items != null) {
			pagination_wrapper.Find("page_04_btn").gameObject.SetActive(false);
			pagination_wrapper.Find("page_05_btn").gameObject.SetActive(false);
			pagination_wrapper.Find("page_04").gameObject.SetActive(false);
			pagination_wrapper.Find("page_05").gameObject.SetActive(false);
		}
		//calc and set pages
		int available_pages = (int) Math.Ceiling( (double) total_counter / (double) entries_per_page );
		if(available_pages > 1) {
			for(int i = 1; i <= available_pages; i++) {
				pagination_wrapper.Find("page_0" + i).gameObject.SetActive(true);
				pagination_wrapper.Find("page_0" + i + "_btn").gameObject.SetActive(true);
			}
		}
		
		//hide all deactivated items on current page
		total_counter++;
		
		//deactivate items
		for(; total_counter <= total_count; total_counter++) {
			Transform tmp_item = null;
			if(current_page == 1) {
				tmp_item = total_counter < 10 ? itemWrapper.Find("item_0" + total_counter) : itemWrapper.Find("item_" + total_counter );
			}else {
				int item_num = total_counter - ((current_page - 1) * entries_per_page);
				tmp_item = item_num < 10 ? itemWrapper.Find("item_0" + item_num) : itemWrapper.Find("item_" + item_num );
			}
			
			//might be null
			if(tmp_item != null) {
				tmp_item.gameObject.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Switches a type back to its side menu by showing the menu and hiding the item container and
	/// its pagination. It relies on the side_menu fields set in Init, and for "successes" it needs
	/// successes_items assigned.
	/// </summary>
	public void ShowAchievementTypeMenu( string type) {
		if(type == "successes") {
			side_menu_successes.gameObject.SetActive(true);
			successes_items.SetActive(false);
			wrapper_pagination_successes.SetActive(false);
		}else {
			side_menu_rewards.gameObject.SetActive(true);
			reward_profile_picture.transform.parent.gameObject.SetActive(false);
			wrapper_pagination_rewards.SetActive(false);
		}
	}
	
	/// <summary>
	/// Reverses ShowAchievementTypeMenu by hiding the side menu and showing the item container.
	/// Pagination is left to SetPagination, which the page builders call after this.
	/// </summary>
	public void HideAchievementTypeMenu( string type) {
		if(type == "successes") {
			side_menu_successes.gameObject.SetActive(false);
			successes_items.SetActive(true);
		}else {
			side_menu_rewards.gameObject.SetActive(false);
			reward_profile_picture.transform.parent.gameObject.SetActive(true);
		}
	}
	
	
}
