/*
 * Handles the building side of the game's user input: visiting and leaving another player's city,
 * the building menu and information windows, the upgrade, bulldoze and cancel dialogs, buildable
 * slots, building actions sent to the server, the nspp status, and highscore paging. Most handlers
 * clear the shared pPostForm, fill it and pass serverConnect.RegisterCall an endpoint plus the
 * name of a callback method in this class. That callback later gets the answer string and the
 * object array given with the call, such as the window, the trigger button or a building id.
 * Several flows come in pairs that undo each other, like InitOthersCity and ReturnToOwnCity, or
 * the slot collider disabling in BuildingAction and its re-enabling on a "false" answer.
 */
using Aperture;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json.Linq;

/// <summary>
/// 	EventTable holds all functions that are possible to be triggered by the user input
/// </summary>
public partial class EventTable
{
	// city data window
	public JToken GUIWindow_city_data( GameObject GUIWindow, RENROFENButton triggerButton )
	{
		// pAdditionalData is a Dictionary<string, string>, so the button must carry both keys or
		// the indexer throws KeyNotFoundException.
		var userID = triggerButton.pAdditionalData[ "user_id" ];
		var userToken = triggerButton.pAdditionalData[ "user_token" ];
		
		// The loader is shown before the request goes out; InitOthersCity removes it again when
		// the server answers "false".
		DDOL.pInitGame.ShowLoaderWindow( "other_city" );
		DDOL.pInitGame.pCarHandler.HideCars();
		
		// pPostForm is shared by every request in this class, so it is cleared first to keep
		// fields of an earlier call out of this one; the user id is sent as "world_id".
		pPostForm.Clear();
		pPostForm[ "world_id" ] = userID;
		pPostForm[ "token" ] 	= userToken;
		// InitOthersCity is called by name with the answer, and the window and button arrive there
		// as additional[0] and additional[1].
		serverConnect.RegisterCall( "/their/list_buildings", "POST", "InitOthersCity", pPostForm, null, "otherUserCity", new object[]{ GUIWindow, triggerButton });
		
		// The flag is cleared right away, before any answer arrives; ReturnToOwnCity sets it back
		// to true, including on the failure path.
		DDOL.pWorld.pAtOwnCity = false;
		// These three windows are hidden for the visit, and ReturnToOwnCity reactivates the same
		// three.
		if( DDOL.pInitGame.pGuis.ContainsKey( "GUIWindow_highscore" ) )
		{
			DDOL.pInitGame.pGuis[ "GUIWindow_highscore" ].SetActive( false );
		}
		if( DDOL.pInitGame.pGuis.ContainsKey( "GUIWindow_others_profile" ) )
		{
			DDOL.pInitGame.pGuis[ "GUIWindow_others_profile" ].SetActive( false );
		}
		if( DDOL.pInitGame.pGuis.ContainsKey( "GUIWindow_network" ) )
		{
			DDOL.pInitGame.pGuis[ "GUIWindow_network" ].SetActive( false );
		}
		
		// The returned data comes from the otherUserData already stored in worldData, not from the
		// request registered above; its "index" is read as text and parsed, so an index of "2"
		// selects worlds[2].
		var otherUserData = DDOL.pWorld.worldData[ "otherUserData" ] as JToken;
		var otherUserWorldData = otherUserData[ "worlds" ][ int.Parse( otherUserData[ "index" ].ToString() ) ];
		// The indexer writes into the stored world token itself, so screen_name and user_title
		// stay in worldData after this call.
		otherUserWorldData[ "screen_name" ] = otherUserData[ "player" ][ "screen_name" ].ToString();
		otherUserWorldData[ "user_title" ] = DDOL.pUser.GetTitle("id", otherUserWorldData[ "title_id" ].ToString(), "title");
		
		return otherUserWorldData;
	}
	
	/// <summary>
	/// Callback of the "/their/list_buildings" request; additional must hold the window as its
	/// first element.
	/// </summary>
	public void InitOthersCity( string result="", params object[] additional )
	{
		GameObject GUIWindow = additional[ 0 ] as GameObject;
		
		// The server answers "false" on failure; in that case the loader is removed and the player
		// returns to the own city, undoing what GUIWindow_city_data changed before the answer.
		if( result.ToLower() != "false" )
		{
			// From here on the own-management GUI is hidden and the grid is rebuilt from this
			// answer; ReturnToOwnCity reverses each of these steps.
			var resultToken = JToken.Parse( result );
			
			DDOL.pInitGame.LoaderInstance.SetActive( true );
			DDOL.pInitGame.LoaderInstance.GetComponentInChildren<LoaderBar>().UpdateLoaderBar( "citizen_headline_city" );
			
			// hide buttons for own managment
			DDOL.pGUIIndependent.QuestMenu.SetActive( false );
			DDOL.pGUIIndependent.SatisfactionMenu.SetActive( false );
			DDOL.pGUIIndependent.RessourcesMenu.SetActive( false );
			DDOL.pGUIIndependent.WeatherMenu.SetActive( false );
			DDOL.pGUIIndependent.CoalGasMenu.SetActive( false );
			DDOL.pGUIIndependent.BottomSettingsHelp.SetActive( false );
			DDOL.pGUIIndependent.BottomMail.SetActive( false );
			// The phone quest button exists only in the phone scene, and ReturnToOwnCity checks
			// the same condition before showing it again.
			if ( DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE ) 
			{
				DDOL.pGUIIndependent.QuestButton_phone.SetActive( false );	
			}
			
			// Each name must match a child of MainBottomMenu, because Find returns null for a
			// missing child and the .gameObject access would then throw.
			DDOL.pGUIIndependent.MainBottomMenu.transform.Find( "btn_menu_building" ).gameObject.SetActive( false );
			DDOL.pGUIIndependent.MainBottomMenu.transform.Find( "btn_menu_technology" ).gameObject.SetActive( false );
			DDOL.pGUIIndependent.MainBottomMenu.transform.Find( "btn_menu_trade" ).gameObject.SetActive( false );
			DDOL.pGUIIndependent.MainBottomMenu.transform.Find( "btn_menu_network" ).gameObject.SetActive( false );
			DDOL.pGUIIndependent.MainBottomMenu.transform.Find( "btn_menu_city" ).gameObject.SetActive( false );
			
			// The return button is the only bottom-menu button left visible while another city is
			// shown.
			DDOL.pGUIIndependent.MainBottomMenu.transform.Find( "btn_return_to_city" ).gameObject.SetActive( true );
			
			DDOL.pGUIDependent.PositionGUIWindow( GUIWindow );
			// Polling of the own city's data stops during the visit; ReturnToOwnCity registers
			// both functions again, at 10 and 7 second intervals.
			DDOL.pInitGame.UnregisterIntervalFunction( "GetMyLastUpdated" );
			DDOL.pInitGame.UnregisterIntervalFunction( "GetQuestStats" );
			
			// put new city built
			DDOL.pGrid.ClearGrid();
			// The other player's buildings are combined with the slots stored in worldData, and
			// the last argument is false here but true when the own city is rebuilt.
			DDOL.pGrid.CreateGrid( resultToken, DDOL.pWorld.worldData[ "slots" ] as JToken, false );
			
			// Cars were hidden when the visit started, and they are set up again once the foreign
			// grid is in place.
			DDOL.pInitGame.pCarHandler.InitCars();
		}
		else
		{
			// The loader may already be gone, so it is removed only when the instance still
			// exists.
			if( DDOL.pInitGame.LoaderInstance != null ) DDOL.pInitGame.RemoveLoader();
			// Restores the own GUI, grid and polling; null is passed because no button started
			// this return.
			ReturnToOwnCity( null );
		}
	}
	
	
	/// <summary>
	/// Mirrors InitOthersCity step by step: every element hidden there is shown here, and the
	/// return button is hidden again.
	/// </summary>
	public void ReturnToOwnCity( RENROFENButton triggerButton )
	{
		// show buttons for own management
		DDOL.pGUIIndependent.QuestMenu.SetActive( true );
		DDOL.pGUIIndependent.SatisfactionMenu.SetActive( true );
		DDOL.pGUIIndependent.RessourcesMenu.SetActive( true );
		DDOL.pGUIIndependent.WeatherMenu.SetActive( true );
		DDOL.pGUIIndependent.CoalGasMenu.SetActive( true );
		DDOL.pGUIIndependent.BottomSettingsHelp.SetActive( true );
		DDOL.pGUIIndependent.BottomMail.SetActive( true );
		
		if ( DDOL.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE ) 
		{
			DDOL.pGUIIndependent.QuestButton_phone.SetActive( true );	
		}
		
		DDOL.pGUIIndependent.MainBottomMenu.transform.Find( "btn_menu_building" ).gameObject.SetActive( true );
		DDOL.pGUIIndependent.MainBottomMenu.transform.Find( "btn_menu_technology" ).gameObject.SetActive( true );
		DDOL.pGUIIndependent.MainBottomMenu.transform.Find( "btn_menu_trade" ).gameObject.SetActive( true );
		DDOL.pGUIIndependent.MainBottomMenu.transform.Find( "btn_menu_network" ).gameObject.SetActive( true );
		DDOL.pGUIIndependent.MainBottomMenu.transform.Find( "btn_menu_city" ).gameObject.SetActive( true );
		
		DDOL.pGUIIndependent.MainBottomMenu.transform.Find( "btn_return_to_city" ).gameObject.SetActive( false );
		
		// The own city is rebuilt from the cached userBuildings entry in worldData, so no server
		// request is needed to return.
		DDOL.pGrid.ClearGrid();
		DDOL.pGrid.CreateGrid( DDOL.pWorld.worldData[ "userBuildings" ] as JToken, DDOL.pWorld.worldData[ "slots" ] as JToken, true );
		
		// Cars are hidden before the own grid's data is restored and are set up again further
		// down, after pAtOwnCity is true again.
		DDOL.pInitGame.pCarHandler.HideCars();
		
		// set update functions again
		DDOL.pInitGame.RegisterIntervalFunction( "GetMyLastUpdated", 10.0f, 0.0f );
		DDOL.pInitGame.RegisterIntervalFunction( "GetQuestStats", 7.0f, 0.0f );
		DDOL.pWorld.pAtOwnCity = true;
		
		DDOL.pInitGame.pCarHandler.InitCars();
		
		// The city data window may have been closed during the visit.
		if( DDOL.pInitGame.pGuis.ContainsKey( "GUIWindow_city_data" ) )
		{
			DDOL.pInitGame.pGuis[ "GUIWindow_city_data" ].SetActive( false );
		}
		
		// Any of the three windows closed at the start of the visit is reactivated when it exists
		// in pGuis.
		if( DDOL.pInitGame.pGuis.ContainsKey( "GUIWindow_highscore" ) )
		{
			DDOL.pInitGame.pGuis[ "GUIWindow_highscore" ].SetActive( true );
		}
		if( DDOL.pInitGame.pGuis.ContainsKey( "GUIWindow_others_profile" ) )
		{
			DDOL.pInitGame.pGuis[ "GUIWindow_others_profile" ].SetActive( true );
		}
		if( DDOL.pInitGame.pGuis.ContainsKey( "GUIWindow_network" ) )
		{
			DDOL.pInitGame.pGuis[ "GUIWindow_network" ].SetActive( true );
		}
	}
	
	
	// building menu
	public void GUIWindow_buildingsmenu( GameObject GUIWindow, RENROFENButton triggerButton )
	{
		// The request carries only the single flag field, and SetBuildingMenu handles the answer.
		pPostForm.Clear();
		pPostForm[ "xxs" ] = "true";
		serverConnect.RegisterCall( "/my/list_buildings_available", "POST", "SetBuildingMenu", pPostForm );
	}
	
	public void SetBuildingMenu( string result )
	{
		// The answer arrives after a delay, so the menu is filled only when its window is still
		// visible; otherwise the parsed data is dropped.
		var resultToken = JToken.Parse( result );
		
		if( DDOL.pGUIDependent.IsWindowVisible( "GUIWindow_buildingsmenu" ) )
		{
			DDOL.pInitGame.pGuis[ "GUIWindow_buildingsmenu" ].GetComponent<BuildingMenu>().InitMenu( resultToken );
		}
	}
	

	// building info
	public JToken GUIWindow_building_info( GameObject GUIWindow, RENROFENButton triggerButton )
	{
		Building building 						= null;
		bool buildingInfoFromWorld 				= false;
		// The info window has two sources: a building placed on the grid, found through the
		// button's parent, or an entry in the building menu.
		BuildingInformationWindow buildingInfo 	= GUIWindow.GetComponent<BuildingInformationWindow>();
		GridBuilding gridBuilding 				= triggerButton.transform.parent.GetComponent<GridBuilding>();
		
		// building info is coming from a grid building on the game scene (not the building menu or a slot!)
		if( gridBuilding != null )
		{
			buildingInfoFromWorld 					= true;
			building 								= gridBuilding.pBuilding;
			
			// This "dry" upgrade request comes back as result[0], and InitBuildingInfoWindow turns
			// it into can_be_upgraded.
			When firstWhen = new When()
			{
				url 		= "/my/upgrade",
				post_form 	= new Dictionary<string, string>{
					{ "id", building.user_buildings_id.ToString() },
					{ "dry", "1" }
				},
				button 		= triggerButton
			};
			
			// Asks for the data of the next level, so a building at level 3 sends "4".
			When nextLevelWhen = new When()
			{
				url 		= "/building/get_level",
				post_form 	= new Dictionary<string, string>{
					{ "id", building.buildings_available_id.ToString() },
					{ "level", ( building.level+1 ).ToString() }
				},
				button 		= triggerButton
			};
			
			List<When> whenList = new List<When>();
			whenList.Add( firstWhen );
			// The level request is added only when next_level is not loaded and the top level is
			// not reached, so the result holds either one or two entries.
			if( building.next_level == null && !building.max_reached )
			{
				whenList.Add( nextLevelWhen );
			}
			
			// serverConnect.When sends the list and calls InitBuildingInfoWindow with answers
			// keyed by list position, passing building, button and window as o[0], o[1] and o[2].
			serverConnect.When( whenList, "InitBuildingInfoWindow", building, triggerButton, buildingInfo );
		}
		// building info is coming from a building menu entry
		else
		{
			// A menu entry looks up the building by its buildings_available_id, and the window is
			// filled at once with the "from world" flag false.
			Dictionary<string, string> data = triggerButton.GetComponent<RENROFENButton>().pAdditionalData;
			building = DDOL.pGrid.GetWorldBuilding( "buildings_available_id", data[ "building_id" ].ToString() );
			
			buildingInfo.SetContent( buildingInfoFromWorld, triggerButton, building );
		}
		
		// Both paths reach this point, so building must have been found in either branch.
		buildingInfo.pSlug = building.slug;
		
		// The returned object holds title, headline and initial costs; the satisfaction bonus is
		// added only for slots of class "prestige".
		JToken buildingData = JToken.Parse( "{}" );
		buildingData[ "title" ] = building.title;
		buildingData[ "headline" ] = building.headline;
		buildingData[ "initial_level" ] = JToken.Parse( "{}" );
		buildingData[ "initial_level" ][ "cost_credits" ] = building.initial_level.cost_credits;
		buildingData[ "initial_level" ][ "cost_tp" ] = building.initial_level.cost_tp;
		
		if( building.slot_class == "prestige" )
			buildingData[ "initial_satisfaction_bonus" ] = building.initial_level.satisfaction;
		
		return buildingData;
	}
	
	public void InitBuildingInfoWindow( Dictionary<int, string> result, params object[] o )
	{
		var building = o[ 0 ] as Building;
		var triggerButton = o[ 1 ] as RENROFENButton;
		BuildingInformationWindow buildingInfo = o[ 2 ] as BuildingInformationWindow;
		
		// The dry upgrade answer counts only when it is exactly "true", giving 1; any other text
		// gives 0.
		building.can_be_upgraded = ( result[ 0 ].ToString() == "true" ) ? 1 : 0;
		
		// A second entry exists only when the next-level request was included; an empty JSON
		// answer such as "{}" marks the building as maxed.
		if( result.Count > 1 )
		{
			var resultData = JToken.Parse( result[ 1 ] );
			if( resultData.Count() > 0 )
			{
				// The returned Building may be a different instance, the matching entry in the
				// shared list, so the local reference is replaced.
				building = UpdateNextLevelBuildingData( result[ 1 ], building );
			}
			else
			{
				building.max_reached = true;
			}
		}
		
		// The window may have been closed during the request, so its content is refreshed only
		// while it is still active.
		if( buildingInfo != null && buildingInfo.gameObject.activeSelf )
		{
			buildingInfo.SetContent( true, triggerButton, building );
		}
	}

	public Building UpdateNextLevelBuildingData( string result, params object[] o )
	{
		// The answer is parsed once and then applied to each matching list entry.
		var ResultToken 				= JToken.Parse( result );
		Building buildingData 			= o[ 0 ] as Building;
		// The shared building list entry with the same slug receives the next-level data and
		// replaces the passed building, so every holder sees the update; an empty answer means the
		// top level is reached.
		AotSafe.ForEach( DDOL.pBuildingList, tmpBuilding =>
		{
			if( tmpBuilding.slug == buildingData.slug )
			{
				if( ResultToken.Count() > 0 ) tmpBuilding.SetNextLevelData( ResultToken );
				else tmpBuilding.max_reached = true;
				buildingData = tmpBuilding;
			}
		});
		
		if( buildingData.slug == "goc" )
		{
			DDOL.pGUIIndependent.SetCreditsLimit();
		}
		
		// When no list entry has the slug, the passed building is returned unchanged and none of
		// the next-level data is applied.
		return buildingData;
	}
	
	public void GUIWindow_building_upgrade( GameObject GUIWindow, RENROFENButton triggerButton )
	{
		// This window requires next_level to be loaded on the building, because build_time is read
		// from it below.
		var building = DDOL.pGrid.GetWorldBuilding( "buildings_available_id", triggerButton.pAdditionalData[ "building_id" ].ToString() );
		
		var levelText = GUIWindow.transform.Find( "level_lbl" ).GetComponent<UILabel>();
		// The label shows the target level, so at level 2 it reads the localized headline followed
		// by " 3".
		levelText.text = DDOL.pLocalizedText.GetLocalizedLabel( "building_headline_upgrade_level" ) + " " + ( building.level+1 );
		
		// build_time is parsed with the invariant culture so a dot decimal works under any device
		// locale, then multiplied by 60 and rounded; "1.5" gives 90.
		double buildTime = Math.Round( float.Parse( building.next_level.build_time.ToString(), System.Globalization.CultureInfo.InvariantCulture ) * 60 );
		var durationText = GUIWindow.transform.Find( "duration" ).Find( "value_lbl" ).GetComponent<UILabel>();
		durationText.text = DDOL.date_format( buildTime.ToString( ), false );
		
		// Both ids are copied onto the start button, so whatever handles that button finds them in
		// its pAdditionalData.
		RENROFENButton startUpgradeButton = GUIWindow.transform.Find( "StartUpgradeBtn" ).GetComponentInChildren<RENROFENButton>();
		startUpgradeButton.pAdditionalData[ "building_id" ] = triggerButton.pAdditionalData[ "building_id" ].ToString();
		startUpgradeButton.pAdditionalData[ "building_user_id" ] = triggerButton.pAdditionalData[ "building_user_id" ].ToString();
		
		// generate new building info
		GUIWindow.GetComponent<BuildingInformationWindow>().SetInfoLines( building, "next" );
		
		DDOL.pGUIDependent.PositionGUIWindow( GUIWindow );
	}
	
	public void GUIWindow_building_bulldoze( GameObject GUIWindow, RENROFENButton triggerButton )
	{
		// The dialog's bulldoze button receives the ids of the building that opened it.
		RENROFENButton bulldozeBtn = GUIWindow.transform.Find( "bulldoze_btn" ).GetComponentInChildren<RENROFENButton>();
		bulldozeBtn.pAdditionalData[ "building_id" ] = triggerButton.pAdditionalData[ "building_id" ].ToString();
		bulldozeBtn.pAdditionalData[ "building_user_id" ] = triggerButton.pAdditionalData[ "building_user_id" ].ToString();
		
		var building = DDOL.pGrid.GetWorldBuilding( "buildings_available_id", triggerButton.pAdditionalData[ "building_id" ].ToString() );
		// With the key set to "upgrade", BuildingAction posts to /my/upgrade instead of
		// /my/bulldoze for an nspp below level 6.
		if( building.slug == "nspp" && building.level < 6 )
			bulldozeBtn.pBtnOriginalKey = "upgrade";
		
		
		DDOL.pGUIDependent.PositionGUIWindow( GUIWindow );
	}
	
	public JToken GUIWindow_building_cancel( GameObject GUIWindow, RENROFENButton triggerButton )
	{
		// The confirm button carries the ids so that the "cancel" branch in BuildingAction can
		// send them on.
		RENROFENButton cancelYesButton = GUIWindow.transform.Find( "cancel_yes_btn" ).GetComponentInChildren<RENROFENButton>();
		cancelYesButton.pAdditionalData[ "building_id" ] = triggerButton.pAdditionalData[ "building_id" ].ToString();
		cancelYesButton.pAdditionalData[ "building_user_id" ] = triggerButton.pAdditionalData[ "building_user_id" ].ToString();
		
		var building = DDOL.pGrid.GetWorldBuilding( "buildings_available_id", triggerButton.pAdditionalData[ "building_id" ].ToString() );
		
		DDOL.pGUIDependent.PositionGUIWindow( GUIWindow );
		
		// return price information for actions that refund
		JToken priceData = JToken.Parse( "{}" );
		// Unlike the info and slot windows, these prices come from current_level rather than
		// initial_level.
		priceData[ "current_level" ] = JToken.Parse( "{}" );
		priceData[ "current_level" ][ "cost_credits" ] = building.current_level.cost_credits;
		priceData[ "current_level" ][ "cost_tp" ] = building.current_level.cost_tp;
		
		return priceData;
	}
	
	public JToken GUIWindow_show_slots( GameObject GUIWindow, RENROFENButton triggerButton )
	{
		var building = DDOL.pGrid.GetWorldBuilding( "buildings_available_id", triggerButton.pAdditionalData[ "building_id" ].ToString() );
		pPostForm.Clear();
		pPostForm[ "building_id" ] = triggerButton.pAdditionalData[ "building_id" ].ToString();
		// Slots are cached on the building, so only the first call requests them; later calls pass
		// an empty string, which tells CreateSlots to keep the cache.
		if( building.slots == null )
		{
			// The id travels as a string in the object array and is parsed back with int.Parse in
			// CreateSlots.
			serverConnect.RegisterCall( "/my/valid_slots_for", "POST", "CreateSlots", pPostForm, null, string.Empty, new object[]{ building.buildings_available_id.ToString() } );
		}
		else
		{
			CreateSlots( string.Empty, new object[]{ building.buildings_available_id.ToString() } );
		}
		
		// check if building window is behind
		DDOL.pGUIDependent.PositionGUIWindow( GUIWindow );
		
		// The returned data holds the title and the initial costs of the building being placed.
		JToken buildingData = JToken.Parse( "{}" );
		buildingData[ "title" ] = building.title;
		buildingData[ "initial_level" ] = JToken.Parse( "{}" );
		buildingData[ "initial_level" ][ "cost_credits" ] = building.initial_level.cost_credits;
		buildingData[ "initial_level" ][ "cost_tp" ] = building.initial_level.cost_tp;
		
		return buildingData;
	}
	
	public void CreateSlots( string slotResult, params object[] otherData )
	{
		var buildingID = int.Parse( otherData[ 0 ].ToString() );
		JToken slotData = null;
		// An empty slotResult means no new data, so slotData stays null and the cached slots are
		// left as they are.
		if( slotResult != string.Empty )
		{
			slotData = JToken.Parse( slotResult );
		}
		
		// Every list entry with the matching id gets the new slots and has its buildable slots
		// shown.
		AotSafe.ForEach( DDOL.pBuildingList, tmpBuilding =>
		{
			if( tmpBuilding.buildings_available_id == buildingID )
			{
				if( slotResult != string.Empty )
				{
					tmpBuilding.slots = slotData;
				}
				
				DDOL.pGrid.ShowBuildableSlots( buildingID, tmpBuilding );
			}
		});
	}
	
	
	// build
	public void BuildingAction( RENROFENButton triggerButton )
	{
		// All three keys must be present on every action button, even for actions that do not send
		// field_id, or the dictionary indexer throws.
		var buildingID 					= triggerButton.pAdditionalData[ "building_id" ];
		var buildingUserID 				= triggerButton.pAdditionalData[ "building_user_id" ];
		var buildingFieldID 			= triggerButton.pAdditionalData[ "field_id" ];
		
		var action 						= string.Empty;
		
		pPostForm.Clear();
		
		// The button key selects the endpoint: build sends the available id and field_id, upgrade
		// and bulldoze send the user building id as "id", and the others send it as "building_id".
		switch ( triggerButton.pBtnOriginalKey )
		{
		
		/* BUILD */
		case "build":
			action 						= "/my/build";
			pPostForm[ "building_id" ] 	= buildingID;
			pPostForm[ "field_id" ] 	= buildingFieldID;
			
			// Slot buttons are disabled while the build request is pending so no second field can
			// be chosen; a "false" answer enables them again in HandleBuildingActionResult.
			if( GameObject.FindGameObjectsWithTag( "Slot" ) != null )
			{
				GameObject[] allSlots = GameObject.FindGameObjectsWithTag( "Slot" );
				AotSafe.ForEach( allSlots, tmpSlot =>
				{
					tmpSlot.transform.Find( "slot_inner" ).GetComponentInChildren<RENROFENButton>().ToggleBtnState( BtnState.DISABLED_COLLIDER );
				});
			}
				
			break;
	
		
		/* UPGRADE */
		case "upgrade":
			
			action 						= "/my/upgrade";
			pPostForm[ "id" ] 			= buildingUserID;
			
			break;
		
		
		/* START */
		case "start":
			
			action 						= "/my/resume";
			pPostForm[ "building_id" ] 	= buildingUserID;
			
			break;
			
		
		/* STOP */
		case "stop":
			
			action 						= "/my/pause";
			pPostForm[ "building_id" ] 	= buildingUserID;
			
			break;
			
		
		/* CANCEL */
		case "cancel":
			
			action 						= "/my/revert";
			pPostForm[ "building_id" ] 	= buildingUserID;
			
			break;
			
			
		/* BULLDOZE */
		case "bulldoze":
		
			action 						= "/my/bulldoze";
			pPostForm[ "id" ] 			= buildingUserID;
			
			break;
			
			
		/* MAINTAIN */
		case "maintain":
		
			action 						= "/my/maintain";
			pPostForm[ "building_id" ] = buildingUserID;
			
			break;
			
			
		/* FASTEN */
		case "fasten":
		
			action 						= "/my/finish";
			pPostForm[ "building_id" ] 	= buildingUserID;
			
			break;
		}
		
		
		// A key matching no case leaves action empty, and nothing is sent.
		if( action != string.Empty )
		{
			// The available id and the button go to the callback, where the button's key selects
			// the same branch again.
			serverConnect.RegisterCall( action, "POST", "HandleBuildingActionResult", pPostForm, null, string.Empty, new object[]{ buildingID, triggerButton } );
		}
		
	}
	
	
	public void HandleBuildingActionResult( string result, params object[] additional )
	{
		var resultToken = JToken.Parse( result );
		var buildingID = additional[ 0 ].ToString();
		RENROFENButton triggerButton = additional[ 1 ] as RENROFENButton;
		
		var triggeredAction = triggerButton.pBtnOriginalKey.ToString();

		
		// A JSON false renders as "False", so the text is lowercased before the compare.
		if( resultToken.ToString().ToLower() != "false" )
		{
			// Every branch below works on the building that matches the available id.
			Building building = DDOL.pGrid.GetWorldBuilding( "buildings_available_id", buildingID );

			switch( triggeredAction )
			{
			
			case "build":
				
				// The build answer is the new user building id as a number, such as "57", and it
				// is stored on the building before it is placed.
				var userBuildingID 		= int.Parse( resultToken.ToString() );
				building.user_buildings_id 		= userBuildingID;
				building.scheduled_action 		= "build";
				// The finish time is the current timestamp plus round(60 * build_time), so a
				// build_time of "2.5" adds 150.
				building.valid_from 			= double.Parse( ( DDOL.GlobalTimestamp()+Math.Round( 60 * double.Parse( building.initial_level.build_time, System.Globalization.CultureInfo.InvariantCulture ) ) ).ToString() );
				
				// place building instantly
				DDOL.pGrid.PlaceBuilding( building, triggerButton.pAdditionalData[ "field_id" ], userBuildingID );
				
				// Once the building is placed, the slot markers are destroyed and the assets they
				// used are released.
				if( GameObject.FindGameObjectsWithTag( "Slot" ) != null )
				{
					GameObject[] allSlots = GameObject.FindGameObjectsWithTag( "Slot" );
					AotSafe.ForEach( allSlots, tmpSlot =>
					{
						GameObject.Destroy( tmpSlot );
					});
					Resources.UnloadUnusedAssets( );
				}
				
				DDOL.pGUIDependent.ResetGUIWindows();
				
				break;
				
				
			case "upgrade":
				
				building.scheduled_action 		= "upgrade";
				// Same formula as for building, but using the next level's build_time.
				building.valid_from 			= double.Parse( ( DDOL.GlobalTimestamp()+Math.Round( 60 * double.Parse( building.next_level.build_time, System.Globalization.CultureInfo.InvariantCulture ) ) ).ToString() );
				// The grid building is found by its slug under buildingWrapper, so the child's
				// name must equal the slug.
				DDOL.pGrid.transform.FindChild( "buildingWrapper" ).FindChild( building.slug ).GetComponent<GridBuilding>().HandleBuildingState( "upgrade" );
				
				DDOL.pGUIDependent.ResetGUIWindows();
				
				break;
				
			case "start":

				DDOL.pGrid.transform.FindChild( "buildingWrapper" ).FindChild( building.slug ).GetComponent<GridBuilding>().HandleBuildingState( "start" );

				DDOL.pGUIDependent.ResetGUIWindows();
				
				break;
				
			case "stop":

				DDOL.pGrid.transform.FindChild( "buildingWrapper" ).FindChild( building.slug ).GetComponent<GridBuilding>().HandleBuildingState( "stop" );
				
				DDOL.pGUIDependent.ResetGUIWindows();
				
				break;
				
			case "cancel":
			
				DDOL.pGrid.transform.FindChild( "buildingWrapper" ).FindChild( building.slug ).GetComponent<GridBuilding>().UpdateSlot( "cancel" );
				
				// close open GUI windows!
				DDOL.pGUIDependent.ResetGUIWindows();
				
				break;
			
			case "bulldoze":
				
				// Bulldozing takes 10 for every building except an nspp below level 6, which gets
				// 0; an nspp at level 4 gives 0 and one at level 6 gives 10.
				int bulldozeTime = 0;
				if( building.slug != "nspp" || ( building.slug == "nspp" && building.level >= 6 ) )
				{
					bulldozeTime = 10;
				}
				
				building.valid_from = double.Parse( ( DDOL.GlobalTimestamp()+bulldozeTime ).ToString() );
				 
				 DDOL.pGrid.transform.FindChild( "buildingWrapper" ).FindChild( building.slug ).GetComponent<GridBuilding>().HandleBuildingState( "bulldoze" );
				
				DDOL.pGUIDependent.ResetGUIWindows();
			
				break;
				
			case "maintain":
				
				/* update own info, when it is open */
				if( DDOL.pGUIDependent.IsWindowVisible( "GUIWindow_building_info" ) )
				{
					// The status request runs only when the info window is open and its area_care
					// part is active, with the loading marker shown until HandleNSPPInfo answers.
					var areaCareTransform = DDOL.pInitGame.pGuis[ "GUIWindow_building_info" ].GetComponent<BuildingInformationWindow>().building_active.transform.Find( "area_care" );
					if( areaCareTransform != null )
					{
						if( areaCareTransform.gameObject.activeInHierarchy )
						{
							areaCareTransform.Find( "_loading" ).gameObject.SetActive( true );
							serverConnect.RegisterCall( "/nspp/status", "POST", "HandleNSPPInfo", null, null, string.Empty, new object[]{  } );
						}
					}
				}
					
				break;
				
			case "fasten":
			
				( DDOL.pGrid.pBuildingWrapper.FindChild( building.slug ).GetComponent<GridBuilding>() ).UpdateSlot( "fasten" );
				DDOL.pGUIDependent.ResetGUIWindows();
				
				break;
			}
			
			// update creds
			DDOL.pUser.UpdateUserStats();
			
			/* refresh maintenance icon */
			DDOL.pGUIIndependent.HandleBottomBar();
			
		}
		// enable slots again
		else if( GameObject.FindGameObjectsWithTag( "Slot" ) != null )
		{
			// The slot buttons disabled by the build action are enabled again, so the player can
			// choose a field after a failed action.
			GameObject[] allSlots = GameObject.FindGameObjectsWithTag( "Slot" );
			AotSafe.ForEach( allSlots, tmpSlot =>
			{
				tmpSlot.transform.Find( "slot_inner" ).GetComponentInChildren<RENROFENButton>().ToggleBtnState( BtnState.ENABLED_COLLIDER );
			});
		}
	}
	
	public void HandleNSPPInfo( string result="" )
	{
		// Nothing happens once the info window is closed, because the answer has no other
		// receiver.
		if( DDOL.pGUIDependent.IsWindowVisible( "GUIWindow_building_info" ) )
		{
			JToken maintenanceData = JToken.Parse( "{}" );
			// On "false" an empty object is passed on, and the maintain area leaves its loading
			// state.
			if( result.ToLower() != "false" )
			{
				maintenanceData = JToken.Parse( result );
				// Only the "data" field of a successful answer is passed on.
				maintenanceData = maintenanceData[ "data" ];
			}
			DDOL.pInitGame.pGuis[ "GUIWindow_building_info" ].GetComponent<BuildingInformationWindow>().HandleMaintainArea( maintenanceData );				
		}
	}
	
	public void UpdateNSPP( string result="" )
	{
		// only update when there was no error
		if( result.ToLower() != "false" )
		{
			JToken nsppData = JToken.Parse( result );
			// After the loop, nsppData holds the last element enumerated from the parsed answer,
			// and only that element is applied below.
			AotSafe.ForEach( nsppData, tmpData =>
			{
				nsppData = tmpData;
			});
			
			var nsppBuilding = DDOL.pGrid.GetWorldBuilding( "slug", "nspp" );
			nsppBuilding.scheduled_action = nsppData[ "scheduled_action" ].ToString();
			nsppBuilding.shutdown_time = nsppData[ "shutdown_time" ].ToString();
			// The three values are written to the world building first, so the checks below read
			// the new state.
			nsppBuilding.valid_from = double.Parse( nsppData[ "valid_from" ].ToString() );
			
			// check and update nspp button in gui if needed!
			if( nsppBuilding.scheduled_action == "start" || ( nsppBuilding.scheduled_action == "stop" && nsppBuilding.valid_from > DDOL.GlobalTimestamp() ) )
			{
				var mainTransform = DDOL.pGrid.transform.Find( "buildingWrapper" ).Find( "nspp" );
				if( mainTransform != null )
				{
					GridBuilding gridBuilding = mainTransform.GetComponent<GridBuilding>();
					// The grid building receives the updated Building before its state is applied.
					gridBuilding.pBuilding = nsppBuilding;
					gridBuilding.HandleBuildingState( nsppBuilding.scheduled_action );
				}
			}
			
		}
	}
	
	// highscore
	public void GUIWindow_highscore( GameObject GUIWindow, RENROFENButton triggerButton )
	{
		// The window itself adds nothing; the button's highscore_page key decides which page is
		// loaded.
		LoadHighscorePage( triggerButton );
	}
	
	public void LoadHighscorePage( RENROFENButton triggerButton )
	{
		// When the stored value is still a string, it is replaced by an empty object that then
		// caches pages under keys like "page_3".
		if( DDOL.pWorld.worldData[ "highscore" ].GetType() == typeof( string ) )
		{
			DDOL.pWorld.worldData[ "highscore" ] = JToken.Parse( "{}" );
		}
		
		var highscoreData = DDOL.pWorld.worldData[ "highscore" ] as JToken;
		
		pPostForm.Clear();
		
		// if we want the users highscore page
		if( triggerButton.pAdditionalData[ "highscore_page" ] == string.Empty )
		{
			// calc correct page depending on user rank
			double currentRank = double.Parse( DDOL.pUser.pUserRank );
			int currentPage = (int)Math.Ceiling( currentRank/10 );
			
			pPostForm[ "page" ] = currentPage.ToString();
			
			// set current page into the trigger button
			triggerButton.pAdditionalData[ "highscore_page" ] = currentPage.ToString();
			
			// also set current highscore page in world data
			highscoreData[ "currentHighscorePage" ] = currentPage;
		}
		else
		{
			// The explicit page is sent as given and also stored as an int in the highscore data.
			pPostForm[ "page" ] = triggerButton.pAdditionalData[ "highscore_page" ].ToString();
			highscoreData[ "currentHighscorePage" ] = int.Parse( triggerButton.pAdditionalData[ "highscore_page" ].ToString() );
		}
		
		
		// go into idle state
		DDOL.pGUIDependent.ToggleGUIIdleState( DDOL.pInitGame.pGuis[ "GUIWindow_highscore" ] );
		
		// check if highscore page is cached!
		if( highscoreData[ "page_" + pPostForm[ "page" ] ] == null || highscoreData[ "page_" + pPostForm[ "page" ] ].Count() == 0 )
		{
			serverConnect.RegisterCall( "/world/get_highscores", "POST", "InitHighscorePage", pPostForm );
		}
		else
		{
			InitHighscorePage( highscoreData[ "page_" + pPostForm[ "page" ] ].ToString() );
		}
	}
}
