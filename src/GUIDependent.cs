/*
 * Builds a table at Awake that maps window names to an anchor name and a local position, then uses
 * it to place GUI windows and to tear them down. The table holds a tablet layout when the device's
 * scene type is SCENE_TABLET and a phone layout otherwise. PositionGUIWindow looks up a window by
 * its GameObject name, moves it, hides its loading child, re-enables and clears the shared
 * idle-button list, and hides IdleWindow. ResetGUIWindows destroys one window or every active
 * "GUI"-tagged object, removes each from the shared pGuis registry, brings back the CoalGasMenu
 * and frees unused assets. IsWindowVisible and ToggleGUIIdleState read and flip state on windows
 * registered in pGuis.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Aperture;

public class GUIDependent : RENROFENGui 
{
	/// <summary>
	/// Hidden every time PositionGUIWindow runs, and by ResetGUIWindows unless hideIdle is false.
	/// </summary>
	public GameObject IdleWindow;
	public GameObject AnchorWrapper;
	
	/// <summary>
	/// Keyed by window GameObject name; each value holds an "anchor" string and a boxed Vector2
	/// under "position". Only "position" is read in this class. It stays null until Awake runs, so
	/// a PositionGUIWindow call before then fails inside its try block and is logged rather than
	/// thrown.
	/// </summary>
	public Dictionary<string, Hashtable> GUIPosition = null;
	
	void Awake()
	{
		// A fresh dictionary on each Awake; the layout methods assign through the indexer, so a
		// key listed twice keeps its last value instead of throwing as Add would.
		GUIPosition = new Dictionary<string, Hashtable>();
		// Only SCENE_TABLET selects the tablet layout; every other scene type falls through to the
		// phone layout.
		if (RENROFENBehaviour._dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET)
			SetWindowPositions();
		else SetWindowPositions_phone();
	}
	
	/// <summary>
	/// Tablet layout, spreading windows over several anchor names; both layouts define the same 41
	/// keys, so a window found on one device type is found on the other.
	/// </summary>
	private void SetWindowPositions()
	{
		GUIPosition["GUIWindow_show_slots"] = new Hashtable() {{"anchor", "Anchor_Top"},{"position", new Vector2(  0f, -50f)}};
		GUIPosition["GUIWindow_city_data"] = new Hashtable() {{"anchor", "Anchor_Top"}, {"position", new Vector2(  0f, -53.2f)}};
			
		GUIPosition["GUIWindow_userinfo"] = new Hashtable() {{"anchor", "Anchor_Top_Left"}, {"position", new Vector2( 206f, -305f)}};
		GUIPosition["GUIWindow_satisfaction"] = new Hashtable() {{"anchor", "Anchor_Top_Left"}, {"position", new Vector2( 112f, -150f)}};
		GUIPosition["GUIWindow_highscore"] = new Hashtable() {{"anchor", "Anchor_Top_Left"}, {"position", new Vector2( 511f, -285f)}};
		GUIPosition["GUIWindow_points"] = new Hashtable() {{"anchor", "Anchor_Top_Left"}, {"position", new Vector2(  220f, -305f)}};

		// The three statistics windows below share one position, so they occupy the same spot and
		// are placed identically whichever is opened.
		GUIPosition["GUIWindow_tp_balance"] = new Hashtable() {{"anchor", "Anchor_Top_Right"}, {"position", new Vector2(  -303f, -80f)}};
		GUIPosition["GUIWindow_statistics_population"] = new Hashtable() {{"anchor", "Anchor_Top_Right"}, {"position", new Vector2(  -404f, -258f)}};
		GUIPosition["GUIWindow_statistics_energy"] = new Hashtable() {{"anchor", "Anchor_Top_Right"}, {"position", new Vector2(  -404f, -258f)}};
		GUIPosition["GUIWindow_statistics_finance"] = new Hashtable() {{"anchor", "Anchor_Top_Right"}, {"position", new Vector2(  -404f, -258f)}};
		
		GUIPosition["GUIWindow_quest"] = new Hashtable() {{"anchor", "Anchor_Left"}, {"position", new Vector2(  240f, 76f)}};
		
		GUIPosition["GUIWindow_user_settings"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, -0f)}};
			
		GUIPosition["GUIWindow_achievements"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};	
		GUIPosition["GUIWindow_achievementinfo"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		GUIPosition["GUIWindow_rewardinfo"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		
		GUIPosition["GUIWindow_building_info"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};	
		GUIPosition["GUIWindow_building_info_prestige"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		GUIPosition["GUIWindow_building_upgrade"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  -14f, -45f)}};
		GUIPosition["GUIWindow_building_bulldoze"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 190f)}};
		GUIPosition["GUIWindow_building_cancel"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 190f)}};			
		
		GUIPosition["GUIWindow_others_profile"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		GUIPosition["GUIWindow_settings"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 195f)}};
		GUIPosition["GUIWindow_reset_security"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 70f)}};
		
		GUIPosition["GUIWindow_inbox"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  -21f, -14f)}};			
		
		GUIPosition["GUIWindow_technology"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  -105, 50f)}};
		GUIPosition["GUIWindow_technologyinfo"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  10f, 70f)}};
		GUIPosition["GUIWindow_technology_cancel"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  10f, 70f)}};
		
		GUIPosition["GUIWindow_trading"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  -30f, 65f)}};
		GUIPosition["GUIWindow_offer_window"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};	
		
		GUIPosition["GUIWindow_help"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};	

		GUIPosition["GUIWindow_network"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  -27, 12f)}};
		GUIPosition["GUIWindow_network_info"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		GUIPosition["GUIWindow_create_network"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		GUIPosition["GUIWindow_leave_network"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		GUIPosition["GUIWindow_network_invite"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		GUIPosition["GUIWindow_network_technologyinfo"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 120f)}};
		GUIPosition["GUIWindow_network_donation_overview"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 120f)}};
		
		GUIPosition["GUIWindow_daily_login"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 125f)}};
		
		GUIPosition["GUIWindow_city_create"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		
		GUIPosition["GUIWindow_buildingsmenu"] = new Hashtable() {{"anchor", "Anchor_Bottom"}, {"position", new Vector2(  0f, 160f)}};	
		GUIPosition["GUIWindow_city_overview"] = new Hashtable() {{"anchor", "Anchor_Bottom"}, {"position", new Vector2(  0f, 160f)}};	
	}
	
	/// <summary>
	/// Phone layout: apart from the first two top-anchored entries, every window is listed under
	/// Anchor_Center, and many sit at (0, 0).
	/// </summary>
	private void SetWindowPositions_phone()
	{
		GUIPosition["GUIWindow_show_slots"] = new Hashtable() {{"anchor", "Anchor_Top"},{"position", new Vector2(  0f, -50f)}};
		GUIPosition["GUIWindow_city_data"] = new Hashtable() {{"anchor", "Anchor_Top"}, {"position", new Vector2(  0f, -70f)}};
		
		GUIPosition["GUIWindow_user_settings"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		
		GUIPosition["GUIWindow_achievements"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};	
		GUIPosition["GUIWindow_achievementinfo"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		GUIPosition["GUIWindow_rewardinfo"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		
		GUIPosition["GUIWindow_building_info"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 51f)}};	
		GUIPosition["GUIWindow_building_info_prestige"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 30f)}};
		GUIPosition["GUIWindow_building_upgrade"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 46f)}};
		GUIPosition["GUIWindow_building_bulldoze"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 50f)}};
		GUIPosition["GUIWindow_building_cancel"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 50f)}};				
		
		GUIPosition["GUIWindow_others_profile"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		GUIPosition["GUIWindow_settings"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 240f)}};
		GUIPosition["GUIWindow_reset_security"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 35f)}};
		
		GUIPosition["GUIWindow_inbox"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};			
		
		GUIPosition["GUIWindow_technology"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		GUIPosition["GUIWindow_technologyinfo"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 26f)}};
		GUIPosition["GUIWindow_technology_cancel"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		
		GUIPosition["GUIWindow_trading"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		GUIPosition["GUIWindow_offer_window"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 35f)}};	
		
		GUIPosition["GUIWindow_help"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};	

		GUIPosition["GUIWindow_network"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		GUIPosition["GUIWindow_network_info"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, -45f)}};
		GUIPosition["GUIWindow_create_network"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 38f)}};
		GUIPosition["GUIWindow_leave_network"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 35f)}};
		GUIPosition["GUIWindow_network_invite"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		GUIPosition["GUIWindow_network_technologyinfo"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		GUIPosition["GUIWindow_network_donation_overview"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};	
		
		GUIPosition["GUIWindow_daily_login"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		
		GUIPosition["GUIWindow_buildingsmenu"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};	
		GUIPosition["GUIWindow_city_overview"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};	
		
		GUIPosition["GUIWindow_city_create"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		
		GUIPosition["GUIWindow_statistics_population"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		GUIPosition["GUIWindow_statistics_energy"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		GUIPosition["GUIWindow_statistics_finance"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		
		GUIPosition["GUIWindow_userinfo"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2( 8f, 0f)}};
		GUIPosition["GUIWindow_satisfaction"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 35f)}};
		GUIPosition["GUIWindow_highscore"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2(  0f, 0f)}};
		GUIPosition["GUIWindow_points"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2( -30f, 50f)}};
		
		GUIPosition["GUIWindow_tp_balance"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2( 0f, 55f)}};
		GUIPosition["GUIWindow_quest"] = new Hashtable() {{"anchor", "Anchor_Center"}, {"position", new Vector2( 0f, 17f)}};
	}
	
	
	/// <summary>
	/// The ContainsKey test short-circuits the &amp;&amp; so an unregistered name yields false
	/// instead of a missing-key exception. activeSelf reads only the window's own flag, so a window
	/// under an inactive parent still reports true.
	/// </summary>
	public bool IsWindowVisible(string window_name)
	{
		return RENROFENBehaviour._dontDestroy.pInitGame.pGuis.ContainsKey(window_name) && RENROFENBehaviour._dontDestroy.pInitGame.pGuis[window_name].activeSelf;
	}
	
	/// <summary>
	/// With no GUIWindow, closes every tagged window except those whose name equals
	/// DontDestroyThis.name; the match is by name, so any other window sharing that name is spared
	/// too.
	/// </summary>
	public void ResetGUIWindows(GameObject GUIWindow = null, bool hideIdle = true, GameObject DontDestroyThis = null)
	{
		// FindGameObjectsWithTag returns only active objects, so an already-deactivated window is
		// neither destroyed nor removed from pGuis here.
		if (GUIWindow == null)
			GameObject.FindGameObjectsWithTag("GUI").ForEach((GameObject tmp_window)=>{
				if (tmp_window != null)
				{
					if (DontDestroyThis != null)
					{
						if (DontDestroyThis.name != tmp_window.name)
						{
							// Deactivating first hides the window at once, since Destroy takes
							// effect only at the end of the frame; removing the entry keeps
							// IsWindowVisible from looking at a destroyed object.
							tmp_window.SetActive(false);
							RENROFENBehaviour._dontDestroy.pInitGame.pGuis.Remove(tmp_window.name);
        					GameObject.Destroy(tmp_window);
						}
					}						
					else
					{
						tmp_window.SetActive(false);
						RENROFENBehaviour._dontDestroy.pInitGame.pGuis.Remove(tmp_window.name);
        				GameObject.Destroy(tmp_window);
					}						
				}
			});
		else
		{
			// An explicit window is closed even if it is also passed as DontDestroyThis; it must
			// be non-null here, as the null case takes the other branch.
			GUIWindow.SetActive(false);
			RENROFENBehaviour._dontDestroy.pInitGame.pGuis.Remove(GUIWindow.name);
			GameObject.Destroy(GUIWindow);
		}
		
		// Every reset restores the CoalGasMenu, and SetCoalGasUI is called only when the menu was
		// not active in the hierarchy, so it runs once per reappearance rather than on each call.
		if (!RENROFENBehaviour._dontDestroy.pGUIIndependent.CoalGasMenu.activeInHierarchy)
		{
			RENROFENBehaviour._dontDestroy.pGUIIndependent.CoalGasMenu.SetActive(true);
			RENROFENBehaviour._dontDestroy.pEventTable.SetCoalGasUI();
		}
		
		// Passing hideIdle as false leaves the idle overlay in whatever state it had, for callers
		// that close a window while another load is still pending.
		if (hideIdle)
		{
			IdleWindow.SetActive(false);
		}
		// Runs on every reset, whichever branch was taken.
		Resources.UnloadUnusedAssets();
	}
	
	/// <summary>
	/// Expects a window whose GameObject name matches a GUIPosition key exactly; the anchor entry
	/// is not applied here.
	/// </summary>
	public void PositionGUIWindow(GameObject GUIWindow)
	{
		// Starting from the origin means a window with no table entry ends at (0, 0) instead of
		// keeping a stale position.
		GUIWindow.transform.localPosition = new Vector2(0, 0);
		try {
			// Unboxes the stored Vector2; assigning it to the Vector3 localPosition sets z to 0,
			// so (0, 195) becomes (0, 195, 0).
			GUIWindow.transform.localPosition = (Vector2)GUIPosition[GUIWindow.name]["position"];
		}
		catch (Exception e) {
			// A missing name throws KeyNotFoundException and a null table throws
			// NullReferenceException; both are logged here and the method carries on with the
			// window at the origin.
			Debug.LogError(GUIWindow.name + " wurde nicht gefunden - " + e.ToString());
		}

		// Find with a plain name searches only the window's direct children.
		var loading_sign = GUIWindow.transform.Find("_loading");
		if (loading_sign != null)
			loading_sign.gameObject.SetActive(false);
		
		// Each idle button is switched back to ENABLED_COLLIDER once, skipping null entries, and
		// the list is then replaced with an empty one so the next positioning does not touch the
		// same buttons again.
		RENROFENBehaviour._dontDestroy.pGUIIndependent.pIdleBtns.ForEach((RENROFENButton tmpIdleBtn)=>{
			if (tmpIdleBtn != null)
				tmpIdleBtn.ToggleBtnState(BtnState.ENABLED_COLLIDER);
		});
		
		RENROFENBehaviour._dontDestroy.pGUIIndependent.pIdleBtns = new List<RENROFENButton>();
		
		// Tutorial arrows are refreshed only after the window has its final position.
		if (RENROFENBehaviour._dontDestroy.pUser.pTutorial_active)
			RENROFENBehaviour._dontDestroy.pTutHandler.HandleArrows();
		
		// Unlike ResetGUIWindows, positioning always hides the idle overlay, with no flag to keep
		// it.
		IdleWindow.SetActive(false);
	}

	/// <summary>
	/// Inverts the "_loading" child, so two calls restore the original state; PositionGUIWindow
	/// forces it off whatever the number of toggles. Windows without that child are left unchanged.
	/// </summary>
	public void ToggleGUIIdleState(GameObject GUIWindow)
	{
		var loading_sign = GUIWindow.transform.Find("_loading");
		if (loading_sign != null)
			loading_sign.gameObject.SetActive(!loading_sign.gameObject.activeSelf);
	}
}
