using UnityEngine;
using System.Collections;

public class Whale : BaseSpriteAnimations
{
	private UISpriteAnimation _uiSprAnim;
	private TweenPosition _tp;

	private BoxCollider _col;

	public int speedValue = 10;

	protected void Start()
	{
		// spriteanim is attached on FindChild
		try
		{
			_go = gameObject.transform.FindChild("Whale_Animation").gameObject;
		}
		catch(System.Exception e)
		{
			print("Stupid Whale, it seems to be lost again " + e.ToString() );
		}
		
		// needs the UISpriteAnimation.cs, attached to the _go 
		try
		{
			_uiSprAnim = _go.GetComponent<UISpriteAnimation>();
		}
		catch(System.Exception e)
		{
			Debug.LogError("UISpriteAnimation.cs on the Whale is missing " + e.ToString() );
		}

		// needs an AudioSource attached to the _go
		try
		{
			_aSrc = _go.GetComponent<AudioSource>();
			_aSrc.clip = _renrofenAudClps.whaleSpawn;
		}
		catch( System.Exception e)
		{
			Debug.LogError(  "Could not find PlaySound on given GO: >" + _go.name + "< "  + e.ToString() );
		}

		// needs a BoxCollider on the current GameObject
		try
		{
			_col = gameObject.GetComponent<BoxCollider>();
		}
		catch(System.Exception e)
		{
			Debug.LogError("There is no Boxcollider attached! " + e.ToString() );
		}

		// needs the TweenPosition.cs on the _go
		try
		{
			_tp = _go.GetComponent<TweenPosition>();
			_tp.enabled = false;
		}
		catch(System.Exception e)
		{
			Debug.LogError("There is no TweenPosition attached! " + e.ToString() );
		}
		// The whale stays hidden until it is tapped.
		_go.SetActive(false);
	}


	public void PlayWhaleAnimation()
	{
		// The collider is off while the animation plays so that more taps cannot start it again.
		_col.enabled = false;
		_go.SetActive(true);
		StartCoroutine( SpawnWhale() );
	}

	private IEnumerator SpawnWhale()
	{
		// Spawns where the last NGUI raycast hit, which is the tap on this collider.
		Vector3 touchPosition 	= UICamera.lastHit.point;		
		Vector3 spawnPos 		= new Vector3( touchPosition.x, touchPosition.y, 0 );

		_go.transform.position	= spawnPos;

		// let the whale dance!!!
		_uiSprAnim.ResetToBeginning();
		_aSrc.clip = _renrofenAudClps.whaleSpawn;
		_aSrc.PlayOneShot(_aSrc.clip);

		MoveWhale();


		// wait until the total time of frame animation is over, based on frames and framespersecond
		yield return new WaitForSeconds( (float)_uiSprAnim.frames / (float)_uiSprAnim.framesPerSecond );

		// when the wait is over ~(0.333 / FPS) deactivate the whale
		_tp.enabled = false;
		_go.SetActive(false);
		// Turning the collider back on makes the whale ready for the next tap.
		_col.enabled = true;
	}

	private void MoveWhale()
	{
		_tp.enabled 			= true;
		Vector3 tmpLocalPos 	= _go.transform.localPosition;
		_tp.from				= tmpLocalPos;
		Vector3 tmpModVec		= new Vector3(-3f, -1f, 0f);
		// Example: with speedValue 10 the whale moves by (-30, -10) from where it was tapped.
		_tp.to					= tmpLocalPos + ( tmpModVec * speedValue);		
		// only needed for hover -> Play()
		_tp.ResetToBeginning();
		// duration is based on FPS, and the given frames in the Sprite.
		// 26 Frames/ 20 FPS =~ 1.33 s
		_tp.duration 			= (float)_uiSprAnim.frames / (float)_uiSprAnim.framesPerSecond;
		_tp.PlayForward();
	}
}
