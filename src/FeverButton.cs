/*
 * Runs a fever button as a state machine. While rising, progress fills; reaching 1 switches to
 * full. A press or pointer enter while full starts fever on the player car and switches to
 * running. Reset drains the bar over up to one second, then returns to rising. Input and progress
 * are ignored in the states that do not handle them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FeverButton : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler
{
	public static FeverButton instance;

	public Animator anim;
	public GameObject feverGroup;
	public GameObject feverText;
	public GameObject feverRays;
	public Image progressImage;
	float progress;
	/// <summary>
	/// new FeverState() gives the enum's zero value, rising.
	/// </summary>
	FeverState state = new FeverState ();

	enum FeverState
	{
		rising,
		full,
		running,
		resetting
	};

	void Awake()
	{
		instance = this;
	}

	void Start()
	{
		Reset ();
	}

	public void Reset()
	{
		switch (state)
		{
			case FeverState.rising:
			case FeverState.running:
			case FeverState.full:
				// A coroutine cannot start on an inactive object, so in that case the drain and
				// the state change are skipped.
				if (gameObject.activeInHierarchy)
					StartCoroutine ("StopProgress_CR");
			break;
		case FeverState.resetting:
			//wait
			break;
		}

		// progress is zeroed at once, but a drain started above overwrites it each frame until it
		// reaches zero.
		progress = 0f;
		Hide ();
	}
		

	/// <summary>
	/// Just entering the button triggers fever when it is full, the same as pressing it.
	/// </summary>
	public void OnPointerEnter(PointerEventData eventData)
	{
		switch (state)
		{
		case FeverState.resetting:
			//wait
			break;
		case FeverState.rising:
			//not enabled yet
			break;
		case FeverState.full:
			feverRays.SetActive (true);
			GameManager.instance.playerCar.StartFever ();
			state = FeverState.running;
			break;
		case FeverState.running:
			//already active

			break;
		}
	}

	public void OnPointerDown(PointerEventData eventData)
	{
		switch (state)
		{
		case FeverState.resetting:
			//wait
			break;
		case FeverState.rising:
			//not enabled yet
			break;
		case FeverState.full:
			feverRays.SetActive (true);
			GameManager.instance.playerCar.StartFever ();
			state = FeverState.running;
			break;
		case FeverState.running:
			//already active
			break;
		}
	}

	public void Hide()
	{
		feverText.SetActive(false);
		feverRays.SetActive (false);
	}

	public void AddFever(float fever)
	{
		if (state != FeverState.rising)
		{
			return;
		}
		progress += fever;
		progress = Mathf.Clamp01 (progress);
		progressImage.fillAmount = progress;
		// Clamp01 makes any overflow land exactly on 1; for example, 0.9 plus 0.2 unlocks the
		// button.
		if (progress == 1f)
		{
			UnLockButton ();
		}
	}

	/// <summary>
	/// Changes only the displayed fill, not the stored progress that AddFever tests.
	/// </summary>
	public void SetProgress(float progress)
	{
		if (state != FeverState.rising)
		{
			return;
		}
		progressImage.fillAmount = progress;
	}

	public void UnLockButton()
	{
		state = FeverState.full;
		feverText.SetActive(true);
	}

	IEnumerator StopProgress_CR()
	{
		state = FeverState.resetting;
		float startProgress = progressImage.fillAmount;
		float endProgress = 0f;
		float elapsedTime = 0f;
		// Drain time scales with the fill: a full bar takes one second, half a bar takes half a
		// second, and an empty bar skips the loop.
		float duration = startProgress * 1f;
		while (elapsedTime < duration)
		{
			elapsedTime = Mathf.Min (duration, elapsedTime + Time.deltaTime);
			progress = RSLerp.EaseInOutCubic (startProgress, endProgress, elapsedTime, duration);
			progressImage.fillAmount = progress;
			yield return new WaitForEndOfFrame ();
		}
		state = FeverState.rising;
	}
}
