/*
 * Picks a display language at startup and looks up translated strings in the local database,
 * pulling new translations from the server. The first instance to wake becomes the static instance
 * and maps the system language to a two-letter code, English by default, unless a stored override
 * replaces it. Start posts the language and the stored localization version; the success callback
 * saves the returned version and inserts or updates each returned item. Lookups try the chosen
 * language, then English, then the supplied default or the key wrapped in exclamation marks.
 */
using UnityEngine;
using SimpleJSON;

public class LocalizationManager : MonoBehaviour {

	public static LocalizationManager instance;
	public string language;

	void Awake()
	{
		// Later instances leave the static instance alone and never set their own language.
		if(instance==null)
		{
			instance = this;			
			language = "en";

			switch(Application.systemLanguage)
			{
				case SystemLanguage.German: language = "de";break;
				case SystemLanguage.English: language = "en";break;
                case SystemLanguage.Spanish: language = "es";break;
				case SystemLanguage.French:  language = "fr";break;
                case SystemLanguage.Italian:  language = "it";break;
                case SystemLanguage.Japanese:  language = "ja";break;
                case SystemLanguage.Korean:  language = "ko";break;
                case SystemLanguage.Portuguese:  language = "pt";break;
                case SystemLanguage.Russian:  language = "ru";break;
				case SystemLanguage.Swedish:  language = "sv";break;

                case SystemLanguage.Chinese:
                    language = "zh"; break;
            }
			// A language chosen with RestartAppWithLanguage wins over the system language.
			if(PlayerPrefs.GetString("language_test","")!="")
			{
				language = PlayerPrefs.GetString("language_test");
			}
		}
	}

	void Start()
	{
		// GameManager.instance.localDB must already exist when this Start runs.
		SyncLocalization(GameManager.instance.localDB.GetVersion("localization"));
	}

	public void SyncLocalization(string last_sync)
	{
		WWWFormWithChecksum form = new WWWFormWithChecksum();
		form.AddField("language",language);
		form.AddField("last_sync",last_sync);

		RSPostServer.Post(LocalDB.server_url + "sync_localization.php",form,SyncLocalizationSucceeded);

	}

	public static string GetLocalizedValue(string key,string defaultEnglish = null)
	{
		if(key=="")
		{
			Debug.Log("LocalizationManager GetLocalizedValue empty key");
			return "";
		}

		// Goes through the static instance, so a LocalizationManager must have woken first.
		string language = instance.language;		
		if(defaultEnglish == null)
		{
			// Key "title" with no default gives "!title!", so the key itself shows in the text.
			defaultEnglish = "!"+key+"!";
		}


		LocalDB.LocalizationLanguage item = GameManager.instance.localDB.GetLocalizationForKey(key,language);
		if(item!=null)
			return item.val;

		if(language !="en")
		{
			item = GameManager.instance.localDB.GetLocalizationForKey(key,"en");	
			if(item!=null)
				return item.val;
		}
		return defaultEnglish;
	}


	private void SyncLocalizationSucceeded(JSONNode json, WWW www, WWWFormWithChecksum form)
	{
		if(json["error"].AsInt==0)
		{
			// Any nonzero status is applied; rows are updated or inserted one by one, and existing
			// rows are not cleared first.
			if(json["status"].AsInt != 0)
			{
				string last_sync = (string)json["last_sync"];

				GameManager.instance.localDB.UpdateVersion("localization",last_sync);

				
				for(int i=0;i<json["items"].Count;i++)
				{
					JSONNode item = json["items"][i];
					GameManager.instance.localDB.UpdateLocalization((string)item["key"],(string)item["language"],(string)item["val"]);
				}

				
			} 

		}
	}

	/// <summary>
	/// Only stores the choice; the current language stays until Awake reads language_test on the
	/// next launch.
	/// </summary>
	public void RestartAppWithLanguage(string language)
	{
		PlayerPrefs.SetInt("GDPR",0); // So we show GDPR screen again at start
		PlayerPrefs.SetString("language_test",language); // Which language we want at start
    }

}
