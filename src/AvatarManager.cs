/*
 * Keeps the catalogue of unlockable duck skins, the skins already unlocked, the skins earned but
 * not yet seen, and the chosen skin, and stores all three in PlayerPrefs. Reset builds the
 * catalogue and reloads the saved lists. It then makes sure the first entry is unlocked and a
 * valid skin is selected, and applies that skin to the player car and the skins button. New
 * unlocks go into unreadSkins first; CheckUnRead moves one per call into unlockedSkins while
 * showing the unlock popup. The three timed skins unlock one after another through CountDown,
 * measured from a saved start date that moves forward each time one finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One catalogue entry: the skin ID used in save data, the avatar name used to load sprites, the
/// display texts, the unlock goal in target, progress in value, and the grid cell showing it.
/// </summary>
public class Avatardata
{
	public string skinID;
	public string avatarName;
	public string title;
	public string description;
	public AvatarCell cell;
	/// <summary>
	/// Progress toward target; SetProgress caps it at target.
	/// </summary>
	public int value;
	/// <summary>
	/// For the timed entries this is seconds since startDate; for the others it is a count or a
	/// level.
	/// </summary>
	public int target;
	/// <summary>
	/// When true, the locked popup appends value/target to the description.
	/// </summary>
	public bool showProgress;

	public Avatardata(string skinID, string avatarName, string title, string description, int target, bool showProgress = false)
	{
		this.skinID = skinID;
		this.avatarName = avatarName;
		this.title = title;
		// The raw description is passed to the localization lookup as both arguments, and the
		// result is formatted with target, so a {0} placeholder shows the goal. For example,
		// "Reach Ranking Level {0}" with target 5 shows level 5.
		this.description = string.Format (LocalizationManager.GetLocalizedValue (description, description), target);
		this.target = target;
		this.showProgress = showProgress;
	}
}

public class AvatarManager : MonoBehaviour
{
	public static AvatarManager instance;
	public GameObject avatarBG;
	public GameObject avatarFade;
	public SkinsButton skinsButton;

	public Text unreadLabel;
	/// <summary>
	/// Order matters: index 0 is the default skin, and indices 1 to 3 are the timed skins that
	/// TestCountDown walks.
	/// </summary>
	List<Avatardata> avatardataList;
	public Avatardata avatardata;
	/// <summary>
	/// The entry last opened in the popup; CountDown compares against it to decide whether to send
	/// timer updates to the popup.
	/// </summary>
	public Avatardata popupData;
	public AvatarCell avatarCellPrefab;
	public Transform grid;

	/// <summary>
	/// Null until Reset runs; the public methods check this to initialise on demand.
	/// </summary>
	List<string> unlockedSkins;
	/// <summary>
	/// Skins that are earned but whose unlock popup has not yet been shown; CheckUnRead moves them
	/// into unlockedSkins.
	/// </summary>
	public List<string> unreadSkins;

	List<AvatarCell> cells = new List<AvatarCell>();

	public string selectedSkin
	{
		get
		{
			// PlayerPrefs returns an empty string when nothing is saved; Reset replaces empty or
			// unknown IDs with the default skin.
			return PlayerPrefs.GetString("selectedSkin");
		}
		set
		{
			PlayerPrefs.SetString("selectedSkin", value);
		}
	}

	public DateTime startDate
	{
		get
		{
			string startDateString = PlayerPrefs.GetString("startDate");
			// The first read with nothing saved stores the current time, so later reads measure
			// elapsed time from now.
			if (string.IsNullOrEmpty(startDateString))
			{
				startDate = DateTime.Now;
				return DateTime.Now;
			}

			// The fixed 14-digit pattern with invariant culture matches the setter, so parsing
			// works on any device locale.
			return DateTime.ParseExact(startDateString,  "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
		}
		set
		{
			PlayerPrefs.SetString("startDate", value.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
		}
	}

	void Start()
	{
		// SetProgress or UnLockAvatar may already have run Reset; it only runs here if nothing has
		// initialised yet.
		if (unlockedSkins == null)
		{
			Reset ();
		}
		HideGrid ();
	}

	void Reset()
	{
		// Reset can run again, so cells from an earlier grid are destroyed before the list is
		// rebuilt.
		for (int i = 0; i < cells.Count; i++)
		{
			Destroy (cells [i].gameObject);
		}
		cells.Clear ();

		// Timed targets are in seconds; for example, 12*3600 gives 43200 for 12 hours.
		avatardataList = new List<Avatardata>
		{
			new Avatardata("normal", "duck", "The Duck", "Your First Duck", 0, false),
			new Avatardata("12h", "racer", "Racer", "Unlock after 12h", 12*3600, false),
			new Avatardata("24h", "pirate", "Pirate", "Unlock after 24h", 24*3600, false),
			new Avatardata("48h", "viking", "Viking", "Unlock after 48h", 48*3600, false),
			new Avatardata("rank2", "miniboss", "Angry Duck", "Reach Ranking Level {0}", 2, true),
			new Avatardata("boss9", "king", "King", "Beat Boss at Level {0}", 10, false),
			new Avatardata("jump10", "cop", "Cop", "Make {0} Perfects Jumps", 10, true),


			new Avatardata("boss19", "devil", "Devil", "Beat Boss at Level {0}", 20, false),
			new Avatardata("rank5", "bimbo", "Miss Duck", "Reach Ranking Level {0}", 5, true),


			new Avatardata("boss29", "robot", "Robot", "Beat Boss at Level {0}", 30, false),
			new Avatardata("video5", "3d", "Movie Duck", "Watch {0} Revive Videos", 5, true),

			new Avatardata("boss39", "batduck", "Batduck", "Beat Boss at Level {0}", 40, false),
			new Avatardata("rank10", "music", "DJ", "Reach Ranking Level {0}", 10, true),


			new Avatardata("boss49", "ninja", "Ninja", "Beat Boss at Level {0}", 50, false),
			new Avatardata("video50", "thug", "Low Poly", "Watch {0} Revive Videos", 50, true),

			new Avatardata("boss59", "skeleton", "Skeleton", "Beat Boss at Level {0}", 60, false),
			new Avatardata("rank25", "dude", "Dude", "Reach Ranking Level {0}", 25, true),

			new Avatardata("boss69", "seamonster", "Dragon", "Beat Boss at Level {0}", 70, false),
			new Avatardata("jump100", "punk", "Punk", "Make {0} Perfects Jumps", 100, true),

			new Avatardata("boss79", "zombie", "Zombie", "Beat Boss at Level {0}", 80, false),
			new Avatardata("rank50", "baby", "Baby", "Reach Ranking Level {0}", 50, true),

			new Avatardata("boss89", "officeduck", "Suit", "Beat Boss at Level {0}", 90, false),
			new Avatardata("rank100", "unicorn", "Unicorn", "Reach Ranking Level {0}", 100, true),

			new Avatardata("boss99", "pig", "Pig", "Beat Boss at Level {0}", 100, false),
		};

		// This needs avatardataList first, because saved IDs that are not in the catalogue are
		// dropped.
		LoadSkins ();
		// Ensures the default skin is unlocked; on a fresh install it also becomes the selection.
		if (!unlockedSkins.Contains(avatardataList[0].skinID))
		{
			selectedSkin = avatardataList[0].skinID;
			avatardata = avatardataList[0];
			unlockedSkins.Add (selectedSkin);
			SaveSkins ();
		}

		// Covers a saved selection that is empty or no longer in the catalogue by falling back to
		// the default skin.
		if (string.IsNullOrEmpty(selectedSkin) || !AvatarExists(selectedSkin))
		{
			selectedSkin = avatardataList[0].skinID;
			if (!unlockedSkins.Contains(selectedSkin))
			{
				unlockedSkins.Add (selectedSkin);
			}
			avatardata = avatardataList[0];
			SaveSkins ();
		}

		// After the checks above, the selected ID always matches a catalogue entry, so avatardata
		// gets set here.
		for (int i = 0; i < avatardataList.Count; i++)
		{
			if (selectedSkin == avatardataList[i].skinID)
			{
				avatardata = avatardataList[i];
				break;
			}
		}

		GameManager.instance.playerCar.SetupAvatar (avatardata.avatarName);
		SkinsButton.instance.icon.sprite = Resources.Load<Sprite> ("Avatars/" + avatardata.avatarName);

		// Runs the timed-unlock check one second later; UpdateGrid also restarts it.
		Invoke ("TestCountDown", 1f);
	}

	/// <summary>
	/// Linear search by ID, used to filter saved data and to reject unknown unlocks.
	/// </summary>
	public bool AvatarExists(string skinID)
	{
		for (int i = 0; i < avatardataList.Count; i++)
		{
			if (skinID == avatardataList [i].skinID)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns null when no entry has this ID.
	/// </summary>
	public Avatardata GetAvatardata(string skinID)
	{
		for (int i = 0; i < avatardataList.Count; i++)
		{
			if (skinID == avatardataList [i].skinID)
			{
				return avatardataList[i];
			}
		}
		return null;
	}

	void LoadSkins()
	{
		// A missing key reads as an empty string, which splits into one empty item; the
		// AvatarExists filter drops it, along with any ID no longer in the catalogue.
		List<string> tempUnlocked = PlayerPrefs.GetString ("unlocked").Split (',').ToList();
		unlockedSkins = new List<string> ();
		for (int i = 0; i < tempUnlocked.Count; i++)
		{
			if (AvatarExists (tempUnlocked [i]))
			{
				unlockedSkins.Add (tempUnlocked [i]);
			}
		}

		List<string> tempUnread = PlayerPrefs.GetString ("unread").Split (',').ToList();
		unreadSkins = new List<string> ();
		for (int i = 0; i < tempUnread.Count; i++)
		{
			if (AvatarExists (tempUnread [i]))
			{
				unreadSkins.Add (tempUnread [i]);
			}
		}

		// Writes the filtered lists back, so dropped IDs also disappear from storage.
		SaveSkins ();
	}

	void SaveSkins()
	{
		// Saved as comma-joined IDs, the format LoadSkins splits on.
		string skins = string.Join (",", unlockedSkins.ToArray());
		PlayerPrefs.SetString ("unlocked", skins);
		string unreadSkins = string.Join (",", this.unreadSkins.ToArray());
		PlayerPrefs.SetString ("unread", unreadSkins);
		PlayerPrefs.Save ();	
	}


	void Awake()
	{
		instance = this;
	}

	void Update()
	{
	}

	public void ShowGrid()
	{
		avatarBG.SetActive (true);
		// The grid is built before CheckUnRead, so a skin promoted there shows as locked until
		// HidePopup rebuilds the grid.
		UpdateGrid ();
		CheckUnRead ();
		AdsManager.instance.HideBanner ();
	}

	/// <summary>
	/// Shows at most one pending unlock per call, taking the oldest. HidePopup calls this again, so
	/// pending unlocks appear one popup at a time.
	/// </summary>
	void CheckUnRead()
	{
		if (unreadSkins.Count > 0)
		{
			string skinID = unreadSkins [0];
			for (int i = 0; i < avatardataList.Count; i++) {
				if (avatardataList [i].skinID == skinID) {
					// Hides the grid's fade overlay while the popup is up; HidePopup turns it back
					// on.
					avatarFade.SetActive (false);
					AvatarPopup.instance.Unlock (avatardataList [i]);
					AnalyticsManager.instance.UnlockAvatar (skinID, true);
					unlockedSkins.Add (skinID);
					unreadSkins.RemoveAt (0);
					SaveSkins ();
					SkinsButton.instance.UpdateUnread ();
					return;
				}
			}
		}
	}

	/// <summary>
	/// Replaces every cell with a new one per catalogue entry, marks it unlocked or not, and
	/// highlights the selection. It stores each cell on its entry so CountDown can update that
	/// cell's timer.
	/// </summary>
	void UpdateGrid()
	{
		for (int i = 0; i < cells.Count; i++)
		{
			Destroy (cells [i].gameObject);
		}
		cells.Clear ();

		for (int i = 0; i < avatardataList.Count; i++)
		{
			AvatarCell cell = Instantiate (avatarCellPrefab);
			// The scale is reset after reparenting under the grid, because SetParent keeps world
			// scale and can leave a non-unit local scale.
			cell.transform.SetParent (grid);
			cell.transform.localScale = Vector3.one;
			cell.Init (unlockedSkins.Contains (avatardataList[i].skinID), avatardataList[i]);

			if (avatardataList[i].skinID == selectedSkin)
			{
				cell.Select ();
			}

			avatardataList [i].cell = cell;
			cells.Add (cell);
		}

		// Restarts the countdown so it drives the new cells.
		TestCountDown ();
	}

	/// <summary>
	/// Picks the first timed skin that is neither unlocked nor pending, schedules a notification at
	/// startDate plus its target, and runs CountDown for it. For example, with startDate 10:00 and
	/// Racer still locked, the notification fires at 22:00. When all three are done, nothing is
	/// scheduled.
	/// </summary>
	void TestCountDown()
	{
		// Stopping by name first keeps repeated calls from leaving two CountDown loops running.
		StopCoroutine ("CountDown");
		RSLocalNotifications.ResetAppBadgeIcon ();

		if (!unlockedSkins.Contains (avatardataList [1].skinID) && !unreadSkins.Contains (avatardataList [1].skinID))
		{
			DateTime fireTime = startDate.AddSeconds (avatardataList [1].target);
			RSLocalNotifications.SetupNotification ("The Racer Duck is now available.", fireTime);
			StartCoroutine ("CountDown", avatardataList [1]);
		}
		else if (!unlockedSkins.Contains (avatardataList [2].skinID) && !unreadSkins.Contains (avatardataList [2].skinID))
		{
			DateTime fireTime = startDate.AddSeconds (avatardataList [2].target);
			RSLocalNotifications.SetupNotification ("The Pirate Duck is now available.", fireTime);
			StartCoroutine ("CountDown", avatardataList [2]);
		}
		else if (!unlockedSkins.Contains (avatardataList [3].skinID) && !unreadSkins.Contains (avatardataList [3].skinID))
		{
			DateTime fireTime = startDate.AddSeconds (avatardataList [3].target);
			RSLocalNotifications.SetupNotification ("The Viking Duck is now available.", fireTime);
			StartCoroutine ("CountDown", avatardataList [3]);
		}
	}

	/// <summary>
	/// Once a second, computes whole seconds since startDate and sends them to the entry's cell,
	/// and to the popup if that entry is open there. If the target has already passed, the loop
	/// body is skipped and the unlock happens at once.
	/// </summary>
	IEnumerator CountDown(Avatardata avatardata)
	{
		DateTime startTime = startDate;
		int elapsedTime = (int)DateTime.Now.Subtract (startTime).TotalSeconds;
		while (elapsedTime < avatardata.target)
		{
			elapsedTime = (int)DateTime.Now.Subtract (startTime).TotalSeconds;
			if (avatardata.cell != null)
			{
				avatardata.cell.UpdateTime (elapsedTime);
			}
			if (popupData == avatardata)
			{
				AvatarPopup.instance.UpdateTime (elapsedTime);
			}
			yield return new WaitForSeconds (1f);
		}

		// The next timed skin counts from this moment, so Pirate needs a further 24 hours after
		// Racer unlocks, 36 hours in total.
		startDate = DateTime.Now;//save new start date for next one

		// UnLockAvatar calls UpdateGrid, which restarts TestCountDown; it moves on to the next
		// timed skin because this one is now pending.
		UnLockAvatar (avatardata.skinID);
	}

	public void HideGrid()
	{
		avatarBG.SetActive (false);
		AvatarPopup.instance.Hide ();
		if (!GameManager.instance.noAds)
		{
			AdsManager.instance.ShowBanner ();
		}
		// Refreshes the button icon from the current selection.
		SkinsButton.instance.icon.sprite = Resources.Load<Sprite> ("Avatars/" + avatardata.avatarName);
	}
		
	/// <summary>
	/// An unlocked skin that is already selected opens its info popup. Another unlocked skin
	/// becomes the selection, is saved and applied to the car, and the screen closes. A locked skin
	/// opens the locked popup with its goal.
	/// </summary>
	public void SelectAvatar(Avatardata avatardata)
	{
		if (unlockedSkins.Contains (avatardata.skinID))
		{
			if (selectedSkin == avatardata.skinID)
			{
				avatarFade.SetActive (false);
				popupData = avatardata;
				AvatarPopup.instance.ShowUnlocked (avatardata);
				return;
			}
			selectedSkin = avatardata.skinID;
			// The grid is rebuilt before closing so the highlight follows the new selection.
			UpdateGrid ();
			HideGrid ();
			// HideGrid set the icon from the previous entry, so the icon is set again after
			// avatardata changes.
			this.avatardata = avatardata;
			SkinsButton.instance.icon.sprite = Resources.Load<Sprite> ("Avatars/" + avatardata.avatarName);
			GameManager.instance.playerCar.SetupAvatar (avatardata.avatarName);
		}
		else
		{
			avatarFade.SetActive (false);
			popupData = avatardata;
			AvatarPopup.instance.ShowLocked (avatardata);
		}
	}

	/// <summary>
	/// Restores the fade, rebuilds the grid so a just-promoted skin shows as unlocked, then shows
	/// the next pending unlock if there is one.
	/// </summary>
	public void HidePopup()
	{
		avatarFade.SetActive (true);
		AvatarPopup.instance.Hide ();
		UpdateGrid ();
		CheckUnRead ();
	}

	/// <summary>
	/// Caps the value at the entry's target; for example, 130 perfect jumps against 100 stores 100.
	/// Unknown IDs are ignored, and nothing is unlocked or saved here.
	/// </summary>
	public void SetProgress(string skinID, int value)
	{
		if (unlockedSkins == null)
		{
			Reset ();
		}

		for (int i = 0; i < avatardataList.Count; i++)
		{
			if (skinID == avatardataList [i].skinID)
			{
				avatardataList [i].value = Mathf.Min (value, avatardataList [i].target);
				return;
			}
		}
	}

	/// <summary>
	/// Queues a skin in unreadSkins; an ID that is already unlocked, already queued or unknown has
	/// no effect.
	/// </summary>
	public void UnLockAvatar(string skinID)
	{
		if (unlockedSkins == null)
		{
			Reset ();
		}

		if (unlockedSkins.Contains (skinID))
		{
			return;
		}

		if (unreadSkins.Contains (skinID))
		{
			return;
		}

		if (!AvatarExists(skinID))
		{
			return;
		}

		unreadSkins.Add (skinID);
		SaveSkins ();
		UpdateGrid ();
		AnalyticsManager.instance.UnlockAvatar (skinID, false);
		// If the skins screen is open, the unlock popup appears immediately; otherwise it waits
		// for the next ShowGrid.
		if (avatarBG.activeSelf)
		{
			CheckUnRead ();
		}
		skinsButton.UpdateUnread ();
	}
}
