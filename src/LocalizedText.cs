/*
 * Fills the Text component on this object with the localized string for key when it starts.
 */
using UnityEngine;
using UnityEngine.UI;

public class LocalizedText : MonoBehaviour {

	public string key;
	public string defaultEnglish;

	void Start()
	{
		Text t = gameObject.GetComponent<Text>();	
		t.text = LocalizationManager.GetLocalizedValue(key,defaultEnglish);
	}


}
