/*
 * Platform plumbing. Device asks Android through JNI whether the display's natural orientation is
 * landscape and maps the answer to a tablet or phone scene. PlatformHandler runs that detection,
 * swaps in a seasonal map atlas and loads the chosen scene. RENROFENEvent dispatches named calls
 * by reflection to EventTable methods, and InputHandler returns only fixed values.
 */
using UnityEngine;
using System;
using Aperture;

/// <summary>
/// Every query reports no input, and TouchDrag always outputs the zero vector.
/// </summary>
public class InputHandler
{
	private Vector2 _inputDirection = Vector2.zero;
	
	private void UpdateInput()
	{
	}
	
	public bool TouchTap() //Obsolete TouchMidTimeDown
	{
		return false;
	}
	
	public bool TouchDrag(out Vector2 vec) //Obsolete MouseDrag
	{
		vec = _inputDirection;
		return false;
	}
}

public class Device
{	
	private Devices 	_deviceType;
	private Scenes		_sceneType;

	public Devices pDeviceType{get{return _deviceType;} set{_deviceType=value;}}
	public Scenes pSceneType{get{return _sceneType;} set{_sceneType=value;}}
	
	public void CalcDeviceType()
	{

		pDeviceType = GetDeviceDefaultOrientation_android();
	

		// Only a phone result selects the phone scene; any other device value falls back to the
		// tablet scene.
		if( pDeviceType == Devices.PHONE_RETINA )
		{
			pSceneType = Scenes.SCENE_PHONE;
		} else {
			pSceneType = Scenes.SCENE_TABLET;
		}

		Debug.Log(pDeviceType);
		Debug.Log(pSceneType);
	}


	// for android we need Java here because there seems to currently(?) exist no 
	// effective way to detect the device type like iOS... -.-

	// checks display device and rotation values on android
	public Devices GetDeviceDefaultOrientation_android()
	{
		// These mirror Android's Surface rotation constants and Configuration orientation
		// constants, which getRotation and the orientation field return.
		int ROTATION_0 = 0;
		int ROTATION_90 = 1;
		int ROTATION_180 = 2;
		int ROTATION_270 = 3;

		int ORIENTATION_PORTRAIT = 1;
		int ORIENTATION_LANDSCAPE = 2;

		// get interface to display / configuration
		AndroidJavaObject windowService = null;
		AndroidJavaObject config = null;

		using (AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		using (AndroidJavaObject activity = unityClass.GetStatic<AndroidJavaObject>("currentActivity"))
	    {
	            windowService = activity.Call<AndroidJavaObject>( "getSystemService", "window" );
	            config = activity.Call<AndroidJavaObject>( "getResources" ).Call<AndroidJavaObject>( "getConfiguration" );
	    }

		
		int screenOrientation = windowService.Call<AndroidJavaObject>( "getDefaultDisplay" ).Call<int>( "getRotation" );
		int screenLayout = config.Get<int>( "orientation" );
		
		// Rotation 0 or 180 with a landscape configuration, or 90 or 270 with a portrait one,
		// means the natural orientation is landscape, which is taken as a tablet. Example: a phone
		// held upright reports rotation 0 and portrait, so it falls through to PHONE_RETINA.
		if ( ( screenOrientation == ROTATION_0 || screenOrientation == ROTATION_180 ) && 
			 screenLayout == ORIENTATION_LANDSCAPE )
		{
			return Devices.TABLET_RETINA;

		} 
		else if ( ( screenOrientation == ROTATION_90 || screenOrientation == ROTATION_270 ) && 
				  screenLayout == ORIENTATION_PORTRAIT ) {

			return Devices.TABLET_RETINA;
		}
		return Devices.PHONE_RETINA;
			
	}
}

public class PlatformHandler
{
	public UIAtlas ReplacementAtlas;

	private Device _device = new Device();
	public Device pDevice{get{return _device;}set{_device=value;}}

	private string _map_type = string.Empty;
	public string pMap_type{get{return _map_type;}set{_map_type=value;}}

	public void InitDevice(DontDestroyOnLoad _ddol)
	{
		_device.CalcDeviceType();
		HandleReferences(_ddol);
	}

	public void HandleReferences(DontDestroyOnLoad _ddol)
	{
		// Each loaded asset is cast to a GameObject carrying a UIAtlas, and only atlases that
		// already have a replacement are considered.
		object[] list = Resources.LoadAll("Atlas_Referenzen");

		DateTime today = DateTime.Now;

		// goes both through tablet and retina images
		AotSafe.ForEach(list, delegate(object tmpAtlas) {
			
			GameObject tmpPlattformSpritesFolder = tmpAtlas as GameObject;
				
			UIAtlas tmpAtlas_own = tmpPlattformSpritesFolder.GetComponent<UIAtlas>();
			UIAtlas tmpAtlas_replacement = tmpPlattformSpritesFolder.GetComponent<UIAtlas>().replacement;
			UIAtlas tmpMapAtlas = null;
			
			if(tmpAtlas_own != null && tmpAtlas_replacement != null)
			{	
				String tmpAtlasName = tmpAtlas_replacement.name;
				// Drops everything from the last underscore on, so a replacement named A_B is
				// matched as A.
				tmpAtlasName = tmpAtlasName.Substring(0,tmpAtlasName.LastIndexOf("_"));
			
				if( tmpAtlasName.ToLower().IndexOf("map") > -1 ){
				
					int month = today.Month;
					int day = today.Day;
					
					// Winter runs from 6 December through 27 February: 15 January picks
					// Map_winter, while 5 December or 28 February picks Map. The unused map atlas
					// on the DontDestroyOnLoad object is nulled, and _map_type records the choice.
					if( ( month == 12 && day >= 6 ) || month == 1 ||
						( month == 2 && day < 28 ) )
					{
						tmpAtlasName = "Map_winter";
						_map_type = tmpAtlasName;
						tmpMapAtlas = _ddol.MapWinter;
						_ddol.Map = null;
					} else {
						tmpAtlasName = "Map";
						_map_type = tmpAtlasName;
						tmpMapAtlas = _ddol.Map;
						_ddol.MapWinter = null;
					}
					
					// Compares the full replacement name, not the trimmed one, with the chosen
					// name, and repoints the referencing atlas only when they differ.
					if(tmpAtlas_replacement.name != tmpAtlasName)
					{
						tmpAtlas_own.replacement = tmpMapAtlas;	
					}
				}		
			}
		});

	}
	
	public void LoadScene()
	{
		// Scene names match the enum names; any other scene type loads nothing.
		switch( pDevice.pSceneType )
		{
		case Scenes.SCENE_TABLET:
			Application.LoadLevel("SCENE_TABLET");
			break;
			
		case Scenes.SCENE_PHONE:
			Application.LoadLevel("SCENE_PHONE");
			break;
		}
	}
}

public class RENROFENEvent
{
	public 	RENROFENButton 	btnSender			= null;
	private EventTable 	_eTable;
	
	public string 		eventID 			= string.Empty;
	public string 		receiver 			= string.Empty;


	public RENROFENEvent(EventTable eT)
	{
		_eTable = eT;
	}

	public EventTable pETable{get{return _eTable;}set{_eTable=value;}}

	public void InterpretBtn(string methodName, RENROFENButton button, params object[]o)
	{	
		// Each dispatcher looks up a public EventTable method by name and invokes it on _eTable. A
		// missing method is only logged.
		Type clsType 	= typeof(EventTable);
		System.Reflection.MethodInfo mi = clsType.GetMethod(methodName);
		
		if(mi != null)
		{
			// Because the extras are a params array, a call without them passes an empty array
			// rather than null, so the two-argument form is used unless null is passed explicitly.
			try
			{
				// The array of extra arguments is passed as one parameter, so the target needs
				// (RENROFENButton, object[]) or just the button.
				if(o == null)
					mi.Invoke(_eTable, new object[]{button});
				else
					mi.Invoke(_eTable, new object[]{button, o});
			}
			catch(System.Exception ex)
			{
				Debug.LogError("Can't evoke Method " + methodName + " - " + ex.ToString());
			}
		}
		else Debug.LogError("Method >" + methodName + "< doesn't exist.");
	}
	
	public void RootEvent(string methodName, string eventData, params object[]o)
	{
		Type clsType 	= typeof(EventTable);
		System.Reflection.MethodInfo mi = clsType.GetMethod(methodName);
		
		if(mi != null)
		{
			try
			{
				// When extras are present, they follow eventData as one array argument; otherwise
				// the target receives eventData alone.
				if(o == null || o.Length == 0)
					mi.Invoke(_eTable, new object[]{eventData});
				else
					mi.Invoke(_eTable, new object[]{eventData, o});
			}
			catch(Exception ex)
			{
				Debug.LogError("Can't evoke Method " + methodName + " with given Parameters - " + ex.ToString());
			}
		}
		else Debug.LogError("Method >" + methodName + "<doesn't exist.");
	}

	public void FireEvent(string methodName, params object[]o)
	{
		System.Type clsType 	= typeof(EventTable);
		System.Reflection.MethodInfo mi = clsType.GetMethod(methodName);
		
		if(mi != null)
		{
			// The target must take a single parameter: it gets null when no extras are given and
			// the whole extras array otherwise. No handler surrounds this invoke, so a failure
			// propagates to the caller.
			if(o.Length == 0) // Invoke doesn't work with a null object
			{
				mi.Invoke(_eTable, new object[]{null});
			}
			else mi.Invoke(_eTable, new object[]{o});
		}
		else
			Debug.LogError("Method >" + methodName + "<doesn't exist.");
	}

	public void Then(string methodName, System.Collections.Generic.Dictionary<int, string> eventData, params object[]o){
		
		System.Type clsType 	= typeof(EventTable);
		System.Reflection.MethodInfo mi = clsType.GetMethod(methodName);
		
		if(mi != null)
		{
			try
			{
				if(o.Length == 0)
					mi.Invoke(_eTable, new object[]{eventData});
				else
					mi.Invoke(_eTable, new object[]{eventData, o});
			}
			catch(System.Exception ex)
			{
				Debug.LogError("Can't evoke Method " + methodName + " with given Parameters - " + ex.ToString());
			}
		}
		else
			Debug.LogError("Method >" + methodName + "<doesn't exist.");
	}
}

public class SplashEvent : RENROFENBehaviour
{
	// triggered by spawning pixelsun effect, load Scene afterwards
	public void LoadScene()
	{
		try
		{
			Application.LoadLevel(1);
		}
		catch(Exception e)
		{
			Debug.LogError("Scene could not be loaded! " + e.ToString() );
		}
	}
}
