/*
 * Pins a label with a name and sprite on the reward container over a world-space target,
 * recomputing its anchored position in LateUpdate after that frame's movement.
 */
using UnityEngine;
using UnityEngine.UI;
public class AvatarLabelScript : MonoBehaviour
{
    public Transform target;
    public Text label;
    RectTransform rTRN;
    int counter;

    Vector2 targetPos;
    Vector2 currentPos;
    Vector2 sizeDelta;
    public Sprite[] countriesImages;
    public string[] names;
    public Image image;
    private void Awake()
    {
        rTRN = transform as RectTransform;
    }

    public void Init(Transform target, int index)
    {
        this.target = target;
        transform.SetParent(GameManager.instance.rewardContainer);
        // Reparenting keeps world scale, so local scale is reset.
        transform.localScale = Vector3.one;
        // Index wraps: 7 with 5 names gives names[2].
        label.text = names[index % names.Length];
        image.sprite = countriesImages[index % countriesImages.Length];
        UpdatePos();

    }
    private void LateUpdate()
    {
        if(target == null)
        {
            return;
        }
        UpdatePos();
    }

    void UpdatePos()
    {
        sizeDelta = GameManager.instance.canvasTransform.sizeDelta;
        // Viewport (0.75, 0.5) minus pivot (0.5, 0.5), times a 1080x1920 canvas, gives (270, 0).
        currentPos = (Vector2)Camera.main.WorldToViewportPoint(target.position) - GameManager.instance.canvasTransform.pivot;
        currentPos.x *= GameManager.instance.canvasTransform.sizeDelta.x;
        currentPos.y *= GameManager.instance.canvasTransform.sizeDelta.y;
        rTRN.anchoredPosition = currentPos;
    }
}
