/*
 * Shows a short-lived floating text over a world-space target. After a 0.25 s delay, ShowReward
 * converts the target position to canvas coordinates and reveals the label. It drifts the label
 * toward a point 140 units higher for duration seconds, then destroys the object. LateUpdate
 * applies the position every frame. With no target, the object is destroyed without being shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RewardLabelScript : MonoBehaviour
{
    public Transform target;
    public Text label;

    RectTransform rTRN;
    Vector2 targetPos;
    Vector2 currentPos;
    Vector2 sizeDelta;

    void Awake()
    {
        rTRN = transform as RectTransform;
    }

    public void Init(Transform target, string text, float duration, int size = 24)
    {
        this.target = target;
        transform.SetParent(GameManager.instance.rewardContainer);
        transform.localScale = Vector3.one;
        label.text = text;
        label.fontSize = size;

        sizeDelta = GameManager.instance.canvasTransform.sizeDelta;
        // The label stays hidden until ShowReward has computed a position, since LateUpdate places
        // it at zero before then.
        label.enabled = false;
        StartCoroutine("ShowReward", duration);
    }

    void LateUpdate()
    {
        rTRN.anchoredPosition = currentPos;
    }

    IEnumerator ShowReward(float duration)
    {
        yield return new WaitForSeconds(0.25f);

        if (target != null)
        {
            var r = 30f;
            currentPos = (Vector2)Camera.main.WorldToViewportPoint(target.position) - GameManager.instance.canvasTransform.pivot;
            currentPos.x *= GameManager.instance.canvasTransform.sizeDelta.x;
            currentPos.y *= GameManager.instance.canvasTransform.sizeDelta.y;
            // Keeps the label 30 units inside the canvas edges; on a 1080-wide canvas, x is
            // clamped to -510..510.
            currentPos.x = Mathf.Max(r - 0.5f * sizeDelta.x, Mathf.Min(0.5f * sizeDelta.x - r, currentPos.x));
            currentPos.y = Mathf.Max(r - 0.5f * sizeDelta.y, Mathf.Min(0.5f * sizeDelta.y - r, currentPos.y));

            label.enabled = true;

            targetPos = new Vector2(currentPos.x, currentPos.y + 140f);
            targetPos.x = Mathf.Max(r - 0.5f * sizeDelta.x, Mathf.Min(0.5f * sizeDelta.x - r, targetPos.x));
            targetPos.y = Mathf.Max(r - 0.5f * sizeDelta.y, Mathf.Min(0.5f * sizeDelta.y - r, targetPos.y));

            float elapsedTime = 0;
            while (elapsedTime < duration)
            {
                elapsedTime += Time.deltaTime;

                // Each frame moves 5% of the remaining distance, so progress depends on frame
                // count: after 60 frames about 95% is covered.
                currentPos = 0.95f * currentPos + 0.05f * targetPos;

                yield return new WaitForEndOfFrame();
            }
        }

        Destroy(gameObject);
    }
}
