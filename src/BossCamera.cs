/*
 * Singleton that shows a secondary camera, disabled at start, at a target's position and rotation
 * on demand and hides it again.
 */
using UnityEngine;

public class BossCamera : MonoBehaviour
{
    public static BossCamera instance;
    public Camera bossCam;
    public Camera mainCam;

    private void Awake()
    {
        instance = this;

        bossCam.enabled = false;
    }
    
    public void On(Transform target)
    {
        transform.position = target.position;
        transform.eulerAngles = target.eulerAngles;
        
        bossCam.enabled = true;
    }

    public void Off()
    {
        // Clears any pending Invoke of Off.
        CancelInvoke("Off");
        bossCam.enabled = false;
    }
}
