/*
 * Places one row of a vertical ranking list and animates it one slot up or down. Rows are 42 units
 * apart and positioned by their distance from maxIndex, so the row with index equal to maxIndex
 * sits at the top. The player's row uses InitMe, which adds a 20-unit leftward offset that later
 * moves keep.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AvatarTopListItemScript : MonoBehaviour
{
	public Text label;
	RectTransform rTRN;
	public Sprite[] countriesImages;
	public string[] names;
	public Image image;
	int maxIndex;
	int index;
	Vector2 offset;

	public void Init(int index, int maxIndex)
	{
		this.index = index;
		this.maxIndex = maxIndex;
		transform.localScale = Vector3.one;

		// Modulo wraps the index over the arrays; for example, index 7 with 5 names uses names[2].
		label.text = names [index%names.Length];
		image.sprite = countriesImages [index%countriesImages.Length];

		rTRN = transform as RectTransform;
		rTRN.anchoredPosition = (Vector2.down * 42f * (maxIndex - index)) + offset;
	}

	public void InitMe(int index, int maxIndex)
	{
		this.index = index;
		this.maxIndex = maxIndex;
		transform.localScale = Vector3.one;

		label.text = "You";
		// Uses image index 4, so countriesImages needs at least five entries.
		image.sprite = countriesImages [4];
		offset = Vector2.left * 20f;

		rTRN = transform as RectTransform;
		rTRN.anchoredPosition = (Vector2.down * 42f * (maxIndex - index)) + offset;
	}

	public void MoveDown()
	{
		StartCoroutine ("Move_CR", -1);
	}

	public void MoveUp()
	{
		StartCoroutine ("Move_CR", 1);
	}

	IEnumerator Move_CR(int dir)
	{
		// MoveUp raises index by one and moves the row up 42 units; for example, with maxIndex 10,
		// going from index 8 to 9 moves y from -84 to -42.
		index+=dir;
		Vector2 startPos = rTRN.anchoredPosition;
		Vector2 endPos = (Vector2.down * 42f * (maxIndex - index))+offset;
		float duration = 0.5f;
		float elapsedTime = 0f;
		while (elapsedTime < duration)
		{
			elapsedTime = Mathf.Min (duration, elapsedTime + Time.deltaTime);
			rTRN.anchoredPosition = RSLerp.EaseInOutCubic (startPos, endPos, elapsedTime, duration);
			yield return new WaitForEndOfFrame ();
		}
		rTRN.anchoredPosition = endPos;
	}
}
