/*
 * Locks the screen to landscape-right when called, or on the next frame after testRotate is set.
 */
using UnityEngine;

public class ScreenRotate : MonoBehaviour {

    public bool testRotate = false;

	void Update () {
        if (testRotate) {
            // Cleared first so each setting of the flag triggers one rotation rather than one
            // every frame.
            testRotate = false;
            RotateScreenHorisontal();
        }
	}

    public void RotateScreenHorisontal() {
        Screen.orientation = ScreenOrientation.LandscapeRight;
    }

}
