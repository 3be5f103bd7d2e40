using UnityEngine;

public class Goose : BaseSpriteAnimations
{

	// max distance in x-axis for goose to cross
	private float _maxEndPosX = -1150f;
	private float _maxEndPosY = 770f;
	
	public Transform[] 	startPoints;
	public GameObject 	prefab;

	public float 		timeToCross = 1f; // how long should it take for the goose to travel from A to B

	protected void Start()
	{
		// set the initial goose spawn to a shortly after starting the game
		_time = Time.time - maxSpawnTimer * UnityEngine.Random.Range( 0.1f, intervalMulti );
	}

	protected void Update()
	{
		if( _time + maxSpawnTimer * _rndMulti <= Time.time ) {
			MoveGoose();
			_time = Time.time;
			_rndMulti = UnityEngine.Random.Range( 0.1f, intervalMulti);
		}
	}

	private void MoveGoose()
	{
		// start left or right from scene, pick a random point

		int tmpRndStartingPoint = UnityEngine.Random.Range(1,3);

		Transform startPoint = startPoints[tmpRndStartingPoint];

		float tmpStartPosX = 0f;
		float tmpStartPosY = 0f;
		float tmpEndPosX = 0f;
		float tmpEndPosY = 0f;

		// if starting point is from the right
		if( startPoint.name.Equals("rightCenter") ) {
			tmpStartPosX = startPoint.localPosition.x;
			// The end x is moved by the start y, so each flight follows a diagonal.
			tmpStartPosY = UnityEngine.Random.Range( startPoint.localPosition.y, startPoints[0].localPosition.y);
			tmpEndPosX = _maxEndPosX - tmpStartPosY;
			tmpEndPosY = _maxEndPosY;
		}

		// if starting point is from the bottom
		else if( startPoint.name.Equals("bottomCenter") ) {
			tmpStartPosX = UnityEngine.Random.Range( startPoint.localPosition.x, startPoints[0].localPosition.x);
			tmpStartPosY = startPoint.localPosition.y;
			tmpEndPosX = _maxEndPosX;
			// If the chosen point is named neither "rightCenter" nor "bottomCenter", every
			// position stays zero and the goose does not move.
			tmpEndPosY = _maxEndPosY - tmpStartPosX;
		}
	
		Vector3 tmpSpawnPoint = new Vector3(tmpStartPosX, tmpStartPosY, -1);
		Vector3 tmpEndPoint = new Vector3(tmpEndPosX, tmpEndPosY, -1);

		_go = Instantiate(prefab, tmpSpawnPoint, Quaternion.identity) as GameObject;
		_go.transform.parent = gameObject.transform;
		NGUITools.AdjustDepth(_go, 139);
	
		TweenPosition tp	= _go.GetComponent<TweenPosition>();
		tp.from				= tmpSpawnPoint;
		tp.to				= tmpEndPoint;
		tp.duration			= timeToCross;
		tp.PlayForward();
		// The goose is removed one second after its flight ends.
		DestroyGoose(_go, timeToCross );
	}

	private void DestroyGoose(GameObject go, float time )
	{
		Destroy(go, time + 1f);
	}
}
