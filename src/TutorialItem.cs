/*
 * Marks an object as a tutorial target. At Start it registers itself under its step in the
 * handler's item list and hides its arrow child. For three named buildings, Update also keeps an
 * edge indicator on screen while the arrow is out of view. Awake finds the handler first, so the
 * handler is known before any item registers.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialItem : RENROFENBehaviour
{
    /// <summary>
    /// Step id this object belongs to; an empty value means the object is never registered.
    /// </summary>
    public string Sequence = string.Empty;
    public GameObject[] pHideArrowsIfElemVisible = null;
    /// <summary>
    /// Static, so every item shares one map camera that is looked up once.
    /// </summary>
    private static Camera mapMainCamera = null;
    private Transform tutArrow = null;
    private bool showArrowIfOffScreen = false;

    private GameObject offScreenIndicator = null;

    new protected void Awake()
    {
        if(_dontDestroy.pTutHandler == null)
        {
            _dontDestroy.pTutHandler = GameObject.Find("_TutorialHandler").GetComponent<TutorialHandler>();
        }
        tutArrow = transform.Find("tutorial_arrow");
    }

    protected void Start()
    {
        if(Sequence != string.Empty)
        {
            if(!_dontDestroy.pTutHandler.pItemsList.ContainsKey(Sequence))
            {
                _dontDestroy.pTutHandler.pItemsList[Sequence] = new List<GameObject>();
            }
            // Step 1 keeps only the newest item, because HandleOnInput reads element 0 of that
            // list.
            if(Sequence == "1")
            {
                _dontDestroy.pTutHandler.pItemsList[Sequence].Clear();
            }
            _dontDestroy.pTutHandler.pItemsList[Sequence].Add(this.gameObject);
        }
        if (tutArrow != null)
        {
            tutArrow.gameObject.SetActive(false);
        }

        // Only these three buildings get the off-screen indicator.
        if(name == "goc" || name == "ssgp" || name == "ccgpp")
        {
            showArrowIfOffScreen = true;

            if(mapMainCamera == null)
            {
                mapMainCamera = GameObject.Find("MapMainCamera").GetComponent<Camera>();
            }
        }
    }

    protected void Update()
    {
        // Runs each frame while the arrow is shown. When the arrow is hidden, any indicator is
        // destroyed, not just deactivated.
        if(showArrowIfOffScreen && tutArrow.gameObject.activeInHierarchy)
        {
            UISprite tutorialArrow = tutArrow.GetComponent<UISprite> ();
            if (!tutorialArrow.panel.IsVisible (tutorialArrow)) 
            {
                if(offScreenIndicator == null)
                {
                    // Created once, as a 44 by 40 copy of the arrow sprite on the arrow's panel,
                    // and drawn above it at depth 200.
                    UISprite tmpOffScreenSprite = NGUITools.AddChild<UISprite>(tutorialArrow.panel.gameObject);
                    tmpOffScreenSprite.SetDimensions(44, 40);
                    tmpOffScreenSprite.spriteName = tutorialArrow.spriteName;
                    tmpOffScreenSprite.atlas = tutorialArrow.atlas;
                    tmpOffScreenSprite.depth = 200;

                    offScreenIndicator = tmpOffScreenSprite.gameObject;
                }
                NGUITools.SetActive(offScreenIndicator, true);

                Vector3 destVect = mapMainCamera.WorldToViewportPoint(this.transform.position);

                // The rotation points toward the side the building lies on. x is checked first, so
                // for a corner such as (-0.2, 1.3) the indicator points left at 180 degrees.
                if (destVect.x < 0f)
                {
                    offScreenIndicator.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);
                }
                else if(destVect.x > 1f)
                {
                    offScreenIndicator.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                }
                else if(destVect.y < 0f)
                {
                    offScreenIndicator.transform.localRotation = Quaternion.Euler(0f, 0f, 270f);
                }
                else if(destVect.y > 1f)
                {
                    offScreenIndicator.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
                }
                // Clamping keeps the indicator inside the view; for example, viewport (-0.2, 1.3)
                // becomes (0.1, 0.9).
                destVect.x = Mathf.Clamp(destVect.x, 0.1f, 0.9f);
                destVect.y = Mathf.Clamp(destVect.y, 0.2f, 0.9f);
                offScreenIndicator.transform.position = mapMainCamera.ViewportToWorldPoint(destVect);
            } 
            else if(offScreenIndicator != null)
            {
                NGUITools.SetActive(offScreenIndicator, false);
            }
        }
        else if(offScreenIndicator != null)
        {
            NGUITools.Destroy(offScreenIndicator);
            offScreenIndicator = null;
        }
    }

    // The indicator hangs under the arrow's panel, so it goes with the item, and Update makes it
    // again once the item is back.
    protected void OnDisable()
    {
        if(offScreenIndicator != null)
        {
            NGUITools.Destroy(offScreenIndicator);
            offScreenIndicator = null;
        }
    }
}
