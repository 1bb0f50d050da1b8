/*
 * Insets a panel on tall screens: when height is more than twice the width, it leaves 36 units at
 * the bottom and 24 at the top, otherwise none. LateUpdate reapplies this only when the size
 * changes or UpdatePanel clears the flag.
 */
using UnityEngine;
[ExecuteInEditMode]
public class SafeZone : MonoBehaviour
{
    public static SafeZone instance;

    bool updated = false;
    float lastWidth = 0;
    float lastHeight = 0;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        UpdatePanel();
    }

    public void UpdatePanel()
    {
        updated = false;
    }

    void LateUpdate()
    {
        RectTransform panel = GetComponent<RectTransform>();

        Vector2 anchorMin = panel.offsetMin;
        Vector2 anchorMax = panel.offsetMax;

        // anchorMin and anchorMax hold the offsets, and adding them back gives the size without
        // insets. Example: 1080 by 2340 gives a ratio of 2.17, so the inset applies.
        float width = panel.rect.width + anchorMin.x - anchorMax.x;
        float height = panel.rect.height + anchorMin.y - anchorMax.y;

        if (width != lastWidth || height != lastHeight)
            updated = false;

        if (updated)
            return;

        var state = height / width > 2f;

        anchorMin.x = 0;
        anchorMax.x = 0;
        anchorMin.y = state ? 36 : 0;
        anchorMax.y = state ? -24 : 0;

        lastWidth = panel.rect.width + anchorMin.x - anchorMax.x;
        lastHeight = panel.rect.height + anchorMin.y - anchorMax.y;

        panel.offsetMax = anchorMax;
        panel.offsetMin = anchorMin;

        updated = true;
    }
}
