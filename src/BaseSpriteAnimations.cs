using UnityEngine;
using System;

public class BaseSpriteAnimations : RENROFENBehaviour {

	protected double _time;
	
	protected GameObject _go;

	protected RENROFENAudioClips _renrofenAudClps;

	protected AudioSource _aSrc;
	

	// time to wait before starting anims 
	public float intervalMulti = 1.0f;
	public float maxSpawnTimer = 30.0f; // value in seconds

	/// <summary>
	/// Delay factor for the next spawn. The wait is maxSpawnTimer times this, so 30 * 0.1 = 3
	/// seconds by default.
	/// </summary>
	protected float _rndMulti = 0.1f;	
	
	// Use this for initialization
	protected void Awake () {

		try {
			_renrofenAudClps = RENROFENBehaviour._dontDestroy.pSoundHandler;
		}
		catch (Exception e) {
			Debug.LogError ("Could not find the SoundHandler! " + e.ToString ());
		}
	}	
}
