/*
 * Drives the network window. It chooses between the no-network panel, the own-network summary and
 * a tabbed profile of any network. It fills the highscore, member, administration, trading,
 * technology, donation and chart lists from JSON held in the shared world data. Most fill methods
 * follow one pattern: hide the numbered slots, walk the page's JSON and fill slots 01, 02 and
 * onward in order, write target page numbers into the pagination buttons' pAdditionalData, then
 * hide the matching _loading overlay. _entry_per_page (9 or 6) picks slot counts and page sizes.
 * Trading pages are fetched through _connection and cached per page under network_contracts, and
 * ResetNetworkCache blanks such cached world-data entries.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Aperture;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class Network : RENROFENBehaviour
{
  /// <summary>
  /// Reference to the user's stats. Init, SwitchToMain and SwitchToProfile reassign it from
  /// pUser.pUserStats, so code that reads syndicate_id sees the current value only after one of
  /// them has run. The parsed empty object only fills the gap until then.
  /// </summary>
  private JToken userData = JToken.Parse("{}");

  /// <summary>
  /// Top-level panels that SwitchToMain and SwitchToProfile switch between. wrapper_normal is shown
  /// when the user has no network, wrapper_in_network holds the own-network summary,
  /// wrapper_profile holds the tabbed profile, and wrapper_network_highscore with main_pagination
  /// holds the ranking list.
  /// </summary>
  public GameObject wrapper_in_network;
  public GameObject wrapper_normal;
  public GameObject wrapper_profile;
  public GameObject wrapper_network_highscore;
  public GameObject main_pagination;
  /// <summary>
  /// Tab contents inside wrapper_profile. ToggleNetworkTab hides every child of profile_contents
  /// and then shows one of these.
  /// </summary>
  public GameObject member_area;
  public GameObject trading_area;
  public GameObject developments_area;
  public GameObject agreements_area;
  public GameObject network_chart_area;

  /// <summary>
  /// Sub-panels for editing and trade entry. edit_member has one child per role ("member",
  /// "manager") with item slots and a pager, which CreateAdministrationList fills.
  /// trade_technology_area holds the level radios and the preview that SetTechnologyData updates.
  /// </summary>
  public GameObject administration_area;
  public GameObject edit_profile;
  public GameObject edit_member;
  public GameObject trade_credits_area;
  public GameObject trade_energy_area;
  public GameObject trade_technology_area;

  /// <summary>
  /// User name passed on to the agreements tab. When it is not empty, SwitchToProfile copies it
  /// into the agreements button's user_name before triggering that button. An empty string passes
  /// nothing.
  /// </summary>
  private string _message_user_name = string.Empty;
  public string pMessage_user_name
  {
    get { return _message_user_name; }
    set { _message_user_name = value; }
  }

  /// <summary>
  /// Current page of each trading list (outgoing, agreements, requests). GetTradingPage moves it by
  /// at most one step per call and writes the result back. Each list starts on page 1.
  /// </summary>
  private int _trading_outgoing_page = 1;
  public int pTrading_outgoing_page
  {
    get { return _trading_outgoing_page; }
    set { _trading_outgoing_page = value; }
  }

  private int _trading_agreements_page = 1;
  public int pTrading_agreements_page
  {
    get { return _trading_agreements_page; }
    set { _trading_agreements_page = value; }
  }

  private int _trading_requests_page = 1;
  public int pTrading_requests_page
  {
    get { return _trading_requests_page; }
    set { _trading_requests_page = value; }
  }

  /// <summary>
  /// Upper bounds used only for "next" in GetTradingPage, which steps forward only while the
  /// current page is below the bound. They start at 1 and change only through the public
  /// properties, so at 1 "next" never advances.
  /// </summary>
  private int _max_page_outgoing = 1;
  public int pMax_page_outgoing
  {
    get { return _max_page_outgoing; }
    set { _max_page_outgoing = value; }
  }

  private int _max_page_agreements = 1;
  public int pMax_page_agreements
  {
    get { return _max_page_agreements; }
    set { _max_page_agreements = value; }
  }

  private int _max_page_requests = 1;
  public int pMax_page_requests
  {
    get { return _max_page_requests; }
    set { _max_page_requests = value; }
  }

  /// <summary>
  /// Last page of trade offers that CreateTradingPage drew, exposed through pPageData for reading
  /// the offers on screen.
  /// </summary>
  private JToken _pageData = JToken.Parse("{}");
  public JToken pPageData
  {
    get { return _pageData; }
    set { _pageData = value; }
  }

  /// <summary>
  /// _pp caps how many highscore rows CreateNetworkHighscorePage fills. _entry_per_page is the
  /// layout size; the code tests 9 and 6, and it picks slot counts, request page sizes and which
  /// technology container is used.
  /// </summary>
  private int _pp = 9;
  public int _entry_per_page = 9;
  public int pPP
  {
    get { return _pp; }
    set { _pp = value; }
  }

  /// <summary>
  /// When true, CreateNetworkHighscorePage starts filling further down the slot list: slot 4 with 9
  /// entries per page, slot 3 with 6. The slots above stay hidden.
  /// </summary>
  private bool _inNetwork = false;
  public bool pInNetwork
  {
    get { return _inNetwork; }
    set { _inNetwork = value; }
  }

  /// <summary>
  /// Prepares the window when it opens. It refreshes userData, clears the headline name and hides
  /// the back arrow if the layout has one. It then shows wrapper_normal when syndicate_id is "0",
  /// or the own-network summary otherwise.
  /// </summary>
  public void Init()
  {
    userData = _dontDestroy.pUser.pUserStats;

    Transform mainHeadline = this.gameObject.transform.Find("main_headline");
    mainHeadline.Find("network_name").GetComponent<UILabel>().text = string.Empty;
    // Not every layout has an arrow. Where it does, arrow_btn is expected beside it, because that
    // child is looked up without a null check.
    if (mainHeadline.Find("arrow") != null)
    {
      mainHeadline.Find("arrow").gameObject.SetActive(false);
      mainHeadline.Find("arrow_btn").gameObject.SetActive(false);
    }

    // syndicate_id is compared as text, and only "0" means no network. Any other value, an empty
    // string included, is treated as membership and leads to the own-network summary.
    if (userData["syndicate_id"].ToString() == "0")
    {
      wrapper_normal.SetActive(true);
    }
    else
    {
      InitOwnNetworkProfileArea();
    }
  }

  /// <summary>
  /// Fills the own-network summary card from worldData["userNetwork"], which must already hold the
  /// loaded network as a JToken. Score and rank go through number_format. Admin and member counts
  /// are shown as given.
  /// </summary>
  public void InitOwnNetworkProfileArea()
  {
    JToken userNetwork = _dontDestroy.pWorld.worldData[ "userNetwork" ] as JToken;
    wrapper_in_network.SetActive(true);

    Transform networkInfo = wrapper_in_network.transform.Find("network_info");
    networkInfo.Find("_network_picture").GetComponent<UISprite>().spriteName = _dontDestroy.pUser.GetProfileImage("id", userNetwork["profile_image_id"].ToString(), "profileImage");
    networkInfo.Find("_network_picture").Find("_network_own").gameObject.SetActive(true);
    networkInfo.Find("_network_title").GetComponent<UILabel>().text = _dontDestroy.pLocalizedText.GetLocalizedLabel("network_main_my_network") + ": " + userNetwork["screen_name"].ToString();
    networkInfo.Find("_score").Find("value").GetComponent<UILabel>().text = _dontDestroy.number_format(userNetwork["total_score"].ToString());
    networkInfo.Find("_rank").Find("value").GetComponent<UILabel>().text = _dontDestroy.number_format(userNetwork["rank"].ToString());
    networkInfo.Find("_manager").Find("value").GetComponent<UILabel>().text = userNetwork["admins"].ToString();
    // The member count is shown against a fixed capacity of 30, joined by the localized
    // gui_label_of word. For example, 12 members read as "12", the word, then "30".
    networkInfo.Find("_member").Find("value").GetComponent<UILabel>().text = userNetwork["members"].ToString() + " " + _dontDestroy.pLocalizedText.GetLocalizedLabel("gui_label_of") + " 30";
  }

  /// <summary>
  /// Returns to the ranking view. It shows the loading overlay, hides all top panels, then re-shows
  /// either wrapper_normal or the own-network card, followed by the highscore list and its pager.
  /// The overlay stays visible until CreateNetworkHighscorePage hides it after filling rows.
  /// </summary>
  public void SwitchToMain()
  {
    userData = _dontDestroy.pUser.pUserStats;
    GameObject networkLoading = this.gameObject.transform.Find("_loading").gameObject;
    Transform mainHeadline = this.gameObject.transform.Find("main_headline");
    networkLoading.SetActive(true);
    if (mainHeadline.Find("arrow") != null)
    {
      mainHeadline.Find("arrow").gameObject.SetActive(false);
      mainHeadline.Find("arrow_btn").gameObject.SetActive(false);
      // own_ico sits inside the arrow check, so layouts without an arrow are assumed to have no
      // own_ico either.
      mainHeadline.Find("own_ico").gameObject.SetActive(false);
    }

    // Everything is hidden first so that a view open before, such as the profile, does not stay on
    // screen beside the ranking.
    wrapper_normal.SetActive(false);
    wrapper_in_network.SetActive(false);
    wrapper_network_highscore.SetActive(false);
    wrapper_profile.SetActive(false);
    main_pagination.SetActive(false);

    if (userData["syndicate_id"].ToString() == "0")
    {
      wrapper_normal.SetActive(true);
      // The overlay height matches the panel above the list: 310 with wrapper_normal, 195 with the
      // own-network card.
      networkLoading.GetComponent<UISprite>().height = 310;
    }
    else
    {
      wrapper_in_network.SetActive(true);
      InitOwnNetworkProfileArea();
      networkLoading.GetComponent<UISprite>().height = 195;
    }

    wrapper_network_highscore.SetActive(true);
    main_pagination.SetActive(true);
  }

  /// <summary>
  /// Opens the profile view for network_id, which defaults to the user's own network. The own
  /// network gets the full menu: administration is active only for founder or admin, the quit
  /// button is shown, and it can jump to the agreements tab. Any other network gets only the member
  /// tab, with its button disabled. Afterwards an open GUIWindow_network_info window is closed by
  /// triggering its CloseBtn.
  /// </summary>
  public void SwitchToProfile( string network_id = "", string direct_switch_to = "" )
  {
    // Read up front because only the agreements jump needs it, for the headline name.
    JToken userNetwork = _dontDestroy.pWorld.worldData[ "userNetwork" ] as JToken;

    userData = _dontDestroy.pUser.pUserStats;
    GameObject networkLoading = this.gameObject.transform.Find("_loading").gameObject;
    networkLoading.SetActive(true);
    // The overlay turns on at the compact height. The profile fill methods called later, such as
    // ShowNetwork, turn it off.
    networkLoading.GetComponent<UISprite>().height = 195;

    Transform profileMenu = wrapper_profile.transform.Find("_menu").Find("_menu_own");    
    wrapper_normal.SetActive(false);
    wrapper_in_network.SetActive(false);
    wrapper_network_highscore.SetActive(false);
    main_pagination.SetActive(false);

    Transform mainHeadline = this.gameObject.transform.Find("main_headline");
    if (mainHeadline.Find("arrow") != null)
    {
      mainHeadline.Find("arrow").gameObject.SetActive(true);
      mainHeadline.Find("arrow_btn").gameObject.SetActive(true);
    }

    wrapper_profile.SetActive(true);
    // An empty id becomes the user's own syndicate_id, so the comparison below takes the
    // own-network branch.
    network_id = (network_id == string.Empty) ? userData["syndicate_id"].ToString() : network_id;
    RENROFENButton btnMemberInfo = wrapper_profile.transform.Find("_menu").Find("menu_item_member").GetComponentInChildren<RENROFENButton>();

    // Show own network stats
    if (network_id == userData["syndicate_id"].ToString())
    {
      // The member button is made clickable and reset to its normal tab sprite before
      // ToggleNetworkTab marks it selected and shows the member area.
      btnMemberInfo.ToggleBtnState(BtnState.ENABLED_COLLIDER);
      btnMemberInfo.transform.GetComponentInChildren<UISprite>().spriteName = "window_tap_normal";
      ToggleNetworkTab(member_area, btnMemberInfo);

      Transform menuItemAdmin = profileMenu.Find("menu_item_administration");
      Transform networkNameTitle = mainHeadline.Find("network_name");
      profileMenu.gameObject.SetActive(true);
      if (mainHeadline.Find("own_ico") != null)
      {
        mainHeadline.Find("own_ico").gameObject.SetActive(true);
      }

      // Only the founder and admin roles get an active administration entry. Any other role, or no
      // role, makes the entry INACTIVE with a gray label, and ToggleNetworkTab then leaves it in
      // that state.
      if (_dontDestroy.pUser.pUserProfile["syndicate_role"].ToString() != "founder" &&
          _dontDestroy.pUser.pUserProfile["syndicate_role"].ToString() != "admin")
      {
        menuItemAdmin.Find("toggle_administration").GetComponent<RENROFENButton>().ToggleBtnState(BtnState.INACTIVE);
        menuItemAdmin.Find("btn_label").GetComponent<UILabel>().color = Color.gray;
      }
      else
      {
        menuItemAdmin.Find("toggle_administration").GetComponent<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);
      }

      member_area.transform.Find("btn_quit").gameObject.SetActive(true);

      // The agreements jump happens only for the own network. For another network,
      // direct_switch_to is ignored.
      if (direct_switch_to != string.Empty && direct_switch_to == "agreements")
      {
        RENROFENButton btnMemberAgreements = wrapper_profile.transform.Find("_menu").Find("_menu_own").Find("menu_item_agreements").GetComponentInChildren<RENROFENButton>();
        if (_message_user_name != string.Empty)
        {
          btnMemberAgreements.pAdditionalData["user_name"] = _message_user_name;
        }
        // Trigger runs the agreements button's own handler as if it were clicked, carrying
        // user_name when one was stored. The headline then shows the network's screen_name and the
        // window is repositioned.
        btnMemberAgreements.Trigger();
        networkNameTitle.gameObject.SetActive(true);
        networkNameTitle.GetComponent<UILabel>().text = userNetwork["screen_name"].ToString();
        _dontDestroy.pGUIDependent.PositionGUIWindow(this.gameObject);
      }
    }
    // Show other networks stats
    else
    {
      Transform menu = wrapper_profile.transform.Find("_menu");
      // If the own-network menu is still visible from an earlier own-profile view, its buttons
      // that are not INACTIVE are reset to ACTIVE before the menu is hidden. No selection then
      // carries over to its next showing.
      if (menu.Find("_menu_own").gameObject.activeInHierarchy)
      {
        RENROFENButton menuBtn = null;
        AotSafe.ForEach(menu.Find("_menu_own"), (Transform tmpMenuItem) => {
          menuBtn = tmpMenuItem.GetComponentInChildren<RENROFENButton>();
          if (menuBtn.pBtnState != BtnState.INACTIVE)
          {
            tmpMenuItem.GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);
          }
        });
      }

      profileMenu.gameObject.SetActive(false);
      if (mainHeadline.Find("own_ico") != null)
      {
        mainHeadline.Find("own_ico").gameObject.SetActive(false);
      }

      // The order matters: ToggleNetworkTab sets the member button ACTIVE and then SELECTED, and
      // only afterwards is it switched to DISABLED_COLLIDER, so a foreign profile's member tab is
      // shown but cannot be clicked.
      ToggleNetworkTab(member_area, btnMemberInfo);
      btnMemberInfo.ToggleBtnState(BtnState.DISABLED_COLLIDER);
      member_area.transform.Find("btn_quit").gameObject.SetActive(false);
    }

    if (_dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_network_info"))
    {
      _dontDestroy.pInitGame.pGuis[ "GUIWindow_network_info" ].transform.Find("CloseBtn").GetComponent<RENROFENButton>().Trigger();
    }
  }

  /// <summary>
  /// Switches the profile to one tab. It resets the member button, and every own-menu button that
  /// is not INACTIVE, to ACTIVE. It then marks triggerButton SELECTED, hides all children of
  /// profile_contents and shows ItemToShow. Because INACTIVE buttons are skipped, a barred
  /// administration entry stays barred.
  /// </summary>
  public void ToggleNetworkTab(GameObject ItemToShow, RENROFENButton triggerButton)
  {
    Transform profileMenu = wrapper_profile.transform.Find("_menu");

    profileMenu.Find("menu_item_member").GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);
    if (profileMenu.Find("_menu_own").gameObject.activeInHierarchy)
    {
      RENROFENButton menuBtn = null;
      AotSafe.ForEach(profileMenu.Find("_menu_own"), (Transform tmpMenuItem) => {
        menuBtn = tmpMenuItem.GetComponentInChildren<RENROFENButton>();
        if (menuBtn.pBtnState != BtnState.INACTIVE)
        {
          tmpMenuItem.GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);
        }
      });
    }
    triggerButton.ToggleBtnState(BtnState.SELECTED);

    AotSafe.ForEach(wrapper_profile.transform.Find("profile_contents"), (Transform tmpWrapper)=> {
      tmpWrapper.gameObject.SetActive(false);
    });
    ItemToShow.SetActive(true);
  }

  /// <summary>
  /// Renders one page of the network ranking. SwitchToMain runs first to restore the ranking
  /// panels, then the pager is set and up to _pp rows are filled, each holding its network's id.
  /// </summary>
  public void CreateNetworkHighscorePage(JToken pageData, int page, string total_pages)
  {
    SwitchToMain();
    this.gameObject.transform.Find("main_headline").Find("network_name").GetComponent<UILabel>().text = string.Empty;

    Transform data_pagination = main_pagination.transform;
    // total_pages arrives as text and is parsed with int.Parse below, so it must be a plain
    // integer string.
    data_pagination.Find("current_page").GetComponent<UILabel>().text = _dontDestroy.number_format(page.ToString());
    data_pagination.Find("total_pages").GetComponent<UILabel>().text = _dontDestroy.number_format(total_pages);
    data_pagination.Find("first").GetComponent<RENROFENButton>().pAdditionalData[ "network_highscore_page" ] = "1";
    data_pagination.Find("last").GetComponent<RENROFENButton>().pAdditionalData[ "network_highscore_page" ] = total_pages;
    // prev and next are rewritten only when a move is possible. On the first or last page they
    // keep the target they held before. For example, page 3 of 5 sets prev to 2 and next to 4.
    if (page > 1)
    {
      data_pagination.Find("prev").GetComponent<RENROFENButton>().pAdditionalData[ "network_highscore_page" ] = (page - 1).ToString();
    }
    if (page < int.Parse(total_pages))
    {
      data_pagination.Find("next").GetComponent<RENROFENButton>().pAdditionalData[ "network_highscore_page" ] = (page + 1).ToString();
    }

    // Slot names are built as network_highscore_item_0 plus i, so one slot per entry up to
    // _entry_per_page must exist.
    for (int i = 1; i <= _entry_per_page; i++)
    {
      wrapper_network_highscore.transform.Find("network_highscore_item_0" + i).gameObject.SetActive(false);
    }

    // index_counter counts filled rows and slot_offset names the target slot. With _inNetwork and
    // 9 entries per page the first row lands in slot 4; with 6 entries it lands in slot 3.
    // Otherwise both start at 1.
    int index_counter = 1;
    int slot_offset = index_counter;

    if (_inNetwork && _entry_per_page == 9)
    {
      slot_offset = 4;
    }
    else if (_inNetwork && _entry_per_page == 6)
    {
      slot_offset = 3;
    }

    AotSafe.ForEach(pageData, (JToken rankData) => {
      if (index_counter <= _pp)
      {
        // The two-digit "0" prefix is chosen while index_counter is below 10.
        string slot_name = (index_counter < 10) ? "network_highscore_item_0" + slot_offset : "network_highscore_item_" + slot_offset;
        Transform highscoreItem = wrapper_network_highscore.transform.Find(slot_name);
        highscoreItem.gameObject.SetActive(true);
        highscoreItem.Find("_network_rank").GetComponent<UILabel>().text = rankData["rank"].ToString();
        highscoreItem.Find("_network_score").GetComponent<UILabel>().text = _dontDestroy.number_format(rankData["total_score"].ToString());
        highscoreItem.Find("_network_title").GetComponent<UILabel>().text = rankData["screen_name"].ToString();
        highscoreItem.Find("_network_image").GetComponent<UISprite>().spriteName = _dontDestroy.pUser.GetProfileImage("id", rankData["profile_image_id"].ToString(), "profileImage");
        // The row button keeps the network id in pAdditionalData for its click handler.
        highscoreItem.Find("item_btn").GetComponent<RENROFENButton>().pAdditionalData[ "network_id" ] = rankData["id"].ToString();

        index_counter++;
        slot_offset++;
      }
    });

    // Here the overlay that SwitchToMain showed is hidden, and the window is repositioned for the
    // new content.
    this.gameObject.transform.Find("_loading").gameObject.SetActive(false);
    _dontDestroy.pGUIDependent.PositionGUIWindow(this.gameObject);
  }

  /// <summary>
  /// Shows a network profile from cached world data. Type "user" reads userNetwork and
  /// userNetworkMember. Type "other" reads otherNetwork and takes the member pages stored under the
  /// network id inside otherNetworkMember. SwitchToProfile sets up the view first, then the info
  /// card is filled and CreateMemberList draws page 1.
  /// </summary>
  public void ShowNetwork( string type = "user", string network_id = "" )
  {
    // The default takes syndicate_id from userData as it stood before SwitchToProfile refreshes
    // it.
    network_id   = (network_id == string.Empty) ? userData["syndicate_id"].ToString() : network_id;
    SwitchToProfile(network_id);

    JToken network = _dontDestroy.pWorld.worldData[type + "Network"] as JToken;
    JToken networkMember = _dontDestroy.pWorld.worldData[type + "NetworkMember"] as JToken;
    // Other networks' member data is keyed by id, so otherNetworkMember["42"] would hold network
    // 42's pages. The user's own member data is used without a key.
    if (network_id != string.Empty && type == "other")
    {
      networkMember = networkMember[network_id];
    }

    this.transform.Find("main_headline").Find("network_name").GetComponent<UILabel>().text = network["screen_name"].ToString();
    // In the smaller layouts the profile menu's click areas are resized to their label widths.
    if (_entry_per_page < 9)
    {
      this.SetMenuItemBoxColliderWidth();
    }

    if (type == "user" && this.transform.Find("main_headline").Find("arrow") != null)
    {
      this.transform.Find("main_headline").Find("arrow").gameObject.SetActive(true);
    }

    Transform networkNameArea = member_area.transform.Find("network_info");
    networkNameArea.Find("_network_title").GetComponent<UILabel>().text = network["screen_name"].ToString();
    networkNameArea.Find("_score").Find("value").GetComponent<UILabel>().text = _dontDestroy.number_format(network["total_score"].ToString());
    networkNameArea.Find("_rank").Find("value").GetComponent<UILabel>().text = _dontDestroy.number_format(network["rank"].ToString());
    networkNameArea.Find("_manager").Find("value").GetComponent<UILabel>().text = network["admins"].ToString();
    networkNameArea.Find("_member").Find("value").GetComponent<UILabel>().text = network["members"].ToString() + " " + _dontDestroy.pLocalizedText.GetLocalizedLabel("gui_label_of") + " 30";
    networkNameArea.Find("_average").Find("value").GetComponent<UILabel>().text = _dontDestroy.number_format(network["avg_score"].ToString());

    // The own-network badge is switched off first and back on only for type "user", so it never
    // carries over from an earlier view.
    networkNameArea.Find("_network_picture").Find("_network_own").gameObject.SetActive(false);
    networkNameArea.Find("_network_picture").GetComponent<UISprite>().spriteName = _dontDestroy.pUser.GetProfileImage("id", network["profile_image_id"].ToString(), "profileImage");
    if (type == "user")
    {
      networkNameArea.Find("_network_picture").Find("_network_own").gameObject.SetActive(true);
    }

    // The window overlay is hidden before the member list is drawn; CreateMemberList then hides
    // the member area's own overlay.
    this.gameObject.transform.Find("_loading").gameObject.SetActive(false);
    CreateMemberList(network, networkMember);
  }

  /// <summary>
  /// Fits each profile menu item's click area to its label. The collider width becomes the label
  /// width plus 40, keeping its current height and a depth of 1. For example, a label 120 wide
  /// gives a collider 160 wide. It covers the member item and five items of the own-network menu.
  /// </summary>
  private void SetMenuItemBoxColliderWidth()
  {
    Transform menu = wrapper_profile.transform.Find("_menu");
    Transform menuItemMember = menu.Find("menu_item_member");
    float labelWidth = menuItemMember.Find("btn_label").gameObject.GetComponent<UILabel>().width;
    BoxCollider memberColl = menuItemMember.Find("toggle_member").gameObject.GetComponent<BoxCollider>();
    memberColl.size = new Vector3( labelWidth + 40, memberColl.size.y, 1 );

    Transform menuOwn = menu.Find("_menu_own");

    labelWidth = menuOwn.Find("menu_item_administration").Find("btn_label").gameObject.GetComponent<UILabel>().width;
    BoxCollider AdminColl = menuOwn.Find("menu_item_administration").Find("toggle_administration").gameObject.GetComponent<BoxCollider>();
    AdminColl.size = new Vector3( labelWidth + 40, AdminColl.size.y, 1 );

    labelWidth = menuOwn.Find("menu_item_agreements").Find("btn_label").gameObject.GetComponent<UILabel>().width;
    BoxCollider AgreementsColl = menuOwn.Find("menu_item_agreements").Find("toggle_agreements").gameObject.GetComponent<BoxCollider>();
    AgreementsColl.size = new Vector3( labelWidth + 40, AgreementsColl.size.y, 1 );

    labelWidth = menuOwn.Find("menu_item_developments").Find("btn_label").gameObject.GetComponent<UILabel>().width;
    BoxCollider DevelopmentColl = menuOwn.Find("menu_item_developments").Find("toggle_developments").gameObject.GetComponent<BoxCollider>();
    DevelopmentColl.size = new Vector3( labelWidth + 40, DevelopmentColl.size.y, 1 );

    labelWidth = menuOwn.Find("menu_item_network").Find("btn_label").gameObject.GetComponent<UILabel>().width;
    BoxCollider NetworkColl = menuOwn.Find("menu_item_network").Find("toggle_network").gameObject.GetComponent<BoxCollider>();
    NetworkColl.size = new Vector3( labelWidth + 40, NetworkColl.size.y, 1 );

    labelWidth = menuOwn.Find("menu_item_trading").Find("btn_label").gameObject.GetComponent<UILabel>().width;
    BoxCollider TradingColl = menuOwn.Find("menu_item_trading").Find("toggle_trading").gameObject.GetComponent<BoxCollider>();
    TradingColl.size = new Vector3( labelWidth + 40, TradingColl.size.y, 1 );
  }

  /// <summary>
  /// Fills the member tab from memberData["page_N"]. If that page is missing nothing in the list
  /// changes, though the member area's overlay is still hidden at the end. There are 6 slots, or 4
  /// in the 6-entry layout. All four pager buttons get the network id, and their page targets stay
  /// within 1 and the last page.
  /// </summary>
  public void CreateMemberList ( JToken networkData, JToken memberData, int page = 1 )
  {
    if (memberData[ "page_" + page ] != null)
    {
      memberData = memberData[ "page_" + page ];
      var memberList  = member_area.transform.Find("wrapper_member_highscore");
      int index_max = 6;
      if (_entry_per_page == 6)
      {
        index_max = 4;
      }

      // Only slots up to index_max are hidden, so any slot beyond that count keeps its last state.
      for (int i = 1; i <= index_max; i++)
      {
        memberList.transform.Find("network_member_item_0" + i).gameObject.SetActive(false);
      }

      int index_counter = 1;
      AotSafe.ForEach(memberData, (JToken rankData) => {
        if (index_counter <= index_max)
        {
          Transform network_member_item = memberList.transform.Find("network_member_item_0" + index_counter);
          network_member_item.gameObject.SetActive(true);
          network_member_item.Find("lbl_world_name").GetComponent<UILabel>().text = rankData[ "world_name" ].ToString();
          network_member_item.Find("_network_score").GetComponent<UILabel>().text = _dontDestroy.number_format(rankData["total_score"].ToString());
          network_member_item.Find("_network_title").GetComponent<UILabel>().text = rankData["screen_name"].ToString();
          network_member_item.Find("_network_image").GetComponent<UISprite>().spriteName = _dontDestroy.pUser.GetProfileImage("id", rankData[ "profile_image_id" ].ToString(), "profileImage");
          // The row button keeps world_id as user_id and token as user_token for its click
          // handler.
          network_member_item.Find("item_btn").GetComponent<RENROFENButton>().pAdditionalData[ "user_id" ] = rankData["world_id"].ToString();
          network_member_item.Find("item_btn").GetComponent<RENROFENButton>().pAdditionalData[ "user_token" ] = rankData["token"].ToString();
          index_counter++;
        }
      });

      this.gameObject.transform.Find("_loading").gameObject.SetActive(false);

      Transform member_pagination = member_area.transform.Find("_pagination");
      member_pagination.Find("first").GetComponent<RENROFENButton>().pAdditionalData["network_id"] = networkData["id"].ToString();
      member_pagination.Find("last").GetComponent<RENROFENButton>().pAdditionalData["network_id"] = networkData["id"].ToString();
      member_pagination.Find("next").GetComponent<RENROFENButton>().pAdditionalData["network_id"] = networkData["id"].ToString();
      member_pagination.Find("prev").GetComponent<RENROFENButton>().pAdditionalData["network_id"] = networkData["id"].ToString();

      // Total pages are the member count divided by the slot count, rounded up. Decimal arithmetic
      // keeps the fraction for Math.Ceiling. For example, 13 members give 3 pages with 6 slots and
      // 4 pages with 4 slots. Zero members give 0.
      decimal total_pages = Math.Ceiling(decimal.Parse(networkData["members"].ToString()) / index_max);
      member_pagination.Find("current_page").GetComponent<UILabel>().text = _dontDestroy.number_format(page.ToString());
      member_pagination.Find("total_pages").GetComponent<UILabel>().text = _dontDestroy.number_format(total_pages.ToString());
      member_pagination.Find("first").GetComponent<RENROFENButton>().pAdditionalData[ "network_member_page" ] = "1";
      member_pagination.Find("last").GetComponent<RENROFENButton>().pAdditionalData[ "network_member_page" ] = total_pages.ToString();

      // Unlike the highscore pager, prev and next are always set. On page 1 prev points to 1, and
      // from the last page on, next points to the last page. For example, page 3 of 3 sets prev to
      // 2 and next to 3.
      if (page > 1)
      {
        member_pagination.Find("prev").GetComponent<RENROFENButton>().pAdditionalData[ "network_member_page" ] = (page - 1).ToString();
      }
      else
      {
        member_pagination.Find("prev").GetComponent<RENROFENButton>().pAdditionalData[ "network_member_page" ] = "1";
      }
      if ( page < total_pages )
      {
        member_pagination.Find("next").GetComponent<RENROFENButton>().pAdditionalData[ "network_member_page" ] = (page + 1).ToString();
      }
      else
      {
        member_pagination.Find("next").GetComponent<RENROFENButton>().pAdditionalData[ "network_member_page" ] = total_pages.ToString();
      }
    }

    member_area.transform.Find("_loading").gameObject.SetActive(false);
  }

  /// <summary>
  /// Fills one role list ("member" or "manager") inside edit_member from networkData["page_N"].
  /// Slots are cleared, user_id included, then filled in order, and the first filled slot is
  /// triggered to select it. The page count comes from the userNetwork members or admins count at 6
  /// per page, whatever the slot count.
  /// </summary>
  public void CreateAdministrationList ( JToken networkData, string type, int page = 1 )
  {
    JToken userNetwork = _dontDestroy.pWorld.worldData[ "userNetwork" ] as JToken;
    JToken adminMemberList = networkData["page_" + page];
    var memberList  = edit_member.transform.Find(type).Find("item_wrapper");
    Transform memberListItem = null;
    int index_max = 6;
    if (_entry_per_page == 6)
    {
      index_max = 4;
    }

    for (int i = 1; i <= index_max; i++)
    {
      memberListItem = memberList.transform.Find("member_btn_0" + i);
      memberListItem.gameObject.SetActive(false);
      // Clearing user_id keeps a hidden slot from holding an id left over from an earlier page.
      memberListItem.GetComponent<RENROFENButton>().pAdditionalData[ "user_id" ] = string.Empty;
    }

    int index_counter = 1;
    Transform member_slot = null;
    AotSafe.ForEach(adminMemberList, (JToken tmpData) => {
      if (index_counter <= index_max)
      {
        member_slot = memberList.transform.Find("member_btn_0" + index_counter);
        member_slot.gameObject.SetActive(true);

        // Triggering the first filled slot makes it this page's selected entry.
        if (index_counter == 1)
        {
          member_slot.GetComponent<RENROFENButton>().Trigger();
        }

        member_slot.GetComponent<RENROFENButton>().pAdditionalData[ "user_id" ] = tmpData["world_id"].ToString();
        member_slot.Find("screen_name").GetComponent<UILabel>().text        = tmpData["screen_name"].ToString();
        index_counter++;
      }
    });

    Transform data_pagination = edit_member.transform.Find(type).Find("_pagination");

    decimal total_pages = 0;
    if (type == "member")
    {
      // Pages are counted with a fixed 6 per page, at least one. For example, 13 members give 3
      // pages, 12 give 2.
      total_pages = Math.Max(1, Math.Ceiling(decimal.Parse(userNetwork["members"].ToString()) / 6));
    }
    else
    {
      // Managers are paged the same way from the admins count. For example, 2 admins give 1 page,
      // and 0 admins still give 1.
      total_pages = Math.Max(1, Math.Ceiling(decimal.Parse(userNetwork["admins"].ToString()) / 6));
    }

    data_pagination.Find("current_page").GetComponent<UILabel>().text = _dontDestroy.number_format(page.ToString());
    data_pagination.Find("total_pages").GetComponent<UILabel>().text = _dontDestroy.number_format(total_pages.ToString());

    RENROFENButton first_page = data_pagination.Find("first").GetComponent<RENROFENButton>();
    RENROFENButton last_page = data_pagination.Find("last").GetComponent<RENROFENButton>();
    RENROFENButton prev_page = data_pagination.Find("prev").GetComponent<RENROFENButton>();
    RENROFENButton next_page = data_pagination.Find("next").GetComponent<RENROFENButton>();

    // All four buttons carry the role so a click pages the right list. prev and next default to 1
    // and are raised below when a move exists. For example, page 1 of 3 leaves prev at 1 and sets
    // next to 2.
    first_page.pAdditionalData[ "network_member_page" ] = "1";
    first_page.pAdditionalData[ "network_member_page_role" ] = type;
    last_page.pAdditionalData[ "network_member_page" ] = total_pages.ToString();
    last_page.pAdditionalData[ "network_member_page_role" ] = type;
    prev_page.pAdditionalData[ "network_member_page" ] = "1";
    prev_page.pAdditionalData[ "network_member_page_role" ] = type;
    next_page.pAdditionalData[ "network_member_page" ] = "1";
    next_page.pAdditionalData[ "network_member_page_role" ] = type;

    if (page > 1)
    {
      prev_page.pAdditionalData[ "network_member_page" ] = (page - 1).ToString();
    }

    if (page < total_pages)
    {
      next_page.pAdditionalData[ "network_member_page" ] = (page + 1).ToString();
    }

		// The overlay is reached through the registered GUIWindow_network instance rather than
		// this object. It is hidden only for the two roles named here; any other type leaves it
		// showing.
		if (type == "manager")
    {
      _dontDestroy.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().edit_member.transform.Find("manager").Find("_loading").gameObject.SetActive(false);
    }
    else if (type == "member")
    {
      _dontDestroy.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().edit_member.transform.Find("member").Find("_loading").gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Moves one trading list by one page in the direction stored on the pressed button, then shows
  /// that page. The button is the argument or, if null, UIButton.current, and its pAdditionalData
  /// must hold page_direction and network_contract_type. A page already cached under
  /// network_contracts is drawn at once. Otherwise a request is registered with
  /// /syndicate/list_trades.
  /// </summary>
  public void GetTradingPage(RENROFENButton triggerButton = null)
  {
    if (triggerButton == null)
    {
      triggerButton = UIButton.current.GetComponent<RENROFENButton>();
    }
    string direction    = string.Empty;
    string contractType = string.Empty;
    int page            = 1;
    if (triggerButton != null)
    {
      direction    = triggerButton.pAdditionalData["page_direction"];
      contractType = triggerButton.pAdditionalData["network_contract_type"];

      // "next" is bounded by each list's own max page inside its case, while "prev" is applied
      // after the switch and stops at 1. For example, outgoing on page 2 with a max of 4 and
      // direction next gives 3. An unknown contract type keeps page 1.
      switch (contractType)
      {
        case "outgoing":
          page = _trading_outgoing_page;
          if (direction == "next" && page < _max_page_outgoing)
          {
            page += 1;
          }
          break;
        case "agreements":
          page = _trading_agreements_page;
          if (direction == "next" && page < _max_page_agreements)
          {
            page += 1;
          }
          break;
        case "requests":
          page = _trading_requests_page;
          if (direction == "next" && page < _max_page_requests)
          {
            page += 1;
          }
          break;
      }
      if (direction == "prev" && page > 1)
      {
        page -= 1;
      }

      switch (contractType)
      {
        case "outgoing": _trading_outgoing_page = page; break;
        case "agreements": _trading_agreements_page = page; break;
        case "requests": _trading_requests_page = page; break;
      }

      JToken contracts  = new JObject();
      JToken networkContracts  = new JObject();
      // When the cache has been blanked to an empty string, it is rebuilt as an object with three
      // empty lists, so that the lookup by contractType below has an object to index.
      if (_dontDestroy.pWorld.worldData[ "network_contracts" ].ToString() == string.Empty)
      {
        contracts[ "outgoing" ]   = JToken.Parse("{}");
        contracts[ "agreements" ] = JToken.Parse("{}");
        contracts[ "requests" ]   = JToken.Parse("{}");

        _dontDestroy.pWorld.worldData[ "network_contracts" ] = contracts;
      }

      contracts        = _dontDestroy.pWorld.worldData[ "network_contracts" ] as JToken;
      networkContracts = contracts[contractType];

      trading_area.transform.Find("_loading").gameObject.SetActive(true);
      // The page is stored as an empty object before the request is registered. Another press for
      // the same page while the request is pending finds it present and draws an empty page
      // instead of sending a second request.
      if (networkContracts["page_" + page] == null)
      {
        networkContracts["page_" + page] = JToken.Parse("{}");

        Dictionary<string, string> rpcParams = new Dictionary<string, string>();
        // Each list maps to request parameters: outgoing asks for type member with role
        // syndicate-out, requests asks for type member with role syndicate-in, and agreements asks
        // for type closed.
        if (contractType == "outgoing")
        {
          rpcParams[ "type" ] = "member";
          rpcParams[ "role" ] = "syndicate-out";
        }
        else if (contractType == "agreements")
        {
          rpcParams[ "type" ] = "closed";
        }
        else if (contractType == "requests")
        {
          rpcParams[ "type" ] = "member";
          rpcParams[ "role" ] = "syndicate-in";
        }
        rpcParams[ "page" ] = page.ToString();
        // The page size sent is 5, or 3 in the 6-entry layout, matching the number of offer slots
        // CreateTradingPage fills.
        rpcParams[ "pp" ]   = "5";
        if (_entry_per_page == 6)
        {
          rpcParams[ "pp" ] = "3";
        }
        // The call is only registered here. Its result goes to HandleNetworkAction together with
        // the action name, the button, the list type, the page and the cache object.
        _connection.RegisterCall( "/syndicate/list_trades", "POST", "HandleNetworkAction", rpcParams, null, string.Empty, new object[] { "ShowNetworkPage", triggerButton, contractType, page, contracts } );
      }
      else
      {
        CreateTradingPage( networkContracts["page_" + page], contractType);
      }
    }
  }

  /// <summary>
  /// Draws one page of trade offers into the offer slots and keeps the page in _pageData. Each
  /// offer's type decides its status label and ware icon, send_rcv decides the direction icon, and
  /// the offer id goes onto the slot button. Slots hidden first number 5, or 3 in the 6-entry
  /// layout.
  /// </summary>
  public void CreateTradingPage(JToken pageData, string contractType)
  {
    _pageData = pageData;
    Transform offerWrapper = trading_area.transform.Find("wrapper_network_trades").Find("_offers");
    int index_max = 5;
    if (_entry_per_page == 6)
    {
      index_max = 3;
    }

    for (int i = 1; i <= index_max; i++)
    {
      // Only the inner offer objects are hidden. Offers are then placed from slot 01 onward, one
      // slot for each entry in pageData.
      offerWrapper.Find("offer_slot_0" + i).Find("offer").gameObject.SetActive(false);
    }

    int slot_index = 1;
    string status = string.Empty;
    string status_sprite = string.Empty;
    Transform tmpOfferSlot = null;
    Transform slot_content = null;
    Color custom_color = new Color();
    Color grey = new Color32( 99, 99, 99, 255 );
    Transform offer = null;

    AotSafe.ForEach(pageData, (JToken offerData) => {
      tmpOfferSlot = offerWrapper.Find("offer_slot_0" + slot_index);
      offer = tmpOfferSlot.Find("offer");

      offer.gameObject.SetActive(true);
      offer.GetComponent<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);
      offer.GetComponent<RENROFENButton>().pAdditionalData["offer_id"] = offerData["id"].ToString();

      slot_content = offer.Find("content");

      // Outgoing offers use grey (99, 99, 99), others white, for the quantity, name and status
      // text.
      if (contractType == "outgoing")
      {
        custom_color = grey;
      }
      else
      {
        custom_color = Color.white;
      }

      slot_content.Find("_quantity").GetComponentInChildren<UILabel>().color = custom_color;
      slot_content.Find("_player_name").GetComponentInChildren<UILabel>().color = custom_color;
      slot_content.Find("_status").GetComponentInChildren<UILabel>().color = custom_color;

      // The four syndicate crh and nrg ask and bid types get the network_messages_permanent label;
      // every other type gets network_messages_once.
      if (offerData["type"].ToString() == "syndicate-crh-ask" || offerData["type"].ToString() == "syndicate-crh-bid" || offerData["type"].ToString() == "syndicate-nrg-ask" || offerData["type"].ToString() == "syndicate-nrg-bid")
      {
        status = _dontDestroy.pLocalizedText.GetLocalizedLabel("network_messages_permanent");
      }
      else
      {
        status = _dontDestroy.pLocalizedText.GetLocalizedLabel("network_messages_once");
      }
      // A send_rcv of "send" gives ico_outgoing. Any other value gives ico_incoming.
      if (offerData["send_rcv"].ToString() == "send")
      {
        status_sprite = "ico_outgoing";
      }
      else
      {
        status_sprite = "ico_incoming";
      }

      slot_content.Find("_status").GetComponentInChildren<UILabel>().text = status;
      slot_content.Find("_status").GetComponent<UISprite>().spriteName = status_sprite;

      Transform offerBtnContent = slot_content.Find("_type");
      // The ware is chosen by substring, checked in the order nrg, cr, tech. Energy and credits
      // show the amount with 2 as the number_format argument. A type containing none of these
      // leaves the icons and quantity from the slot's last use.
      if (offerData["type"].ToString().IndexOf("nrg") > -1)
      {
        offerBtnContent.Find("energy").gameObject.SetActive(true);
        offerBtnContent.Find("technology").gameObject.SetActive(false);
        offerBtnContent.Find("credits").gameObject.SetActive(false);
        slot_content.Find("_quantity").GetComponentInChildren<UILabel>().text = _dontDestroy.number_format(offerData["amount"].ToString(), 2);
      }
      else if (offerData["type"].ToString().IndexOf("cr") > -1)
      {
        offerBtnContent.Find("energy").gameObject.SetActive(false);
        offerBtnContent.Find("technology").gameObject.SetActive(false);
        offerBtnContent.Find("credits").gameObject.SetActive(true);
        slot_content.Find("_quantity").GetComponentInChildren<UILabel>().text = _dontDestroy.number_format(offerData["amount"].ToString(), 2);
      }
      else if (offerData["type"].ToString().IndexOf("tech") > -1)
      {
        offerBtnContent.Find("energy").gameObject.SetActive(false);
        offerBtnContent.Find("technology").gameObject.SetActive(true);
        offerBtnContent.Find("credits").gameObject.SetActive(false);

        string tmpTechtree = offerData["tech_tree"].ToString();
        string suffix = "small";

        // Level maps to icon size: 1 to 3 small, 4 to 6 normal, 7 to 9 big, 10 verybig. Any other
        // value stays small. For example, level 7 in tree "sun" gives technology_solar_big.
        if (int.Parse(offerData["level"].ToString()) > 3 && int.Parse(offerData["level"].ToString()) <= 6)
        {
          suffix = "normal";
        }
        else if (int.Parse(offerData["level"].ToString()) > 6 && int.Parse(offerData["level"].ToString()) <= 9)
        {
          suffix = "big";
        }
        else if (int.Parse(offerData["level"].ToString()) == 10)
        {
          suffix = "verybig";
        }

        // The tree names sun and coal are swapped for solar and steam when building sprite names.
        // Other tree names are used as given.
        if (tmpTechtree == "sun")
        {
          tmpTechtree = "solar";
        }
        else if (tmpTechtree == "coal")
        {
          tmpTechtree = "steam";
        }

        Transform techBtn = slot_content.Find("_type").Find("technology");
        techBtn.Find("lvl_flag").Find("lvl").GetComponent<UILabel>().text = offerData["level"].ToString();
        techBtn.Find("lvl_flag").Find("lvl").GetComponent<UILabel>().color = Color.black;
        techBtn.GetComponent<UISprite>().spriteName = "technology_" + tmpTechtree + "_" + suffix;
        techBtn.Find("tech_ico").GetComponentInChildren<UISprite>().spriteName = "technology_" + tmpTechtree;
        // A technology offer is always shown with a quantity of 1.
        slot_content.Find("_quantity").GetComponentInChildren<UILabel>().text = "1";
      }

      // An offer without other_user shows "-" as the player name.
      if (offerData["other_user"] != null)
      {
        slot_content.Find("_player_name").GetComponentInChildren<UILabel>().text = offerData["other_user"]["screen_name"].ToString();
      }
      else
      {
        slot_content.Find("_player_name").GetComponentInChildren<UILabel>().text = "-";
      }

      slot_index++;
    });

    trading_area.transform.Find("_loading").gameObject.SetActive(false);
  }

  /// <summary>
  /// Sets each offer button whose offer is active in the hierarchy back to ACTIVE, clearing any
  /// selection. The slot count here comes from the scene type, 3 on SCENE_PHONE and 5 otherwise,
  /// rather than from _entry_per_page.
  /// </summary>
  public void ResetOfferSlots()
  {
    Transform offerWrapper = trading_area.transform.Find("wrapper_network_trades").Find("_offers");
    Transform tmpOfferSlot = null;

    int index_max = 5;
    if (_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
    {
      index_max = 3;
    }

    for (int i = 1; i <= index_max; i++)
    {
      tmpOfferSlot = offerWrapper.Find("offer_slot_0" + i);
      if ( tmpOfferSlot.Find("offer").gameObject.activeInHierarchy )
      {
        tmpOfferSlot.Find("offer").GetComponent<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);
      }
    }
  }

  /// <summary>
  /// Lays out the network technology trees. For each tree child, and each level_N child under it,
  /// the full button and the icon button get tech_level, tech_tree (prefixed with syndicate-) and
  /// an unlock state taken from the two JSON lists. Unlocked levels show the full button, the level
  /// right after is marked donateable, and a flag marks the current level. If BtnToTriggerData
  /// names a tree and level, that level's visible button is triggered.
  /// </summary>
  public void FillTechnologyTree( JToken network_technologies, JToken network_technologies_unlocked, Dictionary<string, string> BtnToTriggerData = null )
  {
    var techTrees = developments_area.transform.Find("technologies");

    // The 9-entry layout has technologies directly under developments_area. The others nest it
    // inside a scroll view.
    if (techTrees == null)
    {
      techTrees = developments_area.transform.Find("scroll_view_technology").Find("ui_technology").Find("content").Find("technologies");
    }

    string tech_tree_ToTrigger = string.Empty;
    string tech_level_ToTrigger = string.Empty;
    if (BtnToTriggerData != null)
    {
      tech_tree_ToTrigger = BtnToTriggerData["tech_tree"];
      tech_level_ToTrigger = BtnToTriggerData["level"];
    }

    if (_entry_per_page == 9)
    {
      developments_area.transform.Find("technologies").gameObject.SetActive(true);
    }
    else
    {
      developments_area.transform.Find("scroll_view_technology").Find("ui_technology").Find("content").Find("technologies").gameObject.SetActive(true);
    }

    AotSafe.ForEach(techTrees, (Transform tmpTreeGO) => {
      string tech_tree = tmpTreeGO.gameObject.name;
      tmpTreeGO.Find("level_flag").gameObject.SetActive(false);
      // level keeps the unlocked level found for this tree across its level children. It starts at
      // 0, so when nothing is unlocked, level 1 becomes the donateable one.
      int level   = 0;
      AotSafe.ForEach(tmpTreeGO.transform, (Transform tmpLevelGO) => {
        if (tmpLevelGO.gameObject.name != "level_flag")
        {
          // Level children other than level_flag must be named level_N, or int.Parse throws.
          int GO_level = int.Parse(tmpLevelGO.gameObject.name.Replace("level_", string.Empty));
          RENROFENButton techBtn = tmpLevelGO.Find(tech_tree + "_" + tmpLevelGO.gameObject.name).GetComponent<RENROFENButton>();
          techBtn.pAdditionalData[ "tech_level" ]                  = GO_level.ToString();
          techBtn.pAdditionalData[ "tech_tree" ]                   = "syndicate-" + tech_tree;
          techBtn.pAdditionalData[ "network_unlocked_technology" ] = "false";
          // Each level starts locked: full button hidden, icon button shown and ACTIVE, both
          // states set to "false". The loop below upgrades them.
          techBtn.gameObject.SetActive(false);

          RENROFENButton techIcoBtn = tmpLevelGO.Find("tech_ico_" + tech_tree + "_" + GO_level).GetComponent<RENROFENButton>();
          techIcoBtn.gameObject.SetActive(true);
          techIcoBtn.ToggleBtnState(BtnState.ACTIVE);
          techIcoBtn.pAdditionalData[ "tech_level" ]                  = GO_level.ToString();
          techIcoBtn.pAdditionalData[ "tech_tree" ]                   = "syndicate-" + tech_tree;
          techIcoBtn.pAdditionalData[ "network_unlocked_technology" ] = "false";

          string unlocked = "false";

          // unlocked is reset for each network technology entry. Only an entry for this tree
          // changes the buttons; entries for other trees leave them as they were.
          AotSafe.ForEach(network_technologies, (JToken tmpTechnology) => {
            unlocked = "false";

            if ("syndicate-" + tmpTreeGO.name == tmpTechnology["tech_tree"].ToString())
            {
              // Unlock Level
              if ( network_technologies_unlocked.Count() > 0)
              {
                AotSafe.ForEach(network_technologies_unlocked, (JToken tmpUnlockedTechnology) => {
                  // A level counts as unlocked when it is at or below the unlocked level recorded
                  // for the same tree. For example, with level 4 unlocked, levels 1 to 4 are
                  // "true", level 5 is "false_but_donateable", and 6 and up stay "false".
                  if ( tmpTechnology["tech_tree"].ToString() == tmpUnlockedTechnology["tech_tree"].ToString() && GO_level <= int.Parse(tmpUnlockedTechnology["level"].ToString()) )
                  {
                    unlocked = "true";
                    level = int.Parse(tmpUnlockedTechnology["level"].ToString());
                  }
                });
              }

              if (GO_level == level + 1)
              {
                unlocked = "false_but_donateable";
              }

              if (unlocked == "true")
              {
                techBtn.gameObject.SetActive(true);
                techIcoBtn.gameObject.SetActive(false);
                techBtn.pAdditionalData[ "network_unlocked_technology" ] = "true";
                techIcoBtn.pAdditionalData[ "network_unlocked_technology" ] = "true";
              }
              else if (unlocked == "false_but_donateable")
              {
                techBtn.pAdditionalData[ "network_unlocked_technology" ] = "false_but_donateable";
                techIcoBtn.pAdditionalData[ "network_unlocked_technology" ] = "false_but_donateable";
              }

              // Network Level
              if (GO_level == level)
              {
                // The flag sits 14 units to the right of the current level's x position, at y -15,
                // and shows its number. At level 0 no child matches, so the flag stays hidden.
                GameObject tmpFlag = tmpTreeGO.Find("level_flag").gameObject;
                tmpFlag.SetActive(true);
                tmpFlag.GetComponentInChildren<UILabel>().text = level.ToString();
                tmpFlag.transform.localPosition = new Vector2( tmpLevelGO.localPosition.x + 14, -15 );
              }
            }
          });

          // The full button is preferred when it is active in the hierarchy. Otherwise the icon
          // button is triggered if it is active itself.
          if (tech_tree_ToTrigger == "syndicate-" + tech_tree && GO_level.ToString() == tech_level_ToTrigger)
          {
            if ( tmpLevelGO.Find(tech_tree + "_" + tmpLevelGO.gameObject.name ).gameObject.activeInHierarchy )
            {
              tmpLevelGO.Find(tech_tree + "_" + tmpLevelGO.gameObject.name ).GetComponent<RENROFENButton>().Trigger();
            }
            else if ( tmpLevelGO.Find("tech_ico_" + tech_tree + "_" + GO_level ).gameObject.activeSelf )
            {
              tmpLevelGO.Find("tech_ico_" + tech_tree + "_" + GO_level ).GetComponent<RENROFENButton>().Trigger();
            }
          }
        }
      });
    });

    developments_area.transform.Find("_loading").gameObject.SetActive(false);
  }

  /// <summary>
  /// Works only while GUIWindow_network is visible. It sets every technology icon button that is
  /// active itself back to ACTIVE. The tree container is chosen by SCENE_PHONE here rather than by
  /// _entry_per_page.
  /// </summary>
  public void ResetButtonStates()
  {
    if (_dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_network"))
    {
      Transform techTrees = null;
      if (_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
      {
        techTrees = developments_area.transform.Find("scroll_view_technology").Find("ui_technology").Find("content").Find("technologies");
      }
      else
      {
        techTrees = developments_area.transform.Find("technologies");
      }

      AotSafe.ForEach(techTrees.transform, (Transform tmpTreeGO) => {
        string tech_tree = tmpTreeGO.gameObject.name;
        AotSafe.ForEach(tmpTreeGO.transform, (Transform tmpLevelGO) => {
          if (tmpLevelGO.gameObject.name != "level_flag" &&
              tmpLevelGO.Find("tech_ico_" + tech_tree + "_" + int.Parse( tmpLevelGO.gameObject.name.Replace("level_", string.Empty) ) ).gameObject.activeSelf)
          {
            tmpLevelGO.Find("tech_ico_" + tech_tree + "_" + int.Parse( tmpLevelGO.gameObject.name.Replace("level_", string.Empty) ) ).GetComponent<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);
          }
        });
      });
    }
  }

  /// <summary>
  /// Enables the donate button only when the credits slider or the tp slider is above 0. With both
  /// at 0 the button becomes INACTIVE and gets the network_donation_inactive_btn_title tooltip key;
  /// otherwise the tooltip is cleared.
  /// </summary>
  public void EvaluateDonationSliderValues()
  {
    GameObject GUIWindow = _dontDestroy.pInitGame.pGuis["GUIWindow_network_technologyinfo"];
    float value_credits = GUIWindow.transform.Find("balance").Find("range_slider_credits").GetComponent<DonationRange>().pCurrent_value;
    float value_tp      = GUIWindow.transform.Find("balance").Find("range_slider_tp").GetComponent<DonationRange>().pCurrent_value;
    RENROFENButton btn = GUIWindow.transform.Find("btn_area").Find("donate_btn").GetComponentInChildren<RENROFENButton>();

    if (value_credits == 0 && value_tp == 0)
    {
      btn.GetComponent<Tooltip>().pTooltipText = "network_donation_inactive_btn_title";
      btn.ToggleBtnState(BtnState.INACTIVE);
    }
    else
    {
      btn.GetComponent<Tooltip>().pTooltipText = string.Empty;
      btn.ToggleBtnState(BtnState.ACTIVE);
    }
  }

  /// <summary>
  /// Fills the donation member list of a technology info window from tech_tree_data["page_N"], with
  /// N taken from page_data["page"]. The list sits directly under the window or under
  /// wrapper_donation. Every row is hidden, rows are filled from slot 01, and the pager's prev and
  /// next default to the current page and move by one when possible.
  /// </summary>
  public void CreateDonationOverview(GameObject GUIWindow, JToken tech_tree_data, Dictionary<string, string> page_data)
  {
    // page_data["page"] serves as the key text and is parsed for arithmetic, so it must be a plain
    // integer string such as "2".
    JToken page_data_tmp = tech_tree_data[ "page_" + page_data["page"] ];
    int page             = int.Parse(page_data["page"].ToString());
    int total_pages      = int.Parse(tech_tree_data["total_pages"].ToString());

    Transform member_list = GUIWindow.transform.Find("_member_list");
    if (member_list == null)
    {
      member_list = GUIWindow.transform.Find("wrapper_donation").Find("_member_list");
    }

    // Every child of the list is hidden, including slots this page will not use.
    AotSafe.ForEach(member_list, (Transform tmpDonationMember) => {
      tmpDonationMember.gameObject.SetActive(false);
    });

    int index_counter = 1;
    Transform member_item_go = null;

    AotSafe.ForEach(page_data_tmp, (JToken tmpDonationMember) => {

      member_item_go = member_list.Find("network_member_item_0" + index_counter);

      member_item_go.gameObject.SetActive(true);
      member_item_go.Find("_member_image").GetComponent<UISprite>().spriteName = _dontDestroy.pUser.GetProfileImage("id", tmpDonationMember["profile_image_id"].ToString(), "profileImage");
      member_item_go.Find("_member_name").GetComponent<UILabel>().text = tmpDonationMember["screen_name"].ToString();

      member_item_go.Find("_member_credits").GetComponent<UILabel>().text = _dontDestroy.number_format(tmpDonationMember["credits"].ToString());
      member_item_go.Find("_member_tp").GetComponent<UILabel>().text = _dontDestroy.number_format(tmpDonationMember["tp"].ToString());

      member_item_go.GetComponentInChildren<RENROFENButton>().pAdditionalData[ "user_id" ] = tmpDonationMember["world_id"].ToString();
      member_item_go.GetComponentInChildren<RENROFENButton>().pAdditionalData[ "user_token" ] = tmpDonationMember["token"].ToString();

      // The player's own row is disabled, so they cannot open themselves from the donation list;
      // the other rows are enabled, as a slot may have held it on another page.
      if (tmpDonationMember["world_id"].ToString() == _dontDestroy.pUser.pUserStats["id"].ToString())
      {
        member_item_go.GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.DISABLED_COLLIDER);
      }
      else
      {
        member_item_go.GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.ENABLED_COLLIDER);
      }
      index_counter++;
    });

    Transform data_pagination = GUIWindow.transform.Find("_pagination");
    data_pagination.Find("current_page").GetComponent<UILabel>().text = _dontDestroy.number_format(page.ToString());
    data_pagination.Find("total_pages").GetComponent<UILabel>().text = _dontDestroy.number_format(total_pages.ToString());
    data_pagination.Find("first").GetComponent<RENROFENButton>().pAdditionalData[ "page" ] = "1";
    data_pagination.Find("prev").GetComponent<RENROFENButton>().pAdditionalData[ "page" ] = page.ToString();
    data_pagination.Find("next").GetComponent<RENROFENButton>().pAdditionalData[ "page" ] = page.ToString();
    data_pagination.Find("last").GetComponent<RENROFENButton>().pAdditionalData[ "page" ] = total_pages.ToString();
    // For example, page 1 of 1 leaves every target at 1, and page 2 of 3 gives prev 1 and next 3.
    if (page > 1)
    {
      data_pagination.Find("prev").GetComponent<RENROFENButton>().pAdditionalData[ "page" ] = (page - 1).ToString();
    }
    if (page < total_pages)
    {
      data_pagination.Find("next").GetComponent<RENROFENButton>().pAdditionalData[ "page" ] = (page + 1).ToString();
    }

    GUIWindow.transform.Find("_loading").gameObject.SetActive(false);
    _dontDestroy.pGUIDependent.PositionGUIWindow(GUIWindow);
  }

  /// <summary>
  /// Shows three chart members from page_data, starting at the 1-based position start_index. It
  /// then triggers the first row shown, after InitButton, so that row is the selection. For
  /// example, start_index 4 shows entries 4, 5 and 6 in slots 01 to 03. The pager's page count
  /// comes from the user network's member count.
  /// </summary>
  public void CreateChartMemberList(JToken page_data, int page, int start_index)
  {
    AotSafe.ForEach(network_chart_area.transform.Find("member_list"), (Transform tmpChartMember) => {
      tmpChartMember.gameObject.SetActive(false);
    });

    int pp = 3;
    int index_counter = 1;

    int current_token_counter = 0;
    Transform member_item_go = null;
    Transform item_to_trigger = null;

    AotSafe.ForEach(page_data, (JToken tmpChartMember) => {
      current_token_counter++;
      // current_token_counter counts every entry, not only the rows shown, so after the loop it
      // equals the number of entries in page_data. The page count below uses it.
      if (current_token_counter >= start_index && current_token_counter < start_index + 3 && index_counter <= pp)
      {
        member_item_go = network_chart_area.transform.Find("member_list").Find("network_member_item_0" + index_counter);

        member_item_go.gameObject.SetActive(true);
        member_item_go.Find("_member_image").GetComponent<UISprite>().spriteName = _dontDestroy.pUser.GetProfileImage("id", tmpChartMember["profile_image_id"].ToString(), "profileImage");
        member_item_go.Find("_member_name").GetComponent<UILabel>().text = tmpChartMember["screen_name"].ToString();
        member_item_go.Find("lbl_world_name").GetComponent<UILabel>().text = tmpChartMember["world_name"].ToString();
        member_item_go.Find("_member_score").GetComponent<UILabel>().text = _dontDestroy.number_format(tmpChartMember["total_score"].ToString());

        member_item_go.GetComponentInChildren<RENROFENButton>().pAdditionalData[ "user_id" ] = tmpChartMember["world_id"].ToString();
        member_item_go.GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.ACTIVE);

        if (index_counter == 1)
        {
          item_to_trigger = member_item_go;
        }
        index_counter++;
      }
    });

    if (item_to_trigger != null)
    {
      item_to_trigger.GetComponentInChildren<RENROFENButton>().InitButton();
      item_to_trigger.GetComponentInChildren<RENROFENButton>().Trigger();
    }

    JToken userNetwork = _dontDestroy.pWorld.worldData[ "userNetwork" ] as JToken;
    // The pages of three that the members fill. For example, 7 members give 3 pages. One page is
    // removed when the data held no more than 3 entries.
    double total_pages = Math.Ceiling(double.Parse(userNetwork["members"].ToString()) / 3);
    if (current_token_counter <= 3)
    {
      total_pages--;
    }

    Transform data_pagination = network_chart_area.transform.Find("_pagination");
    int prev_page = 1;
    int next_page = page;
    if (page > 1)
    {
      prev_page = page - 1;
    }
    // next moves forward only while the page is below both the computed total and 30; otherwise it
    // stays on the current page. prev stops at 1. For example, page 3 of 3 keeps next at 3.
    if (page < total_pages && page < 30)
    {
      next_page = page + 1;
    }

    data_pagination.Find("page_prev").GetComponent<RENROFENButton>().pAdditionalData[ "page" ] = prev_page.ToString();
    data_pagination.Find("page_next").GetComponent<RENROFENButton>().pAdditionalData[ "page" ] = next_page.ToString();

    // Only layouts whose member_list carries a UIScrollView have their scroll position reset.
    if (network_chart_area.transform.Find("member_list").GetComponent<UIScrollView>() != null)
    {
      network_chart_area.transform.Find("member_list").GetComponent<UIScrollView>().ResetPosition();
    }

    network_chart_area.transform.Find("_loading").gameObject.SetActive(false);
  }

  /// <summary>
  /// Fills the chart's contract list found under the network_chart_area child named by type. An
  /// entry beyond the existing item_0N slots finds no slot and is skipped, though the counter still
  /// advances. The pager's four buttons get page targets and user_id, with total_pages raised to at
  /// least 1 first.
  /// </summary>
  public void CreateChartContractList(JToken contractPageData, string type, string user_id, int page, int total_pages )
  {
    Transform contentWrapper = network_chart_area.transform.Find(type);
    AotSafe.ForEach(contentWrapper.transform.Find("items"), (Transform tmpChartEntry) => {
      tmpChartEntry.gameObject.SetActive(false);
    });

    int current_token_counter = 1;
    Transform item_go = null;

    AotSafe.ForEach(contractPageData, (JToken tmpContract) => {
      item_go = contentWrapper.transform.Find("items").Find("item_0" + current_token_counter);

      if (item_go != null)
      {
        item_go.gameObject.SetActive(true);
        item_go.Find("lbl_player").GetComponent<UILabel>().text = tmpContract["other_user"]["screen_name"].ToString();
        item_go.Find("lbl_amount").GetComponent<UILabel>().text = _dontDestroy.number_format(tmpContract["amount"].ToString());
        // The ware icon is chosen by substring, nrg before cr. Any other type keeps the icon from
        // the slot's last use.
        if (tmpContract["type"].ToString().IndexOf("nrg") > -1)
        {
          item_go.Find("ico_ware").GetComponent<UISprite>().spriteName = "ico_sell_energy_trading";
        }
        else if (tmpContract["type"].ToString().IndexOf("cr") > -1)
        {
          item_go.Find("ico_ware").GetComponent<UISprite>().spriteName = "ico_sell_coins_trading";
        }
      }
      current_token_counter++;
    });

    Transform data_pagination = contentWrapper.transform.Find("_pagination");

    data_pagination.Find("current_page").GetComponent<UILabel>().text = _dontDestroy.number_format(page.ToString());
    if (total_pages < 1)
    {
      total_pages = 1; //hack to prevent current page > total_pages
    }
    data_pagination.Find("total_pages").GetComponent<UILabel>().text = _dontDestroy.number_format(total_pages.ToString());
    data_pagination.Find("first").GetComponent<RENROFENButton>().pAdditionalData["page"] = "1";
    data_pagination.Find("prev").GetComponent<RENROFENButton>().pAdditionalData["page"] = page.ToString();
    data_pagination.Find("next").GetComponent<RENROFENButton>().pAdditionalData["page"] = page.ToString();
    data_pagination.Find("last").GetComponent<RENROFENButton>().pAdditionalData["page"] = total_pages.ToString();
    data_pagination.Find("first").GetComponent<RENROFENButton>().pAdditionalData["user_id"] = user_id;
    data_pagination.Find("prev").GetComponent<RENROFENButton>().pAdditionalData["user_id"] = user_id;
    data_pagination.Find("next").GetComponent<RENROFENButton>().pAdditionalData["user_id"] = user_id;
    data_pagination.Find("last").GetComponent<RENROFENButton>().pAdditionalData["user_id"] = user_id;

    // For example, page 2 of 4 gives prev 1 and next 3, while page 1 of 1 leaves both at 1.
    if (page > 1)
    {
      data_pagination.Find("prev").GetComponent<RENROFENButton>().pAdditionalData["page"] = (page - 1).ToString();
    }
    if (page < total_pages)
    {
      data_pagination.Find("next").GetComponent<RENROFENButton>().pAdditionalData["page"] = (page + 1).ToString();
    }

    contentWrapper.transform.Find("_loading").gameObject.SetActive(false);
  }

  /// <summary>
  /// Instance entry point to ResetNetworkCache, taking the same type argument.
  /// </summary>
  public void ResetNetworkData( string type = "all" ) { ResetNetworkCache(type); }

  // The cached network data lives in the world data, so it is reset with no window as well.
  public static void ResetNetworkCache( string type = "all" )
  {
    // Each case blanks the world-data keys of one area by setting them to an empty string, which
    // GetTradingPage, for one, takes as not loaded. "all" clears every key, and "onQuit" also sets
    // the user's syndicate_id to "0", so Init and SwitchToMain show wrapper_normal next. Unknown
    // types do nothing.
    switch (type)
    {
      case "all" :
        _dontDestroy.pWorld.worldData[ "userNetwork" ] = string.Empty;
        _dontDestroy.pWorld.worldData[ "userNetworkMember" ] = string.Empty;
        _dontDestroy.pWorld.worldData[ "otherNetwork" ] = string.Empty;
        _dontDestroy.pWorld.worldData[ "otherNetworkMember" ] = string.Empty;
        _dontDestroy.pWorld.worldData[ "network_current_page_data" ] = string.Empty;
        _dontDestroy.pWorld.worldData[ "network_highscore" ] = string.Empty;
        _dontDestroy.pWorld.worldData[ "userAdministrationMember" ] = string.Empty;
        _dontDestroy.pWorld.worldData[ "network_contracts" ] = string.Empty;
        _dontDestroy.pWorld.worldData[ "network_technologies_unlocked" ] = string.Empty;
        _dontDestroy.pWorld.worldData[ "network_donations" ] = string.Empty;
        _dontDestroy.pWorld.worldData[ "network_chart_member" ] = string.Empty;
        _dontDestroy.pWorld.worldData[ "network_chart_member_contracts" ] = string.Empty;
        break;
      case "onQuit" :
        ResetNetworkCache("all");
        _dontDestroy.pUser.pUserStats[ "syndicate_id" ] = "0";
        break;
      case "member" :
        _dontDestroy.pWorld.worldData[ "userNetworkMember" ] = string.Empty;
        break;
      case "administration" :
        _dontDestroy.pWorld.worldData[ "userAdministrationMember" ] = string.Empty;
        break;
      case "contracts" :
        _dontDestroy.pWorld.worldData[ "network_contracts" ] = string.Empty;
        break;
      case "technologies" :
        _dontDestroy.pWorld.worldData[ "network_technologies_unlocked" ] = string.Empty;
        _dontDestroy.pWorld.worldData[ "network_donations" ] = string.Empty;
        break;
      case "networkChart" :
        _dontDestroy.pWorld.worldData[ "network_chart_member" ] = string.Empty;
        _dontDestroy.pWorld.worldData[ "network_chart_member_contracts" ] = string.Empty;
        break;
    }
  }

  /// <summary>
  /// Chosen technology level and tree for a technology trade, kept between calls. A tree press sets
  /// the tree and may trigger a level radio, a level press sets the level, and each call redraws
  /// the preview from both.
  /// </summary>
  private float _technology_sell_level = 0;
  private string _technology_sell_techtree = string.Empty;
  /// <summary>
  /// Handles presses in the technology trade form. The trade type, bid or ask, is read from the
  /// add-trade button of GUIWindow's Network. For a tree press it finds the user's level, developed
  /// levels and sale-capped levels in that tree, sets every level radio, picks one to trigger, and
  /// enables the trade button when any level is tradeable. Both press kinds finish by drawing the
  /// preview for the stored tree and level.
  /// </summary>
  public void SetTechnologyData(RENROFENButton triggerButton, string btn_type, GameObject GUIWindow)
  {
    string key = triggerButton.pBtnOriginalKey;
    string networkTradeType = GUIWindow.GetComponent<Network>().trade_technology_area.transform.Find("add_trade_btn").GetComponentInChildren<RENROFENButton>().pAdditionalData[ "network_trade_type" ].ToString();

    if (btn_type == "techtree")
    {
      _technology_sell_techtree = key;
      JToken userTechnologies = _dontDestroy.pWorld.worldData[ "userTechnology" ] as JToken;

      JArray developed = JArray.Parse("[]");
      JArray sales_max_reached = JArray.Parse("[]");
      int current_tech_lvl = 0;
      // If the user has no entry for the tree, current_tech_lvl stays 0 and both arrays stay
      // empty.
      AotSafe.ForEach(userTechnologies, (JToken tmpTechnology) => {
        if (_technology_sell_techtree == tmpTechnology["tech_tree"].ToString())
        {
          current_tech_lvl = int.Parse(tmpTechnology["level"].ToString());
          developed = tmpTechnology["developed"] as JArray;
          sales_max_reached = tmpTechnology["sales_max_reached"] as JArray;
        }
      });

      // radioLevel counts only children carrying a UIToggle, so the first toggle stands for level
      // 1, the second for level 2, and so on.
      int radioLevel = 1;
      int last_developed_level = 0;
      int tradeable_techs_in_tree = 0;
      Transform radioContainer = trade_technology_area.transform.Find("ico_tech_level");
      RENROFENButton btn_to_trigger = null;

      AotSafe.ForEach(radioContainer, (Transform tmpChild) => {
        if ( tmpChild.GetComponent<UIToggle>() != null )
        {
          last_developed_level = 0;
          if (networkTradeType == "bid")
          {
            // For bid, a level is enabled only when it is at or below the user's level, not in
            // sales_max_reached, and listed in developed. A qualifying level missing from
            // developed is locked, and all others are disabled. btn_to_trigger ends as the last
            // enabled radio.
            if (radioLevel <= current_tech_lvl && !sales_max_reached.Any(tmpSaleLevel => tmpSaleLevel.ToString() == radioLevel.ToString()) )
            {
              if (developed.Count > 0)
              {
                bool tradeable = false;
                AotSafe.ForEach(developed, (JToken tmpDevelopedLevel) => {
                  if (tmpDevelopedLevel.ToString() == radioLevel.ToString())
                  {
                    tradeable = true;
                  }
                });
                if (tradeable)
                {
                  SetRadio(tmpChild, "enable");
                  last_developed_level = radioLevel;
                  tradeable_techs_in_tree++;
                }
                else
                {
                  SetRadio(tmpChild, "locked");
                }
              }
              else
              {
                SetRadio(tmpChild, "locked");
              }
            }
            else
            {
              SetRadio(tmpChild, "disable");
            }

            if (last_developed_level > 0 && last_developed_level == radioLevel)
            {
              tmpChild.GetComponent<UIToggle>().value = true;
              btn_to_trigger = tmpChild.GetComponent<RENROFENButton>();
            }
            else
            {
              tmpChild.GetComponent<UIToggle>().value = false;
            }
          }
          else if (networkTradeType == "ask")
          {
            // For ask, each level above the user's current level is enabled and the rest disabled.
            // The level just above is checked and triggered when it is below 10. For example, at
            // level 3 levels 4 to 10 are enabled and level 4 is chosen; at level 9 nothing is
            // chosen.
            if ( radioLevel > current_tech_lvl )
            {
              SetRadio(tmpChild, "enable");
              tradeable_techs_in_tree++;

              if (radioLevel < 10 && current_tech_lvl + 1 == radioLevel)
              {
                tmpChild.GetComponent<UIToggle>().value = true;
                btn_to_trigger = tmpChild.GetComponent<RENROFENButton>();
              }
            }
            else
            {
              SetRadio(tmpChild, "disable");
            }
          }
          radioLevel++;
        }
      });

      // Triggering runs the chosen radio's own click handler.
      if (btn_to_trigger != null)
      {
        btn_to_trigger.Trigger();
      }

      RENROFENButton tradeBtn = GUIWindow.GetComponent<Network>().trade_technology_area.transform.Find("add_trade_btn").GetComponentInChildren<RENROFENButton>();
      if (tradeable_techs_in_tree > 0)
      {
        tradeBtn.ToggleBtnState(BtnState.ACTIVE);
      }
      else
      {
        tradeBtn.ToggleBtnState(BtnState.INACTIVE);
      }
    }
    else if (btn_type == "level")
    {
      // A level press stores the level from the button's original key, which must parse as an
      // integer.
      _technology_sell_level = int.Parse(key);
    }

    Transform tmpDetailWrapper = GUIWindow.GetComponent<Network>().trade_technology_area.transform.Find("final_result");

    tmpDetailWrapper.Find("level").GetComponentInChildren<UILabel>().text = _technology_sell_level.ToString();

    string tmpTechtree = _technology_sell_techtree;
    string suffix = "small";

    // Same size mapping as in CreateTradingPage, applied to the stored level: 1 to 3 small, 4 to 6
    // normal, 7 to 9 big, 10 verybig. A level of 0, before any level press, stays small.
    if (_technology_sell_level > 3 && _technology_sell_level <= 6)
    {
      suffix = "normal";
    }
    else if (_technology_sell_level > 6 && _technology_sell_level <= 9)
    {
      suffix = "big";
    }
    else if (_technology_sell_level == 10)
    {
      suffix = "verybig";
    }

    if (tmpTechtree == "sun")
    {
      tmpTechtree = "solar";
    }
    else if (tmpTechtree == "coal")
    {
      tmpTechtree = "steam";
    }

    // set tech tree and facility level ico
    UISprite techAndTreeBtn = tmpDetailWrapper.Find( "tech_ico" ).GetComponentInChildren<UISprite>();
    UISprite TreeBtn        = tmpDetailWrapper.Find( "tree_ico" ).GetComponentInChildren<UISprite>();
    techAndTreeBtn.spriteName = "technology_" + tmpTechtree + "_" + suffix;
    TreeBtn.spriteName = "technology_" + tmpTechtree;
  }

  /// <summary>
  /// Gives a level radio one of three looks. "enable" is white, bullet_normal, ENABLED_COLLIDER and
  /// shows the checkmark. "disable" is gray, bullet_normal, DISABLED_COLLIDER and hides the
  /// checkmark. "locked" is white, bullet_disabled, INACTIVE and hides the checkmark.
  /// UpdateColor(true) applies the new default color at once. Any other state string changes
  /// nothing.
  /// </summary>
  public void SetRadio(Transform tmpItem, string state)
  {
    UIButton uiBtn = tmpItem.GetComponent<UIButton>();
    UISprite radioBtn = tmpItem.Find("Background").GetComponent<UISprite>();
    RENROFENButton customBtn = tmpItem.GetComponent<RENROFENButton>();
    GameObject checkMark = tmpItem.Find("Checkmark").gameObject;

    if (state == "enable")
    {
      uiBtn.defaultColor = Color.white;
      radioBtn.color = Color.white;
      radioBtn.spriteName = "bullet_normal";
      customBtn.ToggleBtnState(BtnState.ENABLED_COLLIDER);
      checkMark.SetActive(true);
      uiBtn.UpdateColor(true);
    }
    else if (state == "disable")
    {
      uiBtn.defaultColor = Color.gray;
      radioBtn.color = Color.gray;
      radioBtn.spriteName = "bullet_normal";
      customBtn.ToggleBtnState(BtnState.DISABLED_COLLIDER);
      checkMark.SetActive(false);
      uiBtn.UpdateColor(true);
    }
    else if (state == "locked")
    {
      uiBtn.defaultColor = Color.white;
      radioBtn.color = Color.white;
      radioBtn.spriteName = "bullet_disabled";
      customBtn.ToggleBtnState(BtnState.INACTIVE);
      checkMark.SetActive(false);
      uiBtn.UpdateColor(true);
    }
  }
}
