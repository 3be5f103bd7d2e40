/*
 * Plays a non-looping deer sprite animation once after a random delay, and again whenever
 * ScareDeer is called while the animation is idle or disabled. The animation component sits on the
 * child named Deer_Animation and starts out disabled.
 */
using UnityEngine;
using System;

public class Deer : BaseSpriteAnimations
{
	private UISpriteAnimation _uiSprAnim;

	protected void Start()
	{
		// Schedules the automatic trigger in the future, and Update adds maxSpawnTimer × _rndMulti
		// on top before it fires.
		_time = Time.time + ( maxSpawnTimer * 2f * UnityEngine.Random.Range( 0.75f, intervalMulti) );
		
		// FindChild because the SpriteAnimation.cs is attached to the Child
		try
		{
			_go = gameObject.transform.FindChild("Deer_Animation").gameObject;
		}
		catch(Exception e)
		{
			Debug.Log("Stupid Deer, it seems to be lost again " + e.ToString() );
		}
	
		try
		{
			_uiSprAnim = _go.GetComponent<UISpriteAnimation>();
			_uiSprAnim.enabled = false;
		}
		catch(Exception e)
		{
			Debug.LogError("UISpriteAnimation.cs on the Deer is missing " + e.ToString() );
		}
	}

	protected void Update()
	{
		// After the one automatic trigger, _time becomes infinity, so this condition can never
		// hold again.
		if( _time + (maxSpawnTimer * _rndMulti) <= Time.time ) {
			if( _uiSprAnim.isPlaying == false || _uiSprAnim.enabled == false ) {
				ScareDeer();
				_rndMulti = UnityEngine.Random.Range( 1f, intervalMulti);
				
				// breaking the Deer

				_time = Mathf.Infinity;				
			}
		}
	}

		
	public void ScareDeer()
	{		
		if (_uiSprAnim.isPlaying == false || _uiSprAnim.enabled == false ) {
			// if deer existent, play animation
			AnimateAndPlaySound();
		}
	}
		
	public void AnimateAndPlaySound()
	{
		_uiSprAnim.enabled = true;
		_uiSprAnim.namePrefix = "hirsch_";
		_uiSprAnim.loop = false;
		_uiSprAnim.framesPerSecond = 10;
		_uiSprAnim.ResetToBeginning();
	}
}
