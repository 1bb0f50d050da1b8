/*
 * Passes press and release to the thrust button, changing only its sprite and leaving touch-side
 * untouched.
 */
using UnityEngine;

public class TutorialScript : MonoBehaviour {

    void Start () {
    }

    public void Pressed () {
        ThrustButton.instance.UpdateThrustButton (true);
    }

    public void Released () {
        ThrustButton.instance.UpdateThrustButton (false);
    }
}
