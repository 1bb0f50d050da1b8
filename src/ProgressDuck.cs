/*
 * Moves a marker along a horizontal bar to follow one duck's roadProgress, treating 105 as the
 * full length. It shows a crown while that duck is first and pulses the duck icon when Highlight
 * is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ProgressDuck : MonoBehaviour {
	
	public RectTransform rTRN;
	public RectTransform parentRTRN;
	public Image sliceImage;
	public Image duckImage;
	public Image crownImage;
	public Image progressImage;
	public PlayerCar duck;

	void Start () {
		// Update uses the parent's width to turn progress into position, so the parent must be a
		// RectTransform.
		parentRTRN = rTRN.parent as RectTransform;
	}

	public void Init(PlayerCar duck, Color color)
	{
		this.duck = duck;
		sliceImage.color = color;
		duckImage.color = color;
	}
	
	void Update () {
		crownImage.gameObject.SetActive (duck.isFirst);
		// For example, roadProgress 52.5 on a parent 400 units wide puts the marker at x 200,
		// halfway along.
		rTRN.anchoredPosition = Vector2.right * duck.roadProgress*parentRTRN.rect.width/105f;
		// The fill image is optional; Unity's null check skips it when it is not assigned.
		if (progressImage)
		{
			progressImage.fillAmount = duck.roadProgress/105f;
		}
	}

	public void Highlight()
	{
		// Skipped on an inactive object, where a coroutine cannot start.
		if (gameObject.activeInHierarchy)
		{
			StartCoroutine ("Scale", duckImage.transform);
		}
	}

	public void Failed()
	{
	}

	public void Succeeded()
	{
		
	}

	Vector3 startScale;
	/// <summary>
	/// Grows the part from 0.75 to 1.5 scale in a quarter second, then eases it back to 1 in
	/// another quarter second.
	/// </summary>
	IEnumerator Scale(Transform part)
	{
		startScale = Vector3.one * 0.75f;
		Vector3 endScale = Vector3.one * 1.5f;
		float elapsedTime = 0f;
		float duration = 0.25f;
		while (elapsedTime < duration)
		{
			elapsedTime = Mathf.Min (duration, elapsedTime + Time.deltaTime);
			part.localScale = RSLerp.EaseInCubic (startScale, endScale, elapsedTime, duration);
			yield return new WaitForEndOfFrame ();
		}

		startScale = endScale;
		endScale = Vector3.one;
		elapsedTime = 0f;
		duration = 0.25f;
		while (elapsedTime < duration)
		{
			elapsedTime = Mathf.Min (duration, elapsedTime + Time.deltaTime);
			part.localScale = RSLerp.EaseOutCubic (startScale, endScale, elapsedTime, duration);
			yield return new WaitForEndOfFrame ();
		}
	}
}
