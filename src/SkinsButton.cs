/*
 * Drives a button that flags unread skins from AvatarManager. While unreadSkins is non-empty, a
 * badge, rays and a repeating bounce appear, and the icon shows the avatar for the list's last
 * entry. Enabling the object hides all of these and schedules UpdateUnread two seconds later.
 * UpdateUnread and HideUnread both stop the bounce coroutine, cancel pending invokes and reset the
 * scale, so repeated calls do not stack animations or timers.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class SkinsButton : MonoBehaviour {
    /// <summary>
    /// Assigned in Awake, so with several instances the last one to wake is the one reachable here.
    /// </summary>
    public static SkinsButton instance;
    public Text unreadLabel;
    public GameObject badge;
    public GameObject rays;
    public Image icon;

    void Awake() {
        instance = this;
    }

    void Start() {

    }

    void OnEnable() {
        badge.SetActive (false);
        rays.SetActive (false);
        StopCoroutine ("Scale");
        CancelInvoke ("UpdateUnread");
        Invoke ("UpdateUnread", 2f);
    }

    public void UpdateUnread() {
        int unreadCount = AvatarManager.instance.unreadSkins.Count;
        unreadLabel.text = unreadCount.ToString ();
        StopCoroutine ("Scale");
        CancelInvoke ("UpdateUnread");
        transform.localScale = Vector3.one;

        if (unreadCount == 0) {
            badge.SetActive (false);
            rays.SetActive (false);
        } else {
            // StartCoroutine cannot run on an inactive object. Because Scale is what turns on the
            // badge and rays, they stay hidden while inactive even though the count label updates.
            if (gameObject.activeInHierarchy) {
                StartCoroutine ("Scale");
            }
            // Uses the last unread entry for the icon; with three unread it reads index 2.
            Avatardata avatardata = AvatarManager.instance.GetAvatardata(AvatarManager.instance.unreadSkins [unreadCount - 1]);
            if (avatardata != null) {
                instance.icon.sprite = Resources.Load<Sprite>("Avatars/" + avatardata.avatarName);
            }

        }
    }

    public void HideUnread() {
        StopCoroutine ("Scale");
        CancelInvoke ("UpdateUnread");
        badge.SetActive (false);
        rays.SetActive (false);
        transform.localScale = Vector3.one;
    }

    IEnumerator Scale() {
        Vector3 startScale = Vector3.one * 1.25f;
        Vector3 endScale = Vector3.one;
        badge.SetActive (true);
        rays.SetActive (true);
        // Runs until StopCoroutine: each cycle bounces from 1.25x down to 1x over 0.5 s, then
        // rests 2 s.
        while (true) {
            float elapsedTime = 0;
            float duration = 0.5f;
            while (elapsedTime < duration) {
                transform.localScale = RSLerp.EaseOutBounce (startScale, endScale, elapsedTime, duration); 
                yield return new WaitForEndOfFrame ();
                elapsedTime = Mathf.Min (duration, elapsedTime + Time.deltaTime);
            }
            yield return new WaitForSeconds (2f);
        }
    }

}
