using UnityEngine;
using System;
	
public class Clouds : BaseSpriteAnimations
{

	public Transform[] _startPoints;
	public Transform[] _endPoints;
	
	public GameObject prefab; // Cloud.prefab, holding cloud prefabs with UISprite attached...

	public float 		timeToCross = 1f; // how long should it take for the cloud to travel from A to B

	private Weather _weather;
	private float _windSpeed = 1f;

	protected void Start()
	{
		// set the initial cloud spawn to a shortly after starting the game
		_time = Time.time - maxSpawnTimer * UnityEngine.Random.Range( 0.1f, intervalMulti );

		try
		{
			_weather = _dontDestroy.pWorld.pCurrentWeather;
		}
		catch(Exception e)
		{
			Debug.LogError("Could not find weather.wind " + e.ToString() );
		}
	}
	
	protected void Update()
	{
		// The next spawn comes after maxSpawnTimer times a random factor between 0.1 and
		// intervalMulti.
		if( _time + (maxSpawnTimer * _rndMulti) <= Time.time ) {
			MoveClouds();
			_time = Time.time;
			_rndMulti = UnityEngine.Random.Range( 0.1f, intervalMulti);
		}
	}
	
	private void MoveClouds()
	{
		// get a random start and endpoint to spawn and die an invisible death.
		float tmpSpawnPointY = UnityEngine.Random.Range( _startPoints[0].localPosition.y, _startPoints[1].localPosition.y );
		float tmpEndPointY = UnityEngine.Random.Range( _endPoints[0].localPosition.y, _endPoints[1].localPosition.y );
		
		_go = Instantiate(prefab, new Vector3(_startPoints[0].localPosition.x, tmpSpawnPointY, _startPoints[0].localPosition.z), Quaternion.identity) as GameObject;
		_go.transform.parent = gameObject.transform;
		NGUITools.AdjustDepth(_go, 140);
	
		// Example: wind 50 gives a speed of 1.5, so the cloud crosses in two thirds of
		// timeToCross.
		_windSpeed = 1 + _weather.wind * 0.01f;

		TweenPosition tp 	= _go.GetComponent<TweenPosition>();
		tp.from				= new Vector3(_startPoints[0].localPosition.x, tmpSpawnPointY, -10f);
		tp.to				= new Vector3(_endPoints[0].localPosition.x, tmpEndPointY, -10f);
		tp.duration			= timeToCross / _windSpeed; // determine new speed for clouds
		tp.PlayForward();
		DestroyCloud(_go, tp.duration );
	}
	
	private void DestroyCloud(GameObject go, float time )
	{
		// Destroyed one second after the tween ends, so the cloud can finish its path before
		// removal.
		Destroy(go, time + 1f);
	}	
}
