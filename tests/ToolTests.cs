/*
 * Covers the developer tools. A triple tap on a level corner opens LevelPicker, marks the device
 * as admin and removes GameManager. The picker's slider writes level and RankLevel, and its
 * buttons start play or video recording. Further tests cover auto-play speed and its CSV report,
 * quality switching driven by frame rate, and SafeZone padding. Tap and Click wrap pointer events
 * and button clicks with a few frames, so per-frame code reacts before the next assertion.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ToolTests : GameTest
{
    /// <summary>
    /// Runs two frames after the press and after the release, so per-frame code sees each pointer
    /// state.
    /// </summary>
    static void Tap(GameObject target)
    {
        Engine.PointerDown(target);
        Engine.RunFrames(2);
        Engine.PointerUp(target);
        Engine.RunFrames(2);
    }

    static void Click(string button)
    {
        // Single throws if the picker has no button with this name, or more than one.
        Object.FindObjectOfType<LevelPicker>().gameObject.GetComponentsInChildren<Button>().Single(b => b.name == button).onClick.Invoke();
        Engine.RunFrames(10);
    }

    [Fact]
    public void ThreeQuickTapsOpenTheLevelPickerWhichSetsTheLevelAndPlays()
    {
        PlayerPrefs.SetInt("level", 37);
        PlayerPrefs.SetInt("bestLevel", 41);
        PlayerPrefs.SetInt("RankLevel", 3);
        StartGame();
        GameObject corner = game.levelObject.GetComponentsInChildren<TripleTapToOpenLevelPicker>()[0].gameObject;
        Tap(corner);
        Tap(corner);
        Assert.NotNull(GameManager.instance);
        Tap(corner);

        Assert.Equal(1, PlayerPrefs.GetInt("is_duckrace_admin"));
        // Unity's overloaded == treats a destroyed object as null even though the reference is not
        // null, so this check uses == null instead of Assert.Null.
        Assert.True(GameManager.instance == null);
        LevelPicker picker = Object.FindObjectOfType<LevelPicker>();
        Assert.Equal("Level 37", picker.label.text);
        Assert.Equal(37, PlayerPrefs.GetInt("level"));
        Assert.StartsWith("Success Ratio: 60.0%", picker.versionLabel.text);
        // Moving the slider writes the level at once. RankLevel keeps its value at level 7 but is
        // reset to 0 at level 1.
        picker.slider.value = 7;
        Assert.Equal(7, PlayerPrefs.GetInt("level"));
        Assert.Equal(3, PlayerPrefs.GetInt("RankLevel"));
        picker.slider.value = 1;
        Assert.Equal(0, PlayerPrefs.GetInt("RankLevel"));

        picker.slider.value = 12;
        Click("PlayButton");
        Assert.Equal(12, game.playerData.level);
        Assert.Equal(GameManager.GameState.touchToStart, game.state);
    }

    [Fact]
    public void VideoButtonRecordsLevelTwentyFiveAtTheNextStart()
    {
        Scenes.Load("Loader");
        Engine.RunFrames(1);
        Click("VideoButton");

        Assert.True(game.recordVideo);
        Assert.Equal(25, game.playerData.level);
        // The video button records level 25, clears the videoRecording flag and hides the level
        // view.
        Assert.Equal(0, PlayerPrefs.GetInt("videoRecording"));
        Assert.False(game.levelView.activeSelf);
    }

    [Fact]
    public void AutoPlayDrivesThePlayersDuckFastAndPrintsItsReports()
    {
        StartGame();
        // The first toggle runs the race at 20 times speed with the player's duck on auto-play.
        // The second toggle restores speed 1 and prints the report.
        game.ToggleAutoPlay();
        Engine.RunFrames(5);
        Assert.Equal(20f, Time.timeScale);
        Assert.Equal(GameManager.GameState.running, game.state);
        Assert.True(game.playerCar.autoPlay);
        Assert.Equal(game.road.goalIndex, game.currentReport.roadLength);

        StringWriter output = new StringWriter();
        // Captures the console only while the report is printed, then restores standard output
        // with an auto-flushing writer.
        System.Console.SetOut(output);
        Engine.logToConsole = true;
        game.ToggleAutoPlay();
        Engine.logToConsole = false;
        System.Console.SetOut(new StreamWriter(System.Console.OpenStandardOutput()) { AutoFlush = true });

        Assert.Equal(1f, Time.timeScale);
        Assert.Contains(AutoPlayReport.csvHeader() + "1,False,0," + game.currentReport.roadLength + ",10,2,11,", output.ToString());
    }

    [Fact]
    public void LowFrameRateDropsTheQualityAndAHighOneRestoresItOnce()
    {
        PlayerPrefs.SetInt("is_duckrace_admin", 1);
        StartGame();
        Assert.Contains(Object.FindObjectOfType<OptimizeFPS>().gameObject.GetComponentsInChildren<Text>(), t => t.name == "DebugFPS");

        // A frame time of 1/20 is 20 fps. After 100 such frames the quality drops to level 1 and
        // fog is turned off, and 200 frames at 60 fps restore level 0. After a second drop, the
        // same recovery leaves level 1, so the restore happens only once.
        Engine.frameTime = 1 / 20f;
        Engine.RunFrames(100);
        Assert.Equal(1, QualitySettings.level);
        Assert.False(RenderSettings.fog);
        Engine.frameTime = 1 / 60f;
        Engine.RunFrames(200);
        Assert.Equal(0, QualitySettings.level);
        Assert.True(RenderSettings.fog);
        Engine.frameTime = 1 / 20f;
        Engine.RunFrames(100);
        Engine.frameTime = 1 / 60f;
        Engine.RunFrames(200);
        Assert.Equal(1, QualitySettings.level);
    }

    [Fact]
    public void SafeZonePadsScreensTallerThanTwoToOneOnly()
    {
        StartGame();
        RectTransform panel = SafeZone.instance.GetComponent<RectTransform>();
        Assert.Equal(0f, panel.offsetMin.y);
        // 2436 / 1125 is about 2.17, which is taller than 2:1, so the panel is padded 36 at the
        // bottom and 24 at the top.
        panel.rect = new Rect(0, 0, 1125, 2436);
        Engine.RunFrames(1);
        Assert.Equal(36f, panel.offsetMin.y);
        Assert.Equal(-24f, panel.offsetMax.y);

        panel.offsetMin = panel.offsetMax = new Vector2(5, 5);
        // A state change applies the padding again over the manual offsets and sets x back to 0.
        game.ChangeState(GameManager.GameState.touchToStart);
        Engine.RunFrames(1);
        Assert.Equal(36f, panel.offsetMin.y);
        Assert.Equal(0f, panel.offsetMin.x);
        // 2880 / 1440 is exactly 2, which is not taller than 2:1, so the padding is removed.
        panel.rect = new Rect(0, 0, 1440, 2880);
        Engine.RunFrames(1);
        Assert.Equal(0f, panel.offsetMin.y);
    }
}
