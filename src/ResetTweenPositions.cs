/*
 * On Awake, stops this object's TweenPosition and resets it to its start; if the component is
 * missing, the resulting exception is logged instead.
 */
using UnityEngine; 
using System; 
 
public class ResetTweenPositions : RENROFENBehaviour 
{ 
	// Use this for initialization 
	protected void Awake()  
    { 
        try 
        { 
            TweenPosition tp = gameObject.GetComponent<TweenPosition>(); 
            tp.enabled = false; 
            tp.ResetToBeginning(); 
        } 
        catch (Exception e) 
        { 
            Debug.LogError("Hast Du Rindvieh dieses Script auf etwas gezogen, was kein TweenPosition.cs besitzt? " + e); 
        } 
    } 
} 
