/*
 * Level marker in a UI grid that sizes itself to its parent's width at start and, on Won, swaps
 * its number label for a check mark that bounces into place.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LevelScript : MonoBehaviour
{
    public GameObject check;
    public GameObject outline;
    public Text label;
    public RectTransform rTRN;
    public RectTransform parent;

    // Start is called before the first frame update
    void Start()
    {
      rTRN = transform as RectTransform;
      // Aims for twelve markers across the parent, clamped between 23 and 46, then scales relative
      // to 46: a 360-wide parent gives 30 and a scale of about 0.65, while a 1200-wide one clamps
      // to 46 and scale 1.
      float size = Mathf.Min(46,Mathf.Max(23, parent.rect.width/12));
      rTRN.localScale = Vector2.one * size/ 46f;
    }

    public void Won()
    {
         StartCoroutine("Scale");
    }

    IEnumerator Scale()
    {
        check.SetActive(true);
        label.gameObject.SetActive(false);

        float startScale = 0.75f;
        float endScale = 1f;
        float elapsedTime = 0;
        float duration = 0.5f;
        while (elapsedTime < duration)
        {
            // Clamping to duration makes the last step land exactly on duration, so the check ends
            // at endScale.
            elapsedTime = Mathf.Min(duration, elapsedTime + Time.deltaTime);
            check.transform.localScale = Vector3.one * RSLerp.EaseOutBounce(startScale, endScale, elapsedTime, duration);
            yield return new WaitForEndOfFrame();
        }
    }
}
