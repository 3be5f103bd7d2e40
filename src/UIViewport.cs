using UnityEngine;

[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
[ExecuteInEditMode]
public class UIViewport : MonoBehaviour
{
    // source camera
    public Camera sourceCamera;

    // top left anchor
    public Transform topLeft;

    // bottom right anchor
    public Transform bottomRight;


    Camera mCam;

    // what scale to set the local camera viewport in relationship to the viewport of the source camera
    // this can be useful for example for split screen / minimaps etc, default is full camera size
    public float fullSize = 1.0f;

    void Start()
    {
        mCam = GetComponent<Camera>();
        // With no source set, the main camera is used, so one must exist before anchors are
        // assigned.
        if (sourceCamera == null) sourceCamera = Camera.main;
    }

    void LateUpdate()
    {
        if (topLeft != null && bottomRight != null)
        {
            // hide if the anchor is not active
            if (topLeft.gameObject.activeInHierarchy == true)
            {

                Vector3 v0 = sourceCamera.WorldToScreenPoint(topLeft.position);
                Vector3 v1 = sourceCamera.WorldToScreenPoint(bottomRight.position);

                // Normalised viewport rect. Screen y grows upward, so the bottom right anchor
                // gives the origin. On 1000x800, v0 (100,600) and v1 (500,200) give (0.1, 0.25,
                // 0.4, 0.5).
                Rect rect = new Rect(v0.x / Screen.width, v1.y / Screen.height, (v1.x - v0.x) / Screen.width, (v0.y - v1.y) / Screen.height);
                float size = fullSize * rect.height;
                if (rect != mCam.rect) mCam.rect = rect;
                if (mCam.orthographicSize != size) mCam.orthographicSize = size;
                mCam.enabled = true;   

            }
            else
            {
                mCam.enabled = false;
            }
        }
    }
}
