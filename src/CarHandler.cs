/*
 * Decides how many cars drive and starts them on the waypoint network. Start collects the objects
 * tagged WayPoint and Car and deactivates every car, so nothing moves until InitCars runs.
 * InitCars works out a citizen count, turns it into a car count together with the local hour
 * through GetCarAmount, then activates that many cars and gives each one the shared waypoint array
 * before starting it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Aperture;


public class CarHandler : RENROFENBehaviour 
{
	private GameObject[] _cars;
	private List<Car> _carScripts;

	private GameObject[] _waypoints;

	protected void Start()
	{
		_waypoints = GameObject.FindGameObjectsWithTag("WayPoint");

		try
		{
			_cars = GameObject.FindGameObjectsWithTag("Car");
		}
		catch(Exception e)
		{
			Debug.LogError("Can't find any GOs with Tag 'Car'! "+ e.ToString() );
		}

		HideCars();
	}

	public void HideCars()
	{
		for (int i = 0; i < _cars.Length; i++) {
			_cars[i].SetActive(false);
		}
	}

	/// <summary>
	/// The count defaults to 2. In the user's own city it becomes the citizens stat; when visiting,
	/// it is the citizens entry of the world selected by otherUserData's index.
	/// </summary>
	public void InitCars()
	{
		int tmpPopulation = 2;

		if(_dontDestroy.pWorld.pAtOwnCity && _dontDestroy.pUser.pUserStats != null)
			tmpPopulation = int.Parse(_dontDestroy.pUser.pUserStats["citizens"].ToString());
		else
		{		
			if( !_dontDestroy.pWorld.pAtOwnCity && _dontDestroy.pWorld.worldData["otherUserData"] != null)
			{
				JToken otherUserData = _dontDestroy.pWorld.worldData["otherUserData"] as JToken;
				tmpPopulation = int.Parse(
					otherUserData["worlds"][int.Parse(otherUserData["index"].ToString())]["citizens"].ToString());
			}
		}

		int carAmount = GetCarAmount(tmpPopulation);
		
		// Cars are taken in the order they were found, so _cars must hold at least carAmount
		// entries. Even positions get "_black" and odd positions get "_red", which Car appends to
		// its direction sprite name.
		GameObject[] tmpActiveCars = new GameObject[carAmount];
		for (int i = 0; i < tmpActiveCars.Length; i++) {
			tmpActiveCars[i] = _cars[i];

			if ( (i % 2) == 0 ) {
				tmpActiveCars[i].GetComponent<Car>().suffix = "_black";
			} else {
				tmpActiveCars[i].GetComponent<Car>().suffix = "_red";
			}
			tmpActiveCars[i].SetActive(true);
		}
		
		try
		{
			_carScripts = new List<Car>();
			Car tmpCar = null;
			
			// Only cars whose pGos is still null get waypoints and a start, so no car is set up
			// twice. _carScripts is rebuilt on each call.
			AotSafe.ForEach( tmpActiveCars, delegate( GameObject go ) {
				tmpCar = go.GetComponent<Car>();
				// find GOs with tag and set all possible WayPoints within Car for further movements...
				
				if( tmpCar.pGos == null )
				{
					tmpCar.SetWaypoints( _waypoints );
					_carScripts.Add( tmpCar );
					tmpCar.StartCar();				
				}
			});
		}
		catch(Exception e)
		{
			Debug.LogError("Can't get Car.cs of Cars! " +  e.ToString() );		
		}
	}

	/// <summary>
	/// The result is the hour's traffic factor times the population tier, plus filler cars. Tiers
	/// are tested from the top, so the largest threshold met wins. Example: at 8 o'clock the factor
	/// is 4, and 120000 citizens give tier 2 with 1 filler, so 4 × 2 + 1 = 9 cars.
	/// </summary>
	private int GetCarAmount( int populationAmount )
	{
		int tmpHour = DateTime.Now.Hour;
		int tmpTrafficFactor = 0;
		// early morning, low traffic
		if( tmpHour >= 2 && tmpHour < 7) {
			tmpTrafficFactor = 1;
		
			// noon, evening
		} else if ( tmpHour >= 12 && tmpHour < 15 ||
			tmpHour >= 20 && tmpHour < 22 ) {
			tmpTrafficFactor = 3;
			
			// daytime, afternoon
		} else if ( tmpHour >= 7 &&  tmpHour < 10 ||
			tmpHour >= 15 && tmpHour < 20 ) {
			tmpTrafficFactor = 4;
			
			// other times, filler
		} else {
			tmpTrafficFactor = 2;
		}
		
		int tmpTrafficInTheSameTime = 1;
		int tmpFillerCars = 0;
		
		if( populationAmount < 20000 ) {
			tmpTrafficInTheSameTime = 1;
			tmpFillerCars = 0;
			
		} else if( populationAmount >= 1000000 )  {
			tmpFillerCars = 1;
			tmpTrafficInTheSameTime = 5;
		
		} else if( populationAmount >= 750000 ) {
			tmpFillerCars = 1;
			tmpTrafficInTheSameTime = 4;
								
		} else if( populationAmount >= 500000 ) {
			tmpFillerCars = 0;
			tmpTrafficInTheSameTime = 4;

		} else if( populationAmount >= 350000 ) {
			tmpFillerCars = 1;
			tmpTrafficInTheSameTime = 3;
						
		} else if( populationAmount >= 250000 ) {
			tmpFillerCars = 0;
			tmpTrafficInTheSameTime = 3;
					
		} else if( populationAmount >= 100000 ) {
			tmpFillerCars = 1;
			tmpTrafficInTheSameTime = 2;
			
		} else if( populationAmount >= 50000 ) {
			tmpFillerCars = 2;

		} else if( populationAmount >= 20000 ) {
			tmpFillerCars = 1;
		}
		
		return (tmpTrafficFactor * tmpTrafficInTheSameTime) + tmpFillerCars;
	}
}
