using UnityEngine;

/// <summary>
/// Hides disableSprite unless a "password" key exists with an empty value; only that case shows it.
/// </summary>
public class PasswordChangeArea : MonoBehaviour {
    public GameObject disableSprite;

    private void Awake() {

        if (PlayerPrefs.HasKey("password") && PlayerPrefs.GetString("password") != string.Empty) {
            disableSprite.SetActive(false);
        } else if (!PlayerPrefs.HasKey("password")) {
            disableSprite.SetActive(false);
        } else {
            disableSprite.SetActive(true);
        }
    }
}
