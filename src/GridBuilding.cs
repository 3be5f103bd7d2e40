using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Represents a grid building slot
/// </summary>
public class GridBuilding : GUIDependent {

	/// <summary>
	/// The animation wrapper that will be displayed if a building has no scheduled_action. Same pattern like the pseudo graphics used
	/// for additional indicators the level_flag. Make sure the custom animations are added the same way to each slot in a building
	/// specific manner (see examples)
	/// </summary>
	public GameObject customAnimationWrapper;

	/// <summary>
	/// Allows the player to see how long it will take to build a building or wait until a building shut down or turned on.
	/// </summary>
	public Countdown countdown;
	/// <summary>
	/// The building image.
	/// </summary>
	public GameObject building_image;
	/// <summary>
	/// The building scheduled image.
	/// </summary>
	public GameObject building_scheduled_image;
	/// <summary>
	/// The crane animation.
	/// </summary>
	GameObject crane_animation;
	/// <summary>
	/// The bulldoze animation.
	/// </summary>
	GameObject bulldoze_animation;
	/// <summary>
	/// The building sprite used by nuclear power plants, windparks and the biomass plant to
	/// visually display additional graphics on top of the default one.
	/// 
	/// </summary>
	public GameObject buildingSprite;

	public GameObject hpf;
	
	/// <summary>
	/// The building which is heled by this GridBuilding
	/// </summary>
	private Building _building;
	public Building pBuilding {
		get { return _building; }
		set { _building = value; }
	}

	/// <summary>
	/// The current weather stored as a dictonary, so that we don't have
	/// to poll the weather periodically (could lead into performance issues?)
	/// </summary>
	private Dictionary<string, float> _currentWeather = new Dictionary<string, float>();
	private Dictionary<string, float> pCurrentWeather {
		get { return _currentWeather; }
		set { _currentWeather = value; }
	}

	/// <summary>
	/// Awake this instance.
	/// </summary>
	public void Awake() {
		// In the phone scene the level flag is shrunk to 30 and its label font set to 20.
		if (RENROFENBehaviour._dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE) {
			Transform flag = transform.Find("level_flag");
			if (flag != null) {
				flag.GetComponent<UISprite> ().width = flag.GetComponent<UISprite> ().height = 30;
				UILabel flagLabel = flag.Find ("lvl_lbl").GetComponent<UILabel> ();
				flagLabel.fontSize = 20;
			}

		}

	}
	
	/// <summary>
	/// Initializes the building with grid_buildings table data and building (model) data
	/// </summary>
	/// <param name="data">
	/// The representation of a grid_buildings entry.
	/// </param>
	public void FillBuildingData(int is_passive_building, string slug, Building data) {
		_building = data;
		// Passive buildings get a generic tooltip and skip the weather graphics.
		if (_building.is_passive_building == 0) {
			transform.Find ("building_btn").GetComponent<Tooltip> ().pTooltipText = _building.title;
			HandleAdditionalGraphics();
		} else {
			transform.Find ("building_btn").GetComponent<Tooltip> ().pTooltipText = "gui_title_civil_building";
		}
	}

	/// <summary>
	/// Handles the additional graphics (change be weather)
	/// </summary>
	/// <param name="slot_at_update">If set to <c>true</c> slot_at_update.</param>
	public void HandleAdditionalGraphics(bool slot_at_update = false) {
		_currentWeather["wind"] = RENROFENBehaviour._dontDestroy.pWorld.pCurrentWeather.wind;
		_currentWeather["weater"] = RENROFENBehaviour._dontDestroy.pWorld.pCurrentWeather.weather;
		_currentWeather["sun"] = RENROFENBehaviour._dontDestroy.pWorld.pCurrentWeather.sun;

		//Rotate normal flags for basic buildings
		Transform flag_srdcc = transform.Find("flag_srdcc");
		Transform flag_sgoc = transform.Find("flag_sgoc");
		Transform hppP = transform.Find("hpp_water");
		Transform hvdcWire = transform.Find("hvdcss_wire");

		if (flag_srdcc != null) {
			flag_srdcc.gameObject.SetActive(false);
		}
		
		if (flag_sgoc != null) {
			flag_sgoc.gameObject.SetActive(false);
		}

		if(hppP != null) {
			hppP.gameObject.SetActive(false);
		}
		if(hvdcWire != null) {
			hvdcWire.gameObject.SetActive(false);
		}

		if(hppP != null && _building.slug == "hpp") {
			// During a build only the slot-update path shows the water and wire parts. Otherwise
			// they stay hidden until construction ends.
			if(slot_at_update ||
			   (!slot_at_update && _building.scheduled_action != "build")) {
				hppP.gameObject.SetActive(true);
			}
		}
		
		if(hvdcWire != null && _building.slug == "hvdcss") {
			if(slot_at_update ||
			   (!slot_at_update && _building.scheduled_action != "build")) {
				hvdcWire.gameObject.SetActive(true);
			}
		}
		
		
		HandleWindEffects(slot_at_update);
		
		Transform snoozing = transform.Find ("snooze");
		
		if(snoozing != null) {
			// The snooze sign marks a building that is switched off with nothing pending.
			if(_building.active == 0 && _building.scheduled_action == String.Empty) {
				snoozing.gameObject.SetActive(true);
			} else {
				snoozing.gameObject.SetActive(false);
			}
		}
		
		if(customAnimationWrapper != null) {
			if(_building.scheduled_action == String.Empty) {
				customAnimationWrapper.SetActive(true);
				// All custom animations are hidden first, so only the one matching the slug is
				// visible.
				if(customAnimationWrapper.transform.Find(_building.slug) != null) {
					Aperture.AotSafe.ForEach(customAnimationWrapper.transform, delegate(Transform tmpAnimation) {
						tmpAnimation.gameObject.SetActive(false);
					});
					
					customAnimationWrapper.transform.Find(_building.slug).gameObject.SetActive(true);
				} else {
					customAnimationWrapper.SetActive(false);
				}
			} else {
				customAnimationWrapper.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Periodically checks for weather based effects. Wind based animations rotate continuously,
	/// so this isn't limited to buildings rotating with the wind. The wind effects are only
	/// refreshed when the wind has changed since the last check.
	/// </summary>
	public void UpdateByWeather() {
		// The first call always refreshes, because the key may not exist before
		// HandleAdditionalGraphics has run.
		if (!_currentWeather.ContainsKey("wind") || 
		    _currentWeather ["wind"] != RENROFENBehaviour._dontDestroy.pWorld.pCurrentWeather.wind) {
			_currentWeather["wind"] = RENROFENBehaviour._dontDestroy.pWorld.pCurrentWeather.wind;
			HandleWindEffects(false);
		}
	}

	/// <summary>
	/// Handles wind effects for specified buildings.
	/// </summary>
	/// <param name="slot_at_update">If set to <c>true</c> slot_at_update.</param>
	private void HandleWindEffects(bool slot_at_update = false) {
		List<string> buildingsWithWindAnimations = new List<string>();
		buildingsWithWindAnimations.Add("cfspp");
		buildingsWithWindAnimations.Add("ccgpp");
		buildingsWithWindAnimations.Add("chp");
		buildingsWithWindAnimations.Add("on-wp");
		buildingsWithWindAnimations.Add("off-wp");
		buildingsWithWindAnimations.Add("nspp");
		buildingsWithWindAnimations.Add("bmpp");
		
		if(buildingsWithWindAnimations.Contains(_building.slug)) {
			
			Transform windFlag = transform.Find("flag_" + _building.slug);
			
			if(windFlag != null) {
				if(slot_at_update ||
				   (!slot_at_update && _building.scheduled_action != "build")) {
					windFlag.gameObject.SetActive(true);
					
					UISpriteAnimation flagAnimation = windFlag.GetComponent<UISpriteAnimation>();
					
					// Only exact wind values 0, 25, 50 and 75 or values of 100 and above change
					// the speed. Any other value keeps the previous framesPerSecond.
					if(_currentWeather["wind"] == 0f) {
						flagAnimation.framesPerSecond = 7;
					} else if (_currentWeather["wind"] == 25f) {
						flagAnimation.framesPerSecond = 10;
					} else if (_currentWeather["wind"] == 50f) {
						flagAnimation.framesPerSecond = 13;
					} else if (_currentWeather["wind"] == 75f) {
						flagAnimation.framesPerSecond = 17;
					} else if (_currentWeather["wind"] >= 100f) {
						flagAnimation.framesPerSecond = 20;
					}
				}
			}
			
			
			Transform smokes = base.transform.Find("smoke");
			
			if(smokes != null) {
				Transform smoke = smokes.Find("smoke_" + _building.slug);
				
				Aperture.AotSafe.ForEach(smokes, delegate(Transform tmpSmoke) {
					tmpSmoke.gameObject.SetActive(false);
				});
				
				
				String spriteName = string.Empty;

				if(_building.slug == "cfspp") {
					if(RENROFENBehaviour._dontDestroy.pWorld.pCurrentWeather.wind > 0) {
						// cfspp switches to a separate wind smoke object when there is any wind.
						// If that child is missing, no smoke is shown.
						smoke = smokes.Find("smoke_" + _building.slug + "_wind");
					}
				}
				
				if (smoke != null && _building.active == 1) {
					if(slot_at_update ||
					   (!slot_at_update && _building.scheduled_action == String.Empty)) {
						smoke.gameObject.SetActive(true);
						
						spriteName = _building.slug + "_1_";
						
						// Each level probes whether its steam sprite exists, so the highest level
						// with a sprite wins. Setting spriteName here is only a lookup, and the
						// real prefix is applied to the animation below.
						for (int i = 1; i <= _building.level; i++) {
							if(RENROFENBehaviour._dontDestroy.pWorld.pCurrentWeather.wind == 0) {
								smoke.GetComponent<UISprite>().spriteName = _building.slug + "_" + i + "_steam_nowind_1";
								if(smoke.GetComponent<UISprite>().GetAtlasSprite() != null) {
									spriteName = _building.slug + "_" + i + "_steam_nowind_";
								}
							} else {
								smoke.GetComponent<UISprite>().spriteName = _building.slug + "_" + i + "_steam_wind_1";
								if(smoke.GetComponent<UISprite>().GetAtlasSprite() != null) {
									spriteName = _building.slug + "_" + i + "_steam_wind_";
								}
							}
						}
					}
					
					// This runs even when the action branch was skipped, resetting namePrefix to
					// empty.
					smoke.GetComponent<UISpriteAnimation>().namePrefix = spriteName;
				}
			}
			
			//special handling for on-wp & off-wp
			if(_building.slug == "on-wp" || _building.slug == "off-wp" ) {
				HandleWP();
			}
			
		} else {
			
			Transform smokes = transform.Find("smoke");
			
			if(smokes != null) {
				Aperture.AotSafe.ForEach(smokes, delegate(Transform tmpSmoke) {
					tmpSmoke.gameObject.SetActive(false);
				});
			}
		}
	}
	
	/// <summary>
	/// Handles the state of a building (active, under construction, shut down) and initializes the countdown.
	/// </summary>
	/// <param name="action">Action.</param>
	public void HandleBuildingState(String action = "") {

		String _scheduled_action = _building.scheduled_action;
		String slug = _building.slug;
		int num_fields = _building.num_fields;
		double currTimestamp = RENROFENBehaviour._dontDestroy.GlobalTimestamp();
		double valid_from = _building.valid_from;
		// build_time is parsed as minutes and converted to whole seconds. For example, "1.5" gives
		// 90. A non-numeric string throws here before any visual state changes.
		double animTime = Math.Round (double.Parse (_building.current_level.build_time, System.Globalization.CultureInfo.InvariantCulture) * 60);
		int bulldoze_time = 0;		
		
		//handle nspp special case
		if(slug != "nspp" || (slug == "nspp" && _building.level >= 6)) {
			bulldoze_time = 10;
		}

		//if the building is about to be shut down or turned on
		//sync the action with the scheduled_action saved in the local .db
		//and fetch the remaining time by subtracting the curr time from valid_from
		//based on the last_updated
		double shutdown_time = 0;
		
		if(action == "start" || action == "stop") {
			shutdown_time = double.Parse (_building.shutdown_time);
			if(action == "start" && _scheduled_action == "stop" ||
			   action == "stop" && _scheduled_action == "start") {
				// When switching direction mid-countdown, the time already waited is credited
				// back. For example, a shutdown_time of 600 with valid_from 200 seconds away gives
				// 600 - 200 = 400 seconds for the reversed action.
				shutdown_time -= _building.valid_from - currTimestamp;
			}
			// valid_from and scheduled_action are rewritten on the model here, so later reads of
			// _building see the new action and deadline.
			_building.valid_from = RENROFENBehaviour._dontDestroy.GlobalTimestamp() + shutdown_time;
			_building.scheduled_action = action;
			_scheduled_action = action;
			valid_from = _building.valid_from;
		}
		
		String construction = string.Empty;
		String upgrade = string.Empty;
		String destruction = string.Empty;

		if(action != string.Empty) {
			_scheduled_action = action;
		}
		
		// The countdown is shown only while a scheduled action still has time left. Expired
		// actions fall through the switch below without a countdown.
		if (_scheduled_action != String.Empty && valid_from > currTimestamp) {
			countdown.gameObject.SetActive (true);
		}
		
		//only assign cranes to construction area for the "main building slots" (0,1,2,3)
		if (building_scheduled_image.transform.Find("crane_animation") != null) {
			crane_animation = building_scheduled_image.transform.Find("crane_animation").gameObject;
			// Crane positions are set before the switch. The build case can still override the
			// position for ccgpp.
			if (num_fields == 2) {
				//for the second building-slot move the crane animation a little to the left
				crane_animation.transform.localPosition = new Vector2(-74f, 77f);
			} else if (num_fields == 1 && _scheduled_action == "upgrade"){
				crane_animation.transform.localPosition = new Vector2(-18f, 121f);
			}
		}
		
		if (building_scheduled_image.transform.Find("bulldoze_animation") != null) {
			bulldoze_animation = building_scheduled_image.transform.Find("bulldoze_animation").gameObject;
		}
		
		if (crane_animation != null) {
			crane_animation.SetActive(false);
		}
		
		if (bulldoze_animation != null) {
			bulldoze_animation.SetActive(false);
		}
		
		switch (_scheduled_action) {
			case "build":
				if (valid_from > currTimestamp) {
					if (_building.BuildingInfoSchema != null) {
						if (_building.BuildingInfoSchema["construction"] != null) {
							construction = _building.BuildingInfoSchema["construction"].ToString();
						} else {
							construction = "01_construction_area";
						}
					} else {
						construction = "01_construction_area";
					}
					
					if (construction != String.Empty && construction != "none") {
						building_image.SetActive (false);
						building_scheduled_image.SetActive (true);
						try
						{
							building_scheduled_image.GetComponent<UISprite>().spriteName = construction;
						}
						catch (Exception ex) 
						{
							Debug.LogError("Can't find graphic '" + construction + "' - " + ex.ToString());
						}
						
						// cspp and pvpp activate the crane even when num_fields exceeds 2, when their
						// slot has one.
						if (crane_animation != null && (num_fields <= 2 && !RENROFENBehaviour._dontDestroy.pWorld.buildingsWithoutCranes.Contains(slug) || (slug == "cspp" || slug == "pvpp"))) {
							crane_animation.SetActive(true);
							if (slug == "ccgpp") {
								crane_animation.transform.localPosition = new Vector2(-54f, 56.6f);
							}
							if(bulldoze_animation != null)
								bulldoze_animation.SetActive(false);
						}
						
					} else if (construction == String.Empty) {
						building_image.SetActive(true);
						building_scheduled_image.SetActive(false);
					}
					
					countdown.gameObject.SetActive (true);
					countdown.GetComponent<Countdown>().StartCountdown(animTime, valid_from, "build", true, true);
				}
				break;
			case "upgrade":
				if (valid_from > currTimestamp) {
					// As in build and bulldoze, a missing BuildingInfoSchema is allowed; it leaves
					// upgrade empty.
					if (_building.BuildingInfoSchema != null && _building.BuildingInfoSchema["upgrade"] != null) {
						upgrade = _building.BuildingInfoSchema["upgrade"].ToString();
					}
					
					// pspp keeps its base image visible during an upgrade and always shows the
					// scheduled image, even when the upgrade graphic is empty or "none".
					if (upgrade != String.Empty && upgrade != "none" || slug == "pspp") {
						
						if (slug != "pspp") {
							building_image.SetActive (false);
						}
						building_scheduled_image.SetActive (true);
						
						try
						{
							building_scheduled_image.GetComponent<UISprite>().spriteName = upgrade;
						}
						catch (Exception ex) 
						{
							Debug.LogError("Can't find graphic '" + upgrade + "' - " + ex.ToString());
						}
						
						if (crane_animation != null && !RENROFENBehaviour._dontDestroy.pWorld.buildingsWithoutCranes.Contains(slug)) {
							crane_animation.SetActive(true);
							if(bulldoze_animation != null)
								bulldoze_animation.SetActive(false);
						}
					} else if (upgrade == String.Empty) {
						building_image.SetActive(true);
						building_scheduled_image.SetActive(false);
					}
					
					countdown.gameObject.SetActive (true);
					countdown.GetComponent<Countdown>().StartCountdown(animTime, valid_from, "upgrade", true, true);
				}
				break;
			case "bulldoze":
				if (valid_from > currTimestamp) {
					if (_building.BuildingInfoSchema != null) {
						if (_building.BuildingInfoSchema["destruction"] != null) {
							destruction = _building.BuildingInfoSchema["destruction"].ToString();
						} else {
							destruction = "01_destruction_area";
						}
					} else {
						destruction = "01_destruction_area";
					}
					
					if (destruction != String.Empty && destruction != "none") {
						building_scheduled_image.SetActive (true);
						// pspp, pvpp and cspp keep their own image during bulldozing. They get
						// neither the destruction sprite nor the bulldozer.
						if (_building.slug != "pspp" && _building.slug != "pvpp" && _building.slug != "cspp") {
							building_image.SetActive (false);
							try
							{
								building_scheduled_image.GetComponent<UISprite>().spriteName = destruction;
							}
							catch (Exception ex) 
							{
								Debug.LogError("Can't find graphic '" + destruction + "' - " + ex.ToString());
							}

							if (bulldoze_animation != null && num_fields <= 2 && !RENROFENBehaviour._dontDestroy.pWorld.buildingsWithoutCranes.Contains(slug)) {
								bulldoze_animation.SetActive (true);
								if(crane_animation != null)
									crane_animation.SetActive (false);
							}
						}			
					}
					else if (destruction == String.Empty) {
						building_image.SetActive(true);
						building_scheduled_image.SetActive(false);
					}

					// This requires a child named exactly after the slug with an RENROFENButton, and a
					// level_flag child. A missing one throws.
					RENROFENButton _button = gameObject.transform.Find(slug).GetComponent<RENROFENButton>();
					_button.ToggleBtnState(BtnState.INACTIVE);
					
					gameObject.transform.Find("level_flag").gameObject.SetActive(false);
					_building.scheduled_action = "bulldoze";
					
					countdown.gameObject.SetActive(true);
					countdown.GetComponent<Countdown>().StartCountdown(bulldoze_time, valid_from, "bulldoze", true, true);
				}
				break;
			case "start":
			case "stop":
				if (valid_from > currTimestamp) {
					// The countdown is stopped and hidden before restarting, so a running build or
					// upgrade countdown does not overlap the start/stop one.
					countdown.gameObject.SetActive(false);
					countdown.StopCountdown();
					countdown.gameObject.SetActive(true);
					countdown.GetComponent<Countdown>().StartCountdown(shutdown_time, valid_from, _scheduled_action, true, true);
				}
				break;
		}
		
		if (_building.slug == "on-wp" || _building.slug == "off-wp" ) {
			HandleWP();
		}
		
		// The building image's depth is used as the reference for the whole slot. For example,
		// field_id 7 with current depth 3 shifts every widget by +4. pspp is offset 5 lower.
		int currentDepth = base.gameObject.GetComponent<GridBuilding>().building_image.GetComponent<UISprite>().depth;
		int referenceDepth = 0;
		
		if (_building.slug == "pspp") {
			referenceDepth = _building.field_id - 5;
		} else {
			referenceDepth = _building.field_id;
		}
		
		int depthNecessaryToAdjust = referenceDepth - currentDepth;
		
		// Depth is adjusted before HandleAdditionalGraphics so the effects toggled there sit at
		// the slot's final depth.
		NGUITools.AdjustDepth (base.gameObject, depthNecessaryToAdjust);
		//Graphic related stuff based on weather etc
		HandleAdditionalGraphics();
		//Because we set the new bottombar properties in the response...
		//Now changed to update them locally instead of the full response    
		RENROFENBehaviour._dontDestroy.pGUIIndependent.HandleBottomBar ();

		RENROFENBehaviour._dontDestroy.pInitGame.GetMyLastUpdated();
	}
	
	/// <summary>
	/// Handle the WP specific tasks concerning animations.
	/// </summary>
	public void HandleWP() {
		// The level is clamped to 16 and zero-padded for the sprite name. For example, level 3
		// gives "on-wp_03_ani_bg", and level 20 gives "_16_".
		int wpLevel = _building.level <= 16 ? _building.level : 16;
		String wpString = wpLevel < 10 ? "0" + wpLevel : wpLevel.ToString();
		
		buildingSprite.GetComponent<UISprite>().spriteName = _building.slug + "_" + wpString + "_ani_bg";
		
		Aperture.AotSafe.ForEach(buildingSprite.transform, delegate(Transform tmpLevelGO) {
			// Each child of buildingSprite must be named with a six-character prefix followed by
			// its level number. Otherwise int.Parse throws.
			int levelOfGO = int.Parse(tmpLevelGO.name.Substring(6));
			tmpLevelGO.gameObject.SetActive(true);
			
			UISpriteAnimation spriteAnimation = tmpLevelGO.GetComponent<UISpriteAnimation>();
			
			if(levelOfGO <= _building.level) {
				//if any of the conditions
				//- building has no power
				//- wind is > 100 (storm)
				//- wind is 0 (no animation?)
				//then do not animate
				if(_building.active == 0 ||
				   RENROFENBehaviour._dontDestroy.pWorld.pCurrentWeather.wind > 100 ||
				   RENROFENBehaviour._dontDestroy.pWorld.pCurrentWeather.wind == 0) {
					spriteAnimation.enabled = false;
				} else {
					spriteAnimation.enabled = true;
					// Range(1, 17) yields 1 to 16, so the start frame is 0 to 15. Turbines
					// therefore spin out of phase.
					int randomStart = UnityEngine.Random.Range(1, 17);
					spriteAnimation.namePrefix = "ani_";
					spriteAnimation.ResetToFrame(randomStart - 1);
				}
				
			} else {
				spriteAnimation.enabled = false;
				tmpLevelGO.gameObject.SetActive(false);
			}
		});
	}
	
	/// <summary>
	/// Updates the slot with the given action.
	/// </summary>
	public void UpdateSlot(string action) {
		
		switch (action) {
			case "build":
				countdown.gameObject.SetActive(false);
				building_scheduled_image.SetActive(false);
				building_image.SetActive(true);
				
				_building.valid_from = RENROFENBehaviour._dontDestroy.GlobalTimestamp();
				_building.scheduled_action = string.Empty;
				_building.active = 1;
				// The level is incremented after the build completes, so a freshly built building
				// goes from 0 to 1 if it started at 0.
				_building.level++;
				_building.next_level = null;
				building_image.GetComponent<UISprite> ().spriteName = _building.initial_level.image_path;
				
				RENROFENBehaviour._dontDestroy.pGUIIndependent.SetCreditsLimit();
				if (RENROFENBehaviour._dontDestroy.pUser.pTutorial_active) {
					StartCoroutine(RENROFENBehaviour._dontDestroy.pInitGame.GetQuestAfterOneSecond());
				}
				break;
			case "upgrade":
				countdown.gameObject.SetActive(false);
				building_scheduled_image.SetActive(false);
				building_image.SetActive(true);
				// next_level must be loaded before an upgrade completes. It is consumed here, and
				// the following level is fetched through the server call below.
				building_image.GetComponent<UISprite> ().spriteName = _building.next_level.image_path;
				_building.valid_from = RENROFENBehaviour._dontDestroy.GlobalTimestamp();
				_building.scheduled_action = string.Empty;
				_building.active = 1;
				_building.level++;
				_building.current_level = _building.next_level;
				_building.next_level = null;
				transform.Find("level_flag").GetComponentInChildren<UILabel>().text = _building.level.ToString();
				RENROFENBehaviour._connection.RegisterCall("/building/get_level", "POST", "UpdateNextLevelBuildingData", new Dictionary<string, string> {
					{ "id", _building.buildings_available_id.ToString() },
					{ "level", (_building.level+1).ToString() }
				}, null, string.Empty, _building);
				
				if (RENROFENBehaviour._dontDestroy.pUser.pTutorial_active) {
					StartCoroutine(RENROFENBehaviour._dontDestroy.pInitGame.GetQuestAfterOneSecond());
				}
				break;
			case "cancel":
				if (_building.scheduled_action == "build") {
					// Cancelling a build removes the whole slot, and it is also removed from the
					// grid list so it is not iterated later. Cancelling an upgrade only restores
					// the current level's image.
					_building.ResetBuilding();
					Destroy (gameObject);
					RENROFENBehaviour._dontDestroy.pGrid.pGridBuildings.Remove(this);
					RENROFENBehaviour._dontDestroy.pGUIIndependent.SetCreditsLimit();
				} else if (_building.scheduled_action == "upgrade") {
					countdown.gameObject.SetActive(false);
					countdown.StopCountdown();
					building_scheduled_image.SetActive(false);
					building_image.SetActive(true);
					building_image.GetComponent<UISprite>().spriteName = _building.current_level.image_path;
				}
				if (RENROFENBehaviour._dontDestroy.pUser.pTutorial_active) {
					StartCoroutine(RENROFENBehaviour._dontDestroy.pInitGame.GetQuestAfterOneSecond());
				}
				break;
			case "start":
			case "stop":
				countdown.gameObject.SetActive(false);
				countdown.StopCountdown();
				_building.scheduled_action = string.Empty;
				if (action == "stop") {
					_building.active = 0;
				} else {
					_building.active = 1;
				}
				HandleAdditionalGraphics();
				
				if (_building.slug == "on-wp" || _building.slug == "off-wp" ) {
					HandleWP();
				}
				break;
			case "bulldoze":
				
				// Civil building slots are destroyed without resetting the model or the credits
				// limit.
				if(gameObject.name.IndexOf("civil_building_") < 0 ) {
					_building.ResetBuilding();
					RENROFENBehaviour._dontDestroy.pGUIIndependent.SetCreditsLimit();
				}
				
				Destroy (gameObject);
				
				RENROFENBehaviour._dontDestroy.pGrid.pGridBuildings.Remove(this);
				
				if (RENROFENBehaviour._dontDestroy.pUser.pTutorial_active) {
					StartCoroutine(RENROFENBehaviour._dontDestroy.pInitGame.GetQuestAfterOneSecond());
				}
				break;
			case "maintain":
				break;
			case "fasten":
				// Finishing an action early reuses the normal completion path for build or
				// upgrade. Other scheduled actions are ignored.
				if (_building.scheduled_action == "build") {
					UpdateSlot("build");
				} else if (_building.scheduled_action == "upgrade") {
					UpdateSlot("upgrade");
				}
				break;
		}
		
		//handle both other states as well
		if(gameObject.name.IndexOf("civil_building_") < 0 ) {
			_building.scheduled_action = string.Empty;
			
			if (_building.slug == "on-wp" || _building.slug == "off-wp" ) {
				HandleWP();
			}
			//Graphic related stuff based on weather etc
			HandleAdditionalGraphics(true);

			//Because we set the new bottombar properties in the response...
			//Now changed to update them locally instead of the full response            
			RENROFENBehaviour._dontDestroy.pInitGame.GetMyLastUpdated();
			RENROFENBehaviour._dontDestroy.pGUIIndependent.HandleBottomBar ();
		}
		
		if (_building.is_passive_building == 0) {
			//set or reset coal or gas ui
			if (_building.input_type == "gas" || _building.input_type == "coal" || _building.output_unit == "gas" || _building.output_unit == "coal") {
				RENROFENBehaviour._dontDestroy.pEventTable.SetCoalGasUI();
			}
		}
		
		if (RENROFENBehaviour._dontDestroy.pUser.pTutorial_active) {
			RENROFENBehaviour._dontDestroy.pTutHandler.HandleArrows();
		}
	}
}
