/*
 * Keeps a canvas label over a world-space target and shows a localized place name for a rank
 * index. Init parents it under the shared reward container and loads the place texts. SetIndex
 * sets the text and bounces the label when the index falls. LateUpdate repositions it each frame
 * and hides it while the target is behind the camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RankLabelScript : MonoBehaviour
{
    public Transform target;
    public Text label;

    private RectTransform rTRN;
    private int index;
    private Vector2 targetPos;
    private Vector2 currentPos;
    private Vector2 sizeDelta;

    private List<string> placeText = new List<string>();

    void Awake()
    {
        rTRN = transform as RectTransform;
    }

    public void Init(Transform target)
    {
        this.target = target;
        transform.SetParent(GameManager.instance.rewardContainer);
        transform.localScale = Vector3.one;
        label.text = "";

        for (var i = 0; i <= 9; i++)
            placeText.Add(LocalizationManager.GetLocalizedValue("p" + (i + 1)));

        Hide();
        UpdatePos();

        if (GameManager.instance.recordVideo)
            target = null;
    }

    public void Hide()
    {
        label.text = "";
    }

    public void SetIndex(int index, bool animated)
    {
        if (GameManager.instance.recordVideo)
            target = null;

        if (target == null)
            return;

        // Index 0 only clears the text. Any other index n shows placeText[n], which holds key "p"
        // + (n + 1), with n capped at 9: index 3 shows "p4", and index 12 shows "p10".
        if (index == 0)
        {
            label.text = "";
        }
        else
        {
            // The bounce runs only when the new index is smaller than the stored one, e.g. going
            // from 4 to 2.
            if (index < this.index && animated)
                StartCoroutine("Grow_CR");
            label.text = placeText[Mathf.Min(index, 9)];
        }

        this.index = index;
    }

    void LateUpdate()
    {
        if (target == null)
            return;

        // A positive dot product puts the target in front of the camera. Behind it, viewport
        // coordinates come out mirrored, so the label is hidden instead.
        if (Vector3.Dot(target.position - Camera.main.transform.position, Camera.main.transform.forward) > 0)
        {
            label.gameObject.SetActive(true);
            UpdatePos();
        }
        else
        {
            label.gameObject.SetActive(false);
        }
    }

    void UpdatePos()
    {
        sizeDelta = GameManager.instance.canvasTransform.sizeDelta;
        // Example: viewport (0.75, 0.5) minus pivot (0.5, 0.5), scaled by a 1080 by 1920 canvas,
        // gives an anchored offset of (270, 0).
        currentPos = (Vector2)Camera.main.WorldToViewportPoint(target.position) - GameManager.instance.canvasTransform.pivot;
        currentPos.x *= GameManager.instance.canvasTransform.sizeDelta.x;
        currentPos.y *= GameManager.instance.canvasTransform.sizeDelta.y;

        rTRN.anchoredPosition = currentPos;
    }

    IEnumerator Grow_CR()
    {
        // Bounces from half size to double size over 0.5 s, then eases back to 1 over another 0.5
        // s.
        float elapsedTime = 0;
        float duration = 0.5f;
        float startScale = 0.5f;
        float endScale = 2f;
        float scale = startScale;

        label.gameObject.SetActive(true);

        // Grow
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            scale = RSLerp.EaseOutBounce(startScale, endScale, elapsedTime, duration);
            label.transform.localScale = Vector3.one * scale;
            yield return new WaitForEndOfFrame();
        }

        // Shrink
        startScale = scale;
        endScale = 1;
        elapsedTime = 0;
        duration = 0.5f;
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            scale = RSLerp.EaseInCubic(startScale, endScale, elapsedTime, duration);
            label.transform.localScale = Vector3.one * scale;
            yield return new WaitForEndOfFrame();
        }

        label.transform.localScale = Vector3.one * endScale;
    }
}
