/*
 * Each time the object is enabled, spawns amount star particles under it and spreads them around
 * rectTRN's perimeter by index. It passes the canvas scale along so their motion matches the
 * scaled canvas.
 */
using UnityEngine;

public class StarParty : MonoBehaviour {
    public Transform particlePrefab;
    public int amount = 20;
    public RectTransform rectTRN;

    void OnEnable() {
        // Spawns nothing until GameManager exists, because the scale comes from its canvas.
        if (GameManager.instance == null) {
            return;
        }
        float scale = GameManager.instance.canvasTransform.localScale.x;
        for (int i = 0; i < amount; i++) {
            RectTransform star = Instantiate(particlePrefab) as RectTransform;
            star.SetParent(transform);
            star.gameObject.SetActive(true);
            star.localScale = Vector3.one;
            star.GetComponent<StarParticle>().Init(rectTRN, i, amount, scale);
        }
    }
}
