/*
 * Swaps the thrust button sprite between on and off. It also records which third of the screen the
 * latest touch fell in as -1, 0 or 1 under the touch-side PlayerPrefs key.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ThrustButton : MonoBehaviour {
    public static ThrustButton instance;
    public Image image;
    public Sprite thrustOff;
    public Sprite thrustOn;
    int side;
    float midScreen = 0.5f * Screen.width;
    RectTransform myRectTransform;
    Vector3 srcPos;

    void Awake() {
        instance = this;
        side = PlayerPrefs.GetInt("touch-side", 0);
        myRectTransform = GetComponent<RectTransform>();
        srcPos = myRectTransform.localPosition;
        PlaceButton(side);
    }

    void PlaceButton(int side) {
    }

    public void UpdateThrustButton(bool thrustValue, float mouseX = -1) {
        image.sprite = thrustValue ? thrustOn : thrustOff;
        // The default of -1 means no position was given, so only the sprite changes.
        if (mouseX >= 0) {
            // The bounds sit at one third and two thirds of the width. On a 1080-wide screen, x
            // below 361.8 counts as left and x above 718.2 as right.
            if (mouseX < (midScreen - 0.33 * midScreen)) {
                // PlayerPrefs is written only when the side actually changes.
                if (side != -1) {
                    side = -1;
                    PlayerPrefs.SetInt("touch-side", side);
                }
            } else if (mouseX > (midScreen + 0.33 * midScreen)) {
                if (side != 1) {
                    side = 1;
                    PlayerPrefs.SetInt("touch-side", side);
                }
            } else {
                if (side != 0) {
                    side = 0;
                    PlayerPrefs.SetInt("touch-side", side);
                }
            }
        }
        PlaceButton(side);
    }
}
