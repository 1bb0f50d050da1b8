using System.Collections;
using UnityEngine;

/// <summary>
/// Camera rig that follows the player's duck from behind; the main camera is its child.
/// </summary>
public class CameraScript : MonoBehaviour
{
    public static CameraScript instance;
    public Transform mainCamera;
    public Vector3 offset = new Vector3(0, 1.1f, -1.3f);

    bool following = true;
    Vector3 shake;

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Puts the rig behind the duck and follows it from then on, also while it falls in.
    /// </summary>
    public void Reset(bool startsFalling)
    {
        StopCoroutine("ShowWorld");
        StopCoroutine("Shake");
        shake = Vector3.zero;
        following = true;
        Follow();
    }

    void LateUpdate()
    {
        if (following)
        {
            Follow();
        }
    }

    void Follow()
    {
        Transform duck = GameManager.instance.playerCar.transform;
        Quaternion heading = Quaternion.Euler(0, duck.eulerAngles.y, 0);
        transform.position = duck.position + heading * offset + shake;
        transform.rotation = heading * Quaternion.Euler(35, 0, 0);
    }

    /// <summary>
    /// The rig stops where it is and watches the duck drop into the goal hole.
    /// </summary>
    public void InGoal()
    {
        following = false;
    }

    public void shakeCamera(Vector3 direction)
    {
        StopCoroutine("Shake");
        StartCoroutine("Shake", direction);
    }

    IEnumerator Shake(Vector3 direction)
    {
        float elapsedTime = 0;
        float duration = 0.3f;
        while (elapsedTime < duration)
        {
            elapsedTime = Mathf.Min(duration, elapsedTime + Time.deltaTime);
            shake = direction * 0.1f * Mathf.Sin(elapsedTime * 60) * (1 - elapsedTime / duration);
            yield return new WaitForEndOfFrame();
        }
        shake = Vector3.zero;
    }

    /// <summary>
    /// New-world intro: circles the start of the road until Reset is called.
    /// </summary>
    IEnumerator ShowWorld()
    {
        following = false;
        Vector3 center = GameManager.instance.road.firstTile.transform.position;
        float elapsedTime = 0;
        while (true)
        {
            elapsedTime += Time.deltaTime;
            transform.rotation = Quaternion.Euler(30, 36 * elapsedTime, 0);
            transform.position = center - transform.forward * 6;
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Recorded videos use a wider view from higher up.
    /// </summary>
    public void PrepareVideoRecording()
    {
        offset = new Vector3(0, 1.6f, -2f);
    }
}
