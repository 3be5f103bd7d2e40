/*
 * Flips this object's active state each time ToggleActive is called.
 */
using UnityEngine;

public class ToggleUIElements : RENROFENBehaviour 
{
	public void ToggleActive() 
	{		
		gameObject.SetActive(!gameObject.activeSelf);
	}

}
