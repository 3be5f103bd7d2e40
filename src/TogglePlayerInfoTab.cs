/*
 * Tracks whether a player-info panel is slid open, judged by its position tween, and shows or
 * hides a linked top bar on request. Update sets isOpen from the tween every frame, so a flip made
 * by ToggleIsOpen lasts only until the next frame.
 */
using System;
using System.Linq;
using UnityEngine;
using Aperture;



public class TogglePlayerInfoTab : RENROFENBehaviour
{

    bool isOpen = false;

    TweenAlpha twAlpha = null;
    TweenPosition twPos = null;

    public GameObject topBar = null;

	protected void Start ()
    {
        try
        {
            twPos = gameObject.GetComponent<TweenPosition>();
        }catch(Exception)
        {
            Debug.LogError("can't find tweenposition.cs on: " + gameObject.name);
        }

        try
        {
            twAlpha = topBar.GetComponent<TweenAlpha>();
        }catch(Exception)
        {
            Debug.LogError("can't find tweenalpha.cs on TopBar");
        }
	}

    protected void Update()
    {
        // Open means the tween's current y is below its start y. This assumes Start found a
        // TweenPosition.
        if (twPos.value.y < twPos.from.y)
        {
            isOpen = true;
        }
        else
        {
            isOpen = false;
        } 
    }

    public void ToggleIsOpen()
    {
        isOpen = !isOpen;
    }

    public void HandleTopBar()
    {
        // Flips whatever active state the top bar currently has.
        topBar.SetActive(!topBar.activeSelf);
    }
}
