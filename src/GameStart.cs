using UnityEngine;
using Newtonsoft.Json.Linq;

/// <summary>
/// Extension of the "RENROFENGui" class. Handles the GUI for "GameStart" scene.
/// </summary>
public class GameStart : RENROFENGui
{
    // Called when the server has completed the loading of a language file.
    public void LoadingLangFileCompleted()
    {
        // Hide the loading label and load the next scene
        GameObject.Find("loading_lbl").SetActive(false);
        // Loads scene index 1 asynchronously, so this handler returns before the scene is ready.
        Application.LoadLevelAsync(1);
    }
}
