/*
 * Exercises TipManager's full tips and mini tips. Each tip shows at most once. The shown ones are
 * written to PlayerPrefs, so they stay suppressed after Engine.Reset and a new start. The other
 * tests check that the slowdown mini tip freezes time until the touch is released, that a crash
 * leads to a forced tip whose closing fails the level, and that losing a boss level shows the boss
 * tip.
 */
using UnityEngine;
using Xunit;

public class TipTests : GameTest
{
    static TipManager tips { get { return TipManager.instance; } }

    [Fact]
    public void EachTipShowsOnceEverLocalizedWithItsEnglishDefault()
    {
        StartGame();
        Assert.True(tips.Show(TipType.fever));
        // The popup appears after a delay, so the test waits just past one second.
        Engine.RunSeconds(1.1f);
        Assert.True(tips.popup.activeSelf);
        Assert.True(tips.restart.activeSelf);
        Assert.Equal("COLORED CURVES GIVE SPEED BOOSTS BUT THEY ARE SLIPPERY", tips.label.text);
        Assert.Equal(tips.sprites[2], tips.illustration.sprite);
        Press();
        Assert.False(tips.popup.activeSelf);

        Assert.False(tips.Show(TipType.fever));
        tips.ShowMiniTip(TipType.jump);
        // Shown full tips and mini tips are kept as separate strings, and the test expects these
        // exact values.
        Assert.Equal("2", PlayerPrefs.GetString("shown"));
        Assert.Equal("4", PlayerPrefs.GetString("shownMinis"));
        Engine.Reset();
        StartGame();
        // After a restart the tip already shown stays suppressed, while an unseen one still shows.
        Assert.False(tips.Show(TipType.fever));
        Assert.True(tips.Show(TipType.boss));
    }

    [Fact]
    public void SlowdownMiniTipPausesTimeUntilTheTouchIsReleased()
    {
        StartGame();
        tips.ShowMiniTip(TipType.slowdown);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal("RELEASE TO SLOW DOWN!", tips.miniLabel.text);
        // Holding the touch keeps the mini tip open. Only the release closes it and sets the time
        // scale back to 1.
        Engine.PointerDown(MouseManager.instance.gameObject);
        Engine.RunFrames(2);
        Assert.True(tips.mini.activeSelf);
        Engine.PointerUp(MouseManager.instance.gameObject);
        Engine.RunFrames(2);
        Assert.False(tips.mini.activeSelf);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ClosingTheSlowdownTipIsGameOverThenATouch()
    {
        StartGame();
        Press();
        Release();
        // A crash after one press and release counts as a failure that forces a popup instead of a
        // normal restart.
        game.CarDidCrash();
        Assert.Equal(GameManager.GameState.forcedPopup, game.state);
        Engine.RunSeconds(1.1f);
        Assert.True(tips.popup.activeSelf);
        // This forced popup has no restart button, so it is closed by clicking the popup itself,
        // which moves the game to prepareLevel and logs level_failed.
        Assert.False(tips.restart.activeSelf);
        tips.popup.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Assert.False(tips.popup.activeSelf);
        Assert.Equal(GameManager.GameState.prepareLevel, game.state);
        Assert.Contains(Facebook.Unity.FB.events, e => e.name == "level_failed");
    }

    [Fact]
    public void LosingABossLevelShowsTheBossTip()
    {
        PlayerPrefs.SetInt("level", 10);
        StartGame();
        LoseTheRace();
        Engine.RunSeconds(1);
        Assert.Equal("HIT THE BOSS 3 TIMES TO WIN", tips.label.text);
        // The instruction panel is hidden while the boss tip is up.
        Assert.False(game.instructionLabel.transform.parent.gameObject.activeSelf);
    }
}
