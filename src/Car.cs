using UnityEngine;
using System;
using System.Collections.Generic;
using Aperture;


/// <summary>
/// Car holds an array of GOs with the tag 'WayPoint'.
/// All starting positions are determined in CarWaypoints.cs beforehand.
/// Each GO holds a field with possible next WayPoints.
/// At the launch of the Car, next possible WPs are backtrakced and determined
/// For all following WPs, forbidden WP prohibits a possible U-Turn
/// </summary>
public class Car : RENROFENBehaviour
{
	/// <summary>
	/// Holds the TweenPosition that moves the car between waypoints; assigned in SetWaypoints, so
	/// Update and every move method need SetWaypoints to run first.
	/// </summary>
	private TweenPosition _tp; public TweenPosition tp {get{return _tp;} protected set{_tp=value;}}
	
	private List<CarWayPoints> 	_wayPoints = new List<CarWayPoints>();

	/// <summary>
	/// Waypoint the current tween starts from; null until FirstCarMovement runs, which keeps Update
	/// from enabling the tween early.
	/// </summary>
	private Waypoint			_lastWayPoint;
	private Waypoint 			_targetWayPoint;
	/// <summary>
	/// Previous waypoint, which GetNextWayPoint refuses to pick as the next target so the car does
	/// not turn straight back.
	/// </summary>
	private Waypoint			_forbiddenWayPoint;
	
	// _gos = Array of GameObjects with all waypoints available
	private GameObject[]		_gos; 	public GameObject[] 	pGos{get{return _gos;}set{_gos=value;}}
	
	/// <summary>
	/// Base tween duration in seconds; CalcSpeed lengthens it by one percent per unit of distance.
	/// </summary>
	public float 				timeForDistance = 10f;

	private UISprite 			_uiSprite;

	public string 				suffix = string.Empty;

	// setting all the possible waypoints the car is allowed to drive to
	public void SetWaypoints( GameObject[] waypoints ){
		_gos = waypoints;
		
		// invoking the CarWayPoints class onto each GO
		try
		{
			// Adds one entry per waypoint object; an object without CarWayPoints adds null, and
			// FirstCarMovement fails if it draws that entry.
			AotSafe.ForEach( _gos, delegate( GameObject go ) {
				_wayPoints.Add(go.GetComponent<CarWayPoints>() );
			});

		}
		catch(Exception e)
		{
			Debug.LogError("Trying to get al CarWayPoint.cs but failed" +  e.ToString() );
		}
		
		try
		{
			_tp = gameObject.GetComponent<TweenPosition>();
		}
		catch(Exception e)
		{
			Debug.LogError("Is there a TweenPosition.cs attached to the Car? " +  e.ToString() );
		}
		
		try
		{
			_uiSprite = gameObject.GetComponent<UISprite>();
		}
		catch(Exception e)
		{
			Debug.LogError("is there a UISprite attached to the Car? " +  e.ToString() );
		}
	}

	public void StartCar()
	{
		try
		{
			FirstCarMovement();
		}
		catch(Exception e)
		{
			Debug.LogError( e.ToString() );
		}
	}

	// toggle TweenPosition.cs enabled when waypoints for the car are set
	protected void Update()
	{
		if( _tp.enabled == false && _lastWayPoint != null && _targetWayPoint != null )
			_tp.enabled = true;
	}
		

	// sets up the initial position and its targetWaypoint to move towards
	public void FirstCarMovement()
	{
		// Random.Range with int arguments excludes the upper bound, so this always picks a valid
		// index while the list is non-empty.
		int tmpRndWP = UnityEngine.Random.Range(0,_wayPoints.Count);
		List<Waypoint> wp = _wayPoints[tmpRndWP].pNextWayPoints;
		int tmpRndNextWP = UnityEngine.Random.Range(0,wp.Count);
		// The start point is a neighbour of a random waypoint, so the car spawns on a waypoint
		// that has at least one incoming road.
		_lastWayPoint = wp[tmpRndNextWP];

		CarWayPoints cwp = _lastWayPoint.target.GetComponent<CarWayPoints>();
		_targetWayPoint = GetFirstTargetWayPoint(cwp);

		gameObject.transform.position 	= _lastWayPoint.target.position;
		gameObject.transform.rotation 	= Quaternion.identity;

		// The tween is switched off while from, to and duration are set, then switched back on.
		_tp.enabled = false;

		SetDirectionState(_targetWayPoint);

		_tp.from = _lastWayPoint.target.localPosition + CalcOffSet(_targetWayPoint);
		_tp.to = _targetWayPoint.target.localPosition + CalcOffSet(_targetWayPoint);
		_tp.duration = CalcSpeed( _tp.from, _tp.to );

		_tp.enabled = true;
		_tp.ResetToBeginning();
	}
	
	// sets up last > target WPs so the car can move
	private void MoveCar()
	{
		// sets a new waypoint and current next WayPoint as forbidden to prohibit a U-Turn
		_forbiddenWayPoint= _lastWayPoint;
		_lastWayPoint = _targetWayPoint;

		// set new target waypoint into the possible branches
		CarWayPoints cwp 	= _lastWayPoint.target.GetComponent<CarWayPoints>();
		_targetWayPoint 	= GetNextWayPoint(cwp);
		SetDirectionState(_targetWayPoint);

		_tp.enabled 	= true;
		_tp.from 		= _lastWayPoint.target.localPosition + CalcOffSet(_targetWayPoint);
		_tp.to 			= _targetWayPoint.target.localPosition + CalcOffSet(_targetWayPoint);

		_tp.ResetToBeginning();
		// Duration is set after ResetToBeginning here but before it in FirstCarMovement; both set
		// it before PlayForward.
		_tp.duration = CalcSpeed( _tp.from, _tp.to );

		_tp.PlayForward();
	}

	// sets the very first target waypoint for the car.
	private Waypoint GetFirstTargetWayPoint( CarWayPoints cwp )
	{
		int tmpRndNextWP 	= UnityEngine.Random.Range(0,cwp.pNextWayPoints.Count);		
		return cwp.pNextWayPoints[tmpRndNextWP];
	}
	
	// returns new target WayPoint from the current target WayPoint
	private Waypoint GetNextWayPoint( CarWayPoints cwp )
	{
		int tmpRndNextWP	= UnityEngine.Random.Range(0,cwp.pNextWayPoints.Count);

		// Loops until it draws a target other than the forbidden one. A waypoint whose only
		// neighbour is the forbidden one never leaves this loop, so every waypoint needs a second
		// exit.
		while( cwp.pNextWayPoints[tmpRndNextWP].target == _forbiddenWayPoint.target )
			tmpRndNextWP	= UnityEngine.Random.Range(0,cwp.pNextWayPoints.Count);

		return cwp.pNextWayPoints[tmpRndNextWP];
	}

	private float CalcSpeed( Vector3 lhs, Vector3 rhs )
	{
		Vector3 direction	= rhs - lhs;
		// Example: a distance of 200 units gives 1 + 2 = 3, so with timeForDistance 10 the tween
		// runs for 30 seconds.
		float distanceFactor	= 1 + (direction.magnitude * 0.01f);
		return timeForDistance * distanceFactor;
	}

	private void SetDirectionState( Waypoint wp )
	{	
		// Sprite name is the direction plus the colour suffix, for example "Car_left_red", so the
		// atlas needs a sprite for each combination.
		_uiSprite.spriteName = wp.direction + suffix;
	}

	// adjust position of car sprite for each waypoint
	private Vector3 CalcOffSet( Waypoint wp )
	{		
		// The offset depends on the direction of the target, which keeps cars on one side of the
		// road; the same offset goes on both ends of a leg.
		switch( wp.direction )
		{
		case "Car_bottom":
			return new Vector3( 2.5f, 2.5f, 0f );
		case "Car_left":
			return new Vector3( 2.5f, 2.5f, 0f );
		case "Car_top":
			return new Vector3( 2.5f, -2.5f, 0f );
		case "Car_right":
			return new Vector3( 2.5f, -2.5f, 0f );
		default:
			return new Vector3( 0f, 0f, 0f );
		}
	}

	// triggering from the VoidInEvent.cs onTween event
	// trigger when _targetWayPoint.target != CarWayPoints != null
	public void DestinationReached()
	{
		// Expected to be called when the tween finishes; MoveCar uses the current target as the
		// start of the next leg.
		if( _targetWayPoint != null )
		{
			MoveCar();
		}

		else if( _lastWayPoint.target != null && _lastWayPoint.target.GetComponent<CarWayPoints>() != null )
		{
			CarWayPoints cwp = _lastWayPoint.target.GetComponent<CarWayPoints>();
			_targetWayPoint = GetNextWayPoint( cwp );
			MoveCar();
		}
	}
}
