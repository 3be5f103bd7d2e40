/*
 * Each frame, parks the child "loginpanel" at x = -1000 while the child "PasswordRequestWindow" is
 * active, and otherwise returns it to the x it had at Awake. Its y and z are left unchanged.
 */
using UnityEngine;

public class AnimatedPanelSwitcher : MonoBehaviour
{
    private Transform _loginPanel;
    private TweenPosition _twLoginPanel;

    private Transform _passwordRequestWindow;

    private float _lastPosXLoginPanel;

    void Awake()
    {
        try
        {
            _loginPanel = this.transform.FindChild("loginpanel");
            // Recorded once at Awake as the resting x that Update restores whenever the request
            // window is inactive.
            _lastPosXLoginPanel = _loginPanel.localPosition.x;
            _twLoginPanel = _loginPanel.GetComponent<TweenPosition>();
        }
        catch (System.Exception e)
        {
            Debug.LogError("Could not find the LoginPanel! " + e.ToString());
        }

        try
        {
            _passwordRequestWindow = this.transform.FindChild("PasswordRequestWindow");

        }
        catch (System.Exception e)
        {
            Debug.LogError("Could not find the PasswordRequestWindow " + e.ToString());
        }
    }

    void Update()
    {
        if (_passwordRequestWindow.gameObject.activeInHierarchy)
        {
            _loginPanel.localPosition = new Vector3(-1000.0f, _loginPanel.localPosition.y, _loginPanel.localPosition.z);
            // Pinning both tween ends to the same x means a replayed TweenPosition cannot move the
            // panel horizontally away from this spot.
            _twLoginPanel.from.x = -1000f;
            _twLoginPanel.to.x = -1000f;
        }
        else
        {
            _loginPanel.localPosition = new Vector3(_lastPosXLoginPanel, _loginPanel.localPosition.y, _loginPanel.localPosition.z);
            _twLoginPanel.from.x = _lastPosXLoginPanel;
            _twLoginPanel.to.x = _lastPosXLoginPanel;
        }
    }
}
