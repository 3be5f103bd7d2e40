using UnityEngine;
using System;

public class KiteAnimation : RENROFENBehaviour
{
	
	private GameObject[] _kites;

	private bool kiteAnimIsPlaying;

	protected void Awake()
	{
		try
		{
			_kites = GameObject.FindGameObjectsWithTag("Kite");
			// The kites found are active, so they count as shown until Update hides them.
			kiteAnimIsPlaying = _kites.Length > 0;

		}
		catch(Exception e)
		{
			Debug.LogError("Could not find any GameObjects with the Tag 'Kite'! " +  e.ToString() );
		}
	}

	protected void Start()
	{
		// randomize sprite on Start to prevent equal sprites from flying around the scene
		for (int i = 0; i < _kites.Length; i++) {
			UISprite tmpSprite = _kites[i].GetComponent<UISprite>();
			// The index covers every sprite in the atlas, so the atlas is expected to hold only
			// kite frames.
			int tmpRndNumber = UnityEngine.Random.Range( 0, tmpSprite.atlas.GetListOfSprites().size );

			// name is based on frames, they are not 0000-01-00 but numbers between 0000-00-00 and 0000-00-99
			// 0-9 and > 10 need different amount of leading zeros...
			if( tmpRndNumber <= 9) {
				// Pads to four digits: 7 gives "0007" and 42 gives "0042". An index of 100 or more
				// would give five digits.
				tmpSprite.spriteName = "Drachenfliegen_RET_000" + tmpRndNumber;
				
			} else if ( tmpRndNumber >= 10 ) {
				tmpSprite.spriteName = "Drachenfliegen_RET_00" + tmpRndNumber;
			}
		}
	}

	protected void Update()
	{
		// Kites are shown only while there is wind, and the flag limits SetActive calls to changes
		// in state.
		if( _dontDestroy.pWorld.pCurrentWeather.wind > 0f )
		{
			if( kiteAnimIsPlaying == false )
				ToggleAnimation(true);
		}
		else
		{
			if( kiteAnimIsPlaying == true )				
				ToggleAnimation(false);
		}
			
	} 

	private void ToggleAnimation( bool visible )
	{
		for (int i = 0; i < _kites.Length; i++) {
			_kites[i].SetActive(visible);
			// The flag is set inside the loop, so it stays false when there are no kites.
			kiteAnimIsPlaying = visible;
		}
	}

}
