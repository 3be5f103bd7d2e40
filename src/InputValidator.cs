/*
 * Forwards this object's input value to the tutorial handler once per second while the tutorial
 * quest is at sequence 1 and the quest window is visible. Start loads the tutorial data and starts
 * polling, and the poll cancels itself for good as soon as any condition for going on fails.
 */
using UnityEngine;
using Newtonsoft.Json.Linq; 
 
public class InputValidator : RENROFENBehaviour 
{
    private UIInput _input;
    private JToken _questData = JToken.Parse("false"); 
 
	// Use this for initialization 
	protected void Start()  
    { 
        JToken userQuest = _dontDestroy.pWorld.worldData["userQuest"] as JToken;
        _questData = userQuest["tutorial"];
        _input = gameObject.GetComponent<UIInput>();
        InvokeRepeating("HandleTutorialInput", 1, 1);
	}

    public void HandleTutorialInput()
    {
        if(gameObject != null && _questData != null && _questData.ToString().ToLower() != "false" && gameObject.activeInHierarchy)
        {
            if (_questData["sequence_id"].ToString() == "1")
            {
                if(_dontDestroy.pGUIDependent.IsWindowVisible("GUIWindow_quest"))
                    _dontDestroy.pTutHandler.HandleOnInput(gameObject, _input.value);
            }
            else
                CancelInvoke("HandleTutorialInput");
        }
        else
        {
            CancelInvoke("HandleTutorialInput");
        }
    }
}
