/*
 * Periodically replays a one-shot sprite animation on a randomly chosen object tagged "Angler",
 * and picks a fresh random factor for the next gap after each replay.
 */
using UnityEngine;
using System;

public class Angler : BaseSpriteAnimations
{
    private GameObject[] _anglers;
    private UISpriteAnimation _uiSprAnim;

	// Use this for initialization
	protected new void Start () {
		
		// The first deadline lies in the future: with maxSpawnTimer 30 and a factor of 0.5, that
		// is 15 s here, plus 3 s in Update from the initial _rndMulti of 0.1.
		_time = Time.time + (maxSpawnTimer * UnityEngine.Random.Range(0.1f, intervalMulti));
        try
        {
            _anglers = GameObject.FindGameObjectsWithTag("Angler");                                    
        }
        catch (System.Exception e)
        {
            Debug.LogError("Either there are no Anglers in the Scene or the Tag 'Angler' on the Anglers is missing " + e.ToString());
        }
	}

	// Update is called once per frame
	protected new void Update () {

		if (_time + (maxSpawnTimer * _rndMulti) <= Time.time) {
			SpawnAngler();
			_rndMulti = UnityEngine.Random.Range(0.1f, intervalMulti);
			_time = Time.time;
		}			
	}

	private void SpawnAngler ()
	{
		
		// The integer overload of Random.Range excludes its upper bound, so any tagged object can
		// be picked.
		int rndIndex = UnityEngine.Random.Range (0, _anglers.Length);			

        GameObject angler = _anglers[rndIndex];
		_uiSprAnim = angler.GetComponent<UISpriteAnimation>();

		_uiSprAnim.enabled = true;
		_uiSprAnim.loop = false;	
		_uiSprAnim.framesPerSecond = 10;			
		_uiSprAnim.ResetToBeginning();
	}
}
