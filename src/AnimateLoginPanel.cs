/*
 * Slides its panel forward when an NGUI input field gains focus and removes any "ErrorWindow"
 * object at that moment. Once focus has been gone for a full second, it slides the panel back.
 */
using UnityEngine;
using System.Collections;
using System;

public class AnimateLoginPanel : RENROFENBehaviour
{
    TweenPosition twPos;
    bool isTop;

    protected new void Start()
    {

        try
        {
            twPos = this.gameObject.GetComponent<TweenPosition>();
        }
        catch (System.Exception e)
        {
            Debug.LogError("Could not find the panel! " + e.ToString());
        }

    }

    protected new void Update()
    {
        if (!isTop)
        {
            if (UICamera.inputHasFocus)
            {

                twPos.enabled = true;
                twPos.PlayForward();

                // Setting this after PlayForward stops later frames from replaying the tween; they
                // watch for loss of focus instead.
                this.isTop = true;

                var _eWindow = GameObject.Find("ErrorWindow");

                if (_eWindow != null)
                    MonoBehaviour.Destroy(_eWindow);
            }
        }
        else if (isTop && !UICamera.inputHasFocus)
        {
            // This starts on every frame while the panel is raised and unfocused, so several
            // coroutines can be pending at once. Each one rechecks focus after its delay.
            StartCoroutine(CheckForInputFocus());
        }
    }

    private IEnumerator CheckForInputFocus()
    {
        yield return new WaitForSeconds(1.0f);

        if (!UICamera.inputHasFocus)
        {
            twPos.enabled = true;
            twPos.PlayReverse();
            this.isTop = false;
        }
    }
}
