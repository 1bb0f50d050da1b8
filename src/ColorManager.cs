/*
 * Holds the level colour and universe themes: SetupLevel or SelectUniverse choose the current
 * universe and colour theme, which other scripts read through the static instance, a coroutine
 * cycles the fever material through feverColors, and quitting restores the materials, fog and
 * selection to the first entries.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class ColorManager : MonoBehaviour
{
    public static ColorManager instance;
 
    public ColorTheme[] levelColors;
    public UniverseTheme[] universeThemes;

    [HideInInspector]
    public UniverseType universeType;
    [HideInInspector]
    public Material feverMat;
    [HideInInspector]
    public Material sideMat;
    [HideInInspector]
    public Material floorMat;

    [HideInInspector]
    public Color[] feverColors;

    [HideInInspector]
    public UniverseTheme currentUniverse;
    [HideInInspector]
    public ColorTheme currentColorTheme;
    

    void Awake()
    {
        instance = this;
        
    }
    public void SetupLevel(int level)
    {
        // Every ten levels move to the next universe: levels 1 to 10 give 0, 11 to 20 give 1, and
        // with 3 themes level 35 wraps back to theme 0.
        int universeLevel = (level - 1) / 10;
        // The cast assumes universeThemes is ordered like the UniverseType values, as
        // SelectUniverse indexes it by the enum.
        UniverseType universeType = (UniverseType)(universeLevel % universeThemes.Length);
        this.universeType = universeType;
        currentUniverse = universeThemes[(universeLevel % universeThemes.Length)];
        currentColorTheme = levelColors[level % levelColors.Length];


    }
    public void SelectUniverse(UniverseType type)
    {
        this.universeType = type;
        currentUniverse = universeThemes[(int)type];
        // Requires at least three levelColors.
        currentColorTheme = levelColors[2];
    }

 

    // Use this for initialization
    void Start()
    {
        
    }

    System.Collections.IEnumerator FeverColor_CR()
    {
        float elapsedTime = 0;
        float loopTime = 1.0f;
 
        while (true)
        {
                
            elapsedTime += Time.deltaTime;
            // One loopTime pass covers every colour: with 4 colours after 0.3 s progress is 1.2,
            // blending colour 1 into colour 2 by 0.2.
            float colorProgress = feverColors.Length * elapsedTime / loopTime % feverColors.Length;
            int fromIndex = Mathf.FloorToInt(colorProgress) % feverColors.Length;
            float slideProgress = colorProgress - fromIndex;
            int toIndex = (fromIndex + 1) % feverColors.Length;
            Color lerpedColor = RSLerp.LinearTween(feverColors[fromIndex], feverColors[toIndex], slideProgress, 1f);

            feverMat.color = lerpedColor;
            feverMat.SetColor("_EmissionColor", lerpedColor / 2);

            transform.Rotate(Vector3.up * 180 * Time.deltaTime);

            yield return new WaitForEndOfFrame();
 
        }
 
    }

    void OnApplicationQuit()
    {
        feverMat.color = feverColors[0];
        feverMat.SetColor("_EmissionColor", feverColors[0] / 2);
        
        universeType = UniverseType.beach;
        currentUniverse = universeThemes[0];
        currentColorTheme = levelColors[0];
        floorMat.color = currentUniverse.floorColor;
        sideMat.color = currentColorTheme.sideColor;
        RenderSettings.fogColor = currentUniverse.fogColor;
    }

}


/// <summary>
/// Serialized per-level colour entry edited in the Inspector.
/// </summary>
[System.Serializable]
public class ColorTheme
{
    [SerializeField]
    public Color sideColor;

}


/// <summary>
/// Serialized per-universe settings, matched to UniverseType by array position.
/// </summary>
[System.Serializable]
public class UniverseTheme 
{
    [SerializeField]
    public UniverseType type;
    [SerializeField]
    public Color fogColor;
    [SerializeField]
    public Color floorColor;
    [SerializeField]
    public float decorationDensity;
}
