/*
 * Drives the settings menu: a settings button that unfolds sound, vibration and restore buttons,
 * plus avatar and no-ads buttons. Reset reads the sound and vibration states from PlayerPrefs and
 * applies the audio snapshot. It also rebuilds the buttons list and layout, which the open and
 * close coroutines consult. Buttons grow and shrink through scale coroutines started by name, so
 * later calls can stop them midway. The no-ads purchase goes through IAPManager; its events are
 * handled only while this component is enabled, and it is created again on resume when
 * unavailable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;
using UnityEngine.Audio;
using TapticPlugin;

public class SettingsButton : MonoBehaviour
{
    public static SettingsButton instance;
    public static SoundState soundState;
    public static VibrateState vibrateState;
    public Image soundIcon, vibrateIcon;
    public Sprite[] soundSprites, vibrateSprites;
    public AudioMixerSnapshot[] snapshots;

    /// <summary>
    /// isShowing tracks whether the submenu is open; isHidden tracks whether the main buttons are
    /// hidden.
    /// </summary>
    bool isShowing;
    bool isHidden;
    bool gdprOn;

    public Button settingsButton, soundButton, vibratebutton, gdprButton, noAdsButton, restoreButton, avatarButton;
    public GameObject title;
    public List<Button> buttons;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        // Every button starts at zero scale. The GDPR button is switched off before Reset, so the
        // layout leaves it out.
        settingsButton.transform.localScale = Vector3.zero;
        soundButton.transform.localScale = Vector3.zero;
        vibratebutton.transform.localScale = Vector3.zero;
        gdprButton.transform.localScale = Vector3.zero;
        noAdsButton.transform.localScale = Vector3.zero;
        restoreButton.transform.localScale = Vector3.zero;
        avatarButton.transform.localScale = Vector3.zero;

        isHidden = true;
        gdprButton.gameObject.SetActive(false);
        Reset();

        StartCoroutine(InitCoroutine());
    }

    private void OnEnable()
    {
        // These events are static, so unsubscribing in OnDisable keeps them from calling handlers
        // on a disabled or destroyed object.
        IAPManager.OnConnectionSucceeded += HandleOnConnectionSucceeded;
        IAPManager.OnPurchaseIAPSucceeded += HandleOnPurchaseIAPSucceeded;
        IAPManager.OnPurchaseIAPFailed += HandleOnPurchaseIAPFailed;
    }

    private void OnDisable()
    {
        IAPManager.OnConnectionSucceeded -= HandleOnConnectionSucceeded;
        IAPManager.OnPurchaseIAPSucceeded -= HandleOnPurchaseIAPSucceeded;
        IAPManager.OnPurchaseIAPFailed -= HandleOnPurchaseIAPFailed;
    }

    void OnApplicationPause(bool paused)
    {
        // On resume, a store that was unavailable is initialised again.
        if (!paused)
        {
            if (IAPManager.notAvailable)
            {
                StartCoroutine(InitCoroutine());
            }
        }
    }

    IEnumerator InitCoroutine()
    {
        yield return new WaitForSeconds(0.1f);

        new IAPManager(new List<IAPInfo>(){
            new IAPInfo("com.alvara.duckrace.noads", false),
        });
    }

    public void PurchaseProduct(string product_id)
    {
        // In the editor, success is simulated at once. With no store, a tap only restarts
        // initialisation. Otherwise the result arrives through the IAPManager events.
        if (Application.isEditor)
        {
            HandleOnPurchaseIAPSucceeded(product_id, "");
            return;
        }

        if (IAPManager.notAvailable)
        {
            StartCoroutine(InitCoroutine());
            return;
        }

        IAPManager.instance.InitiatePurchase(product_id);
    }

    void HandleOnPurchaseIAPSucceeded(string product_id, string purchaseToken)
    {
        Debug.Log(name + "->HandleOnPurchaseIAPSucceeded " + product_id);

        // Any product id is handled as the no-ads purchase, the only product InitCoroutine
        // registers. Reset then hides the no-ads button and disables restore.
        GameManager.instance.DidPurchaseNoAds();
        Reset();
    }

    void HandleOnPurchaseIAPFailed(string error)
    {
        Debug.Log(name + "->HandleOnPurchaseIAPFailed " + error, this);
    }

    void HandleOnConnectionSucceeded()
    {
        // Reset re-reads IAPManager.notAvailable, which enables the store buttons once a
        // connection exists.
        Reset();
    }

    public void RestorePurchase()
    {
        if (Application.isEditor)
        {
            return;
        }
        IAPManager.instance.RestorePurchases();
    }

    public void Reset()
    {
        Debug.Log("Reset Settings");

        // The stored ints index the sprite and snapshot arrays directly, so each array needs an
        // entry for every state.
        soundState = (SoundState)PlayerPrefs.GetInt("SoundOn");
        soundIcon.sprite = soundSprites[(int)soundState];
        snapshots[(int)soundState].TransitionTo(0f);

        vibrateState = (VibrateState)PlayerPrefs.GetInt("VibrateOn");
        vibrateIcon.sprite = vibrateSprites[(int)vibrateState];
        vibratebutton.gameObject.SetActive(TapticManager.IsSupport());

        noAdsButton.gameObject.SetActive(!GameManager.instance.noAds);

        // Restore is usable only while ads are still on and the store is available.
        noAdsButton.interactable = !IAPManager.notAvailable;
        restoreButton.interactable = !GameManager.instance.noAds && !IAPManager.notAvailable;

        buttons = new List<Button>();

        buttons.Add(settingsButton);
        buttons.Add(soundButton);
        // activeInHierarchy reflects the SetActive call above, so unsupported vibration and a
        // switched-off GDPR button take no slot.
        if (vibratebutton.gameObject.activeInHierarchy) buttons.Add(vibratebutton);
        if (gdprButton.gameObject.activeInHierarchy) buttons.Add(gdprButton);
        buttons.Add(restoreButton);

        var pos = Vector3.zero;
        // The listed buttons fill two columns 55 apart, and the first column holds index + 1 of
        // them. With settings, sound, vibrate and restore, index is 1, giving (0,0), (0,-55),
        // (55,0) and (55,-55). With three buttons, restore lands at (55,0).
        var index = (buttons.Count - 1) / 2;
        for (var i = 0; i < buttons.Count; i++)
        {
            (buttons[i].transform as RectTransform).anchoredPosition = pos;
            pos.y -= 55;

            if (i == index)
            {
                pos.y = 0;
                pos.x += 55;
            }
        }

        // These two are added after the layout, so they keep their own positions but still count
        // for the Contains checks in HideButtons.
        buttons.Add(avatarButton);
        buttons.Add(noAdsButton);
    }

    public void ToggleSound()
    {
        // Cycles on, then musicOff, then off, then back to on, saving each change at once.
        switch (soundState)
        {
            case SoundState.on:
                soundState = SoundState.musicOff;
                break;
            case SoundState.musicOff:
                soundState = SoundState.off;
                break;
            case SoundState.off:
                soundState = SoundState.on;
                break;
        }

        PlayerPrefs.SetInt("SoundOn", (int)soundState);
        soundIcon.sprite = soundSprites[(int)soundState];
        snapshots[(int)soundState].TransitionTo(0f);
    }

    public void FadeSound(bool soundOn)
    {
        // False mutes with the sound-off snapshot without changing the saved setting.
        snapshots[soundOn ? (int)soundState : (int)SoundState.off].TransitionTo(0f);
    }

    public void ToggleVibrate()
    {
        switch (vibrateState)
        {
            case VibrateState.on:
                vibrateState = VibrateState.off;
                break;
            case VibrateState.off:
                // Turning vibration on gives a medium impact as feedback.
                vibrateState = VibrateState.on;
                TapticManager.Impact(ImpactFeedback.Medium);
                break;
        }

        PlayerPrefs.SetInt("VibrateOn", (int)vibrateState);
        vibrateIcon.sprite = vibrateSprites[(int)vibrateState];
    }

    public void ClickGDPR()
    {
    }

    public void RestoreButtonTapped()
    {
        RestorePurchase();
    }

    public void NoAdsButtonTapped()
    {
        PurchaseProduct("com.alvara.duckrace.noads");
    }

    public void ToggleSettings()
    {
        // Each toggle stops any running animation, so quick taps reverse it from wherever it has
        // reached; opening also stops the buttons still shrinking from a close.
        isShowing = !isShowing;

        if (isShowing)
        {
            StopCoroutine("OpenSettings");
            StopCoroutine("CloseSettings");
            StopCoroutine("HideButton");
            StartCoroutine("OpenSettings");
        }
        else
        {
            StopCoroutine("OpenSettings");
            StopCoroutine("CloseSettings");
            StartCoroutine("CloseSettings");
        }
    }

    public void Show(bool show)
    {
        // Stops pending staggered open or close steps so they can't start button animations after
        // this call.
        StopCoroutine("OpenSettings");
        StopCoroutine("CloseSettings");

        if (show)
        {
            // Showing acts only when the buttons are hidden; the no-ads button is skipped once ads
            // are removed.
            if (isHidden)
            {
                Reset();
                StartCoroutine("ShowButton", settingsButton.gameObject);
                if (!GameManager.instance.noAds) StartCoroutine("ShowButton", noAdsButton.gameObject);
                StartCoroutine("ShowButton", avatarButton.gameObject);
            }
        }
        else if (isShowing)
        {
            // With the submenu open, every listed button shrinks in turn, with the settings button
            // last.
            isShowing = false;
            StartCoroutine("HideButtons");
        }
        else if (!isHidden)
        {
            // With only the main buttons showing, they shrink together and the unread marker is
            // hidden.
            StartCoroutine("HideButton", settingsButton.gameObject);
            StartCoroutine("HideButton", noAdsButton.gameObject);
            StartCoroutine("HideButton", avatarButton.gameObject);
            SkinsButton.instance.HideUnread();
        }
        else
        {
            // Already hidden: the scales are zeroed at once.
            settingsButton.transform.localScale = Vector3.zero;
            avatarButton.transform.localScale = Vector3.zero;
        }

        // This is set last because the branches above test the previous value.
        isHidden = !show;
    }

    IEnumerator OpenSettings()
    {
        // Each button appears 0.1 s after the previous one, and only if Reset listed it.
        if (buttons.Contains(soundButton))
        {
            yield return new WaitForSeconds(0.1f);
            StartCoroutine("ShowButton", soundButton.gameObject);
        }

        if (buttons.Contains(vibratebutton))
        {
            yield return new WaitForSeconds(0.1f);
            StartCoroutine("ShowButton", vibratebutton.gameObject);
        }

        if (buttons.Contains(gdprButton))
        {
            yield return new WaitForSeconds(0.1f);
            StartCoroutine("ShowButton", gdprButton.gameObject);
        }

        if (buttons.Contains(restoreButton))
        {
            yield return new WaitForSeconds(0.1f);
            StartCoroutine("ShowButton", restoreButton.gameObject);
        }
    }

    IEnumerator CloseSettings()
    {
        // Closes in reverse order, 0.05 s apart.
        if (buttons.Contains(restoreButton))
        {
            yield return new WaitForSeconds(0.05f);
            StartCoroutine("HideButton", restoreButton.gameObject);
        }

        if (buttons.Contains(gdprButton))
        {
            yield return new WaitForSeconds(0.05f);
            StartCoroutine("HideButton", gdprButton.gameObject);
        }

        if (buttons.Contains(vibratebutton))
        {
            yield return new WaitForSeconds(0.05f);
            StartCoroutine("HideButton", vibratebutton.gameObject);
        }

        if (buttons.Contains(soundButton))
        {
            yield return new WaitForSeconds(0.05f);
            StartCoroutine("HideButton", soundButton.gameObject);
        }
    }

    IEnumerator HideButtons()
    {
        // With all seven buttons listed, the last shrink starts 0.35 s in and ends 0.85 s in.
        if (buttons.Contains(avatarButton))
        {
            yield return new WaitForSeconds(0.05f);
            StartCoroutine("HideButton", avatarButton.gameObject);
        }

        if (buttons.Contains(noAdsButton))
        {
            yield return new WaitForSeconds(0.05f);
            StartCoroutine("HideButton", noAdsButton.gameObject);
        }

        if (buttons.Contains(restoreButton))
        {
            yield return new WaitForSeconds(0.05f);
            StartCoroutine("HideButton", restoreButton.gameObject);
        }

        if (buttons.Contains(gdprButton))
        {
            yield return new WaitForSeconds(0.05f);
            StartCoroutine("HideButton", gdprButton.gameObject);
        }

        if (buttons.Contains(vibratebutton))
        {
            yield return new WaitForSeconds(0.05f);
            StartCoroutine("HideButton", vibratebutton.gameObject);
        }

        if (buttons.Contains(soundButton))
        {
            yield return new WaitForSeconds(0.05f);
            StartCoroutine("HideButton", soundButton.gameObject);
        }

        if (buttons.Contains(settingsButton))
        {
            yield return new WaitForSeconds(0.05f);
            StartCoroutine("HideButton", settingsButton.gameObject);
        }
    }

    IEnumerator ShowButton(GameObject button)
    {
        float elapsedTime = 0;
        float duration = 0.5f;

        // The button is activated first so it is visible while growing. Clamping elapsedTime makes
        // the last step land exactly on full size.
        button.SetActive(true);

        while (elapsedTime < duration)
        {
            elapsedTime = Mathf.Min(duration, elapsedTime + Time.deltaTime);
            button.transform.localScale = RSLerp.EaseInOutCubic(Vector3.zero, Vector3.one, elapsedTime, duration);
            yield return new WaitForEndOfFrame();
        }

        button.transform.localScale = Vector3.one;
    }

    IEnumerator HideButton(GameObject button)
    {
        float elapsedTime = 0;
        float duration = 0.5f;

        while (elapsedTime < duration)
        {
            elapsedTime = Mathf.Min(duration, elapsedTime + Time.deltaTime);
            button.transform.localScale = RSLerp.EaseInOutCubic(Vector3.one, Vector3.zero, elapsedTime, duration);
            yield return new WaitForEndOfFrame();
        }

        button.transform.localScale = Vector3.zero;
        // The button is deactivated only after reaching zero scale, so an inactive button receives
        // no taps.
        button.SetActive(false);
    }
}
