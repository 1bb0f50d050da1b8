/*
 * Shows one-time tutorial tips: a full popup through Show and a small banner through ShowMiniTip.
 * Both use the TipType value as an index into parallel text and sprite collections. The indices
 * already shown are stored in PlayerPrefs as comma-separated lists, so each tip appears at most
 * once across sessions. Presses close tips through both the MouseManager event and Update polling,
 * except that a slowdown mini tip closes on release. Hide clears both current types, stops the
 * pop-in and restores Time.timeScale after a pausing mini tip.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class TipManager : MonoBehaviour {
    public static TipManager instance;
    public List<int> shown = new List<int>();
    public List<int> shownMinis = new List<int>();
    public GameObject popup;
    public GameObject mini;
    public GameObject restart;
    public GameObject hand;
    public GameObject miniHand;
    public Image illustration;
    public Image miniIllustration;
    public Text label;
    public Text miniLabel;
    public Text restartText;
    public Sprite[] sprites;
    public Sprite[] miniSprites;
    /// <summary>
    /// Read by (int)TipType, so its order must match the enum and the sprite arrays.
    /// </summary>
    public List<string> texts;
    public List<string> miniTexts;
    TipType currentType;
    TipType currentMiniType;

    void Awake() {
        instance = this;
        // These English strings are fallbacks when no localized value is found for the tiptext or
        // minitip key.
        texts = new List<string>() {
            "NO STEERING! ONLY PRESS FOR SPEED, RELEASE TO SLOW DOWN",
            "A QUICK RELEASE IN CURVES MAKE YOU STAY ON TRACK!",
            "COLORED CURVES GIVE SPEED BOOSTS BUT THEY ARE SLIPPERY",
            "HIT THE BOSS 3 TIMES TO WIN",
            "TAP WHILE IN AIR TO DOUBLE JUMP!"
        };

        miniTexts = new List<string>() {
            "REMEMBER, NO STEERING!",
            "RELEASE TO SLOW DOWN!",
            "RUN RAMPS FOR FEVER",
            "HIT THE BOSS 3 TIMES",
            "TAP WHILE IN AIR TO DOUBLE JUMP!"
        };
    }

    void Start() {
        LoadShown();
        Hide();
        MouseManager.OnMouseButtonEvent += OnMouseButton;
    }

    void OnDestroy() {
        MouseManager.OnMouseButtonEvent -= OnMouseButton;
    }

    void OnMouseButton(bool pressed) {
        // A press never closes a slowdown popup; Close handles that case instead.
        if (currentType != TipType.none && currentType != TipType.slowdown) {
            if (pressed) {
                Hide();
            }
        }
        if (currentMiniType != TipType.none) {
            if (currentMiniType != TipType.slowdown) {
                if (pressed) {
                    Hide();
                }
            } else {
                if (!pressed) {
                    Hide();
                }
            }
        }
    }

    public void Hide() {
        currentType = TipType.none;
        currentMiniType = TipType.none;
        StopCoroutine("Scale");
        popup.SetActive(false);
        mini.SetActive(false);
        restart.SetActive(false);
        // Undoes the pause that ShowMiniTip sets for indices 1 and 4.
        if (Time.timeScale < 1) {
            Time.timeScale = 1;
        }
    }

    void LoadShown() {
        // A missing key yields an empty string, which splits into one empty entry that the check
        // skips. A stored "0,2" becomes [0, 2].
        List<string> _shown = PlayerPrefs.GetString("shown").Split(',').ToList();
        shown = new List<int>();
        for (int i = 0; i < _shown.Count; i++) {
            if (!string.IsNullOrEmpty(_shown[i])) {
                shown.Add(int.Parse(_shown[i]));
            }
        }
        List<string> _shownMinis = PlayerPrefs.GetString("shownMinis").Split(',').ToList();
        shownMinis = new List<int>();
        for (int i = 0; i < _shownMinis.Count; i++) {
            if (!string.IsNullOrEmpty(_shownMinis[i])) {
                shownMinis.Add(int.Parse(_shownMinis[i]));
            }
        }
        // Writes the parsed lists straight back in the same comma-joined form.
        SaveShown();
    }

    void SaveShown() {
        List<string> _shown = new List<string>();
        for (int i = 0; i < shown.Count; i++) {
            _shown.Add(shown[i].ToString());
        }
        string joinedShown = string.Join(",", _shown.ToArray());
        PlayerPrefs.SetString("shown", joinedShown);
        List<string> _shownMinis = new List<string>();
        for (int i = 0; i < shownMinis.Count; i++) {
            _shownMinis.Add(shownMinis[i].ToString());
        }
        string joinedShownMinis = string.Join(",", _shownMinis.ToArray());
        PlayerPrefs.SetString("shownMinis", joinedShownMinis);
        PlayerPrefs.Save();
    }

    public bool Show(TipType type) {
        int index = (int)type;
        // Returns false without touching the UI for a tip already shown, so callers can tell
        // whether a popup opened.
        if (shown.Contains(index)) {
            return false;
        }
        // Recorded before display and saved at the end, so the tip never reappears even if it is
        // closed at once.
        shown.Add(index);
        currentType = type;
        // Index 0 gets a start prompt and every other tip a restart prompt. The English string
        // serves as both the localization key and the fallback.
        string restartTextValue = index == 0 ? "TAP TO START" : "TAP TO RESTART";
        restartText.text = LocalizationManager.GetLocalizedValue(restartTextValue, restartTextValue);
        string tipKey = "tiptext" + index.ToString();
        string text = texts[index];
        label.text = LocalizationManager.GetLocalizedValue(tipKey, text);
        illustration.sprite = sprites[index];
        // The popup itself is switched on inside Scale after a 0.25 s delay.
        StartCoroutine("Scale");
        hand.SetActive(index == 1 || index == 4);
        SaveShown();
        return true;
    }

    public void ShowMiniTip(TipType type) {
        int index = (int)type;
        if (shownMinis.Contains(index)) {
            return;
        }
        currentMiniType = type;
        shownMinis.Add(index);
        string minitipKey = "minitip" + index.ToString();
        string miniText = miniTexts[index];
        miniLabel.text = LocalizationManager.GetLocalizedValue(minitipKey, miniText);
        miniIllustration.sprite = miniSprites[index];
        miniHand.SetActive(index == 1 || index == 4);
        mini.SetActive(true);
        // Mini tips 1 and 4 freeze game time until Hide resets it.
        if (index == 1 || index == 4) {
            Time.timeScale = 0;
        }
        SaveShown();
    }

    void Update() {
        if (currentType != TipType.none && currentType != TipType.slowdown) {
            if (MouseManager.mouseButtonDown || Input.GetKeyDown("space")) {
                Hide();
            }
        }
        if (currentMiniType != TipType.none) {
            if (currentMiniType != TipType.slowdown) {
                if (MouseManager.mouseButtonDown || Input.GetKeyDown("space")) {
                    Hide();
                }
            } else {
                if (MouseManager.mouseButtonUp || Input.GetKeyUp("space")) {
                    Hide();
                }
            }
        }
    }

    public void Close() {
        // A slowdown popup ends the run with gameOver before hiding; every close then forwards a
        // touch to GameManager.
        if (currentType == TipType.slowdown) {
            GameManager.instance.ChangeState(GameManager.GameState.gameOver);
        }
        Hide();
        GameManager.instance.TouchBegan(true);
    }

    IEnumerator Scale() {
        yield return new WaitForSeconds(0.25f);
        popup.SetActive(true);
        Vector3 startScale = Vector3.one * 0.75f;
        Vector3 endScale = Vector3.one;
        float elapsedTime = 0;
        float duration = 0.5f;
        while (elapsedTime < duration) {
            elapsedTime = Mathf.Min(duration, elapsedTime + Time.deltaTime);
            popup.transform.localScale = RSLerp.EaseOutBounce(startScale, endScale, elapsedTime, duration);
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(0.25f);
        // The restart prompt appears 0.25 s after the bounce, except for swipe and slowdown tips.
        if (currentType != TipType.swipe && currentType != TipType.slowdown) {
            restart.SetActive(true);
        }
    }
}
