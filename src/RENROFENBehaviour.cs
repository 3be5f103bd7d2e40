/*
 * Base component whose static connection and DontDestroyOnLoad reference are shared by every
 * subclass instance.
 */
using UnityEngine;

public class RENROFENBehaviour : MonoBehaviour
{
    protected static ServerConnection _connection;
	
	protected static DontDestroyOnLoad _dontDestroy = null;

    protected RENROFENEvent _renrofenEvent;
    public RENROFENEvent pRenrofenEvent
    {
        get { return _renrofenEvent; } 
    }
}
