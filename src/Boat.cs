/*
 * Once StartBoat has run, spawns a copy of prefab at random intervals at a random height between
 * two start points. It tweens the copy toward a random x between two end points over timeToCross
 * seconds. Partway across it plays a random tanker clip, and the copy is destroyed one second
 * after the tween's duration.
 */
using UnityEngine;
using System.Collections;
using System;

public class Boat : BaseSpriteAnimations
{
    public Transform[] _startPoints;
    public Transform[] _endPoints;
    public GameObject prefab;    
    public float timeToCross = 1.0f;

    // Use this for initialization
    public void StartBoat()
    {
        // With maxSpawnTimer 30 and intervalMulti 1, this backdates _time by 33.75 to 45 s. That
        // is well past the 3 s wait from the initial _rndMulti of 0.1, so the next Update spawns a
        // boat.
        _time = Time.time - (1.5f * maxSpawnTimer * UnityEngine.Random.Range(0.75f, intervalMulti));

        try
        {
            _aSrc = base.gameObject.GetComponent<AudioSource>();
        }
        catch (Exception e)
        {
            Debug.LogError("Is there a AudioSource attached to >" + this.gameObject.name + "< ? " + e.ToString());
        }
    }

    // Update is called once per frame
    protected new void Update()
    {

        if (_time + (maxSpawnTimer * _rndMulti) <= Time.time)
        {
            MoveBoats();
            _time = Time.time;
            _rndMulti = UnityEngine.Random.Range(0.1f, intervalMulti);
        }
    }


    private void MoveBoats()
    {
        float startX = _startPoints[0].localPosition.x;
        float yTopBorder = _startPoints[0].localPosition.y;
        float yBottomBorder = _startPoints[1].localPosition.y;

        float endX = _endPoints[0].localPosition.x;
        float endY = _endPoints[0].localPosition.y;

        // Start points 0 and 1 bound the spawn height. End point 0 gives the target y, and end
        // points 0 and 1 bound the target x.
        float rndY = UnityEngine.Random.Range(yTopBorder, yBottomBorder);
        float rndX = UnityEngine.Random.Range(endX, _endPoints[1].localPosition.x);

        // assign to scene
        _go = GameObject.Instantiate(prefab, new Vector3(startX, rndY, _startPoints[0].localPosition.z), Quaternion.identity) as GameObject;

        // set as child in scene
        _go.transform.parent = this.gameObject.transform;
        // Adds 138 to the depth of the copy's NGUI widgets.
        NGUITools.AdjustDepth(_go, 138);

        // get TweenPosition
        TweenPosition _twPos;
        _twPos = _go.GetComponent<TweenPosition>();

        // destroy after completed tweening
        _twPos.from = new Vector3(startX, rndY, _startPoints[0].localPosition.z);
        _twPos.to = new Vector3(rndX, endY, _endPoints[0].localPosition.z);
        _twPos.duration = timeToCross;
        _twPos.PlayForward();


        // The horn sounds between 24% and 51% of the crossing: with timeToCross 10, that is 2.4 to
        // 5.1 s after spawning.
        StartCoroutine(PlayHorn(_twPos.duration * UnityEngine.Random.Range(0.24f, 0.51f)));

        DestroyTanker(_go, _twPos.duration);
    }

    private void DestroyTanker(GameObject go, float time)
    {
        MonoBehaviour.Destroy(go, time + 1);
    }

    private IEnumerator PlayHorn(float time)
    {
        yield return new WaitForSeconds(time);

        var possibleClips = _renrofenAudClps.tankerClips;
        var tmpClip = possibleClips[UnityEngine.Random.Range(0, possibleClips.Length)];

        if (tmpClip != null && _aSrc != null)
        {
            _aSrc.PlayOneShot(tmpClip);
        }
    }
}
