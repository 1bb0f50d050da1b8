/*
 * Shows one skin in a popup in three styles: locked with its goal and progress, unlocked
 * information, and an unlock celebration with rays, stars and sound. Each Show method fills the
 * texts and sprites, then starts Scale, which activates the panel and bounces it from 0.75 to full
 * size over half a second. Hide stops that coroutine and switches everything off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AvatarPopup : MonoBehaviour
{
	public static AvatarPopup instance;
	public GameObject popupBG;
	public GameObject fade;
	public GameObject starParty;
	public GameObject rays;
	public Text title;
	public Text description;
	Avatardata avatardata;
	public Image avatarImage;
	public Image avatarBG;
	public AudioSource aSource;

	void Awake()
	{
		instance = this;
	}

	public void ShowLocked(Avatardata avatardata)
	{
		// Only ShowLocked sets this, and UpdateTime later divides by this entry's target.
		this.avatardata = avatardata;

		StartCoroutine ("Scale", 0f);
		title.text = avatardata.title;
		string description = avatardata.description;
		if (avatardata.showProgress)
		{
			// For example, value 3 with target 10 appends " (3/10)".
			description += string.Format (" ({0}/{1})", avatardata.value, avatardata.target);
		}

		this.description.text = description;
		// The locked sprite is the background; the avatar image over it is filled to the progress
		// fraction and drawn at 40% opacity.
		avatarBG.sprite = Resources.Load<Sprite> ("Avatars/" + avatardata.avatarName + "_locked");
		avatarImage.sprite = Resources.Load<Sprite> ("Avatars/" + avatardata.avatarName);
		// The target > 0 guard avoids dividing by zero; for example, 3 of 10 fills 0.3.
		if (avatardata.target > 0 && avatardata.showProgress)
		{
			avatarImage.fillAmount = 1f * avatardata.value / avatardata.target;
		}
		else
		{
			avatarImage.fillAmount = 0f;
		}

		Color c = Color.white;
		c.a = 0.4f;
		avatarImage.color = c;
		fade.SetActive (true);
	}

	public void UpdateTime(int elapsedTime)
	{
		// Used for timed skins while CountDown runs; for example, 21600 of 43200 seconds fills
		// half and passes the 21600 remaining seconds to ToTimeLeft.
		avatarImage.fillAmount = 1f * elapsedTime / avatardata.target;
		description.text = (avatardata.target - elapsedTime).ToTimeLeft ();
	}

	public void ShowUnlocked(Avatardata avatardata)
	{
		StartCoroutine ("Scale", 0f);
		title.text = avatardata.title;
		// The extra arguments only matter if the stored description still contains {0} or {1}
		// placeholders.
		description.text = string.Format(avatardata.description, avatardata.value, avatardata.target);
		avatarBG.sprite = Resources.Load<Sprite> ("Avatars/" + avatardata.avatarName + "_locked");
		avatarImage.sprite = Resources.Load<Sprite> ("Avatars/" + avatardata.avatarName);
		avatarImage.fillAmount = 1f;
		avatarImage.color = Color.white;

		fade.SetActive (true);
	}

	public void Unlock(Avatardata avatardata)
	{
		// Any wait above zero also makes Scale play the sound, so only the unlock popup is delayed
		// and has a sound.
		StartCoroutine ("Scale", 0.25f);
		title.text = "UNLOCKED\n"+avatardata.title;
		description.text = string.Format(avatardata.description, avatardata.value, avatardata.target);
		avatarBG.sprite = Resources.Load<Sprite> ("Avatars/" + avatardata.avatarName + "_locked");
		avatarImage.sprite = Resources.Load<Sprite> ("Avatars/" + avatardata.avatarName);
		avatarImage.fillAmount = 1f;
		avatarImage.color = Color.white;

		rays.SetActive (true);
		starParty.SetActive (true);
		fade.SetActive (true);
	}

	public void Hide()
	{
		popupBG.SetActive (false);
		StopCoroutine ("Scale");
		rays.SetActive (false);
		starParty.SetActive (false);
		fade.SetActive (false);
	}

	IEnumerator Scale(float wait)
	{
		yield return new WaitForSeconds (wait);
		if (wait > 0f)
		{
			aSource.Play ();
		}
		popupBG.SetActive (true);
		Vector3 startScale = Vector3.one * 0.75f;
		Vector3 endScale = Vector3.one;
		float elapsedTime = 0f;
		float duration = 0.5f;
		while (elapsedTime < duration)
		{
			// Clamping to duration makes the last frame land exactly on the end scale.
			elapsedTime = Mathf.Min (duration, elapsedTime + Time.deltaTime);
			popupBG.transform.localScale = RSLerp.EaseOutBounce (startScale, endScale, elapsedTime, duration);
			yield return new WaitForEndOfFrame ();
		}
	}
}
