/*
 * Shows one avatar choice: Init loads its sprites by avatar name and sets either the title or a
 * progress text, then Lock or Unlock sets fill and transparency. Select swaps in an outline
 * sprite, a tap passes the data to AvatarManager, and UpdateTime runs a countdown.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarCell : MonoBehaviour
{

    public string skinID;
    public Image avatarBG;
    public Image avatarImage;
    public Text avatarLabel;
    public Outline outline;
    public Avatardata avatardata;
    
    private void Start()
    {
        


    }

    public void Init(bool unlocked, Avatardata avatardata)
    {
        this.avatardata = avatardata;
        avatarBG.sprite = Resources.Load<Sprite>("Avatars/" + avatardata.avatarName + "_locked");
        avatarImage.sprite = Resources.Load<Sprite>("Avatars/" + avatardata.avatarName);
        if (unlocked)
        {
            avatarLabel.text = avatardata.title;
            Unlock();
        }
        else {

            // The description is a format string with value as {0} and target as {1}.
            avatarLabel.text = string.Format(avatardata.description, avatardata.value, avatardata.target);
            Lock();
        }
        
    }

    public void Lock()
    {


        if (avatardata.target > 0 && avatardata.showProgress == true)
        {
            // 1.0f forces float division: value 3 of target 10 fills 0.3, and the target check
            // keeps zero out of the divisor.
            avatarImage.fillAmount = 1.0f * avatardata.value / avatardata.target;
        }
        else
        {
            avatarImage.fillAmount = 0;
        }
        Color c = Color.white;
        c.a = 0.4f;
        avatarImage.color = c;
    }

    public void Unlock()
    {
        avatarImage.fillAmount = 1;
        avatarImage.color = Color.white;
    }
    public void Select()
    {
        avatarImage.fillAmount = 1;
        avatarImage.sprite = Resources.Load<Sprite>("Avatars/" + avatardata.avatarName + "_outline");
        avatarImage.color = Color.white;
    }

    public void AvatarCellTapped()
    {
        AvatarManager.instance.SelectAvatar(this.avatardata);
    }

    public void UpdateTime(int elapsedTime)
    {
        // Elapsed 30 of target 120 fills 0.25 and labels the remaining 90.
        avatarImage.fillAmount = 1.0f * elapsedTime / avatardata.target;
        avatarLabel.text = (avatardata.target - elapsedTime).ToTimeLeft();
    }
    
}
