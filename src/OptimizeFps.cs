/*
 * Tracks a smoothed frame rate and switches the quality level and fog to match it. Start sets
 * quality level 0 and adds an FPS label for admin players when video recording is off. Each frame
 * blends the newest rate into fps; a drop below 30 moves to quality level 1 and turns fog off, and
 * a rise above 56 moves back to level 0 and turns fog on.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class OptimizeFPS : MonoBehaviour {

	private const float lowerThreshold = 30.0f;
	private const float higherThreshold = 56;

	private Text debugText = null;
    public float fps = 60.0f;

   

    bool debugFPS = true;

   
    int counter = 0;
    void Start () {
    	QualitySettings.SetQualityLevel (0); 
        debugFPS = (PlayerPrefs.GetInt("is_duckrace_admin", 0)==1);

        if(PlayerPrefs.GetInt("videoRecording")==1)
        {
            debugFPS = false;
        }
       
        
 		if (debugFPS)
        {
            debugText = CreateText(this.transform, 150.0f, 10.0f, "FPS:", 32, Color.black);
        }

    }

    private bool isHighEnd = true;
    private int changeNum = 0;
    // Update is called once per frame
    void Update ()
    {
    	counter++;
        // Moving average with 2% weight on the newest frame: at 60, one 20 ms frame (50 fps) gives
        // 0.98*60 + 0.02*50 = 59.8. Unscaled time keeps Time.timeScale out of the measure.
        fps = 0.98f*fps + 0.02f * (1.0f / Time.unscaledDeltaTime);

        // The label refreshes every 20th frame; debugText stays null when debugFPS is off, so this
        // is skipped.
        if (counter%20==0 && debugText)
        {
            debugText.text = fps.ToString("0.0");
        }

        if (isHighEnd && fps < lowerThreshold)
        {
        	
        	isHighEnd = false;
        	// QualitySettings.SetQualityLevel is taking 1.4 secs on low end, so we need to delay before turning off fog
        	QualitySettings.SetQualityLevel (1); 
        	StartCoroutine(updateTheFog(false)); // we want fog off
        	Debug.Log("LOW end fps:"+fps);
        	changeNum++;
        }

        // changeNum caps recovery: drop, rise, drop leaves changeNum at 2, and quality then stays
        // at level 1.
        if (!isHighEnd && fps > higherThreshold && changeNum < 2)
        {
        	
        	isHighEnd = true;
        	QualitySettings.SetQualityLevel (0); 
        	
        	StartCoroutine(updateTheFog(true)); // we want fog back on
        	Debug.Log("high end fps:"+fps);
        }
    }

    IEnumerator updateTheFog(bool fogOn)
    {
    	yield return new WaitForSeconds(0.1f);
    	RenderSettings.fog = fogOn;
    }
    Text CreateText(Transform canvas_transform, float x, float y, string text_to_print, int font_size, Color text_color)
    {
        GameObject go = new GameObject("Text2");
        go.transform.SetParent(canvas_transform);

        RectTransform rectTransform = go.AddComponent<RectTransform>();

        // Sets the world position, 50 units right of x.
        rectTransform.position = new Vector2(x + 50.0f, y);

        Text text = go.AddComponent<Text>();
        text.text = text_to_print;
        text.fontSize = font_size;
        text.GetComponent<Text>().font = Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
        text.color = text_color;

        text.name = "DebugFPS";
        go.layer = LayerMask.NameToLayer("UI");

        return text;
    }
}
