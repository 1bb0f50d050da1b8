/*
 * Animates one star of a burst. Init picks a point on the perimeter of a RectTransform, scaled by
 * the canvas scale, and aims the star outward from the rect's centre with a random speed and star
 * size, then starts the shrink coroutine. Update adds a constant downward pull every frame on
 * unscaled time, so stars keep flying while Time.timeScale is 0. It also stretches and turns the
 * tail along the velocity. Count_CR shrinks the whole object to nothing over 3 × speed seconds and
 * then destroys it.
 */
using UnityEngine;
using System.Collections;

public class StarParticle : MonoBehaviour {
    public Vector3 pos;
    public Vector3 move;
    public Vector3 tailScale;
    public RectTransform rectTRN;
    public Transform star;
    public Transform tail;
    private float scale;
    private float speed;

    /// <summary>
    /// Index/amount plus up to 0.1 jitter is a fraction of the perimeter, walked top edge left to
    /// right, right edge down, bottom right to left, left edge up. For a 200x100 rect,
    /// leftPercentage is 1/3 and rightPercentage 1/6, so 0.4 lands 40% of the way down the right
    /// edge.
    /// </summary>
    public void Init(RectTransform rectTransform, int index, int amount, float scale) {
        this.scale = scale;
        pos = rectTransform.position;
        // With jitter the value can pass 1 (index 19 of 20 gives 0.95 plus up to 0.1); the last
        // branch then extrapolates past the top-left corner.
        float percentage = 1f * index / amount;
        // Perimeter fractions use the unscaled rect size, while the corner positions below are
        // multiplied by scale.
        float totalSpace = (rectTransform.rect.height + rectTransform.rect.width) * 2;
        float leftPercentage = rectTransform.rect.width / totalSpace;
        float rightPercentage = rectTransform.rect.height / totalSpace;
        percentage += Random.value * 0.1f;
        if (percentage <= leftPercentage) {
            pos = GetPos(
                rectTransform.position + Vector3.right * -0.5f * rectTransform.rect.width * scale + Vector3.up * 0.5f * rectTransform.rect.height * scale,
                rectTransform.position + Vector3.right * 0.5f * rectTransform.rect.width * scale + Vector3.up * 0.5f * rectTransform.rect.height * scale,
                0,
                leftPercentage,
                percentage
            );
        } else if (percentage <= leftPercentage + rightPercentage) {
            pos = GetPos(
                rectTransform.position + Vector3.right * 0.5f * rectTransform.rect.width * scale + Vector3.up * 0.5f * rectTransform.rect.height * scale,
                rectTransform.position + Vector3.right * 0.5f * rectTransform.rect.width * scale + Vector3.up * -0.5f * rectTransform.rect.height * scale,
                leftPercentage,
                leftPercentage + rightPercentage,
                percentage
            );
        } else if (percentage <= leftPercentage + rightPercentage + leftPercentage) {
            pos = GetPos(
                rectTransform.position + Vector3.right * 0.5f * rectTransform.rect.width * scale + Vector3.up * -0.5f * rectTransform.rect.height * scale,
                rectTransform.position + Vector3.right * -0.5f * rectTransform.rect.width * scale + Vector3.up * -0.5f * rectTransform.rect.height * scale,
                leftPercentage + rightPercentage,
                leftPercentage + rightPercentage + leftPercentage,
                percentage
            );
        } else {
            pos = GetPos(
                rectTransform.position + Vector3.right * -0.5f * rectTransform.rect.width * scale + Vector3.up * -0.5f * rectTransform.rect.height * scale,
                rectTransform.position + Vector3.right * -0.5f * rectTransform.rect.width * scale + Vector3.up * 0.5f * rectTransform.rect.height * scale,
                leftPercentage + rightPercentage + leftPercentage,
                1,
                percentage
            );
        }
        // Points from the rect's centre to the chosen edge point, so stars fly outward.
        move = (pos - rectTransform.position);
        move *= Random.Range(0.5f, 1f);
        // For a 200x100 rect the ratio is 2, which halves the x component before normalizing and
        // tilts side stars toward vertical.
        float whRatio = rectTransform.rect.width / rectTransform.rect.height;
        if (whRatio > 0) {
            move.x /= whRatio;
        } else {
            move.y /= whRatio;
        }
        speed = Random.Range(0.5f, 1.5f);
        // Launch speed ends up between 150 and 450 units per second before Update applies the
        // canvas scale.
        move = move.normalized * speed * 300f;
        tailScale = tail.localScale;
        star.localScale = Vector3.one * Random.Range(0.5f, 1.5f);
        StartCoroutine("Count_CR");
    }

    void Update() {
        // Gravity of 400 units per second squared, on unscaled time.
        move += Vector3.down * 400f * Time.unscaledDeltaTime;
        pos += move * scale * Time.unscaledDeltaTime;
        rectTRN.position = pos;
        // The tail length follows speed; at 300 units per second its y scale is 2.
        tailScale.y = move.magnitude / 150;
        tail.localScale = tailScale;
        tail.eulerAngles = Vector3.forward * (90 + RSMath.GetAngle(move.x, move.y));
    }

    private Vector3 GetPos(Vector3 pos1, Vector3 pos2, float p1, float p2, float p) {
        // Remaps p linearly from the range p1 to p2 onto the segment; p 0.25 between 0 and 0.5
        // gives the segment's midpoint.
        float percent = (p - p1) / (p2 - p1);
        Vector3 dif = pos2 - pos1;
        return pos1 + dif * percent;
    }

    private IEnumerator Count_CR() {
        // Faster stars live longer: speed 0.5 lasts 1.5 s and speed 1.5 lasts 4.5 s.
        float duration = 3f * speed;
        float elapsedTime = 0;
        float startSize = 1;
        float endSize = 0;
        float currentSize = startSize;
        while (elapsedTime < duration) {
            elapsedTime = Mathf.Min(duration, elapsedTime + Time.unscaledDeltaTime);
            currentSize = RSLerp.EaseInOut(startSize, endSize, elapsedTime, duration);
            transform.localScale = Vector3.one * currentSize;
            yield return new WaitForEndOfFrame();
        }
        // The coroutine removes its own particle; nothing else here destroys it.
        Destroy(gameObject);
    }
}
