/*
 * Tracks whether a weather panel is slid open from its position tween and closes it when a touch
 * ends. It also moves a quest menu off screen on phone scenes.
 */
using System.Linq;
using UnityEngine;
using Aperture;

public class ToggleWeatherTab : RENROFENBehaviour {
    bool isOpen = false;
    TweenPosition twPos;

    void Start() {
        twPos = gameObject.GetComponent<TweenPosition>();
    }

    void Update() {
        if(twPos != null) {
            // Open means the tween's current x is left of its start x.
            if(twPos.value.x < twPos.from.x) {
                isOpen = true;
            } else {
                isOpen = false;
            }

            if(Input.touchCount > 0) {
                // When the first touch is in its Ended phase and the panel is open, the tween
                // plays in reverse to close the panel.
                if(Input.GetTouch(0).phase == TouchPhase.Ended && isOpen) {
                    twPos.PlayReverse();
                    isOpen = false;
                }
            }
        }
    }

    /// <summary>
    /// USED TO HIDE THE QUEST BUTTON AFTER CLICKING ON IT. CURRENTLY ONLY SUPPORTS PHONE-BUTTON
    /// </summary>
    public void QuestMenuHandling() {

        if(RENROFENBehaviour._dontDestroy.pPlattform.pDevice.pSceneType != Scenes.SCENE_PHONE) {
            return;
        }

        GameObject _questMenu = RENROFENBehaviour._dontDestroy.pGUIIndependent.QuestMenu;
        GameObject _questButtonPhone = RENROFENBehaviour._dontDestroy.pGUIIndependent.QuestButton_phone;

        Vector3 pos = new Vector2(190, 50);
        // Acts only while the panel is closed and the menu sits exactly at (190, 50). The menu
        // then moves to (0, -2000), and the phone quest button moves to (44, 110).
        if(!isOpen && _questMenu.transform.localPosition == pos) {
            _questMenu.transform.localPosition = new Vector2(0, -2000);
            _questButtonPhone.transform.localPosition = new Vector2(44, 110);

         }
    }
}
