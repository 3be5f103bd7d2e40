/*
 * Builds the road graph for cars. A Waypoint pairs a neighbouring node's transform with a
 * direction name, and Car uses that name both as the stem of its sprite name and as the key for
 * its position offset.
 */
using UnityEngine;
using System.Collections.Generic;

// all WayPoints from where a car can stop and move on 
// could be used for bikes, pedestrians, ...

public class Waypoint
{
	public Transform 	target;
	public string 		direction = string.Empty;

	public Waypoint(string directionName, Transform targetTransform)
	{
		direction 	= directionName;
		target 		= targetTransform;
	}

}

public class CarWayPoints : RENROFENBehaviour
{
	public Transform nextWayPointLeft;
	public Transform nextWayPointRight;
	public Transform nextWayPointTop;
	public Transform nextWayPointDown;


	private List<Waypoint> _nextWayPoints = new List<Waypoint>();
	public List<Waypoint> pNextWayPoints{get{return _nextWayPoints;}protected set{_nextWayPoints =value;}}

	/// <summary>
	/// Neighbours are added in the fixed order left, right, top, bottom, and unassigned ones are
	/// skipped. A node with none assigned gets an empty list.
	/// </summary>
	protected void Awake()
	{
		if(nextWayPointLeft != null)
			_nextWayPoints.Add( new Waypoint( "Car_left", nextWayPointLeft ) );
		if(nextWayPointRight != null)
			_nextWayPoints.Add( new Waypoint( "Car_right", nextWayPointRight ) );
		if(nextWayPointTop != null)
			_nextWayPoints.Add( new Waypoint( "Car_top", nextWayPointTop ) );
		if(nextWayPointDown != null)
			_nextWayPoints.Add( new Waypoint( "Car_bottom", nextWayPointDown ) );
	}
}
