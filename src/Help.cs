/*
 * Drives a help window: it fills the shared language table with sample strings, builds a tree view
 * once from the "help" node of the saved help tree, and then shows the page for the current
 * category. InitHelp is the entry point. It sets the category, loads the data on first use and
 * calls InitTreeView, which either starts the YieldTree coroutine or goes straight to
 * HandleContent. HandleContent clears GO_Content, shows the _loading object and asks the GUI cache
 * for the category's asset. OutputContentPrefab places a given content object under GO_Content and
 * hides _loading again.
 */
using UnityEngine;
using System.Collections;
using Newtonsoft.Json.Linq;
using Aperture;

public class Help : RENROFENBehaviour {

	/// <summary>
	/// Key of the help page to show; it stays empty until InitHelp or HandleContent sets it.
	/// </summary>
	private string _helpCategory = string.Empty;
    public GameObject GO_TreeView;
    public GameObject GO_Content;
    public GameObject GO_Content_Scrollbar;
    /// <summary>
    /// Starts as an empty JSON object, so HasValues is false and the first InitHelp call loads the
    /// data.
    /// </summary>
    private JToken _helpMenu = JToken.Parse(@"{}");

    private Transform _activeItem;
    /// <summary>
    /// When set before a page is shown, HandleContent expands the tree to that category once and
    /// then clears this flag.
    /// </summary>
    private bool _openedFromOutside = false;

    /// <summary>
    /// True once YieldTree has built the tree, so later InitTreeView calls only reload the content.
    /// </summary>
    private bool tree_done = false;

	//  public properties
	public string pHelpCategory {
		get{return _helpCategory;}
		set{_helpCategory = value;}
	}
    public Transform pActiveItem
    {
        get { return _activeItem; }
        set { _activeItem = value; }
    }
    public Transform pPrevActiveItem
    {
        get { return _activeItem; }
        set { _activeItem = value; }
    }
    public bool pOpenedFromOutside
    {
        get { return _openedFromOutside; }
        set { _openedFromOutside = value; }
    }

	/// <summary>
	/// An empty category falls back to "help_hdl_the_game": InitHelp() shows that page, while
	/// InitHelp("x") shows "x".
	/// </summary>
	public void InitHelp (string category = "") {
        if (category == string.Empty)
        {
			_helpCategory = "help_hdl_the_game";
		}
		else
		{
			_helpCategory = category;
		}
        // Data is loaded only while _helpMenu has no values, so if worldData["helpTree"] is empty
        // as well, the next call repeats this step.
        if (!_helpMenu.HasValues)
        {
			// init fake service results
			InitHelpData();

			// load saved data
			_helpMenu = _dontDestroy.pWorld.worldData["helpTree"] as JToken;
		}

		// init treeview
        InitTreeView(_helpMenu);
        // The window is positioned right after the tree build starts, without waiting for the
        // coroutine to finish.
        _dontDestroy.pGUIDependent.PositionGUIWindow(gameObject);
	}

	/// <summary>
	/// Writes entries under "custom_" keys into the shared language table, overwriting them on each
	/// run. Most join existing labels; for example, "custom_main_balance" becomes the main_balance
	/// label, a slash and the main_short_hours label. Fixed sample numbers and names are written
	/// alongside them.
	/// </summary>
	private void InitHelpData () {
		JToken pLanguageData = _dontDestroy.pLocalizedText.pLanguageData;
		pLanguageData["custom_energy_headline_power_generation"] = (pLanguageData["energy_headline_power_generation"].ToString() + "/" + pLanguageData["main_short_hours"].ToString());
		pLanguageData["custom_energy_headline_power_consumption"] = (pLanguageData["energy_headline_power_consumption"].ToString() + "/" + pLanguageData["main_short_hours"].ToString());
		pLanguageData["custom_main_balance"] = (pLanguageData["main_balance"].ToString() + "/" + pLanguageData["main_short_hours"].ToString());
		pLanguageData["custom_energy_headline_pumped_storage_storage"] = ("400 " + pLanguageData["gui_label_of"].ToString() + " 800 (50%)");
		pLanguageData["custom_energy_headline_loss"] = ("20% " + pLanguageData["energy_headline_loss"].ToString());
		pLanguageData["custom_citizen_headline_growth"] = (pLanguageData["citizen_headline_growth"].ToString() + "/" + pLanguageData["main_short_hours"].ToString());
		pLanguageData["custom_revenue_h"] = (pLanguageData["finance_headline_revenue"].ToString() + "/" + pLanguageData["main_short_hours"].ToString());
		pLanguageData["custom_expenditure_h"] = (pLanguageData["finance_headline_expenditure"].ToString() + "/" + pLanguageData["main_short_hours"].ToString());
		pLanguageData["custom_user_name"] = ("The Chief");
		pLanguageData["custom_world_name"] = ("Sampletown");
		pLanguageData["custom_user_title"] = ("-");
		pLanguageData["custom_lbl_one_day"] = ("24 " + pLanguageData["main_short_hours"].ToString());
		pLanguageData["custom_lbl_one_month"] = ("1 " + pLanguageData["main_short_months"].ToString());
		pLanguageData["custom_lbl_one_week"] = ("7 " + pLanguageData["main_short_days"].ToString());
		pLanguageData["custom_day_one"] = (pLanguageData["daily_day_x"].ToString() + " 1");
		pLanguageData["custom_day_two"] = (pLanguageData["daily_day_x"].ToString() + " 2");
		pLanguageData["custom_day_three"] = (pLanguageData["daily_day_x"].ToString() + " 3");
		pLanguageData["custom_day_current"] = (pLanguageData["daily_today"].ToString());
		pLanguageData["custom_day_five"] = (pLanguageData["daily_day_x"].ToString() + " 5");
		pLanguageData["custom_day_six"] = (pLanguageData["daily_day_x"].ToString() + " 6");
		pLanguageData["custom_day_seven"] = (pLanguageData["daily_day_x"].ToString() + " 7");
		pLanguageData["custom_daily_null"] = ("+ 0");
		pLanguageData["custom_daily_hundret"] = ("+" + _dontDestroy.number_format("100",0));
		pLanguageData["custom_daily_thousand"] = ("+" + _dontDestroy.number_format("1000", 0));
		pLanguageData["custom_daily_tenthousand"] = ("+" + _dontDestroy.number_format("10000", 0));
		pLanguageData["custom_achieved_day_four"] = (pLanguageData["daily_day_row1"].ToString() + " 4" + pLanguageData["daily_nth_day"].ToString());
		// The titles, headline, descriptions and link title below come from the world buildings
		// found by slug.
		Building bmpp = _dontDestroy.pGrid.GetWorldBuilding("slug","bmpp");
		Building cfspp = _dontDestroy.pGrid.GetWorldBuilding("slug","cfspp");
		Building chp = _dontDestroy.pGrid.GetWorldBuilding("slug","chp");
		pLanguageData["custom_cfspp_title"] = (cfspp.title);
		pLanguageData["custom_chp_title"] = (chp.title);
		pLanguageData["custom_bmpp_title"] = (bmpp.title);
		pLanguageData["custom_bmpp_level"] = (pLanguageData["building_headline_level"] + " 1");
		pLanguageData["custom_bmpp_upgrade_level"] = (pLanguageData["building_headline_upgrade_level"] + " 2");
		pLanguageData["custom_bmpp_upgrade_time"] = ("00:00:50");
		pLanguageData["custom_bmpp_destruction_time"] = ("00:00:05");
		pLanguageData["custom_bmpp_headline"] = (bmpp.headline);
		// The three description parts are joined with a blank line between each.
		pLanguageData["custom_bmpp_basic_ingame_help"] = (bmpp.description_basic + "\n\n" + bmpp.description_ingame + "\n\n" + bmpp.description_help);
		pLanguageData["custom_bmpp_url"] = (bmpp.url_title);
		pLanguageData["custom_trade_energy"] = (_dontDestroy.number_format("107.60",2));
		pLanguageData["custom_trade_cr"] = (_dontDestroy.number_format("0.48",2));
		JToken pTechnologyInformation = _dontDestroy.pUser.GetTechnology("1","gas");
		pLanguageData["custom_tech_effect"] = (pLanguageData["technology_factor_operating_costs"] + " -5%");
		// The language code picks the field, so "title_en" is read when pLanguage is "en".
		pLanguageData["custom_tech_title"] = (pTechnologyInformation["title_" + _dontDestroy.pLanguage].ToString());
		pLanguageData["custom_tech_description"] = (pTechnologyInformation["description_" + _dontDestroy.pLanguage].ToString());
	}

    public void InitTreeView(JToken treeToken) {
        if (!tree_done) {
            StartCoroutine(YieldTree(treeToken));
        } else {
            HandleContent(string.Empty);
        }
	}

	public IEnumerator YieldTree (JToken treeToken) {
        TreeNodes tree = GO_TreeView.GetComponent<TreeNodes>();
        tree.SetRootNode(GO_TreeView, treeToken["help"], true);
        // Yielding a plain object makes Unity resume the coroutine on the next frame, after
        // SetRootNode has returned and before the table is repositioned.
        yield return tree;
        tree_done = true;
        UpdateTree();
		HandleContent(string.Empty);
	}

    public void HandleContent(string category = "")
    {
        if (category != string.Empty)
        {
			_helpCategory = category;
		}

		// delete all childs of GO_Content
		// this is very, very, very import to truncate old content!
		AotSafe.ForEach(GO_Content.transform, delegate(Transform tmpTransform) {
			// DestroyImmediate removes each object at once rather than at the end of the frame, so
			// the old page is gone before the new one arrives.
			DestroyImmediate(tmpTransform.gameObject, true);
		});

        // The tree expands to the requested category only once; clearing the flag keeps later page
        // changes from expanding it again.
        if (_openedFromOutside)
        {
            TreeNodes tree = GO_TreeView.GetComponent<TreeNodes>();
            StartCoroutine(tree.ExpandAtSpecificItem(_helpCategory));
            _openedFromOutside = false;
        }
        // The _loading object stays visible until OutputContentPrefab hides it.
        transform.Find("_loading").gameObject.SetActive(true);
        _dontDestroy.pGUICache.LoadHelpAsset(_helpCategory);
        // Frees assets that the destroyed content no longer references.
        Resources.UnloadUnusedAssets();
    }

	/// <summary>
	/// Places a loaded page by renaming it, parenting it under GO_Content and then resetting its
	/// scale and local position, because assigning transform.parent keeps the world position and
	/// scale.
	/// </summary>
	public void OutputContentPrefab (GameObject content, string item_name) {
		// name of content object
		content.name = item_name;

		// binding content to treeview
		content.transform.parent = GO_Content.transform;

		// Scaling of content
		content.transform.localScale = new Vector3(1f, 1f, 1f);

		// Positionating of content
		content.transform.localPosition = new Vector2(0, 0);

		// Show content
		content.SetActive(true);

		// trigger screensize changed at panels
		UIAnchor[] tmpAnchors = content.GetComponentsInChildren<UIAnchor>();
        // Now that the content has its new parent, the ScreenSizeChanged message makes each anchor
        // run its layout again.
        AotSafe.ForEach(tmpAnchors, delegate(UIAnchor tmpAnchor) {
            tmpAnchor.SendMessage("ScreenSizeChanged");
		});

        transform.Find("_loading").gameObject.SetActive(false);
        // Resetting the scrollbar to 0 makes each new page start at the same scroll position.
        GO_Content_Scrollbar.GetComponent<UIScrollBar>().value = 0.0f;
	}

	/// <summary>
	/// Marks the table for repositioning and also repositions it right away.
	/// </summary>
	public void UpdateTree () {
        GO_TreeView.GetComponent<UITable>().repositionNow = true;
        GO_TreeView.GetComponent<UITable>().Reposition();
	}
}
