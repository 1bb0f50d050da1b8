/*
 * Level-select screen whose slider chooses the starting level saved under the PlayerPrefs key
 * "level" and whose buttons load the DuckGame scene. The slider's upper bound is the larger of 30
 * and the best level reached, so a best level of 42 gives 42 and one of 12 gives 30. Choosing
 * level 1 also resets the stored success ratio to 0.6 and both rank values to 0. The video button
 * additionally sets a videoRecording flag before loading.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class LevelPicker : MonoBehaviour
{
    public Slider slider;
    public Text label;
    public Text versionLabel;

    float successRatio;
    void Start()
    {
        Debug.Log("LevelPicker Start");
        int startLevel = PlayerPrefs.GetInt("level", 1);
        int bestLevel = PlayerPrefs.GetInt("bestLevel", startLevel);
        slider.minValue = 1;     
        slider.maxValue = Mathf.Max(30, bestLevel);    
        slider.value = startLevel;    
        label.text = "Level " + startLevel;
        successRatio = PlayerPrefs.GetFloat("successRatio", 0.6f);
        UpdateTexts();
    }

    private void UpdateTexts()
    {
        // The ratio is stored as a fraction and shown as a percentage with one decimal, so 0.6
        // displays as "60.0%".
        versionLabel.text = "Success Ratio: " + (successRatio*100).ToString("F1") + "%\n\n" + Application.productName + " v" + Application.version;
    }

    public void SetLevel()
    {
        // Reads the level straight from the slider, so SetLevel works only after the slider has
        // been moved or set.
        int lvl = (int)slider.value;
        Debug.Log("LevelPicker SetLevel: " + lvl);
        PlayerPrefs.SetInt("level", lvl);
        label.text = "level " + lvl;
        if (lvl == 1)
        {
            successRatio = 0.6f;
            PlayerPrefs.SetFloat("successRatio", successRatio);
            PlayerPrefs.SetInt("RankLevel", 0);
            PlayerPrefs.SetInt("RankScore", 0);
            UpdateTexts();
        }
    }
    public void PlayButtonTapped()
    {
        SceneManager.LoadScene("DuckGame");
    }

    public void VideoButtonTapped()
    {
        PlayerPrefs.SetInt("videoRecording", 1);
        SceneManager.LoadScene("DuckGame");
    }
}
