/*
 * Loads GUI window prefabs and help pages from Resources on request, instantiates them and hands
 * them on for display. currently_loading lets one load run at a time, and a request made while it
 * is set is dropped, not queued. Window prefabs come from a device-specific folder chosen in
 * Start. Finished windows are stored by name in InitGame's pGuis and then shown through the event
 * table.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;
using System.Collections;

public class WindowCacher : RENROFENBehaviour
{
    private bool currently_loading = false;
    private string device_suffix = string.Empty;

    /// <summary>
    /// Start appends the phone or tablet subfolder; other scene types keep this base folder.
    /// </summary>
    private string assetPath = "GUIWindows/";

    void Start()
    {
        // Called with no name, so it only unloads unused assets and waits for the cache. It runs
        // before the paths below are set, but it does not use them.
        StartCoroutine(DownloadAndCacheHelp());

        if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_PHONE)
        {
            device_suffix = "_phone";
            assetPath = assetPath + "phone_specific/";
        }
        else if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET)
        {
            device_suffix = string.Empty;
            assetPath = assetPath + "tablet_specific/";
        }
    }

    public void LoadBundles()
    {
    }

    public void LoadWindowAsset(RENROFENButton triggerButton, string assetName)
    {
        // Empty names are ignored. DownloadAndCache clears the flag at the end on every path.
        if(assetName != string.Empty && !currently_loading)
        {
            currently_loading = true;
            StartCoroutine(DownloadAndCache(triggerButton, assetName));
        }
    }

    public void LoadHelpAsset(string assetName)
    {
        if(assetName != string.Empty && !currently_loading)
        {
            currently_loading = true;
            StartCoroutine(DownloadAndCacheHelp(assetName));
        }
    }
   
    IEnumerator DownloadAndCache(RENROFENButton triggerButton = null, string assetName = "")
    {
        GUIDependent mainGUI = _dontDestroy.pGUIDependent;

        // wait until it's ready
        while (!Caching.ready)
        {
            yield return null;
        }

        // A name with no prefab skips to the end, which clears the flag without showing anything.
        if(assetName != string.Empty && Resources.Load(assetPath + assetName) != null)
        {
            // Spawned at x -10000, away from view, and deactivated before it is shown.
            GameObject window = Instantiate(Resources.Load(assetPath + assetName), new Vector3(-10000f, 0, 0), Quaternion.identity) as GameObject;
            string parentName = "Anchor_Center";


            // The anchor comes from GUIPosition when it lists this window, otherwise
            // Anchor_Center.
            if(mainGUI.GUIPosition.ContainsKey(assetName))
            {
                parentName = mainGUI.GUIPosition[assetName]["anchor"].ToString();
            }

            window.name = assetName;
            window.transform.parent = mainGUI.AnchorWrapper.transform.Find(parentName);
            window.transform.localScale = new Vector3 (1f, 1f, 1f);

            if(_dontDestroy.pPlattform.pDevice.pSceneType == Scenes.SCENE_TABLET)
            {
                if(assetName == "GUIWindow_building_bulldoze" || assetName == "GUIWindow_building_cancel")
                {
                    window.transform.localScale = new Vector3 (0.5f, 0.5f, 1f);
                }
            }
            window.SetActive (false);

            // A second load of the same name still shows the new copy, but pGuis keeps the first
            // one.
            if(!_dontDestroy.pInitGame.pGuis.ContainsKey(assetName))
            {
                _dontDestroy.pInitGame.pGuis.Add(assetName, window);
            }

            yield return new WaitForSeconds(0.5f);

            currently_loading = false;
            EventTable eT = _dontDestroy.pEventTable;

            // Unity's null check also catches a window destroyed during the wait.
            if(window != null)
            {
                if(window.name == "GUIWindow_daily_login")
                {
                    eT.GUIWindow_daily_login(window);    
                }
                else
                {
                    eT.ShowGUIWindow(triggerButton, window);
                }
            }
        }
        currently_loading = false;
    }

    IEnumerator DownloadAndCacheHelp(string assetName = "")
    {
        Resources.UnloadUnusedAssets();

        // wait until it's ready
        while (!Caching.ready)
        {
            yield return null;
        }

        if(assetName != string.Empty)
        {
            string helpAssetPath = "GUIWindows/HelpPrefabs_phone/";
            // Any device other than phone reads the tablet help prefabs.
            if(device_suffix == string.Empty)
            {
                helpAssetPath = "GUIWindows/HelpPrefabs_tablet/";
            }

            GameObject loadedAsset = Resources.Load(helpAssetPath + assetName) as GameObject;
            if(loadedAsset != null)
            {
                GameObject helpItem = (GameObject)Instantiate(loadedAsset);
                // The created help item is handed on only while the help window is visible.
                // Otherwise it is destroyed again.
                if(_dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_help"))
                {
                    Help window = _dontDestroy.pInitGame.pGuis["GUIWindow_help"].GetComponent<Help>();
                    window.OutputContentPrefab(helpItem, assetName);
                }
                else
                {
                    Destroy(helpItem);
                }
            }
            currently_loading = false;
        }
    }
}
