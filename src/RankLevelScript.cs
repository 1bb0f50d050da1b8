/*
 * Tracks a persistent rank: the zero-based level and the score inside it live in PlayerPrefs, and
 * each level needs rankingLimit points. AddScore moves the run score from playerData into the
 * stored score, advancing at most one level. It then starts a coroutine that fills the progress
 * bar and counts the score label down. CheckRankLevels reports the shown rank (level + 1) to
 * AvatarManager and unlocks rank avatars. Show and Hide set up or stop the panel between runs.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class RankLevelScript : MonoBehaviour
{
    public static RankLevelScript instance;
    public Image rankingProgress;
    public Image lastRankingProgress;
    public Text rankLabel;
    public Text scoreLabel;
    public GameObject hideGroup;
    public GameObject rankUp;
    public GameObject laurel;
    public GameObject scoreView;
    public RectTransform rTRN;

    int newScore;
    List<int> rankLevels;
    float startScore = 0;

    int rankingLevel {
        get {
            return PlayerPrefs.GetInt("RankLevel");
        }
        set {
            PlayerPrefs.SetInt("RankLevel", value);
        }
    }
    int rankingScore {
        get {
            return PlayerPrefs.GetInt("RankScore");
        }
        set {
            PlayerPrefs.SetInt("RankScore", value);
        }
    }
    /// <summary>
    /// Levels 0 to 2 use the table (65, 120, 250). Later levels use 250 × 1.025^level, rounded, so
    /// level 3 needs 269 and level 10 needs 320.
    /// </summary>
    int rankingLimit {
        get {
            if (rankingLevel < rankLevels.Count)
                return rankLevels[rankingLevel];
            else
                return Mathf.RoundToInt(250 * Mathf.Pow(1.025f, rankingLevel));
        }
    }
    void Awake()
    {
        instance = this;
        rankLevels = new List<int>{
            65,
            120,
            250
        };
    }

    void Start()
    {
        scoreView.SetActive(false);
        CheckRankLevels();
    }

    public void Hide()
    {
        hideGroup.SetActive(false);
        rankUp.SetActive(false);
        scoreView.SetActive(false);
        // Stopping by name works only because both coroutines were started by name.
        StopCoroutine("ShowRankUp");
        StopCoroutine("ShowNewRank");
    }

    public void Show()
    {
        // Nothing is shown before any score or level has been stored.
        if (rankingScore == 0 && rankingLevel == 0)
            return;

        rTRN.transform.localScale = Vector3.one;
        hideGroup.SetActive(true);
        rankUp.SetActive(false);
        scoreView.SetActive(false);

        rankLabel.text = (rankingLevel + 1).ToString();
        // The back bar shows the stored fraction while the front bar starts empty; 1.0f forces
        // float division.
        lastRankingProgress.fillAmount = 1.0f * rankingScore / rankingLimit;
        rankingProgress.fillAmount = 0f;
    }

    public void AddScore()
    {
        hideGroup.SetActive(true);
        rankUp.SetActive(false);

        rankLabel.text = (rankingLevel + 1).ToString();

        startScore = GameManager.instance.playerData.score;
        scoreLabel.text = startScore.FormatScore();
        newScore = Mathf.RoundToInt(startScore + rankingScore);
        // Clearing the run score means a repeated call adds 0.
        GameManager.instance.playerData.score = 0;

        // A score equal to the limit stays at this level with a full bar. Only one level is gained
        // per call. Example: level 0 with 50 stored and a run of 30 gives 80 > 65, so the player
        // reaches level 1 with 15 carried over.
        if (newScore > rankingLimit)
        {
            // StartCoroutine runs a coroutine up to its first yield at once, here and for
            // ShowNewRank below. So the start fraction is read from the old score and limit before
            // the next lines store the new values. Steps after the yield read the new level and
            // score.
            StartCoroutine("ShowRankUp");
            rankingScore = newScore - rankingLimit;
            rankingLevel++;
        }
        else
        {
            StartCoroutine("ShowNewRank");
            rankingScore = newScore;
        }

        CheckRankLevels();
    }

    private void CheckRankLevels()
    {
        // Levels are zero-based, so level 1 is rank 2 and unlocks "rank2"; each threshold is one
        // below its rank.
        if (rankingLevel >= 1) AvatarManager.instance.UnLockAvatar("rank2");
        if (rankingLevel >= 4) AvatarManager.instance.UnLockAvatar("rank5");
        if (rankingLevel >= 9) AvatarManager.instance.UnLockAvatar("rank10");
        if (rankingLevel >= 24) AvatarManager.instance.UnLockAvatar("rank25");
        if (rankingLevel >= 49) AvatarManager.instance.UnLockAvatar("rank50");
        if (rankingLevel >= 99) AvatarManager.instance.UnLockAvatar("rank100");

        AvatarManager.instance.SetProgress("rank2", rankingLevel + 1);
        AvatarManager.instance.SetProgress("rank5", rankingLevel + 1);
        AvatarManager.instance.SetProgress("rank10", rankingLevel + 1);
        AvatarManager.instance.SetProgress("rank25", rankingLevel + 1);
        AvatarManager.instance.SetProgress("rank50", rankingLevel + 1);
        AvatarManager.instance.SetProgress("rank100", rankingLevel + 1);
    }

    public void ShowResult(string result)
    {
        hideGroup.SetActive(false);
        rankUp.SetActive(false);
        scoreView.SetActive(true);
        scoreLabel.text = result;
    }

    /// <summary>
    /// After a 0.5 s pause, eases the bar from the old stored fraction to newScore / limit over 2 s
    /// while the label counts the run score down to 0. It then hides the score view after another
    /// 0.5 s.
    /// </summary>
    IEnumerator ShowNewRank()
    {
        scoreView.SetActive(true);
        rTRN.transform.localScale = Vector3.one;

        float startProgress = 1.0f * rankingScore / rankingLimit;
        float endProgress = 1.0f * newScore / rankingLimit;

        float endScore = 0f;

        float elapsedTime = 0;
        float duration = 2;

        rankingProgress.fillAmount = startProgress;
        lastRankingProgress.fillAmount = startProgress;

        yield return new WaitForSeconds(0.5f);

        while (elapsedTime < duration)
        {
            elapsedTime = Mathf.Min(elapsedTime + Time.deltaTime, duration);
            rankingProgress.fillAmount = RSLerp.EaseInOutCubic(startProgress, endProgress, elapsedTime, duration);
            scoreLabel.text = RSLerp.EaseInOutCubic(startScore, endScore, elapsedTime, duration).FormatScore();
            yield return new WaitForEndOfFrame();
        }

        rankingProgress.fillAmount = endProgress;

        yield return new WaitForSeconds(0.5f);
        scoreView.SetActive(false);
    }

    IEnumerator ShowRankUp()
    {
        scoreView.SetActive(true);
        rTRN.transform.localScale = Vector3.one;

        float startProgress = 1.0f * rankingScore / rankingLimit;
        float endProgress = 1.0f;

        float endScore = startScore / 2;

        float elapsedTime = 0;
        // The first phase takes the share of 2 s that the bar has left to fill: from 50/65 ≈ 0.77
        // it lasts about 0.46 s.
        float duration = 2.0f * (endProgress - startProgress);

        rankingProgress.fillAmount = startProgress;
        lastRankingProgress.fillAmount = startProgress;

        yield return new WaitForSeconds(0.5f);

        while (elapsedTime < duration)
        {
            elapsedTime = Mathf.Min(elapsedTime + Time.deltaTime, duration);
            rankingProgress.fillAmount = RSLerp.EaseInCubic(startProgress, endProgress, elapsedTime, duration);
            scoreLabel.text = RSLerp.EaseInOutCubic(startScore, endScore, elapsedTime, duration).FormatScore();
            yield return new WaitForEndOfFrame();
        }

        // By now the level and score hold their new values, so the label shows the new rank. The
        // bar then refills from 0 to the carried score's fraction (15/120 = 0.125 in the example)
        // over the rest of the 2 s.
        rankUp.SetActive(true);
        rankLabel.text = (rankingLevel + 1).ToString();

        startProgress = 0f;
        endProgress = 1.0f * rankingScore / rankingLimit;

        startScore = endScore;
        endScore = 0;

        lastRankingProgress.fillAmount = 0;

        elapsedTime = 0;
        duration = 2.0f - duration;

        scoreLabel.text = "RANK UP!";

        // Scale runs alongside this loop and leaves the panel at 1.5×, which is why Show and both
        // animations reset the scale to 1.
        StartCoroutine("Scale");

        while (elapsedTime < duration)
        {
            elapsedTime = Mathf.Min(elapsedTime + Time.deltaTime, duration);
            rankingProgress.fillAmount = RSLerp.EaseOutCubic(startProgress, endProgress, elapsedTime, duration);
            yield return new WaitForEndOfFrame();
        }

        rankingProgress.fillAmount = endProgress;
    }

    IEnumerator Scale()
    {
        Vector3 startScale = Vector3.one * 1f;
        Vector3 endScale = Vector3.one * 1.5f;

        float elapsedTime = 0;
        float duration = 0.5f;

        while (elapsedTime < duration)
        {
            elapsedTime = Mathf.Min(duration, elapsedTime + Time.deltaTime);
            rTRN.transform.localScale = RSLerp.EaseOutBounce(startScale, endScale, elapsedTime, duration);
            yield return new WaitForEndOfFrame();
        }
    }
}
