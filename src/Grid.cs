/*
 * Builds and updates a city grid of building objects from JSON data. CreateGrid stores the slot
 * table and resolves each user building, either into an entry from the global building list or
 * into a new Building filled from JSON, then hands each one with a nonzero field id to
 * PlaceBuilding. PlaceBuilding picks a prefab, positions it from the slot's x/y and sets its
 * sprite, button and depth. ReplacePassiveBuildings later matches a fresh passive list against the
 * _passives names, starting crane countdowns for new entries and bulldoze countdowns for missing
 * ones. The slots set by CreateGrid must exist before it adds or removes anything.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Aperture;

public class Grid : RENROFENBehaviour
{
    /// <summary>
    /// Prefabs for active buildings, chosen in PlaceBuilding by num_fields and, for two- and
    /// four-field buildings, by slug.
    /// </summary>
    public GameObject buildingPrefab01Slot;
	public GameObject buildingPrefab02Slot;
	public GameObject buildingPrefab02Slot_pspp;
	public GameObject buildingPrefab04Slot_cspp;
	public GameObject buildingPrefab04Slot_on_wp;
	public GameObject buildingPrefab04Slot_off_wp;
	public GameObject buildingPrefab04Slot_pvpp;
	
	/// <summary>
	/// Empty-slot prefabs that ShowBuildableSlots picks by how many field ids a slot entry lists.
	/// </summary>
	public GameObject slot_01;
	public GameObject slot_02;
	public GameObject slot_04;
	
	public GameObject buildingPrefabPassive;
	public Transform buildingParent;
	/// <summary>
	/// Object names of the passive buildings on the grid, each "civil_building_&lt;user building
	/// id&gt;". ReplacePassiveBuildings diffs incoming data against it to decide what to build or
	/// bulldoze.
	/// </summary>
	private List<string> _passives = new List<string>();
	public List<string> pPassives
	{
		get{ return _passives; }
		set{ _passives = value; }
	}
	/// <summary>
	/// Slot table keyed by field id as a string, where each entry holds the grid coordinates "x"
	/// and "y".
	/// </summary>
	private JToken _slots;
	private JToken _userbuildings;
	/// <summary>
	/// Holds only active buildings; PlaceBuilding never adds passive ones.
	/// </summary>
	private List<GridBuilding> _gridBuildings;

	public List<GridBuilding> pGridBuildings
	{
		get{ return _gridBuildings; }
		set{ _gridBuildings = value; }
	}
	
	private Transform _buildingWrapper;
	public Transform pBuildingWrapper
	{
		get{ return _buildingWrapper; }
		set{ _buildingWrapper = value; }
	}
	
	// Use this for initialization
	protected void Awake () 
	{
		// set this Grid as global Grid
		_dontDestroy.pGrid = this;
		// Keeps a wrapper that was assigned before Awake; ReplacePassiveBuildings repeats this
		// lookup in case it runs first.
		if( _buildingWrapper == null )
		{
			_buildingWrapper = gameObject.transform.Find("buildingWrapper");
		}
	}
	
	public void ClearGrid()
	{
		// Destroys the game object of each transform that buildingParent.ForEach yields;
		// _gridBuildings and _passives are left as they were.
		buildingParent.ForEach( delegate( Transform tmpBuilding )
		{
			Destroy( tmpBuilding.gameObject );
		});
	}
	
	public void YieldPassives()
	{
		// Runs the delayed passive-list request as a coroutine so the wait does not block the
		// caller.
		StartCoroutine( RefreshPassiveData() );
	}
	
	IEnumerator RefreshPassiveData()
	{
		// Waits briefly before requesting the passive list; the reply is handled by
		// UpdatePassiveBuildings.
		yield return new WaitForSeconds(1.5f);
		// The flag limits the listing to passive buildings.
		Dictionary<string, string> postForm = new Dictionary<string, string>();
		postForm["is_passive_building"] = "1";
		_connection.RegisterCall("/my/list_buildings", "POST", "UpdatePassiveBuildings", postForm, null, string.Empty);
	}

	public void CreateGrid( JToken userBuildings, JToken slots, bool own_city = true )
	{
		// Starts a fresh list, so GridBuilding references from an earlier grid are dropped.
		_gridBuildings = new List<GridBuilding>();
		_gridBuildings.Clear();
		//fill slots member var
		_slots = slots;
		//fill userbuilding member var
		_userbuildings = userBuildings;
		// Clearing the passive names lets PlaceBuilding rebuild them from this load alone.
		_passives.Clear();
		_userbuildings.ForEach( delegate( JToken buildingData )
		{
			// step 1. get the base data from the building_list
			Building createBase = new Building();
			// Active buildings are matched to the global building list by buildings_available_id;
			// if none matches, createBase stays a blank Building.
			if( buildingData["is_passive_building"].ToString() == "0" )
			{
				_dontDestroy.pBuildingList.ForEach( delegate( Building tmpBuilding )
				{
					if( tmpBuilding.buildings_available_id.ToString() == buildingData["buildings_available_id"].ToString() )
					{
						// Another player's city gets a new Building built from the JSON, so the
						// shared list entries are not changed.
						if( !own_city )
						{
							createBase = new Building();
							createBase.buildings_available_id = int.Parse(buildingData["buildings_available_id"].ToString() );
							createBase.slug = buildingData["slug"].ToString();
							createBase.level = int.Parse(buildingData["level"].ToString());
							createBase.active = 1;
							createBase.is_passive_building = 0;
							createBase.field_id = int.Parse(buildingData["field_id"].ToString() );
							createBase.num_fields = int.Parse(buildingData["num_fields"].ToString());
							createBase.current_level = new Level();
							createBase.next_level = new Level();
							
							// Load picture from building stand alone
							createBase.initial_level.image_path = buildingData["image_path"].ToString();
							createBase.current_level.image_path = buildingData["image_path"].ToString();
							createBase.next_level.image_path = buildingData["image_path"].ToString();					
						}
						else
						{
							// In the own city the shared list entry itself is used, so the
							// field_id that PlaceBuilding sets later lands in the global list.
							createBase = tmpBuilding;
						}
					}
				});
			}
			else
			{
				// The user building id is read only in the own city; it becomes part of the
				// passive object name "civil_building_<id>".
				if( own_city )
				{
					createBase.user_buildings_id = int.Parse(buildingData["id"].ToString() );
				}
				
				createBase.buildings_available_id = int.Parse(buildingData["buildings_available_id"].ToString() );
				createBase.is_passive_building = 1;
				createBase.field_id = int.Parse(buildingData["field_id"].ToString() );
				createBase.initial_level.image_path = buildingData["image_path"].ToString();
				createBase.current_level = new Level();
				createBase.current_level.image_path = buildingData["image_path"].ToString();
				createBase.next_level = new Level();
				createBase.next_level.image_path = buildingData["image_path"].ToString();
				createBase.slot_class = "passive";
			}
			
			// A field id of 0 means the building has no slot and is not placed.
			if( createBase.field_id != 0 )
			{
				PlaceBuilding( createBase, createBase.field_id.ToString(), createBase.user_buildings_id, own_city );
			}
		});
		// The loader bar is turned off here only for a visited city.
		if( !own_city )
		{
			_dontDestroy.pLoaderBar.DisableLoaderBar();
		}
	}
	
	
	/*
	 * PlaceBuilding - places a building in the grid based on a json data reference
	 */
	public void PlaceBuilding( Building buildingData, string fieldID, int user_building_id, bool own_building = true )
	{
		// Reads the grid coordinates of the target field from the slot table that CreateGrid
		// stored.
		JToken tmpSlot = _slots.SelectToken(fieldID);
		int tmpSlotX = (int)tmpSlot.SelectToken("x");
		int tmpSlotY = (int)tmpSlot.SelectToken("y");
		int tmpPixelX = 0;
		int tmpPixelY = 0;
		int num_fields =  buildingData.num_fields;
		int is_passive_building = buildingData.is_passive_building;
		string scheduled_action = buildingData.scheduled_action;
		int level = buildingData.level;
		int active = buildingData.active;
		string image_path_string = buildingData.current_level.image_path;
		// Keeps only the file name without ".png" as the sprite name, e.g. "images/b/chp.png"
		// gives "chp".
		string buildingImageString = image_path_string.Substring( image_path_string.LastIndexOf("/") + 1 ).Replace(".png", string.Empty );
			
		GameObject spawnBuildingSlot = null;
		
		Transform levelFlag = null;
		
		// Passive buildings keep this id-based name; active ones are renamed to their slug below.
		string spawnedUniqueName = "civil_building_" + buildingData.user_buildings_id.ToString();
		
		if( is_passive_building == 0 )
		{
			spawnedUniqueName = buildingData.slug;
			
			if( num_fields == 1 )
			{
				spawnBuildingSlot = (GameObject)Instantiate( buildingPrefab01Slot );
			}
			else if( num_fields == 2  )
			{
				// Among two-field buildings only "pspp" has its own prefab.
				if( spawnedUniqueName != "pspp" )
				{
					spawnBuildingSlot = (GameObject)Instantiate( buildingPrefab02Slot );
				}
				else
				{
					spawnBuildingSlot = (GameObject)Instantiate( buildingPrefab02Slot_pspp );
				}
			}
			else if( num_fields == 4  )
			{
				// A four-field building uses the prefab of its slug: cspp, on-wp, off-wp or pvpp.
				switch( spawnedUniqueName )	
				{
					case "cspp":
						spawnBuildingSlot = (GameObject)Instantiate( buildingPrefab04Slot_cspp );
						break;
					case "on-wp":
						spawnBuildingSlot = (GameObject)Instantiate( buildingPrefab04Slot_on_wp );
						break;
					case "off-wp":
						spawnBuildingSlot = (GameObject)Instantiate( buildingPrefab04Slot_off_wp );
						break;
					case "pvpp":
						spawnBuildingSlot = (GameObject)Instantiate( buildingPrefab04Slot_pvpp );
						break;
				}
			}
			
			string displayLevel = level.ToString();
			// Level 0 and every "nspp" show level 1 on the flag.
			if( ( level == 0 ) || ( buildingData.slug == "nspp" ) )
			{
				displayLevel = "1";
			}
			
			levelFlag = spawnBuildingSlot.transform.Find( "level_flag" );
			/*
			 * if office is in Prestige mode
			 */
			if( buildingData.slot_class == "prestige" )
			{
				levelFlag.gameObject.SetActive( false );
			}
			else
			{
				levelFlag.Find( "lvl_lbl" ).GetComponent<UILabel>().text = displayLevel;
				// The flag and its label sit just above the field id in depth, e.g. field 7 gives
				// depths 17 and 18.
				levelFlag.GetComponent<UISprite>().depth = int.Parse( fieldID ) + 10;
				levelFlag.Find( "lvl_lbl" ).GetComponent<UILabel>().depth = int.Parse( fieldID ) + 11;
			}
			// Writes the field back into the Building object, which may be the shared list entry
			// from CreateGrid.
			buildingData.field_id = int.Parse( fieldID );
		}
		else
		{
			spawnBuildingSlot = (GameObject)Instantiate( buildingPrefabPassive, new Vector2(0,0), Quaternion.identity );
		}
		
		// store new element to act on it
		GridBuilding tmpGridBuilding = spawnBuildingSlot.GetComponent<GridBuilding>();
		
		// FillBuildingData receives the passive flag, the unique name and the Building data.
		tmpGridBuilding.FillBuildingData( is_passive_building, spawnedUniqueName, buildingData );
		
		if( is_passive_building == 0 )
		{
			_gridBuildings.Add( tmpGridBuilding );			
		}
		// Kept inactive while it is parented, positioned and depth-adjusted; it is switched on at
		// the end of this method.
		spawnBuildingSlot.SetActive(false);
		
		if( is_passive_building == 0 )
		{
			if( num_fields == 2 )
			{
				// Two-field example: slot x 3, y 2 gives 26 + 300 - 105 = 221 and -(205 + 116) =
				// -321; "pspp" gets 3 more on x.
				tmpPixelX = 26 + tmpSlotX * 100;
				
				if( spawnedUniqueName == "pspp" )
				{
					tmpPixelX += 3;
				}
				
				tmpPixelX -= 105; // adapt to non-existance of 01x01-file
				
				tmpPixelY =  - ( 205 + tmpSlotY * 58 );
			}
			else if( num_fields == 4 )
			{
				// Four-field example: slot x 2, y 1 gives 130 + 100 = 230 and -(205 + 58) - 58 =
				// -321.
				tmpPixelX = 130 + ( tmpSlotX - 1 ) * 100; 
				tmpPixelY = - ( 205 + tmpSlotY * 58 ) - 58;
			}
		}
		else
		{
			// Only x is set for passive buildings; y is set just by the one-field block below.
			tmpPixelX = 20 + tmpSlotX * 100; 
		}
		
		// Applies to any one-field building whether active or passive, and replaces the x and y
		// set above.
		if( num_fields == 1 )
		{
			tmpPixelX = 20 + tmpSlotX * 100; 
			tmpPixelY =  - ( 205 + tmpSlotY * 58 );
		}
			
		spawnBuildingSlot.name = spawnedUniqueName;
		
		if( is_passive_building == 1 )
		{
			// Records the passive name so ReplacePassiveBuildings can find this object again.
			_passives.Add( spawnBuildingSlot.name );
		}
		
		spawnBuildingSlot.transform.parent = buildingParent;
		if( is_passive_building == 1 )
		{
			spawnBuildingSlot.transform.localScale = new Vector3( 1f, 1f, 1f );
		}
		else
		{
			spawnBuildingSlot.transform.localScale = new Vector3( 1f, 1f, 1f );
		}
		
		/* handle the to allow building as Active 1 */
		ArrayList ownActiveDisplayed = new ArrayList(new string[] { "eta", "bmpp", "chp", "cm", "emb", "goc", "hpf", "hpp", "hvdcss", "nspp", "mct", "sgoc" } );
		
		string atlasName = string.Empty;
		
		if( ownActiveDisplayed.Contains( spawnedUniqueName ) )
		{
			atlasName = "Building_active_01";
		}
		else if(  ( spawnedUniqueName == "srdcc" ) || ( spawnedUniqueName == "ssgp" ) || ( buildingData.slot_class == "prestige" ) )
		{
			atlasName = "Building_active_02";
		}
		
		UISprite building_sprite = spawnBuildingSlot.transform.Find( "building_btn" ).Find( "building_sprite" ).GetComponent<UISprite>();
		
		if( atlasName != string.Empty )
		{
			// Loads the atlas prefab from Resources under "Atlas_Referenzen/".
			GameObject atlasPrefab = Resources.Load( "Atlas_Referenzen/" + atlasName ) as GameObject;
			building_sprite.atlas = atlasPrefab.GetComponent<UIAtlas>();	
		}
		
		spawnBuildingSlot.transform.localPosition = new Vector2( tmpPixelX, tmpPixelY );
		building_sprite.spriteName = buildingImageString;
		
		GameObject tmpBuilding = spawnBuildingSlot.transform.Find( "building_btn" ).gameObject;
		RENROFENButton buildingBtn = tmpBuilding.GetComponent<RENROFENButton>();		
		// The button takes the same name as its parent, so a building is reached by
		// Find(name).Find(name); ReplacePassiveBuildings looks up passive sprites this way.
		tmpBuilding.name = spawnedUniqueName;

		if( is_passive_building != 1 )
		{
			// The click opens an info window for this buildings_available_id; prestige buildings
			// and buildings in another city use the prestige variant.
			buildingBtn.pAdditionalData["building_id"] = buildingData.buildings_available_id.ToString();
			buildingBtn.SetLabelManually( "btn_building_info" );
			buildingBtn.SetMethodManually( "ToggleWindow" );
			if( ( buildingData.slot_class == "prestige" ) || ( !own_building ) )
			{
				buildingBtn.pAdditionalData["interface_to_toggle"] = "GUIWindow_building_info_prestige";
				// levelFlag is only assigned for active buildings; this block runs only
				// when is_passive_building is not 1, which keeps the reference set here.
				levelFlag.gameObject.SetActive( false );
			}
			else
			{
				buildingBtn.pAdditionalData["interface_to_toggle"] = "GUIWindow_building_info";
				levelFlag.gameObject.SetActive( true );
			}
			if( !own_building )
			{
				// Buildings in another city cannot be clicked.
				buildingBtn.ToggleBtnState( BtnState.DISABLED_COLLIDER );
			}
			else
			{
				buildingBtn.ToggleBtnState( BtnState.ENABLED_COLLIDER );
			}
		}
		
		GridBuilding tmpGridBuilding2 = spawnBuildingSlot.GetComponent<GridBuilding>();
		
		// Scheduled actions are handed to HandleBuildingState only in the own city.
		if(  ( scheduled_action != string.Empty ) && ( own_building ) )
		{
			tmpGridBuilding2.HandleBuildingState( string.Empty );
		}
		
		Transform buildingSnoozeIcon = spawnBuildingSlot.transform.Find( "snooze" );
		if( buildingSnoozeIcon != null )
		{
			// The snooze icon marks a building that is inactive and has no scheduled action.
			if( ( active == 0 ) && ( scheduled_action == string.Empty ) )
			{
				buildingSnoozeIcon.gameObject.SetActive( true );
			}
			else
			{
				buildingSnoozeIcon.gameObject.SetActive( false );
			}
		}
		
		if( spawnedUniqueName == "on-wp" )
		{
			// The onshore wind park shows the hpf object only if HandleHPF returns true.
			tmpGridBuilding2.hpf.SetActive( HandleHPF() );
			tmpGridBuilding2.HandleWP();
		}
		else if( spawnedUniqueName == "off-wp" )
		{
			tmpGridBuilding2.HandleWP();
		}
		
		int tmpDepthBuildingSprite = tmpGridBuilding2.building_image.GetComponent<UISprite>().depth;
		int tmpDepthSlot = 0;
		if( buildingData.slug == "pspp" )
		{
			// "pspp" sits five depth steps below its field id.
			tmpDepthSlot = buildingData.field_id - 5;
		}
		else
		{
			tmpDepthSlot = buildingData.field_id;
		}
		
		// AdjustDepth shifts every widget under the object by this offset, so the building sprite
		// ends at the slot depth: field 12 with sprite depth 3 shifts all by 9.
		int newDepthSpawnedSlot = tmpDepthSlot - tmpDepthBuildingSprite;
		
		NGUITools.AdjustDepth( spawnBuildingSlot, newDepthSpawnedSlot );
		
		spawnBuildingSlot.SetActive(true);
	}
			
	/// <summary>
	/// Finds a building in the global list whose public field named index prints as value, e.g.
	/// ("slug", "on-wp"). Without a break the last match wins; a missing field or no match returns
	/// null.
	/// </summary>
	public Building GetWorldBuilding( string index, string value )
	{
		Building returnValue = null;
		
		_dontDestroy.pBuildingList.ForEach( delegate( Building buildingData )
		{
			if( buildingData.GetType().GetField( index ) != null )
			{
				if( buildingData.GetType().GetField( index ).GetValue( buildingData ).ToString() == value )
				{
					returnValue = buildingData;
				}
			}
		});
		
		return returnValue;
	}
	
	public void ReplacePassiveBuildings( JToken building_data )
	{
		//candidates to be removed from the grid
		List<string> compareList = new List<string>( _passives );
		if( _buildingWrapper == null )
		{
			_buildingWrapper = gameObject.transform.Find("buildingWrapper");
		}
		
		// Before CreateGrid has set the slots nothing is added or bulldozed; the first load must
		// come from CreateGrid.
		if( _slots != null )
		{
			building_data.ForEach( delegate( JToken passive_building )
			{
				//one of ours?
				string user_building_id = passive_building.SelectToken("user_building_id").ToString();
				string image_path_string = passive_building.SelectToken("image_path").ToString();
				string buildingImageString = image_path_string.Substring( image_path_string.LastIndexOf("/") + 1 ).Replace(".png", string.Empty );
				string field_id = passive_building.SelectToken("field_id").ToString();
				Building createBase = new Building();
				
				//#01 check if our own building is found in passives string.. if yes ok!
				//otherwise create as a building with a crane animation
				if( _passives.Contains("civil_building_" + user_building_id ) )
				{
					// A known building is taken off the removal list and only gets its sprite name
					// updated.
					compareList.Remove("civil_building_" + user_building_id );
					//meaning the building already exists - we have to search it and parse the right image
					Transform passiveSlot = _buildingWrapper.Find("civil_building_" + user_building_id );
					if( passiveSlot != null )
					{
						Transform spawnedBuilding = passiveSlot.Find("civil_building_" + user_building_id );
						if( spawnedBuilding != null )
						{
							Transform buildingImage = spawnedBuilding.Find( "building_sprite" );
							//overwrite the siteName
							buildingImage.GetComponent<UISprite>().spriteName = buildingImageString;
						}
					}
				}
				else
				{
					//add as a building with a cranebehaviour
					GameObject spawnBuildingSlot = (GameObject)Instantiate( buildingPrefabPassive, new Vector2(0,0), Quaternion.identity );
					JToken tmpSlot = _slots.SelectToken( passive_building.SelectToken("field_id").ToString() );

					int tmpSlotX = (int)tmpSlot.SelectToken("x");
					int tmpSlotY = (int)tmpSlot.SelectToken("y");

					int tmpPixelX = 20 + tmpSlotX * 100; 
					int tmpPixelY = - ( 205 + tmpSlotY * 58 );

					spawnBuildingSlot.transform.parent = buildingParent;
					spawnBuildingSlot.transform.localScale = new Vector3( 1f, 1f, 1f );
					
					spawnBuildingSlot.transform.localPosition = new Vector2( tmpPixelX, tmpPixelY );
					spawnBuildingSlot.name = "civil_building_" + user_building_id;
					// Names the button like its parent so the Find(name).Find(name) lookup above
					// works on the next update.
					spawnBuildingSlot.transform.Find( "building_btn" ).name = spawnBuildingSlot.name;
					
					// store new element to act on it
					GridBuilding tmpGridBuilding = spawnBuildingSlot.GetComponent<GridBuilding>();
					
					//set the correct image
					// matching sprite needs to NOT shown immediatily :D becaus of the animation
					tmpGridBuilding.building_image.GetComponent<UISprite>().spriteName = buildingImageString;
					// The finished sprite is set but hidden while the crane animation and the
					// "01_construction_area" image are shown.
					tmpGridBuilding.building_image.gameObject.SetActive( false );
					//show the crane stuff
					tmpGridBuilding.building_scheduled_image.gameObject.SetActive( true );
					tmpGridBuilding.building_scheduled_image.transform.Find( "crane_animation" ).gameObject.SetActive( true );
					tmpGridBuilding.building_scheduled_image.transform.Find( "bulldoze_animation" ).gameObject.SetActive( false );
					
					tmpGridBuilding.building_scheduled_image.GetComponent<UISprite>().spriteName = "01_construction_area";
					
					createBase.user_buildings_id = int.Parse( user_building_id );
					createBase.buildings_available_id = int.Parse(passive_building["buildings_available_id"].ToString() );
					createBase.is_passive_building = 1;
					createBase.field_id = int.Parse(passive_building["field_id"].ToString() );
					// Unlike PlaceBuilding, the image paths here hold the bare sprite name rather
					// than the full path.
					createBase.initial_level.image_path = buildingImageString;
					createBase.current_level = new Level();
					createBase.current_level.image_path = buildingImageString;
					createBase.next_level = new Level();
					createBase.next_level.image_path = buildingImageString;
					createBase.slot_class = "passive";
					tmpGridBuilding.pBuilding = createBase;
					
					tmpGridBuilding.countdown.gameObject.SetActive( true );
					// Starts a countdown tagged "build" whose end time is GlobalTimestamp() + 10.
					tmpGridBuilding.countdown.GetComponent<Countdown>().StartCountdown( 10d, _dontDestroy.GlobalTimestamp() + 10d, "build", false, false, null );
					
					// Added to _passives but not to compareList, so the bulldoze pass below leaves
					// it alone.
					_passives.Add( spawnBuildingSlot.name );
					
					int tmpDepthBuildingSprite = tmpGridBuilding.building_image.GetComponent<UISprite>().depth;
					int tmpDepthSlot = int.Parse( field_id );
					// Same depth rule as in PlaceBuilding: the building sprite is moved to the
					// field id's depth.
					int newDepthSpawnedSlot = tmpDepthSlot - tmpDepthBuildingSprite;

					NGUITools.AdjustDepth( spawnBuildingSlot, newDepthSpawnedSlot );
				}
				
			} );
			
			GridBuilding tmpGridBuilding = null;
			//second lets check for all passive buildings wether they are remaining, if not trigger pull down sequence
			buildingParent.ForEach( delegate( Transform tmpBuilding )
			{
				// Only children whose names are still removal candidates are switched to the
				// bulldoze state.
				if( compareList.Contains( tmpBuilding.name ) )
				{
					//if it is not longer found within our new list of passive buildings we gotta let it bulldoze
					tmpGridBuilding = tmpBuilding.GetComponent<GridBuilding>();

					tmpGridBuilding.building_image.gameObject.SetActive( false );
					tmpGridBuilding.building_scheduled_image.gameObject.SetActive( true );
					tmpGridBuilding.building_scheduled_image.transform.Find( "crane_animation" ).gameObject.SetActive( false );
					tmpGridBuilding.building_scheduled_image.transform.Find( "bulldoze_animation" ).gameObject.SetActive( true );
					
					tmpGridBuilding.building_scheduled_image.GetComponent<UISprite>().spriteName = "01_destruction_area";
					
					tmpGridBuilding.countdown.gameObject.SetActive( true );
					// Starts a countdown tagged "bulldoze" ending at GlobalTimestamp() + 10, and
					// drops the name from _passives; the object stays under buildingParent here.
					tmpGridBuilding.countdown.GetComponent<Countdown>().StartCountdown( 10d, _dontDestroy.GlobalTimestamp() + 10d, "bulldoze", false, false, null );
					_passives.Remove( tmpBuilding.name );
				}
			} );
		}
	}
	
	public void ShowBuildableSlots( int building_id, Building buildingData )
	{
		// Each entry of the building's slots is a comma-separated list of field ids making up one
		// possible site.
		JToken tmpSlots = buildingData.slots as JArray;
		GameObject slot = null;
		/*
		 * 05.03.2013 - this relies on the order of the array
		 */
		tmpSlots.ForEach( delegate( JValue slotList )
		{
			string[] slotPossibilitiesArray = slotList.ToString().Split( new Char[]{','} );
			
			if( slotPossibilitiesArray.Length < 4 )
			{
				// Lists shorter than four are reversed so the first element becomes the anchor
				// field: "7,8" gives field 8, while "3,4,9,10" keeps field 3.
				Array.Reverse( slotPossibilitiesArray );
			}
			
			int slotIndex = int.Parse( slotPossibilitiesArray[0] );
			
			try
			{
				// Slot coordinates come from the world data here, not from the _slots table set by
				// CreateGrid.
				JToken tmpFields = _dontDestroy.pWorld.worldData["slots"] as JToken;
				JToken tmpSlot = tmpFields[slotIndex.ToString()];
				
				int slotX = int.Parse( tmpSlot.SelectToken("x").ToString() );
				int slotY = int.Parse( tmpSlot.SelectToken("y").ToString() );
				
				int tmpPixelX = 0;
				int tmpPixelY = 0;
				
				if( slotPossibilitiesArray.Length == 1 )
				{
					tmpPixelX = 20 + slotX * 100; 
					tmpPixelY =  - ( 205 + slotY * 58 );

					slot = (GameObject)Instantiate( slot_01, new Vector2(0,0), Quaternion.identity );
				}
				else if( slotPossibilitiesArray.Length == 2 )
				{
					// The two-field preview starts from 20, six less than the 26 PlaceBuilding
					// uses for a placed two-field building.
					tmpPixelX = 20 + slotX * 100;
					tmpPixelX -= 105; // adapt to non-existance of 01x01-file
					
					tmpPixelY =  - ( 205 + slotY * 58 );
					
					slot = (GameObject)Instantiate( slot_02, new Vector2(0,0), Quaternion.identity );
				}
				else if( slotPossibilitiesArray.Length == 4 )
				{
					tmpPixelX = 130 + ( slotX - 1 ) * 100;
					tmpPixelY =  - ( 205 + slotY * 58 ) - 58;
					
					slot = (GameObject)Instantiate( slot_04, new Vector2(0,0), Quaternion.identity );

				}
				
				// Name example: slug "chp" at field 8 gives "chp_slot_08"; field 12 gives
				// "chp_slot_012".
				slot.name = buildingData.slug + "_slot_0" + slotIndex;
				
				slot.transform.parent = buildingParent;
				slot.transform.localScale = new Vector3( 1f, 1f, 1f );
				
				slot.transform.localPosition = new Vector2( tmpPixelX, tmpPixelY );
				
				RENROFENButton tmpBuildingButton = slot.GetComponentInChildren<RENROFENButton>();
				tmpBuildingButton.pAdditionalData["building_id"] = buildingData.buildings_available_id.ToString();
				// The button carries the building type and the anchor field, so a click can tell
				// which building goes where.
				tmpBuildingButton.pAdditionalData["field_id"] = slotIndex.ToString();
				
				slot.transform.Find( "slot_inner" ).Find( "Button" ).gameObject.name = "slot" + "_" + slotIndex;
				
			}
			catch( Exception e)
			{
				// Errors are caught per entry, so one bad slot is logged and the remaining entries
				// are still drawn.
				Debug.LogError("Can't set slotgraphic - " + e.ToString() );
			}
		});
	}
	
	public bool HandleHPF()
	{
		// Goes through the user's technologies and is true if any "wind" entry qualifies and the
		// world's "on-wp" building is valid by now.
		JToken myTech = _dontDestroy.pWorld.worldData["userTechnology"] as JToken;
		
		double globalTime = _dontDestroy.GlobalTimestamp();
		
		bool hpf_state = false;
		
		myTech.ForEach( delegate( JToken techData )
		{
			if( techData["tech_tree"].ToString() == "wind" )
			{
				// Because && binds tighter than ||, this means level 9 already valid, or any level
				// above 9: level 9 with valid_from in the future fails, level 10 passes whatever
				// its valid_from.
				if( ( int.Parse( techData["level"].ToString() ) == 9 ) && ( double.Parse( techData["valid_from"].ToString() ) < globalTime ) || ( int.Parse( techData["level"].ToString() ) > 9 ) )
				{
					Building onshoreWindPark = GetWorldBuilding( "slug", "on-wp" );
					
					if( onshoreWindPark.valid_from <= globalTime )
					{
						hpf_state = true;
					}
				}
			}
		} );
		
		return hpf_state;
	}
}
