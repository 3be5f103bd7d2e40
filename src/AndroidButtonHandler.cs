using UnityEngine;

public class AndroidButtonHandler : RENROFENBehaviour
{
    private void Update()
    {
        // Unity reports the Android back button as Escape, so pressing back quits the app.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }
}
