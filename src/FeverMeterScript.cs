using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FeverMeterScript : MonoBehaviour {

	public static FeverMeterScript instance;

	public RectTransform rTRN;
	public Image bgImage, progressImage, maxImage;

	private float progress;
	private float showProgress;
	private float startProgress;

	public bool feverOn;
	public bool hiding = false;

	float spread = 360;

	// Use this for initialization
	void Awake() {

		instance = this;

		//Set flame fill = zero
		progressImage.fillAmount = 0;

		//Set bg fill = 1
		bgImage.fillAmount = 1 * (spread / 360);

		//Hide
		bgImage.gameObject.SetActive(false);
	}

	void LateUpdate()
	{

		//Get position of player car
		Vector2 ViewportPosition = Camera.main.WorldToViewportPoint(GameManager.instance.playerCar.transform.position);
		// Converts viewport 0-1 coordinates to canvas units offset by the pivot, so a centred
		// pivot puts viewport 0.5 at anchored position 0.
		Vector2 WorldObject_ScreenPosition = new Vector2(
			((ViewportPosition.x * GameManager.instance.canvasTransform.sizeDelta.x) - (GameManager.instance.canvasTransform.sizeDelta.x * GameManager.instance.canvasTransform.pivot.x)),
			((ViewportPosition.y * GameManager.instance.canvasTransform.sizeDelta.y) - (GameManager.instance.canvasTransform.sizeDelta.y * GameManager.instance.canvasTransform.pivot.y)));

		//Move to the car's position
		rTRN.anchoredPosition = WorldObject_ScreenPosition;
	}

	public void Reset()
	{
		// Ignored while a drain is already running, so repeated resets never stack coroutines.
		if(!hiding)
			StartCoroutine("StopProgress_CR");
	}

	public void Hide()
	{
		//Hide
	    bgImage.gameObject.SetActive(false);
	}


	//Set progress (0 - 1)
	public void SetProgress(float progress) {

		// While recording, updates are dropped and the meter never shows.
		if (GameManager.instance.recordVideo)
			return;

		// A new value cancels an in-progress drain and restores full colours below, so the meter
		// snaps back instead of fading out.
		if (hiding)
		{
			hiding = false;
			StopCoroutine("StopProgress_CR");
		}

		//Enable bg
		bgImage.gameObject.SetActive(true);

		//Set progress image fill = the progress
		progressImage.fillAmount = progress * (spread / 360);

		//Set alpha of the bg
		bgImage.color = Color.black;

		//Set alpha of the max image
		Color maxColor = Color.white;
		maxColor.a = 0.5f;
		maxImage.color = maxColor;

		//Disable if progress is zero
		if (progress == 0.0f)
		{
			bgImage.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Drains the fill over a time equal to the current progress in seconds (0.6 fill takes 0.6 s),
	/// then fades the bg and max image out over one second before disabling. Sets hiding for its
	/// whole run.
	/// </summary>
	IEnumerator StopProgress_CR()
	{
		hiding = true;

		//Slowly drop progress to zero and disapper
		float startProgress = progressImage.fillAmount / (spread / 360);
		float endProgress = 0;

		//Define ease time
		float elapsedTime = 0.0f;
		float duration = startProgress * 1.0f;

		while (elapsedTime < duration)
		{
			elapsedTime = Mathf.Min(duration, elapsedTime + Time.deltaTime);

			//Apply easing
			float value = RSLerp.EaseInOutCubic(startProgress, endProgress, elapsedTime, duration);

			//Set progress image fill = the progress
			progressImage.fillAmount = value * (spread / 360);

			yield return new WaitForEndOfFrame();
		}

		Color colorBlack = Color.black;
		Color colorWhite = Color.white;
		elapsedTime = 0.0f;
		duration = 1.0f;

		while (elapsedTime < duration)
		{
			elapsedTime = Mathf.Min(duration, elapsedTime + Time.deltaTime);

			//Apply easing
			float alpha = RSLerp.EaseInOutCubic(1, 0, elapsedTime, duration);

			//Lerping bg alpha
			colorBlack.a = alpha;
			// The max image fades at half the bg alpha, matching the 0.5 it is given in
			// SetProgress.
			colorWhite.a = alpha / 2;

			//Set color
			bgImage.color = colorBlack;
			maxImage.color = colorWhite;

			yield return new WaitForEndOfFrame();
		}

		//Disable bg
		bgImage.gameObject.SetActive(false);

		hiding = false;
	}
}
