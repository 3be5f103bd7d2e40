/*
 * Button and server-callback handlers for the player's network (the "/syndicate" endpoints) and
 * its window "GUIWindow_network". Button handlers clear or fill the shared pPostForm and register
 * POST calls through serverConnect. Each call names "HandleNetworkAction" as its callback and
 * passes a tag string plus the trigger button. The handlers in this class that receive responses
 * (ShowNetworkProfile, InitNetworkAdministrationMemberList, GoDirectlyToAgreements) cache the JSON
 * in DDOL.pWorld.worldData under keys such as "userNetworkMember", "otherNetworkMember",
 * "userAdministrationMember" and "userNetwork", then redraw through the Network component. Member
 * pages are cached per role and page, so LoadAdministrationMemberPage only asks the server for
 * pages that are not stored yet.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Aperture;
using System.Collections.Generic;

/**
 * This class contains all external event calls for network related things
 */
public partial class EventTable
{

	/***************
	 * Network stuff
	 * *************/

	/**
	 * Show the network profile
	 * 
	 * @param string result
	 * @param params object[] additional
	 */
    public void ShowNetworkProfile(string result = "", params object[] additional)
    {
        // The button must arrive as the first additional argument. The "as" cast gives null for
        // any other type, and the next line would then throw a NullReferenceException.
        RENROFENButton button = additional[0] as RENROFENButton;

        // The id is read up front but is used only in the "other" branch, as the cache key and as
        // the network to redraw.
        string network_id = button.pAdditionalData["network_id"].ToString();

        // An entry whose text form is empty counts as unset. It is replaced by an empty JSON
        // object so the "other" branch can index into it by network id.
        if (DDOL.pWorld.worldData["otherNetworkMember"].ToString() == string.Empty)
        {
            DDOL.pWorld.worldData["otherNetworkMember"] = JToken.Parse("{}");
        }

        // The users own network
        if (button.pBtnOriginalKey == "own")
        {
            // Starts from the current cache, so an empty result keeps the stored data and only
            // refreshes the window.
            JToken network_tmp = DDOL.pWorld.worldData["userNetworkMember"] as JToken;

            if (result != string.Empty)
            {
                // A non-empty response replaces the whole cache with a new object holding only
                // "page_1". For example, a previously stored "page_2" is dropped.
                network_tmp = JToken.Parse("{}");
                network_tmp["page_1"] = JToken.Parse(result);
            }

            // Add it to the world
            DDOL.pWorld.worldData["userNetworkMember"] = network_tmp;

            // If the Network GUIWindow is open => update immediately with server response
            if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network"))
            {
                // The empty id tells the window to render the user's own network from the
                // "userNetworkMember" cache.
                DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().ShowNetwork("user", string.Empty);
            }
        }
        // From another network
        else
        {
            // This cache holds one entry per network id, shaped like {"<id>": {"page_1": ...}}.
            JToken network_tmp = DDOL.pWorld.worldData["otherNetworkMember"] as JToken;

            if (result != string.Empty)
            {
                if (network_tmp[network_id] == null)
                {
                    network_tmp[network_id] = JToken.Parse("{}");
                }

                // Each response resets only this network's entry to a fresh object holding
                // "page_1". Entries for other network ids stay untouched.
                network_tmp[network_id] = JToken.Parse("{}");
                network_tmp[network_id]["page_1"] = JToken.Parse(result);
            }

            // Add it to the world
            DDOL.pWorld.worldData["otherNetworkMember"] = network_tmp;

            // If the Network GUIWindow is open => update immediately with server response
            if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network"))
            {
                // Passing network_id makes the window render the entry just stored under that id.
                DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().ShowNetwork("other", network_id);
            }
        }
    }

    /**
	 * Show / hide the warning button within the quiting network window.
	 * 
	 * One could not quit a network as an "administering" user.
	 * 
	 * @param GameObject GUIWindow
	 * @param RENROFENButton triggerButton
	 */
    public void GUIWindow_leave_network(GameObject GUIWindow, RENROFENButton triggerButton)
    {
        // The role is read from the user's own profile, not from the network data.
        JToken own = DDOL.pUser.pUserProfile;

        // The network data must already be in worldData, because its "admins" count is read below
        // for privileged users.
        JToken ownNetwork = DDOL.pWorld.worldData["userNetwork"] as JToken;

        //now check, if he's founder or a manager
        string role = own["syndicate_role"].ToString();

        // Only founders and admins may see the hint. Every other role gets the compact layout
        // without it.
        if (role == "founder" || role == "admin")
        {

            // With fewer than two admins (for example "admins" = 1) the window is enlarged and the
            // hint is shown. int.Parse throws if the value is not numeric.
            if (int.Parse(ownNetwork["admins"].ToString()) < 2)
            {

                // The phone scene uses larger sizes: background height 230 with buttons at y =
                // -40. Other scenes use 165 and -8.
                if (DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
                {
                    GUIWindow.transform.Find("_background").GetComponent<UISprite>().height = 230;
                    GUIWindow.transform.Find("btn_wrapper").localPosition = new Vector2(0, -40);
                }
                else
                {
                    GUIWindow.transform.Find("_background").GetComponent<UISprite>().height = 165;
                    GUIWindow.transform.Find("btn_wrapper").localPosition = new Vector2(0, -8);
                }

                // The hint needs the taller background set above to fit.
                GUIWindow.transform.Find("hint").gameObject.SetActive(true);
            }
            else
            {

                // With two or more admins the layout matches the plain member case: 155 / 45 on
                // phone and 92 / 65 elsewhere.
                if (DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
                {
                    GUIWindow.transform.Find("_background").GetComponent<UISprite>().height = 155;
                    GUIWindow.transform.Find("btn_wrapper").localPosition = new Vector2(0, 45);
                }
                else
                {
                    GUIWindow.transform.Find("_background").GetComponent<UISprite>().height = 92;
                    GUIWindow.transform.Find("btn_wrapper").localPosition = new Vector2(0, 65);
                }


                GUIWindow.transform.Find("hint").gameObject.SetActive(false);
            }
        }
        else
        {
            // Users without a privileged role always get the compact layout and a hidden hint.
            if (DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
            {
                GUIWindow.transform.Find("_background").GetComponent<UISprite>().height = 155;
                GUIWindow.transform.Find("btn_wrapper").localPosition = new Vector2(0, 45);
            }
            else
            {
                GUIWindow.transform.Find("_background").GetComponent<UISprite>().height = 92;
                GUIWindow.transform.Find("btn_wrapper").localPosition = new Vector2(0, 65);
            }


            GUIWindow.transform.Find("hint").gameObject.SetActive(false);
        }

        // This runs last, so the window is positioned using the background height set above.
        DDOL.pGUIDependent.PositionGUIWindow(GUIWindow);
    }

    /**
	 * Request to join another players network.
	 * 
	 * @param RENROFENButton triggerButton
	 */
    public void RequestNetworkJoin(RENROFENButton triggerButton)
    {
        // The button goes back to idle before the request is registered.
        triggerButton.ToggleBtnState(BtnState.IDLE);
        // The shared form is cleared, but this call sends its own new dictionary instead.
        pPostForm.Clear();
        // Sends the network id stored on the button. HandleNetworkAction later receives the tag
        // "ApplyNetwork" and the button.
        serverConnect.RegisterCall("/syndicate/apply", "POST", "HandleNetworkAction", new Dictionary<string, string>{
			{"syndicate_id", triggerButton.pAdditionalData["network_id"].ToString()},
		}, null, string.Empty, new object[] { "ApplyNetwork", triggerButton });
    }

    /**
	 * Create a new network from scratch
	 * 
	 * @param RENROFENButton triggerButton
	 */
    public void CreateNetwork(RENROFENButton triggerButton)
    {
        // The name, image and image id are read next from the create window's current UI state.
        triggerButton.ToggleBtnState(BtnState.IDLE);

        // The three main parameters for creating a new network
        string name = DDOL.pInitGame.pGuis["GUIWindow_create_network"].transform.Find("wrapper_name").GetComponentInChildren<UIInput>().value;
        // This expects an active toggle in group 90, the chosen picture. Its sprite name plus
        // ".jpg" forms the image path used for the lookup.
        string img = UIToggle.GetActiveToggle(90).transform.Find("btn_profile_image").GetComponent<UISprite>().spriteName + ".jpg";
        // Finds the profile image whose "image_path" equals that file name and returns its "id".
        string imgid = DDOL.pUser.GetProfileImage("image_path", img, "id");
        // Send to server
        pPostForm.Clear();
        // The name is sent exactly as typed, without the trimming UpdateNetworkProfile applies.
        serverConnect.RegisterCall("/syndicate/create", "POST", "HandleNetworkAction", new Dictionary<string, string>{
			{"screen_name", name},
			{"profile_image_id", imgid}
		}, null, string.Empty, new object[] { "CreateNetwork", triggerButton });
    }

    /**
	 * Quit the current network
	 * 
	 * @param RENROFENButton triggerButton
	 */
    public void QuitNetwork(RENROFENButton triggerButton)
    {
        triggerButton.ToggleBtnState(BtnState.IDLE);
        // Leaving needs no form fields. Only the tag "QuitNetwork" and the button travel with the
        // call.
        serverConnect.RegisterCall("/syndicate/leave", "POST", "HandleNetworkAction", null, null, string.Empty, new object[] { "QuitNetwork", triggerButton });
    }

    /**
	 * Invite another user to network
	 * 
	 * @param RENROFENButton triggerButton
	 */
    public void InviteUser(RENROFENButton triggerButton)
    {
        triggerButton.ToggleBtnState(BtnState.IDLE);

        pPostForm.Clear();
        // Unlike the join and create calls, the shared pPostForm dictionary itself is passed as
        // the form.
        pPostForm["their_id"] = triggerButton.pAdditionalData["user_id"];

        serverConnect.RegisterCall("/syndicate/invite", "POST", "HandleNetworkAction", pPostForm, null, string.Empty, new object[] { "InviteToNetwork", triggerButton });
    }

    /**
	 * Init the networks admin panel
	 * 
	 * @param RENROFENButton triggerButton
	 */
    public void InitNetworkAdministration(RENROFENButton triggerButton)
    {
        // Both profile editing and the member lists are drawn inside the Network component of the
        // network window.
        Network network = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>();
        GameObject administration_edit_profile = network.edit_profile;
        UIPanel _uiPanel = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<UIPanel>();

        // The administration tab is shown first, then filled.
        network.ToggleNetworkTab(network.administration_area, triggerButton);

        // Network profile
        if (triggerButton.pBtnOriginalKey == "resetProfile" || triggerButton.pBtnOriginalKey == string.Empty)
        {
            // An empty button key runs both this profile section and the member section below.
            // "resetProfile" runs only this one, and "resetMember" runs only the member one.
            JToken ownNetworkData = DDOL.pWorld.worldData["userNetwork"] as JToken;

            // The name field is prefilled from the cached "userNetwork" data.
            administration_edit_profile.transform.Find("wrapper_name").GetComponentInChildren<UIInput>().value = ownNetworkData["screen_name"].ToString();

            // Set profile images
            RENROFENButton[] profileImages = administration_edit_profile.transform.Find("wrapper_picture").Find("profile_images").GetComponentsInChildren<RENROFENButton>();
            // Each image button gets its reward id stored, so UpdateNetworkProfile can read the
            // selection back through the active toggle.
            Aperture.AotSafe.ForEach(profileImages, tmpProfileImage =>
            {
                tmpProfileImage.pAdditionalData["reward_id"] = DDOL.pUser.GetProfileImage("image_path", tmpProfileImage.transform.Find("btn_profile_image").GetComponent<UISprite>().spriteName + ".jpg", "id");
                // Every toggle is cleared first, so only the image matching "profile_image_id"
                // ends up selected.
                tmpProfileImage.gameObject.GetComponent<UIToggle>().value = false;

                if (tmpProfileImage.pAdditionalData["reward_id"] == ownNetworkData["profile_image_id"].ToString())
                {
                    tmpProfileImage.gameObject.GetComponent<UIToggle>().value = true;
                }
            });

            // init main button
            network.wrapper_profile.transform.Find("_menu").Find("_menu_own").Find("menu_item_administration").GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.SELECTED);
            // Marks the panel for redraw after the widget changes.
            _uiPanel.SetDirty();
        }

        // Network members
        if (triggerButton.pBtnOriginalKey == "resetMember" || triggerButton.pBtnOriginalKey == string.Empty)
        {
            // Two requests fetch page 1 of managers (server role "admin") and page 1 of members
            // together.
            When when_manager = new When();
            When when_member = new When();

            // Init first page
            pPostForm.Clear();
            pPostForm["syndicate_id"] = DDOL.pUser.pUserStats["syndicate_id"].ToString();
            pPostForm["page"] = "1";
            pPostForm["role"] = "admin";

            when_manager.url = "/syndicateworld/list_all";
            when_manager.post_form = new Dictionary<string, string> {
				{"syndicate_id", DDOL.pUser.pUserStats["syndicate_id"].ToString()},
				{"page", "1"},
				{"role", "admin"}
			};

            when_member.url = "/syndicateworld/list_all";
            when_member.post_form = new Dictionary<string, string> {
				{"syndicate_id", DDOL.pUser.pUserStats["syndicate_id"].ToString()},
				{"page", "1"},
				{"role", "member"}
			};


            // The order matters. The two-result branch of InitNetworkAdministrationMemberList
            // reads result[0] as managers and result[1] as members.
            List<When> when_list = new List<When>();
            when_list.Add(when_manager);
            when_list.Add(when_member);

            // The two-result branch never reads the extra arguments (empty string, 0).
            serverConnect.When(when_list, "InitNetworkAdministrationMemberList", new object[] { string.Empty, 0 });

            // init main button 
            network.wrapper_profile.transform.Find("_menu").Find("_menu_own").Find("menu_item_administration").GetComponentInChildren<RENROFENButton>().ToggleBtnState(BtnState.SELECTED);
            // The administration menu item is marked selected in both sections, so either path
            // leaves it highlighted.
            _uiPanel.SetDirty();
        }
    }

    /**
	 * Get another page of the assed role (manager / member).
	 * 
	 * @param RENROFENButton triggerButton
	 */
    public void LoadAdministrationMemberPage(RENROFENButton triggerButton)
    {
        JToken tmpNetworkAdministrationMember = JToken.Parse("{}");
        JToken tmpNetworkAdministrationManager = JToken.Parse("{}");
        JToken tmpNetworkAdministrationMemberPageData = JToken.Parse("{}");
        JToken tmpNetworkAdministrationMemberTotalData = JToken.Parse("{}");
        // The page number stays a string. It forms the cache key "page_" + page and is sent as the
        // "page" field.
        string triggeredPage = triggerButton.pAdditionalData["network_member_page"];
        string triggerRole = triggerButton.pAdditionalData["network_member_page_role"];
        string networkRow = string.Empty;

        // Buttons without an explicit role fall back to their original key as the role.
        if (triggerRole == string.Empty)
        {
            triggerRole = triggerButton.pBtnOriginalKey;
        }

        // The UI calls the role "manager", but the server expects "admin".
        if (triggerRole == "manager")
        {
            triggerRole = "admin";
        }

        // Check for already existing memory
        if (DDOL.pWorld.worldData["userAdministrationMember"].ToString() != string.Empty)
        {
            // Reuses the existing per-role cache, shaped like {"member": {...}, "manager": {...}}.
            tmpNetworkAdministrationMemberTotalData = DDOL.pWorld.worldData["userAdministrationMember"] as JToken;
        }
        // Init it!
        else
        {
            // First use creates the cache with empty "member" and "manager" objects, so the
            // lookups below find them.
            DDOL.pWorld.worldData["userAdministrationMember"] = JToken.Parse("{}");
            tmpNetworkAdministrationMemberTotalData = DDOL.pWorld.worldData["userAdministrationMember"] as JToken;
            tmpNetworkAdministrationMemberTotalData["member"] = JToken.Parse("{}");
            tmpNetworkAdministrationMemberTotalData["manager"] = JToken.Parse("{}");
        }

        tmpNetworkAdministrationMember = tmpNetworkAdministrationMemberTotalData["member"];
        tmpNetworkAdministrationManager = tmpNetworkAdministrationMemberTotalData["manager"];

        // networkRow is the cache and UI key ("manager" or "member"). Any other role leaves it
        // empty and the page data an empty object, so the request path is always taken.
        if (triggerRole == "admin")
        {
            networkRow = "manager";
            tmpNetworkAdministrationMemberPageData = tmpNetworkAdministrationManager;
            // The loading indicator of the affected list is shown for both cached and fetched
            // pages.
            DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().edit_member.transform.Find("manager").Find("_loading").gameObject.SetActive(true);
        }
        else if (triggerRole == "member")
        {
            networkRow = "member";
            tmpNetworkAdministrationMemberPageData = tmpNetworkAdministrationMember;
            DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().edit_member.transform.Find("member").Find("_loading").gameObject.SetActive(true);
        }

        // A cached page is used only if it exists and has non-empty text. An empty object stored
        // for a page prints as "{}", so it also counts as cached.
        if (tmpNetworkAdministrationMemberPageData["page_" + triggeredPage] != null && tmpNetworkAdministrationMemberPageData["page_" + triggeredPage].ToString() != string.Empty)
        {
            // A null result tells the callback to render stored data. The arguments are ordered
            // data, row and page.
            InitNetworkAdministrationMemberList(null, new object[] { tmpNetworkAdministrationMemberPageData, networkRow, triggeredPage });
        }
        else
        {
            // On a cache miss only this one page is fetched.
            When when_load_page = new When();

            // Init first page
            pPostForm.Clear();
            pPostForm["syndicate_id"] = DDOL.pUser.pUserStats["syndicate_id"].ToString();
            pPostForm["page"] = triggeredPage;
            pPostForm["role"] = triggerRole;

            when_load_page.url = "/syndicateworld/list_all";
            // The request uses the shared pPostForm dictionary filled just above.
            when_load_page.post_form = pPostForm;

            List<When> when_list = new List<When>();
            when_list.Add(when_load_page);

            // The callback's one-result branch reads these as row and page and stores the response
            // under [row]["page_" + page].
            serverConnect.When(when_list, "InitNetworkAdministrationMemberList", new object[] { networkRow, triggeredPage });
        }
    }

    /**
	 * Init the administration member page
	 * 
	 * @param result
	 * @param additional 
	 */
    public void InitNetworkAdministrationMemberList(Dictionary<int, string> result, params object[] additional)
    {
        // Responses that arrive while the window is hidden are neither rendered nor stored.
        if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network"))
        {
            // Show pre stored data
            if (result == null)
            {
                // Cached path: additional holds the page data token, the row name and the page
                // number as text.
                DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().CreateAdministrationList(additional[0] as JToken, additional[1].ToString(), int.Parse(additional[2].ToString()));
            }
            else
            {
                // The one-result branch depends on LoadAdministrationMemberPage having created
                // this cache before the request.
                JToken tmpNetworkAdministrationMemberTotalData = DDOL.pWorld.worldData["userAdministrationMember"] as JToken;
                JToken pageData = JToken.Parse("{}");

                // A single result comes from LoadAdministrationMemberPage, with additional = {row,
                // page}.
                if (result.Count == 1)
                {
                    // A response of "null" or "false" in any letter case means no entries. The
                    // page is then stored as an empty object, and later loads treat it as cached.
                    if (result[0].ToLower() != "null" && result[0].ToLower() != "false")
                    {
                        pageData = JToken.Parse(result[0]);
                    }

                    // The page is stored before rendering, so revisiting it skips the server.
                    tmpNetworkAdministrationMemberTotalData[additional[0].ToString()]["page_" + additional[1].ToString()] = pageData;

                    // The whole role object is passed along with the page number.
                    // CreateAdministrationList receives every cached page of that role.
                    DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().CreateAdministrationList(tmpNetworkAdministrationMemberTotalData[additional[0].ToString()], additional[0].ToString(), int.Parse(additional[1].ToString()));
                }
                else if (result.Count == 2)
                {
                    // The two-result path from InitNetworkAdministration can arrive before any
                    // cache exists, so it creates the structure here.
                    if (tmpNetworkAdministrationMemberTotalData == null || tmpNetworkAdministrationMemberTotalData.ToString() == string.Empty)
                    {
                        tmpNetworkAdministrationMemberTotalData = JToken.Parse("{}");
                        tmpNetworkAdministrationMemberTotalData["manager"] = JToken.Parse("{}");
                        tmpNetworkAdministrationMemberTotalData["member"] = JToken.Parse("{}");
                        DDOL.pWorld.worldData["userAdministrationMember"] = tmpNetworkAdministrationMemberTotalData;
                    }

                    // Both first pages are reset, so a "null" or "false" answer leaves an empty
                    // page rather than stale data. Pages 2 and up remain cached.
                    tmpNetworkAdministrationMemberTotalData["manager"]["page_1"] = JToken.Parse("{}");
                    tmpNetworkAdministrationMemberTotalData["member"]["page_1"] = JToken.Parse("{}");

                    // Index 0 is the manager ("admin") request and index 1 the member request,
                    // following the order of when_list.
                    if (result[0].ToLower() != "null" && result[0].ToLower() != "false")
                    {
                        pageData = JToken.Parse(result[0]);
                        tmpNetworkAdministrationMemberTotalData["manager"]["page_1"] = pageData;
                    }

                    if (result[1].ToLower() != "null" && result[1].ToLower() != "false")
                    {
                        pageData = JToken.Parse(result[1]);
                        tmpNetworkAdministrationMemberTotalData["member"]["page_1"] = pageData;
                    }

                    // Both lists are redrawn at page 1 after every administration init.
                    DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().CreateAdministrationList(tmpNetworkAdministrationMemberTotalData["manager"], "manager", 1);
                    DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().CreateAdministrationList(tmpNetworkAdministrationMemberTotalData["member"], "member", 1);
                }
            }
        }
    }

    /**
	 * Update the network profile
	 * 
	 * @param RENROFENButton triggerButton
	 */
    public void UpdateNetworkProfile(RENROFENButton triggerButton)
    {
        JToken ownNetworkData = DDOL.pWorld.worldData["userNetwork"] as JToken;
        GameObject administration_edit_profile = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().edit_profile;

        string checkNewName = administration_edit_profile.transform.Find("wrapper_name").GetComponentInChildren<UIInput>().value;
        // Reads the reward id stored on the selected image in toggle group 97, set in
        // InitNetworkAdministration.
        string checkNewPictureId = UIToggle.GetActiveToggle(97).GetComponent<RENROFENButton>().pAdditionalData["reward_id"];

        triggerButton.ToggleBtnState(BtnState.IDLE);

        pPostForm.Clear();

        // The rename is sent only if the trimmed name is non-empty and differs from the cached
        // one. For example, "  Foo " against a stored "Foo" sends nothing.
        if (checkNewName.Trim() != ownNetworkData["screen_name"].ToString() && checkNewName.Trim() != string.Empty)
        {
            serverConnect.RegisterCall("/syndicate/rename", "POST", "HandleNetworkAction", new Dictionary<string, string>{
				{"screen_name", checkNewName.Trim()}
			}, null, string.Empty, new object[] { "UpdateProfileName", triggerButton, checkNewName });
        }

        // The image check is independent of the name check, so one press can register both calls,
        // each tagged separately and carrying its new value.
        if (checkNewPictureId.Trim() != ownNetworkData["profile_image_id"].ToString())
        {
            serverConnect.RegisterCall("/syndicate/set_profile_image", "POST", "HandleNetworkAction", new Dictionary<string, string>{
				{"profile_image_id", checkNewPictureId}
			}, null, string.Empty, new object[] { "UpdateProfileImage", triggerButton, checkNewPictureId });
        }
    }

    /**
	 * Administrate a network member (manager / member)
	 * 
	 * @param RENROFENButton triggerButton
	 */
    public void AdministrateNetworkMember(RENROFENButton triggerButton)
    {
        // Groups 101 and 102 hold the selected manager row and member row. A group with no active
        // toggle gives null and leaves its id empty.
        UIToggle toggleAdmin = UIToggle.GetActiveToggle(101);
        UIToggle toggleMember = UIToggle.GetActiveToggle(102);

        string theirIdMember = string.Empty;
        string theirIdAdmin = string.Empty;

        if (toggleAdmin != null)
        {
            RENROFENButton toggledButton = toggleAdmin.GetComponent<RENROFENButton>();

            // Rows with an empty "user_id" count as no selection.
            if (toggledButton.pAdditionalData["user_id"] != string.Empty)
            {
                theirIdAdmin = toggledButton.pAdditionalData["user_id"];
            }
        }

        if (toggleMember != null)
        {
            RENROFENButton toggledButton = toggleMember.GetComponent<RENROFENButton>();

            if (toggledButton.pAdditionalData["user_id"] != string.Empty)
            {
                theirIdMember = toggledButton.pAdditionalData["user_id"];
            }
        }

        string serverCall = string.Empty;
        string retriggerEvent = string.Empty;

        pPostForm.Clear();

        // Each key acts only on its own list. "degrade" and "removeManager" need a selected
        // manager, and "promote" and "removeMember" need a selected member.
        switch (triggerButton.pBtnOriginalKey)
        {
            case "degrade":

                if (theirIdAdmin != string.Empty)
                {
                    serverCall = "degrade";
                    retriggerEvent = "DegradeManager";
                    pPostForm["their_id"] = theirIdAdmin;
                }
                break;

            case "removeManager":

                if (theirIdAdmin != string.Empty)
                {
                    // Removing a manager and removing a member both use the "exclude" endpoint and
                    // the same tag.
                    serverCall = "exclude";
                    retriggerEvent = "ExcludeNetworkMember";
                    pPostForm["their_id"] = theirIdAdmin;
                }
                break;

            case "promote":

                if (theirIdMember != string.Empty)
                {
                    serverCall = "promote";
                    retriggerEvent = "PromoteMember";
                    pPostForm["their_id"] = theirIdMember;
                }
                break;

            case "removeMember":

                if (theirIdMember != string.Empty)
                {
                    serverCall = "exclude";
                    retriggerEvent = "ExcludeNetworkMember";
                    pPostForm["their_id"] = theirIdMember;
                }
                break;
        }

        // Valid server call = valid user!
        if (serverCall != string.Empty && retriggerEvent != string.Empty)
        {
            // The button is reset only when a call is made. An unknown key or a missing selection
            // leaves everything unchanged.
            triggerButton.ToggleBtnState(BtnState.IDLE);

            // The endpoint is built from the chosen action, for example "/syndicate/promote", with
            // the target in "their_id".
            serverConnect.RegisterCall("/syndicate/" + serverCall, "POST", "HandleNetworkAction", pPostForm, null, string.Empty, new object[] { retriggerEvent, triggerButton });
        }
    }

    /**
	 * Send a message to the user within the network
	 */
    public void SendMessageToUser(RENROFENButton triggerButton)
    {
        // The idle overlay stays up until GoDirectlyToAgreements hides it at its end, on both
        // paths below.
        DDOL.pGUIDependent.IdleWindow.SetActive(true);
        // The network list is fetched only if the user belongs to a network (syndicate id not "0")
        // and "userNetwork" is not cached yet.
        if (DDOL.pUser.pUserStats["syndicate_id"].ToString() != "0" && DDOL.pWorld.worldData["userNetwork"].ToString() == string.Empty)
        {
            pPostForm.Clear();
            pPostForm["syndicate_id"] = DDOL.pUser.pUserStats["syndicate_id"].ToString();
            // The response comes back to GoDirectlyToAgreements with the button as its additional
            // argument.
            serverConnect.RegisterCall("/syndicate/list_all", "POST", "GoDirectlyToAgreements", pPostForm, null, string.Empty, new object[] { triggerButton });
        }
        else
        {
            // An empty result makes GoDirectlyToAgreements skip storing and open the window
            // straight away.
            GoDirectlyToAgreements(string.Empty, new object[] { triggerButton });
        }
    }

    /**
	 * Switch opening up the network window an go directly to agreements.
	 * 
	 * @param string result
	 * @param params object[] additional
	 */
    public void GoDirectlyToAgreements(string result = "", params object[] additional)
    {
        // Both paths from SendMessageToUser pass the button as the first additional argument.
        RENROFENButton triggerButton = additional[0] as RENROFENButton;

        Network _uiNetwork = null;

        // Store network in world if server response
        if (result != string.Empty && result.ToLower() != "false")
        {
            // Parsed only for real data, since "false" (any case) and empty text are skipped
            // above.
            JToken networkData = JToken.Parse(result);

            // Each element of "data" is written to the same key, so the last one remains in
            // "userNetwork".
            Aperture.AotSafe.ForEach(networkData["data"], rankData =>
            {
                DDOL.pWorld.worldData["userNetwork"] = rankData;
            });


        }

        // Closing others windows before...
        if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_highscore"))
        {
            // Windows that would overlap the network window are closed first.
            CloseWindow(triggerButton, new object[] { "GUIWindow_highscore" });
        }

        if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_network_donation_overview"))
        {
            // The technology info window is closed together with the donation overview.
            CloseWindow(triggerButton, new object[] { "GUIWindow_network_donation_overview" });
            CloseWindow(triggerButton, new object[] { "GUIWindow_network_technologyinfo" });
        }

        if (DDOL.pGUIDependent.IsWindowVisible("GUIWindow_others_profile"))
        {
            CloseWindow(triggerButton, new object[] { "GUIWindow_others_profile" });
        }

        // Network window already loaded
        if (DDOL.pInitGame.pGuis.ContainsKey("GUIWindow_network"))
        {
            // The window already exists, so the target user name is set directly on its component.
            _uiNetwork = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>();
            _uiNetwork.pMessage_user_name = triggerButton.pAdditionalData["user_name"];

            if (!_uiNetwork.gameObject.activeInHierarchy)
            {
                // A hidden window is reset with the others, its bottom menu button is marked, and
                // then it is shown and switched to the agreements content.
                DDOL.pGUIDependent.ResetGUIWindows(_uiNetwork.gameObject, true, null);
                DDOL.pGUIIndependent.MainBottomMenu.transform.Find("btn_menu_network").GetComponent<RENROFENButton>().ToggleBtnState(BtnState.SELECTED);
                _uiNetwork.gameObject.SetActive(true);
                _uiNetwork.SwitchToProfile(string.Empty, "agreements");
            }
            // Network visible!
            else
            {
                // A visible window is switched by triggering its agreements menu item, passing the
                // user name on that item's button.
                Transform tmpProfileMenu = _uiNetwork.wrapper_profile.transform.Find("_menu").Find("_menu_own").Find("menu_item_agreements");

                RENROFENButton menuButton = tmpProfileMenu.GetComponentInChildren<RENROFENButton>();
                menuButton.pAdditionalData["user_name"] = triggerButton.pAdditionalData["user_name"];
                menuButton.Trigger();

                // The toggle is set after the trigger so the menu shows the item as selected.
                tmpProfileMenu.GetComponentInChildren<UIToggle>().value = true;
            }
        }
        // Open up the network
        else
        {
            // additional[0] held the button and now holds the window name ToggleWindow opens. The
            // button itself is passed separately.
            additional[0] = "GUIWindow_network";
            // These entries tell the newly opened window to show agreements addressed to this
            // user.
            triggerButton.pAdditionalData["switch_to_content"] = "agreements";
            triggerButton.pAdditionalData["message_user"] = triggerButton.pAdditionalData["user_name"];

            ToggleWindow(triggerButton, additional);
            DDOL.pGUIIndependent.MainBottomMenu.transform.Find("btn_menu_network").GetComponent<RENROFENButton>().ToggleBtnState(BtnState.SELECTED);
        }

        // Runs on every path, ending the overlay started by SendMessageToUser.
        DDOL.pGUIDependent.IdleWindow.SetActive(false);
    }

    /**
	 * Init the network trade
	 * 
	 * @param RENROFENButton triggerButton
	 */
    public void InitNetworkTrade(RENROFENButton triggerButton)
    {
        Network network = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>();

        GameObject agreements_area = network.agreements_area;

        // The window's target name is copied from the button, or cleared for a trade addressed to
        // everyone.
        if (triggerButton.pAdditionalData["user_name"] != string.Empty)
        {
            network.pMessage_user_name = triggerButton.pAdditionalData["user_name"];
        }
        else
        {
            network.pMessage_user_name = string.Empty;
        }

        network.ToggleNetworkTab(agreements_area, triggerButton);

        // Opening the trade tab always preselects the "ask credits" action and triggers its
        // handler.
        Transform askCreditsButton = agreements_area.transform.Find("btn_credits").Find("btn_credits").Find("ask_credits_btn");

        askCreditsButton.GetComponent<RENROFENButton>().Trigger();
        // The name on the button is cleared on the next line, after the tab has been set up.
        askCreditsButton.GetComponent<UIToggle>().value = true;

        // Reset name after using it
        triggerButton.pAdditionalData["user_name"] = string.Empty;
    }

    /**
	 * Init the network contracts (trade)
	 * 
	 * @param RENROFENButton triggerButton
	 */
    public void InitNetWorkContracts(RENROFENButton triggerButton)
    {
        GameObject trading_area = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().trading_area;

        // already visible?
        if (!trading_area.activeInHierarchy)
        {
            // The tab is switched only when hidden, so page changes don't re-run the tab toggle.
            DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().ToggleNetworkTab(trading_area, triggerButton);
        }

        // An empty key means the tab was just opened. It hides the offer slots and triggers the
        // "outgoing" menu, which calls back here with a type key.
        if (triggerButton.pBtnOriginalKey == string.Empty)
        {
            Transform offerArea = trading_area.transform.Find("wrapper_network_trades").Find("_offers");

            // Slot names are "offer_slot_01" to "offer_slot_05", built by appending the number to
            // "0".
            for (int i = 1; i <= 5; i++)
            {
                offerArea.Find("offer_slot_0" + i).Find("offer").gameObject.SetActive(false);
            }

            Transform outgoingButton = trading_area.transform.Find("_menu_outgoing");

            RENROFENButton tmpMenuButton = outgoingButton.GetComponentInChildren<RENROFENButton>();
            // InitButton runs before Trigger, so the menu button is prepared before its handler
            // fires.
            tmpMenuButton.InitButton();
            tmpMenuButton.Trigger();
            outgoingButton.GetComponentInChildren<UIToggle>().value = true;

        }
        else
        {
            // A type key (anything but "next" or "prev") is copied onto both pagination buttons.
            // Later page presses then carry the type, and the trigger button keeps it too.
            if (triggerButton.pBtnOriginalKey != "next" && triggerButton.pBtnOriginalKey != "prev")
            {
                Transform tmpPagination = trading_area.transform.Find("wrapper_network_trades").Find("_pagination");

                RENROFENButton nextPageBtn = tmpPagination.Find("page_next").GetComponent<RENROFENButton>();
                nextPageBtn.pAdditionalData["network_contract_type"] = triggerButton.pBtnOriginalKey;
                nextPageBtn.pAdditionalData["page_direction"] = "next";

                RENROFENButton prevPageBtn = tmpPagination.Find("page_prev").GetComponent<RENROFENButton>();
                prevPageBtn.pAdditionalData["network_contract_type"] = triggerButton.pBtnOriginalKey;
                prevPageBtn.pAdditionalData["page_direction"] = "prev";


                triggerButton.pAdditionalData["network_contract_type"] = triggerButton.pBtnOriginalKey;
            }

            // The loading indicator appears before GetTradingPage requests the page.
            trading_area.transform.Find("_loading").gameObject.SetActive(true);
            DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().GetTradingPage(triggerButton);
        }
    }

    /**
	 * Init the network contracts for phone (trade)
	 * 
	 * @param RENROFENButton triggerButton
	 */
    public void InitNetWorkContracts_phone(RENROFENButton triggerButton)
    {
        // Same flow as InitNetWorkContracts, except the phone layout has three offer slots instead
        // of five.
        GameObject trading_area = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().trading_area;

        // already visible?
        if (!trading_area.activeInHierarchy)
        {
            DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().ToggleNetworkTab(trading_area, triggerButton);
        }

        if (triggerButton.pBtnOriginalKey == string.Empty)
        {

            Transform offerArea = trading_area.transform.Find("wrapper_network_trades").Find("_offers");

            // Only "offer_slot_01" to "offer_slot_03" exist in this layout.
            for (int i = 1; i <= 3; i++)
            {
                offerArea.Find("offer_slot_0" + i).Find("offer").gameObject.SetActive(false);
            }

            Transform outgoingButton = trading_area.transform.Find("_menu_outgoing");

            RENROFENButton tmpMenuButton = outgoingButton.GetComponentInChildren<RENROFENButton>();
            tmpMenuButton.InitButton();
            tmpMenuButton.Trigger();
            outgoingButton.GetComponentInChildren<UIToggle>().value = true;

        }
        else
        {
            if (triggerButton.pBtnOriginalKey != "next" && triggerButton.pBtnOriginalKey != "prev")
            {
                // Each pagination button remembers the type and its own direction, so "next" and
                // "prev" presses reuse them.
                Transform tmpPagination = trading_area.transform.Find("wrapper_network_trades").Find("_pagination");

                RENROFENButton nextPageBtn = tmpPagination.Find("page_next").GetComponent<RENROFENButton>();
                nextPageBtn.pAdditionalData["network_contract_type"] = triggerButton.pBtnOriginalKey;
                nextPageBtn.pAdditionalData["page_direction"] = "next";

                RENROFENButton prevPageBtn = tmpPagination.Find("page_prev").GetComponent<RENROFENButton>();
                prevPageBtn.pAdditionalData["network_contract_type"] = triggerButton.pBtnOriginalKey;
                prevPageBtn.pAdditionalData["page_direction"] = "prev";


                triggerButton.pAdditionalData["network_contract_type"] = triggerButton.pBtnOriginalKey;
            }

            // GetTradingPage reads the type and direction from the trigger button's data.
            trading_area.transform.Find("_loading").gameObject.SetActive(true);
            DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().GetTradingPage(triggerButton);
        }
    }

    /**
	 * Define request type and forward second level
	 * 
	 * @param RENROFENButton triggerButton
	 */
    public void HandleTradeType(RENROFENButton triggerButton)
    {
        RENROFENButton tradeButton = null;
        PlusMinusInput inputSlider = null;

        // Substrings of the key decide everything below. For example, a key containing "provide"
        // and "energy" gives kind "energy", duration "permanent", type "bid" and slider type
        // "provide_energy".
        string buttonKey = triggerButton.pBtnOriginalKey;
        // An empty user name means the trade is addressed to the whole network rather than one
        // member.
        string userName = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().pMessage_user_name;

        string tradeKind = string.Empty;

        // Credits are checked before energy, and energy before technology. A key with none of
        // these leaves the kind empty.
        if (buttonKey.IndexOf("credits") > -1)
        {
            tradeKind = "credits";
        }
        else if (buttonKey.IndexOf("energy") > -1)
        {
            tradeKind = "energy";
        }
        else if (buttonKey.IndexOf("technology") > -1)
        {
            tradeKind = "technology";
        }

        // Get main toggle (has been reset)
        DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().agreements_area.transform.Find("btn_" + tradeKind).Find("toggle_" + tradeKind).GetComponent<UIToggle>().value = true;

        UILabel hintLabel = null;

        // Switch request type
        if (buttonKey.IndexOf("credits") > -1)
        {
            // Credits trades use the add button, the plus/minus slider and the hint label of the
            // credits area.
            tradeButton = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().trade_credits_area.transform.Find("add_trade_btn").GetComponentInChildren<RENROFENButton>();
            inputSlider = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().trade_credits_area.GetComponentInChildren<PlusMinusInput>();
            hintLabel = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().trade_credits_area.transform.Find("_own_ico").GetComponentInChildren<UILabel>();

            // Already chosen a member
            if (userName != string.Empty)
            {
                // With a chosen member the hint is the localized single-recipient text followed by
                // ": " and the name.
                hintLabel.text = DDOL.pLocalizedText.GetLocalizedLabel("network_messages_headline_hint_single") + ": " + userName;
            }
            // General trade message
            else
            {
                hintLabel.text = DDOL.pLocalizedText.GetLocalizedLabel("network_messages_headline_hint_all");
            }
        }
        else if (buttonKey.IndexOf("energy") > -1)
        {
            // Energy trades use the matching parts of the energy area, with the same hint rule as
            // credits.
            tradeButton = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().trade_energy_area.transform.Find("add_trade_btn").GetComponentInChildren<RENROFENButton>();
            inputSlider = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().trade_energy_area.GetComponentInChildren<PlusMinusInput>();
            hintLabel = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().trade_energy_area.transform.Find("_own_ico").GetComponentInChildren<UILabel>();

            // Already chosen a member
            if (userName != string.Empty)
            {
                hintLabel.text = DDOL.pLocalizedText.GetLocalizedLabel("network_messages_headline_hint_single") + ": " + userName;
            }
            // General trade message
            else
            {
                hintLabel.text = DDOL.pLocalizedText.GetLocalizedLabel("network_messages_headline_hint_all");
            }
        }
        else if (buttonKey.IndexOf("technology") > -1)
        {
            // Technology trades only set up the add button. They have no slider or hint label
            // here.
            tradeButton = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().trade_technology_area.transform.Find("add_trade_btn").GetComponentInChildren<RENROFENButton>();
        }

        if (tradeButton != null)
        {
            // The add button stores kind, duration, type and user name for the later trade
            // request.
            tradeButton.pAdditionalData["network_trade_kind"] = tradeKind;

            // Any key containing "permanent" gives a permanent trade.
            if (buttonKey.IndexOf("permanent") > -1)
            {
                tradeButton.pAdditionalData["network_trade_duration"] = "permanent";
            }
            else
            {
                // Without "permanent" in the key, credits and technology become "once", while
                // energy is still made permanent.
                if (tradeKind != "energy")
                {
                    tradeButton.pAdditionalData["network_trade_duration"] = "once";
                }
                else
                {
                    tradeButton.pAdditionalData["network_trade_duration"] = "permanent";
                }
            }

            if (buttonKey.IndexOf("ask") > -1)
            {
                // "ask" keys map to type "ask", and "provide" keys map to the server value "bid".
                tradeButton.pAdditionalData["network_trade_type"] = "ask";
            }
            else if (buttonKey.IndexOf("provide") > -1)
            {
                tradeButton.pAdditionalData["network_trade_type"] = "bid";
            }

            // Chosen a member, message has to be personal
            tradeButton.pAdditionalData["user_name"] = userName;
        }

        // Tech fix
        if (buttonKey.IndexOf("technology") > -1)
        {
            // Technology trades always start with the "toggle_steam" entry selected and its
            // handler triggered.
            Transform tmpToggle = DDOL.pInitGame.pGuis["GUIWindow_network"].GetComponent<Network>().trade_technology_area.transform.Find("ico_tech_tree").Find("toggle_steam");
            tmpToggle.GetComponent<UIToggle>().value = true;
            tmpToggle.GetComponent<RENROFENButton>().Trigger();
        }

        if (inputSlider != null)
        {
            // The slider type combines direction and kind, such as "ask_credits". This applies
            // only to credits and energy, since technology has no slider.
            if (buttonKey.IndexOf("ask") > -1)
            {
                inputSlider.pType = "ask_" + tradeKind;
            }
            else if (buttonKey.IndexOf("provide") > -1)
            {
                inputSlider.pType = "provide_" + tradeKind;
            }
        }
    }
}
