/*
 * Holds the player's score, level, best results and a running success ratio, saving most of them
 * in PlayerPrefs. Init reloads the saved values and clears the per-run score; LevelUp and
 * LevelEnded update and save them. ResetScoreAndClearPrefs deletes every PlayerPrefs key, not only
 * these, and then reloads the defaults.
 */
using UnityEngine;

public class PlayerData
{   
    public float score;
    public int level;
    public float bestScore;
    public float percentageCompleted;
    public bool newPR;
    public int bestLevel;
    public float successRatio;

    public PlayerData() {
        Init();
    }

    public void Init()
    {
        score = 0;
        level = PlayerPrefs.GetInt("level", 1);
        bestScore = PlayerPrefs.GetFloat("bestScore",0);
        // With no saved best, bestLevel falls back to the loaded level.
        bestLevel = PlayerPrefs.GetInt("bestLevel",level);
        successRatio = PlayerPrefs.GetFloat("successRatio",0.60f);
        Debug.Log("Success Ratio:"+successRatio);
        percentageCompleted = 0;
        newPR = false;
    }

    public void LevelUp()
    {
        level++;
        PlayerPrefs.SetInt("level",level);

        if(level>bestLevel)
        {
            bestLevel = level;
            PlayerPrefs.SetInt("bestLevel",bestLevel);
        }
    }


    public void LevelEnded(bool levelSucceeded,int failedType = 0)
    {
        

        // Only the best score is saved; score itself never goes to PlayerPrefs.
        if(score>bestScore)
        {
            bestScore = score;
            PlayerPrefs.SetFloat("bestScore",bestScore);
            newPR = true;
        }


        if(levelSucceeded)
        {
            // Success moves the ratio 10% toward 1: 0.60 becomes 0.64.
            successRatio = 0.9f*successRatio+(1.0f-0.9f);
            PlayerPrefs.SetFloat("successRatio",successRatio);
        }

        if(!levelSucceeded)
        {
            // failedType 2 cuts the ratio by 15% (0.60 to 0.51), type 1 by 1% (0.60 to 0.594), and
            // any other value leaves it unchanged.
            if(failedType==2)
            {
                successRatio = 0.85f*successRatio+0.0f;
                PlayerPrefs.SetFloat("successRatio",successRatio);
            } else if(failedType==1)
            {
                successRatio = 0.99f*successRatio;
                PlayerPrefs.SetFloat("successRatio",successRatio);
            }
        }

        Debug.Log("successRatio:"+successRatio);

    }

    public void AddScore(float v)
    {
        score+=v;
    }

    public void ResetScore()
    {
        score=0;
        newPR = false;
    }

    public void ResetScoreAndClearPrefs()
    {
        PlayerPrefs.DeleteAll();
        Init();
    }
    

}
