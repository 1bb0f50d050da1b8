/*
 * Shows a ten-level stage strip for the player's current level. Earlier levels get a check, the
 * current one an outline, later ones their number, and the stage and next-stage images wrap around
 * stageImages.
 */
using UnityEngine;
using UnityEngine.UI;

public class StageScript : MonoBehaviour {
    public Image stageImage;
    public Image nextStageImage;
    public GameObject container;
    public LevelScript[] levels;
    public Sprite[] stageImages;

    void Start() {
        Hide();
    }

    public void Show(bool won) {
        container.SetActive(true);
        // Levels are 1-based. For example, level 23 gives stage 2, startLevel 20 and inStageLevel
        // 2, so the slots read 21 to 30 with the third outlined.
        int stage = Mathf.FloorToInt((GameManager.instance.playerData.level - 1) / 10);
        int startLevel = stage * 10;
        int inStageLevel = (10 + GameManager.instance.playerData.level - 1) % 10;
        stageImage.sprite = stageImages[stage % stageImages.Length];
        nextStageImage.sprite = stageImages[(stage + 1) % stageImages.Length];
        for (int i = 0; i < 10; i++) {
            levels[i].outline.SetActive(i == inStageLevel);
            levels[i].check.SetActive(i < inStageLevel);
            levels[i].label.gameObject.SetActive(i >= inStageLevel);
            int level = startLevel + i + 1;
            levels[i].label.text = level.ToString();
        }
        if (won) {
            Won();
        }
    }

    public void Hide() {
        container.SetActive(false);
    }

    private void Won() {
        // Same formula as in Show, so only the outlined slot plays its win effect.
        int inStageLevel = (10 + GameManager.instance.playerData.level - 1) % 10;
        levels[inStageLevel].Won();
    }
}
