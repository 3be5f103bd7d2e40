/*
 * Links the drag handler to the UIScrollView on the parent each time this object is enabled.
 */
using System;
using UnityEngine;
using Aperture;

public class ToggleScrollView : RENROFENBehaviour {
    #region Variables

    private UIScrollView _scrollView;
    public UIDragScrollView _dragScrollView;

    #endregion

    protected void Awake() {
        try {
            // Awake runs before OnEnable, so the lookup is done before the link below is made.
            _scrollView = transform.parent.GetComponent<UIScrollView>();
        } catch(Exception e) {
            Debug.LogError("At least one Scrollview of BuildingsMenue is missing! " + e.ToString());
        }
    }

    void OnEnable() {
        _dragScrollView.scrollView = _scrollView;
    }

}
