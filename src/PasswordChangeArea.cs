using UnityEngine;

/// <summary>
/// Hides disableSprite unless a "client_password" key exists with an empty value; only that case shows it.
/// </summary>
public class PasswordChangeArea : MonoBehaviour {
    public GameObject disableSprite;

    private void Awake() {

        if (PlayerPrefs.HasKey("client_password") && PlayerPrefs.GetString("client_password") != string.Empty) {
            disableSprite.SetActive(false);
        } else if (!PlayerPrefs.HasKey("client_password")) {
            disableSprite.SetActive(false);
        } else {
            disableSprite.SetActive(true);
        }
    }
}
