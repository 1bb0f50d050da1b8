/*
 * Counts quick taps on this object and, on the third, sets the PlayerPrefs flag is_duckrace_admin
 * to 1 and loads the Loader scene. Start attaches pointer down and up listeners to an EventTrigger
 * that must already be on the same object. A tap counts only if the press lasts under 0.3 seconds
 * and begins within 0.3 seconds of the previous release.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

//TripleTapToOpenLevelPicker class
public class TripleTapToOpenLevelPicker : MonoBehaviour {
    float touchBeginTime;
    float touchEndTime;
    int tapCount = 0;
	// Use this for initialization
	void Start () {
		EventTrigger trigger = GetComponent<EventTrigger>();
		EventTrigger.Entry down = new EventTrigger.Entry();
		down.eventID = EventTriggerType.PointerDown;
		down.callback.AddListener((data) => { OnPointerDownDelegate((PointerEventData)data); });
		trigger.triggers.Add(down);
		EventTrigger.Entry up = new EventTrigger.Entry();
		up.eventID = EventTriggerType.PointerUp;
		up.callback.AddListener((data) => { OnPointerUpDelegate((PointerEventData)data); });
		trigger.triggers.Add(up);
	}
    

    public void OnPointerDownDelegate(PointerEventData data) {
        touchBeginTime = Time.time;
        // A press more than 0.3 seconds after the last release starts the count over, so three
        // taps must follow each other closely.
        if (tapCount > 0 && Time.time - touchEndTime > 0.3f)
        {
            tapCount = 0;
        }
    }


    public void OnPointerUpDelegate(PointerEventData data) {
        // Any press held 0.3 seconds or longer resets the count instead of adding to it.
        if (Time.time - touchBeginTime < 0.3f) {
            tapCount++;
            if (tapCount == 3) {
                tapCount = 0;
                PlayerPrefs.SetInt("is_duckrace_admin", 1);
                SceneManager.LoadScene("Loader");
            }
		} else {
			tapCount = 0;
		}
        // Recorded on every release so the next press can measure the gap since this one.
        touchEndTime = Time.time;
    }

    // Update is called once per frame
    void Update () {
		
	}
}
