/*
 * Drives the help window through clicks on scene paths and checks the result through component
 * state. The first test opens the help from the HUD button, walks the topic tree, switches the
 * page, closes and reopens it, and toggles it with the HUD button. The second test opens it
 * straight at a leaf topic. Toggler reads the sprite name of a tree item's toggler, which shows
 * the item's place among its siblings and whether it is collapsed, expanded or childless.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

// The help: its tree of topics, opening at a topic, expanding and collapsing, and the pages.
public class HelpTests
{
	/// <summary>
	/// Ends in a slash so item paths can be appended; where the tree object itself is looked up,
	/// the slash is trimmed.
	/// </summary>
	const string Tree = "GUIWindow_help/GO_TreeView/";

	static string Toggler(string item) { return GameObject.Find("GUIWindow_help").transform.Find("GO_TreeView/" + item + "/toggler").GetComponent<UISprite>().spriteName; }
	/// <summary>
	/// Single throws when GO_Content holds no child or several, so each call also checks that
	/// exactly one page is shown.
	/// </summary>
	static string Page() { return GameObject.Find("GUIWindow_help/GO_Content").transform.Cast<Transform>().Single().name; }

	[Fact]
	public void TheHelpOpensWithItsBranchesCollapsedAtTheGame()
	{
		DontDestroyOnLoad ddol = Play.InGame();
		Play.Click("_GUIIndependent/BottomSettingsHelp/btn_help", "btn_help, ToggleWindow");
		GameObject help = Play.Window("GUIWindow_help");
		// Cast<Transform> enumerates only direct children, so these are the four top-level headers
		// in child order.
		Assert.Equal(new[] { "The game", "Power plants", "Develop technologies", "FAQ" },
			help.transform.Find("GO_TreeView").Cast<Transform>().Select(t => t.Find("header").GetComponent<UILabel>().text));
		Assert.Equal("middle_sibling_collapsed", Toggler("02_help_hdl_power_plants"));
		Assert.Equal("middle_sibling_nochild", Toggler("04_help_faq"));
		Assert.False(help.transform.Find("GO_TreeView/02_help_hdl_power_plants/inner_tree").gameObject.activeSelf);
		Assert.Equal("last_sibling_nochild", Toggler("02_help_hdl_power_plants/inner_tree/help_hdl_steam_power_plants"));
		Assert.Equal("help_hdl_the_game", Page());
		Assert.False(help.transform.Find("_loading").gameObject.activeSelf);
		// Texts loaded along with the help, checked by two keys; the second holds a comma-grouped
		// number.
		JToken texts = ddol.pLocalizedText.pLanguageData;
		Assert.Equal("Biomass Power Plant", texts["custom_bmpp_title"].ToString());
		Assert.Equal("+1,000", texts["custom_daily_thousand"].ToString());
		// One request for the help data, so opening the window fetched it exactly once.
		Assert.Single(Play.Calls("/html/help/help_json.php"));

		Play.Click(Tree + "02_help_hdl_power_plants/toggler", string.Empty);
		Assert.True(help.transform.Find("GO_TreeView/02_help_hdl_power_plants/inner_tree").gameObject.activeSelf);
		Assert.Equal("middle_sibling_expanded", Toggler("02_help_hdl_power_plants"));
		// Clicking a leaf's btn changes both the page shown and the Help component's active item.
		Play.Click(Tree + "02_help_hdl_power_plants/inner_tree/help_hdl_steam_power_plants/btn", string.Empty);
		Assert.Equal("help_hdl_steam_power_plants", Page());
		Assert.Equal("help_hdl_steam_power_plants", help.GetComponent<Help>().pActiveItem.name);
		Play.Click(Tree + "02_help_hdl_power_plants/toggler", string.Empty);
		Assert.False(help.transform.Find("GO_TreeView/02_help_hdl_power_plants/inner_tree").gameObject.activeSelf);

		// Closed and opened again, the help builds its tree anew.
		Play.Click("GUIWindow_help/CloseBtn", "btn_help, CloseWindow");
		Play.Click("_GUIIndependent/BottomSettingsHelp/btn_help", string.Empty);
		// Four top-level items again, not eight, so reopening replaced the tree rather than adding
		// to it.
		Assert.Equal(4, Play.Window("GUIWindow_help").transform.Find("GO_TreeView").Cast<Transform>().Count());
		Assert.Equal("help_hdl_the_game", Page());

		// Its HUD button closes it, and opens it again.
		Play.Click("_GUIIndependent/BottomSettingsHelp/btn_help", string.Empty);
		Assert.False(ddol.pGUIDependent.IsWindowVisible("GUIWindow_help"));
		Play.Click("_GUIIndependent/BottomSettingsHelp/btn_help", string.Empty);
		Assert.True(ddol.pGUIDependent.IsWindowVisible("GUIWindow_help"));
	}

	[Fact]
	public void AButtonOpensTheHelpAtItsLeafTopic()
	{
		Play.InGame();
		Play.Click("_GUIIndependent/BottomSettingsHelp/btn_help_plants", "btn_help-help_hdl_biomass_power_plants, ToggleWindow");
		Assert.Equal("help_hdl_biomass_power_plants", Page());
		// The branch that holds the leaf exists and is expanded.
		Assert.True(GameObject.Find(Tree + "02_help_hdl_power_plants/inner_tree") != null);
		Assert.Equal("middle_sibling_expanded", Toggler("02_help_hdl_power_plants"));
		// GetComponents returns an empty array here: no Help component sits on the tree object
		// itself.
		Assert.Empty(GameObject.Find(Tree.TrimEnd('/')).GetComponents<Help>());
	}
}
